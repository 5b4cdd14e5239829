/*
 * Crossfades between consecutive AudioReverbZones by driving their room level between -1216 and
 * -10000. Activate moves to the next zone and restarts the timer, then Update fades the previous
 * zone out and the new one in at the new zone's fade speed.
 */
using UnityEngine;

public class CrossfadeReverbs : MonoBehaviour 
{
	public AudioReverbZone[] zones;
	public float [] fade_speeds;

	private bool activated = false;
	private int current_zone_index = 0;

	private float timer = 0.0f;

	void Update()
	{
		if (!activated)
			return;
		
		timer += fade_speeds [current_zone_index] * GameManager.delta;

		if (timer > 1.0f)
			timer = 1.0f;

		// Needs current_zone_index of at least 1. For example, timer 0.5 gives the old zone -5608
		// and the new zone -5608.
		zones [current_zone_index - 1].room = (int)Mathf.Lerp (-1216, -10000, timer);
		zones [current_zone_index].room = (int)Mathf.Lerp (-10000, -1216, timer);

		if (timer == 1.0f)
			activated = false;
	}

	public void ForceZone(int index)
	{
		current_zone_index = index;
	
		zones [current_zone_index - 1].room = -10000;
		zones [current_zone_index].room = -1216;
	}

	protected void Activate()
	{
		activated = true;
		current_zone_index++;
		timer = 0.0f;
	}
}
