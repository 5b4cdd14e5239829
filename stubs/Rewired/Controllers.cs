// Stands in for Rewired's controllers (Controller, Keyboard, Joystick), their maps (ControllerMap, ActionElementMap) and keyboard polling.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public enum ControllerType { Keyboard, Joystick }

	public abstract class Controller
	{
		internal readonly int id;

		public ControllerType type { get; }
		public string hardwareName { get; }

		internal Controller(int id, ControllerType type, string hardwareName) { this.id = id; this.type = type; this.hardwareName = hardwareName; }
	}

	public sealed class Keyboard : Controller
	{
		internal Keyboard() : base(0, ControllerType.Keyboard, "Keyboard") { }

		// The first key that went down this frame, as the host pressed it through UnityEngine.Input.
		public ControllerPollingInfo PollForFirstKeyDown()
		{
			foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
				if (key != KeyCode.None && Input.GetKeyDown(key))
					return new ControllerPollingInfo(key);
			return new ControllerPollingInfo(KeyCode.None);
		}
	}

	public sealed class Joystick : Controller
	{
		readonly float[] motors = new float[2];
		internal readonly ControllerMap map = new ControllerMap(new[] { "Start", "D-Pad Up", "D-Pad Down", "D-Pad Left", "D-Pad Right", "A", "X", "Y", "B",
			"Right Shoulder", "Left Shoulder", "Left Trigger +", "Right Trigger +", "Back" });

		internal Joystick(int id, string hardwareName) : base(id, ControllerType.Joystick, hardwareName) { }

		public bool supportsVibration { get { return true; } }
		public int vibrationMotorCount { get { return motors.Length; } }

		public void SetVibration(int motorIndex, float motorLevel) { motors[motorIndex] = motorLevel; }

		public void StopVibration() { Array.Clear(motors, 0, motors.Length); }
	}

	public struct ControllerPollingInfo
	{
		public KeyCode keyboardKey { get; }

		internal ControllerPollingInfo(KeyCode keyboardKey) { this.keyboardKey = keyboardKey; }
	}

	public class ControllerMap
	{
		// Element names in the order of the actions Start, Up, Down, Left, Right, Jump, Punch, Kick, Grab, Dash, Sample, Life, Berserk, Select.
		static readonly string[] bound = { "Start", "Up", "Down", "Left", "Right", "Jump", "Punch", "Kick", "Grab", "Dash", "Sample", "Life", "Berserk", "Select" };

		public bool enabled = true;
		public IList<ActionElementMap> AllMaps { get; }

		internal ControllerMap(string[] elements)
		{
			AllMaps = bound.Select((action, i) => new ActionElementMap(Array.IndexOf(ReInput.MappingHelper.actions, action), elements[i])).ToList();
		}
	}

	public class ActionElementMap
	{
		public int actionId { get; }
		public string elementIdentifierName { get; set; }

		internal ActionElementMap(int actionId, string elementIdentifierName) { this.actionId = actionId; this.elementIdentifierName = elementIdentifierName; }
	}
}
