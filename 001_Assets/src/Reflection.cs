/*
 * Shows a copy of a character's current sprite, half a unit left and up from that character. It is
 * visible from Start only in Level 8-1 and 8-2, unless ChangeReflection switches it on.
 */
using UnityEngine;

public class Reflection : MonoBehaviour {

	SpriteRenderer sprite_renderer;

	// Use this for initialization
	void Start () {

		sprite_renderer = GetComponent<SpriteRenderer>();

		if( GameManager.current_scene == "Level 8-1" || GameManager.current_scene == "Level 8-2" ) {
			sprite_renderer.sortingOrder = 2;
		} else {
			sprite_renderer.enabled = false;
		}

	}
	
	public void Animate( Character char_script, Sprite sprite ) {
		// update reference sprite
		sprite_renderer.sprite = sprite;
		Vector2 char_pos = char_script.transform.position;
		transform.position = new Vector2( char_pos.x - 0.5f, char_pos.y + 0.5f );
	}

	public void ChangeReflection( bool activate, int sorting_order ) {
		// The renderer is fetched again here so this works even if it is called before Start has
		// run.
		sprite_renderer = GetComponent<SpriteRenderer>();
		sprite_renderer.enabled = activate;
		sprite_renderer.sortingOrder = sorting_order;
	}
	
}
