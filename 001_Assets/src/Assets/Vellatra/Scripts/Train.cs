/*
 * Runs a hazard that picks one of the rails, shakes it as a warning while that rail's sound fades
 * in, then sends this object across along the rail and resolves collisions with whatever it
 * passes. Update drives the cycle: a countdown in train_timer, a vibration phase when it expires,
 * and a moving phase when it expires again. EndTrainMove then sets vibrating_end, so VibrateRail
 * keeps running until the rail sound has faded and the rail is back at its saved position. The
 * trigger callbacks flatten, damage or explode characters and destroy unowned weapons, and each
 * hit briefly halts movement through train_freeze_timer. Instance is set in Start and reassigned
 * or cleared by Activate, which toggles whether new cycles begin.
 */
using UnityEngine;
using UnityEngine.UI;

public class Train : MonoBehaviour
{
    public GameObject[] rails;

    [Header("Var")]
    public Vector2 limits_x_start = Vector2.zero;
    public Vector2 limits_x_end = Vector2.zero;
    public float train_speed = 0f;
    /// <summary>
    /// Each of these ranges gives min (x) and max (y) for Random.Range, in the same time units as
    /// GameManager.delta.
    /// </summary>
    public Vector2 random_before_vibration = Vector2.zero;
    public Vector2 random_vibration_time = Vector2.zero;
    /// <summary>
    /// Maximum random offset of the shaking rail on each axis around its saved position.
    /// </summary>
    public Vector2 rail_vibration = Vector2.zero;
    public float train_damage_to_player = 0f;
    public float train_damage_to_boss = 0f;
    /// <summary>
    /// The x component is multiplied by the travel direction, so the player is always pushed the
    /// way the train moves.
    /// </summary>
    public Vector2 train_ejection = Vector2.zero;
    public float train_freeze_time = 0.1f;
    public float rail_volume_speed = 1f;

    public bool choose_random_rail = false;
    Transform vibrating_rail = null;
    /// <summary>
    /// Sequential mode increments before use, so with three rails the order is 1, 2, 0, 1, and so
    /// on.
    /// </summary>
    int vibrating_rail_index = 0;
    /// <summary>
    /// The rail's rest position, saved so the shake offsets from it instead of drifting, and
    /// restored when the wind-down ends.
    /// </summary>
    Vector2 vibrating_rail_position = Vector2.zero;

    bool vibrating = false;
    [HideInInspector] public bool moving = false;
    /// <summary>
    /// Set after each pass so the rail keeps shaking and its sound fades out instead of stopping
    /// abruptly.
    /// </summary>
    bool vibrating_end = false;
    float train_timer = 0f;

    /// <summary>
    /// The direction the lights currently face; lights are mirrored only when the new direction
    /// differs from this.
    /// </summary>
    int train_last_dir = 1;
    int train_dir = 1;
    bool activated = true;
    float train_freeze_timer = 0f;

    SpriteRenderer[] sprite_renderers = null;
    Light[] lights = null;
    AudioSource rail_audio_source = null;
    CameraShake camera_shake = null;

    bool check_corpses = false;

    float crush_sound_timer = 0f;

    AudioSource train_audio_source_right = null;
    AudioSource train_audio_source_left = null;

    public static Train Instance = null;

    void Awake()
    {
        sprite_renderers = GetComponentsInChildren<SpriteRenderer>();
        lights = GetComponentsInChildren<Light>();
        camera_shake = Camera.main.GetComponent<CameraShake>();

        // Needs at least two AudioSources on this object. The sound is played from the opposite
        // side: a rightward pass plays index 1 and a leftward pass plays index 0.
        train_audio_source_right = GetComponents<AudioSource>()[0];
        train_audio_source_left = GetComponents<AudioSource>()[1];
    }

    void Start()
    {
        train_timer = Random.Range(random_before_vibration.x, random_before_vibration.y);

        Instance = this;
    }

    void Update()
    {
        float delta = GameManager.delta;

        // Clamped to exactly zero because PlayCrushSound only plays when the timer equals 0.
        if (crush_sound_timer > 0f) {
            crush_sound_timer -= delta;
            if (crush_sound_timer <= 0f) {
                crush_sound_timer = 0f;
            }
        }

        // During the wind-down after a pass, nothing else runs until VibrateRail clears
        // vibrating_end. While the game is paused by these flags it falls through to the normal
        // path instead.
        if (vibrating_end && !GameManager.IsPlayerWaiting() && !GameManager.boss_death && !GameManager.scene_transition) {
            VibrateRail();
            return;
        }

        // A deactivated train still finishes a vibration or a pass that is already under way.
        if (moving || vibrating || activated) {
            if (!moving) {
                if (!GameManager.IsPlayerWaiting() && !GameManager.boss_death && !GameManager.scene_transition) {
                    train_timer -= delta;
                    // Each expiry advances one phase: the first ends the wait and starts vibration
                    // with a new timer, and the second ends vibration and launches the train.
                    if (train_timer <= 0f) {
                        if (!vibrating) {
                            vibrating = true;

                            train_timer = Random.Range(random_vibration_time.x, random_vibration_time.y);

                            #region rail
                            if (choose_random_rail) {
                                // Random choice can pick the same rail twice in a row.
                                vibrating_rail_index = Random.Range(0, rails.Length);
                            } else {
                                if (++vibrating_rail_index == rails.Length) {
                                    vibrating_rail_index = 0;
                                }
                            }
                            vibrating_rail = rails[vibrating_rail_index].transform;
                            rail_audio_source = vibrating_rail.GetComponent<AudioSource>();
                            // Starts silent; VibrateRail raises the volume gradually.
                            rail_audio_source.volume = 0f;
                            rail_audio_source.Play();
                            vibrating_rail_position = vibrating_rail.position;
                            #endregion

                            #region train
                            // Even chance for each direction. The train is flipped and placed at
                            // the matching start limit, 0.38 above the rail.
                            if (Random.Range(0f, 1f) > 0.5f) {
                                train_dir = 1;
                                transform.localScale = Vector3.one;
                                transform.position = new Vector2(limits_x_start.x, vibrating_rail.position.y + 0.38f);
                            } else {
                                train_dir = -1;
                                transform.localScale = new Vector3(-1, 1, 1);
                                transform.position = new Vector2(limits_x_start.y, vibrating_rail.position.y + 0.38f);
                            }
                            if (train_dir != train_last_dir) {
                                foreach (Light light in lights) {
                                    Vector3 euler = light.transform.rotation.eulerAngles;
                                    light.transform.rotation = Quaternion.Euler(new Vector3(euler.x, euler.y * -1f, light.transform.rotation.z));
                                }

                                train_last_dir = train_dir;
                            }
                            #endregion
                        } else {
                            // Second expiry: vibration ends and the pass begins.
                            vibrating = false;
                            moving = true;

                            foreach (SpriteRenderer sprite_renderer in sprite_renderers) {
                                // Lower positions draw in front; for example, y = -2.5 gives 250 +
                                // 64 = 314.
                                sprite_renderer.sortingOrder = ((int)(-transform.position.y * 100f)) + 64;
                            }

                            check_corpses = true;

                            if (train_dir == 1) {
                                train_audio_source_left.Play();
                            } else {
                                train_audio_source_right.Play();
                            }
                        }
                    } else {
                        if (vibrating) {
                            VibrateRail();
                        }
                    }
                } else {
                    if (vibrating && GameManager.boss_death) {
                        vibrating = false;
                        rail_audio_source.volume = 0f;
                    }
                }
            }

            // While frozen after a hit, both the movement and the rail shake pause.
            if (moving && train_freeze_timer == 0) {
                VibrateRail();

                transform.Translate(new Vector3(train_speed * delta * train_dir, 0f, 0f));

                if (check_corpses) {
                    // Runs once per pass, when the train is 40 units past the camera centre in its
                    // travel direction.
                    if ((train_dir == 1 && transform.position.x > Camera.main.transform.position.x + 40f) || (train_dir == -1 && transform.position.x < Camera.main.transform.position.x - 40f)) {
                        check_corpses = false;

                        SpriteManager.CheckCorpses(100f);
                    }
                }

                if ((train_dir == 1 && transform.position.x > limits_x_end.y) || (train_dir == -1 && transform.position.x < limits_x_end.x)) {
                    EndTrainMove();
                }
            }

            // Counts down to exactly 0, which the equality test above relies on to resume
            // movement.
            if (train_freeze_timer > 0) {
                train_freeze_timer -= delta;
                if (train_freeze_timer < 0) {
                    train_freeze_timer = 0;
                }
            }
        }
    }

    /// <summary>
    /// Shakes the saved rail and fades its sound. The volume rises while the train has not yet gone
    /// 30 units past the camera in its direction. It falls once the train has, or while waiting,
    /// boss death or a transition is active, and then ten times faster. With rail_volume_speed 1
    /// and delta 0.02, that is 0.02 or 0.2 per frame. At zero volume the rail is restored and
    /// released, which ends the wind-down.
    /// </summary>
    void VibrateRail()
    {
        if (vibrating_rail) {
            vibrating_rail.position = new Vector2(vibrating_rail_position.x + Random.Range(-rail_vibration.x, rail_vibration.x),
                vibrating_rail_position.y + Random.Range(-rail_vibration.y, rail_vibration.y));
        }

        if ((train_dir == 1 && transform.position.x > Camera.main.transform.position.x + 30f) ||
            (train_dir == -1 && transform.position.x < Camera.main.transform.position.x - 30f) ||
            GameManager.IsPlayerWaiting() || GameManager.boss_death || GameManager.scene_transition) {

            if (rail_audio_source.volume > 0f) {
                rail_audio_source.volume -= rail_volume_speed * GameManager.delta * ((GameManager.IsPlayerWaiting() || GameManager.boss_death || GameManager.scene_transition) ? 10 : 1);
                if (rail_audio_source.volume <= 0f) {
                    rail_audio_source.volume = 0f;
                    vibrating_rail.position = vibrating_rail_position;
                    vibrating_rail = null;
                    vibrating_end = false;
                }
            } else if (vibrating_end) {
                if (vibrating_rail) {
                    vibrating_rail.position = vibrating_rail_position;
                    vibrating_rail = null;
                }
                vibrating_end = false;
            }
        } else {
            if (rail_audio_source.volume < 1f) {
                rail_audio_source.volume += rail_volume_speed * GameManager.delta;
                if (rail_audio_source.volume > 1f) {
                    rail_audio_source.volume = 1f;
                }
            }
        }
    }

    /// <summary>
    /// Returns null once a wind-down has finished, until the next rail is chosen.
    /// </summary>
    public Transform GetVibratingRail()
    {
        return vibrating_rail;
    }

    public bool IsFirstRail()
    {
        return vibrating_rail_index == 0;
    }

    public bool IsLastRail()
    {
        return vibrating_rail_index == rails.Length - 1;
    }

    /// <summary>
    /// Gives the remaining wait or vibration time, depending on the phase; it is not updated while
    /// the train moves.
    /// </summary>
    public float GetTimeLeft()
    {
        return train_timer;
    }

    void EndTrainMove()
    {
        // A new delay is drawn only if the train is active, the boss is alive and the scene is
        // running and not in transition; otherwise the lights are switched off instead.
        if (activated && !GameManager.boss_death && GameManager.scene_time > 0f && !GameManager.scene_transition) {
            train_timer = Random.Range(random_before_vibration.x, random_before_vibration.y);
        } else {
            foreach (Light light in lights) {
                light.enabled = false;
            }
        }

        moving = false;
        vibrating_end = true;
    }

    void OnTriggerStay2D(Collider2D other)
    {
        // Ignores contacts during the first two seconds of a scene.
        if (GameManager.scene_time < 2f) {
            return;
        }

        // The collider is expected on a child of the character root, so components are looked up
        // from the parent.
        Transform character = other.transform.parent;

        if (character == null) {
            return;
        }

        Character char_script = character.GetComponentInChildren<Character>();
        Weapon weapon_script = character.GetComponentInChildren<Weapon>();

        if (char_script != null) {
            // OnTriggerStay2D repeats every physics step while in contact. The flattened and life
            // checks keep one contact from hitting the same target repeatedly.
            if (char_script.char_name == Character.Name.BOSS && !char_script.flattened) {
                PlayCrushSound(char_script);
                char_script.Flatten();
                char_script.HurtForceEnd(new Vector2(train_dir, 1));
                char_script.Damage(train_damage_to_boss);
                train_freeze_timer = train_freeze_time;
                ShakeCamera();
            } else if (char_script.IsEnemyTag() && char_script.GetLife() > 0) {
                PlayCrushSound(char_script);
                char_script.Explode(train_dir);
                train_freeze_timer = train_freeze_time;
                ShakeCamera();
            } else if (char_script.IsPlayer() && !char_script.flattened && char_script.GetLife() > 0f && char_script.freeze_cooldown == 0 && !char_script.invincible) {
                PlayCrushSound(char_script);
                char_script.Flatten();
                char_script.HurtForceEnd(new Vector2(train_ejection.x * train_dir, train_ejection.y));
                char_script.Damage(train_damage_to_player);
                train_freeze_timer = train_freeze_time;
                ShakeCamera();
                char_script.Vibrate(Vibration.Type.TRAIN_CRUSH);

                GameAchievements.player_hited_by_train = true;
            }
        } else if (weapon_script != null) {
            // Only loose weapons that no one holds are destroyed.
            if (weapon_script.GetOwner() == null && weapon_script.GetLife() > 0) {
                weapon_script.ForceDestroy();
            }
        }
    }

    /// <summary>
    /// Throttled to one sound per 0.2 time units, so crushing several targets at once plays a
    /// single sound.
    /// </summary>
    void PlayCrushSound(Character char_script)
    {
        if (crush_sound_timer == 0f) {
            char_script.PlaySound(Soundbank.crush_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false);
            crush_sound_timer = 0.2f;
        }
    }

    void ShakeCamera()
    {
        camera_shake.Shake(CameraShake.ShakeType.TRAIN_CRUSH);
    }

    /// <summary>
    /// Undoes the flattening once the collider leaves the train.
    /// </summary>
    void OnTriggerExit2D(Collider2D other)
    {
        Transform character = other.transform.parent;

        if (character == null) {
            return;
        }

        Character char_script = character.GetComponentInChildren<Character>();

        if (char_script != null) {
            char_script.EndFlatten();
        }
    }

    /// <summary>
    /// Toggles the state. Turning it on draws a fresh delay and registers Instance. Turning it off
    /// clears Instance and also zeroes the timer only when the train is idle.
    /// </summary>
    void Activate()
    {
        activated = !activated;

        if (activated) {
            train_timer = Random.Range(random_before_vibration.x, random_before_vibration.y);

            Instance = this;
        } else {
            if (!vibrating && !moving) {
                train_timer = 0f;

                Instance = null;
            } else {
                Instance = null;
            }
        }
    }
}
