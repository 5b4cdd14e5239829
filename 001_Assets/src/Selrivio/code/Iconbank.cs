/*
 * Maps input-binding names and achievement identifiers to sprites, so on-screen prompts and trophy
 * displays can show the right picture. Sprites are assigned in the Unity inspector to public
 * fields. The first call to CheckCategory, from Start or GetIcon, copies them into a static table
 * of six string-to-sprite dictionaries: three for input devices and three for trophy sizes.
 * CheckCategory also picks a default device category from the joysticks Rewired reports. GetIcon
 * can narrow that choice for each request, using an explicit category or a player's first
 * joystick, and then looks the key up. Because the table is static, every instance shares the
 * sprites of whichever instance filled it first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Must sit on a GameObject for Start to run, but GetIcon can still be called before Start, because
/// it fills the table itself through CheckCategory.
/// </summary>
public class Iconbank : MonoBehaviour {

    /// <summary>
    /// Selects which inner dictionary a lookup uses. NONE has no dictionary and serves only as
    /// GetIcon's "no override" default, which leaves the choice to device detection.
    /// </summary>
    public enum Category
    {
        NONE,
        KEYBOARD,
        XBOX,
        SONY,
        TROPHY,
        TROPHY_BIG,
        TROPHY_BIG_LOCKED
    }

    /// <summary>
    /// Sprites for the XBOX category. FillDictionnaries stores them under strings such as "A" or
    /// "Left Shoulder", not under these field names, so callers must pass those strings.
    /// </summary>
    public Sprite xbox_up;

    public Sprite xbox_down;

    public Sprite xbox_right;

    public Sprite xbox_A;

    public Sprite xbox_B;

    public Sprite xbox_X;

    public Sprite xbox_Y;

    public Sprite xbox_left_bumper;

    public Sprite xbox_right_bumper;

    public Sprite xbox_left_trigger;

    public Sprite xbox_right_trigger;

    public Sprite xbox_start;

    public Sprite xbox_select;

    /// <summary>
    /// Sprites for the SONY category. The A/B/X/Y fields are stored under "Cross", "Circle",
    /// "Square" and "Triangle", so an XBOX key such as "A" finds nothing in the SONY dictionary.
    /// </summary>
    public Sprite sony_up;

    public Sprite sony_down;

    public Sprite sony_right;

    public Sprite sony_A;

    public Sprite sony_B;

    public Sprite sony_X;

    public Sprite sony_Y;

    public Sprite sony_left_bumper;

    public Sprite sony_right_bumper;

    public Sprite sony_left_trigger;

    public Sprite sony_right_trigger;

    public Sprite sony_options;

    public Sprite sony_select;

    /// <summary>
    /// Keyboard sprites. Each digit sprite is registered under three keys, so one picture serves
    /// the plain, "Alpha" and "Keypad" names of that digit.
    /// </summary>
    public Sprite keyboard_up;

    public Sprite keyboard_down;

    public Sprite keyboard_left;

    public Sprite keyboard_right;

    public Sprite keyboard_A;

    public Sprite keyboard_B;

    public Sprite keyboard_C;

    public Sprite keyboard_D;

    public Sprite keyboard_E;

    public Sprite keyboard_F;

    public Sprite keyboard_G;

    public Sprite keyboard_H;

    public Sprite keyboard_I;

    public Sprite keyboard_J;

    public Sprite keyboard_K;

    public Sprite keyboard_L;

    public Sprite keyboard_M;

    public Sprite keyboard_N;

    public Sprite keyboard_O;

    public Sprite keyboard_P;

    public Sprite keyboard_Q;

    public Sprite keyboard_R;

    public Sprite keyboard_S;

    public Sprite keyboard_T;

    public Sprite keyboard_U;

    public Sprite keyboard_V;

    public Sprite keyboard_W;

    public Sprite keyboard_X;

    public Sprite keyboard_Y;

    public Sprite keyboard_Z;

    public Sprite keyboard_0;

    public Sprite keyboard_1;

    public Sprite keyboard_2;

    public Sprite keyboard_3;

    public Sprite keyboard_4;

    public Sprite keyboard_5;

    public Sprite keyboard_6;

    public Sprite keyboard_7;

    public Sprite keyboard_8;

    public Sprite keyboard_9;

    public Sprite keyboard_return;

    public Sprite keyboard_esc;

    public Sprite keyboard_semi_colon;

    /// <summary>
    /// These five sprites go into all three input dictionaries under the same keys, so "+" or
    /// "Hammer" resolves whatever device category is chosen. They are absent from the trophy
    /// dictionaries.
    /// </summary>
    public Sprite plus;

    public Sprite hammer;

    public Sprite hammer_taken;

    public Sprite trash;

    public Sprite ground_body;

    /// <summary>
    /// Small trophy sprites for the TROPHY category, keyed by the name of a
    /// GameAchievements.AchievementType member.
    /// </summary>
    public Sprite trophy_true_warrior;

    public Sprite trophy_junkie;

    public Sprite trophy_druggie;

    public Sprite trophy_crackhead;

    public Sprite trophy_whos_the_boss;

    public Sprite trophy_sad_ending;

    public Sprite trophy_i_had_a_dream;

    public Sprite trophy_puncher;

    public Sprite trophy_slayer;

    public Sprite trophy_eraser;

    public Sprite trophy_strike;

    public Sprite trophy_god;

    public Sprite trophy_sniper;

    public Sprite trophy_hand_job;

    public Sprite trophy_im_clean;

    public Sprite trophy_rattenkoning;

    public Sprite trophy_aint_no_cheese;

    public Sprite trophy_vegetarian;

    public Sprite trophy_angel_keeper;

    public Sprite trophy_the_snake;

    public Sprite trophy_its_sharp;

    public Sprite trophy_radio_silence;

    public Sprite trophy_war_never_changes;

    public Sprite trophy_do_not_cross_the_rails;

    public Sprite trophy_good_master;

    public Sprite trophy_the_claw;

    public Sprite trophy_king_of_the_road;

    public Sprite trophy_the_cleaner;

    public Sprite trophy_gladiator;

    public Sprite trophy_the_one;

    public Sprite trophy_not_today;

    public Sprite trophy_peace;

    public Sprite trophy_broforce;

    public Sprite trophy_dont_play_with_knives;


    /// <summary>
    /// The same trophies for the TROPHY_BIG category, stored under the same achievement-name keys
    /// as the small ones.
    /// </summary>
    public Sprite trophy_big_true_warrior;

    public Sprite trophy_big_junkie;

    public Sprite trophy_big_druggie;

    public Sprite trophy_big_crackhead;

    public Sprite trophy_big_whos_the_boss;

    public Sprite trophy_big_sad_ending;

    public Sprite trophy_big_i_had_a_dream;

    public Sprite trophy_big_puncher;

    public Sprite trophy_big_slayer;

    public Sprite trophy_big_eraser;

    public Sprite trophy_big_strike;

    public Sprite trophy_big_god;

    public Sprite trophy_big_sniper;

    public Sprite trophy_big_hand_job;

    public Sprite trophy_big_im_clean;

    public Sprite trophy_big_rattenkoning;

    public Sprite trophy_big_aint_no_cheese;

    public Sprite trophy_big_vegetarian;

    public Sprite trophy_big_angel_keeper;

    public Sprite trophy_big_the_snake;

    public Sprite trophy_big_its_sharp;

    public Sprite trophy_big_radio_silence;

    public Sprite trophy_big_war_never_changes;

    public Sprite trophy_big_do_not_cross_the_rails;

    public Sprite trophy_big_good_master;

    public Sprite trophy_big_the_claw;

    public Sprite trophy_big_king_of_the_road;

    public Sprite trophy_big_the_cleaner;

    public Sprite trophy_big_gladiator;

    public Sprite trophy_big_the_one;

    public Sprite trophy_big_not_today;

    public Sprite trophy_big_peace;

    public Sprite trophy_big_broforce;

    public Sprite trophy_big_dont_play_with_knives;


    /// <summary>
    /// Sprites for TROPHY_BIG_LOCKED. A caller picks between this set and TROPHY_BIG by the
    /// category it passes, since nothing in this class tracks which achievements are unlocked.
    /// </summary>
    public Sprite trophy_big_locked_true_warrior;

    public Sprite trophy_big_locked_junkie;

    public Sprite trophy_big_locked_druggie;

    public Sprite trophy_big_locked_crackhead;

    public Sprite trophy_big_locked_whos_the_boss;

    public Sprite trophy_big_locked_sad_ending;

    public Sprite trophy_big_locked_i_had_a_dream;

    public Sprite trophy_big_locked_puncher;

    public Sprite trophy_big_locked_slayer;

    public Sprite trophy_big_locked_eraser;

    public Sprite trophy_big_locked_strike;

    public Sprite trophy_big_locked_god;

    public Sprite trophy_big_locked_sniper;

    public Sprite trophy_big_locked_hand_job;

    public Sprite trophy_big_locked_im_clean;

    public Sprite trophy_big_locked_rattenkoning;

    public Sprite trophy_big_locked_aint_no_cheese;

    public Sprite trophy_big_locked_vegetarian;

    public Sprite trophy_big_locked_angel_keeper;

    public Sprite trophy_big_locked_the_snake;

    public Sprite trophy_big_locked_its_sharp;

    public Sprite trophy_big_locked_radio_silence;

    public Sprite trophy_big_locked_war_never_changes;

    public Sprite trophy_big_locked_do_not_cross_the_rails;

    public Sprite trophy_big_locked_good_master;

    public Sprite trophy_big_locked_the_claw;

    public Sprite trophy_big_locked_king_of_the_road;

    public Sprite trophy_big_locked_the_cleaner;

    public Sprite trophy_big_locked_gladiator;

    public Sprite trophy_big_locked_the_one;

    public Sprite trophy_big_locked_not_today;

    public Sprite trophy_big_locked_peace;

    public Sprite trophy_big_locked_broforce;

    public Sprite trophy_big_locked_dont_play_with_knives;

    /// <summary>
    /// Device category found by the last CheckCategory call. The inspector value is overwritten at
    /// Start and again by every GetIcon call, so setting it by hand has no lasting effect.
    /// </summary>
    public Category input_category = Category.KEYBOARD;

    /// <summary>
    /// Static, so it is shared by all Iconbank instances and outlives any one of them. It is filled
    /// once, while empty, and never cleared or refilled here, so sprites assigned to any later
    /// instance are ignored.
    /// </summary>
    static Dictionary<Category, Dictionary<string, Sprite>> icons = new Dictionary<Category, Dictionary<string, Sprite>>();

    /// <summary>
    /// Runs CheckCategory so the table exists and input_category matches the joysticks present when
    /// this object starts.
    /// </summary>
    void Start()
    {
        CheckCategory();
    }

    /// <summary>
    /// Builds one dictionary per category and stores each in icons as soon as it is complete.
    /// Dictionary.Add throws ArgumentException on a repeated key, so a duplicate in any list aborts
    /// the method after the earlier categories were stored. Because icons is then non-empty,
    /// CheckCategory does not retry, and the later categories stay missing; GetIcon reports them as
    /// "Category missing". Unassigned fields are added as they are, and GetIcon returns them
    /// without a warning.
    /// </summary>
    private void FillDictionnaries()
    {
        Dictionary<string, Sprite> xbox = new Dictionary<string, Sprite>();

        xbox.Add("D-Pad Up", xbox_up);
        xbox.Add("D-Pad Down", xbox_down);
        xbox.Add("D-Pad Right", xbox_right);
        xbox.Add("A", xbox_A);
        xbox.Add("B", xbox_B);
        xbox.Add("X", xbox_X);
        xbox.Add("Y", xbox_Y);
        xbox.Add("Left Shoulder", xbox_left_bumper);
        xbox.Add("Right Shoulder", xbox_right_bumper);
        xbox.Add("Left Trigger +", xbox_left_trigger);
        xbox.Add("Right Trigger +", xbox_right_trigger);
        xbox.Add("Start", xbox_start);
        // xbox_select is stored under "Right Stick Button", the same key the SONY dictionary uses
        // for sony_select, so one key serves both pad types.
        xbox.Add("Right Stick Button", xbox_select);

        xbox.Add("+", plus);
        xbox.Add("Hammer", hammer);
        xbox.Add("Hammer_taken", hammer_taken);
        xbox.Add("Trash", trash);
        xbox.Add("Ground_body", ground_body);

        icons[Category.XBOX] = xbox;

        Dictionary<string, Sprite> sony = new Dictionary<string, Sprite>();

        sony.Add("D-Pad Up", sony_up);
        sony.Add("D-Pad Down", sony_down);
        sony.Add("D-Pad Right", sony_right);
        sony.Add("Cross", sony_A);
        sony.Add("Circle", sony_B);
        sony.Add("Square", sony_X);
        sony.Add("Triangle", sony_Y);
        sony.Add("L1", sony_left_bumper);
        sony.Add("R1", sony_right_bumper);
        // Trigger keys end in " +", here and in the XBOX list ("Left Trigger +"), so a caller
        // passing "L2" without the suffix gets no icon.
        sony.Add("L2 +", sony_left_trigger);
        sony.Add("R2 +", sony_right_trigger);
        sony.Add("Options", sony_options);
        sony.Add("Right Stick Button", sony_select);

        sony.Add("+", plus);
        sony.Add("Hammer", hammer);
        sony.Add("Hammer_taken", hammer_taken);
        sony.Add("Trash", trash);
        sony.Add("Ground_body", ground_body);

        icons[Category.SONY] = sony;

        Dictionary<string, Sprite> keyboard = new Dictionary<string, Sprite>();

        // Arrow keys use names such as "Left Arrow" rather than the "D-Pad" keys of the gamepad
        // dictionaries, so one action needs a different key in each category.
        keyboard.Add("Left Arrow", keyboard_left);
        keyboard.Add("Right Arrow", keyboard_right);
        keyboard.Add("Up Arrow", keyboard_up);
        keyboard.Add("Down Arrow", keyboard_down);
        keyboard.Add("A", keyboard_A);
        keyboard.Add("B", keyboard_B);
        keyboard.Add("C", keyboard_C);
        keyboard.Add("D", keyboard_D);
        keyboard.Add("E", keyboard_E);
        keyboard.Add("F", keyboard_F);
        keyboard.Add("G", keyboard_G);
        keyboard.Add("H", keyboard_H);
        keyboard.Add("I", keyboard_I);
        keyboard.Add("J", keyboard_J);
        keyboard.Add("K", keyboard_K);
        keyboard.Add("L", keyboard_L);
        keyboard.Add("M", keyboard_M);
        keyboard.Add("N", keyboard_N);
        keyboard.Add("O", keyboard_O);
        keyboard.Add("P", keyboard_P);
        keyboard.Add("Q", keyboard_Q);
        keyboard.Add("R", keyboard_R);
        keyboard.Add("S", keyboard_S);
        keyboard.Add("T", keyboard_T);
        keyboard.Add("U", keyboard_U);
        keyboard.Add("V", keyboard_V);
        keyboard.Add("W", keyboard_W);
        keyboard.Add("X", keyboard_X);
        keyboard.Add("Y", keyboard_Y);
        keyboard.Add("Z", keyboard_Z);
        // For example, "7", "Alpha 7" and "Keypad 7" all return keyboard_7.
        keyboard.Add("0", keyboard_0);
        keyboard.Add("Alpha 0", keyboard_0);
        keyboard.Add("Keypad 0", keyboard_0);
        keyboard.Add("1", keyboard_1);
        keyboard.Add("Alpha 1", keyboard_1);
        keyboard.Add("Keypad 1", keyboard_1);
        keyboard.Add("2", keyboard_2);
        keyboard.Add("Alpha 2", keyboard_2);
        keyboard.Add("Keypad 2", keyboard_2);
        keyboard.Add("3", keyboard_3);
        keyboard.Add("Alpha 3", keyboard_3);
        keyboard.Add("Keypad 3", keyboard_3);
        keyboard.Add("4", keyboard_4);
        keyboard.Add("Alpha 4", keyboard_4);
        keyboard.Add("Keypad 4", keyboard_4);
        keyboard.Add("5", keyboard_5);
        keyboard.Add("Alpha 5", keyboard_5);
        keyboard.Add("Keypad 5", keyboard_5);
        keyboard.Add("6", keyboard_6);
        keyboard.Add("Alpha 6", keyboard_6);
        keyboard.Add("Keypad 6", keyboard_6);
        keyboard.Add("7", keyboard_7);
        keyboard.Add("Alpha 7", keyboard_7);
        keyboard.Add("Keypad 7", keyboard_7);
        keyboard.Add("8", keyboard_8);
        keyboard.Add("Alpha 8", keyboard_8);
        keyboard.Add("Keypad 8", keyboard_8);
        keyboard.Add("9", keyboard_9);
        keyboard.Add("Alpha 9", keyboard_9);
        keyboard.Add("Keypad 9", keyboard_9);
        keyboard.Add("Return", keyboard_return);
        keyboard.Add("Escape", keyboard_esc);
        keyboard.Add("Semicolon", keyboard_semi_colon);

        keyboard.Add("+", plus);
        keyboard.Add("Hammer", hammer);
        keyboard.Add("Hammer_taken", hammer_taken);
        keyboard.Add("Trash", trash);
        keyboard.Add("Ground_body", ground_body);

        icons[Category.KEYBOARD] = keyboard;


        // Trophy keys come from the enum's ToString, which yields the member name, so
        // AchievementType.GOD is stored as "GOD". Callers must pass that exact name.
        Dictionary<string, Sprite> trophy = new Dictionary<string, Sprite>();

        trophy.Add(GameAchievements.AchievementType.AINT_NO_CHEESE.ToString(), trophy_aint_no_cheese);
        trophy.Add(GameAchievements.AchievementType.ANGEL_KEEPER.ToString(), trophy_angel_keeper);
        trophy.Add(GameAchievements.AchievementType.BROFORCE.ToString(), trophy_broforce);
        trophy.Add(GameAchievements.AchievementType.CRACKHEAD.ToString(), trophy_crackhead);
        trophy.Add(GameAchievements.AchievementType.DONT_PLAY_WITH_KNIVES.ToString(), trophy_dont_play_with_knives);
        trophy.Add(GameAchievements.AchievementType.DO_NOT_CROSS_THE_RAILS.ToString(), trophy_do_not_cross_the_rails);
        trophy.Add(GameAchievements.AchievementType.DRUGGIE.ToString(), trophy_druggie);
        trophy.Add(GameAchievements.AchievementType.ERASER.ToString(), trophy_eraser);
        trophy.Add(GameAchievements.AchievementType.GLADIATOR.ToString(), trophy_gladiator);
        trophy.Add(GameAchievements.AchievementType.GOD.ToString(), trophy_god);
        trophy.Add(GameAchievements.AchievementType.GOOD_MASTER.ToString(), trophy_good_master);
        trophy.Add(GameAchievements.AchievementType.HAND_JOB.ToString(), trophy_hand_job);
        trophy.Add(GameAchievements.AchievementType.IM_CLEAN.ToString(), trophy_im_clean);
        trophy.Add(GameAchievements.AchievementType.ITS_SHARP.ToString(), trophy_its_sharp);
        trophy.Add(GameAchievements.AchievementType.I_HAD_A_DREAM.ToString(), trophy_i_had_a_dream);
        trophy.Add(GameAchievements.AchievementType.JUNKIE.ToString(), trophy_junkie);
        trophy.Add(GameAchievements.AchievementType.KING_OF_THE_ROAD.ToString(), trophy_king_of_the_road);
        trophy.Add(GameAchievements.AchievementType.NOT_TODAY.ToString(), trophy_not_today);
        trophy.Add(GameAchievements.AchievementType.PEACE.ToString(), trophy_peace);
        trophy.Add(GameAchievements.AchievementType.PUNCHER.ToString(), trophy_puncher);
        trophy.Add(GameAchievements.AchievementType.RADIO_SILENCE.ToString(), trophy_radio_silence);
        trophy.Add(GameAchievements.AchievementType.RATTENKONIG.ToString(), trophy_rattenkoning);
        trophy.Add(GameAchievements.AchievementType.SAD_ENDING.ToString(), trophy_sad_ending);
        trophy.Add(GameAchievements.AchievementType.SLAYER.ToString(), trophy_slayer);
        trophy.Add(GameAchievements.AchievementType.SNIPER.ToString(), trophy_sniper);
        trophy.Add(GameAchievements.AchievementType.STRIKE.ToString(), trophy_strike);
        trophy.Add(GameAchievements.AchievementType.THE_CLAW.ToString(), trophy_the_claw);
        trophy.Add(GameAchievements.AchievementType.THE_CLEANER.ToString(), trophy_the_cleaner);
        trophy.Add(GameAchievements.AchievementType.THE_ONE.ToString(), trophy_the_one);
        trophy.Add(GameAchievements.AchievementType.THE_SNAKE.ToString(), trophy_the_snake);
        trophy.Add(GameAchievements.AchievementType.TRUE_WARRIOR.ToString(), trophy_true_warrior);
        trophy.Add(GameAchievements.AchievementType.VEGETARIAN.ToString(), trophy_vegetarian);
        trophy.Add(GameAchievements.AchievementType.WAR_NEVER_CHANGES.ToString(), trophy_war_never_changes);

        icons[Category.TROPHY] = trophy;

        // Uses the same key set as the TROPHY dictionary, so a key valid in one trophy category is
        // valid in the other two.
        Dictionary<string, Sprite> trophy_big = new Dictionary<string, Sprite>();

        trophy_big.Add(GameAchievements.AchievementType.AINT_NO_CHEESE.ToString(), trophy_big_aint_no_cheese);
        trophy_big.Add(GameAchievements.AchievementType.ANGEL_KEEPER.ToString(), trophy_big_angel_keeper);
        trophy_big.Add(GameAchievements.AchievementType.BROFORCE.ToString(), trophy_big_broforce);
        trophy_big.Add(GameAchievements.AchievementType.CRACKHEAD.ToString(), trophy_big_crackhead);
        trophy_big.Add(GameAchievements.AchievementType.DONT_PLAY_WITH_KNIVES.ToString(), trophy_big_dont_play_with_knives);
        trophy_big.Add(GameAchievements.AchievementType.DO_NOT_CROSS_THE_RAILS.ToString(), trophy_big_do_not_cross_the_rails);
        trophy_big.Add(GameAchievements.AchievementType.DRUGGIE.ToString(), trophy_big_druggie);
        trophy_big.Add(GameAchievements.AchievementType.ERASER.ToString(), trophy_big_eraser);
        trophy_big.Add(GameAchievements.AchievementType.GLADIATOR.ToString(), trophy_big_gladiator);
        trophy_big.Add(GameAchievements.AchievementType.GOD.ToString(), trophy_big_god);
        trophy_big.Add(GameAchievements.AchievementType.GOOD_MASTER.ToString(), trophy_big_good_master);
        trophy_big.Add(GameAchievements.AchievementType.HAND_JOB.ToString(), trophy_big_hand_job);
        trophy_big.Add(GameAchievements.AchievementType.IM_CLEAN.ToString(), trophy_big_im_clean);
        trophy_big.Add(GameAchievements.AchievementType.ITS_SHARP.ToString(), trophy_big_its_sharp);
        trophy_big.Add(GameAchievements.AchievementType.I_HAD_A_DREAM.ToString(), trophy_big_i_had_a_dream);
        trophy_big.Add(GameAchievements.AchievementType.JUNKIE.ToString(), trophy_big_junkie);
        trophy_big.Add(GameAchievements.AchievementType.KING_OF_THE_ROAD.ToString(), trophy_big_king_of_the_road);
        trophy_big.Add(GameAchievements.AchievementType.NOT_TODAY.ToString(), trophy_big_not_today);
        trophy_big.Add(GameAchievements.AchievementType.PEACE.ToString(), trophy_big_peace);
        trophy_big.Add(GameAchievements.AchievementType.PUNCHER.ToString(), trophy_big_puncher);
        trophy_big.Add(GameAchievements.AchievementType.RADIO_SILENCE.ToString(), trophy_big_radio_silence);
        trophy_big.Add(GameAchievements.AchievementType.RATTENKONIG.ToString(), trophy_big_rattenkoning);
        trophy_big.Add(GameAchievements.AchievementType.SAD_ENDING.ToString(), trophy_big_sad_ending);
        trophy_big.Add(GameAchievements.AchievementType.SLAYER.ToString(), trophy_big_slayer);
        trophy_big.Add(GameAchievements.AchievementType.SNIPER.ToString(), trophy_big_sniper);
        trophy_big.Add(GameAchievements.AchievementType.STRIKE.ToString(), trophy_big_strike);
        trophy_big.Add(GameAchievements.AchievementType.THE_CLAW.ToString(), trophy_big_the_claw);
        trophy_big.Add(GameAchievements.AchievementType.THE_CLEANER.ToString(), trophy_big_the_cleaner);
        trophy_big.Add(GameAchievements.AchievementType.THE_ONE.ToString(), trophy_big_the_one);
        trophy_big.Add(GameAchievements.AchievementType.THE_SNAKE.ToString(), trophy_big_the_snake);
        trophy_big.Add(GameAchievements.AchievementType.TRUE_WARRIOR.ToString(), trophy_big_true_warrior);
        trophy_big.Add(GameAchievements.AchievementType.VEGETARIAN.ToString(), trophy_big_vegetarian);
        trophy_big.Add(GameAchievements.AchievementType.WAR_NEVER_CHANGES.ToString(), trophy_big_war_never_changes);

        icons[Category.TROPHY_BIG] = trophy_big;

        Dictionary<string, Sprite> trophy_big_locked = new Dictionary<string, Sprite>();

        trophy_big_locked.Add(GameAchievements.AchievementType.AINT_NO_CHEESE.ToString(), trophy_big_locked_aint_no_cheese);
        trophy_big_locked.Add(GameAchievements.AchievementType.ANGEL_KEEPER.ToString(), trophy_big_locked_angel_keeper);
        trophy_big_locked.Add(GameAchievements.AchievementType.BROFORCE.ToString(), trophy_big_locked_broforce);
        trophy_big_locked.Add(GameAchievements.AchievementType.CRACKHEAD.ToString(), trophy_big_locked_crackhead);
        trophy_big_locked.Add(GameAchievements.AchievementType.DONT_PLAY_WITH_KNIVES.ToString(), trophy_big_locked_dont_play_with_knives);
        trophy_big_locked.Add(GameAchievements.AchievementType.DO_NOT_CROSS_THE_RAILS.ToString(), trophy_big_locked_do_not_cross_the_rails);
        trophy_big_locked.Add(GameAchievements.AchievementType.DRUGGIE.ToString(), trophy_big_locked_druggie);
        trophy_big_locked.Add(GameAchievements.AchievementType.ERASER.ToString(), trophy_big_locked_eraser);
        trophy_big_locked.Add(GameAchievements.AchievementType.GLADIATOR.ToString(), trophy_big_locked_gladiator);
        trophy_big_locked.Add(GameAchievements.AchievementType.GOD.ToString(), trophy_big_locked_god);
        trophy_big_locked.Add(GameAchievements.AchievementType.GOOD_MASTER.ToString(), trophy_big_locked_good_master);
        trophy_big_locked.Add(GameAchievements.AchievementType.HAND_JOB.ToString(), trophy_big_locked_hand_job);
        trophy_big_locked.Add(GameAchievements.AchievementType.IM_CLEAN.ToString(), trophy_big_locked_im_clean);
        trophy_big_locked.Add(GameAchievements.AchievementType.ITS_SHARP.ToString(), trophy_big_locked_its_sharp);
        trophy_big_locked.Add(GameAchievements.AchievementType.I_HAD_A_DREAM.ToString(), trophy_big_locked_i_had_a_dream);
        trophy_big_locked.Add(GameAchievements.AchievementType.JUNKIE.ToString(), trophy_big_locked_junkie);
        trophy_big_locked.Add(GameAchievements.AchievementType.KING_OF_THE_ROAD.ToString(), trophy_big_locked_king_of_the_road);
        trophy_big_locked.Add(GameAchievements.AchievementType.NOT_TODAY.ToString(), trophy_big_locked_not_today);
        trophy_big_locked.Add(GameAchievements.AchievementType.PEACE.ToString(), trophy_big_locked_peace);
        trophy_big_locked.Add(GameAchievements.AchievementType.PUNCHER.ToString(), trophy_big_locked_puncher);
        trophy_big_locked.Add(GameAchievements.AchievementType.RADIO_SILENCE.ToString(), trophy_big_locked_radio_silence);
        trophy_big_locked.Add(GameAchievements.AchievementType.RATTENKONIG.ToString(), trophy_big_locked_rattenkoning);
        trophy_big_locked.Add(GameAchievements.AchievementType.SAD_ENDING.ToString(), trophy_big_locked_sad_ending);
        trophy_big_locked.Add(GameAchievements.AchievementType.SLAYER.ToString(), trophy_big_locked_slayer);
        trophy_big_locked.Add(GameAchievements.AchievementType.SNIPER.ToString(), trophy_big_locked_sniper);
        trophy_big_locked.Add(GameAchievements.AchievementType.STRIKE.ToString(), trophy_big_locked_strike);
        trophy_big_locked.Add(GameAchievements.AchievementType.THE_CLAW.ToString(), trophy_big_locked_the_claw);
        trophy_big_locked.Add(GameAchievements.AchievementType.THE_CLEANER.ToString(), trophy_big_locked_the_cleaner);
        trophy_big_locked.Add(GameAchievements.AchievementType.THE_ONE.ToString(), trophy_big_locked_the_one);
        trophy_big_locked.Add(GameAchievements.AchievementType.THE_SNAKE.ToString(), trophy_big_locked_the_snake);
        trophy_big_locked.Add(GameAchievements.AchievementType.TRUE_WARRIOR.ToString(), trophy_big_locked_true_warrior);
        trophy_big_locked.Add(GameAchievements.AchievementType.VEGETARIAN.ToString(), trophy_big_locked_vegetarian);
        trophy_big_locked.Add(GameAchievements.AchievementType.WAR_NEVER_CHANGES.ToString(), trophy_big_locked_war_never_changes);

        icons[Category.TROPHY_BIG_LOCKED] = trophy_big_locked;
    }

    /// <summary>
    /// Makes sure the table is filled, then recomputes input_category from every joystick Rewired
    /// reports. With none connected the result is KEYBOARD; with any connected it is XBOX or SONY,
    /// never KEYBOARD.
    /// </summary>
    private void CheckCategory()
    {
        // icons is empty only before the first fill, so this runs once for all instances, not once
        // per instance.
        if (icons.Count == 0)
            FillDictionnaries();

        // Reset first so that a device unplugged since the last call no longer counts.
        input_category = Category.KEYBOARD;

        // joystickCount covers every joystick Rewired sees, not those of one player. The choice
        // for a single player is made in GetIcon.
        if (Rewired.ReInput.controllers.joystickCount > 0)
        {
            // Names are scanned in the order returned, and the first one that matches either
            // family decides. For example, {"Generic Pad", "Wireless Controller"} gives SONY: the
            // first name matches nothing and the second passes the Sony test.
            string[] joysticks = Rewired.ReInput.controllers.GetJoystickNames();

            foreach(string j in joysticks)
            {
                // String.Contains is ordinal and case-sensitive, so a name must contain "XBOX" or
                // "XInput" exactly as written. The Xbox test runs first, so a name matching both
                // families gives XBOX.
                if(j.Contains("XBOX") || j.Contains("XInput"))
                {
                    input_category = Category.XBOX;
                    break;
                }
                else if (j.Contains("PS3") || j.Contains("PS4") || j.Contains("Sony") || j.Contains("Wireless Controller"))
                {
                    input_category = Category.SONY;
                    break;
                }
            }

            // Still KEYBOARD here means joysticks exist but none matched, such as a single
            // "Generic Pad". Such devices are shown with XBOX icons.
            if (input_category == Category.KEYBOARD)
                input_category = Category.XBOX;
        }
    }

    /// <summary>
    /// Returns the sprite stored under key for the chosen category, or logs a warning and returns
    /// null when the key or category is absent. An explicit category other than NONE always wins;
    /// otherwise player decides between that player's joystick and the detected default. Each call
    /// rescans joysticks through CheckCategory, so it costs more than a plain dictionary lookup and
    /// changes input_category as a side effect.
    /// </summary>
    public Sprite GetIcon(string key, Category category = Category.NONE,int player = 0)
    {
        // Called first so the table exists even if no instance has run Start yet, and so the
        // default reflects the devices connected right now.
        CheckCategory();

        // Used as the result when neither the override nor the per-player checks below replace it.
        Category real_category = input_category;

        if (category != Category.NONE)
            real_category = category;
        else
        {
            // Only a positive player consults GameManager.rewired_players, and && tests player > 0
            // first, so 0 or a negative value never indexes it. A positive value must be in range,
            // or the indexing throws.
            if (player > 0 && GameManager.rewired_players[player].controllers.joystickCount > 0)
            {
                // Only the player's first joystick is examined, and by its hardware name rather
                // than the names CheckCategory scanned.
                string controller = ((Rewired.Controller)GameManager.rewired_players[player].controllers.Joysticks[0]).hardwareName;

                // There is no Xbox test here, unlike CheckCategory, so any joystick whose name
                // fails the Sony test is shown with XBOX icons.
                if (controller.Contains( "PS3") || controller.Contains("PS4") || controller.Contains("Sony") || controller.Contains("Wireless Controller"))
                    real_category = Category.SONY;
                else
                    real_category = Category.XBOX;
            }
            else
            {
                // With no joystick for this player, KEYBOARD is chosen when
                // Remapping.GetKeyboardAssignement returns non-zero for index 0 or 1. If both
                // return zero, the global category stays, which can be XBOX or SONY when some
                // other joystick is connected.
                if (Remapping.GetKeyboardAssignement(0) != 0 || Remapping.GetKeyboardAssignement(1) != 0)
                    real_category = Category.KEYBOARD;
            }
        }

        // Worked case: GetIcon("Cross", Category.NONE, 1), where player 1's first joystick name
        // contains "Sony", picks SONY and returns sony_A. GetIcon("Cross") with XBOX detected
        // finds no such key and logs "Icon missing : Cross of category XBOX".
        if (icons.TryGetValue(real_category, out var icon_categorys))
        {
            if (icon_categorys.TryGetValue(key, out var icon))
                return icon;
            else
                Debug.LogWarning("Icon missing : " + key + " of category " + real_category.ToString());
        }
        else
            Debug.LogWarning("Category missing : " + real_category.ToString());
        
        // Both warning paths fall through to here, so callers must handle a null sprite.
        return null;
    }

}
