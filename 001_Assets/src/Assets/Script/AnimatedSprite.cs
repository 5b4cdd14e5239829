/*
 * Plays a list of sprites as a frame animation timed by GameManager.delta, with an optional pause
 * between passes, fade-in, shadow kept in sync and move toward the first child's position. Update
 * advances current_time in direction dir and picks the frame from the elapsed fraction. At the end
 * of a pass it pauses, loops, or, with play_once, finishes according to keep. Subclasses steer it
 * through the protected started, current_time, current_pause and dir fields and the Launch and
 * Reverse helpers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class AnimatedSprite : MonoBehaviour
{
	public List<Sprite> sprites = new List<Sprite>();
	[HideInInspector] public bool ended = false;
	public float random_animation_time = 0f;
	public float animation_time = 1f;
	public float pause_time = 0f;
	public bool start_pause = true;
	public bool play_once = false;
	/// <summary>
	/// Chooses how a play_once animation finishes: 1 deactivates the object, 2 freezes on the last
	/// frame and removes this component, 3 moves toward the destination, 4 freezes on the last
	/// frame and sets ended, anything else destroys the object.
	/// </summary>
	public int keep = 0;
    public bool move = false;
    public float movement_speed = 0;
    public bool do_fade = false;
    public bool always_order = false;
    public GameObject active_object;
    public GameObject[] active_objects;
    public bool reset_enemies_layer = false;
    public bool follow_music_pitch = false;
    public bool shake_on_start = false;
	public CameraShake.ShakeType camera_shake_type = CameraShake.ShakeType.NONE;

	[HideInInspector] public SpriteRenderer sprite_renderer;

	protected bool started = true;
	protected float current_time = 0f;
	protected float current_pause = 0f;
	protected int dir = 1;
    private float move_time = 0f;
	private Vector2 initial_position = Vector2.zero;
	private Vector2 destination = Vector2.zero;
	private ShadowMaker shadow_maker;

    protected virtual void Awake() {
		sprite_renderer = GetComponent<SpriteRenderer>();
		if (transform.childCount > 0 && transform.FindChild("Shadow") != null) {
			shadow_maker = transform.FindChild("Shadow").GetComponent<ShadowMaker>();
		}
    }

    protected virtual void Start() {
        initial_position = transform.position;
        if (transform.childCount > 0) {
            // The first child's local offset marks the move destination, so with the object at (2,
            // 1) and a child at (3, 0) the destination is (5, 1).
            Vector2 destination_rel = transform.GetChild(0).localPosition;
            destination = new Vector2(initial_position.x + destination_rel.x, initial_position.y + destination_rel.y);
        }
        if (shadow_maker != null) {
			shadow_maker.Init(ShadowMaker.ShadowType.ANIMATION);
			// The shadow faces by the sign of the parent's x scale when there is a parent,
			// otherwise by this object's own x scale.
			shadow_maker.Animate(sprite_renderer.sprite, 0f, (int)Mathf.Sign(transform.parent != null ? transform.parent.localScale.x : transform.localScale.x));
		}

        // Randomises the duration once per instance: 1 with a spread of 0.2 gives a value from 0.8
        // to 1.2.
        animation_time += Random.Range(-random_animation_time, random_animation_time);

        if (do_fade)
        {
            Color current = sprite_renderer.color;
            sprite_renderer.color = new Color(current.r, current.g, current.b, 0f);
        }

        if (pause_time > 0  && start_pause)
            current_pause = pause_time;
        
        if (shake_on_start)
            GameManager.camera_shake.Shake(camera_shake_type);
    }

    protected virtual void Update() {
        if (!started || sprites.Count == 0)
			return;

		float delta = GameManager.delta;
        if (follow_music_pitch)
            delta *= GameManager.GetMusicSource().pitch;

        // Lower objects get higher orders, so y = 0.5 sorts at -50 and draws in front of y = 1.5
        // at -150.
        if (always_order)
            sprite_renderer.sortingOrder = (int)(transform.position.y * -100);

        if (do_fade)
        {
            Color current_color = sprite_renderer.color;
            if (current_color.a < 1)
            {
                // Alpha rises by delta each frame, so a full fade-in from 0 lasts about one second
                // of game time.
                float next_alpha = current_color.a + delta;
                if (next_alpha > 1f)
                    next_alpha = 1f;
                sprite_renderer.color = new Color(current_color.r, current_color.g, current_color.b, next_alpha);
            }
        }

        // Check if pause is finished
		if (current_pause > 0f) {
			current_pause -= delta;
			// Start animation
			if (current_pause <= 0f) {
                // The rewind happens in Restart at the end of this frame, and the return keeps
                // time from advancing before then.
                StartCoroutine(Restart());
                return;
			}
			// Else do nothing
			else {
				return;
			}
		}

		// Change time depending on direction
		current_time += dir * delta;

		// End of animation
		if ((dir == 1 && current_time >= animation_time) || (dir == -1 && current_time <= 0)) {
			if (play_once) {
				CheckObjects();
                if (reset_enemies_layer)
                {
                    List<Enemy> enemies = GameManager.GetEnemies();
                    foreach (Enemy e in enemies)
                        e.sprite_renderer.sortingLayerName = "Characters";
                }
                if (keep == 1) {
					current_time = 0f;
					gameObject.SetActive(false);
				}
				else if (keep == 2) {
					sprite_renderer.sprite = sprites[sprites.Count-1];
					if (shadow_maker != null) {
						shadow_maker.Animate(sprite_renderer.sprite, 0f, (int)Mathf.Sign(transform.parent != null ? transform.parent.localScale.x : transform.localScale.x));
					}
					Destroy(this);
					return;
				}
				else if (keep == 3) {
					Move();
					return;
				}
                else if (keep == 4) {
                    sprite_renderer.sprite = sprites[sprites.Count - 1];
                    if (shadow_maker != null)
                    {
                        shadow_maker.Animate(sprite_renderer.sprite, 0f, (int)Mathf.Sign(transform.parent != null ? transform.parent.localScale.x : transform.localScale.x));
                    }
                    ended = true;
                    return;
                }
                else {
					// Destroy takes effect after the current update, so the pause and rewind steps
					// below still run this frame.
					Destroy(gameObject);
				}
			}
			// First half of the animation and pause is enabled
			if (pause_time > 0 && dir == 1) {
				current_pause = pause_time;
				return;
			}
			// First half of the animation OR pause not enabled
			else {
				current_time = 0f;
			}
		}

		// Get current sprite
		int current = (int)Mathf.Floor(current_time / (animation_time / sprites.Count));
		if (current >= sprites.Count)
			current = sprites.Count-1;

		// Change sprite
		sprite_renderer.sprite = sprites[current];
		if (shadow_maker != null) {
			shadow_maker.Animate(sprite_renderer.sprite, 0f, (int)Mathf.Sign(transform.parent != null ? transform.parent.localScale.x : transform.localScale.x));
		}

		if (move)
			Move();
	}

	protected void Launch () {
		started = true;
		current_pause = 0f;
		current_time = 0f;
		dir = 1;
	}

	protected void Reverse () {
		dir *= -1;
	}

	protected void ExtendPause () {
		current_pause = pause_time;
	}

	protected void Move() {
		// move_time is the Lerp fraction, growing by movement_speed per second; Lerp clamps it at
		// 1, so the destination is reached after 1 / movement_speed seconds.
		move_time += GameManager.delta * movement_speed;
		transform.position = Vector2.Lerp(initial_position, destination, move_time);

		if (Vector2.Distance(transform.position, destination) < 0.2f)
        {
			if (active_object != null)
				active_object.SetActive(true);
			
			Destroy(gameObject);
		}
	}

	public bool IsLastSprite () {
		return Mathf.Floor(current_time / (animation_time / sprites.Count)) >= (sprites.Count-1);
	}

    public void ForceEnd()
    {
        ended = true;
    }

	public void Reset (Transform tr = null) {
		if (tr != null) {
			Vector3 new_scale = transform.localScale;
			new_scale.x = tr.localScale.x;
			transform.localScale = new_scale;
		}

		current_time = 0;
		current_pause = 0;
		ended = false;
		if (sprite_renderer == null) {
			sprite_renderer = GetComponent<SpriteRenderer>();
		}
		Update();
	}

	private IEnumerator Restart()
    {
        yield return new WaitForEndOfFrame();
        current_pause = 0;
        // Rewinds to the start of the current direction: 0 going forwards, animation_time going
        // backwards.
        current_time = dir == 1 ? 0 : animation_time;
    }

	private void CheckObjects() {
		if (active_objects == null)
			return;

		foreach (GameObject over in active_objects) {
			if (over == null)
				continue;

			over.SetActive(true);
		}
	}

	protected void Activate() {
		sprite_renderer.enabled = true;
	}
}
