using UnityEngine;

// Fisheye image effect of the main camera (CameraZoom pulses it)
public class FisheyeEffect : MonoBehaviour {
	public float strengthX = 0.05f;
	public float strengthY = 0.05f;
}
