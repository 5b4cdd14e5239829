// Stand-in for Unity's Component, Behaviour, MonoBehaviour and coroutines: plain, no rendering
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Mimics Unity's component lifecycle and coroutines, with no rendering. Sync turns an object's
	/// liveness and the enabled flag into virtual hooks, which MonoBehaviour maps to its Awake,
	/// OnEnable, OnDisable and OnDestroy methods; it finds these by reflection and caches the
	/// lookup per type, name and argument flag. Coroutines from any MonoBehaviour share the
	/// Host.coroutines list. Each keeps a stack of nested enumerators, with Ready deciding when a
	/// waiting coroutine may resume and Step running it to its next yield.
	/// </summary>
	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken, on;

		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public string tag { get => go.tag; set => go.tag = value; }
		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

		public void SendMessage(string methodName) => go.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
		public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);
		public void BroadcastMessage(string methodName) => go.BroadcastMessage(methodName);
		public void BroadcastMessage(string methodName, object parameter) => go.BroadcastMessage(methodName, parameter);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => go.BroadcastMessage(methodName, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => go.BroadcastMessage(methodName, parameter, options);
		public void SendMessageUpwards(string methodName) => go.Upwards(methodName, null, false, SendMessageOptions.RequireReceiver);
		public void SendMessageUpwards(string methodName, object value) => go.Upwards(methodName, value, true, SendMessageOptions.RequireReceiver);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => go.Upwards(methodName, null, false, options);
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => go.Upwards(methodName, value, true, options);

		// engine side: Awake once its object is live, then OnEnable/OnDisable as it turns on and off
		internal void Sync()
		{
			if (destroyed || go == null) return;
			if (go.Live && !awoken) { awoken = true; OnAwake(); if (destroyed) return; }
			bool want = go.Live && IsEnabled;
			if (want != on) { on = want; OnSwitch(want); }
			if (!go.Live) OnDead();
		}
		internal virtual bool IsEnabled => true;
		// hooks for the stand-in components: after Awake, on enable/disable, when its object stops being live
		internal virtual void OnAwake() { }
		internal virtual void OnSwitch(bool enabled) { }
		internal virtual void OnDead() { }
		internal virtual void OnDestroyed() { }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		public bool enabled { get => _enabled; set { if (_enabled == value) return; _enabled = value; Sync(); } }
		public bool isActiveAndEnabled => _enabled && go != null && go.Live;
		internal override bool IsEnabled => _enabled;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		internal override void OnAwake() => Call("Awake", null, false);
		internal override void OnSwitch(bool enabled) => Call(enabled ? "OnEnable" : "OnDisable", null, false);
		internal override void OnDead() => StopAllCoroutines();
		internal override void OnDestroyed() { StopAllCoroutines(); if (awoken) Call("OnDestroy", null, false); }

		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
		// Unity's way of finding a message method: the most derived class declaring it, any visibility
		static MethodInfo Find(Type type, string name, bool has_value)
		{
			if (methods.TryGetValue((type, name, has_value), out var found)) return found;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1).ToList();
				found = ms.FirstOrDefault(m => m.GetParameters().Length == (has_value ? 1 : 0)) ?? ms.FirstOrDefault();
			}
			return methods[(type, name, has_value)] = found;
		}

		// calls the method if the behaviour has it; a method returning IEnumerator is started as a coroutine
		internal bool Call(string name, object value, bool has_value)
		{
			var m = Find(GetType(), name, has_value);
			if (m == null) return false;
			var ps = m.GetParameters();
			try
			{
				object[] args = null;
				if (ps.Length == 1)
				{
					var pt = ps[0].ParameterType;
					args = new[] { has_value ? value : pt.IsValueType ? Activator.CreateInstance(pt) : null };
					if (args[0] != null && !pt.IsInstanceOfType(args[0])) args[0] = Convert.ChangeType(args[0], pt);
				}
				if (m.Invoke(this, args) is IEnumerator e) StartCoroutine(e);
			}
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
			catch (Exception ex) { Debug.LogException(ex); }
			return true;
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Find(GetType(), methodName, value != null);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var n = Host.coroutines.Count;
			Call(methodName, value, value != null);
			if (Host.coroutines.Count <= n) return null;
			Host.coroutines[n].method = methodName;
			return Host.coroutines[n];
		}
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (go == null || !go.Live) { Debug.LogError("Coroutine couldn't be started because the game object '" + this.name + "' is inactive!"); return null; }
			var c = new Coroutine { owner = this, routine = routine };
			c.stack.Push(routine);
			Host.coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(IEnumerator routine) { foreach (var c in Mine()) if (c.routine == routine) c.done = true; }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
		public void StopCoroutine(string methodName) { foreach (var c in Mine()) if (c.method == methodName) c.done = true; }
		public void StopAllCoroutines() { foreach (var c in Mine()) c.done = true; }
		IEnumerable<Coroutine> Mine() => Host.coroutines.Where(c => c.owner == this);
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal string method; // set when started by name: only those stop by name, as Unity
		internal IEnumerator routine;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int wait_frame;
		internal float wait_until;
		internal bool done;

		// is it to run now? end_of_frame: the WaitForEndOfFrame pass
		internal bool Ready(bool end_of_frame)
		{
			if (done) return false;
			if (wait is WaitForEndOfFrame) return end_of_frame;
			if (end_of_frame) return false;
			if (wait is WaitForSeconds) return Host.frame > wait_frame && Time.time >= wait_until;
			if (wait is Coroutine c) return c.done;
			if (wait is AsyncOperation a) return a.isDone;
			return Host.frame > wait_frame;
		}

		// runs until the next yield (a nested IEnumerator runs inside it)
		internal void Step()
		{
			while (!done)
			{
				if (owner.destroyed) { done = true; return; }
				var top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); done = true; return; }
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator e) { stack.Push(e); continue; }
				if (y is WaitForSeconds w) wait_until = Time.time + w.seconds;
				wait = y;
				wait_frame = Host.frame;
				return;
			}
		}
	}

	public sealed class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame { }
}
