/*
 * Draws this particle system on the Foreground sorting layer at order 1000, above lower orders.
 */
using UnityEngine;

public class ParticleForeground : MonoBehaviour {
    void Start()
    {
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "Foreground";
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = 1000;
    }
}
