/*
 * Pushes back players that touch it and optionally damages them; it travels across the scene once
 * StartMovement gives it a nonzero speed.
 */
using UnityEngine;

public class PunchSide : MonoBehaviour {

    public float damage;
    public bool check_air = true;
    public Vector2 ejection = new Vector2(8f, 4f);

    private Vector3 move_dir = Vector3.zero;
    private Vector2 move_speed = Vector2.zero;

    public void StartMovement(Vector3 direction, Vector2 speed) {
        move_dir = direction;
        move_speed = speed;
    }

    void Update() {
        // A zero speed means stationary; only moving instances destroy themselves when no camera
        // renders them.
        if (move_speed != Vector2.zero) {
            float dt = GameManager.delta;
            transform.Translate(new Vector3(move_dir.x * move_speed.x * dt, move_dir.y * move_speed.y * dt, 0));
        }
    }

    void OnTriggerEnter2D(Collider2D other) {
        if (other.transform.parent == null || other.transform.parent.tag != Global.Tags.player) return;
        Player character = other.transform.parent.parent.GetComponentInChildren<Player>();
        // Frozen players are skipped, and airborne ones are too when check_air is false.
        if (character.freeze_cooldown > 0 || !check_air && !character.grounded) return;

        character.HurtForce(ejection);
        if (GameManager.current_scene == "Level 8-5" && ejection.x != 0) {
            character.Freeze(BossNekro.force_field_timer + 0.1f);
        }
        if (damage > 0) {
            character.Damage(damage);
        }
    }

    void OnBecameInvisible() {
        if (move_speed != Vector2.zero) {
            Destroy(gameObject);
        }
    }
}
