using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// On the main camera's parent: follows the living players through the level, never back left unless allowed,
// travels to and holds the positions of the checkpoints (Lock), or scrolls on its own (forced scrolling)
public class CameraFollowing : MonoBehaviour {
	public static bool locked = false; // travelling to a locked position: the characters wait
	public static Vector2 forced_position = Vector2.zero; // moving anchor of the forced scrolling
	public static float limit_min = 0f; // the camera may go back down to this x (0 = no limit)
	public float speed = 5f;
	public float travelling_speed = 10f;
	public float margin = 1.5f; // kept between the last player and the screen edge
	[HideInInspector]
	public float forced_scrolling_speed = 0f;
	private float forced_max_x;
	private bool activated = true;
	private bool held = false;
	private Vector3 lock_position;
	private bool backward = false;
	private float min_x; // furthest x reached
	private float slope = 0f;
	private Vector2 slope_origin;
	private Vector2 zone = Vector2.zero;

	void Awake() {
		locked = false;
		forced_position = Vector2.zero;
		limit_min = 0f;
		Init();
	}

	public void Init() {
		min_x = transform.position.x;
		slope_origin = transform.position;
	}

	IEnumerator WaitAndInit() {
		yield return null;
		Init();
	}

	void LateUpdate() {
		if (!activated || !GameLoader.ready) { // while the loader waits, the players kept from the last scene are still where it ended
			return;
		}
		float delta = GameManager.delta;
		Vector3 pos = transform.position;
		if (held) {
			Vector3 next = Vector3.MoveTowards(pos, new Vector3(lock_position.x, lock_position.y, pos.z), travelling_speed * delta);
			transform.position = next;
			if (next.x == lock_position.x && next.y == lock_position.y) {
				locked = false;
			}
			return;
		}
		Vector3 target = pos;
		// mean x of the living players, the last one kept on screen
		float half_width = CameraZoom.default_size * 16f / 9f - margin;
		float sum = 0f, first = float.MaxValue, last = float.MinValue;
		int nb = 0;
		foreach (Player player in GameManager.GetAlivePlayers()) {
			if (!player.HasStarted()) {
				continue;
			}
			float x = player.ground_box.transform.position.x;
			sum += x;
			first = Mathf.Min(first, x);
			last = x > last ? x : last;
			nb++;
		}
		if (nb > 0) {
			target.x = Mathf.Min(sum / nb > last - half_width ? sum / nb : last - half_width, first + half_width);
		}
		if (forced_scrolling_speed != 0f) {
			forced_position.x += forced_scrolling_speed * delta;
			float dir = Mathf.Sign(forced_scrolling_speed);
			float ahead = (target.x - forced_position.x) * dir; // the players may take the camera ahead of the anchor, up to max_x
			target.x = forced_position.x + dir * (ahead < 0f ? 0f : Mathf.Min(ahead, forced_max_x));
		} else {
			float low = backward ? limit_min : min_x;
			if (target.x < low) {
				target.x = low;
			}
		}
		target.y = slope_origin.y + (target.x - slope_origin.x) * slope;
		transform.position = Vector3.Lerp(pos, target, delta * speed);
		if (!backward && forced_scrolling_speed == 0f && transform.position.x > min_x) {
			min_x = transform.position.x;
		}
	}

	public void Activate() {
		activated = true;
	}

	public void Deactivate() {
		activated = false;
	}

	public void Lock(Vector3 position) {
		lock_position = position;
		held = true;
		locked = true;
	}

	public void Unlock() {
		held = false;
		locked = false;
		Init();
	}

	public void EndTravelling() {
		if (held) {
			transform.position = new Vector3(lock_position.x, lock_position.y, transform.position.z);
		}
		locked = false;
		Init();
	}

	public void SetSlope(float new_slope) {
		slope = new_slope;
		slope_origin = transform.position;
	}

	public void SetZone(Vector2 new_zone) {
		zone = new_zone;
	}

	public Vector2 GetFightZone() {
		return zone;
	}

	// x = 0 ends the going back
	public void EnableBackward(float x) {
		if (backward && x == 0f) {
			min_x = transform.position.x;
		}
		backward = x != 0f;
		limit_min = x;
	}

	public void ForceLimitMin(float x) {
		limit_min = x;
		min_x = x;
	}

	public void SetForcedScrolling(float scrolling_speed, float max_x) {
		forced_scrolling_speed = scrolling_speed;
		forced_max_x = max_x;
		forced_position = transform.position;
	}

	public void StopForcedScrolling() {
		forced_scrolling_speed = 0f;
		forced_position = Vector2.zero;
		Init();
	}

	public static bool HasForcedScrolling() {
		return forced_position != Vector2.zero;
	}

	// the borders of the screen (layer "CameraBorder") that keep the characters in
	void ActivateColliders(bool activate) {
		int layer = LayerMask.NameToLayer("CameraBorder");
		foreach (Collider2D border in GetComponentsInChildren<Collider2D>()) {
			if (border.gameObject.layer == layer) {
				border.enabled = activate;
			}
		}
	}
}
