/*
 * Moves a throwable corpse built from two bodies: the sprite body and a GroundHitbox body with a
 * shadow. At rest the sprite follows the ground body, which slides with friction; when ejected the
 * sprite body flies under physics and drags the ground body's x along. Eject launches it in the
 * thrower's facing, Update swaps to the falling sprite on descent and calls Land at the stored
 * ground height, and Land turns horizontal velocity into slide. Diagonal walls bounce it once per
 * ejection and flip it, and no_head selects the damaged sprite variants.
 */
using UnityEngine;

public class Corpse : MonoBehaviour {

	public Sprite default_sprite;
	public Sprite fall_up_sprite;
	public Sprite fall_down_sprite;
	public Sprite default_sprite_damaged3;
	public Sprite fall_up_sprite_damaged3;
	public Sprite fall_down_sprite_damaged3;
	[HideInInspector] public bool ejected;
	float slide_speed;
	public Vector2 ejection_force = new Vector2 (10, 4);
	public float throw_damage = 2;
	[HideInInspector] public bool no_head = false;

	SpriteRenderer sprite_renderer;
	SpriteRenderer shadow_renderer;
	Rigidbody2D body;

	//body for ground damage
	Rigidbody2D ground_body;
	/// <summary>
	/// Told who launched the corpse on ejection and when it lands.
	/// </summary>
	FallDetectionZone fdz;

	/// <summary>
	/// Zero until a diagonal bounce in the current ejection, after which further bounces are
	/// blocked; Eject resets it.
	/// </summary>
	int collision_dir;
	/// <summary>
	/// Height at which flight ends; set in Start and again on each Eject from the ground body.
	/// </summary>
	float ground_y = -999;
	bool fall;

	RaycastHit2D [] global_hits = new RaycastHit2D [Global.nb_raycast];

	void Awake () {
		sprite_renderer = GetComponent <SpriteRenderer> ();
		body = transform.GetComponent <Rigidbody2D> ();
		// Requires a parent with a GroundHitbox child that itself holds a Shadow child.
		ground_body = transform.parent.FindChild ("GroundHitbox").GetComponent <Rigidbody2D> ();
		shadow_renderer = ground_body.transform.FindChild ("Shadow").GetComponent <SpriteRenderer> ();
		fdz = ground_body.GetComponentInChildren <FallDetectionZone> ();
	}

	void Start () {
		ground_y = transform.position.y;
	}

	void Update () {
		if (ejected) {
			if (!fall) {
				if (body.velocity.y < 0) {
					fall = true;
					sprite_renderer.sprite = no_head ? fall_down_sprite_damaged3 : fall_down_sprite;
					shadow_renderer.sprite = sprite_renderer.sprite;
				}
			}
			// Landing snaps y back to ground_y so the corpse never rests below its takeoff line.
			if (transform.position.y < ground_y) {
				transform.position = new Vector2 (transform.position.x, ground_y);
				Land ();
			}
		}
	}

	void FixedUpdate () {
		if (ejected) {
			// While airborne the ground hitbox follows only x, keeping its y so the shadow stays
			// on the floor.
			ground_body.transform.position = new Vector2 (transform.position.x, ground_body.transform.position.y);
		} else transform.position = ground_body.transform.position;
		if (!ejected) {
			if (slide_speed != 0) {
				// Friction per physics step is delta * ground_friction * 8 and is clamped so the
				// slide stops at zero rather than reversing.
				float friction = GameManager.delta * Global.ground_friction * 8;
				if (slide_speed > 0) {
					slide_speed -= friction;
					if (slide_speed < 0) slide_speed = 0;
				} else if (slide_speed < 0){
					slide_speed += friction;
					if (slide_speed > 0) slide_speed = 0;
				}
				ground_body.velocity = new Vector2 (slide_speed, ground_body.velocity.y);
			}
			ground_body.velocity = new Vector2 (slide_speed, 0);
		}
		CheckWalls ();
	}

	/// <summary>
	/// Sets the head state and resets both sprite and shadow to the matching resting sprite.
	/// </summary>
	public void CheckSprite (bool no_head)
	{
		this.no_head = no_head;
		sprite_renderer = GetComponent <SpriteRenderer> ();
		sprite_renderer.sprite = no_head ? default_sprite_damaged3 : default_sprite;
		shadow_renderer.sprite = sprite_renderer.sprite;
	}

	void LateUpdate () {
		// Sorting follows ground y, so corpses lower on screen draw on top; y = -1.5 gives order
		// 150.
		sprite_renderer.sortingOrder = (int) (- ground_body.transform.position.y * 100);
		ground_body.transform.localScale = transform.localScale;
	}

	public void Eject (Character char_script) {
		// Horizontal launch follows the thrower's dir_x; e.g. force (10, 4) with dir_x -1 gives
		// (-10, 4).
		body.velocity = new Vector2 (ejection_force.x * char_script.dir_x, ejection_force.y);
		ground_y = ground_body.transform.position.y;
		sprite_renderer.sprite = no_head ? fall_up_sprite_damaged3 : fall_up_sprite;
		shadow_renderer.sprite = sprite_renderer.sprite;
		collision_dir = 0;
		ground_body.isKinematic = false;
		body.isKinematic = false;
		fdz.SetLauncher (char_script);
		fdz.Ejection (new Vector2 (char_script.dir_x, 1));
		ejected = true;
		fall = false;
	}

	void Land () {
		ejected = false;
		fall = false;
		// Landing keeps horizontal momentum as slide_speed, which friction then wears down.
		slide_speed = body.velocity.x;
		sprite_renderer.sprite = no_head ? default_sprite_damaged3 : default_sprite;
		shadow_renderer.sprite = sprite_renderer.sprite;
		ground_body.isKinematic = true;
		body.isKinematic = true;
		fdz.Land ();
	}

	void CheckWalls () {
		Vector2 orientation = ejected ? body.velocity : ground_body.velocity;
		Vector2 corpse_position = transform.position;
		// Casts one unit along the sign of horizontal motion against both wall layers;
		// Mathf.Sign(0) is 1, so a still corpse casts to the right.
		int hits_amount = Physics2D.LinecastNonAlloc (corpse_position, new Vector2 (corpse_position.x + Mathf.Sign (orientation.x), corpse_position.y), global_hits, 1 << LayerMask.NameToLayer ("WallTop") | 1 << LayerMask.NameToLayer ("WallBottom"));
		for (int i = 0; i < hits_amount; i ++) {
			RaycastHit2D hit = global_hits [i];
			if (hit.collider == null) continue;
			GameObject wall = hit.collider.gameObject;
			Diagonal diag_script = wall.GetComponent <Diagonal> ();
			// Only the first diagonal hit per ejection bounces: in flight x reverses scaled by
			// collision_factor and 0.5 is added upward; while sliding the slide is halved and
			// reversed.
			if (diag_script != null && collision_dir == 0) {
				Vector2 position = corpse_position;
				position.x -= collision_dir * 0.1f;
				transform.position = position;
				collision_dir = (int) Mathf.Sign (orientation.x);
				if (ejected) {
					orientation.x *= - 1 * diag_script.collision_factor;
					orientation.y += 0.5f;
					body.velocity = orientation;
				} else {
					slide_speed *= - 0.5f;
				}
				Flip ();
			}
		}
	}

	void Flip () {
		Vector3 scale = transform.localScale;
		scale.x *= -1;
		transform.localScale = scale;
	}
}
