/*
 * Draws this particle system on the Particles sorting layer at order 5, set once at start.
 */
using UnityEngine;

public class ParticleFootprint : MonoBehaviour {
    void Start()
    {
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "Particles";
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = 5;
    }
}
