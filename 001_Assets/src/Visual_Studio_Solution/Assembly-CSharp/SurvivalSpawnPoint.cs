/*
 * Spawns configured enemies on request, either at once or after a visible marker walks along a
 * path. With a SpriteRenderer, Spawn queues a request and Update moves the marker from the last
 * child point back to the start before DoSpawn creates the enemy; without one, Spawn creates the
 * enemy immediately. Requests wait in three parallel lists that are consumed from index 0.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SurvivalSpawnPoint : MonoBehaviour
{
	/// <summary>
	/// Count of queued spawns whose marker is still travelling, shared by all spawn points; each
	/// Start resets it to zero.
	/// </summary>
	public static int survival_spawn_moving = 0;

	public GameObject enemy_prefab;
	public GameObject weapon_prefab;
	public Material material;
	public int difficulty = 1;
	public int life = 1;
	public AI.Type ai_type;
	public AI.BehaviorState ai_behavior;
	public int life_random;
	public float spawn_move_speed = 8;
	public bool force_vomit;

	public bool check_sorting_order;

	private List<Vector2> position_array = new List<Vector2>();
	private List<float> difficulty_coeff_array = new List<float>();
	private List<float> reaction_time_coeff_array = new List<float>();

	private List<Vector2> move_points = new List<Vector2>();
	private Vector2 initial_position = Vector2.zero;
	private int move_index;
	private float move_time;

	private SpriteRenderer sprite_renderer;
	private ShadowMaker shadow_maker;

	/////////////////////////////////////////////////////////////
	/////////////////////////// MONO ////////////////////////////
	/////////////////////////////////////////////////////////////

    void Awake()
    {
		sprite_renderer = GetComponent<SpriteRenderer>();
	}

	void Start()
	{
		survival_spawn_moving = 0;

		if(sprite_renderer != null)
		{
			sprite_renderer.enabled = false;

			initial_position = transform.position;
			move_points.Add(initial_position);

			// Children other than Shadow become path points after the start, so with children A
			// and B the points are start, A, B and the marker begins at B.
			foreach(Transform child_trans in transform)
			{
				if(child_trans.name != "Shadow")
					move_points.Add(child_trans.position);
			}

			move_index = move_points.Count - 1;
		}

		shadow_maker = GetComponentInChildren<ShadowMaker>();
		if(shadow_maker != null)
		{
			shadow_maker.Deactivate();
		}
	}
	
	void Update()
	{
		if(position_array.Count > 0)
		{
			if(!sprite_renderer.enabled)
			{
				sprite_renderer.enabled = true;
				if(shadow_maker != null)
				{
					shadow_maker.Activate();
				}
			}

			if(check_sorting_order)
				sprite_renderer.sortingOrder = (int)transform.position.y * -100;

			move_time += GameManager.delta * spawn_move_speed;

			// Each segment takes 1/spawn_move_speed of GameManager.delta time; when move_index
			// reaches 0 the marker has arrived at the start point and the enemy is created.
			if(move_time >= 1)
			{
				--move_index;
				if(move_index == 0)
				{
					DoSpawn();
				}
				else move_time = 0;
			}
			else transform.position = Vector2.Lerp(move_points[move_index], move_points[move_index - 1], move_time);
		}
	}

	//////////////////////////////////////////////////////////////
	/////////////////////////// PUBLIC ///////////////////////////
	//////////////////////////////////////////////////////////////

	public void Spawn(Vector2 position, float difficulty_coeff = 1, float reaction_time_coeff = 1)
	{
		difficulty_coeff_array.Add(difficulty_coeff);
		reaction_time_coeff_array.Add(reaction_time_coeff);

		if(sprite_renderer == null)
		{
			position_array.Add(position);
			DoSpawn();
		}
		else
		{
			// The marker always ends at initial_position, so the caller's position is ignored in
			// this mode.
			position_array.Add(initial_position);

			++survival_spawn_moving;
		}
	}

	//////////////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////

	void DoSpawn()
	{
		GameObject go = Instantiate(enemy_prefab, position_array[0], Quaternion.Euler(Vector3.zero)) as GameObject;
		Enemy new_enemy = go.GetComponentInChildren<Enemy>();

		if(material != null)
		{
			new_enemy.SetMaterial(material);
		}

		if(Camera.main.WorldToViewportPoint(new_enemy.ground_box.transform.position).x > 0.5f)
			new_enemy.SendMessage("Flip", SendMessageOptions.DontRequireReceiver);

		new_enemy.ChangeAI(ai_type, ai_behavior);
		// Range excludes its upper bound, so life 3 with life_random 1 gives 2, 3 or 4.
		new_enemy.Init(difficulty, life + UnityEngine.Random.Range(-life_random, life_random + 1), difficulty_coeff_array[0], reaction_time_coeff_array[0]);
		new_enemy.can_take_weapon = false;

		if(weapon_prefab != null)
		{
			new_enemy.can_take_weapon = true;
			new_enemy.SpawnWeapon(weapon_prefab);
		}

		new_enemy.force_vomit = force_vomit;

		position_array.RemoveAt(0);
		difficulty_coeff_array.RemoveAt(0);
		reaction_time_coeff_array.RemoveAt(0);

		// Resets the marker so Update starts the next queued trip if any remain.
		if(sprite_renderer != null)
		{
			transform.position = initial_position;
			sprite_renderer.enabled = false;
			if(shadow_maker != null)
			{
				shadow_maker.Deactivate();
			}

			move_time = 0;
			move_index = move_points.Count - 1;

			--survival_spawn_moving;
		}
	}
}
