/*
 * Runs the end-of-level results screen. Start fills one panel per player slot with mode-specific
 * figures and works out bonus points and totals; EndStart then ranks the players, picks spots,
 * medals and win/lose animations, and saves records. Update is a small state machine driven by
 * `state`. Each Next press moves it on: Score counts up the bonus points, then after a pause
 * ScoreFinal counts up the totals, and once `ended` is set, Next shows any unlocks before fading
 * out and setting the static `ready`. The coroutines and Update share `skip`, `score_ready`,
 * `state` and `score_timer`, so each coroutine reports back through those fields.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

public class GameScore : MonoBehaviour
{
	public AudioSource sfx_audio_source;
	public AudioSource music_audio_source;
	public CanvasGroup canvas_group;
	/// <summary>
	/// One panel per controller slot, indexed like the array from GameManager.GetPlayers(); the
	/// loops assume four of each.
	/// </summary>
	public CanvasGroup[] player_groups;
	public float start_fade_speed = 1f;
	public float end_fade_speed = 1f;
	/// <summary>
	/// Points per unit of GameManager.delta that the count-up coroutines add to each displayed
	/// number.
	/// </summary>
	public int score_speed;
	/// <summary>
	/// Index 0 is the first-place spot and index 3 the last-place or losing spot; medal_sprites
	/// uses 0 to 2 for the first three places.
	/// </summary>
	public Sprite[] rank_spot_sprites;
	public Sprite[] medal_sprites;

	# region Unlock

	public CanvasGroup player_canvas_group;
	public CanvasGroup title_canvas_group;
	public CanvasGroup unlock_canvas_group;
	public Sprite[] versus_unlockables;
	public Sprite[] arena_unlockables;
	public Sprite[] drug_unlockables;
	public Sprite[] syringe_unlockables;

	public Text text_unlock_title;
	public Image text_unlock_image;
	public Text text_unlock_name;
	public Text text_unlock_desc;

	#endregion

	private Player[] players;
	/// <summary>
	/// True for a slot whose count-up is finished or which has no player; Update only advances
	/// `state` when all four are true.
	/// </summary>
	private bool[] score_ready = new bool[4];
	private int[] nb_kills = new int[4];
	private int[] score_kills = new int[4];
	private int[] nb_combos = new int[4];
	private int[] score_combos = new int[4];
	/// <summary>
	/// "mm:ss" text of the level time, left empty in survival and versus.
	/// </summary>
	private string time = string.Empty;
	/// <summary>
	/// The same time or wave bonus is added to every player's total.
	/// </summary>
	private int score_time = 0;
	/// <summary>
	/// Final total per slot (score, kill and combo bonuses, and the time bonus); slots without a
	/// player stay 0.
	/// </summary>
	private int[] total = new int[4];
	/// <summary>
	/// Copy of `total`, sorted in descending order by EndStart when there is more than one player
	/// and otherwise left in slot order.
	/// </summary>
	private int[] total_sorted = new int[4];
	/// <summary>
	/// Pause before the next count-up phase, set by Score and counted down in Update; a skip zeroes
	/// it.
	/// </summary>
	private float score_timer = 0f;

	/// <summary>
	/// Static, so it is shared by every instance and is not reset when a new one is created; once
	/// true, Update stops reacting and the count-up loops exit.
	/// </summary>
	public static bool ready = false;
	private bool can_skip = false;
	private bool skip = false;
	private bool final_started = false;

	/// <summary>
	/// -1 waits for the first press, 0 runs Score, 1 runs ScoreFinal, and 2 means the totals are
	/// shown.
	/// </summary>
	private int state = -1;
	private bool ended = false;
	/// <summary>
	/// Seconds during which input is ignored after an unlock screen appears.
	/// </summary>
	private float lock_time = 0;

	private float switch_timer_max = 2f;
	private float switch_timer = 0f;
	/// <summary>
	/// Toggled while `ended` so the first three rows switch between bonus points and raw counts.
	/// </summary>
	private bool switch_display_score = true;

	/// <summary>
	/// Once set, the fade-in stops, input is ignored and the screen fades out.
	/// </summary>
	private bool global_skip = false;

	private void Awake()
	{
		// The canvas renders through the main camera and starts transparent; Update fades it in.
		canvas_group.GetComponent<Canvas>().worldCamera = Camera.main;
		canvas_group.alpha = 0f;
	}

	private void Start()
	{
		Toolbox.Instance.EndLevel(true);

		// Blanks every Text named "Value" in the scene before the panels are filled.
		Text[] texts = FindObjectsOfType<Text>();
		foreach (Text t in texts) {
			if (t.name == "Value") {
				t.text = string.Empty;
			}
		}

		if (GameManager.survival) {
			// Survival uses a flat bonus, and the time column shows the wave reached.
			score_time = Global.score_bonus_per_wave;
		} else {
			int seconds = (int)(Toolbox.Instance.game_time % 60);
			int minutes = (int)(Toolbox.Instance.game_time / 60);
			time = (minutes < 10 ? "0" : string.Empty) + minutes + ":" + (seconds < 10 ? "0" : string.Empty) + seconds;

			// Game time at or below interval.x gets the full bonus.x. Because that case is handled
			// here, the division below never sees game_time equal to interval.x.
			if (Toolbox.Instance.game_time <= Global.score_time_duration_interval.x) {
				score_time = (int)Global.score_time_bonus_interval.x;
			} else if (Toolbox.Instance.game_time > Global.score_time_duration_interval.y) {
				score_time = (int)Global.score_time_bonus_interval.y;
			} else {
				// Between the bounds this is bonus.x × (1 − (t − dx) / (dy − dx)), a straight fall
				// from bonus.x. For instance with dx = 60, dy = 300 and bonus.x = 1000, t = 180
				// gives 1000 − 1000 / (240 / 120) = 500.
				score_time = (int)(Global.score_time_bonus_interval.x - (Global.score_time_bonus_interval.x / ((Global.score_time_duration_interval.y - Global.score_time_duration_interval.x) / (Toolbox.Instance.game_time - Global.score_time_duration_interval.x))));
			}
		}

		players = GameManager.GetPlayers();
		for (int i = 0; i < 4; i++) {
			Player player = players[i];
			// An empty slot is hidden and marked ready up front so it never holds up the
			// `score_ready` check.
			if (player == null) {
				player_groups[i].alpha = 0f;
				score_ready[i] = true;
			} else {
				Transform t = player_groups[i].transform;
			
				t.FindChild("Name").GetComponent<Text>().text = player.char_name.ToString();
				t.FindChild("Num").GetComponent<Text>().text = Toolbox.language.GetData("PLAYER").ToUpper() + " " + player.controller;
				Animator character = t.FindChild("Character").GetComponent<Animator>();
				character.SetFloat("SERGEI", (player.char_name == Character.Name.SERGEI ? 1 : 0));
				character.SetFloat("IVAN", (player.char_name == Character.Name.IVAN ? 1 : 0));
				character.SetFloat("NATASHA", (player.char_name == Character.Name.NATASHA ? 1 : 0));
				character.SetFloat("BORIS", (player.char_name == Character.Name.BORIS ? 1 : 0));

				// Versus reuses the kills, combo and time rows for wins, draws and losses, and
				// blanks the score and total rows.
				if (GameManager.versus) {
					t.FindChild("1_Kills").FindChild("Label").GetComponent<Text>().text = Toolbox.language.GetData("VERSUS_WINS");
					t.FindChild("1_Kills").FindChild("Value").GetComponent<Text>().text = Versus.wins[i] + string.Empty;
				} else {
					nb_kills[i] = player.player_score.GetNbKills();
					t.FindChild("1_Kills").FindChild("Label").GetComponent<Text>().text = Toolbox.language.GetData("SCORE_KILLS");
					t.FindChild("1_Kills").FindChild("Value").GetComponent<Text>().text = nb_kills[i] + string.Empty;
					score_kills[i] = player.player_score.GetNbKills() * Global.score_per_kill;
				}
			
				if (GameManager.versus) {
					t.FindChild("2_Combo").FindChild("Label").GetComponent<Text>().text = Toolbox.language.GetData("VERSUS_DRAWS");
					t.FindChild("2_Combo").FindChild("Value").GetComponent<Text>().text = Versus.draws[i] + string.Empty;
				} else {
					nb_combos[i] = player.player_score.GetBestCombo();
					t.FindChild("2_Combo").FindChild("Label").GetComponent<Text>().text = Toolbox.language.GetData("SCORE_COMBO");
					t.FindChild("2_Combo").FindChild("Value").GetComponent<Text>().text = nb_combos[i] + string.Empty;
					score_combos[i] = player.player_score.GetBestCombo() * Global.score_per_combo;
				}

				if (GameManager.versus) {
					t.FindChild("3_Time").FindChild("Label").GetComponent<Text>().text = Toolbox.language.GetData("VERSUS_LOSES");
					t.FindChild("3_Time").FindChild("Value").GetComponent<Text>().text = Versus.loses[i] + string.Empty;
				} else if (GameManager.survival) {
					t.FindChild("3_Time").FindChild("Label").GetComponent<Text>().text = Toolbox.language.GetData("SURVIVAL_WAVE");
					t.FindChild("3_Time").FindChild("Value").GetComponent<Text>().text = Survival.current_stage + string.Empty;
				} else {
					t.FindChild("3_Time").FindChild("Label").GetComponent<Text>().text = Toolbox.language.GetData("SCORE_TIME");
					t.FindChild("3_Time").FindChild("Value").GetComponent<Text>().text = time;
				}

				if (GameManager.versus) {
					t.FindChild("4_Score").FindChild("Label").GetComponent<Text>().text = string.Empty;
					t.FindChild("4_Score").FindChild("Value").GetComponent<Text>().text = string.Empty;
				} else {
					t.FindChild("4_Score").FindChild("Label").GetComponent<Text>().text = Toolbox.language.GetData("SCORE_SCORE");
					t.FindChild("4_Score").FindChild("Value").GetComponent<Text>().text = player.player_score.GetScore() + string.Empty;
				}

				if (GameManager.versus) {
					t.FindChild("5_Total").FindChild("Label").GetComponent<Text>().text = string.Empty;
					t.FindChild("5_Total").FindChild("Value").GetComponent<Text>().text = string.Empty;
				} else {
					// Example: score 1200, 3 kills at 100, best combo 5 at 50, and time bonus 500
					// gives 1200 + 300 + 250 + 500 = 2250.
					total[i] = player.player_score.GetScore();
					total[i] += score_kills[i] + score_combos[i] + score_time;
					t.FindChild("5_Total").FindChild("Label").GetComponent<Text>().text = Toolbox.language.GetData("SCORE_TOTAL");
					// The total stays blank here; ScoreFinal fills it in during the second
					// count-up.
					t.FindChild("5_Total").FindChild("Value").GetComponent<Text>().text = string.Empty;
					total.CopyTo(total_sorted, 0);
				}
			}
		}

		StartCoroutine(EndStart());
	}

	/// <summary>
	/// Runs inside Start up to its first yield, so ranking and saving happen on the first frame;
	/// input is accepted only after the 0.1 s wait.
	/// </summary>
	IEnumerator EndStart()
	{
		if (GameManager.GetNbPlayers() > 1) {
			// Descending sort. Empty slots hold 0, so with two players whose totals are not
			// negative, index 1 is the lower of the two totals.
			Array.Sort(total_sorted, delegate(int i1, int i2) {
				return i2.CompareTo(i1);
			});
			int best_score = total_sorted[0];
			int worst_score = total_sorted[GameManager.GetNbPlayers() - 1];

			for (int i = 0; i < 4; i++) {
				Player player = players[i];
				if (player == null) {
					continue;
				}

				if (GameManager.versus) {
					player_groups[i].transform.FindChild("Medal").GetComponent<CanvasGroup>().alpha = 0f;
					// In versus, rank comes from whether the player is still alive, not from
					// points, and no medal is shown.
					if (player.GetLife() > 0f) {
						player_groups[i].transform.FindChild("Spot").GetComponent<Image>().sprite = rank_spot_sprites[0];
						player_groups[i].transform.FindChild("Character").GetComponent<Animator>().Play("Win");
					} else {
						player_groups[i].transform.FindChild("Spot").GetComponent<Image>().sprite = rank_spot_sprites[3];
						player_groups[i].transform.FindChild("Character").GetComponent<Animator>().Play("Lose");
					}
				} else {
					// Rank is the first sorted position whose value equals this total, so tied
					// players share a place. With totals 500, 500 and 200, both 500s get place 0
					// and 200 matches total_sorted[2], place 2.
					if (total[i] == total_sorted[0]) {
						player_groups[i].transform.FindChild("Spot").GetComponent<Image>().sprite = rank_spot_sprites[0];
						player_groups[i].transform.FindChild("Medal").GetComponent<Image>().sprite = medal_sprites[0];
					} else if (total[i] == total_sorted[1]) {
						player_groups[i].transform.FindChild("Spot").GetComponent<Image>().sprite = rank_spot_sprites[1];
						player_groups[i].transform.FindChild("Medal").GetComponent<Image>().sprite = medal_sprites[1];
					} else if (total[i] == total_sorted[2]) {
						player_groups[i].transform.FindChild("Spot").GetComponent<Image>().sprite = rank_spot_sprites[2];
						player_groups[i].transform.FindChild("Medal").GetComponent<Image>().sprite = medal_sprites[2];
					} else {
						player_groups[i].transform.FindChild("Spot").GetComponent<Image>().sprite = rank_spot_sprites[3];
						player_groups[i].transform.FindChild("Medal").GetComponent<CanvasGroup>().alpha = 0f;
					}

					// The top total always plays Win. The lowest total is forced to the last spot
					// with no medal, overriding the place chosen above.
					if (total[i] == best_score) {
						player_groups[i].transform.FindChild("Character").GetComponent<Animator>().Play("Win");
					} else if (total[i] == worst_score) {
						player_groups[i].transform.FindChild("Spot").GetComponent<Image>().sprite = rank_spot_sprites[3];
						player_groups[i].transform.FindChild("Character").GetComponent<Animator>().Play("Lose");
						player_groups[i].transform.FindChild("Medal").GetComponent<CanvasGroup>().alpha = 0f;
					}
				}
			}
		} else {
			// With one player there is no ranking, and the medal on the first panel is hidden.
			player_groups[0].transform.FindChild("Medal").GetComponent<CanvasGroup>().alpha = 0f;
		}

		if (GameManager.versus) {
			// Versus has no count-up, so the screen goes straight to the ended state.
			ended = true;
		} else {
			SaveBestScore();
		}

		// Input stays locked until this delay passes, and the first score/count toggle comes one
		// switch_timer_max later.
		yield return new WaitForSeconds(0.1f);
		can_skip = true;
		switch_timer = switch_timer_max;
	}

	private void Update()
	{
		if (!global_skip) {
			if (canvas_group.alpha < 1f) {
				canvas_group.alpha += Time.deltaTime * start_fade_speed;
				if (canvas_group.alpha > 1f) {
					canvas_group.alpha = 1f;
				}
			}
		}

		if (lock_time > 0f) {
			lock_time -= Time.deltaTime;
		}

		// Nothing below runs during the unlock lock-out, before EndStart finishes, or after the
		// fade-out completes.
		if (ready || !can_skip || lock_time > 0f) {
			return;
		}

		bool skip_all = false;

		if (!global_skip) {
			if (GameManager.IsStartPressed() || Input.GetKeyDown(KeyCode.Escape)) {
				if (sfx_audio_source.isPlaying) {
					sfx_audio_source.Stop();
				}
				// Before the totals are shown, Start/Escape completes everything in one go. Score
				// and ScoreFinal, started with `skip` true, write their final values before their
				// first yield, and the screen jumps to state 2 and ended.
				if (state < 2) {
					skip = true;
					score_ready = new bool[] { true, true, true, true };
				
					if (state < 1 || !final_started) {
						int s = state;
						for (int i = 0; i < 4; i++) {
							if (players[i] == null) {
								continue;
							}
							
							// Score is only needed if the first count-up never began; it would set
							// state to 1, so `state` is set back to 0 before ScoreFinal and then
							// forced to 2 below.
							if (s < 0) {
								StartCoroutine(Score(i, players[i]));
							}
							state = 0;
							StartCoroutine(ScoreFinal(i, players[i]));
						}
					}
					state = 2;
					ended = true;
					return;
				}
				// Once the totals are showing, Start acts like Next and then starts the fade-out.
				skip_all = true;
			}
		}

		if (!global_skip) {
			if (GameManager.IsNextPressed() || Input.GetKeyDown(KeyCode.Return) || skip_all) {
				if (ended) {
					int index = GameManager.current_level;
					
					if (!GameManager.versus && !GameManager.survival) {
						// Each press shows at most one unlock screen and returns. Only when every
						// check below fails does `global_skip` get set and the fade-out begin.
						Toolbox.UnlockLevel(index + 1);
						
						#region Unlock Stuff
						
						if (index >= 1 && index <= 8 && Toolbox.UnlockArenaLevel(index)) {
							DisplayUnlock("ARENA", index + 1, arena_unlockables[index]);
						} else if (index == 8 && GameAchievements.game_good_ending && Toolbox.UnlockArenaLevel(index + 1)) {
							DisplayUnlock("ARENA", index + 2, arena_unlockables[index + 1]);
						} else {
							global_skip = true;
						}
						
						#endregion
					} else if (GameManager.survival) {
						#region Unlock Stuff
						
						// Survival unlocks need wave 10 or more; the level index picks both the
						// syringe and its sprite.
						if (Survival.current_stage >= 10 && Toolbox.UnlockSyringe(index)) {
							DisplayUnlock("DRUG", index, drug_unlockables[index]);
						} else if (Toolbox.IsEverySyringeUnlocked() && Toolbox.UnlockSyringeDisplay(Syringue.Display.GOLDEN)) {
							DisplayUnlock("SYRINGE", 0, syringe_unlockables[0]);
						} else {
							global_skip = true;
						}
						
						#endregion
					} else {
						global_skip = true;
					}
					return;
				}

				// The first press starts the count-up by marking every slot ready while `state`
				// becomes 0. Later presses during the count-ups set `skip`, which ends the running
				// coroutines and the pause between them.
				if (state == -1) {
					state++;
					score_ready = new bool[] { true, true, true, true };
				} else if (state == 0 || state == 1) {
					skip = true;
				}
			}
		}

		if (skip_all) {
			global_skip = true;
			return;
		}

		// Sound effects and music fade at the same rate as the canvas; `ready` is set only when
		// the canvas is fully transparent.
		if (global_skip && !ready) {
			if (sfx_audio_source.isPlaying) {
				sfx_audio_source.Stop();
			}
			canvas_group.alpha -= Time.deltaTime * end_fade_speed;
			music_audio_source.volume -= Time.deltaTime * end_fade_speed;
			if (music_audio_source.volume <= 0f) {
				music_audio_source.volume = 0f;
			}

			if (canvas_group.alpha <= 0f) {
				canvas_group.alpha = 0f;
				ready = true;
			}
		}

		if (ended) {
			switch_timer -= Time.deltaTime;
			if (switch_timer <= 0f) {
				// Adding rather than resetting keeps the toggle on a steady switch_timer_max
				// cadence when a frame overshoots.
				switch_timer += switch_timer_max;
				switch_display_score = !switch_display_score;
			
				for (int i = 0; i < 4; i++) {
					Player player = players[i];
					if (player == null) {
						continue;
					}
				
					Transform t = player_groups[i].transform;
					if (GameManager.versus) {
						t.FindChild("1_Kills").FindChild("Value").GetComponent<Text>().text = Versus.wins[i] + string.Empty;
					} else {
						t.FindChild("1_Kills").FindChild("Value").GetComponent<Text>().text = switch_display_score ? score_kills[i] + string.Empty : nb_kills[i] + string.Empty;
					}
				
					if (GameManager.versus) {
						t.FindChild("2_Combo").FindChild("Value").GetComponent<Text>().text = Versus.draws[i] + string.Empty;
					} else {
						t.FindChild("2_Combo").FindChild("Value").GetComponent<Text>().text = switch_display_score ? score_combos[i] + string.Empty : nb_combos[i] + string.Empty;
					}
				
					if (GameManager.versus) {
						t.FindChild("3_Time").FindChild("Value").GetComponent<Text>().text = Versus.loses[i] + string.Empty;
					} else if (GameManager.survival) {
						t.FindChild("3_Time").FindChild("Value").GetComponent<Text>().text = switch_display_score ? score_time + string.Empty : Survival.current_stage + string.Empty;
					} else {
						t.FindChild("3_Time").FindChild("Value").GetComponent<Text>().text = switch_display_score ? score_time + string.Empty : time;
					}
				
					if (GameManager.versus) {
						t.FindChild("4_Score").FindChild("Value").GetComponent<Text>().text = string.Empty;
					} else {
						t.FindChild("4_Score").FindChild("Value").GetComponent<Text>().text = player.player_score.GetScore() + string.Empty;
					}
				}
			}
		} else {
			// The next phase starts only once every slot has finished its count-up.
			bool r = true;
			for (int i = 0; i < 4; i++) {
				if (!score_ready[i]) {
					r = false;
					break;
				}
			}

			if (r) {
				if (sfx_audio_source.isPlaying) {
					sfx_audio_source.Stop();
				}
			
				if (skip) {
					score_timer = 0;
					skip = false;
				}

				if (score_timer > 0f) {
					score_timer -= GameManager.delta;
					if (score_timer < 0f) {
						score_timer = 0f;
					}
				} else {
					// Each count-up clears its slots' ready flags, so this block does not run
					// again until they report back.
					if (state == 0) {
						sfx_audio_source.Play();
						for (int i = 0; i < 4; i++) {
							if (players[i] == null) {
								continue;
							}
						
							score_ready[i] = false;
							StartCoroutine(Score(i, players[i]));
						}
					} 

					// A separate `if`, not `else if`. It is reached after every Score has set
					// state to 1 and score_timer has run down.
					if (state == 1) {
						final_started = true;
						sfx_audio_source.Play();
						for (int i = 0; i < 4; i++) {
							if (players[i] == null) {
								continue;
							}
						
							score_ready[i] = false;
							StartCoroutine(ScoreFinal(i, players[i]));
						}
					} else if (state == 2) {
						sfx_audio_source.Stop();
						ended = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Counts the kills, combo and time bonuses up together at the same rate, and finishes when all
	/// three reach their targets. For instance with score_speed 500 and a delta of 0.02, each rises
	/// 10 per frame, so 250 takes 25 frames.
	/// </summary>
	IEnumerator Score(int player_index, Player player)
	{
		CanvasGroup cg = player_groups[player_index];
		Text value1 = cg.transform.FindChild("1_Kills").FindChild("Value").GetComponent<Text>();
		value1.text = "0";
		Text value2 = cg.transform.FindChild("2_Combo").FindChild("Value").GetComponent<Text>();
		value2.text = "0";
		Text value3 = cg.transform.FindChild("3_Time").FindChild("Value").GetComponent<Text>();
		value3.text = "0";
		float score1 = 0f;
		float score2 = 0f;
		float score3 = 0f;
		// `skip` is checked before yielding, so a coroutine started while skipping writes the
		// final values without waiting a frame.
		while (!ready) {
			if (skip) {
				value1.text = score_kills[player_index] + string.Empty;
				value2.text = score_combos[player_index] + string.Empty;
				value3.text = score_time + string.Empty;
				break;
			}
			yield return new WaitForEndOfFrame();

			int rdy = 0;
			score1 += GameManager.delta * score_speed;
			if (score1 >= score_kills[player_index]) {
				score1 = score_kills[player_index];
				rdy++;
			}
			value1.text = (int)score1 + string.Empty;
			score2 += GameManager.delta * score_speed;
			if (score2 >= score_combos[player_index]) {
				score2 = score_combos[player_index];
				rdy++;
			}
			value2.text = (int)score2 + string.Empty;
			score3 += GameManager.delta * score_speed;
			if (score3 >= score_time) {
				score3 = score_time;
				rdy++;
			}
			value3.text = (int)score3 + string.Empty;

			if (rdy == 3) {
				break;
			}
		}
		// Every player's coroutine sets these; the pause before the totals starts again when each
		// one finishes.
		state = 1;
		score_timer = Global.wait_before_score_count;
		score_ready[player_index] = true;
	}

	IEnumerator ScoreFinal(int player_index, Player player)
	{
		CanvasGroup cg = player_groups[player_index];
		Text value = cg.transform.FindChild("5_Total").FindChild("Value").GetComponent<Text>();
		value.color = Color.red;
		// The font grows by integer truncation each time this runs, for example 30 becomes 45.
		value.fontSize = (int)(value.fontSize * 1.5f);
		float score = 0f;
		while (!ready) {
			if (skip) {
				value.text = total[player_index] + string.Empty;
				break;
			}
			yield return new WaitForEndOfFrame();

			bool rdy = false;
			score += GameManager.delta * score_speed;
			if (score >= total[player_index]) {
				score = total[player_index];
				rdy = true;
			}
			value.text = (int)score + string.Empty;

			if (rdy) {
				break;
			}
		}
		state = 2;
		
		score_ready[player_index] = true;
	}

	/// <summary>
	/// Stores per-mode, per-level records in PlayerPrefs and sends the same values to the
	/// leaderboards. The key is built from the mode and level index.
	/// </summary>
	private void SaveBestScore()
	{
		if (Toolbox.debug) {
			return;
		}

		if (Menu.current_mode == Menu.Mode.RANDOM) {
			return;
		}

		string l = Menu.current_mode + "_" + GameManager.current_level;
		int best = PlayerPrefs.GetInt(Global.string_best_score + l, 0);
		// The highest total after EndStart's sort; with one player this is the first slot's total.
		int s = total_sorted[0];
		// A total this large ends the method here, so neither the score nor the time or kill
		// records are saved.
		if (s >= 999999) {
			return;
		}
		if (s > best) {
			PlayerPrefs.SetInt(Global.string_best_score + l, s);
		}
		if (Menu.current_mode == Menu.Mode.STORY) {
			Toolbox.Instance.SetLeaderboardData(l + "_SCORE", s);
		} else if (Menu.current_mode == Menu.Mode.SURVIVAL) {
			Toolbox.Instance.SetLeaderboardData(l + "_SCORE", s);
		}

		if (Menu.current_mode == Menu.Mode.STORY) {
			// Lower is better, so a missing record defaults to 999999. Inside this method `time`
			// is this local int, not the string field.
			int best_time = PlayerPrefs.GetInt(Global.string_best_time + l, 999999);
			int time = Mathf.CeilToInt(Toolbox.Instance.game_time);
			// Rounded-up times of 59 seconds or less are not recorded or sent.
			if (time <= 59) {
				return;
			}
			if (time < best_time) {
				PlayerPrefs.SetInt (Global.string_best_time + l, time);
			}
			Toolbox.Instance.SetLeaderboardData(l + "_TIME", time);
		}

		if (Menu.current_mode == Menu.Mode.SURVIVAL) {
			int best_kill = PlayerPrefs.GetInt(Global.string_best_kill + l, 0);
			int nb = 0;
			// The record is the highest kill count among all four slots; empty slots hold 0.
			foreach (int k in nb_kills) {
				if (k > nb) {
					nb = k;
				}
			}

			if (nb >= 99999) {
				return;
			}
			if (nb > best_kill) {
				PlayerPrefs.SetInt (Global.string_best_kill + l, nb);
			}
			Toolbox.Instance.SetLeaderboardData(l + "_KILLS", nb);
		}
	}

	/// <summary>
	/// Replaces the player panels and title with one unlock card and locks input for a second, so
	/// the press that opened it cannot also dismiss it.
	/// </summary>
	private void DisplayUnlock(string type, int level, Sprite sprite)
	{
		player_canvas_group.alpha = 0f;
		title_canvas_group.alpha = 0f;

		if (type == "DRUG") {
			text_unlock_title.text = Toolbox.language.GetData("UNLOCK_" + type + "_TITLE");
			text_unlock_image.sprite = sprite;

			// Takes the value at position level + 1 in Enum.GetValues order, which follows the
			// underlying numeric values; level 0 names the second value.
			string t = Enum.GetValues(typeof(Syringue.Type)).GetValue(level + 1).ToString();
			text_unlock_name.text = Toolbox.language.GetData("SYRINGE_" + t);
			text_unlock_desc.text = Toolbox.language.GetData("SYRINGE_" + t + "_DESC");
		} else if (type == "SYRINGE") {
			text_unlock_title.text = Toolbox.language.GetData("UNLOCK_" + type + "_TITLE");
			text_unlock_image.sprite = sprite;

			string t = "GOLD";
			text_unlock_name.text = Toolbox.language.GetData("UNLOCK_" + type + "_" + t);
			text_unlock_desc.text = Toolbox.language.GetData("UNLOCK_" + type + "_" + t + "_DESC");
		} else {
			text_unlock_title.text = Toolbox.language.GetData("UNLOCK_" + type + "_TITLE");
			text_unlock_image.sprite = sprite;
			text_unlock_name.text = Toolbox.language.GetData("UNLOCK_" + type + "_" + level);
			text_unlock_desc.text = Toolbox.language.GetData("UNLOCK_" + type + "_" + level + "_DESC");
		}

		lock_time = 1f;

		unlock_canvas_group.alpha = 1f;
		// Stopping before playing restarts the unlock sound from the beginning each time a card is
		// shown.
		unlock_canvas_group.GetComponent<AudioSource>().Stop();
		unlock_canvas_group.GetComponent<AudioSource>().volume = Toolbox.sound_volume;
		unlock_canvas_group.GetComponent<AudioSource>().Play();
	}
}
