// Stands in for the Colorful image-effect components on the camera: the fields the game sets (neutral at start); no rendering here.
using UnityEngine;

namespace Colorful
{
	public class AnalogTV : MonoBehaviour { }

	public class BrightnessContrastGamma : MonoBehaviour { public float Gamma = 1f; }

	public class Glitch : MonoBehaviour
	{
		public enum GlitchingMode { Tearing }

		public GlitchingMode Mode;
	}

	public class Grayscale : MonoBehaviour { public float Amount; }

	public class LensDistortionBlur : MonoBehaviour { public float Distortion; }

	public class Levels : MonoBehaviour { public Vector2 OutputL = new Vector2(0f, 255f); }

	public class LoFiPalette : MonoBehaviour { public float Amount; }

	public class Pixelate : MonoBehaviour { }

	public class RGBSplit : MonoBehaviour { public float Amount; public float Angle; }

	public class Wiggle : MonoBehaviour { public float Frequency; public float Amplitude; }
}
