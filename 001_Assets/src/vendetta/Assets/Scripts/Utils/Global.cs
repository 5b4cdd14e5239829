/*
 * Keeps the game's tuning values in one static class of public static fields, plus a nested Tags
 * class whose get-only properties each return a fixed string. No method here runs any logic. Other
 * code reads these members by name, and the only setup is the static field initializers. None of
 * the fields is const or readonly, so any code can reassign one at run time and every later reader
 * sees the new value. The values are grouped by area: screen size, gamepad thresholds, difficulty
 * multipliers, drug and berserk effects, player and enemy timings, bosses, scoring and HUD key
 * strings.
 */
using UnityEngine;

// Gamepad
using Rewired;

/// <summary>
/// Being static, Global can't be instantiated, so each value exists once for the whole program.
/// </summary>
public static class Global
{
    // Tags;
    public static class Tags
    {
        /// <summary>
        /// Every Tags property returns the same literal on each call and has no setter, so unlike
        /// the Global fields these strings can't be reassigned from outside.
        /// </summary>
        public static string player
        {
            get { return "Player"; }
        }

        public static string enemy
        {
            get { return "Enemy"; }
        }

        public static string ally
        {
            get { return "Ally"; }
        }

        public static string neutral
        {
            get { return "Neutral"; }
        }

        public static string berserk
        {
            get { return "Berserk"; }
        }

        /// <summary>
        /// corpse and dead_body are separate tags with different strings ("Corpse" and "DeadBody"),
        /// so a check against one never matches an object carrying the other.
        /// </summary>
        public static string corpse
        {
            get { return "Corpse"; }
        }

        public static string character
        {
            get { return "Character"; }
        }

        public static string weapon
        {
            get { return "Weapon"; }
        }

        public static string passive
        {
            get { return "Passive"; }
        }

        public static string dead_body
        {
            get { return "DeadBody"; }
        }

        public static string interactible
        {
            get { return "Interactible"; }
        }
    }
    
    /// <summary>
    /// default_player_width is a quarter of default_width: 1920 / 4 = 480.
    /// </summary>
    public static int     default_width           = 1920;
    public static int     default_height          = 1080;
    public static int     default_player_width    = 480;
    public static int     level_start_id          = 0;

    // Manette
    public static float joystick_cap = 0.2f;
    /// <summary>
    /// The menu threshold is four times the in-game joystick_cap, 0.8 against 0.2.
    /// </summary>
    public static float joystick_cap_menu = 0.8f;
    public static float calibration = 0.2f;
    public static float input_comfort = 0.1085f;
    public static float input_lock_security = 0.3f;

    public static int player_temp_life_speed = 30;

    public static float pause_music_volume = 0.2f;

    /// <summary>
    /// The easy values are below 1 except the action and check coefficients, which are 1.25. The
    /// hard values mirror this: most are above 1, while action and check are 0.8, and 0.8 is
    /// exactly 1 / 1.25.
    /// </summary>
    public static float difficulty_easy_damage_coeff = 0.75f;
    public static float difficulty_easy_life_coeff = 0.75f;
    public static float difficulty_easy_boss_damage_coeff = 0.8f;
    public static float difficulty_easy_boss_life_coeff = 0.8f;
    public static float difficulty_easy_move_coeff = 0.9f;
    public static float difficulty_easy_cooldown_coeff = 0.75f;
    public static float difficulty_easy_action_coeff = 1.25f;
    public static float difficulty_easy_check_coeff = 1.25f;

    /// <summary>
    /// Hard life takes the largest factor here, 1.5, so a base of 100 read through this coefficient
    /// becomes 150, whereas the easy life coefficient gives 75.
    /// </summary>
    public static float difficulty_hard_damage_coeff = 1.25f;
    public static float difficulty_hard_life_coeff = 1.5f;
    public static float difficulty_hard_boss_damage_coeff = 1.25f;
    public static float difficulty_hard_boss_life_coeff = 1.25f;
    public static float difficulty_hard_move_coeff = 1.25f;
    public static float difficulty_hard_cooldown_coeff = 1.1f;
    public static float difficulty_hard_action_coeff = 0.8f;
    public static float difficulty_hard_check_coeff = 0.8f;

    /// <summary>
    /// These step up by 0.1 from a base of 1: 1.1 for two and 1.2 for three.
    /// </summary>
    public static float enemy_difficulty_two = 1.1f;
    public static float enemy_difficulty_three = 1.2f;

    /// <summary>
    /// Weapon and destructible coefficients use the same pair as plain damage: 0.75 on easy, 1.25
    /// on hard.
    /// </summary>
    public static float difficulty_easy_weapon_damage_coeff = 0.75f;
    public static float difficulty_hard_weapon_damage_coeff = 1.25f;

    public static float difficulty_easy_destructible_life_coeff = 0.75f;
    public static float difficulty_hard_destructible_life_coeff = 1.25f;

	/// <summary>
	/// Declared as float but set from the integer literal 15, which C# converts implicitly;
	/// wind_force below works the same way.
	/// </summary>
	public static float ground_friction = 15;

    public static float wind_force = 20;

	/// <summary>
	/// A Vector2 used as a size, with x = 0.8 and y = 1.075.
	/// </summary>
	public static Vector2 ground_box_collider_size	= new Vector2(0.8f, 1.075f);	
	public static float camera_unzommed_resize_coeff	= 1.5f;
    public static float box_collider_air_coeff = 2f;

    // freeze a time between new player colors
    public static Vector2 sample_interval = new Vector2(2f, 4f);
    // time before player can change to a new color
    public static float sample_time = 10f;
    // reduction of the pitch
    public static float sample_coeff = 1f;
    // speed of player turning to new color
    public static float sample_self_speed = 5f;
    // speed of friend turning to new color
    public static float sample_friend_speed = 0.1f;
    // number of dead players before changing color
    public static int sample_dead_player_quantity = 20;
    // security for friends to change color
    public static float sample_friend_security = 0.1f;

    public static float drug_force_up_coeff = 0.8f;

    public static float turn_ally_duration = 10f;
    public static float wait_before_explosion = 5f;
    public static float drug_explosion_radius = 3f;
    public static float drug_explosion_damage = 20f;
    /// <summary>
    /// The ejection has a horizontal x of 12 and a vertical y of 4, so it pushes mostly sideways.
    /// </summary>
    public static Vector2 drug_explosion_ejection = new Vector2(12f, 4f);
    public static float fatality_drug_bonus = 6f;
    public static float drug_speed_bonus = 1.5f;

    public static float dash_damage = 10;

    public static float drug_leech_life = 0.5f;
    public static float drug_leech_life_fatality = 5f;

    public static float drug_poison_damage_per_second = 0.5f;

    public static float explosion_stun_range = 4f;
    public static float explosion_stun_time = 2f;

    public static float low_berserk_speed_coeff = 1.2f;
    public static float low_berserk_lock_coeff = 0.9f;
    public static float low_berserk_damage_coeff = 1.2f;
    public static float low_berserk_ejection_coeff = 1.1f;

    /// <summary>
    /// Unity's three-argument Color constructor sets alpha to 1, so every color here is fully
    /// opaque. color_white_russian equals Color.white, and color_black_widow (0.6, 0.3, 1) sits
    /// close to color_purple_rain (0.7, 0.4, 1).
    /// </summary>
    public static Color color_kremlin_kolonel = new Color(0.1f, 1f, 0.1f);
    public static Color color_rose_kennedy = new Color(1f, 0.7f, 0.9f);
    public static Color color_purple_rain = new Color(0.7f, 0.4f, 1f);
    public static Color color_blue_lagoon = new Color(0f, 0.5f, 1f);
    public static Color color_white_russian = new Color(1f, 1f, 1f);
    public static Color color_bloody_mary = new Color(1f, 0.1f, 0.1f);
    public static Color color_orange_tundra = new Color(1f, 0.5f, 0f);
    public static Color color_greyhound = new Color(0.4f, 0.4f, 0.4f);
    public static Color color_black_widow = new Color(0.6f, 0.3f, 1f);
    public static Color color_moscow_mule = new Color(0.1f, 1f, 1f);
    public static Color color_godmother = new Color(1f, 1f, 0.1f);

	/// <summary>
	/// Every berserk coefficient stays the same whatever the difficulty; none of them is scaled by
	/// the easy or hard values above.
	/// </summary>
	public static float berserk_shake_coeff		= 1.6f;
	public static float berserk_blood_coeff		= 1.6f;
	public static float berserk_focus_charge_coeff	= 0.8f;
	public static float berserk_dash_lock_coeff	= 0.8f;

    public static float berserk_finish_life = 5;

	public static float berserk_ejection_coeff = 1.2f;

    /// <summary>
    /// A fatality's damage of 20 is four times its berserk cost of 5.
    /// </summary>
    public static float fatality_damage = 20;
    public static float fatality_berserk_cost = 5;

    public static float cinematic_date_duration = 5;
    public static float cinematic_pause_duration = 0.5f;
    public static float cinematic_character_pause_duration = 0.15f;

    /// <summary>
    /// min_pitch (0.2) must stay below max_pitch (1.3) for the pair to describe a range.
    /// </summary>
    public static float max_pitch = 1.3f;
    public static float min_pitch = 0.2f;

    // Player
    public static Vector2 min_move = new Vector2(1, 0.8f);

    public static float min_speed_coeff = 0.2f;
    public static int punch_ground_release_count         = 10;
    public static int grab_release_count                 = 10;
    public static float leech_malus_movement    = 0.8f;
    public static float leech_malus_jump        = 0.6f;

    public static float leech_malus_boss_coeff = 3;

    /// <summary>
    /// The freeze times rise from air fall (0.02) through punch (0.06), combo (0.1) and big (0.15)
    /// to smash (0.2). grab_cooldown_max, at 3, is on a much larger scale.
    /// </summary>
    public static float grab_cooldown_max               = 3;
    public static float punch_freeze_cooldown_max       = 0.06f;
    public static float combo_freeze_cooldown_max       = 0.1f;
    public static float big_freeze_cooldown_max         = 0.15f;
    public static float smash_freeze_cooldown_max       = 0.2f;
    public static float air_fall_freeze_cooldown_max    = 0.02f;

    public static float air_damage_boost        = 1.5f;

    public static float fire_move_decrease_coeff = 1;

    public static float focus_decal_y       = 0.2f;
    
    public static float grab_air_time       = 0.5f;

    public static float material_change_time    = 0.1f;
    public static float air_grab_time           = 0.2f;

    public static float air_throw_help_force    = 8;

    public static float grab_min_ground_distance = 0.2f;

    public static float player_special_move_duration = 0.3f;

    public static float life_player_is_hurt = 10;

    public static float combo_timer_max = 3;

    /// <summary>
    /// An int, so any stage arithmetic using it stays integral unless it is combined with a float
    /// such as the stage bonus coefficients (1.5 and 2).
    /// </summary>
    public static int nb_hits_per_stage = 20;

    public static float stage_coeff_bonus_1 = 1.5f;
    public static float stage_coeff_bonus_2 = 2f;

    public static float reward_timer_max = 1f;

    public static float score_earned_timer_max = 1f;

    public static float score_count_timer_max = 2f;

    public static float bonus_timer_max = 1f;

    public static float grab_charged_damage_coeff = 2;

    // Enemy
    public static float life_coeff_per_player = 0.3f;

    public static float mock_cooldown_max = 2;

    public static float enemy_berserk_time = 10f;

    public static Vector2 enemy_death_ejection_force    = new Vector2(8f, 6f);

    public static float destructible_wait_before_punch = 2f;

    public static float damaged1_speed_coeff    = 0.8f;
    public static float damaged2_speed_coeff    = 0.6f;

    // Use firearms
    public static int nb_weapon_hold = 5;

    /// <summary>
    /// Two values packed into one Vector2: x = 5 and y = 0.5.
    /// </summary>
    public static Vector2 conductor_poison_stats    = new Vector2(5, 0.5f);

    // Ally follow
    public static float follow_timer_max = 0.5f;

    // Boss
    public static float boss_life_coeff_per_player = 0.3f;

    /// <summary>
    /// The Nekro boss gets 4 seconds against the default 3, while both share boss_slow_motion_value
    /// (0.25).
    /// </summary>
    public static float boss_slow_motion_time = 3;
    public static float boss_nekro_slow_motion_time = 4f;
    public static float boss_slow_motion_value = 0.25f;

    public static Vector2 boss_death_ejection_force = new Vector2(8, 2f);

    public static float boss1_slash_decal_y     = 0.2f;
    public static float berserk_decal_y         = 0.2f;
    public static float shot_decal_y            = 0.5f;
    public static float two_handed_decal_y      = 0.3f;

    public static float body_explosion_radius      = 1.5f;

    public static float animation_recovery_small_hold = 0.1f;
    public static float animation_recovery_big_hold = 0.15f;

    public static float flashbang_stun_duration = 3f;

    /// <summary>
    /// The opacities are 100f rather than 1f, so they are not on the 0–1 scale that the Color
    /// values in this class use.
    /// </summary>
    public static float flash_disappear_speed   = 175f;
    public static float flash_player_opacity    = 100f;
    public static float flash_enemy_opacity     = 100f;

    public static float teargas_tick = 0.5f;

    public static float gun_max_distance_head_explosion = 2f;

    public static float big_hold_score_lock_time = 0.2f;

    public static int nb_leech_max = 16;
    public static float blood_damaged2_coeff    = 1.5f;

    public static float level_poison_damage     = 2f;
    public static Color poison_color            = new Color(0.5f, 1f, 0.5f);

    public static int nb_weapon_layer = 5;
    public static int nb_raycast = 5;

    // Score information
    public static float wait_before_score_count = 2;

    public static int score_per_kill = 50;
    public static int score_per_combo = 10;
    /// <summary>
    /// The duration pair rises (360 to 1200) while the bonus pair falls (2000 to 0). x pairs with x
    /// and y with y.
    /// </summary>
    public static Vector2 score_time_duration_interval = new Vector2(360, 1200);
    public static Vector2 score_time_bonus_interval = new Vector2(2000, 0);

    public static int score_bonus_per_wave = 100;

    public static float title_display_time = 3f;

    // HUD infos
    public static string string_init                   = "Init";
    public static string string_player                 = "Player";
    public static string string_bot                    = "Bot";
    public static string string_syringe                = "Syringe";
    public static string string_life                   = "Life";
    public static string string_drug                   = "Drug";
    public static string string_best_score             = "BestScore";
    public static string string_best_time              = "BestTime";
    public static string string_best_kill              = "BestKill";
    /// <summary>
    /// The three score keys share the "PlayerScore_" prefix and differ only in their suffix.
    /// </summary>
    public static string string_score_score            = "PlayerScore_score";      
    public static string string_score_kill             = "PlayerScore_kill";      
    public static string string_score_combo            = "PlayerScore_combo";      

    public static string string_player_team            = "PlayerTeam";
	
	/// <summary>
	/// An int count, unlike most limits here, which are floats.
	/// </summary>
	public static int max_flesh_on_screen			= 30;
}
