/*
 * Produces random lightning. After a random wait it moves a storm sprite near the camera, blacks
 * out the ambient sky and schedules thunder, then steps two lights through states: 1 fades down, 3
 * flashes up, 2 fades down for another flash, 4 eases back to the recorded intensities and
 * restores the ambient colour.
 */
using System.Collections;
using UnityEngine;

public class Storm : MonoBehaviour {

	public Light default_light;
	public Light background_light;
	
	public Vector2 spawn_interval = Vector2.zero;
	public float sound_delay;
	public float min_intensity;
	public float max_intensity;
	public float fade_black_speed;
	public float fade_light_speed;
	public float fade_default_speed;
	
	public Sprite[] storm_sprites;
	
	/// <summary>
	/// Flashes per strike; state 3 moves to 4 once quantity reaches this.
	/// </summary>
	private int count = 2;
	
	private float current_time;
	private int state;
	
	private float default_intensity;
	private float background_intensity;
	
	private int quantity;
	
	private bool activated = true;
	
	private SpriteRenderer sprite_renderer;
	private AudioManager audio_manager;


	private Color ambiant_color;
	
	// Use this for initialization
	void Start () {
		sprite_renderer = GetComponent<SpriteRenderer>();
		audio_manager = GetComponent<AudioManager>();
		ambiant_color = RenderSettings.ambientSkyColor;
		default_intensity = default_light.intensity;
		background_intensity = background_light.intensity;
		GetRandom();
	}
	
	// Update is called once per frame
	void Update () {
	
		float delta = GameManager.delta;
	
		// The countdown pauses during scene transitions and stops after Activate; a strike already
		// running still finishes.
		if (activated && !GameManager.scene_transition) {
			current_time-=delta;
			if (current_time <= 0) {
				GetRandom();
				LaunchStorm();
			}
		}
		
		if (state > 0) {
			Color c = sprite_renderer.color;
			// Alpha tracks the background light's excess: normal 0.5, now 1.5, max_intensity 2
			// gives alpha 0.5.
			sprite_renderer.color = new Color(c.r, c.g, c.b, (background_light.intensity - background_intensity)/max_intensity);
		} else {
			sprite_renderer.color = new Color(1f, 1f, 1f, 0f);
		}
		
		if (state == 1) {
			default_light.intensity -= delta * fade_black_speed;
			background_light.intensity -= delta * fade_black_speed;
			if (default_light.intensity <= min_intensity && background_light.intensity <= min_intensity) {
				state = 3;
			}
		}
		else if (state == 2) {
			default_light.intensity -= delta * fade_light_speed;
			background_light.intensity -= delta * fade_light_speed;
			if (default_light.intensity <= min_intensity && background_light.intensity <= min_intensity) {
				state = 3;
			}
		}
		else if (state == 3) {
			default_light.intensity += delta * fade_light_speed;
			background_light.intensity += delta * fade_light_speed;
			if (default_light.intensity >= max_intensity || background_light.intensity >= max_intensity) {
				// Pre-increment counts this flash before comparing, so count 2 means two flashes.
				if (++quantity == count) {
					state = 4;
				}
				else {
					state = 2;
				}
			}
		}
		else if (state == 4) {
			default_light.intensity -= delta * fade_default_speed;
			background_light.intensity -= delta * fade_default_speed;
			// Snapping to the stored values keeps the fade from ending below normal.
			if (default_light.intensity <= default_intensity || background_light.intensity <= background_intensity) {
				default_light.intensity = default_intensity;
				background_light.intensity = background_intensity;
				state = 0;
				quantity = 0;
				RenderSettings.ambientSkyColor = ambiant_color;
			}
		}
	}
	
	private void GetRandom () {
		current_time = Random.Range(spawn_interval.x, spawn_interval.y);
	}
	
	private void LaunchStorm () {
		state = 1;
		// Random x within 8 units either side of the camera; y is kept.
		transform.position = new Vector2(Camera.main.transform.position.x + Random.Range(-8f, 8f), transform.position.y);
		sprite_renderer.sprite = storm_sprites[Random.Range(0, storm_sprites.Length)];
		RenderSettings.ambientSkyColor = Color.black;
		StartCoroutine(PlaySound());
	}

	private IEnumerator PlaySound () {
		yield return new WaitForSeconds(sound_delay);
		// Thunder follows the flash by sound_delay seconds, and only plays when this object has an
		// AudioManager.
		if (audio_manager != null) {
			audio_manager.PlaySound(Soundbank.thunder_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false, false);
		}	
	}

	private void Activate () {
		activated = false;
	}
}
