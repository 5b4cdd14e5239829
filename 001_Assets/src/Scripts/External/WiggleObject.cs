/*
 * Jitters an object around an anchor (its start position, or follow_object's position when set),
 * picking a random target within x_zone and y_zone every time_max seconds of GameManager.delta.
 */
using UnityEngine;

public class WiggleObject : MonoBehaviour {
	public GameObject follow_object;
	float t;
	public Vector2 x_zone = Vector2.zero;
	public Vector2 y_zone = Vector2.zero;
	public float step = 0.01f;
	Vector2 start_pos = Vector2.zero;
	Vector2 dest = Vector2.zero;
	float time_max = 1f;
	void Start () {
		start_pos = transform.position;
	}
	void Update () {
		if (follow_object) {
			start_pos = follow_object.transform.position;
		}
		t -= GameManager.delta;
		if (t <= 0f) {
			t = time_max;
			dest = new Vector2(start_pos.x + Random.Range(x_zone.x,x_zone.y), start_pos.y + Random.Range(y_zone.x,y_zone.y));
		}
		Vector2 pos = transform.position;
		// Each axis range widens to 2*step toward the target, e.g. [-step, 2*step] when it lies to
		// the right, so the object drifts there.
		transform.position = new Vector2(pos.x + Random.Range(dest.x < pos.x ? -step*2 : -step, dest.x > pos.x ? step*2 : step), pos.y + Random.Range(dest.y < pos.y ? -step*2 : -step, dest.y > pos.y ? step*2 : step));
	}
}
