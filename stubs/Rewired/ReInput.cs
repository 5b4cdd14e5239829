// Stands in for Rewired's ReInput (the input manager): its players, controllers, action list and controller connection events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
	/// <summary>
	/// Players and actions are fixed here rather than read from Rewired's editor input data: five
	/// players and sixteen actions. The connection event args carry only the controller id, without
	/// the controller type and name that Rewired gives.
	/// </summary>
	public static class ReInput
	{
		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

		public static readonly PlayerHelper players = new PlayerHelper();
		public static readonly ControllerHelper controllers = new ControllerHelper();
		public static readonly MappingHelper mapping = new MappingHelper();

		static ReInput()
		{
			UnityEngine.Host.FrameStarting += () => { foreach (Player p in players.all) p.Roll(); };
		}

		// Host hooks (not Rewired's API): plug in a joystick, given to the first player without one; unplug it by id.
		public static int ConnectJoystick(string hardware_name = "XInput Gamepad")
		{
			int id = 0;
			while (controllers.joysticks.Any(j => j.id == id))
				id++;
			Joystick joystick = new Joystick(id, hardware_name);
			controllers.joysticks.Add(joystick);
			players.all.Skip(1).FirstOrDefault(p => p.controllers.joystickCount == 0)?.controllers.joystick_list.Add(joystick);
			ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(id));
			return id;
		}

		public static void DisconnectJoystick(int id)
		{
			Joystick joystick = controllers.joysticks.Find(j => j.id == id);
			if (joystick == null)
				return;
			ControllerPreDisconnectEvent?.Invoke(new ControllerStatusChangedEventArgs(id));
			controllers.joysticks.Remove(joystick);
			foreach (Player p in players.all)
				p.controllers.joystick_list.Remove(joystick);
			ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(id));
		}

		public sealed class PlayerHelper
		{
			// "System" is player 0, "Player1".."Player4" are 1..4.
			internal readonly List<Player> all = Enumerable.Range(0, 5).Select(i => new Player(i, i == 0 ? "System" : "Player" + i)).ToList();

			public Player GetPlayer(int playerId) { return all.Find(p => p.id == playerId); }

			public Player GetPlayer(string name) { return all.Find(p => p.name == name); }
		}

		public sealed class ControllerHelper
		{
			internal readonly List<Joystick> joysticks = new List<Joystick>();

			public Keyboard Keyboard { get; } = new Keyboard();

			public int joystickCount { get { return joysticks.Count; } }

			public string[] GetJoystickNames() { return joysticks.Select(j => j.hardwareName).ToArray(); }
		}

		public sealed class MappingHelper
		{
			internal static readonly string[] actions = { "Start", "Punch", "Kick", "Grab", "Jump", "Dash", "Sample", "Life", "Berserk", "Select", "Horizontal", "Vertical", "Up", "Down", "Left", "Right" };

			public InputAction GetAction(int actionId) { return actionId >= 0 && actionId < actions.Length ? new InputAction(actions[actionId]) : null; }

			public InputAction GetAction(string name) { return GetAction(Array.IndexOf(actions, name)); }
		}
	}

	public class ControllerStatusChangedEventArgs : EventArgs
	{
		public int controllerId { get; }

		internal ControllerStatusChangedEventArgs(int controllerId) { this.controllerId = controllerId; }
	}

	public class InputAction
	{
		public string name { get; }

		internal InputAction(string name) { this.name = name; }
	}
}
