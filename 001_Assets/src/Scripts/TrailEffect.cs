/*
 * While active, copies the current sprite every interval seconds into a new object at this
 * position and scale, drawn just behind it. Each frame, every copy loses 2 alpha per second and is
 * destroyed once it reaches zero. With alpha 0.6 a copy lasts 0.3 s, so at a 0.05 s interval about
 * six are on screen.
 */
using UnityEngine;
using System.Collections.Generic;

// After-images left behind the player (berserk, Godmother syringe), fading out
public class TrailEffect : MonoBehaviour {
	public float interval = 0.05f;
	public float alpha = 0.6f;
	private bool active = false;
	private float timer = 0f;
	private SpriteRenderer sprite_renderer;
	private List<SpriteRenderer> trail_sprites = new List<SpriteRenderer>();

	void Awake() {
		sprite_renderer = GetComponent<SpriteRenderer>();
	}

	public void ActiveTrail() {
		active = true;
	}

	public void DeactiveTrail() {
		active = false;
	}

	void LateUpdate() {
		float delta = GameManager.delta;
		if (active && sprite_renderer != null && sprite_renderer.sprite != null) {
			timer -= delta;
			// timer starts at 0, so the first copy appears in the first active frame.
			if (timer <= 0f) {
				timer = interval;
				GameObject trail = new GameObject("TrailSprite");
				trail.transform.position = transform.position;
				trail.transform.localScale = transform.localScale;
				SpriteRenderer trail_renderer = trail.AddComponent<SpriteRenderer>();
				trail_renderer.sprite = sprite_renderer.sprite;
				trail_renderer.sortingLayerName = sprite_renderer.sortingLayerName;
				trail_renderer.sortingOrder = sprite_renderer.sortingOrder - 1;
				trail_renderer.color = new Color(1, 1, 1, alpha);
				trail_sprites.Add(trail_renderer);
			}
		}
		// This runs even when inactive, so copies left after DeactiveTrail still fade out.
		for (int t = 0; t < trail_sprites.Count; t++) {
			SpriteRenderer trail_renderer = trail_sprites[t];
			float trail_alpha = trail_renderer.color.a - delta * 2f;
			if (trail_alpha <= 0) {
				Destroy(trail_renderer.gameObject);
				// t-- keeps the element that slides into this slot from being skipped.
				trail_sprites.RemoveAt(t--);
			} else {
				trail_renderer.color = new Color(1, 1, 1, trail_alpha);
			}
		}
	}
}
