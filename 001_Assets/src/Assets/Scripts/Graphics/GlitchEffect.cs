using UnityEngine;

// Glitch image effect of the main camera (berserk, end of the game)
public class GlitchEffect : MonoBehaviour {
	/// <summary>
	/// Starts at 1; being public, other scripts and the inspector can change it.
	/// </summary>
	public float intensity = 1f;
}
