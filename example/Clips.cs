// The host's part for the art on the path: animation clips and Animator controllers are art and are not written; the Animator
// stand-in makes no transitions and fires no animation events. What the menu's controller and clips do on the way into play
// is done here as they would do it: a trigger the game sets takes the controller from a state to the next one, whose clip
// sends its animation events (SendMessage) as it starts and as it ends. The buttons' onClick listeners (scene data) are here too.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Clips
{
	// the menu's controller: from a state, on a trigger, to a state; its clip's events at start and at end; then the state it rests in
	static readonly (string from, string trigger, string to, string[] start, string[] end, string then)[] menu_controller = {
		("Start", "Select", "Main", new[] { "DisplayMain" }, new[] { "EndDisplayMain" }, "Modes"),
		("Modes", "Select", "ModeSelected", new[] { "DisplayLevels" }, new string[0], "LevelSelection"),
		("LevelSelection", "Select", "LevelSelected", new[] { "DisplayPlayers", "ShowPlayers" }, new string[0], "PlayerSelection"),
	};

	// the default states of the menu's controllers, and the onClick of the buttons "modes" and "levels"
	public static void Menu(Menu menu)
	{
		menu.GetComponent<Animator>().Play("Start");
		menu.start.GetComponent<Animator>().Play("Idle");
		OnClick.Add(menu.modes, menu.DisplayParty);
		OnClick.Add(menu.levels, () => {
			menu.SelectLevel();
			menu.GetComponent<Animator>().SetTrigger("Select");
			menu.event_system.SetSelectedGameObject(menu.players);
		});
	}

	// after each frame, as the animators' update would
	public static void Frame()
	{
		foreach (Menu menu in UnityEngine.Object.FindObjectsOfType<Menu>())
		{
			Animator animator = menu.GetComponent<Animator>();
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
			foreach (var t in menu_controller)
			{
				if (state.IsName(t.to) && state.normalizedTime >= 1f)
				{
					animator.Play(t.then, 0, 0f);
					foreach (string e in t.end) menu.SendMessage(e);
				}
				else if (state.IsName(t.from) && animator.GetBool(t.trigger))
				{
					animator.ResetTrigger(t.trigger);
					animator.Play(t.to, 0, 0f);
					foreach (string e in t.start) menu.SendMessage(e);
				}
			}
		}
	}

	// a Button's onClick: what the scene file wires to its submit
	class OnClick : MonoBehaviour, ISubmitHandler
	{
		Action action;
		public static void Add(GameObject button, Action action) { button.AddComponent<OnClick>().action = action; }
		public void OnSubmit(BaseEventData data) { action(); }
	}
}
