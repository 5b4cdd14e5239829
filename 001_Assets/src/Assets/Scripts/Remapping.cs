using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Rewired;

// The two keyboard layouts of the controls panel ("maps" 0 and 1): the player (1..4) each one drives and the key of each action.
// They are written into the players' Rewired keyboard maps (where GameManager.GetButtonName reads the keys) and kept in PlayerPrefs.
public static class Remapping
{
	private static int[] default_assignements = { 1, 2 };
	private static int[] assignements = { 1, 2 };
	private static Dictionary<string, string>[] default_mappings;
	private static Dictionary<string, string>[] mappings = new Dictionary<string, string>[2];

	private static string string_assignement = "KeyboardAssignement";
	private static string string_mapping = "KeyboardMapping";

	private static IList<ControllerMap> GetMaps(int player)
	{
		return ReInput.players.GetPlayer("Player" + player).controllers.maps.GetMaps(ControllerType.Keyboard, 0);
	}

	// Rewired's keyboard maps as the game starts hold the default layouts: player 1 has the first one, player 2 the second
	private static void InitDefaults()
	{
		if (default_mappings != null)
			return;

		default_mappings = new Dictionary<string, string>[2];
		for (int m = 0; m < 2; ++m)
		{
			default_mappings[m] = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
			foreach (ControllerMap map in GetMaps(default_assignements[m]))
			{
				foreach (ActionElementMap action_map in map.AllMaps)
				{
					string action = ReInput.mapping.GetAction(action_map.actionId).name;
					if (!default_mappings[m].ContainsKey(action))
						default_mappings[m][action] = action_map.elementIdentifierName;
				}
			}
			mappings[m] = new Dictionary<string, string>(default_mappings[m], System.StringComparer.OrdinalIgnoreCase);
		}
	}

	// A player's keyboard map takes the keys of the layout assigned to him; a player without a layout has his keyboard map off
	private static void Apply()
	{
		for (int player = 1; player <= 4; ++player)
		{
			int m = System.Array.IndexOf(assignements, player);
			foreach (ControllerMap map in GetMaps(player))
			{
				map.enabled = m != -1;
				if (m == -1)
					continue;

				foreach (ActionElementMap action_map in map.AllMaps)
				{
					string key;
					if (mappings[m].TryGetValue(ReInput.mapping.GetAction(action_map.actionId).name, out key))
						action_map.elementIdentifierName = key;
				}
			}
		}
	}

	public static void LoadKeyboardMapping()
	{
		InitDefaults();
		for (int m = 0; m < 2; ++m)
		{
			assignements[m] = PlayerPrefs.GetInt(string_assignement + m, default_assignements[m]);
			foreach (KeyValuePair<string, string> pair in default_mappings[m])
				mappings[m][pair.Key] = PlayerPrefs.GetString(string_mapping + m + pair.Key, pair.Value);
		}
		Apply();
	}

	public static void SaveKeyboardMapping(bool write)
	{
		InitDefaults();
		for (int m = 0; m < 2; ++m)
		{
			PlayerPrefs.SetInt(string_assignement + m, assignements[m]);
			foreach (KeyValuePair<string, string> pair in mappings[m])
				PlayerPrefs.SetString(string_mapping + m + pair.Key, pair.Value);
		}
		if (write)
			PlayerPrefs.Save();
	}

	public static void ResetKeyboardMapping(bool save)
	{
		InitDefaults();
		for (int m = 0; m < 2; ++m)
		{
			assignements[m] = default_assignements[m];
			mappings[m] = new Dictionary<string, string>(default_mappings[m], System.StringComparer.OrdinalIgnoreCase);
		}
		Apply();
		if (save)
			SaveKeyboardMapping(true);
	}

	public static int GetKeyboardAssignement(int map)
	{
		return assignements[map];
	}

	public static void SwitchKeyboard(int map, int player, bool save = true)
	{
		InitDefaults();
		// the other layout takes this one's player rather than sharing a player with it
		if (assignements[1 - map] == player)
			assignements[1 - map] = assignements[map];
		assignements[map] = player;
		Apply();
		if (save)
			SaveKeyboardMapping(true);
	}

	// Gives the action "input" of layout "category" the key going down now; answers its name, or empty when there is none
	public static string ReplaceKeyboardMapping(int category, string input)
	{
		InitDefaults();
		KeyCode key = ReInput.controllers.Keyboard.PollForFirstKeyDown().keyboardKey;
		if (key == KeyCode.None || !mappings[category].ContainsKey(input))
			return string.Empty;

		// Rewired names keys in words: LeftArrow is "Left Arrow", Alpha1 is "Alpha 1"
		string key_name = Regex.Replace(key.ToString(), "(?<=[a-z])(?=[A-Z0-9])", " ");
		mappings[category][input] = key_name;
		Apply();
		return key_name;
	}
}
