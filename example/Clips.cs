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
	static string last;
	public static void Frame()
	{
		{ var mm = UnityEngine.Object.FindObjectsOfType<Menu>(); string d = "";
		  if (mm.Length > 0) { var st = mm[0].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0); foreach (var n in new[]{"Start","Main","Modes","ModeSelected","LevelSelection","LevelSelected","PlayerSelection"}) if (st.IsName(n)) d += n; d += " sel=" + mm[0].event_system.currentSelectedGameObject?.name + " splash=" + SplashScreen.done; }
		  d += " scene=" + GameManager.current_scene + " ready=" + FadeInOut.is_ready;
		  if (GameManager.current_game_manager != null && GameManager.GetFirstPlayer() != null) { var p = GameManager.GetFirstPlayer(); d += " player=" + p.ground_box.transform.position.x.ToString("0") + " started=" + p.HasStarted() + " anim=" + p.anim_info.IsName("Idle") + p.anim_info.IsName("Walk") + p.anim_info.IsName("Run") + " move=" + p.move + " grounded=" + p.grounded + " run=" + p.run + " dead=" + p.dead + " gui=" + (p.player_gui != null) + " life=" + p.current_life + " st=" + GameManager.IsStartAnimation() + " t=" + GameManager.scene_time.ToString("0"); }
		  foreach (var e in UnityEngine.Object.FindObjectsOfType<Enemy>()) d += " enemy=" + e.ground_box.transform.position.x.ToString("0") + " " + (e.ai == null ? "-" : e.ai.GetAction().ToString());
		  d += " cam=" + (Camera.main == null ? "-" : Camera.main.transform.position.x.ToString("0")) + " locked=" + CameraFollowing.locked;
		  if (d != last) { Debug.Log("TRACE " + Time.realtimeSinceStartup + " " + d); last = d; } }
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
