// Host-facing, not Unity API: what the host program uses to drive the stand-in (frame loop, scenes, prefabs, keys)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Host
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
		internal static readonly Dictionary<string, Action<string>> scenes = new Dictionary<string, Action<string>>();
		internal static readonly Dictionary<string, Func<Object>> resources = new Dictionary<string, Func<Object>>();
		internal static readonly Dictionary<string, Object> resource_cache = new Dictionary<string, Object>();
		internal static readonly List<(string name, LoadSceneMode mode)> loads = new List<(string, LoadSceneMode)>();
		internal static readonly List<AsyncOperation> async_loads = new List<AsyncOperation>();
		internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), held_before = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
		internal static int frame, scene_handles;
		internal static float fixed_time;
		internal static Scene ddol, active, building;
		internal static readonly List<Scene> loaded = new List<Scene>();
		/// <summary>
		/// Seeded with 0, and seeded again by Reset, so every run draws the same numbers, unlike
		/// Unity, whose random state gets a different seed at each start.
		/// </summary>
		internal static System.Random random = new System.Random(0);
		internal static Scene NewObjectScene => building.handle != 0 ? building : active;

		public static event Action FrameStarting;
		public static bool quit { get; internal set; }
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin");

		static Host() { Reset(); }

		public static void Reset()
		{
			foreach (var g in objects.ToArray()) if (g.transform._parent == null) DestroyNow(g);
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); destroys.Clear(); loads.Clear(); async_loads.Clear();
			scenes.Clear(); resources.Clear(); resource_cache.Clear();
			held.Clear(); held_before.Clear(); pressed.Clear();
			Time.Reset();
			random = new System.Random(0);
			quit = false;
			frame = 0; fixed_time = 0;
			PlayerPrefs.values = null;
			Screen.fullScreen = true;
			Cursor.visible = true;
			AudioListener.pause = false; AudioListener.volume = 1f;
			loaded.Clear();
			ddol = new Scene(-1, "DontDestroyOnLoad");
			active = new Scene(++scene_handles, "");
			building = default;
			loaded.Add(active);
		}

		// a registered name also serves the scene names it begins (the longest such name wins); the builder gets the scene's name
		public static void RegisterScene(string name, Action<string> build) => scenes[name] = build;
		public static void RegisterScene(string name, Action build) => scenes[name] = _ => build();
		public static void RegisterResource(string path, Func<Object> make) => resources[path] = make;

		// a GameObject that is an asset, in no scene: it never runs; Instantiate makes a live copy
		public static GameObject CreatePrefab(string name) => new GameObject(name) { asset = true };

		public static void Press(params KeyCode[] keys) => pressed.UnionWith(keys);

		// an error or exception logged (the engine logs it and goes on, as Unity does) is thrown to the host instead when it asks
		public static bool throw_logged { get; set; }
		internal static void Logged(Exception e) { if (throw_logged) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw(); }

		// what a controller reads: an Animator's state (layer 0) by name, and a parameter's value (0 if never set)
		public static string State(Animator animator) => animator.GetCurrentAnimatorStateInfo(0).name;
		public static float Parameter(Animator animator, string name) => animator.parameters.TryGetValue(name, out float v) ? v : 0f;

		public static void Frames(int n, float dt = 1f / 60f) { for (int i = 0; i < n; i++) Frame(dt); }
		public static void Frame(float dt = 1f / 60f)
		{
			held_before = held; held = pressed; pressed = new HashSet<KeyCode>();
			FrameStarting?.Invoke();
			frame++;
			Time.Advance(dt);
			SceneLoads();
			Starts();
			fixed_time += Time.deltaTime;
			float step = Time.fixedDeltaTime;
			while (step > 0 && fixed_time >= step - 1e-6f)
			{
				fixed_time -= step;
				Time.in_fixed = true;
				Each("FixedUpdate");
				Physics2D.Simulate(step);
				Time.in_fixed = false;
			}
			Starts();
			Each("Update");
			Resume(false);
			Each("LateUpdate");
			Visibility();
			Resume(true);
			// Due destroys are carried out here, after LateUpdate and the end-of-frame coroutines,
			// whereas Unity carries out Object.Destroy after the Update loop and before rendering.
			Destroys();
			SceneLoads();
			AsyncLoads();
		}

		// Start once, before the first Update, for enabled behaviours of live objects
		static void Starts()
		{
			for (int i = 0; i < behaviours.Count; i++)
			{
				var b = behaviours[i];
				if (b.destroyed || !b.on || b.started) continue;
				b.started = true;
				b.Call("Start", null, false);
			}
		}

		static void Each(string method)
		{
			for (int i = 0, n = behaviours.Count; i < n; i++)
			{
				var b = behaviours[i];
				if (!b.destroyed && b.on && b.started) b.Call(method, null, false);
			}
		}

		// as the render would: OnBecameVisible / OnBecameInvisible to the object of a renderer whose visibility changed
		static void Visibility()
		{
			foreach (var r in Object.FindObjectsOfType<Renderer>())
				if (r.isVisible != r.seen) r.gameObject.Message((r.seen = !r.seen) ? "OnBecameVisible" : "OnBecameInvisible", null, false);
		}

		static void Resume(bool end_of_frame)
		{
			foreach (var c in coroutines.ToArray()) if (c.Ready(end_of_frame)) c.Step();
			coroutines.RemoveAll(c => c.done);
		}

		static void Destroys()
		{
			var due = destroys.Where(d => d.at <= Time.time).ToList();
			destroys.RemoveAll(d => d.at <= Time.time);
			foreach (var d in due) DestroyNow(d.obj);
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
		}

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject g)
			{
				foreach (var c in g.components.ToArray()) Kill(c);
				foreach (var ch in g.transform.children.ToArray()) DestroyNow(ch.gameObject);
				g.destroyed = true;
				g.transform._parent?.children.Remove(g.transform);
			}
			else if (o is Transform) { }
			else if (o is Component c) { Kill(c); c.go.components.Remove(c); }
			else o.destroyed = true;
		}
		static void Kill(Component c)
		{
			if (c.on) { c.on = false; c.OnSwitch(false); }
			c.OnDestroyed();
			c.destroyed = true;
		}

		static void SceneLoads()
		{
			var l = loads.ToList();
			loads.Clear();
			foreach (var (name, mode) in l) SceneManager.Load(name, mode);
		}

		static void AsyncLoads()
		{
			foreach (var op in async_loads.ToArray())
			{
				if (frame <= op.frame) continue;
				// The whole load finishes in one step, the frame after the request, with progress
				// held at 0.9 while allowSceneActivation is false; Unity loads over as many frames
				// as the scene takes.
				op.progress = 0.9f;
				if (!op.allowSceneActivation) continue;
				async_loads.Remove(op);
				SceneManager.Load(op.scene, op.mode);
				op.progress = 1;
				op.done = true;
			}
		}
	}
}
