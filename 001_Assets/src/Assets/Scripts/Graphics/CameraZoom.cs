/*
 * Drives the main camera's orthographic size, its parent's position, Time.timeScale and a set of
 * image effects for pulses, slow-motion zooms onto characters, player death, flashes, berserk and
 * the end game. Public methods switch effects on and set state fields, using 1 for going in and -1
 * for coming back. Update advances those fields each frame through an if/else-if chain in which
 * pulse comes before the fatality, boss, special-move, event and player-death zooms, so only the
 * first active one runs. The zoom states share current_zoom, zoom_time and saved_pos, and their
 * return branches restore the saved position, the borders and camera following. Fatality blur,
 * lens distortion, flash, end-game, RGB split and final-death effects run after the chain in every
 * unpaused frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Colorful;

public class CameraZoom : MonoBehaviour {
	/// <summary>
	/// Static, so Start in any instance rewrites it for all of them; every zoom return and the idle
	/// reset bring the camera back to it.
	/// </summary>
	public static float default_size = 5.4f; // orthographic size of camera when zoom = 0 - 5.4 normally, 6.75 for unzoomed levels
	/// <summary>
	/// Target Time.timeScale for both the fatality and the boss zooms; each frame eases toward it.
	/// </summary>
	public static float zoom_timescale = 0.01f;
	public GameObject border_left;
	public GameObject border_right;
	float pulse_max = 0.5f;
	float pulse_speed = 10;
	/// <summary>
	/// 1 while the pulse grows, -1 while it shrinks, 0 when idle; Update checks it before every
	/// zoom state.
	/// </summary>
	int pulse = 0;
	/// <summary>
	/// Seconds into the pulse; multiplied by pulse_speed it is the Lerp factor, so the peak comes
	/// after 0.1 s.
	/// </summary>
	float pulse_time = 0f;
	float current_pulse;
	bool pulse_light = false;
	bool pulse_hard = false;
	/// <summary>
	/// Size carried between frames by every zoom branch, since each frame lerps from it toward that
	/// branch's target.
	/// </summary>
	float current_zoom = 5; // working var
	[HideInInspector]
	public int zoom = 0; // 0 = inaction, 1 = zooming in, -1 = zooming out
	float zoom_max = 3;
	float zoom_speed = 10;
	/// <summary>
	/// Shared clock of all zoom states and player death: it grows while going in and shrinks while
	/// coming back, and each return ends when it reaches 0, so the way out takes about as long as
	/// the way in.
	/// </summary>
	float zoom_time = 0f;
	Character char_zoomed;
	/// <summary>
	/// Overwritten by each zoom activation, so a second activation before the first has returned
	/// replaces the restore point.
	/// </summary>
	Vector3 saved_pos = Vector3.zero; // for restoring camera position after fatality
	int boss_zoom = 0; // boss duplicate
	float boss_zoom_max = 4;
	float boss_zoom_speed = 5;
	Character boss_char_zoomed;
	int player_zoom = 0; // player special move duplicate
	float player_zoom_max = 5;
	float player_zoom_speed = 5;
	float player_zoom_timescale = 0.01f;
	Character player_char_zoomed;
	int event_zoom = 0; // event duplicate
	float event_zoom_max = 3;
	float event_zoom_speed = 10;
	float event_zoom_timescale = 0.01f;
	Character event_char_zoomed;
	/// <summary>
	/// Counts down from event_duration; at 0 the event zoom starts its own return.
	/// </summary>
	float event_timer = 0f;
	float event_duration = 0.25f;
	int player_death_zoom = 0; // player death duplicate
	float player_death_zoom_speed = 10;
	float player_death_zoom_timescale = 0.1f;
	float player_death_timer = 0f;
	float player_death_duration = 1.2f;
	/// <summary>
	/// Seconds of fatality blur left; the blur shows only once this falls to 1 or below.
	/// </summary>
	float blur_fatality = 0f;
	float default_sunshaft_intensity = 2;
	float default_sunshaft_range = 1.5f;
	float default_fisheye_intensity = 0.4f;
	float flash_time = 0f; // flash
	Camera main_camera;
	CameraFollowing camera_following;
	SunshaftEffect sun_shaft;
	UnityStandardAssets.ImageEffects.Blur blur;
	Colorful.Grayscale grayscale;
	FisheyeEffect fisheye;
	GlitchEffect glitch;
	/// <summary>
	/// Remembers that pausing hid the glitch effect, so resuming can decide whether to show it
	/// again.
	/// </summary>
	bool was_glitch_enabled;
	Levels levels;
	Image temp_renderer;
	/// <summary>
	/// Set by ActivateFlash and cleared by OnPostRender after a single frame grab.
	/// </summary>
	bool do_temp_render;
	ColorCorrectionRamp color_correction;
	RGBSplit rgb_split;
	float rgb_split_amount_max = 4f;
	float rgb_split_speed = 8f;
	float rgb_split_end_speed = 1f;
	/// <summary>
	/// 1 rotates the split, -1 fades its amount to zero, 0 is idle.
	/// </summary>
	int rgb_split_dir = 0;
	Wiggle wiggle;
	float wiggle_scale = 6f;
	BrightnessContrastGamma bcg;
	private AnalogTV analog_tv;
	private LensDistortionBlur lens_distortion_blur;
	float lens_distortion_blur_speed = 1;
	/// <summary>
	/// Sign of the distortion change; it flips at 0 and at -0.2, so the value swings between them.
	/// </summary>
	int lens_distortion_blur_dir = -1;
	private LoFiPalette lofi_palette;
	/// <summary>
	/// 0 none, 1 effects ramping up, 2 ramping down; after Awake it is never set back to 0.
	/// </summary>
	private int end_game;
	private float end_timer;
	private bool final_death;

	/// <summary>
	/// Caches image effect components from Camera.main and starts them disabled. All of them except
	/// lofi_palette are used without null checks, so the camera must carry them, the parent must
	/// have CameraFollowing and this object needs a child named Temp holding an Image.
	/// Brightness/contrast/gamma is left enabled, and the CRT effect follows the saved display
	/// setting.
	/// </summary>
	void Awake() {
		main_camera = Camera.main;
		camera_following = transform.parent.GetComponent<CameraFollowing>();
		sun_shaft = main_camera.GetComponent<SunshaftEffect>();
		sun_shaft.enabled = false;
		blur = main_camera.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
		blur.enabled = false;
		fisheye = main_camera.GetComponent<FisheyeEffect>();
		fisheye.enabled = false;
		glitch = main_camera.GetComponent<GlitchEffect>();
		glitch.enabled = false;
		color_correction = main_camera.GetComponent<ColorCorrectionRamp>();
		color_correction.enabled = false;
		levels = main_camera.GetComponent<Levels>();
		levels.enabled = false;
		grayscale = main_camera.GetComponent<Colorful.Grayscale>();
		grayscale.enabled = false;
		temp_renderer = transform.FindChild("Temp").GetComponent<Image>();
		temp_renderer.gameObject.SetActive(false);
		rgb_split = main_camera.GetComponent<RGBSplit>();
		rgb_split.enabled = false;
		wiggle = main_camera.GetComponent<Wiggle>();
		wiggle.enabled = false;
		bcg = main_camera.GetComponent<BrightnessContrastGamma>();
		analog_tv = main_camera.GetComponent<AnalogTV>();
		analog_tv.enabled = Toolbox.display_crt;
		lens_distortion_blur = main_camera.GetComponent<LensDistortionBlur>();
		lens_distortion_blur.enabled = false;
		lofi_palette = main_camera.GetComponent<LoFiPalette>();
		if(lofi_palette != null) {
			lofi_palette.enabled = false;
		}
		end_game = 0;
		end_timer = 0;
		final_death = false;
	}

	void Start() {
		// set default size
		if(GameManager.IsLevelUnzoomed()) {
			default_size = 6.75f;
		}
		else {
			default_size = 5.4f;
		}
		// Deferred Fog bug caused the screen to be cut in half, this fixes it in 16:9
		float targetaspect = 16f / 9f;
		float windowaspect = ((float)Screen.width / (float)Screen.height);
		// Ratio of the window's aspect to 16:9. Below 1 the view is shrunk vertically and
		// centered; above 1 it is shrunk horizontally. A 4:3 window gives 0.75, so height 0.75 and
		// y 0.125. A 21:9 window gives 1.3125, so width about 0.762 and x about 0.119.
		float scaleheight = windowaspect / targetaspect;
		if(scaleheight < 1f) {  // add letterbox
			Rect rect = main_camera.rect;
			rect.width = 1f;
			rect.height = scaleheight;
			rect.x = 0;
			rect.y = (1f - scaleheight) / 2f;
			main_camera.rect = rect;
		}
		else { // add pillarbox
			float scalewidth = 1f / scaleheight;
			Rect rect = main_camera.rect;
			rect.width = scalewidth;
			rect.height = 1f;
			rect.x = (1f - scalewidth) / 2f;
			rect.y = 0;
			main_camera.rect = rect;
		}
		// Applies the saved gamma and CRT settings at start; both methods are public and can be
		// called again.
		UpdateGamma();
		UpdateDisplay();
	}

	void Update () {
		// While paused nothing advances. The glitch effect is hidden and marked, and on resume it
		// comes back only if the end-game timer is running or berserk is playing.
		if(GameManager.IsPaused()) {
			if(glitch.enabled) {
				was_glitch_enabled = true;
				glitch.enabled = false;
			}
			return;
		}
		else if(was_glitch_enabled) {
			was_glitch_enabled = false;
			if(end_timer > 0 || GameManager.berserk_playing) {
				glitch.enabled = true;
			}
		}
		// Divides out Time.timeScale, so for a delta that scales with it, zooms and effects keep
		// their pace during slow motion (timeScale near 0.01).
		float real_delta = GameManager.delta / Time.timeScale;
		if(pulse == 1) {
			pulse_time += GameManager.delta / Time.timeScale;
			// Peak pulse depth: 0.25 for a light pulse, 0.75 for a hard one, 0.5 otherwise.
			float actual_max = pulse_light ? pulse_max * 0.5f : pulse_hard ? pulse_max * 1.5f : pulse_max;
			// Lerp clamps its factor to [0,1]. For a normal pulse, pulse_time 0.05 gives factor
			// 0.5 and current_pulse 0.25; at 0.1 it reaches 0.5 and the pulse turns back.
			current_pulse = Mathf.Lerp(0f, actual_max, pulse_time * pulse_speed);
			// set sun shaft intensity and range
			sun_shaft.sunShaftIntensity = current_pulse * default_sunshaft_intensity;
			sun_shaft.sunShaftBlurRadius = current_pulse * default_sunshaft_range;
			// set fisheye intensity
			fisheye.strengthX = -current_pulse * default_fisheye_intensity;
			fisheye.strengthY = current_pulse * default_fisheye_intensity;
			// set renderer saturation
			if(lofi_palette != null) {
				// The factor is doubled, so the palette is fully applied halfway to the peak.
				lofi_palette.Amount = Mathf.Lerp(0f, 1f, pulse_time * pulse_speed * 2f);
			}
			// when reach top, start reverse pulse
			if(current_pulse >= actual_max) {
				pulse = -1;
			}
			// update zoom
			main_camera.orthographicSize = default_size - current_pulse;

		}
		else if(pulse == -1) {
			// pulse_time counts back down. Lerp clamps a negative factor to 0, which makes
			// current_pulse exactly 0, so the equality check below can end the pulse.
			pulse_time -= GameManager.delta / Time.timeScale;
			float actual_max = pulse_light ? pulse_max * 0.5f : pulse_hard ? pulse_max * 1.5f : pulse_max;
			current_pulse = Mathf.Lerp(0f, actual_max, pulse_time * pulse_speed);
			// set sun shaft intensity and range
			sun_shaft.sunShaftIntensity = current_pulse * default_sunshaft_intensity;
			sun_shaft.sunShaftBlurRadius = current_pulse * default_sunshaft_range;
			// set fisheye intensity
			fisheye.strengthX = -current_pulse * default_fisheye_intensity;
			fisheye.strengthY = current_pulse * default_fisheye_intensity;
			// set renderer saturation
			if(lofi_palette != null) {
				lofi_palette.Amount = Mathf.Lerp(0f, 1f, pulse_time * pulse_speed * 2f);
			}
			// when reach bottom, stop
			if(current_pulse == 0f) {
				pulse = 0;
				sun_shaft.enabled = false;
				blur.enabled = false;
				fisheye.enabled = false;
				if(lofi_palette != null) {
					lofi_palette.Amount = 0f;
					lofi_palette.enabled = false;
				}
			}
			// update zoom
			main_camera.orthographicSize = default_size - current_pulse;
		}
		// fatality zoom
		else if(zoom == 1) {
			zoom_time += GameManager.delta / Time.timeScale;
			// lock zoom time to max 1
			if(zoom_time > 1) {
				zoom_time = 1;
			}
			Time.timeScale = Mathf.Lerp(Time.timeScale, zoom_timescale, real_delta * zoom_speed);
			// update zoom
			current_zoom = Mathf.Lerp(current_zoom, zoom_max, real_delta * zoom_speed);
			main_camera.orthographicSize = current_zoom;
			// move to char position
			Vector2 lerped = Vector2.Lerp(main_camera.transform.parent.position, new Vector2(char_zoomed.transform.position.x, char_zoomed.transform.position.y + 2.5f), GameManager.delta * zoom_speed / Time.timeScale);
			main_camera.transform.parent.position = new Vector3(lerped.x, lerped.y, 0f);
		}
		else if(zoom == -1) {
			// Return: eases time, size and position back toward 1, default_size and saved_pos.
			// Once zoom_time reaches 0 it snaps them exactly, since easing alone never lands on
			// the target.
			zoom_time -= GameManager.delta / Time.timeScale;
			Time.timeScale = Mathf.Lerp(Time.timeScale, 1f, real_delta * zoom_speed);
			// update zoom
			current_zoom = Mathf.Lerp(current_zoom, default_size, real_delta * zoom_speed);
			main_camera.orthographicSize = current_zoom;
			// reset position
			Vector2 lerped = Vector2.Lerp(main_camera.transform.parent.position, saved_pos, real_delta * zoom_speed);
			main_camera.transform.parent.position = new Vector3(lerped.x, lerped.y, 0f);
			if(zoom_time <= 0) {
				// Resets the zoomed character's Animator speed, shows the borders again and hands
				// the camera back to following.
				char_zoomed.GetComponent<Animator>().speed = 1;
				char_zoomed = null;
				zoom_time = 0f;
				zoom = 0;
				// update zoom
				main_camera.orthographicSize = default_size;
				main_camera.transform.parent.position = saved_pos;
				Time.timeScale = 1f;
				if(border_left != null) {
					border_left.SetActive (true);
				}
				if(border_right != null) {
					border_right.SetActive (true);
				}
				camera_following.Activate();
			}
		}
		// boss zoom
		else if(boss_zoom == 1) {
			zoom_time += GameManager.delta / Time.timeScale;
			// lock zoom time to max 1
			if(zoom_time > 1) {
				zoom_time = 1;
			}
			Time.timeScale = Mathf.Lerp(Time.timeScale, zoom_timescale, real_delta * boss_zoom_speed);
			// update zoom
			current_zoom = Mathf.Lerp(current_zoom, boss_zoom_max, real_delta * boss_zoom_speed);
			main_camera.orthographicSize = current_zoom;
			// move to char position
			Vector2 lerped = Vector2.Lerp(main_camera.transform.parent.position, new Vector2(boss_char_zoomed.transform.position.x, boss_char_zoomed.transform.position.y + 2.5f), real_delta * boss_zoom_speed);
			main_camera.transform.parent.position = new Vector3(lerped.x, lerped.y, 0f);
		}
		else if(boss_zoom == -1) {
			zoom_time -= GameManager.delta / Time.timeScale;
			Time.timeScale = Mathf.Lerp(Time.timeScale, 1f, real_delta * boss_zoom_speed);
			// update zoom
			current_zoom = Mathf.Lerp(current_zoom, default_size, real_delta * boss_zoom_speed);
			main_camera.orthographicSize = current_zoom;
			// reset position
			Vector2 lerped = Vector2.Lerp(main_camera.transform.parent.position, saved_pos, real_delta * boss_zoom_speed);
			main_camera.transform.parent.position = new Vector3(lerped.x, lerped.y, 0f);
			if(zoom_time <= 0) {
				boss_char_zoomed = null;
				zoom_time = 0f;
				boss_zoom = 0;
				// update zoom
				main_camera.orthographicSize = default_size;
				main_camera.transform.parent.position = saved_pos;
				Time.timeScale = 1f;
				if(border_left != null) {
					border_left.SetActive (true);
				}
				if(border_right != null) {
					border_right.SetActive (true);
				}
				camera_following.Activate();
			}
		}
		// player_zoom
		else if(player_zoom == 1) {
			zoom_time += GameManager.delta / Time.timeScale;
			Time.timeScale = Mathf.Lerp(Time.timeScale, player_zoom_timescale, real_delta * player_zoom_speed);
			// update zoom
			current_zoom = Mathf.Lerp(current_zoom, player_zoom_max, real_delta * player_zoom_speed);
			main_camera.orthographicSize = current_zoom;
			// move to char position
			Vector2 lerped = Vector2.Lerp(main_camera.transform.parent.position, new Vector2(player_char_zoomed.transform.position.x, player_char_zoomed.transform.position.y + 2.5f), GameManager.delta * player_zoom_speed / Time.timeScale);
			main_camera.transform.parent.position = new Vector3(lerped.x, lerped.y, 0f);
		}
		else if(player_zoom == -1) {
			zoom_time -= GameManager.delta / Time.timeScale;
			Time.timeScale = Mathf.Lerp(Time.timeScale, 1f, real_delta * player_zoom_speed);
			// update zoom
			current_zoom = Mathf.Lerp(current_zoom, default_size, real_delta * player_zoom_speed);
			main_camera.orthographicSize = current_zoom;
			// reset position
			Vector2 lerped = Vector2.Lerp(main_camera.transform.parent.position, saved_pos, real_delta * player_zoom_speed);
			main_camera.transform.parent.position = new Vector3(lerped.x, lerped.y, 0f);
			if(zoom_time <= 0) {
				player_char_zoomed = null;
				zoom_time = 0f;
				player_zoom = 0;
				// update zoom
				Time.timeScale = 1f;
				main_camera.orthographicSize = default_size;
				main_camera.transform.parent.position = saved_pos;
				if(border_left != null) {
					border_left.SetActive (true);
				}
				if(border_right != null) {
					border_right.SetActive (true);
				}
				camera_following.Activate();
			}
		}
		// event zoom
		else if(event_zoom == 1) {
			event_timer -= GameManager.delta / Time.timeScale;
			zoom_time += GameManager.delta / Time.timeScale;
			Time.timeScale = Mathf.Lerp(Time.timeScale, event_zoom_timescale, real_delta * event_zoom_speed);
			// update zoom
			current_zoom = Mathf.Lerp(current_zoom, event_zoom_max, real_delta * event_zoom_speed);
			main_camera.orthographicSize = current_zoom;
			// move to char position
			Vector2 lerped = Vector2.Lerp(main_camera.transform.parent.position, new Vector2(event_char_zoomed.transform.position.x, event_char_zoomed.transform.position.y + 2.5f), real_delta * event_zoom_speed);
			main_camera.transform.parent.position = new Vector3(lerped.x, lerped.y, 0f);
			// end event when timer is 0
			if(event_timer <= 0) {
				event_timer = 0f;
				GameManager.EndEvent();
				EndEvent();
			}
		}
		else if(event_zoom == -1) {
			zoom_time -= GameManager.delta / Time.timeScale;
			Time.timeScale = Mathf.Lerp(Time.timeScale, 1f, real_delta * event_zoom_speed);
			// update zoom
			current_zoom = Mathf.Lerp(current_zoom, default_size, real_delta * event_zoom_speed);
			main_camera.orthographicSize = current_zoom;
			// reset position
			Vector2 lerped = Vector2.Lerp(main_camera.transform.parent.position, saved_pos, real_delta * event_zoom_speed);
			main_camera.transform.parent.position = new Vector3(lerped.x, lerped.y, 0f);
			if(zoom_time <= 0) {
				event_char_zoomed = null;
				zoom_time = 0f;
				event_zoom = 0;
				// update zoom
				Time.timeScale = 1f;
				main_camera.orthographicSize = default_size;
				main_camera.transform.parent.position = saved_pos;
				if(border_left != null) {
					border_left.SetActive (true);
				}
				if(border_right != null) {
					border_right.SetActive (true);
				}
				camera_following.Activate();
			}
		}
		else if(player_death_zoom == 1) {
			player_death_timer -= GameManager.delta / Time.timeScale;
			zoom_time += GameManager.delta / Time.timeScale;
			grayscale.Amount = zoom_time / player_death_duration;
			Time.timeScale = Mathf.Lerp(Time.timeScale, player_death_zoom_timescale, real_delta * player_death_zoom_speed);
			// end event when timer is 0
			if(player_death_timer <= 0) {
				// Forces full grayscale when the timer runs out, then starts the fade back.
				grayscale.Amount = 1;
				player_death_timer = 0f;
				GameManager.EndPlayerDeath();
				EndPlayerDeath();
			}
		}
		else if(player_death_zoom == -1) {
			// Grayscale fades out as zoom_time drops; the component stays enabled at Amount 0.
			zoom_time -= GameManager.delta / Time.timeScale;
			grayscale.Amount = zoom_time / player_death_duration;
			Time.timeScale = Mathf.Lerp(Time.timeScale, 1f, real_delta * player_death_zoom_speed);
			if(zoom_time <= 0) {
				zoom_time = 0f;
				player_death_zoom = 0;
				// update zoom
				Time.timeScale = 1f;
				grayscale.Amount = 0;
			}
		}
		else if(main_camera.orthographicSize != default_size) { // reset camera size
			main_camera.orthographicSize = default_size;
			sun_shaft.enabled = false;
			blur.enabled = false;
			fisheye.enabled = false;
			if(lofi_palette != null) {
				lofi_palette.enabled = false;
			}
		}
		// fatality blur
		if(blur_fatality > 0f) {
			blur_fatality -= real_delta;
			if(!blur.enabled && blur_fatality <= 1f) {
				blur.enabled = true;
			}
			if(blur_fatality <= 0f) {
				blur_fatality = 0f;
				blur.enabled = false;
			}
		}
		// berserk blur
		if(lens_distortion_blur.enabled) {
			lens_distortion_blur.Distortion += real_delta * lens_distortion_blur_speed * lens_distortion_blur_dir;
			if(lens_distortion_blur.Distortion <= -0.2f) {
				lens_distortion_blur_dir = 1;
			}
			else if(lens_distortion_blur.Distortion >= 0f) {
				lens_distortion_blur_dir = -1;
			}
		}
		// flash
		if(flash_time > 0f) {
			flash_time -= real_delta * Global.flash_disappear_speed;
			Color temp_color = temp_renderer.color;
			temp_color.a = flash_time / 255f;
			if(temp_color.a < 0f) {
				temp_color.a = 0f;
			}
			temp_renderer.color = temp_color;
			levels.OutputL.x = flash_time;
			if(flash_time <= 0f) {
				flash_time = 0f;
				DeactivateFlash();
			}
		}
		// game end
		if(end_game == 1) {
			if(end_timer < 1f) {
				end_timer += real_delta * 0.5f;
				if(end_timer > 1f) {
					end_timer = 1f;
				}
				current_pulse = Mathf.Lerp(1f, 2f, end_timer * pulse_speed);
				// set sun shaft intensity and range
				sun_shaft.sunShaftIntensity = current_pulse * 0.2f * default_sunshaft_intensity;
				sun_shaft.sunShaftBlurRadius = current_pulse * 0.2f * default_sunshaft_range;
				// set glitch intensity
				glitch.intensity = end_timer * 6;
				wiggle.Frequency = wiggle_scale * end_timer;
			}
		}
		else if(end_game == 2) {
			end_timer -= real_delta * 0.5f;
			if(end_timer < 0f) {
				end_timer = 0f;
			}
			current_pulse = Mathf.Lerp(0f, 2f, end_timer * pulse_speed);
			// set sun shaft intensity and range
			sun_shaft.sunShaftIntensity = current_pulse * 0.2f * default_sunshaft_intensity;
			sun_shaft.sunShaftBlurRadius = current_pulse * 0.2f * default_sunshaft_range;
			// set glitch intensity
			glitch.intensity = end_timer * 6;
			wiggle.Frequency = wiggle_scale * end_timer;
			if(end_timer == 0f) {
				end_timer = 0f;
				pulse = 0;
				sun_shaft.enabled = false;
				glitch.enabled = false;
				if(GameManager.good_ending) {
					wiggle.Frequency = 0f;
					wiggle.enabled = false;
				}
				else {
					wiggle.Frequency = wiggle_scale;
				}
			}
		}
		// rgb split effect
		if(rgb_split.enabled) {
			if(rgb_split_dir == 1) {
				rgb_split.Angle += (end_game == 1 ? rgb_split_speed * 2f : rgb_split_speed) * real_delta;
			}
			else {
				rgb_split.Amount -= rgb_split_end_speed * real_delta;
				if(rgb_split.Amount <= 0f) {
					rgb_split_dir = 0;
					rgb_split.enabled = false;
				}
			}
		}
		// final death
		if(final_death) {
			wiggle.Amplitude -= real_delta * 0.1f;
			if(wiggle.Amplitude <= 0f) {
				wiggle.Amplitude = 0.1f;
				wiggle.enabled = false;
			}
		}
	}

	/// <summary>
	/// Starts a pulse from wherever pulse_time stands and is ignored during a fatality. Sun shafts
	/// are enabled only when a player is given, and they radiate from that player's transform.
	/// </summary>
	public void Pulse(Player player = null, bool hard = false) {
		if(GameManager.IsPlayingFatality()) {
			return;
		}
		// set start
		pulse = 1;
		pulse_light = false;
		pulse_hard = hard;
		// enable effects
		if(player != null) {
			sun_shaft.enabled = true;
			sun_shaft.sunTransform = player.transform;
		}
		blur.enabled = true;
		fisheye.enabled = true;
		if(lofi_palette != null) {
			lofi_palette.enabled = true;
		}
	}

	/// <summary>
	/// Half-depth pulse with blur and fisheye only; the sun shaft and palette stay as they are.
	/// </summary>
	public void PulseLight() {
		if(GameManager.IsPlayingFatality()) {
			return;
		}
		// set start
		pulse = 1;
		pulse_light = true;
		pulse_hard = false;
		// enable effects
		blur.enabled = true;
		fisheye.enabled = true;
	}

	/// <summary>
	/// Enables the glitch, the colour ramp and a lens distortion that starts at 0 and moves
	/// negative. Pausing and resuming brings the glitch back only while GameManager reports berserk
	/// playing.
	/// </summary>
	public void ActiveBerserk(Player player) {
		// enable effects
		glitch.enabled = true;
		glitch.intensity = 5;
		color_correction.enabled = true;
		lens_distortion_blur.enabled = true;
		lens_distortion_blur.Distortion = 0f;
		lens_distortion_blur_dir = -1;
	}

	public void EndBerserk() {
		// disable effects
		glitch.enabled = false;
		color_correction.enabled = false;
		lens_distortion_blur.enabled = false;
	}

	/// <summary>
	/// Saves the parent position to return to, hides the borders and stops camera following. Update
	/// runs the zoom until EndFatality starts the return.
	/// </summary>
	public void ActiveFatality(Character c) {
		char_zoomed = c;
		zoom = 1;
		saved_pos = main_camera.transform.parent.position;
		if(border_left != null) {
			border_left.SetActive (false);
		}
		if(border_right != null) {
			border_right.SetActive (false);
		}
		camera_following.Deactivate();
	}

	// blur when taking a fatality or being hit by one
	protected void TakeFatality() {
		// A 1.6 s countdown, with 0.6 s passing before the blur shows.
		blur_fatality = 1.6f;
	}

	public void EndFatality() {
		zoom = -1;
	}

	/// <summary>
	/// The return starts by itself after event_duration, so no public end call is needed.
	/// </summary>
	public void ActivateEvent(Character c) {
		event_timer = event_duration;
		event_char_zoomed = c;
		event_zoom = 1;
		saved_pos = main_camera.transform.parent.position;
		if(border_left != null) {
			border_left.SetActive (false);
		}
		if(border_right != null) {
			border_right.SetActive (false);
		}
		camera_following.Deactivate();
	}

	protected void EndEvent() {
		event_zoom = -1;
	}

	/// <summary>
	/// Only time and grayscale are affected; the timer ends it after player_death_duration (1.2 s)
	/// and notifies GameManager.
	/// </summary>
	public void ActivatePlayerDeath(Character c) {
		player_death_timer = player_death_duration;
		player_death_zoom = 1;
		grayscale.Amount = 0;
		grayscale.enabled = true;
	}

	public void EndPlayerDeath() {
		player_death_zoom = -1;
	}

	public void ForceEndPlayerDeath() {// called when checkpoint respawning
		// Skips the fade: clears the state, restores normal time and removes grayscale at once.
		// zoom_time is shared, so any zoom in progress loses its clock as well.
		player_death_zoom = 0;
		player_death_timer = 0;
		zoom_time = 0;
		Time.timeScale = 1;
		grayscale.Amount = 0;
		grayscale.enabled = false;
	}

	/// <summary>
	/// Like ActiveFatality, but the return starts only when EndPlayerSpecialMove is called.
	/// </summary>
	public void ActivatePlayerSpecialMove(Character p) {
		player_char_zoomed = p;
		player_zoom = 1;
		saved_pos = main_camera.transform.parent.position;
		if(border_left != null) {
			border_left.SetActive (false);
		}
		if(border_right != null) {
			border_right.SetActive (false);
		}
		camera_following.Deactivate();
	}

	public void EndPlayerSpecialMove() {
		player_zoom = -1;
	}

	/// <summary>
	/// Like ActiveFatality but with the boss zoom values; EndBossDeath starts the return.
	/// </summary>
	public void ActiveBossDeath(Character c) {
		boss_char_zoomed = c;
		boss_zoom = 1;
		saved_pos = main_camera.transform.parent.position;
		if(border_left != null) {
			border_left.SetActive (false);
		}
		if(border_right != null) {
			border_right.SetActive (false);
		}
		camera_following.Deactivate();
	}

	public void EndBossDeath() {
		boss_zoom = -1;
	}

	/// <summary>
	/// Glitch intensity 10 lasts only until the next Update, which sets it from end_timer; wiggle
	/// starts at frequency 0 and ramps up.
	/// </summary>
	public void ActiveEndGame() {
		sun_shaft.enabled = true;
		glitch.enabled = true;
		glitch.intensity = 10f;
		rgb_split.enabled = true;
		rgb_split_dir = 1;
		wiggle.Frequency = 0f;
		wiggle.enabled = true;
		end_game = 1;
	}

	/// <summary>
	/// The RGB split is disabled right away, so Update's fade branch never runs for it.
	/// </summary>
	public void EndEndGame() {
		rgb_split.enabled = false;
		rgb_split_dir = -1;
		end_game = 2;
	}

	// flash screen white with given opacity
	public void ActivateFlash(float opacity) {
		// Opacity seeds both the Levels low output and the fade counter; the frame grab happens in
		// the next OnPostRender.
		levels.enabled = true;
		flash_time = levels.OutputL.x = opacity;
		do_temp_render = true; // grab opengl framebuffer and display it behind Flash on Canvas
	}

	protected void DeactivateFlash() {
		levels.enabled = false;
		temp_renderer.gameObject.SetActive(false);
	}

	// rgb split effect
	public void ActivateRGBSplitEffect() {
		// Starts rotating at zero amount. UpdateRGBSplitEffect then sets the strength, e.g.
		// percent 0.5 gives 4 * 0.5 = 2.
		rgb_split_dir = 1;
		rgb_split.enabled = true;
		rgb_split.Amount = 0f;
		rgb_split.Angle = 0f;
	}

	public void UpdateRGBSplitEffect(float percent) {
		rgb_split.Amount = rgb_split_amount_max * percent;
	}

	/// <summary>
	/// Leaves the effect enabled so that Update fades it out.
	/// </summary>
	public void DeactivateRGBSplitEffect() {
		rgb_split_dir = -1;
	}

	public void EndFinalDeath() {
		final_death = true;
	}

	/// <summary>
	/// Runs only when a flash asked for it. It copies the whole screen into a new RGB24 texture,
	/// wraps it in a sprite with a centered pivot and shows it once on the Temp image.
	/// </summary>
	public void OnPostRender() { // grab frambuffer to use in temp
		if(do_temp_render) {
			Texture2D tex = new Texture2D(Screen.width, Screen.height,TextureFormat.RGB24,false);
			tex.ReadPixels(new Rect (0,0,Screen.width, Screen.height), 0, 0,false);
			tex.Apply();
			Sprite sprite = Sprite.Create(tex, new Rect (0f,0f,tex.width, tex.height), new Vector2(0.5f,0.5f));
			temp_renderer.sprite = sprite;
			temp_renderer.gameObject.SetActive (true);
			do_temp_render = false;
		}
	}

	/// <summary>
	/// Maps the gamma setting, where 100 is neutral, to a multiplier: 100 gives 1, 150 gives 1.5
	/// and 50 gives 0.5.
	/// </summary>
	public void UpdateGamma() {
		float gamma = Toolbox.gamma;
		bcg.Gamma = 1 + (gamma - 100) / 100;
	}

	public void UpdateDisplay() {
		analog_tv.enabled = Toolbox.display_crt;
	}
}
