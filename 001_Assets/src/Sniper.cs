/*
 * Moves a jittering sniper sight toward a target Player and draws a line to it from just outside
 * the camera view. Getting close to the target's blood point locks the sight, and after shot_time
 * it fires. That shot hurts and damages the target if the target is still near, and otherwise
 * spawns an impact. Activate picks the target from player_index, and Update pauses during a
 * fatality, while the target is dead and for a second after a hit.
 */
using UnityEngine;

public class Sniper : MonoBehaviour {

	public int player_index = -1;
	public GameObject shot_impact;
	public float shot_time = 5.0f;
	/// <summary>
	/// Counts down only while locked, and is reset to shot_time at each shot.
	/// </summary>
	float shot_time_left = 1.0f;
	public float speed = 3;
	/// <summary>
	/// Set to one second after a hit, and while it is positive Update skips everything else.
	/// </summary>
	float lock_timer = 0;
	public float hit_range = 0.1f;
	public Vector2 shot_ejection = new Vector2(8,3);
	public float shot_damage = 2.0f;
	Player target = null;
	bool locked = false;
	bool is_right_side = true;
	float deactivation_timer = 0;
	public float lock_shake = 0.01f;

	LineRenderer line_renderer;

	AudioManager audio_manager;
	
	void Awake () {
		audio_manager = GetComponent<AudioManager>();
	}

	// Use this for initialization
	void Start () {
		shot_time_left = shot_time;

		// workaround for sorting layer and order
		TrailRenderer tr = GetComponent<TrailRenderer>();
		tr.sortingLayerName = "Foreground";
		line_renderer = GetComponent<LineRenderer>();
		line_renderer.sortingLayerName = "Foreground";
		line_renderer.sortingOrder = 0;
	}

	// Update is called once per frame
	void Update () {

		if( GameManager.IsPlayingFatality() ) return;
		
		float delta_time = GameManager.delta;

		if( lock_timer > 0 ) {
			lock_timer -= delta_time;
			return;
		}

		Vector2 pos = transform.position;
		// The jitter is applied before pos is used for the line end below.
		pos.x += Random.Range( -lock_shake, lock_shake );
		pos.y += Random.Range( -lock_shake, lock_shake );
		transform.position = pos;

		if( target != null && target.sample == false ) {

			if( target.GetLife() == 0 ) {
				// A dead target hides the line and arms a two-second delay before it returns.
				deactivation_timer = 2.0f;
				if( line_renderer.enabled ) line_renderer.enabled = false;
				return; // not kill player if alredy dead
			} else if( !line_renderer.enabled ) {
				// Once the target has life again, this waits out that delay, and aiming resumes on
				// the frame after the line is shown.
				deactivation_timer -= delta_time;
				if( deactivation_timer <= 0.0f ) line_renderer.enabled = true;
				return; // not shoot if player is dead
			}

			// check hit range
			if( target.CanTakeDamage() && Vector2.Distance( transform.position, target.action_point_blood.transform.position ) <= hit_range ) {
				locked = true;
			}

			// draw line
			line_renderer.SetPosition( 0, Camera.main.ViewportToWorldPoint(new Vector3( (is_right_side?1.1f:-0.1f), 1.1f, 0 )) );
			line_renderer.SetPosition( 1, new Vector2( pos.x - 0.01f, pos.y - 0.01f ) );

			// The sight aims 2.5 units above the target's ground box.
			transform.position = Vector3.MoveTowards( transform.position, target.ground_box.transform.position + Vector3.up*2.5f, speed * delta_time );

		}

		if( locked ) {
			shot_time_left -= delta_time;
			if( shot_time_left <= 0 ) {
				shot_time_left = shot_time;
				target.StartVibration( Vibration.Type.WEAPON );
				if( target.is_bot ) {
					// A bot dashes against its facing direction before the hit check.
					target.Dash( new Vector2( target.dash_speed.x*-target.dir_x, 0 ) );
				}
				// verify if target is again in range
				if( target.CanTakeDamage() && Vector2.Distance( transform.position, target.action_point_blood.transform.position ) <= (hit_range*2) ) {
					target.HurtReal( new Vector2( -target.dir_x*shot_ejection.x, shot_ejection.y ) );
					target.LaunchEmitBlood( BloodEmitter.EmissionType.HEAD_GUN_EXPLOSION );
					target.Damage( shot_damage );
					audio_manager.PlaySound( Soundbank.hit_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false, false );
					GameManager.camera_shake.Shake( CameraShake.ShakeType.WEAPON_GUN );
					lock_timer = 1.0f;
					GameAchievements.player_sniped = true;
				} else if( shot_impact ) {
					Instantiate( shot_impact, transform.position, Quaternion.Euler( Vector3.zero ) );
					audio_manager.PlaySound( Soundbank.miss_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false, false );
				}
				locked = false;
			}
		}
	}

	public void SetTarget( Player p ) {
		target = p;
	}

	public void SetSide( bool is_right ) {
		is_right_side = is_right;
	}

	protected void Activate() {
		// player_index is 1-based, and 0 or -1 leaves no target. Even slots, players 1 and 3, put
		// the line on the right. A null slot reached before the match destroys the sniper.
		if( player_index > 0 ) {
			Player[] players = GameManager.GetPlayers();
			for( int i = 0; i < 4; i++ ) {
				Player p = players[i];
				if( p == null ) {
					// no player available
					Destroy( gameObject );
				} else if( i == (player_index - 1) ) {
					SetTarget( p );
					SetSide(( (i%2)==0 ));
					break;
				}
			}
		}
	}
}
