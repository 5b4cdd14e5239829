// Stand-in for Unity's UnityEngine.Object (identity, destruction, Instantiate with field copying): plain, no rendering
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int next_id;
		internal int id = ++next_id;
		internal bool destroyed;
		internal string _name = "";

		public string name
		{
			get => this is Component c ? c.gameObject._name : _name;
			set { if (this is Component c) c.gameObject._name = value; else _name = value; }
		}
		public int GetInstanceID() => id;
		public override int GetHashCode() => id;
		/// <summary>
		/// uses the type's short name, so a game object prints as "Cube (GameObject)", where Unity
		/// prints the full name, "Cube (UnityEngine.GameObject)"
		/// </summary>
		public override string ToString() => name + " (" + GetType().Name + ")";

		static bool Dead(Object o) => o is null || o.destroyed;
		public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !Dead(o);

		public static void Destroy(Object obj, float t = 0) { if (!Dead(obj)) Host.destroys.Add((obj, Time.time + t)); }
		public static void DestroyObject(Object obj, float t = 0) => Destroy(obj, t);
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.Root.gameObject.own_scene = Host.ddol;
		}

		public static T[] FindObjectsOfType<T>() where T : Object =>
			Host.objects.Where(g => !g.destroyed && g.Live).SelectMany(g => g.components.OfType<T>()).ToArray();

		public static Object Instantiate(Object original) => Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, position, rotation);

		static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			var src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				// a shallow copy, so list, array and other reference fields stay shared with the
				// original; Unity copies the serialized data of such an object into new values
				var copy = (Object)original.MemberwiseClone();
				copy.id = ++next_id;
				copy._name = original._name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var root = CloneTree(src, map);
			foreach (var kv in map)
				if (kv.Key is Component c && c.GetType() != typeof(Transform)) CopyFields(c, (Component)kv.Value, map);
			root._name = src._name + "(Clone)";
			if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation.Value; }
			root.Refresh();
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src._name) { tag = src.tag, layer = src.layer, self_active = src.self_active };
			map[src] = go;
			var st = src.transform;
			if (st.GetType() != typeof(Transform)) go.AddRaw(st.GetType());
			var t = go.transform;
			t.lpos = st.lpos; t.lrot = st.lrot; t.lscale = st.lscale;
			map[st] = t;
			foreach (var c in src.components)
				if (!(c is Transform)) map[c] = go.AddRaw(c.GetType());
			foreach (var child in st.children)
			{
				var cc = CloneTree(child.gameObject, map);
				cc.transform._parent = t;
				t.children.Add(cc.transform);
			}
			return go;
		}

		// Unity copies what it serializes: public or [SerializeField] fields, not [NonSerialized], not static/readonly
		internal static IEnumerable<FieldInfo> SerializedFields(Type t)
		{
			for (; t != null && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
						yield return f;
		}

		static bool Serializable(Type t)
		{
			// any struct counts as serializable here and is copied, while Unity serializes a
			// custom struct only when it is marked [Serializable]
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
		{
			if (src is Behaviour b) ((Behaviour)dst)._enabled = b._enabled;
			foreach (var f in SerializedFields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth));
		}

		internal static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
			? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

		static object CopyValue(object v, Type t, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || t.IsValueType || v is string) return v;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (depth > 10) return null;
			if (v is Array a)
			{
				var et = t.GetElementType();
				var r = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), et, map, depth + 1), i);
				return r;
			}
			if (v is IList l)
			{
				var et = t.GetGenericArguments()[0];
				var r = (IList)Activator.CreateInstance(t);
				foreach (var e in l) r.Add(CopyValue(e, et, map, depth + 1));
				return r;
			}
			var n = New(v.GetType());
			CopyFields(v, n, map, depth + 1);
			return n;
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
