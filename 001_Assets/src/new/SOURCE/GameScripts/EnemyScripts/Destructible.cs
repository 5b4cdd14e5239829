/*
 * Models a breakable scene object whose life points drop with each hit until it shakes, cracks,
 * drops collectibles and is removed. Start scales the base life by player count and difficulty and
 * copies it into current_life. Before Start runs, current_life is 0, so TakeDamage ignores every
 * hit until then. TakeDamage is the central path: it lowers life, starts a short shake, picks
 * broken sprites, spawns collectibles and plays a sound. At zero life it also runs CheckObjects
 * and the StartDestroy coroutine. Update applies the shake, sorting order and shadow, and stops
 * working once current_life is exactly 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// This class contains every think related to the destructible objects (spine, columns, stones, etc.).
public class Destructible : MonoBehaviour, HasAudioManager {
    // Number of players required for the destructible to appear.
    public int nb_players_required = 1;

    // Amount of lifepoints.
    public float life = 10.0f;
    /// <summary>
    /// Added once for each player beyond the first, in Start.
    /// </summary>
    public float life_add_per_player;

    // Whether or not the destructible would be damaged by a bullet.
    public bool bullet_hit = true;

    // Whether or not the destructible is really damage only by weapon.
    public bool damaged_by_weapon_only;
    
    // Ejection of debris when the destructible is destroyed.
    public Vector2 ejection_force_min = Vector2.zero;
    public Vector2 ejection_force_max = Vector2.zero;
    /// <summary>
    /// Life left after scaling; exactly 0 marks the object as destroyed, which TakeDamage and
    /// Update both test.
    /// </summary>
    protected float current_life = 0;
    public bool unlock_camera = false;
    /// <summary>
    /// Sprites shown in turn as life is lost; index 0 is only reached at full life.
    /// </summary>
    public Sprite[] broken_sprites;
    private int current_index = 0;
    [HideInInspector]
    public SpriteRenderer sprite_renderer;
    protected AudioManager audio_manager;
    public ParticleSystem damage_particle_system;
    public ParticleSystem particle_system;
    public bool collectibles_on_destroy = false;
    public GameObject[] collectibles;
    public GameObject[] collectibles_on_destruction;
    public bool multiply_collectibles_on_destruction_per_player = false;
    public GameObject[] spawn_points;
    public float ejection_radius_random = 0.0f;
    public bool use_punch_dir = true;
    /// <summary>
    /// Sign of the last punch, multiplied into the horizontal ejection force of spawned weapons.
    /// </summary>
    private int init_dir = 0;
    public int min_players = 1;
    public GameObject[] active_objects;
    public GameObject[] destroy_objects;
    /// <summary>
    /// Remaining shake time; while it is above zero, TakeDamage ignores further hits, so it also
    /// acts as a hit cooldown.
    /// </summary>
    protected float shake = 0.0f;
    protected float shake_time = 0.05f;
    protected float shake_decal = 0.05f;
    public bool suspended = false;
    public bool destroy_collider = true;
    public bool detected_by_enemies = false;
    /// <summary>
    /// Counts spawned collectibles, so the nth one uses the nth entry of spawn_points while entries
    /// remain.
    /// </summary>
    private int nb_collectibles_spawned = 0;
    public bool destroy_enemies = false;
    /// <summary>
    /// When set, TakeDamage plays the armored hit sound instead of the plain one.
    /// </summary>
    protected bool armored = false;

    public bool cast_shadow = false;
    protected ShadowMaker shadow_maker;
    protected Vector2 init_pos = Vector2.zero;
    public bool destruction_reset_layers = false;
    public bool wait_players_alive = false;
    public bool wait_enemy_death = false;
    public bool wait_player_syringe = false;
    public Enemy wait_player_syringe_enemy;
    public CinematicDialog cinematic_on_hit;
    public GameObject cinematic_if_object_activated;
    protected List<Leech> leech_list = new List<Leech>();

    // Reflection animation (if applied).
    protected AnimatedSprite reflection_animation;

    // Destruction animation (if applied).
    protected AnimatedSprite destruction_animation;

    // Sort of ejection point near ground
    GameObject spawn_point_ground;

    /// <summary>
    /// InitCollectible takes its x when there is no ground spawn point, and its position as the
    /// default ejection point.
    /// </summary>
    GameObject spawn_point;

    protected BloodEmitter blood_emitter;

    // Use this for initialization
    protected virtual void Awake () {
        sprite_renderer = GetComponent<SpriteRenderer>();
        audio_manager = GetComponent<AudioManager>();
        init_pos = transform.localPosition;
        // With a reflection child, the main renderer starts hidden; TakeDamage shows it again when
        // the first broken sprite is applied.
        Transform reflection = transform.FindChild("Reflection");
        if (reflection != null) {
            reflection_animation = reflection.GetComponent<AnimatedSprite>();
            GetComponent<Renderer>().enabled = false;
        }
        Transform destruction = transform.FindChild("Destruction");
        if (destruction != null) {
            destruction_animation = destruction.GetComponent<AnimatedSprite>();
            // Kept hidden until StartDestroy switches it on.
            destruction_animation.gameObject.SetActive(false);
        }
        Transform sp = transform.FindChild("SpawnPointGround");
        if (sp != null) {
            spawn_point_ground = sp.gameObject;
        }
        sp = transform.FindChild("SpawnPoint");
        if (sp != null) {
            spawn_point = sp.gameObject;
        }
        if (damage_particle_system != null) {
            // Puts the particles on the sorting layer that TakeDamage checks before placing them
            // above the object.
            damage_particle_system.GetComponent<Renderer>().sortingLayerName = "Characters";
        }
        if (cast_shadow) {
            shadow_maker = GetComponentInChildren<ShadowMaker>();

        }
    }

    /// <summary>
    /// Makes the player-count removal in Update happen at most once.
    /// </summary>
    private bool initialized = false;

    // Use this for initialization
    protected virtual void Start () {
        // Example: life 10, life_add_per_player 5 and 3 players give 10 + 5 * 2 = 20.
        life += life_add_per_player * (GameManager.GetNbPlayers() - 1);
        // Difficulty values other than 1 and 3 leave life unscaled.
        if (Toolbox.difficulty == 1) {
            life *= Global.difficulty_easy_destructible_life_coeff;
        } else if (Toolbox.difficulty == 3) {
            life *= Global.difficulty_hard_destructible_life_coeff;
        }
        current_life = life;
        if (shadow_maker != null) {
            shadow_maker.Init(ShadowMaker.ShadowType.ANIMATION);
            shadow_maker.ChangeReflection(false, null);
        }
    }

    // Update is called once per frame
    protected virtual void Update () {
        // After more than one second of scene time, removes the object if fewer players than
        // nb_players_required are present.
        if (!initialized && GameManager.scene_time > 1.0f && GameManager.GetNbPlayers() < this.nb_players_required) {
            initialized = true;
            Destroy(gameObject);
        }

        // A destroyed object is no longer shaken, sorted or shadowed.
        if (current_life == 0.0f) {
            return;
        }

        // Jitters the x position around init_pos each frame; when the timer runs out, the object
        // snaps back to init_pos and shake becomes exactly 0 again.
        if (shake > 0.0f) {
            shake -= GameManager.delta;
            Vector2 position = this.init_pos;
            if (shake > 0.0f) {
                position.x += Random.Range(-shake_decal, shake_decal);
            } else {
                shake = 0.0f;
            }
            this.transform.localPosition = position;
        }

        if (GetComponent<Renderer>().sortingLayerName == "Characters") {
            // Lower objects draw in front: y = 2.5 gives sorting order -250. The visible
            // reflection gets the same order.
            GetComponent<Renderer>().sortingOrder = (int)(-transform.position.y * 100.0f);
            if (reflection_animation != null && reflection_animation.GetComponent<Renderer>().enabled) {
                reflection_animation.GetComponent<Renderer>().sortingOrder = GetComponent<Renderer>().sortingOrder;
            }
        }

        if (this.cast_shadow && shadow_maker != null) {
            Sprite sprite = sprite_renderer.sprite;
            // The shadow follows the reflection sprite while the reflection is visible.
            if (this.reflection_animation != null && this.reflection_animation.GetComponent<SpriteRenderer>().enabled) {
                sprite = this.reflection_animation.GetComponent<SpriteRenderer>().sprite;
            }
            shadow_maker.Animate(sprite, 0, 1, transform.rotation, Vector3.one);
        }
    }

    // Set the direction of the punch that hit the destructible.
    public void SetDir(int punch_dir) {
        init_dir = punch_dir;
    }

    // Register a leech attached to the destructible.
    public void AddLeech(Leech leech) {
        leech_list.Add(leech);
    }

    protected void ClearLeechList() {
        // Entries can already be destroyed, so null ones are skipped before the list is emptied.
        foreach (Leech leech in leech_list) {
            if (leech != null) {
                leech.Kill();
            }
        }
        leech_list.Clear();
    }

    // Make some damage to the destructible.
    public virtual void TakeDamage(float damage, bool with_weapon = false, bool by_ejection = false) {
        // Hits are ignored while shaking, which lasts shake_time (0.05 s by default) after each
        // hit, and after destruction.
        if (this.shake > 0.0f || current_life == 0.0f) {
            return;
        }

        // Weapon-only objects react to other hits with a shake and a hit sound, but lose no life.
        if (damaged_by_weapon_only && !with_weapon) {
            shake = shake_time;
            this.PlaySound(Soundbank.hit_sound, Soundbank.Category.BARRICADE, Character.Name.SERGEI);
            return;
        }

        // With wait_enemy_death set, life only drops once no enemies remain.
        if (!this.wait_enemy_death || GameManager.enemies.Count == 0) {
            current_life -= damage;
        }

        bool take_damage = true;

        // While the linked object is active, the damage is given back if any available player has
        // no life left. With wait_player_syringe set, it is also given back if any living player's
        // syringe is not full, and the hit cinematic is restarted when no enemies remain and it is
        // not already running.
        if (cinematic_if_object_activated != null && cinematic_if_object_activated.activeSelf) {
            if (take_damage && this.wait_players_alive) {
                Player[] players = GameManager.GetAvailablePlayers();
                foreach (Player player in players) {
                    if (player.current_life <= 0.0f) {
                        take_damage = false;
                        break;
                    }
                }
            }

            if (!take_damage) {
                current_life += damage;
            } else {
                if (this.wait_player_syringe && this.wait_player_syringe_enemy != null) {
                    List<Player> players = GameManager.GetAlivePlayers();
                    foreach (Player player in players) {
                        if (player.syringue != null && player.syringue.drug_quantity < player.syringue.slot_quantity) {
                            take_damage = false;
                            break;
                        }
                    }
                }

                if (!take_damage) {
                    current_life += damage;
                    if (GameManager.enemies.Count == 0 && !this.cinematic_on_hit.IsActive()) {
                        this.cinematic_on_hit.Reset(this.cinematic_on_hit.transform.position);
                    }
                }
            }
        }

        // Clamped to exactly 0, because the later checks compare against 0.0f for destruction.
        if (current_life <= 0.0f) {
            current_life = 0.0f;
            if (shadow_maker != null) {
                shadow_maker.Deactivate();
            }
            if (unlock_camera) {
                GameManager.camera_following.Unlock();
            }
        }

        // A new shake only starts while the object still stands.
        if (current_life > 0.0f && shake == 0.0f) {
            shake = shake_time;
        }

        // Drops collectibles progressively, one array slot per life band, and nulls each slot so
        // it drops once. With life 10 and 4 collectibles, life 9 gives index 4 - 3 - 1 = 0, then 7
        // gives 1, 4 gives 2 and 0 gives 3. Each hit only checks the slot for the new life value.
        if (!collectibles_on_destroy && collectibles.Length > 1) {
            int index = collectibles.Length - (int)Mathf.Floor(current_life * collectibles.Length / life) - 1;
            if (index >= 0 && index < collectibles.Length) {
                GameObject collectible = collectibles[index];
                if (collectible != null) {
                    InitCollectible(collectible);
                    collectibles[index] = null;
                }
            }
        } else if (collectibles.Length == 1 || this.collectibles_on_destroy) {
            if (current_life == 0.0f) {
                foreach (GameObject collectible in collectibles) {
                    InitCollectible(collectible);
                }
            }
        }
        if (current_life == 0.0f) {
            foreach (GameObject collectible in collectibles_on_destruction) {
                // Spawns each item once, or once per player when the multiply flag is set.
                for (int i = 0; i < (this.multiply_collectibles_on_destruction_per_player ? GameManager.GetNbPlayers() : 1); ++i) {
                    InitCollectible(collectible);
                }
            }
        }

        // Particles are drawn one step above the object itself.
        if (damage_particle_system != null && damage_particle_system.GetComponent<Renderer>().sortingLayerName == "Characters") {
            damage_particle_system.GetComponent<Renderer>().sortingOrder = GetComponent<Renderer>().sortingOrder + 1;
            damage_particle_system.Play();
        }

        if (broken_sprites.Length > 0) {
            // Maps lost life onto the sprite list. With life 10, 3 sprites and 6 life left,
            // ceil(0.4 * 2) = 1; at 0 life, index 2 is used.
            int temp_index = Mathf.CeilToInt((life - current_life) / life * (broken_sprites.Length - 1));
            if (temp_index != current_index) {
                sprite_renderer.sprite = broken_sprites[temp_index];
                current_index = temp_index;
                if (reflection_animation != null && reflection_animation.GetComponent<Renderer>().enabled) {
                    reflection_animation.GetComponent<Renderer>().enabled = false;
                    GetComponent<Renderer>().enabled = true;
                }
            }
        }

        if (current_life == 0.0f) {
            if (particle_system != null) {
                particle_system.Play();
                // Detached so the particles keep playing after the object is destroyed.
                particle_system.transform.parent = null;
            }
            if (reflection_animation != null && reflection_animation.GetComponent<Renderer>().enabled) {
                reflection_animation.GetComponent<Renderer>().enabled = false;
            }
            CheckObjects();
            PlaySound(Soundbank.break_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
            StartCoroutine(StartDestroy());
        } else if (audio_manager.category == Soundbank.Category.STONE_WALL && current_life <= life / 2.0f) {
            PlaySound(Soundbank.half_break_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
        } else if (this.armored) {
            PlaySound(Soundbank.armored_hit_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
        } else {
            PlaySound(Soundbank.hit_sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
        }
    }

    // Make some damage to the destructible at a specified position.
    public virtual void TakeDamageAtPosition(float damage, bool with_weapon, bool by_ejection, Vector2 damage_position, Vector2 damage_ground_position) {
        // The position arguments are not used in this base version.
        TakeDamage(damage, with_weapon, by_ejection);
    }

    // Check if the destructible can be damaged.
    public bool IsBreakable() {
        return current_life > 0.0f;
    }

    // Take the collectible object, make it appear at the specified location, and add an ejection velocity if specified.
    private void InitCollectible(GameObject collectible) {
        // Placed on the ground spawn point when there is one; otherwise at the spawn point's x and
        // just below the object's own y.
        GameObject new_collectible = Instantiate(collectible) as GameObject;
        new_collectible.transform.position = this.spawn_point_ground != null ? this.spawn_point_ground.transform.position : new Vector3(this.spawn_point.transform.position.x, this.transform.position.y - 0.01f, 0);
        if (new_collectible.GetComponentInChildren<Weapon>() != null) {
            // Sorted by y with the same formula that Update uses for the object.
            new_collectible.GetComponentInChildren<Weapon>().GetComponent<SpriteRenderer>().sortingOrder = (int)(-new_collectible.transform.position.y * 100.0f);
        }

        Vector3 ejection_point_position = spawn_point.transform.position;
        // Uses the nth spawn point while entries remain; otherwise falls back to spawn_point.
        if (this.spawn_points != null && this.spawn_points.Length > 0 && this.spawn_points.Length > this.nb_collectibles_spawned) {
            ejection_point_position = this.spawn_points[this.nb_collectibles_spawned].transform.position;
        }

        ejection_point_position.x += Random.Range(-this.ejection_radius_random, this.ejection_radius_random);
        ejection_point_position.y += Random.Range(-this.ejection_radius_random, this.ejection_radius_random);
        // The ejection point is randomized within ejection_radius_random on both axes, then
        // lowered slightly.
        ejection_point_position.y -= 0.01f;

        Weapon weapon = new_collectible.GetComponentInChildren<Weapon>();
        if (weapon != null) {
            weapon.SpawnEject(ejection_point_position);
        }
        // A force is only applied when both the min and max vectors are non-zero; x is flipped by
        // the punch direction when use_punch_dir is set.
        if (weapon != null && this.ejection_force_min != Vector2.zero && ejection_force_max != Vector2.zero) {
            Vector2 ejection_force = new Vector2(Random.Range(this.ejection_force_min.x, this.ejection_force_max.x), Random.Range(this.ejection_force_min.y, this.ejection_force_max.y));
            if (this.use_punch_dir) {
                ejection_force.x *= init_dir;
            }
            weapon.ForceEjection(ejection_force);
        }

        ++nb_collectibles_spawned;
    }

    // The element will start to break.
    protected virtual IEnumerator StartDestroy() {
        // Moves every current enemy sprite onto the "Characters" sorting layer.
        if (this.destruction_reset_layers) {
            List<Enemy> enemies = GameManager.GetEnemies();
            foreach (Enemy enemy in enemies) {
                enemy.sprite_renderer.sortingLayerName = "Characters";
            }
        }
        // Without a destruction animation, the collider and sprite go at once. The object is
        // removed after the sound clip's length if it exceeds 2 s, otherwise after 2 s. With an
        // animation, the object stays, and its collider is removed only when destroy_collider is
        // set.
        if (destruction_animation == null) {
            Destroy(GetComponent<Collider2D>());
            Destroy(sprite_renderer);
            if (GetComponent<AudioSource>() != null && GetComponent<AudioSource>().clip != null && GetComponent<AudioSource>().clip.length > 2.0f) {
                yield return new WaitForSeconds(GetComponent<AudioSource>().clip.length);
            } else {
                yield return new WaitForSeconds(2.0f);
            }
            Destroy(gameObject);
        } else {
            Destroy(sprite_renderer);
            if (this.destroy_collider) {
                Destroy(GetComponent<Collider2D>());
            }
            destruction_animation.gameObject.SetActive(true);
            if (destruction_animation.GetComponent<Renderer>().sortingLayerName == "Characters") {
                destruction_animation.GetComponent<Renderer>().sortingOrder = GetComponent<Renderer>().sortingOrder;
            }
        }
    }

    public float GetLife() {
        return current_life;
    }

    private void CheckObjects() {
        // Linked objects are only switched on when enough players are present. The Activate
        // message reaches methods such as DealerBarricade.Activate.
        if (this.active_objects != null && GameManager.GetNbPlayers() >= this.min_players) {
            foreach (GameObject obj in this.active_objects) {
                if (obj == null) {
                    continue;
                }
                obj.SetActive(true);
                obj.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
            }
        }

        if (this.destroy_objects != null) {
            foreach (GameObject obj in this.destroy_objects) {
                if (obj == null) {
                    continue;
                }
                Destroy(obj);
            }
        }

        // Every enemy currently listed by the GameManager is told to disappear.
        if (this.destroy_enemies) {
            List<Enemy> enemies = GameManager.GetEnemies();
            foreach (Enemy enemy in enemies) {
                enemy.Disappear();
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other) {
        // A suspended object loses 1 life whenever a collider whose parent is tagged "Character"
        // enters its trigger.
        if (!this.suspended) {
            return;
        }

        if (other.transform.parent == null || other.transform.parent.tag != "Character") {
            return;
        }
        TakeDamage(1);
    }
    public Soundbank.Category GetAudioManagerCategory() {
        // Returns NONE when no AudioManager was found in Awake.
        return audio_manager != null ? audio_manager.category : Soundbank.Category.NONE;
    }
    // Play the specified sound.
    public void PlaySound(string sound_name, Soundbank.Category forced_category = Soundbank.Category.CHARACTER, Character.Name char_name = Character.Name.SERGEI, bool hit_group = false) {
        // Forwards to the AudioManager, always with false as the last argument.
        this.audio_manager.PlaySound(sound_name, forced_category, char_name, hit_group, false);
    }
}
