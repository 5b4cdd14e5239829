// Stand-in for Unity's SceneManager, Scene, LoadSceneMode and AsyncOperation: plain, no rendering; a scene's content is what the host registered for its name (or for the longest registered name it begins)
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal int handle;
		readonly string _name;
		internal Scene(int handle, string name) { this.handle = handle; _name = name; }
		public string name => _name;
	}

	public static class SceneManager
	{
		// Unity loads it on the next frame: here at the end of the current one (or at the start of the next, outside a frame)
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Host.loads.Add((sceneName, mode));
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation { scene = sceneName, mode = mode, frame = Host.frame };
			Host.async_loads.Add(op);
			return op;
		}
		public static Scene GetActiveScene() => Host.active;
		public static Scene GetSceneByName(string name) => Host.loaded.LastOrDefault(s => s.name == name);
		public static void MergeScenes(Scene sourceScene, Scene destinationScene)
		{
			foreach (var g in Host.objects) if (g.own_scene.handle == sourceScene.handle) g.own_scene = destinationScene;
			Host.loaded.RemoveAll(s => s.handle == sourceScene.handle);
			if (Host.active.handle == sourceScene.handle) Host.active = destinationScene;
		}

		internal static void Load(string name, LoadSceneMode mode)
		{
			string key = Host.scenes.Keys.Where(k => name.StartsWith(k, System.StringComparison.Ordinal)).OrderByDescending(k => k.Length).FirstOrDefault();
			if (key == null)
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			if (mode == LoadSceneMode.Single)
			{
				foreach (var g in Host.objects.ToArray())
					if (g.transform._parent == null && !g.asset && g.own_scene.handle != Host.ddol.handle) Host.DestroyNow(g);
				Host.objects.RemoveAll(g => g.destroyed);
				Host.behaviours.RemoveAll(b => b.destroyed);
				Host.loaded.Clear();
			}
			var s = new Scene(++Host.scene_handles, name);
			Host.loaded.Add(s);
			if (mode == LoadSceneMode.Single) Host.active = s;
			var before = Host.building;
			Host.building = s;
			try { Host.scenes[key](name); }
			finally { Host.building = before; }
			Debug.Log("[Scene] Loaded " + name);
		}
	}
}

namespace UnityEngine
{
	public class AsyncOperation
	{
		internal string scene;
		internal LoadSceneMode mode;
		internal int frame;
		internal bool done;
		public float progress { get; internal set; }
		public bool isDone => done;
		public bool allowSceneActivation { get; set; } = true;
	}
}
