// Stand-in for Unity's Time, Random, Debug, Application, Screen, Display, Cursor, Input, KeyCode, LayerMask and attributes: plain, no rendering
using System;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		static float dt, udt;
		internal static float time;
		internal static bool in_fixed;
		public static float deltaTime => in_fixed ? fixedDeltaTime : dt;
		public static float unscaledDeltaTime => udt;
		public static float fixedDeltaTime { get; set; }
		public static float timeScale { get; set; }
		public static float realtimeSinceStartup { get; private set; }
		internal static void Advance(float d) { udt = d; dt = d * timeScale; time += dt; realtimeSinceStartup += d; }
		internal static void Reset() { dt = udt = time = realtimeSinceStartup = 0; in_fixed = false; fixedDeltaTime = 0.02f; timeScale = 1; }
	}

	public static class Random
	{
		public static float Range(float min, float max) => min + (float)Host.random.NextDouble() * (max - min);
		public static int Range(int min, int max) => max > min ? Host.random.Next(min, max) : min;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine(message);
		internal static void LogError(object message) { Console.WriteLine(message); Host.Logged(new Exception(message.ToString())); }
		internal static void LogException(Exception e) { Console.WriteLine(e); Host.Logged(e); }
	}

	public static class Application
	{
		public static bool isEditor => false;
		public static void Quit() => Host.quit = true;
	}

	public static class Screen
	{
		// the player's window keeps its last size from one run to the next, in the prefs, as Unity's player does
		public static int width => PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920);
		public static int height => PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080);
		public static bool fullScreen { get; set; } = true;
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			// the new size shows in Screen.width and Screen.height at once here; in Unity's player
			// the switch happens only when the current frame is finished
			PlayerPrefs.SetInt("Screenmanager Resolution Width", width);
			PlayerPrefs.SetInt("Screenmanager Resolution Height", height);
			fullScreen = fullscreen;
		}
	}

	public class Display
	{
		public static Display[] displays = { new Display() };
		/// <summary>
		/// fixed at 1920 by 1080 here, whatever the monitor; Unity reports the display's native
		/// resolution
		/// </summary>
		public int systemWidth => 1920;
		public int systemHeight => 1080;
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public static class Input
	{
		public static bool GetKey(KeyCode key) => Host.held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => Host.held.Contains(key) && !Host.held_before.Contains(key);
	}

	// Unity's numbers
	public enum KeyCode
	{
		None = 0, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Keypad0 = 256, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, LeftControl = 306,
	}

	public struct LayerMask
	{
		static string[] names;
		// ProjectSettings/Layers.txt beside the program: one layer name a line, line number = layer number
		public static int NameToLayer(string layerName)
		{
			if (names == null)
			{
				var f = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Layers.txt");
				names = File.Exists(f) ? File.ReadAllLines(f) : new string[0];
			}
			return Array.FindIndex(names, n => n.Trim() == layerName);
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}
