/*
 * Runs a motorcycle hazard that rides across the camera view and vanishes once it passes
 * start_x_decal from the camera centre. After pause_delay it reappears on the opposite edge,
 * heading the other way at the height of a randomly picked grounded player. Touching grounded
 * characters hurts and ejects them. DoCollision throws out the rider and helmet and makes the bike
 * slide to a stop; it is triggered by a weapon in a fall detection zone, a hit from an airborne
 * character on its first air combo, or a blocking helmeted CRS facing against it. Update then
 * steps through blink, explosion with area damage and self-destruction, one stage per branch of
 * its if/else chain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Moto : MonoBehaviour {

    public float speed;
    public float damage;
    public float pause_delay;
    /// <summary>
    /// Used directly as the x scale and as the movement sign, so 1 or -1 keeps the sprite
    /// unstretched.
    /// </summary>
    public int start_dir;
    public float slide_deceleration;
    public float explosion_range;
    public float explosion_damage;
    /// <summary>
    /// Half-width of the travel band around the camera's x; the bike disappears beyond it and
    /// respawns exactly on its edge.
    /// </summary>
    public float start_x_decal;
    public Vector2 ejection = Vector2.zero;
    public Vector2 explosion_ejection = Vector2.zero;

    public Light spotlight;
    public SpriteRenderer spotlight_sprite;

    public GameObject slide_sprite;
    public GameObject npc;
    public GameObject helmet;
    public GameObject blink;
    public GameObject explosion;

    /// <summary>
    /// Set on each respawn when the bike's position falls in the lowest fifth of the viewport.
    /// </summary>
    [HideInInspector]
    public bool is_bottom_screen;

    private float pause_timer;
    [HideInInspector]
    public bool moving;
    private int dir;
    private bool sliding;
    /// <summary>
    /// collision makes DoCollision run once; weapon_collision makes the fall-zone path start at
    /// most once.
    /// </summary>
    private bool collision;
    private bool weapon_collision;

    private SpriteRenderer sprite_renderer;

    private AudioManager audio_manager;

    private AnimatedSprite blink_animation;
    private AnimatedSprite explosion_animation;

    private Vector3 spotlight_rotation = Vector3.zero;

    void Awake() {
        sprite_renderer = GetComponent<SpriteRenderer>();
        audio_manager = GetComponent<AudioManager>();

        blink_animation = blink.GetComponent<AnimatedSprite>();
        explosion_animation = explosion.GetComponent<AnimatedSprite>();

        // The spotlight's original local angles are kept so its y angle can be mirrored by dir
        // later.
        spotlight_rotation = spotlight.transform.localRotation.eulerAngles;
    }

    void Start() {
        moving = true;
        dir = start_dir;
        // A negative x scale mirrors the bike and its children for leftward travel.
        transform.localScale = new Vector3(dir, 1, 1);
        spotlight.transform.rotation = Quaternion.Euler(spotlight_rotation.x, spotlight_rotation.y * dir,
            spotlight_rotation.z);
        // Keeps the collider width but sets its height to the shared ground hitbox height.
        GetComponent<BoxCollider2D>().size = new Vector2(GetComponent<BoxCollider2D>().size.x, Global.ground_box_collider_size.y);
        // Sorting from y: at y = 1.5 the order is -150, and the spotlight sprite draws one above
        // it.
        sprite_renderer.sortingOrder = (int)(-transform.position.y * 100);
        spotlight_sprite.sortingOrder = sprite_renderer.sortingOrder + 1;
        StartCoroutine(PlayRunSound());
    }

    void Update() {
        float dt = GameManager.delta;

        if (pause_timer > 0) {
            // Wait the start of a scene
            if (GameManager.IsPlayerWaiting() || GameManager.scene_transition) return;

            pause_timer -= dt;
            if (pause_timer < 0) {
                // Reversing before placing makes the bike reappear on the side it will ride away
                // from: with camera x 0, start_x_decal 10 and dir turning to 1, it spawns at x -10
                // and rides right until it passes 10.
                dir *= -1;
                Player[] players = GameManager.GetAvailablePlayers();
                Vector2 pos = transform.position;
                pos.x = Camera.main.transform.position.x - dir * start_x_decal;
                List<Player> available_players = new List<Player>();
                foreach (Player player in players) {
                    // If the player can be the target of the motorcyle
                    if (player != null && player.current_life > 0 && player.grounded && !player.punched) {
                        available_players.Add(player);
                    }
                }

                // Get a random player Y position to target
                if (available_players.Count > 0) {
                    // If no player qualifies, the bike keeps its previous y.
                    pos.y = available_players[Random.Range(0, available_players.Count)].ground_box.transform.position.y;
                }

                is_bottom_screen = Camera.main.WorldToViewportPoint(pos).y < 0.2f;

                transform.position = pos;
                transform.localScale = new Vector3(dir, 1, 1);
                spotlight.transform.rotation = Quaternion.Euler(spotlight_rotation.x, spotlight_rotation.y * dir,
                    spotlight_rotation.z);
                sprite_renderer.enabled = true;
                sprite_renderer.sortingOrder = (int)(-transform.position.y * 100);
                spotlight_sprite.sortingOrder = sprite_renderer.sortingOrder + 1;
                moving = true;
                PlayRunSound();
            }
        }
        else if (moving) {
            // Leaving the band on either side hides the bike and starts the pause.
            transform.Translate(new Vector3(dt * speed * dir, 0, 0));

            if (transform.position.x < Camera.main.transform.position.x - start_x_decal || transform.position.x > Camera.main.transform.position.x + start_x_decal) {
                moving = false;
                sprite_renderer.enabled = false;
                pause_timer = pause_delay;
            }
        }
        else if (sliding) {
            // The speed field itself is decelerated, and the slide ends as soon as it drops below
            // zero.
            transform.Translate(new Vector3(dt * speed * dir, 0, 0));
            speed -= slide_deceleration * dt;
            if (speed < 0) {
                sliding = false;
            }
        }
        else if (blink != null && !blink.activeSelf) {
            // Reached the frame after the slide stops: the slide sprite and its Shadow child are
            // removed, and the blink animation starts with the bike's sorting order.
            slide_sprite.GetComponent<SpriteRenderer>().enabled = false;
            Destroy(slide_sprite.transform.FindChild("Shadow").gameObject);
            blink.SetActive(true);
            blink_animation.sprite_renderer.sortingOrder = sprite_renderer.sortingOrder;
            audio_manager.PlaySound(Soundbank.burn_sound, Soundbank.Category.MOTORCYCLE, Character.Name.NONE);
        }
        else if (blink_animation != null && blink_animation.ended && explosion != null && !explosion.activeSelf) {
            Destroy(blink);
            explosion.SetActive(true);
            explosion_animation.sprite_renderer.sortingOrder = sprite_renderer.sortingOrder;
            Explode();
        }
        else if (explosion_animation.ended) {
            // Final stage: the bike removes itself after the explosion animation ends.
            Destroy(gameObject);
        }
    }

    public void DoCollision() {
        // Guarded by collision, so every later call is ignored.
        if (collision) return;
        StopCoroutine("DoWeaponCollision");
        collision = true;

        npc.SetActive(true);
        // The rider is detached with its world position kept and its scale then reset to one.
        npc.transform.SetParent(null, true);
        Character challenger_character = npc.GetComponentInChildren<Character>();
        npc.transform.localScale = Vector3.one;
        // The rider is thrown against the bike's direction: with dir 1 it gets ejection (-12, 6),
        // then it is frozen for Global.big_freeze_cooldown_max.
        challenger_character.StartEjected(dir, new Vector2(-dir * 12f, 6f));
        challenger_character.Freeze(Global.big_freeze_cooldown_max, true);

        audio_manager.StopSound(Soundbank.run_sound);
        audio_manager.PlaySound(Soundbank.punch_blocked_helmet_sound, Soundbank.Category.CHARACTER_SUIT);

        // The visual switch to sliding is handled in DoEndCollision.
        StartCoroutine(DoEndCollision());
    }

    private IEnumerator DoEndCollision() {
        // Waits two end-of-frame points before swapping to the slide sprite.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        sprite_renderer.enabled = false;
        transform.FindChild("Shadow").GetComponent<SpriteRenderer>().enabled = false;
        slide_sprite.SetActive(true);
        // Clearing pause_timer and moving while setting sliding sends Update into its slide
        // branch.
        pause_timer = 0;
        moving = false;
        sliding = true;
        Destroy(spotlight.gameObject);

        helmet.transform.SetParent(null, true);
        helmet.SetActive(true);
        Vector2 helmet_pos = helmet.transform.position;
        Weapon w = helmet.GetComponentInChildren<Weapon>();
        // The helmet is detached and spawned as an ejected weapon: its ground box is put at the
        // bike's position, it takes the bike's direction, and it ejects from where the helmet was.
        w.ground_box.transform.position = transform.position;
        w.dir_x = dir;
        w.SpawnEject(helmet_pos);

        audio_manager.PlaySound(Soundbank.fall_sound, Soundbank.Category.MOTORCYCLE, Character.Name.NONE);
    }

    private IEnumerator DoWeaponCollision(FallDetectionZone fdz) {
        // Set immediately so OnTriggerEnter2D won't start this again during the 0.1 s delay.
        weapon_collision = true;
        yield return new WaitForSeconds(0.1f);
        DoCollision();
        // After the collision, the weapon from the fall zone, if any, is released and damaged;
        // smoke weapons are only released.
        if (fdz.weapon_script != null) {
            fdz.weapon_script.Release(true);

            if (fdz.weapon_script.type != Weapon.Type.SMOKE) {
                fdz.weapon_script.TakeDamage();
            }
        }
    }

    private void Explode() {
        // Area damage is skipped while players are waiting, but the lights are still removed and
        // the explosion sound still plays.
        if (!GameManager.IsPlayerWaiting()) {
            // Hits ground hitboxes and collectibles within explosion_range.
            Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, explosion_range, (1 << LayerMask.NameToLayer("GroundHitbox")) | (1 << LayerMask.NameToLayer("Collectible")));
            foreach (Collider2D hit in hits) {
                Character character = hit.transform.parent.GetComponentInChildren<Character>();
                Weapon weapon = hit.transform.parent.GetComponentInChildren<Weapon>();

                // If there a character
                if (character != null) {
                    // Distance between character and explosion.
                    float dist = Vector2.Distance(transform.position, character.ground_box.transform.position);
                    // Damage
                    float dmg = explosion_damage / (dist > 1f ? dist : 1f);
                    // If character close enough, no damage and explode
                    if (dist < Global.body_explosion_radius && !character.IsPlayer()) {
                        // Close non-player characters are blown apart instead of damaged.
                        character.ExplodeWithWeapon((int)Mathf.Sign(transform.position.x - character.ground_box.transform.position.x), true);
                    }
                    // If far, push and damage him
                    else {
                        if (character.IsPlayer()) {
                            GameAchievements.player_hited_by_motorbike = true;
                        }
                        character.HurtExplosion(transform.position, explosion_ejection);
                        // Damage is explosion_damage divided by the distance, with the divisor no
                        // lower than 1: 40 damage at 4 units deals 10.
                        character.Damage(dmg);
                    }
                }
                else if (weapon != null && weapon != this && weapon.GetLife() > 0f) {
                    // Explosive weapons in range are left untouched; others with life left take
                    // full damage.
                    if (weapon.type == Weapon.Type.EXPLOSIVE) continue;
                    weapon.TakeFullDamage();
                }
            }
        }

        if (spotlight != null) {
            Destroy(spotlight);
        }

        if (spotlight_sprite != null) {
            Destroy(spotlight_sprite);
        }

        audio_manager.PlaySound(Soundbank.explosion_sound, Soundbank.Category.MOTORCYCLE, Character.Name.NONE);
    }

    void OnTriggerEnter2D(Collider2D other) {
        // Wait the start of a scene
        if (GameManager.IsPlayerWaiting()) return;
        // Ignores colliders without a parent, since the character lookup starts from it, and any
        // contact while the bike is neither riding nor sliding.
        if (other.transform.parent == null) return;
        if (!moving && !sliding) return;
        Character character = other.transform.parent.GetComponentInChildren<Character>();
        FallDetectionZone fdz = other.GetComponentInChildren<FallDetectionZone>();
        if (character == null && fdz == null) return;

        // A live fall detection zone stops the bike only while it is riding, and only the first
        // time.
        if (!weapon_collision && fdz != null && fdz.IsActive() && moving) {
            StartCoroutine(DoWeaponCollision(fdz));
        }
        else if (character != null) {
            // Dead, frozen or already punched characters are ignored.
            if (character.IsDead() || character.freeze_cooldown > 0 || character.punched) return;

            if (!character.grounded) {
                // An airborne character only matters on its first air combo while the bike rides
                // and has not collided: it is frozen and the bike crashes; other airborne contacts
                // do nothing.
                if (character.air_combo == 1 && moving && !collision) {
                    character.FreezeAttack(Global.big_freeze_cooldown_max);
                    DoCollision();
                }
                return;
            }

            if (character.IsPlayer()) {
                GameAchievements.player_hited_by_motorbike = true;
            }

            character.PlaySound(Soundbank.hit_sound, Soundbank.Category.MOTORCYCLE);
            if (character.CanTakeDamage() || (character.IsSlashing())) {
                // The ejection x is scaled by -dir: with ejection (8, 4) and dir 1 the character
                // receives (-8, 4).
                character.EjectionGround(new Vector2(ejection.x * -dir, ejection.y));
                character.Damage(damage);
            }

            // This runs after the damage step, so a helmeted CRS blocking against the bike still
            // goes through that step before stopping the bike.
            if (character.IsCRS() && character.dir_x != dir &&
                character.blocking && character.has_helmet_armor) {
                character.ManagePunchSound(character, true);
                DoCollision();
            }
        }
    }

    private IEnumerator PlayRunSound() {
        // Waits for the end of the frame before starting the looping run sound.
        yield return new WaitForEndOfFrame();
        audio_manager.LoopSound(Soundbank.run_sound, Soundbank.Category.MOTORCYCLE, Character.Name.NONE);
    }
}
