/*
 * Draws this particle system on the Foreground sorting layer at order 5.
 */
using UnityEngine;

public class ParticleSnow : MonoBehaviour
{
	void Start()
    {
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "Foreground";
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = 5;
    }
}
