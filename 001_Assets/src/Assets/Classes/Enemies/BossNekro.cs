/*
 * Drives a boss enemy that keeps teleporting, picks one of four attacks on each reappearance, and
 * can split into two linked clones when its life first runs out. Animation-timed methods (the ones
 * marked "Dans l'animation") do the work: LaunchTeleport sets special to 1, Teleport chooses the
 * attack and the spot, EndTeleport arms cooldowns and fades the boss in, and EndArm or
 * CheckWaveDuration close the attack. The static force-field fields are shared by every BossNekro
 * instance, clones included, and tell all of them whether a wind attack or its breathless
 * aftermath is running. Damage and Die handle the clone split, the death cinematic and teardown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BossNekro : Enemy
{
	/// <summary>
	/// Static, so one timer serves all instances; it counts down in Update only while this boss has
	/// punch 4.
	/// </summary>
	public static float force_field_timer = 0;
	public static bool is_breathless = false;
	/// <summary>
	/// Vector2.zero means no field is active, which is why Teleport nudges a computed position that
	/// lands exactly on zero.
	/// </summary>
	public static Vector2 force_field_position = Vector2.zero;
	public static float force_field_current_wind_force = 0;

	private List<Player> player_list = new List<Player>();

	public float arm_damage;
	public float arm_cooldown;
	private float arm_timer;
	public float jump_cooldown;
	private float jump_timer;
	public float force_field_wind_force;
	public float force_field_wind_force_during_transformation;
	public float force_field_duration;
	public float force_field_end_duration;
	private float force_field_end_timer;
	private Player player_target;

	private float arm_range;
	/// <summary>
	/// Sprite opacity from 0 to 1; alpha_transition is +1 to fade in, -1 to fade out, 0 to hold,
	/// scaled by alpha_transition_speed (3 gives a full fade in about a third of a second).
	/// </summary>
	private float current_alpha;
	private float alpha_transition;
	private float alpha_transition_speed = 3.0f;
	public GameObject wave_bubble;
	[HideInInspector]
	public ParticleSystem particle_blood;
	[HideInInspector]
	public ParticleSystem particle_smoke;
	[HideInInspector]
	public BossNekro other_boss;
	public BossNPCSpawner spawner;
	public bool wait_before_teleport;
	public GameObject[] nekros;
	public GameObject end_good_cinematic;
	public GameObject end_bad_cinematic;

	public Vector3 attacks_random = Vector3.zero;
	public Vector2 attacks_random_when_breathless = Vector2.zero;
	public Vector2 teleport_x_interval = Vector2.zero;
	public Vector2 teleport_y_interval = Vector2.zero;
	public Vector2 arm_ejection_force = Vector2.zero;
	public float arm_size_up = 1.5f;
	public float arm_collider_size = 1.0f;
	public int nb_bubbles = 32;
	public Vector2 wave_speed_default = new Vector2(8.0f, 3.0f);
	public Vector2 wave_speed_damaged1 = new Vector2(8.0f, 3.0f);
	public Vector2 wave_speed_damaged2 = new Vector2(8.0f, 3.0f);
	public Vector2 game_zone_x = Vector2.zero;
	public Vector2 game_zone_y = Vector2.zero;
	/// <summary>
	/// While non-zero, LateUpdate pins the boss to this point every frame; zero is the "not pinned"
	/// value.
	/// </summary>
	private Vector2 force_field_ground_position = Vector2.zero;

	protected override void Awake()
	{
		base.Awake();

		particle_blood = action_point.transform.FindChild("ParticleBlood") != null ? action_point.transform.FindChild("ParticleBlood").GetComponent<ParticleSystem>() : null;
		particle_smoke = action_point.transform.FindChild("ParticleSmoke") != null ? action_point.transform.FindChild("ParticleSmoke").GetComponent<ParticleSystem>() : null;
	}

	protected override void Start()
	{
		base.Start();

		can_fall = false;
		can_dash = true;
		invulnerability = invincible = true;
		// Without a spawner, or with wait_before_teleport, the boss starts fully visible and fades
		// out; otherwise current_alpha keeps its default of 0.
		if(spawner != null)
		{
			spawner.Activate();
		}
		ResetForceField();
		if (wait_before_teleport)
		{
			StartCoroutine(WaitAndLaunchTeleport());
		}
		else
		{
			LaunchTeleport();
		}
		if (wait_before_teleport || spawner == null)
		{
			current_alpha = 1;
			alpha_transition = -1;
		}
	}

	protected override void Update ()
	{
		float delta_time = GameManager.delta;

		// Mort
		if (current_life == 0)
		{
			if(Toolbox.Instance.audio_source.pitch > 1)
			{
				Toolbox.Instance.audio_source.pitch -= delta_time;
				if(Toolbox.Instance.audio_source.pitch < 1)
				{
					Toolbox.Instance.audio_source.pitch = 1;
				}
			}
			return;
		}

		if(other_boss != null)
		{
			// The lost-life fraction goes from 0 at full life toward 1 at death, so the effect
			// grows as the linked clone is hurt.
			GameManager.camera_zoom.UpdateRGBSplitEffect((life - current_life)/life);
		}
		// Dash
		if (dash != 0)
		{
			Move(current_dash.x, current_dash.y);
			if (!slashing)
			{
				// Unless slashing, the dash speeds up each frame in the direction it already has,
				// by speed.x per second.
				current_dash.x += Mathf.Sign(current_dash.x) * speed.x * delta_time;
			}
		}
		// Attaque de type "sword"
		if (slashing)
		{
			if (focus)
			{
				Slash();
			}
			else
			{
				EndSlash();
			}		
		}
		// Attaque de type "hypnosis"
		if (punch == 4 && force_field_timer > 0)
		{
			force_field_timer -= delta_time;
		}
		else if(force_field_end_timer > 0)
		{
			force_field_end_timer -= delta_time;
			if(force_field_end_timer <= 0)
			{
				is_breathless = false;
				force_field_end_timer = 0;
				force_field_ground_position = Vector2.zero;
				LaunchTeleport();
				LaunchDisappear();
			}
		}
		// Attaque circulaire
		if (arm_timer > 0)
		{
			arm_timer -= delta_time;
			if (arm_timer <= 0)
			{
				arm_timer = 0;
			}
		}
		if (jump_timer > 0)
		{
			jump_timer -= delta_time;
			if (jump_timer <= 0)
			{
				jump_timer = 0;
			}
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();

		// Written to both the root and the ground box after base.LateUpdate, so the pin overrides
		// any movement made during the frame.
		if (force_field_ground_position != Vector2.zero)
		{
			Transform t = ground_box.transform;
			Vector3 pos = new Vector3(force_field_ground_position.x, force_field_ground_position.y, 0);
			transform.position = pos;
			t.position = pos;
		}

		// On met les particules du sang derrière celles de la fumée
		if (particle_blood != null)
		{
			particle_smoke.GetComponent<Renderer>().sortingOrder = sprite_renderer.sortingOrder - 1;
			particle_blood.GetComponent<Renderer>().sortingOrder = sprite_renderer.sortingOrder + 1;
		}
	
		if (alpha_transition != 0)
		{
			current_alpha += alpha_transition * alpha_transition_speed * GameManager.delta;
			if (current_alpha < 0)
			{				
				alpha_transition = 0;
				current_alpha = 0;
			}
			else if(current_alpha > 1)
			{
				alpha_transition = 0;
				current_alpha = 1;
			}
		}
		sprite_renderer.color = new Color(1, 1, 1, current_alpha);
		if (shadow_maker != null)
		{
			shadow_maker.SetAlpha(sprite_renderer.color.a);
		}
		if (other_boss != null)
		{
			// Pitch rises from 1 to 1.5 as life drops; the dead branch of Update brings it back
			// down.
			Toolbox.Instance.audio_source.pitch = 1 + ((life - current_life)/life) * 0.5f;
		}
	}

	void OnEnable()
	{
		player_list = new List<Player>(GameManager.GetAvailablePlayers());

		// Adds ceil((players - 1) * coeff) life, e.g. 3 players with coeff 0.4 gives ceil(0.8) = 1
		// extra; a single player adds nothing.
		life += (int)Mathf.Ceil((player_list.Count - 1) * Global.boss_life_coeff_per_player);
		current_life = life;

		if(nekros.Length > 0)
		{
			Soundbank.Instance.ChangeSnapshot(Soundbank.SnapshotType.NEKRO_PART_3);
		}
	}

	#region Animations

	// Disparaît - fait récupérer l'action durant l'animation
	private void LaunchTeleport()
	{
		// A dead boss never teleports again, so late animation events cannot revive it.
		if (current_life <= 0)
		{
			return;
		}
		// The boss is invincible from here until CheckWaveDuration clears it after a wind attack.
		invulnerability = invincible = true;
		struck = hited = false;
		special = 1;
		EndArm();
		StopParticleEmissions();
	}

	private IEnumerator WaitAndLaunchTeleport()
	{
		yield return new WaitForSeconds(0.5f);
		LaunchTeleport();
	}

	private void ResetSpecial()
	{
		special = 0;
	}

	// Dans l'animation
	private void Teleport()
	{
		special = 0;
		StopParticleEmissions();
		
		// One roll in [0,1] picks the attack against the thresholds: e.g. with attacks_random
		// (0.5, 0.8, 0.9), 0.95 gives wind, 0.85 jump, 0.6 arm and 0.3 dash; a blocked jump or arm
		// falls through to the next lower attack.
		float rand = Random.Range(0.0f, 1.0f);
		Vector2 shift_player_position;
		int dir_x_target;
		if (rand > attacks_random.z && force_field_timer == 0 && !is_breathless)
		{
			punch = 4;
			force_field_position = new Vector2((teleport_x_interval.x + teleport_x_interval.y)/2,
			                                   teleport_y_interval.y - 1);
			// Keeps the field position off Vector2.zero, which would read as "no field".
			if(force_field_position == Vector2.zero)
			{
				force_field_position.x += 0.1f;
			}
			Transform t = ground_box.transform;
			Vector3 pos = new Vector3(force_field_position.x, force_field_position.y, 0);
			transform.position = pos;
			t.position = pos;
		}
		else
		{
			// With no punchable player, charge is set to 1 and the boss stays where it is without
			// an attack.
			if(!CheckTeleport())
			{
				return;
			}
			shift_player_position = player_target.ground_box.transform.position;
			// The boss appears on the side nearer the arena centre: a player at negative x gets
			// the boss 8 units to their right, otherwise 8 to their left.
			dir_x_target = shift_player_position.x < 0 ? 1 : -1;
			if (dir_x == dir_x_target)
			{
				DoFlip();
			}
			// While a wind field or breathless phase is active, the breathless thresholds replace
			// the normal ones.
			if (rand >= (force_field_timer > 0 || is_breathless ? attacks_random_when_breathless.y : attacks_random.y) &&
			    jump_timer == 0)
			{
				punch = 3;
			}
			else if (rand >= (force_field_timer > 0 || is_breathless ? attacks_random_when_breathless.x : attacks_random.x) &&
			         arm_timer == 0)
			{
				punch = 2;
				bool dir_y_target = Random.Range(0.0f, 1.0f) > 0.5f;
				
				Transform t = ground_box.transform;
				// The arm attack starts from one horizontal edge of game_zone_x at a random
				// height, then DoFlip is called when dir_x == 1 does not match the chosen side.
				Vector3 pos = new Vector3(dir_y_target ? game_zone_x.x : game_zone_x.y, Random.Range(game_zone_y.x, game_zone_y.y), 0);
				transform.position = pos;
				t.position = pos;
				
				if (dir_y_target != (dir_x == 1))
				{
					DoFlip();
				}
			}
			else
			{
				punch = 1;
				Transform t = ground_box.transform;
				Vector3 pos = new Vector3(shift_player_position.x + dir_x_target * 8, shift_player_position.y, 0);
				transform.position = pos;
				t.position = pos;
			}
		}
	}

	// Choisit un personnage ciblable au hasard
	private bool CheckTeleport()
	{
		List<Player> players = GameManager.GetPunchablePlayers();
		if (players.Count == 0)
		{
			charge = 1;
			return false;
		}

		player_target = players[Random.Range(0, players.Count)];
		charge = 0;

		return true;
	}

	// Dans l'animation
	private void EndTeleport()
	{
		// For every attack but wind, a target that vanished, died or is already punched cancels
		// the attack and starts a new teleport.
		if(punch < 4 &&
		   (player_target == null || player_target.GetLife() == 0 || player_target.punched))
		{
			charge = 0;
			punch = 0;
			LaunchTeleport();
			return;
		}

		if (punch == 3)
		{
			jump_timer = jump_cooldown;
			PlaySound(Soundbank.jump_sound, Soundbank.Category.CHARACTER);
		}
		// On active l'attaque circulaire
		else if(punch == 2)
		{
			arm_range = 0;
			arm_timer = arm_cooldown;
		}
		// Attaque par hypnose
		else if (punch == 4)
		{
			charge = 0;
			force_field_timer = force_field_duration;
			force_field_current_wind_force = force_field_wind_force;
			// Pins the boss where it appeared for the whole wind attack and its breathless
			// aftermath.
			force_field_ground_position = ground_box.transform.position;
			PlaySound(Soundbank.force_field_sound, Soundbank.Category.CHARACTER);
		}

		// On lance les particules si le boss n'est pas mort
		if (current_life > 0)
		{
			if(particle_blood != null)
			{
				particle_blood.Play();
			}
			if(particle_smoke != null)
			{
				particle_smoke.Play();
			}
		}

		alpha_transition = 1;
		charge = 0;
	}

	// Le boss disparaît sois en achevant son animation "Teleport", soit en finissant sont animation hypnose
	protected void LaunchDisappear()
	{
		alpha_transition = -1;
	}

	protected void PlayArmSound()
	{
		PlaySound(Soundbank.throw_arm_sound, Soundbank.Category.CHARACTER);
	}

	// Dans l'animation
	protected void CheckArm()
	{
		// On agrandit la zone d'effet
		arm_range += arm_size_up;
		// Each call widens the reach by arm_size_up, capped at 30 units.
		if (arm_range > 30)
		{
			arm_range = 30;
		}
		Vector2 position = ground_box.transform.position;
		// Pour chaque boite qui colisionne
		RaycastHit2D[] hits = Physics2D.BoxCastAll(new Vector2(position.x + arm_range * dir_x / 2, position.y), new Vector2(arm_range, arm_collider_size), 0, Vector2.right, 0, 1 << LayerMask.NameToLayer("GroundHitbox"));
		foreach(RaycastHit2D hit in hits)
		{
			Collider2D col = hit.collider;
			
			// Skips the boss's own ground box so it never hits itself.
			if (col == null || col.gameObject.GetInstanceID() == ground_box.GetInstanceID())
			{
				continue;
			}
			
			Transform parent = col.transform.parent;
			if (parent != null)
			{
				Character character = parent.GetComponentInChildren<Character>();
				// Bosses, dead characters, already punched ones and frozen ones are ignored, so a
				// character in the box is hit only while all these checks pass.
				if (character != null && character.char_name != Character.Name.BOSS && character.GetLife() > 0 && !character.punched && character.freeze_cooldown == 0)
				{
					character.PlaySound(Soundbank.attack_sound, Soundbank.Category.NEKRO, character.char_name, true);
					character.HurtForce(new Vector2(arm_ejection_force.x * dir_x, arm_ejection_force.y));
					character.Damage(arm_damage);
				}
			}
		}
	}
	
	// Dans l'animation
	private void EndArm()
	{
		punch = 0;
	}

	// Début du dash
	protected void DashPunch()
	{
		if(player_target != null && player_target.ground_box != null)
		{
			Vector2 direction = (player_target.ground_box.transform.position - ground_box.transform.position).normalized;
			// Aims at the target at a fifth of the dash speed on each axis; with no target the
			// default Dash is used.
			Dash(new Vector2(direction.x * dash_speed.x * 0.2f, direction.y * dash_speed.y * 0.2f));
		}
		else
		{
			Dash();
		}
	}

	// Dans l'animation
	protected void HardSlash()
	{
		DoLaunchSlash(1, true);
		StartSlash();
	}

	// Dans l'animation
	protected void StartFall()
	{
		Transform t = ground_box.transform;
		Vector3 pos = new Vector3((teleport_x_interval.x + teleport_x_interval.y)/2, 
		                          (teleport_y_interval.x + teleport_y_interval.y)/2, 
		                          0);
		transform.position = pos;
		t.position = pos;
		current_alpha = 1;
		foreach(Player player in player_list)
		{
			// Smash later damages only grounded players, so bots that can act jump here.
			if (player.is_bot && player.IsInputAvailable(true))
			{
				player.LaunchJump();
			}
		}
		PlaySound(Soundbank.fall_sound, Soundbank.Category.CHARACTER);
	}

	// Dans l'animation
	protected void Smash()
	{
		List<Player> players = GameManager.GetPunchablePlayers();
		foreach (Player player in players)
		{
			if (player.grounded && !player.IsDashing())
			{
				player.Vibrate(Vibration.Type.SMASH_DOWN);
				// Knock-back follows each victim's own facing, 3 units sideways and 1 up.
				player.DoEject(new Vector2(player.dir_x * 3, 1));
				player.Damage(punch_damage);
			}
		}
		List<Enemy> enemies = GameManager.GetEnemies();
		foreach(Enemy enemy in enemies)
		{
			if(enemy.grounded && !enemy.IsDashing() && enemy.char_name != Character.Name.BOSS)
			{
				enemy.DoEject(new Vector2(enemy.dir_x * 3, 1));
				enemy.Damage(punch_damage);
			}
		}
		PlaySound(Soundbank.fall_hard_sound, Soundbank.Category.CHARACTER);
		GameManager.camera_shake.Shake(CameraShake.ShakeType.BOSS_NEKRO_FALL);
	}

	// Effet "wave"
	protected void EmitBubbles()
	{
		Vector2 speed = wave_speed_default;
		// Bubble speed changes at thirds of life: e.g. with life 90, at most 30 uses damaged2, at
		// most 60 damaged1.
		if (current_life <= life/3)
		{
			speed = wave_speed_damaged2;
		}
		else if(current_life <= 2 * life/3)
		{
			speed = wave_speed_damaged1;
		}
		// The loop runs nb_bubbles + 1 times, spreading bubbles from 180 to 360 degrees, a lower
		// half-circle, with both ends included.
		for(int i = 0; i <= nb_bubbles; i++)
		{
			GameObject new_bubble = Instantiate(wave_bubble, transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;
			BossBubble bubble = new_bubble.GetComponent<BossBubble>();
			float angle = 180 + i * (180f/nb_bubbles);
			bubble.StartMovement(angle, new Vector3(Mathf.Cos(Mathf.Deg2Rad * angle),
			                                        Mathf.Sin(Mathf.Deg2Rad * angle), 0), speed);
		}
		GameManager.camera_zoom.PulseLight();
		PlaySound(Soundbank.throw_sound, Soundbank.Category.CHARACTER);
	}

	// Vérifie quand le vent doit se terminer
	protected void CheckWaveDuration()
	{
		// Ends the wind attack once its timer has run out: the boss becomes vulnerable and the
		// breathless countdown begins.
		if(force_field_timer <= 0)
		{
			force_field_timer = 0;
			invulnerability = invincible = false;
			punch = 0;
			force_field_position = Vector2.zero;
			force_field_current_wind_force = 0;
			force_field_end_timer = force_field_end_duration;
			is_breathless = true;
		}
	}

	// Remet les valeurs à zéro de vent
	private void ResetForceField()
	{
		force_field_timer = 0;
		is_breathless = false;
		force_field_position = Vector2.zero;
		force_field_current_wind_force = 0;
	}

	// Création d'un clone qui devra être tué pour mourrir pour de vrai
	protected void SpawnNekros()
	{
		// On prépare le premier clone
		GameObject new_clone = nekros[0];
		// The two clones appear on either side of the boss along its facing, 0.5 units apart
		// horizontally and 0.2 vertically.
		new_clone.transform.position = new Vector2(transform.position.x - dir_x * 0.5f, transform.position.y - 0.2f);
		new_clone.SetActive(true);
		new_clone.BroadcastMessage("Activate", SendMessageOptions.DontRequireReceiver);
		// On prépare le second clone
		BossNekro new_boss = new_clone.GetComponentInChildren<BossNekro>();
		if(dir_x == -1)
		{
			new_boss.DoFlip();
		}
		new_clone = nekros[1];
		new_clone.transform.position = new Vector2(transform.position.x + dir_x * 0.5f, transform.position.y + 0.2f);
		new_clone.SetActive(true);
		new_clone.BroadcastMessage("Activate", SendMessageOptions.DontRequireReceiver);
		BossNekro new_boss2 = new_clone.GetComponentInChildren<BossNekro>();
		if(dir_x == -1)
		{
			new_boss2.DoFlip();
		}

		// On lie les deux
		new_boss.other_boss = new_boss2;
		new_boss.spawner = spawner;
		new_boss.spawner.Activate();

		// On change leurs paramètres
		new_boss.damage_layer = 3;
		new_boss2.damage_layer = 3;
		GameManager.camera_zoom.ActivateRGBSplitEffect();
		// A z threshold of 1 means a roll in [0,1] is never above it, so the second clone never
		// chooses the wind attack.
		new_boss2.attacks_random = new Vector3(new_boss2.attacks_random.x, new_boss2.attacks_random.y, 1);
		ResetForceField();
		Soundbank.Instance.ChangeSnapshot(Soundbank.SnapshotType.NEKRO_PART_4);
		// The original stays hidden until its parent object is destroyed half a second later.
		sprite_renderer.enabled = false;
		StartCoroutine(WaitAndDestroy());
	}

	// Attendre un petit moment avant de dire de détruire le boss
	private IEnumerator WaitAndDestroy()
	{
		yield return new WaitForSeconds(0.5f);
		Destroy(transform.parent.gameObject);
	}

	#endregion

	// Arrêter les particules
	protected void StopParticleEmissions()
	{
		if (particle_blood != null)
		{
			particle_blood.Stop();
		}
		if(particle_smoke != null)
		{
			particle_smoke.Stop();
		}
	}

	#region Damage

	public override int Damage(Vector2 damage)
	{
		if (invincible)
		{
			return 0;
		}
		// Only the x component of the damage vector is used; the return value is always 0.
		current_life -= damage.x;
		if(current_life <= 0)
		{
			current_life = 0;
			invulnerability = invincible = true;
			// With clones configured, a lethal hit starts the transformation instead of death: the
			// boss stays invincible, pinned, with the transformation wind.
			if(nekros.Length > 0)
			{
				// S'il reste encore des clones, empêcher la mort pour le moment
				special = 2;
				spawner.Deactivate();
				force_field_current_wind_force = force_field_wind_force_during_transformation;
				force_field_ground_position = ground_box.transform.position;
				PlaySound(Soundbank.clone_sound, Soundbank.Category.CHARACTER);
				GameManager.camera_zoom.PulseLight();
			}
			else
			{
				PlaySound(Soundbank.die_sound, Soundbank.Category.CHARACTER);
				Die();
			}
		}
		else
		{
			hited = true;
			// damage_layer only rises: from 0 to 1 when life is in (life/3, 2life/3], and from 0
			// or 1 to 2 at or below life/3, so a big hit can skip layer 1. Clones start at 3.
			if(damage_layer == 0 && current_life <= 2 * life/3 && current_life > life/3)
			{
				damage_layer = 1;
			}
			else if((damage_layer == 0 || damage_layer == 1) && current_life <= life/3)
			{
				damage_layer = 2;
			}
		}
		return 0;
	}

	protected override void Die()
	{
		punch = 0;
		slashing = false;
		alpha_transition = 0;
		current_alpha = 1;
		invulnerability = false;
		LockControls();
		ground_box_rigidbody2D.isKinematic = true;
		if(spawner != null)
		{
			Destroy(spawner.gameObject);
		}
		base.Die();
		// Every remaining enemy is removed with the boss.
		List<Enemy> enemies = GameManager.GetEnemies();
		foreach(Enemy enemy in enemies)
		{
			enemy.Disappear();
		}
		if(other_boss != null)
		{
			// Killing the first clone also kills its linked twin.
			other_boss.Die();
		}
		StopParticleEmissions();
		ResetForceField();
		// wait_before_teleport picks between the full cinematic ending and special -2.
		if(wait_before_teleport)
		{
			StartCoroutine(LaunchCinematic());
		}
		else
		{
			special = -2;
		}
	}

	// Le boss accomplit le dernier mouvement et quitte les lieux
	private IEnumerator LaunchCinematic()
	{
		PlaySound(Soundbank.focus_sound, Soundbank.Category.CHARACTER);
		special = -1;
		float slow_motion = Global.boss_nekro_slow_motion_time;
		initial_gravity = 10;
		body_rigidbody2D.gravityScale *= 10;
		GameManager.ActiveBossDeath(this);
		GameManager.camera_zoom.ActiveEndGame();

		// Time.timeScale is set again each frame until the countdown ends, then restored to 1
		// below.
		while(slow_motion > 0)
		{
			slow_motion -= GameManager.delta/Time.timeScale;
			Time.timeScale = Global.boss_slow_motion_value;
			yield return new WaitForEndOfFrame();
		}

		GameManager.EndBossDeath();
		Time.timeScale = 1;

		if (GameManager.good_ending)
		{
			end_good_cinematic.SendMessage("Launch", Vector3.zero, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			end_bad_cinematic.SendMessage("Launch", Vector3.zero, SendMessageOptions.DontRequireReceiver);
		}
		GameManager.EndBossLevel(new Vector2(0, -2.0f));
	}

	//Détruire le boss
	protected void EndDisappear()
	{
		Destroy(transform.parent.gameObject);
	}

	/// <summary>
	/// Silences the music, waits six seconds, then ends the end-game camera and removes the ground
	/// box, the animator and this component, leaving the rest of the object in place.
	/// </summary>
	protected IEnumerator EndDeath()
	{
		Toolbox.Instance.DeactivateMusic();
		yield return new WaitForSeconds(6.0f);
		
		GameManager.camera_zoom.EndEndGame();
		Destroy(ground_box);
		Destroy(anim);
		Destroy(this);
	}

	#endregion
}
