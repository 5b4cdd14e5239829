/*
 * Deals 10 damage once per player, and only to players who touch it while at full life.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerDamageCollider : MonoBehaviour
{
	List<Player> players_touched = new List<Player>();

	/////////////////////////////////////////////////////////
	/////////////////////////// MONO ////////////////////////
	/////////////////////////////////////////////////////////

	void OnTriggerEnter2D(Collider2D other)
	{
		if(other.transform.parent != null)
		{
			var player = other.transform.parent.GetComponent<Player>();
			if(player != null && !players_touched.Contains(player))
			{
				// A player below full life is not recorded, so a later entry at full life still
				// hurts.
				if(player.GetLife() == player.life)
				{
					player.Damage(10);
					players_touched.Add(player);
				}
			}
		}
	}
}
