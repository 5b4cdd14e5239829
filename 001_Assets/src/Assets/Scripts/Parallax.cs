/*
 * Shifts each child horizontally in response to camera movement. Awake pins every child to z = -1
 * and collects them. Each FixedUpdate scales the camera's x change since the last step by
 * parallax_scale and dir, eases each active child toward that offset, and drops destroyed ones.
 */
using UnityEngine;
using System.Collections.Generic;

public class Parallax : MonoBehaviour {
	public int dir				= 1; // 1: Normal, -1: Inverted
	public float parallax_scale;
	private Transform cam;
	private Vector3 previous_cam_pos;
	
	private List<Transform> decors	= new List<Transform>();
	
	private void Awake() {
		cam					= Camera.main.transform;
		previous_cam_pos	= cam.position;

		foreach (Transform me in transform) {
			me.position = new Vector3(me.position.x, me.position.y, -1f);
			decors.Add(me);
		}
	}
	
	private void FixedUpdate() {
		float gap	= (previous_cam_pos.x - cam.position.x) * parallax_scale;

		for (int i = 0; i < decors.Count; i++) {
			Transform decor			= decors[i];

			// If it doesn't exists, remove it
			if (decor == null) {
				// The i-- keeps the loop from skipping the element that slides into this slot.
				decors.RemoveAt(i--);
				continue;
			}

			// If isn't visible, continue
			if (!decor.gameObject.activeSelf) {
				continue;
			}

			float finalx						= decor.position.x + gap * dir;
			Vector3 targetPosition				= new Vector3(finalx, decor.position.y, -1f);
			// Lerping by fixedDeltaTime applies only that fraction of the gap in each step.
			decor.position						= Vector3.Lerp(decor.position, targetPosition, Time.fixedDeltaTime);
		}

		previous_cam_pos = cam.position;
	}
}
