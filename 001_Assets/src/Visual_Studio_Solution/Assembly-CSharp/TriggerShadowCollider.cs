/*
 * Switches the shadow type of any character-tagged object entering, using black_to_color.
 */
using UnityEngine;

public class TriggerShadowCollider : TriggerCollider
{
	public bool black_to_color = true;

	void OnTriggerEnter2D(Collider2D other)
	{
		if(other.tag != Global.Tags.player && other.tag != Global.Tags.enemy && other.tag != Global.Tags.berserk && other.tag != Global.Tags.ally && other.tag != Global.Tags.neutral)
			return;

		// Every entry restarts the inherited countdown, even when no Character is found below.
		activated = true;
		time_left = timer;

		Character ch = other.GetComponent<Collider2D>().transform.parent.GetComponentInChildren<Character>();
		if(ch == null || ch.ground_box == null) return;
		
		ch.ChangeShadowType(black_to_color);
	}
}
