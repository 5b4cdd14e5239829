/*
 * Tracks one player's score and the on-screen combo counter. AddScore counts each action in the
 * stats, and for scoring actions it adds points to a pending combo total and restarts the combo
 * timer. AddBonus adds a flat bonus and flashes its name. Update runs a timer-driven sequence:
 * show the hit count, enter a hurry phase, then let CheckCombo apply the multiplier and move the
 * total into current_score_temp. The StartCount coroutine then drains that total into score. Final
 * values are saved in PlayerPrefs per controller index, and in the tutorial only actions that
 * match the current step are recorded, in stats_tuto.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;

public class PlayerScore : MonoBehaviour
{
	public enum ScoreType
    {
		NONE = 0,
		PUNCH = 1,
		KICK = 2,
        KICK_2 = 3,
        KICK_3 = 4,
		KICK_AIR = 5,
		FOCUS = 6,
		THROW = 7,
		FALL_COLLISION = 8,
		PUNCH_GRAB = 9,
        PUNCH_GROUND = 10,
        WEAPON = 11,
        WEAPON_COLLISION = 12,
        WEAPON_REVERSE = 13,
        FOCUS_WEAPON = 14,
        STUN = 15,
        FATALITY = 16,
        DASH = 17,
        TACKLE = 18,
        SPECIAL = 19,
        INJECT_LIFE = 20,
        INJECT_BERSERK = 21,
        THROW_WEAPON = 22,
        SLASH_PUNCH = 23,
        SLASH_KICK = 24,
        FOCUS_GROUND = 25,
        KICK_4 = 26,
        THROW_AIR = 27,
        FOCUS_GRAB = 28
    }

	public enum BonusType
    {
		OTHER_COMBO_AIR = 0,
		WEAPON_REVERSE = 1,
		CATCH_WEAPON = 2,
		HOMERUN = 3,
		FATALITY = 4
	}

	public enum ComboType
    {
		NONE = 0,
		GOOD = 1,
		CREATIVE = 2
	}

	/// <summary>
	/// Points per action. Zero-valued entries are counted in stats but do not extend a combo, and
	/// types missing here, such as NONE and STUN, are ignored entirely.
	/// </summary>
	private Dictionary<ScoreType, float> scores = new Dictionary<ScoreType, float>
    {
		{ ScoreType.PUNCH, 1.0f },
		{ ScoreType.KICK, 2.0f },
        { ScoreType.KICK_2, 3.0f },
        { ScoreType.KICK_3, 3.0f },
        { ScoreType.KICK_4, 3.0f },
        { ScoreType.KICK_AIR, 1.0f },
		{ ScoreType.FOCUS, 5.0f },
        { ScoreType.THROW, 10.0f },
        { ScoreType.THROW_AIR, 20.0f },
        { ScoreType.FALL_COLLISION, 10.0f },
        { ScoreType.PUNCH_GRAB, 1.0f },
        { ScoreType.FOCUS_GRAB, 5.0f },
		{ ScoreType.PUNCH_GROUND, 1.0f },
        { ScoreType.WEAPON, 10.0f },
        { ScoreType.WEAPON_COLLISION, 10.0f },
        { ScoreType.WEAPON_REVERSE, 0.0f }, // Handle as a bonus
        { ScoreType.FOCUS_WEAPON, 20.0f },
        { ScoreType.FOCUS_GROUND, 5.0f },
        { ScoreType.SLASH_PUNCH, 2.0f },
        { ScoreType.SLASH_KICK, 2.0f },
        { ScoreType.SPECIAL, 20.0f },
        { ScoreType.FATALITY, 0.0f }, // Handle as a bonus
        { ScoreType.DASH, 0.0f },
        { ScoreType.TACKLE, 0.0f },
        { ScoreType.INJECT_LIFE, 0.0f },
        { ScoreType.INJECT_BERSERK, 0.0f },
        { ScoreType.THROW_WEAPON, 0.0f }
    };

	/// <summary>
	/// Per-action counts, keyed by every type in scores once InitStats has run.
	/// </summary>
	public Dictionary<ScoreType, int> stats = new Dictionary<ScoreType, int>();
	public Dictionary<ScoreType, int> stats_tuto = new Dictionary<ScoreType, int>();

	/// <summary>
	/// Flat points that AddBonus adds to the pending combo total, so they are multiplied along with
	/// the hits.
	/// </summary>
	private Dictionary<BonusType, float> bonuses = new Dictionary<BonusType, float>
    {
		{ BonusType.OTHER_COMBO_AIR, 100.0f },
		{ BonusType.WEAPON_REVERSE, 100.0f },
		{ BonusType.CATCH_WEAPON, 100.0f },
		{ BonusType.HOMERUN, 100.0f },
		{ BonusType.FATALITY, 200.0f }
	};

	private Text score_text;
	private Text score_gray_text;

	public Color score_text_color_default;
	public Color score_text_color_hits;
	public Color score_text_color_count;
	public Color score_text_color_bonus;

	private bool activated = false;
	[HideInInspector]
	public float score = 0.0f;

	private int nb_hits = 0;
	/// <summary>
	/// score_temp is the raw pending combo total, and current_score_temp is the rounded, multiplied
	/// amount still waiting to be counted into score.
	/// </summary>
	private float score_temp = 0.0f;
	private float current_score_temp = 0.0f;
	private float combo_timer = 0.0f;
	private float end_timer = 0.0f;
	private bool combo_hurry = false;
	private float bonus_timer = 0.0f;
	/// <summary>
	/// score_ready is false from CheckCombo until EndCount or ResetScore, which blocks the bonus
	/// and combo branches of Update while a reward is shown.
	/// </summary>
	private bool score_ready = true;

	private ComboType reward = ComboType.NONE;

	private Animator anim;

	/// <summary>
	/// The gray text gets one '0' for each digit the score lacks; a score of 1234 gets three.
	/// </summary>
	private int nb_chars = 7;

	private int nb_kills = 0;
	private int best_combo = 0;

	private Coroutine coroutine_count;

    private void Awake ()
    {
        score_text = this.transform.FindChild("Background").FindChild("Score").FindChild("ScoreReal").GetComponent<Text>();
        score_gray_text = this.transform.FindChild("Background").FindChild("Score").FindChild("ScoreGray").GetComponent<Text>();
        anim = score_text.GetComponent<Animator>();
    }

    private void Start ()
    {
		for (int i = score_text.text.Length; i < nb_chars; ++i)
        {
			score_gray_text.text += "0";
		}
    }

	public void InitStats ()
    {
		// Only the first call fills the dictionaries, so later calls keep the existing counts.
		if (stats.Count == 0)
        {
			stats.Clear ();
			foreach (ScoreType pair in scores.Keys)
            {
				stats.Add (pair, 0);
				stats_tuto.Add (pair, 0);
			}
		}

		// In these scenes the display is blanked and Update does nothing.
		if (GameManager.current_scene == "Tutorial" || GameManager.current_scene == "Level 0-1")
        {
			score_text.text = score_gray_text.text = string.Empty;
			activated = false;
		}
		else
			activated = true;
	}

	private void Update ()
    {
		if (!activated)
			return;

		// While the count coroutine is draining current_score_temp, the shown score is refreshed
		// every frame.
		if (end_timer == 0.0f && current_score_temp > 0.0f)
        {
			SetScore ();
		}
		else if (end_timer > 0.0f)
        {
			end_timer -= GameManager.delta;

			if (end_timer <= 0.0f)
            {
				// A combo with no named reward starts counting. A named reward first shows its
				// name, then "+ N" for another score_earned_timer_max, and only then counts.
				if (reward == ComboType.NONE)
                {
					anim.Play ("RewardCount");
					end_timer = 0.0f;
					coroutine_count = StartCoroutine(StartCount ());
				}
				else
                {
					anim.Play ("RewardScore");
					score_text.text = "+ " + current_score_temp + string.Empty;
					reward = ComboType.NONE;
					end_timer = Global.score_earned_timer_max;
				}
			}
		}
		else if (score_ready && bonus_timer > 0.0f)
        {
			bonus_timer -= GameManager.delta;

			// When the bonus flash ends, the display goes back to the hit count.
			if (bonus_timer <= 0)
            {
				anim.Play ("Combo");
				score_gray_text.text = string.Empty;
                score_text.text = nb_hits + " HIT" + (nb_hits > 1 ? "S" : string.Empty);
            }
		}
		else if (score_ready && combo_timer > 0.0f)
        {
			combo_timer -= GameManager.delta;

			if (combo_timer <= 0)
            {
				// The combo timer expires twice. The first expiry enters the hurry phase for
				// another combo_timer_max, and the second ends the combo.
				if (combo_hurry)
                {
					CheckCombo ();

					if (reward == ComboType.NONE)
                    {
						anim.Play ("RewardScore");
						score_text.text = "+ " + current_score_temp + string.Empty;
					}
					else
                    {
						anim.Play ("RewardName");
						score_text.text = reward.ToString ();
					}

					end_timer = reward == ComboType.NONE ? Global.score_earned_timer_max : Global.reward_timer_max;
				}
				else
                {
					combo_hurry = true;
					combo_timer += Global.combo_timer_max;
				}
			}
			else
            {
				score_gray_text.text = string.Empty;
                score_text.text = nb_hits + " HIT" + (nb_hits > 1 ? "S" : string.Empty);
            }
		}
		else if (score_text.text != GetScore () + string.Empty)
        {
			SetScore ();
		}

		if (anim.isInitialized)
			anim.SetBool ("Hurry", combo_hurry);
	}

	private void SetScore ()
    {
		score_text.text = GetScore () + string.Empty;
		score_gray_text.text = string.Empty;

		for (int i = score_text.text.Length; i < nb_chars; ++i)
        {
			score_gray_text.text += "0";
		}
	}

	public void AddScore (ScoreType type)
    {
		float value;
		// Types missing from scores change nothing, not even stats.
		if (!scores.TryGetValue(type, out value))
        {
			return;
		}

		int stat;
		if (GameManager.current_scene == "Tutorial")
        {
			// In the tutorial an action is counted only when it matches the current step, for
			// example KICK only at step 3, and the score is never changed.
			if ( type == ScoreType.PUNCH && Tutorial.state == 1
				|| type == ScoreType.FOCUS && Tutorial.state == 2
				|| type == ScoreType.KICK && Tutorial.state == 3
				|| type == ScoreType.THROW && Tutorial.state == 4
				|| type == ScoreType.PUNCH_GRAB && Tutorial.state == 5
				|| type == ScoreType.FOCUS_GRAB && Tutorial.state == 6
				|| type == ScoreType.KICK_AIR && Tutorial.state == 7
				|| type == ScoreType.PUNCH_GROUND && Tutorial.state == 8
                || type == ScoreType.FOCUS_GROUND && Tutorial.state == 9
                || type == ScoreType.DASH && Tutorial.state == 10
                || type == ScoreType.SLASH_PUNCH && Tutorial.state == 11
                || type == ScoreType.SLASH_KICK && Tutorial.state == 12
                || type == ScoreType.TACKLE && Tutorial.state == 13
                || type == ScoreType.WEAPON && Tutorial.state == 15
				|| type == ScoreType.FOCUS_WEAPON && Tutorial.state == 16
				|| type == ScoreType.INJECT_LIFE && Tutorial.state == 18
				|| type == ScoreType.INJECT_BERSERK && Tutorial.state == 19
				|| type == ScoreType.FATALITY && Tutorial.state == 20 )
				{
				if (stats_tuto.TryGetValue(type, out stat))
					stats_tuto[type] = ++stat;
			}
			return;
		}

		if (stats.TryGetValue(type, out stat))
			stats[type] = ++stat;
		
		// Zero-value actions stop here, after being counted in stats.
		if (value == 0)
			return;
		
		nb_hits++;
		if (best_combo < nb_hits)
			best_combo = nb_hits;

		combo_timer = Global.combo_timer_max;
		combo_hurry = false;

		// The Combo animation is not restarted over a reward phase or a count in progress.
		if (end_timer == 0.0f && coroutine_count == null)
			anim.Play ("Combo");
		
		score_temp += value;
	}

	public void AddBonus (BonusType type)
    {
		float value;

		if (GameManager.current_scene == "Tutorial")
			return;

		if (!bonuses.TryGetValue(type, out value))
			return;
		
		anim.Play ("Bonus");
		
		switch (type)
        {
			case BonusType.CATCH_WEAPON:
				score_text.text = "CATCH IT";
				break;

			case BonusType.FATALITY:
				score_text.text = "FATALITY";
				break;

			case BonusType.HOMERUN:
				score_text.text = "HOMERUN";
				break;

			case BonusType.OTHER_COMBO_AIR:
				score_text.text = "TEAM WORK";
				break;

			case BonusType.WEAPON_REVERSE:
				score_text.text = "NOPE";
				break;
		}
		
		score_temp += value;
		bonus_timer = Global.bonus_timer_max;

		// A bonus with no hits yet starts a one-hit combo, so its points go through the normal
		// combo path and get banked.
		if (nb_hits == 0)
        {
			score_gray_text.text = string.Empty;
			nb_hits++;
			combo_timer = Global.combo_timer_max;
			combo_hurry = false;
		}
	}

	public int GetScore ()
    {
		return Mathf.FloorToInt (score);
	}

	/// <summary>
	/// Previews the score with the multiplier the current combo would earn, rounded up, without
	/// changing any state.
	/// </summary>
	public int GetTempScore ()
    {
		float tmp = score_temp;

		if (nb_hits >= Global.nb_hits_per_stage * 2)
			tmp *= Global.stage_coeff_bonus_2;
		else if (nb_hits >= Global.nb_hits_per_stage)
			tmp *= Global.stage_coeff_bonus_1;

		tmp += score;

		return Mathf.CeilToInt (tmp);
	}

	public int GetFinalScore()
    {
		ForceCount ();
		return GetScore ();
	}

	public void CheckCombo ()
    {
		combo_timer = 0.0f;
		combo_hurry = false;

		// With N = nb_hits_per_stage, N to 2N-1 hits use stage_coeff_bonus_1 and GOOD, and 2N or
		// more use stage_coeff_bonus_2 and CREATIVE.
		if (nb_hits >= Global.nb_hits_per_stage * 2)
        {
			score_temp *= Global.stage_coeff_bonus_2;
			reward = ComboType.CREATIVE;
		}
        else if (nb_hits >= Global.nb_hits_per_stage)
        {
			score_temp *= Global.stage_coeff_bonus_1;
			reward = ComboType.GOOD;
		}

		// Rounded up, so a pending 10.2 becomes 11.
		current_score_temp = Mathf.CeilToInt (score_temp);

		// Combo achievements are checked only when this combo beats the stored best.
		if (Toolbox.GetStat(GameStats.StatType.BEST_COMBO) < nb_hits)
        {
			Toolbox.SetStat(GameStats.StatType.BEST_COMBO, nb_hits);

			/* Check combo achievements */
			Toolbox.CheckAchievement(GameAchievements.AchievementType.PUNCHER);
			Toolbox.CheckAchievement(GameAchievements.AchievementType.SLAYER);
			Toolbox.CheckAchievement(GameAchievements.AchievementType.ERASER);
		}

		nb_hits = 0;
		score_temp = 0.0f;
		score_ready = false;
	}

	protected IEnumerator StartCount ()
    {
		float tick = 0.01f;
		float score_to_add = 1;

		// By default the count adds 1 point every 0.01 s. If that would take longer than
		// score_count_timer_max, the step grows so the count fits: with a 1 s maximum and 500
		// points, the step becomes 5 points per tick over 100 ticks.
		if (score_to_add / tick * Global.score_count_timer_max < current_score_temp)
        {
			score_to_add = current_score_temp * tick / Global.score_count_timer_max;
		}

		while (current_score_temp > 0.0f)
        {
			score += score_to_add;
			current_score_temp -= score_to_add;

			yield return new WaitForSeconds (tick);
		}

		EndCount ();
	}

	protected void EndCount ()
    {
		coroutine_count = null;
		score_ready = true;

		// If a new combo began during the count, its animation resumes instead of Idle.
		if (combo_timer > 0.0f)
        {
			anim.Play ("Combo");
		}
        else
        {
			anim.Play ("Idle");
		}
	}

	public void AddMalus (int controller)
    {
		score *= 0.9f;  // 10 % malus on each player death
		// Saves after the penalty, and GetFinalScore also banks any pending combo points.
		SaveStats (controller);
	}

	public void ForceCount ()
    {
		// Adds the amount still being counted, then adds the newly closed combo's total.
		// ResetScore then zeroes current_score_temp, so a running StartCount ends through EndCount
		// on its next tick.
		score += current_score_temp;
		CheckCombo ();
		score += current_score_temp;

		ResetScore ();

		if (coroutine_count != null)
			coroutine_count = null;
	}

	public void ResetScore ()
    {
		score_temp = 0.0f;
		current_score_temp = 0.0f;
		nb_hits = 0;
		combo_timer = 0.0f;
		combo_hurry = false;
		score_ready = true;

		// Level 8-6 is also kept blank here, although InitStats does not blank it.
		if (GameManager.current_scene != "Tutorial" && GameManager.current_scene != "Level 0-1" && GameManager.current_scene != "Level 8-6")
        {
			activated = true;
			score_text.text = GetScore () + string.Empty;
			score_gray_text.text = string.Empty;

			for (int i = score_text.text.Length; i < nb_chars; ++i)
            {
				score_gray_text.text += "0";
			}
		}
        else if (score_text != null)
        {
			score_text.text = score_gray_text.text = string.Empty;
		}

		if (anim != null && anim.isInitialized)
        {
			// Rebind resets the animator's state and parameters before Idle is played.
			anim.Rebind ();
			anim.Play ("Idle");
		}
	}

	public void SetDeath (bool dead)
    {
		anim.SetBool ("Dead", dead);
	}

	public int GetNbKills ()
    {
		return nb_kills;
	}

	public int GetBestCombo ()
    {
		return best_combo;
	}

	public void AddKill ()
    {
		nb_kills++;
	}

	public void SaveStats (int controller)
    {
		// GetFinalScore ends any running combo and banks its points before the value is saved.
		PlayerPrefs.SetInt (Global.string_score_score + controller, GetFinalScore ());
		PlayerPrefs.SetInt (Global.string_score_kill + controller, nb_kills);
		PlayerPrefs.SetInt (Global.string_score_combo + controller, best_combo);
	}

	public void LoadLastStats (int controller)
    {
		// Missing keys load as 0, and the score comes back as a whole number.
		score = PlayerPrefs.GetInt (Global.string_score_score + controller, 0);
		nb_kills = PlayerPrefs.GetInt (Global.string_score_kill + controller, 0);
		best_combo = PlayerPrefs.GetInt (Global.string_score_combo + controller, 0);
	}

	public void ResetStats (int controller)
    {
		// ResetScore runs while the old score is still set, so the display shows it until the idle
		// branch of Update refreshes it to 0.
		ResetScore ();
		PlayerPrefs.DeleteKey (Global.string_score_score + controller);
		PlayerPrefs.DeleteKey (Global.string_score_kill + controller);
		PlayerPrefs.DeleteKey (Global.string_score_combo + controller);
		score = 0;
		nb_kills = 0;
		best_combo = 0;
	}
}
