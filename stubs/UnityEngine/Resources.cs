// Stand-in for Unity's Resources and ScriptableObject: plain, no rendering; prefabs come from the host, data assets from Resources/<path>.json, art is a blank placeholder
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public class ScriptableObject : Object { }

	public static class Resources
	{
		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type systemTypeInstance)
		{
			var key = Host.resources.ContainsKey(path) ? path : path + "|" + systemTypeInstance.FullName;
			if (!Host.resource_cache.TryGetValue(key, out var o)) Host.resource_cache[key] = o = Make(path, systemTypeInstance);
			return systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}

		static Object Make(string path, Type systemTypeInstance)
		{
			Object o = null;
			var f = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			if (Host.resources.TryGetValue(path, out var make))
			{
				o = make();
				if (o is GameObject g) { var r = g.transform.Root.gameObject; r.asset = true; r.Refresh(); }
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) || File.Exists(f) && systemTypeInstance.IsAssignableFrom(typeof(ScriptableObject)))
			{
				if (!File.Exists(f)) return null;
				using var doc = JsonDocument.Parse(File.ReadAllText(f));
				// the asset's script: the type asked for, else the file's "m_Script" (class name), as a Unity asset names it
				var type = systemTypeInstance != typeof(ScriptableObject) && typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) ? systemTypeInstance
					: doc.RootElement.TryGetProperty("m_Script", out var script) ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(script.GetString())).FirstOrDefault(t => t != null) : null;
				if (type == null) return null;
				o = (Object)Fill(Object.New(type), doc.RootElement);
				o.name = Path.GetFileName(path);
				for (var t = type; t != null; t = t.BaseType)
					if (t.GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes) is MethodInfo m) { m.Invoke(o, null); break; }
			}
			else if (systemTypeInstance != typeof(Object) && !typeof(GameObject).IsAssignableFrom(systemTypeInstance) && !typeof(Component).IsAssignableFrom(systemTypeInstance))
			{
				// Any other Object type asked for, with nothing registered for the path, gets a
				// new empty instance named after the path, where Unity returns null for a path
				// with no asset.
				o = (Object)Object.New(systemTypeInstance);
				o.name = Path.GetFileName(path);
			}
			return o;
		}

		// the data asset's serialized fields, by name, from a JSON object
		static object Fill(object target, JsonElement json)
		{
			foreach (var f in Object.SerializedFields(target.GetType()))
				if (json.TryGetProperty(f.Name, out var v)) f.SetValue(target, Value(v, f.FieldType));
			return target;
		}

		static object Value(JsonElement v, Type t)
		{
			if (v.ValueKind == JsonValueKind.Null) return null;
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ToString();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
			if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.Number && v.GetInt32() != 0;
			if (t.IsPrimitive) return Convert.ChangeType(v.GetDouble(), t);
			if (t.IsArray || t.IsGenericType)
			{
				var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = v.EnumerateArray().Select(e => Value(e, et)).ToArray();
				var a = Array.CreateInstance(et, items.Length);
				Array.Copy(items, a, items.Length);
				if (t.IsArray) return a;
				var l = (IList)Activator.CreateInstance(t);
				foreach (var e in a) l.Add(e);
				return l;
			}
			// Fields that refer to other Unity Objects are left null here, whereas an asset loaded
			// by Unity keeps its references to other assets.
			if (typeof(Object).IsAssignableFrom(t)) return null;
			return Fill(Object.New(t), v);
		}
	}
}
