// Stand-in for Unity's PlayerPrefs: plain, no rendering; kept in a text file (JSON) under Host.persistentDataPath
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// key -> type letter (i, f, s) and value; null until first use
		internal static Dictionary<string, string> values;
		static string file;

		static Dictionary<string, string> Values()
		{
			var f = Path.Combine(Host.persistentDataPath, "PlayerPrefs.json");
			if (values == null || file != f)
			{
				file = f;
				values = File.Exists(f) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(f)) : new Dictionary<string, string>();
			}
			return values;
		}
		static string Get(string key, char type) => Values().TryGetValue(key, out var v) && v[0] == type ? v.Substring(1) : null;
		/// <summary>
		/// Each set writes the whole file at once, unlike Unity, which keeps changes in memory
		/// until Save or the application quits.
		/// </summary>
		static void Set(string key, char type, string value) { Values()[key] = type + value; Save(); }

		public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is string v ? int.Parse(v) : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0) => Get(key, 'f') is string v ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
		public static void SetInt(string key, int value) => Set(key, 'i', value.ToString());
		public static void SetFloat(string key, float value) => Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
		public static void SetString(string key, string value) => Set(key, 's', value);
		public static void DeleteKey(string key) { if (Values().Remove(key)) Save(); }
		public static void DeleteAll() { Values().Clear(); Save(); }
		public static void Save()
		{
			Directory.CreateDirectory(Host.persistentDataPath);
			File.WriteAllText(Path.Combine(Host.persistentDataPath, "PlayerPrefs.json"), JsonSerializer.Serialize(Values()));
		}
	}
}
