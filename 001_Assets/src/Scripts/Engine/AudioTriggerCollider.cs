/*
 * Fires once when something enters its 2D trigger, then destroys itself. On entry it sends its
 * four lists to the parent as messages that switch samples on or off and queue objects to show or
 * hide. At Start it holds back checkpoint targets so that they wait for that signal.
 */
using UnityEngine;

public class AudioTriggerCollider : MonoBehaviour {
	public int[] activate_samples;
	public int[] deactivate_samples;
	public GameObject[] activate_objects;
	public GameObject[] deactivate_objects;

	private SendMessageOptions message_option = SendMessageOptions.DontRequireReceiver;

	void Start () {
		if (activate_objects != null) {
			foreach (GameObject o in activate_objects) {
				// Only targets tagged Checkpoint that carry a SpawnCheckpoint are held back; the
				// parent's loop boundary later calls Trigger on them.
				if (o.tag == "Checkpoint") {
					SpawnCheckpoint script = o.GetComponent<SpawnCheckpoint>();
					if (script != null) {
						script.SetAsTrigger();
					}
				}
			}
		}
	}

	void OnTriggerEnter2D (Collider2D other) {
		transform.parent.SendMessage("ActiveSamples", activate_samples, message_option);
		transform.parent.SendMessage("DeactiveSamples", deactivate_samples, message_option);
		transform.parent.SendMessage("ActiveObjects", activate_objects, message_option);
		transform.parent.SendMessage("DeactiveObjects", deactivate_objects, message_option);
		Destroy(gameObject);
	}
}
