/*
 * Destroys the object once it goes unseen left of the main camera, first enabling object_to_active
 * if one is set.
 */
using UnityEngine;

public class TempSprite : MonoBehaviour {
	public GameObject object_to_active;

	private void OnBecameInvisible() {
		if (Camera.main != null && transform.position.x < Camera.main.transform.position.x) {
			if (object_to_active != null) {
				object_to_active.SetActive(true);
			}

			Destroy(gameObject);
		}
	}
}
