// The story scenes' own pieces, in the scenes whose code or names show them (a chapter's last scene holds its boss, Bosses.cs):
// set-pieces, breakable props, leeches, the victim, trigger and atmosphere pieces, each where a player walking on meets it
using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static partial void Pieces(string name)
	{
		switch (name)
		{
			case "Level 1-2": Leeches(10f); break; // AINT_NO_CHEESE: no player bitten in 1-2
			case "Level 2-2": Crate(3f); Safe(4.5f); break;
			case "Level 4-1": TrainSlowing(); Van(3f); break;
			case "Level 5-1": Girder(3f); break;
		}
	}

	// A root piece at (x, y) with these components
	static GameObject Piece(string name, float x, float y, params Type[] types)
	{
		GameObject g = Obj(name, null, types);
		g.transform.position = new Vector3(x, y, 0f);
		return g;
	}

	// The sewer's leeches: a wave of them at x runs along the ground towards the players once they walk in 8 before it
	static void Leeches(float x)
	{
		GameObject leech = Prefab("Leech");
		foreach (Type t in new[] { typeof(Animator), typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(AudioManager), typeof(Leech) }) leech.AddComponent(t);
		leech.GetComponent<Rigidbody2D>().isKinematic = true;
		GameObject wave = Piece("LeechWaveSpawn", x, -2.8f, typeof(LeechWaveSpawn));
		LeechWaveSpawn spawn = wave.GetComponent<LeechWaveSpawn>();
		spawn.leech_prefab = leech;
		spawn.spawn_height = 0.1f; // along the players' lane
		wave.SetActive(false);
		Zone("LeechZone", x - 8f, wave);
	}

	// A breakable prop: its blows' layer and tag, and what its Fill gives it
	static Destructible Prop(string name, float x)
	{
		GameObject prop = Piece(name, x, -2.8f, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(AudioManager));
		prop.tag = "Destructible"; prop.layer = LayerMask.NameToLayer("Destructible"); // struck by the players' blows
		Obj("SpawnPoint", prop.transform);
		return Fill(prop.AddComponent<Destructible>(), 0, false);
	}

	// A crate on the way: broken by blows, it drops its bottle
	static void Crate(float x)
	{
		GameObject bottle = Weapon("Bottle", global::Soundbank.Category.BOTTLE);
		Destructible crate = Prop("Crate", x);
		crate.life = 2f;
		crate.collectibles = new[] { bottle };
	}

	// A safe that only a weapon's blows break
	static void Safe(float x)
	{
		Destructible safe = Prop("Safe", x);
		safe.damaged_by_weapon_only = true;
		safe.life = 3f;
	}

	// The train coming into the station from the left once the players walk in: past x=2 it brakes to its stop, which it sounds
	static void TrainSlowing()
	{
		GameObject train = Piece("Train", -20f, 0f, typeof(AudioSource));
		train.AddComponent<AudioSource>().clip = Resources.Load<AudioClip>("Blank/Stop");
		TrainSlowDown slow = train.AddComponent<TrainSlowDown>();
		slow.start_speed = 10f; slow.deceleration = 5f; slow.deceleration_start_x = 2f; slow.min_speed = 1f; slow.end_x = 12f;
		train.SetActive(false);
		Zone("TrainZone", 0f, train);
	}

	// A van in the street that drives to its point 4 on and back once the players walk in 2 before it
	static void Van(float x)
	{
		GameObject van = Piece("Van", x, 0f, typeof(MovableDecor));
		Obj("Point", van.transform).transform.position = new Vector3(x + 4f, 0f, 0f);
		van.GetComponent<MovableDecor>().move_automatic_time = 1f;
		Zone("VanZone", x - 2f, van);
	}

	// A girder swinging across the players' lane: it knocks down who walks into it
	static void Girder(float x)
	{
		Piece("Girder", x, -2.8f, typeof(BoxCollider2D), typeof(StrikerDecor)).GetComponent<BoxCollider2D>().isTrigger = true;
	}
}
