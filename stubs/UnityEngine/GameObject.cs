// Stand-in for Unity's GameObject (components, tag, layer, activation, Find, messages): plain, no rendering
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// The tag setter takes any string, where Unity throws on a tag missing from the project's tag
	/// list. The layer property takes any int, where Unity accepts only 0 to 31.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool self_active = true, asset;
		internal Scene own_scene;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			own_scene = Host.NewObjectScene;
			AddRaw(typeof(Transform));
			Host.objects.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf => self_active;
		public bool activeInHierarchy => self_active && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);
		internal bool IsAsset => transform.Root.gameObject.asset;
		internal Scene scene => transform.Root.gameObject.own_scene;
		// live: in a scene, active, not destroyed: gets the engine's calls
		internal bool Live => !destroyed && activeInHierarchy && !IsAsset;

		public void SetActive(bool value)
		{
			if (self_active == value) return;
			self_active = value;
			Refresh();
		}

		// brings every component of the tree in line with its object's state (Awake, OnEnable, OnDisable)
		internal void Refresh()
		{
			if (destroyed) return;
			foreach (var c in components.ToArray()) c.Sync();
			foreach (var ch in transform.children.ToArray()) ch.gameObject.Refresh();
		}

		internal Component AddRaw(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			if (c is Transform t)
			{
				if (components.Count > 0)
				{
					var old = transform;
					t.lpos = old.lpos; t.lrot = old.lrot; t.lscale = old.lscale; t._parent = old._parent;
					t.children.AddRange(old.children);
					foreach (var ch in t.children) ch._parent = t;
					if (old._parent != null) old._parent.children[old._parent.children.IndexOf(old)] = t;
					old.destroyed = true;
					components[0] = t;
				}
				else components.Add(c);
			}
			else components.Add(c);
			if (c is MonoBehaviour b) Host.behaviours.Add(b);
			return c;
		}

		public Component AddComponent(Type componentType)
		{
			var c = AddRaw(componentType);
			c.Sync();
			return c;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => InChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren<T>(includeInactive).ToArray();
		IEnumerable<T> InChildren<T>(bool inactive)
		{
			if (!inactive && !activeInHierarchy) yield break;
			foreach (var c in components.OfType<T>()) yield return c;
			foreach (var ch in transform.children.ToArray())
				foreach (var c in ch.gameObject.InChildren<T>(inactive)) yield return c;
		}

		public static GameObject Find(string name)
		{
			bool rooted = name.StartsWith("/");
			var parts = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0) return null;
			foreach (var g in Host.objects.ToArray())
			{
				if (!g.Live || g._name != parts[parts.Length - 1]) continue;
				var p = g.transform._parent;
				int i = parts.Length - 2;
				for (; i >= 0 && p != null && p.gameObject._name == parts[i]; i--) p = p._parent;
				if (i < 0 && (!rooted || p == null)) return g;
			}
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		/// <summary>
		/// A tag that is not defined gives an empty array here, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => Host.objects.Where(g => g.Live && g.tag == tag).ToArray();

		// messages: every MonoBehaviour of the object with a method of that name (0 or 1 parameter), enabled or not
		internal bool Message(string method, object value, bool has_value)
		{
			bool found = false;
			if (!Live) return false;
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed) found |= b.Call(method, value, has_value);
			return found;
		}
		internal static void NoReceiver(bool found, string method, SendMessageOptions options)
		{
			if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + method + " has no receiver!");
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, false, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, true, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, false, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => SendMessage(methodName, value, true, options);
		void SendMessage(string m, object v, bool has, SendMessageOptions o) => NoReceiver(Message(m, v, has), m, o);

		public void BroadcastMessage(string methodName) => Broadcast(methodName, null, false, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, object parameter) => Broadcast(methodName, parameter, true, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => Broadcast(methodName, null, false, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => Broadcast(methodName, parameter, true, options);
		void Broadcast(string m, object v, bool has, SendMessageOptions o)
		{
			bool found = false;
			foreach (var t in GetComponentsInChildren<Transform>()) found |= t.gameObject.Message(m, v, has);
			NoReceiver(found, m, o);
		}

		internal void Upwards(string m, object v, bool has, SendMessageOptions o)
		{
			bool found = false;
			for (var t = transform; t != null; t = t._parent) found |= t.gameObject.Message(m, v, has);
			NoReceiver(found, m, o);
		}
	}
}
