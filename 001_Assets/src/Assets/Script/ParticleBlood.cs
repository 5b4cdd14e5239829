using UnityEngine;

public class ParticleBlood : MonoBehaviour
{
	/// <summary>
	/// Draws this particle system on the Particles sorting layer at order 8.
	/// </summary>
	void Start()
    {
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "Particles";
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = 8;
    }
}
