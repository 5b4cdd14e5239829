/*
 * Moves a projectile once it has been given an angle, direction and per-axis speed, keeps a child
 * shadow below it and sorts its sprite by height. When it touches a grounded player it either
 * makes a bot player dash away or hurts, damages and poisons the player and destroys itself. It is
 * also destroyed when no camera sees it.
 */
using UnityEngine;

public class BossBubble : MonoBehaviour {
	Vector3 move_dir = Vector3.zero;
	Vector2 move_speed = Vector2.zero;
	float move_angle;
	public float damage_on_touch;
	public float poison_duration;
	public float poison_damage;
	public float shadow_decal;
	public bool check_air = true;
	Transform shadow;
	SpriteRenderer sprite_renderer;

	void Awake()
	{
		sprite_renderer = GetComponent<SpriteRenderer>();
		sprite_renderer.sortingLayerName = "Characters";
		// The first child is taken as the shadow; Update keeps it shadow_decal below the bubble.
		shadow = transform.GetChild(0);
	}

	public void StartMovement(float angle, Vector3 direction, Vector2 speed)
	{
		move_angle = angle;
		move_dir = direction;
		move_speed = speed;
	}



	// Update is called once per frame
	void Update () {
		// A zero speed means StartMovement has not been called yet, so the bubble stays still.
		if (move_speed != Vector2.zero) {
			float temp_delta = GameManager.delta;
			// Rotation is cleared before Translate, which moves in local space by default, so the
			// step follows move_dir in world axes; the angle is then put back only for display.
			transform.rotation = Quaternion.Euler(0, 0, 0);
            transform.Translate (new Vector3 (move_dir.x * move_speed.x * temp_delta, move_dir.y * move_speed.y * temp_delta, 0));
			transform.rotation = Quaternion.Euler(0, 0, move_angle);
			shadow.transform.position = new Vector2(transform.position.x, transform.position.y - shadow_decal);
		}
	}

	void LateUpdate()
	{
		// Sorting uses the shadow's height, so lower objects draw in front: y minus decal of 1.5
		// gives order -150.
		sprite_renderer.sortingOrder = (int)((transform.position.y - shadow_decal) * -100);
	}

	void OnTriggerEnter2D(Collider2D other) {
		// The collider's parent must carry the player tag and its grandparent holds the Player;
		// frozen players are ignored.
		if (other.transform.parent == null || other.transform.parent.tag != Global.Tags.player || other.transform.parent.parent == null || other.transform.parent.parent.GetComponentInChildren<Player>().freeze_cooldown>0)
			return;
		Player player_hit = other.transform.parent.parent.GetComponentInChildren<Player>();
		if (check_air && !player_hit.grounded)
			return;
		if (player_hit.IsDashing() || player_hit.IsSlashingGround())
			return;
        if(player_hit.is_bot && player_hit.IsInputAvailable(true))
        {
            // A bot with input available dodges instead: it dashes right if the bubble is left of
            // x = 0, else left.
            player_hit.Dash(new Vector2((transform.position.x < 0 ? 1 : -1) * player_hit.dash_speed.x, player_hit.dash_speed.y));
        }
        else
        {
            player_hit.HurtLight(Vector2.zero);
            if (damage_on_touch > 0)
                player_hit.Damage(damage_on_touch);
            player_hit.DamagePoison(new Vector2(poison_duration, poison_damage));
            Destroy(gameObject);
        }
	}

	void OnBecameInvisible() {
        // Destroy the bullet
        Destroy(gameObject);
    }
}
