/*
 * Runs a boss built from flame throwers and mortars that takes damage as a Destructible and shows
 * damage in three sprite stages. When its life runs out it shuts its weapons down and ends the
 * level. Activate scales life by player count, starts one mortar per player and activates every
 * flame thrower. TakeDamage drives the mood animations and damage stages. Escape enables
 * boss6_prefab, and ActivateCollider then ejects that enemy, sets activated to false and enables
 * its colliders after 4 s. From then on, Update only waits for that enemy to be gone or dead
 * before removing this component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Boss6 : Destructible
{
	public FlameThrower[] flame_throwers;
	public Light[] flame_throwers_lights;
	public Mortar[] mortars;

	public GameObject railings;
	public Sprite[] damaged_sprites;

	int damage_layer = 0;
	public GameObject boss6_prefab;
	public GameObject smokes;
	Enemy boss_script;
	bool life_changed = false;
	List<Player> player_list = new List<Player>();
	private Animator anim;
	private bool activated = true;
	private float mid_pos = 99f;

	protected override void Awake()
	{
		base.Awake();

		anim = GetComponent<Animator>();
	}

	protected override void Start()
	{
		current_life = life;

		if (shadow_maker != null)
		{
			shadow_maker.Init(ShadowMaker.ShadowType.ANIMATION);
			shadow_maker.ChangeReflection(false);
		}

		armored = true;
	}

	protected override void Update()
	{
		if (!activated)
		{
			// Destroy(this) removes only this component, not the GameObject.
			if (boss_script == null || boss_script.GetLife() <= 0f)
				Destroy(this);

			return;
		}

		base.Update();

		foreach (Mortar m in mortars)
		{
			// player_touched is cleared here, so each touch plays Happy once, and only from Idle.
			if (m.player_touched)
			{
				m.player_touched = false;
				if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
					anim.Play("Happy");
			}
		}
	}

	protected override IEnumerator StartDestroy()
	{
		// Overrides the base sequence with an empty one, so running out of life does not start it.
		yield break;
	}

	void Activate()
	{
		activated = true;

		if (!life_changed)
		{
			player_list = new List<Player>(GameManager.GetAvailablePlayers());
			life += (int)Mathf.Ceil((player_list.Count - 1) * life * Global.boss_life_coeff_per_player);
			current_life = life;
			life_changed = true;
		}

		StartCoroutine(ActivateMortars());
		foreach (FlameThrower f in flame_throwers)
			f.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
	}

	IEnumerator ActivateMortars()
	{
		// Starts one mortar per available player, 0.5 s apart. mortars needs at least as many
		// entries as there are players.
		for (int i = 0; i < player_list.Count; ++i)
		{
			mortars[i].SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
			yield return new WaitForSeconds(.5f);
		}
	}

	public override void TakeDamage(float damage, bool with_weapon = false, bool by_ejection = false)
	{
		// by_ejection is always passed to the base as false.
		base.TakeDamage(damage, with_weapon, false);

		if (current_life > 0f)
		{
			if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
				anim.Play("Angry");
		}
		else if (current_life <= 0f)
		{
			Toolbox.CheckEndLevelAchievements(6);
			anim.Play("Escape");

			// stop deadly objects
			foreach (Mortar m in mortars)
				m.Deactivate();

			foreach (FlameThrower f in flame_throwers)
				f.End();

			foreach (Light l in flame_throwers_lights)
				l.enabled = false;

			smokes.SetActive(true);

			GameManager.boss_death = true;
			GameManager.EndBossLevel(new Vector2(mid_pos, -2f));
		}

		// The damage stage is floor(fraction of life lost * 3). With life 300 and 180 left,
		// floor(120 / 300 * 3) = 1. Stages only advance, the sprite index is stage - 1, and at
		// zero life the stage is 3.
		int damage_layer_test = (int)Mathf.Floor((life - current_life) / life * 3f);
		if (damage_layer < damage_layer_test)
		{
			if (reflection_animation != null && reflection_animation.GetComponent<Renderer>().enabled)
			{
				reflection_animation.GetComponent<Renderer>().enabled = false;
				sprite_renderer.enabled = true;
			}

			sprite_renderer.sprite = damaged_sprites[damage_layer_test - 1];

			// Armor drops and railings appear only when the new stage is exactly 1.
			if (railings != null && damage_layer_test == 1)
			{
				armored = false;
				railings.SetActive(true);
			}

			damage_layer = damage_layer_test;

			foreach (FlameThrower f in flame_throwers)
				f.SetDamageLayer(damage_layer_test);
		}
	}

	void Escape()
	{
		Vector2 pos = transform.position;

		boss6_prefab.SetActive(true);
		Enemy temp_boss = boss6_prefab.GetComponentInChildren<Enemy>();
		temp_boss.transform.position = new Vector2(pos.x + 2f, pos.y);
		temp_boss.locked_y = boss6_prefab.transform.position.y;
		boss_script = temp_boss;

		StartCoroutine(ActivateCollider());
	}

	IEnumerator ActivateCollider()
	{
		// Waits one frame after Escape enabled the prefab before ejecting the enemy.
		yield return new WaitForEndOfFrame();

		boss_script.DoEject(new Vector2(-8f, 2f));
		boss_script.DoFlip();
		activated = false;

		yield return new WaitForSeconds(4f);

		boss_script.GetComponent<BoxCollider2D>().enabled = true;
		boss_script.ground_box.GetComponent<BoxCollider2D>().enabled = true;
	}

	public bool IsFlamethrowerActive()
	{
		// Checks only the first flame thrower, and returns false when there are none.
		return flame_throwers.Length > 0 && flame_throwers[0].IsDangerous();
	}
}
