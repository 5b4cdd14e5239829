// Stands in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects): components on the camera, no rendering here.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class ImageEffectBase : MonoBehaviour
	{
		Material m_Material;

		// The effect's own material, made on first use.
		protected Material material { get { return m_Material ?? (m_Material = new Material()); } }
	}

	public class ColorCorrectionRamp : ImageEffectBase { }

	public class Blur : MonoBehaviour { }
}
