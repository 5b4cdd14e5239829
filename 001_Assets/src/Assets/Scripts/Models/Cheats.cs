/*
 * Holds one static invincibility flag, off until something sets it.
 */
using UnityEngine;

public class Cheats
{
	public static bool invincible = false;
}
