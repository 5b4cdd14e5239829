using UnityEngine;

// Sun shafts image effect of the main camera, radiating from sunTransform (CameraZoom pulses it)
public class SunshaftEffect : MonoBehaviour {
	public float sunShaftIntensity = 1.15f;
	public float sunShaftBlurRadius = 2.5f;
	public Transform sunTransform;
}
