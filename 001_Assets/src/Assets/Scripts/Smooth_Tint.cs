/*
 * Blends the material color from its starting value to colors[0], then on through each entry,
 * looping. Each blend takes 1/speed units of GameManager.delta, so speed 0.5 gives 2.
 */
using UnityEngine;

public class SmoothTint : MonoBehaviour {
	public Color[] colors;
	public float speed				= 1f;
	private float time;
	private int current_index;
	
	private Color color;
	private Color last_color;
	private Color next_color;
	
	private void Awake() {
		color						= GetComponent<Renderer>().material.color;
		last_color					= color;
		// The array needs at least one entry, because index 0 is read here.
		next_color					= colors[current_index];
	}
	
	private void Update() {
		float delta	= GameManager.delta;

		time						+= delta * speed;
		
		if (time >= 1f) {
			time						= 0f;
			last_color					= next_color;
			
			// Next
			if (++current_index == colors.Length) {
				current_index				= 0;
			}
			
			next_color					= colors[current_index];
		}
		
		color						= Color.Lerp(last_color, next_color, time);
		GetComponent<Renderer>().material.color = color;
	}
}
