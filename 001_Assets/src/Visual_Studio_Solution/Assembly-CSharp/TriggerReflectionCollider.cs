/*
 * Turns a character's reflection on or off while it stays inside, and removes itself once all
 * needed objects are gone.
 */
using UnityEngine;

public class TriggerReflectionCollider : TriggerCollider
{
	public GameObject[] objects_needed;

	public bool activate = true;

	void Update()
	{
		if(objects_needed.Length == 0) return;

		bool need_to_exist = false;
		// Destroyed objects compare equal to null, so the collider goes away when every entry has
		// been destroyed; an empty list keeps it.
		foreach(GameObject obj in objects_needed)
		{
			if(obj != null)
			{
				need_to_exist = true;
				break;
			}
		}
		if(!need_to_exist)
		{
			Destroy(gameObject);
		}
	}
	
	void OnTriggerStay2D(Collider2D other)
	{
		if(other.tag != Global.Tags.player && other.tag != Global.Tags.enemy && other.tag != Global.Tags.berserk && other.tag != Global.Tags.ally && other.tag != Global.Tags.neutral)
			return;
		
		Character ch = other.GetComponent<Collider2D>().transform.parent.GetComponentInChildren<Character>();
		if(ch == null || ch.ground_box == null) return;
		
		ch.ActivateMirror(activate);
	}
}
