/*
 * Sets the renderer's sorting order once from its height, so lower objects draw in front, then
 * removes this component.
 */
using UnityEngine;

public class OrderAtStart : MonoBehaviour {
	private void Start() {
		GetComponent<Renderer>().sortingOrder = (int)(-transform.position.y * 100f);
		Destroy(this);
	}
}
