// Stands in for Rewired.Player: one player's buttons and axes by action name (from the host and the keys held, through its keyboard maps), its controllers and its controller maps.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public class Player
	{
		// Keyboard element names of two layouts, in ControllerMap's action order; players 1 and 3 use the first, 2 and 4 the second.
		static readonly string[][] keyboard_layouts = {
			new[] { "Return", "Up Arrow", "Down Arrow", "Left Arrow", "Right Arrow", "Z", "X", "C", "V", "B", "A", "S", "D", "Escape" },
			new[] { "T", "I", "K", "J", "L", "G", "H", "N", "M", "U", "Y", "O", "P", "R" },
		};

		// The axes the keyboard drives: the action on its positive side, the action on its negative side.
		static readonly (string axis, string positive, string negative)[] key_axes = { ("Horizontal", "Right", "Left"), ("Vertical", "Up", "Down") };

		internal readonly int id;
		internal readonly string name;
		readonly HashSet<string> held = new HashSet<string>(), current = new HashSet<string>(), previous = new HashSet<string>();
		readonly Dictionary<string, float> axes_set = new Dictionary<string, float>(), axes = new Dictionary<string, float>();
		bool active;

		public ControllerHelper controllers { get; }

		internal Player(int id, string name)
		{
			this.id = id;
			this.name = name;
			controllers = new ControllerHelper(id == 0 ? new List<ControllerMap>() : new List<ControllerMap> { new ControllerMap(keyboard_layouts[(id - 1) % 2]) });
		}

		public bool GetButton(string actionName) { return current.Contains(actionName); }

		public bool GetButtonDown(string actionName) { return current.Contains(actionName) && !previous.Contains(actionName); }

		public bool GetButtonUp(string actionName) { return previous.Contains(actionName) && !current.Contains(actionName); }

		public float GetAxis(string actionName) { return axes.TryGetValue(actionName, out float value) ? value : 0f; }

		// Host hooks (not Rewired's API): hold a button, or set an axis, for the coming frame.
		public void Hold(string action) { held.Add(action); active = true; }

		public void SetAxis(string action, float value) { axes_set[action] = value; active = true; }

		internal void Roll()
		{
			previous.Clear();
			previous.UnionWith(current);
			current.Clear();
			current.UnionWith(held);
			held.Clear();
			axes.Clear();
			foreach (KeyValuePair<string, float> pair in axes_set)
				axes[pair.Key] = pair.Value;
			axes_set.Clear();
			if (active)
				controllers.last_active = controllers.joystick_list.Count > 0 ? controllers.joystick_list[0] : ReInput.controllers.Keyboard;
			active = false;
			// the keys held this frame, through the player's enabled keyboard maps (element names are KeyCode names in words)
			HashSet<string> keyed = new HashSet<string>();
			foreach (ControllerMap map in controllers.maps.GetMaps(ControllerType.Keyboard, 0).Where(m => m.enabled))
				foreach (ActionElementMap element in map.AllMaps)
					if (System.Enum.TryParse(element.elementIdentifierName.Replace(" ", ""), out KeyCode key) && Input.GetKey(key))
						keyed.Add(ReInput.mapping.GetAction(element.actionId).name);
			current.UnionWith(keyed);
			foreach (var (axis, positive, negative) in key_axes)
				if (!axes.ContainsKey(axis) && keyed.Contains(positive) != keyed.Contains(negative))
					axes[axis] = keyed.Contains(positive) ? 1f : -1f;
			if (keyed.Count > 0)
				controllers.last_active = ReInput.controllers.Keyboard;
		}

		public sealed class ControllerHelper
		{
			internal readonly List<Joystick> joystick_list = new List<Joystick>();
			internal Controller last_active;

			internal ControllerHelper(List<ControllerMap> keyboard_maps) { maps = new MapHelper(this, keyboard_maps); }

			public MapHelper maps { get; }
			public IList<Joystick> Joysticks { get { return joystick_list.AsReadOnly(); } }
			public int joystickCount { get { return joystick_list.Count; } }

			public Controller GetLastActiveController() { return last_active; }

			public bool ContainsController(ControllerType controllerType, int controllerId)
			{
				return controllerType == ControllerType.Joystick ? joystick_list.Any(j => j.id == controllerId) : controllerId == 0;
			}

			public sealed class MapHelper
			{
				readonly ControllerHelper helper;
				readonly List<ControllerMap> keyboard_maps;

				internal MapHelper(ControllerHelper helper, List<ControllerMap> keyboard_maps) { this.helper = helper; this.keyboard_maps = keyboard_maps; }

				public IList<ControllerMap> GetMaps(ControllerType controllerType, int controllerId)
				{
					if (controllerType == ControllerType.Keyboard)
						return controllerId == 0 ? keyboard_maps : new List<ControllerMap>();
					return helper.joystick_list.Where(j => j.id == controllerId).Select(j => j.map).ToList();
				}
			}
		}
	}
}
