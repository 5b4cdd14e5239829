using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Each test is a new run of the program: the engine stand-in reset, and every static of the game's code back to its start value
public static class Fresh
{
	/// <summary>
	/// the static fields of the game's assembly, with the values they held at the first Start
	/// </summary>
	static List<(FieldInfo field, object value)> start;

	public static void Start()
	{
		Host.Reset();
		Host.throw_logged = true; // an exception or error the game logs fails the test
		// the first call takes the values as they stand, start values only if no test ran game
		// code before it; later calls write them back
		if (start == null)
		{
			start = new List<(FieldInfo, object)>();
			foreach (Type type in typeof(GameManager).Assembly.GetTypes())
				if (!type.ContainsGenericParameters)
					foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsLiteral && !f.IsInitOnly) start.Add((f, Copy(f.GetValue(null))));
			return;
		}
		// copied again on each restore, so the snapshot itself never holds what a test put in
		foreach (var (field, value) in start) field.SetValue(null, Copy(value));
	}

	// arrays and collections are copied, so that what a test puts in them is gone in the next
	static object Copy(object value)
	{
		// a shallow copy: the elements are shared
		if (value is Array array) return array.Clone();
		// strings, value types and non-collections go back as the same object, so a change inside
		// an object held by a static outlives the test
		if (value == null || value is string || value.GetType().IsValueType || !(value is System.Collections.IEnumerable)) return value;
		// relies on a constructor taking the collection; a collection type without one throws here
		return Activator.CreateInstance(value.GetType(), value);
	}
}

// A test class whose tests each run in a folder of their own: the current directory (the save file) and PlayerPrefs'
public abstract class InOwnFolder : IDisposable
{
	/// <summary>
	/// field initialisers run before the constructor: the old directory and prefs are kept before
	/// it switches them
	/// </summary>
	readonly string cwd = System.IO.Directory.GetCurrentDirectory(), prefs = Host.persistentDataPath, dir = System.IO.Directory.CreateTempSubdirectory("nekro").FullName;
	protected InOwnFolder() { System.IO.Directory.SetCurrentDirectory(Host.persistentDataPath = dir); }
	/// <summary>
	/// the old directory back first, so the folder deleted is no longer the current one
	/// </summary>
	public void Dispose() { System.IO.Directory.SetCurrentDirectory(cwd); Host.persistentDataPath = prefs; System.IO.Directory.Delete(dir, true); }
}
