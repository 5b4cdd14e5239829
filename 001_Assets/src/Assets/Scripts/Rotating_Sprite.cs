/*
 * Rotates the object around z by -speed degrees per unit of GameManager.delta. It can also set the
 * sort order once from the sprite's bottom edge.
 */
using UnityEngine;

public class RotatingSprite : MonoBehaviour {
	public float speed = 1f;
	public bool sort_order;
	
	private float current_rotation;
	private SpriteRenderer sprite_renderer;

	private void Start() {
		sprite_renderer = GetComponent<SpriteRenderer>();

		if (sort_order && sprite_renderer != null) {
			// The sprite's centre y minus half its height is its bottom edge, so sprites standing
			// lower draw in front.
			sprite_renderer.sortingOrder = (int)((transform.position.y - sprite_renderer.sprite.bounds.size.y * 0.5f) * -100f);
		}
	}

	private void Update () {
		float delta	= GameManager.delta;

		current_rotation -= delta * speed;

		// Clamps degrees
		if (current_rotation > 360f) {
			current_rotation -= 360f;
		}
		else if (current_rotation < 0f) {
			current_rotation += 360f;
		}

		transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, current_rotation));
	}

	public void AddRandom() {
		current_rotation += Random.Range(0, 360);
	}
}
