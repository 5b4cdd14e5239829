/*
 * Puts this particle system's renderer on the Background sorting layer at the inspector's
 * sorting_order.
 */
using UnityEngine;

public class ParticleBackground : MonoBehaviour
{
    public int sorting_order = 10;

    void Start()
    {
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "Background";
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = sorting_order;
    }
}
