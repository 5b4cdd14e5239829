/*
 * Drives a mortar that repeatedly shells one chosen player through three timed phases kept in
 * Update's if/else chain: firing, a wait before the shell falls, and the fall itself. A shot
 * records the target player's ground position. When the wait ends, a child marker sprite shows the
 * landing point. When the fall ends, the mortar spawns an explosion and a crater, damages or blows
 * up characters in range, crashes motorcycles and shakes the camera. Shooting only happens while
 * activated is set, and the whole object is removed once the boss dies.
 */
using UnityEngine;
using System.Collections;

public class Mortar : MonoBehaviour {
    new public GameObject explosion_prefab;
    new public GameObject crater_prefab;

    public Vector2 explosion_ejection = Vector2.zero;
    public float shoot_time;
    public float wait_before_fall;
    public float fall_time;
    public float explosion_radius;
    public float max_damage;
    public float min_range;
    /// <summary>
    /// One-based index into GameManager.GetAvailablePlayers(); a shot is skipped when it exceeds
    /// the player count.
    /// </summary>
    public int player_target = 1;

    public AnimatedSprite[] mortar_sprites;

    /// <summary>
    /// Countdown timers for the phases; a phase runs while its timer is positive and ends on the
    /// frame the timer drops below zero.
    /// </summary>
    private float shoot_timer;
    private float wait_before_fall_timer;
    private float fall_timer;

    private Player p;
    /// <summary>
    /// Set whenever a player is caught in a blast; nothing here clears it.
    /// </summary>
    [HideInInspector]
    public bool player_touched;

    private Vector2 target_pos = Vector2.zero;
    private bool activated;

    private SpriteRenderer target_sprite;

    private AudioManager audio_manager;
    private CameraShake camera_shake;

    void Awake() {
        audio_manager = GetComponent<AudioManager>();
        camera_shake = Camera.main.GetComponent<CameraShake>();
        // The landing marker must be the first child and carry a SpriteRenderer.
        target_sprite = transform.GetChild(0).GetComponent<SpriteRenderer>();
    }

    void Start() {
        shoot_timer = shoot_time;
    }

    void Update() {
        if (GameManager.boss_death) {
            Destroy(gameObject);
            return;
        }

        // The shot countdown keeps running during the wait and fall phases, so the next shot can
        // be due as soon as the current shell lands.
        shoot_timer -= GameManager.delta;
        if (fall_timer > 0) {
            fall_timer -= GameManager.delta;
            if (fall_timer < 0) {
                audio_manager.PlaySound(Soundbank.break_sound, Soundbank.Category.MORTAR, Character.Name.NONE, true);
                GameObject explosion = Instantiate(explosion_prefab, target_pos, Quaternion.Euler(Vector3.zero)) as GameObject;
                // Lower shells draw in front: a target at y = 2.5 gives sorting order -250.
                explosion.GetComponent<SpriteRenderer>().sortingOrder = (int)(target_pos.y * -100f);
                StartCoroutine(DestroyExplosion(explosion));
                Instantiate(crater_prefab, target_pos, Quaternion.Euler(Vector3.zero));

                // Collects colliders on the GroundHitbox or Interactible layers by OR-ing their
                // layer bits into one mask.
                Collider2D[] hits = Physics2D.OverlapCircleAll(target_pos, explosion_radius, (1 << LayerMask.NameToLayer("GroundHitbox")) | (1 << LayerMask.NameToLayer("Interactible")));
                foreach (Collider2D hit in hits) {
                    // Each hit collider is expected to have a parent; the character is looked up
                    // among that parent's children.
                    Character character = hit.transform.parent.GetComponentInChildren<Character>();
                    Moto moto = hit.GetComponent<Moto>();

                    // If there a character
                    if (character != null) {
                        // Distance between character and explosion.
                        float dist = Vector2.Distance(target_pos, character.ground_box.transform.position);
                        // Damage
                        float dmg = max_damage / (dist > 1f ? dist : 1f);
                        // If character close enough, no damage and explode
                        if (dist < Global.body_explosion_radius && !character.IsPlayer()) {
                            // Non-player characters inside Global.body_explosion_radius are blown
                            // apart instead, toward the side given by the sign of the landing x
                            // minus their x; players always take the push and damage branch.
                            character.ExplodeWithWeapon((int)Mathf.Sign(target_pos.x - character.ground_box.transform.position.x), true);
                        }
                        // If it's far just push and damage him
                        else {
                            character.HurtExplosion(target_pos, explosion_ejection);
                            // Damage falls off with distance but is capped at max_damage within
                            // one unit: with max_damage 30, a character 3 units away takes 10 and
                            // one 0.5 units away takes 30.
                            character.Damage(dmg);
                        }

                        if (character.IsPlayer()) {
                            player_touched = true;
                        }
                    }
                    else if (moto != null) {
                        moto.DoCollision();
                    }
                }
                GameManager.CheckDeadBodies(target_pos);
                camera_shake.Shake(CameraShake.ShakeType.EXPLOSION);
                GameManager.camera_zoom.Pulse();
                // Hides the landing marker once the shell has landed.
                target_sprite.enabled = false;
            }
        }
        else if (wait_before_fall_timer > 0) {
            wait_before_fall_timer -= GameManager.delta;
            if (wait_before_fall_timer < 0) {
                PlaySound(Soundbank.fall_sound, Soundbank.Category.CHARACTER);

                // Make sure the bomb doesn't appear in the mortar
                if (transform.position.x - p.ground_box.transform.position.x < min_range) {
                    // Keeps the landing point at least min_range left of the mortar, judged by
                    // where the player stands now: with the mortar at x 10, min_range 3 and the
                    // player at x 8, the gap of 2 is too small, so the target x becomes 7.
                    target_pos.x = transform.position.x - min_range;
                }

                // Make sure target don't leave before explosion (stupid bot)
                if (p.is_bot && p.controls_activated && p.GetLife() > 0f && p.IsInputAvailable(true) &&
                    Vector2.Distance(target_pos, p.ground_box.transform.position) < Global.body_explosion_radius) {
                    // A bot target standing within body_explosion_radius of the landing point
                    // dashes in the negative x direction, using only its horizontal dash speed.
                    p.Dash(new Vector2(-p.dash_speed.x, 0f));
                }

                target_sprite.transform.position = target_pos;
                target_sprite.enabled = true;
                target_sprite.sortingOrder = ((int)target_pos.y) * -100;
                // Starting the fall timer hands control to the first branch on later frames.
                fall_timer = fall_time;
            }
        }
        else if (shoot_timer <= 0 && activated) {
            // Adding rather than resetting keeps the overshoot, so shots stay on a fixed cadence.
            shoot_timer += shoot_time;

            if (player_target <= GameManager.GetNbPlayers()) {
                Player[] existing_players = GameManager.GetAvailablePlayers();
                // p is kept for the wait phase, which reads it when the shell starts to fall.
                p = existing_players[player_target - 1];
                target_pos = p.ground_box.transform.position;

                // The shot only goes ahead when the target is at least min_range to the left of
                // the mortar; otherwise nothing plays and the next attempt waits for the reloaded
                // timer.
                if (transform.position.x - target_pos.x >= min_range) {
                    PlaySound(Soundbank.shot_sound, Soundbank.Category.CHARACTER);
                    wait_before_fall_timer = wait_before_fall;
                    if (mortar_sprites.Length > 0) {
                        // One random entry of mortar_sprites is enabled and restarted as the
                        // firing animation.
                        var shoot = mortar_sprites[Random.Range(0, mortar_sprites.Length)];
                        shoot.enabled = true;
                        shoot.Reset();
                    }
                }
            }
        }
    }

    IEnumerator DestroyExplosion(GameObject explosion) {
        // The explosion object is removed two seconds after it appears.
        yield return new WaitForSeconds(2f);
        Destroy(explosion);
    }

    private void PlaySound(string sound_name, Soundbank.Category forced_category = Soundbank.Category.CHARACTER) {
        // Only the break sound gets true as the last argument.
        audio_manager.PlaySound(sound_name, forced_category, Character.Name.NONE, sound_name == Soundbank.break_sound);
    }

    /// <summary>
    /// Shooting starts only after this sets activated; Deactivate stops new shots but leaves a
    /// shell already in flight to land, since the wait and fall branches do not check activated.
    /// </summary>
    private void Activate() {
        activated = true;
    }

    public void Deactivate() {
        activated = false;
    }
}
