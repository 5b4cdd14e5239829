/*
 * Counts down timer after a player enters, then activates, foregrounds, deactivates and destroys
 * the listed objects. Afterwards it destroys itself or, with destroy_on_touch off, rearms for the
 * next entry; subclasses reuse the activated flag and time_left.
 */
using UnityEngine;

public class TriggerCollider : MonoBehaviour
{
	public float timer;
	public GameObject[] activate_objects;
	public GameObject[] foreground_objects;
	public GameObject[] deactivate_objects;
	public GameObject[] destroy_objects;

	public bool destroy_on_touch = true;
	public bool activate_with_event = true;

	protected bool activated;
	protected float time_left;
	
	void Update()
	{
		if(!activated) return;

		time_left -= GameManager.delta;
		if(time_left <= 0)
		{
			// Null entries are skipped, and all four lists are applied in one frame, in this
			// order, once time_left reaches zero.
			foreach(GameObject obj in activate_objects)
			{
				if(obj == null) continue;
				
				obj.SetActive(true);
				if(activate_with_event)
					obj.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
			}

			foreach(GameObject obj in foreground_objects)
			{
				if(obj == null) continue;

				SpriteRenderer sprend = obj.GetComponent<SpriteRenderer>();
				if(sprend != null)
				{
					sprend.sortingLayerName = "Foreground";
					sprend.sortingOrder = 2;
				}
			}

			foreach(GameObject obj in deactivate_objects)
			{
				if(obj == null) continue;
				
				obj.SetActive(false);
			}

			foreach(GameObject obj in destroy_objects)
			{
				if(obj == null) continue;
				
				Destroy(obj);
			}

			if(destroy_on_touch)
				Destroy(gameObject);
			else activated = false;
		}
	}
	void OnTriggerEnter2D(Collider2D other)
	{
		// Ignores entries while a countdown runs and during the first 0.1 of scene time.
		if(other.tag != Global.Tags.player || activated || GameManager.scene_time <= 0.1f) return;
		
		activated = true;
		time_left = timer;
	}

	void OnEnable()
	{
		// For an unknown reason, the trigger collider is not fired along the player 
		// when they are spawned in a trigger collider zone, unless they are moved.
		transform.Translate(new Vector3(-0.1f, 0, 0));
	}
}
