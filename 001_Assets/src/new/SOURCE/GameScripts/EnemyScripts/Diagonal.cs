/*
 * Holds a collision factor setting, 1 by default, for other scripts.
 */
using UnityEngine;

public class Diagonal : MonoBehaviour {
	public float collision_factor = 1.0f;
}
