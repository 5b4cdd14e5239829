/*
 * Keeps one scene-wide audio catalogue. Start files clip arrays assigned in the inspector into a
 * table keyed by Category and a short action name, next to per-category pitch factors and
 * per-action random pitch ranges. GetSound returns a random clip, tries to avoid a given previous
 * clip, and falls back to CHARACTER for some categories. GetPitch and GetRandomPitch return pitch
 * values, and GetMixerGroup picks the output group. ChangeSnapshot sets global moods such as the
 * timed flashbang, ChangeWindowSnapshot sets the window steps, ChangeMixerSnapshot sets the
 * berserk blends, and Pause/Resume set the music filter. Lookups work only after Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;

/// <summary>
/// Unity component meant to exist once: Awake keeps the first instance in the static Instance field
/// and destroys the GameObject of any later one. All lookup tables are private and are built once
/// in Start from the public fields. Later inspector edits reach GetSound only through the contents
/// of the same arrays, not through arrays assigned anew or changed pitch numbers.
/// </summary>
public class Soundbank : MonoBehaviour {
    public AudioMixer master;
    /// <summary>
    /// Its audioMixer carries the exposed parameters musicEQgain, musicLPfrequency and
    /// musicLPresonance. Start reads their starting values, Pause overwrites them and Resume writes
    /// the starting values back.
    /// </summary>
    public AudioMixerGroup mixer_master;
    public AudioMixerGroup mixer_interface;
    /// <summary>
    /// Each player character has three groups. GetMixerGroup picks the plain or the hits one
    /// through its hit_group flag, and the fatality one only through the fatality sound names.
    /// ChangeMixerSnapshot drives the audioMixer of the plain and hits groups.
    /// </summary>
    public AudioMixerGroup mixer_sergei;
    public AudioMixerGroup mixer_hits_sergei;
    public AudioMixerGroup mixer_fatality_sergei;
    public AudioMixerGroup mixer_ivan;
    public AudioMixerGroup mixer_hits_ivan;
    public AudioMixerGroup mixer_fatality_ivan;
    public AudioMixerGroup mixer_natasha;
    public AudioMixerGroup mixer_hits_natasha;
    public AudioMixerGroup mixer_fatality_natasha;
    public AudioMixerGroup mixer_boris;
    public AudioMixerGroup mixer_hits_boris;
    public AudioMixerGroup mixer_fatality_boris;
    /// <summary>
    /// Groups for the IA_LIGHT, IA_DEFAULT and IA_STRONG character names, split into plain and hits
    /// variants by GetMixerGroup in the same way as the player groups.
    /// </summary>
    public AudioMixerGroup mixer_npc_light;
    public AudioMixerGroup mixer_hits_npc_light;
    public AudioMixerGroup mixer_npc_default;
    public AudioMixerGroup mixer_hits_npc_default;
    public AudioMixerGroup mixer_npc_strong;
    public AudioMixerGroup mixer_hits_npc_strong;
    /// <summary>
    /// Fallback groups in GetMixerGroup: mixer_hits when hit_group is true and mixer_sfx otherwise,
    /// kept when the character name matches no switch case. mixer_sfx is also the forced group for
    /// chainsaw and taser Stab sounds and for FLESH_WALL.
    /// </summary>
    public AudioMixerGroup mixer_hits;
    public AudioMixerGroup mixer_sfx;
    /// <summary>
    /// GetMixerGroup returns this group only for the Break sound of the FLASHBANG category.
    /// </summary>
    public AudioMixerGroup mixer_sfx_options;
    /// <summary>
    /// Serves two roles: GetMixerGroup routes every HELICOPTER sound here, and ChangeWindowSnapshot
    /// uses its audioMixer to move between the window snapshots.
    /// </summary>
    public AudioMixerGroup mixer_outisde_window;
    /// <summary>
    /// Shared group for all sounds of the BOSS_WALL, BOSS_LEG and NEKRO categories, unless the
    /// sound is one of the fatality names, which GetMixerGroup checks first.
    /// </summary>
    public AudioMixerGroup mixer_npc_delirium;

    /// <summary>
    /// Target of every return to normal: the default branch of ChangeSnapshot and the end of the
    /// flashbang coroutine.
    /// </summary>
    public AudioMixerSnapshot snapshot_default;
    /// <summary>
    /// Entered by ChangeSnapshot(FLASHBANG) and left on its own by WaitAndChangeSnapshot after
    /// snapshot_flashbang_duration seconds.
    /// </summary>
    public AudioMixerSnapshot snapshot_flashbang;

    public AudioMixerSnapshot snapshot_crisis;
    /// <summary>
    /// Handle of the pending flashbang return, or null when none is running. A new flashbang uses
    /// it to stop the old timer before starting its own, and the coroutine clears it when it
    /// finishes.
    /// </summary>
    Coroutine snapshot_coroutine;

    /// <summary>
    /// Each is entered with a fixed 0.01 second transition and stays until a later ChangeSnapshot
    /// call picks another state.
    /// </summary>
    public AudioMixerSnapshot snapshot_nekro2;
    public AudioMixerSnapshot snapshot_nekro3;
    public AudioMixerSnapshot snapshot_nekro4;

    /// <summary>
    /// Times in seconds for the flashbang snapshot. The duration counts from the moment the fade-in
    /// starts, not from its end. With in 0.5 and duration 2, the fade back to default begins 2
    /// seconds after the call and lasts snapshot_flashbang_transition_out.
    /// </summary>
    public float snapshot_flashbang_transition_in = 0.01f;
    public float snapshot_flashbang_duration = 0.01f;
    public float snapshot_flashbang_transition_out = 0.01f;

    /// <summary>
    /// The crisis fade-in is used when CRISIS is requested. The fade-out is used only when a
    /// request handled by the default branch arrives while last_snapshot is CRISIS.
    /// </summary>
    public float snapshot_crisis_transition_in = 0.01f;
    public float snapshot_crisis_transition_out = 0.01f;

    /// <summary>
    /// Steps for the outside-window mixer: ChangeWindowSnapshot moves to open1, open2 or open3, and
    /// ResetSnapshots returns to closed.
    /// </summary>
    public AudioMixerSnapshot snapshot_window_closed;
    public AudioMixerSnapshot snapshot_window_open1;
    public AudioMixerSnapshot snapshot_window_open2;
    public AudioMixerSnapshot snapshot_window_open3;

    /// <summary>
    /// Last type passed to ChangeSnapshot. It starts as DEFAULT, the enum's zero value, and is read
    /// only to pick the crisis fade-out time.
    /// </summary>
    SnapshotType last_snapshot;

    /// <summary>
    /// Each character has a default and a berserk snapshot for the plain mixer, and another pair
    /// for the hits mixer. ChangeMixerSnapshot blends each pair entirely toward one side.
    /// </summary>
    public AudioMixerSnapshot snapshot_sergei_default;
    public AudioMixerSnapshot snapshot_sergei_berserk;
    public AudioMixerSnapshot snapshot_hits_sergei_default;
    public AudioMixerSnapshot snapshot_hits_sergei_berserk;
    public AudioMixerSnapshot snapshot_ivan_default;
    public AudioMixerSnapshot snapshot_ivan_berserk;
    public AudioMixerSnapshot snapshot_hits_ivan_default;
    public AudioMixerSnapshot snapshot_hits_ivan_berserk;
    public AudioMixerSnapshot snapshot_natasha_default;
    public AudioMixerSnapshot snapshot_natasha_berserk;
    public AudioMixerSnapshot snapshot_hits_natasha_default;
    public AudioMixerSnapshot snapshot_hits_natasha_berserk;
    public AudioMixerSnapshot snapshot_boris_default;
    public AudioMixerSnapshot snapshot_boris_berserk;
    public AudioMixerSnapshot snapshot_hits_boris_default;
    public AudioMixerSnapshot snapshot_hits_boris_berserk;

    /// <summary>
    /// Blend times in seconds for ChangeMixerSnapshot: transition_in when moving to berserk,
    /// transition_out when reverse is true.
    /// </summary>
    public float snapshot_berserk_transition_in = 0.01f;
    public float snapshot_berserk_transition_out = 0.01f;

    /// <summary>
    /// These four are public, but Start replaces them: volume is set to 0 and the three music
    /// values are read from the mixer, so inspector values do not survive Start. Resume writes the
    /// three music values back.
    /// </summary>
    public float default_music_vol;
    public float default_music_eq_gain;
    public float default_music_lp_frequency;
    public float default_music_lp_resonance;

    // Menu
    public AudioClip[] submit_light;
    /// <summary>
    /// Menu clip arrays, filed under Category.MENU. Every clip array is stored by reference in the
    /// sounds table. GetSound sees later changes to elements, but not a new array assigned to the
    /// field after Start.
    /// </summary>
    public AudioClip[] submit;
    public AudioClip[] cancel_light;
    public AudioClip[] cancel;
    public AudioClip[] navigate;
    public AudioClip[] level_switch;
    public AudioClip[] validate;

    // Particles
    public AudioClip[] blood_d1;
    /// <summary>
    /// Blood clips, filed under Category.GLOBAL with the blood_*_sound keys.
    /// </summary>
    public AudioClip[] blood_d2;
    public AudioClip[] blood_death;
    public AudioClip[] blood_focus;
    public AudioClip[] blood_focus_ground;

    // Global
    public AudioClip[] dirty_stone_walk;
    /// <summary>
    /// Each ground surface has the same seven actions. Start files them under GROUND_DIRTY_STONE,
    /// GROUND_METAL or GROUND_CARPET with identical key strings, so a caller changes surface by
    /// changing only the category.
    /// </summary>
    public AudioClip[] dirty_stone_jump;
    public AudioClip[] dirty_stone_land;
    public AudioClip[] dirty_stone_fall;
    public AudioClip[] dirty_stone_fall_hard;
    public AudioClip[] dirty_stone_fall_extra_hard;
    public AudioClip[] dirty_stone_slash_kick;

    public AudioClip[] metal_walk;
    public AudioClip[] metal_jump;
    public AudioClip[] metal_land;
    public AudioClip[] metal_fall;
    public AudioClip[] metal_fall_hard;
    public AudioClip[] metal_fall_extra_hard;
    public AudioClip[] metal_slash_kick;

    public AudioClip[] carpet_walk;
    public AudioClip[] carpet_jump;
    public AudioClip[] carpet_land;
    public AudioClip[] carpet_fall;
    public AudioClip[] carpet_fall_hard;
    public AudioClip[] carpet_fall_extra_hard;
    public AudioClip[] carpet_slash_kick;

    /// <summary>
    /// Player combat clips, filed under Category.CHARACTER. Those with a matching *_random_pitch
    /// field also get a random pitch range under the same key.
    /// </summary>
    public AudioClip[] punch;
    public AudioClip[] bite;
    public AudioClip[] punch_hard;
    public AudioClip[] punch_blocked;
    public AudioClip[] punch_blocked_helmet;
    public AudioClip[] punch_blocked_shield;
    public AudioClip[] kick;
    public AudioClip[] jump_kick;
    public AudioClip[] combo_stun;
    public AudioClip[] combo_side;
    public AudioClip[] combo_up;
    public AudioClip[] slash_punch;
    public AudioClip[] slash_kick;
    public AudioClip[] focus;
    /// <summary>
    /// Per-character focus voice clips, filed under CHARACTER with no random pitch range, so
    /// GetRandomPitch returns 0 for them.
    /// </summary>
    public AudioClip[] vx_focus_sergei;
    public AudioClip[] vx_focus_ivan;
    public AudioClip[] vx_focus_natasha;
    public AudioClip[] vx_focus_boris;
    public AudioClip[] focus_ground;
    public AudioClip[] grab;
    public AudioClip[] wiff_punch;
    public AudioClip[] wiff_kick;
    public AudioClip[] wiff_grab;
    public AudioClip[] wiff_grab_off;
    public AudioClip[] wiff_focus;
    public AudioClip[] wiff_dash;
    public AudioClip[] wiff_slash;
    public AudioClip[] wiff_throw_hard;
    public AudioClip[] inject_self;
    public AudioClip[] inject_other;
    public AudioClip[] gas;

    // Character (random)
    public AudioClip[] fatality_sergei;
    /// <summary>
    /// Fatality clips. Besides being filed under CHARACTER, their key names alone make
    /// GetMixerGroup return the matching fatality group, whatever the category.
    /// </summary>
    public AudioClip[] fatality_ivan;
    public AudioClip[] fatality_natasha;
    public AudioClip[] fatality_boris;

    public AudioClip[] hook;
    public AudioClip[] throw_hook;
    public AudioClip[] pull_hook;
    public AudioClip[] stun;
    public AudioClip[] bear_claw;
    public AudioClip[] roar;
    public AudioClip[] slice;
    public AudioClip[] grind;
    public AudioClip[] crush;
    public AudioClip[] drain;
    public AudioClip[] drain_end;
    public AudioClip[] drain_locked;
    public AudioClip[] body_explosion;
    public AudioClip[] vomit;
    public AudioClip[] convulsion;
    public AudioClip[] poisoned;
    public AudioClip[] on_fire;
    public AudioClip[] rope_throw;
    public AudioClip[] rope_slide;

    public AudioClip[] taunt_sergei;
    public AudioClip[] taunt_ivan;
    public AudioClip[] taunt_natasha;
    public AudioClip[] taunt_boris;

    public AudioClip[] death_sergei;
    public AudioClip[] death_ivan;
    public AudioClip[] death_natasha;
    public AudioClip[] death_boris;

    // Travel
    public AudioClip[] pig_dirty_stone_fall;
    /// <summary>
    /// Fall clips for the slimy ground categories, which hold no other key. pig_dirty_stone_fall
    /// goes under GROUND_DIRTY_STONE_SLIMY and pig_metal_fall under GROUND_METAL_SLIMY.
    /// </summary>
    public AudioClip[] pig_metal_fall;

    // NPC
    public AudioClip[] pig_charge;
    /// <summary>
    /// Pig and dog clips use the generic Charge and VX keys. For any key missing or empty in PIG or
    /// DOG, GetSound falls back to the CHARACTER table.
    /// </summary>
    public AudioClip[] pig_vx_seek;
    public AudioClip[] pig_vx_charge;
    public AudioClip[] pig_vx_hurt;
    public AudioClip[] pig_vx_death;

    public AudioClip[] dog_charge;
    public AudioClip[] dog_vx_seek;
    public AudioClip[] dog_vx_charge;
    public AudioClip[] dog_vx_hurt;
    public AudioClip[] dog_vx_death;

    /// <summary>
    /// The rat_* clips here go to LEECH_RAT and the leech_* clips to LEECH_SYRINGE, both with Jump,
    /// Attack, LeechBite and Die keys. The rat_fall group further down belongs to the separate RAT
    /// category.
    /// </summary>
    public AudioClip[] rat_jump;
    public AudioClip[] rat_attack;
    public AudioClip[] rat_bite;
    public AudioClip[] rat_die;

    public AudioClip[] leech_jump;
    public AudioClip[] leech_attack;
    public AudioClip[] leech_bite;
    public AudioClip[] leech_die;

    /// <summary>
    /// Helicopter clips use the Charge and Shot keys. GetMixerGroup sends all HELICOPTER sounds to
    /// mixer_outisde_window.
    /// </summary>
    public AudioClip[] helicopter_charge;
    public AudioClip[] helicopter_shoot;

    public AudioClip[] flamethrower_charge;
    public AudioClip[] flamethrower_fire;

    /// <summary>
    /// Mortar clips use the Shot, Fall and Break keys, with the explosion filed as Break.
    /// </summary>
    public AudioClip[] mortar_shoot;
    public AudioClip[] mortar_fall;
    public AudioClip[] mortar_explosion;

    public AudioClip[] parking_ambiance;

    // Worleds

    // Parking
    public AudioClip[] gun_fall;
    /// <summary>
    /// The gun_* clips and gun_pitch belong to Category.GLOCK.
    /// </summary>
    public AudioClip[] gun_wiff;
    public AudioClip[] gun_punch;
    public AudioClip[] gun_shot;
    public AudioClip[] gun_throw;

    public AudioClip[] beretta_fall;
    public AudioClip[] beretta_wiff;
    public AudioClip[] beretta_punch;
    public AudioClip[] beretta_shot;
    public AudioClip[] beretta_throw;

    public AudioClip[] revolver_fall;
    public AudioClip[] revolver_wiff;
    public AudioClip[] revolver_punch;
    public AudioClip[] revolver_shot;
    public AudioClip[] revolver_throw;

    public AudioClip[] shotgun_fall;
    public AudioClip[] shotgun_wiff;
    public AudioClip[] shotgun_punch;
    public AudioClip[] shotgun_shot;
    public AudioClip[] shotgun_throw;

    /// <summary>
    /// The kalach_* clips belong to Category.KALACH, whose pitch comes from kalash_pitch.
    /// </summary>
    public AudioClip[] kalach_fall;
    public AudioClip[] kalach_wiff;
    public AudioClip[] kalach_punch;
    public AudioClip[] kalach_shot;
    public AudioClip[] kalach_throw;

    public AudioClip[] grenade_fall;
    public AudioClip[] grenade_wiff;
    public AudioClip[] grenade_punch;
    public AudioClip[] grenade_throw;
    public AudioClip[] grenade_break;

    public AudioClip[] flashbang_fall;
    public AudioClip[] flashbang_wiff;
    public AudioClip[] flashbang_punch;
    public AudioClip[] flashbang_throw;
    public AudioClip[] flashbang_break;

    public AudioClip[] molotov_fall;
    public AudioClip[] molotov_wiff;
    public AudioClip[] molotov_punch;
    public AudioClip[] molotov_throw;
    public AudioClip[] molotov_break;

    public AudioClip[] tear_gas_fall;
    public AudioClip[] tear_gas_wiff;
    public AudioClip[] tear_gas_punch;
    public AudioClip[] tear_gas_emit;
    public AudioClip[] tear_gas_throw;
    public AudioClip[] tear_gas_break;

    public AudioClip[] smoke_fall;
    public AudioClip[] smoke_wiff;
    public AudioClip[] smoke_punch;
    public AudioClip[] smoke_emit;
    public AudioClip[] smoke_throw;
    public AudioClip[] smoke_break;

    // Street
    public AudioClip[] baseball_fall;
    /// <summary>
    /// The baseball_* clips belong to Category.BASEBALL_BAT. Most melee items below share the seven
    /// keys Fall, Wiff, Punch, FocusWiff, Focus, Break and Throw.
    /// </summary>
    public AudioClip[] baseball_wiff;
    public AudioClip[] baseball_punch;
    public AudioClip[] baseball_wiff_focus;
    public AudioClip[] baseball_focus;
    public AudioClip[] baseball_break;
    public AudioClip[] baseball_throw;

    /// <summary>
    /// The distrib_* clips are the held item (Category.DISTRIB). The distrib_wall_* pair further
    /// down belongs to DISTRIB_WALL.
    /// </summary>
    public AudioClip[] distrib_fall;
    public AudioClip[] distrib_wiff;
    public AudioClip[] distrib_punch;
    public AudioClip[] distrib_wiff_focus;
    public AudioClip[] distrib_focus;
    public AudioClip[] distrib_break;
    public AudioClip[] distrib_throw;

    public AudioClip[] extinguisher_fall;
    public AudioClip[] extinguisher_wiff;
    public AudioClip[] extinguisher_punch;
    public AudioClip[] extinguisher_wiff_focus;
    public AudioClip[] extinguisher_focus;
    public AudioClip[] extinguisher_break;
    public AudioClip[] extinguisher_throw;

    public AudioClip[] accordion_fall;
    public AudioClip[] accordion_wiff;
    public AudioClip[] accordion_punch;
    public AudioClip[] accordion_wiff_focus;
    public AudioClip[] accordion_focus;
    public AudioClip[] accordion_break;
    public AudioClip[] accordion_throw;

    public AudioClip[] army_hammer_fall;
    public AudioClip[] army_hammer_wiff;
    public AudioClip[] army_hammer_punch;
    public AudioClip[] army_hammer_wiff_focus;
    public AudioClip[] army_hammer_focus;
    public AudioClip[] army_hammer_break;
    public AudioClip[] army_hammer_throw;

    public AudioClip[] barrel_fall;
    public AudioClip[] barrel_wiff;
    public AudioClip[] barrel_punch;
    public AudioClip[] barrel_wiff_focus;
    public AudioClip[] barrel_focus;
    public AudioClip[] barrel_break;
    public AudioClip[] barrel_throw;

    public AudioClip[] golf_club_fall;
    public AudioClip[] golf_club_wiff;
    public AudioClip[] golf_club_punch;
    public AudioClip[] golf_club_wiff_focus;
    public AudioClip[] golf_club_focus;
    public AudioClip[] golf_club_break;
    public AudioClip[] golf_club_throw;

    public AudioClip[] girder_fall;
    public AudioClip[] girder_wiff;
    public AudioClip[] girder_punch;
    public AudioClip[] girder_wiff_focus;
    public AudioClip[] girder_focus;
    public AudioClip[] girder_break;
    public AudioClip[] girder_throw;

    public AudioClip[] mallet_fall;
    public AudioClip[] mallet_wiff;
    public AudioClip[] mallet_punch;
    public AudioClip[] mallet_wiff_focus;
    public AudioClip[] mallet_focus;
    public AudioClip[] mallet_break;
    public AudioClip[] mallet_throw;

    public AudioClip[] chair_fall;
    public AudioClip[] chair_wiff;
    public AudioClip[] chair_punch;
    public AudioClip[] chair_wiff_focus;
    public AudioClip[] chair_focus;
    public AudioClip[] chair_break;
    public AudioClip[] chair_throw;

    public AudioClip[] post_fall;
    public AudioClip[] post_wiff;
    public AudioClip[] post_punch;
    public AudioClip[] post_wiff_focus;
    public AudioClip[] post_focus;
    public AudioClip[] post_break;
    public AudioClip[] post_throw;

    public AudioClip[] toilet_fall;
    public AudioClip[] toilet_wiff;
    public AudioClip[] toilet_punch;
    public AudioClip[] toilet_wiff_focus;
    public AudioClip[] toilet_focus;
    public AudioClip[] toilet_break;
    public AudioClip[] toilet_throw;

    public AudioClip[] spotlight_fall;
    public AudioClip[] spotlight_wiff;
    public AudioClip[] spotlight_punch;
    public AudioClip[] spotlight_wiff_focus;
    public AudioClip[] spotlight_focus;
    public AudioClip[] spotlight_break;
    public AudioClip[] spotlight_throw;

    public AudioClip[] sabre_fall;
    public AudioClip[] sabre_wiff;
    public AudioClip[] sabre_punch;
    public AudioClip[] sabre_wiff_focus;
    public AudioClip[] sabre_focus;
    public AudioClip[] sabre_break;
    public AudioClip[] sabre_throw;

    /// <summary>
    /// The hammer_* clips serve Category.CROWBAR. Category.HAMMER is served by the small_hammer_*
    /// clips below.
    /// </summary>
    public AudioClip[] hammer_fall;
    public AudioClip[] hammer_wiff;
    public AudioClip[] hammer_punch;
    public AudioClip[] hammer_wiff_focus;
    public AudioClip[] hammer_focus;
    public AudioClip[] hammer_break;
    public AudioClip[] hammer_throw;

    public AudioClip[] small_hammer_fall;
    public AudioClip[] small_hammer_wiff;
    public AudioClip[] small_hammer_punch;
    public AudioClip[] small_hammer_wiff_focus;
    public AudioClip[] small_hammer_focus;
    public AudioClip[] small_hammer_break;
    public AudioClip[] small_hammer_throw;

    /// <summary>
    /// Chemist bottles have three break variants, filed as Break, BreakPoison and BreakFire.
    /// </summary>
    public AudioClip[] chemist_bottle_fall;
    public AudioClip[] chemist_bottle_wiff;
    public AudioClip[] chemist_bottle_punch;
    public AudioClip[] chemist_bottle_wiff_focus;
    public AudioClip[] chemist_bottle_focus;
    public AudioClip[] chemist_bottle_break;
    public AudioClip[] chemist_bottle_poison_break;
    public AudioClip[] chemist_bottle_fire_break;
    public AudioClip[] chemist_bottle_throw;

    public AudioClip[] bottle_fall;
    public AudioClip[] bottle_wiff;
    public AudioClip[] bottle_punch;
    public AudioClip[] bottle_wiff_focus;
    public AudioClip[] bottle_focus;
    public AudioClip[] bottle_break;
    public AudioClip[] bottle_throw;

    /// <summary>
    /// Sharp items (broken bottle, knife, broken stool, syringe, broken chair) have a Stab key in
    /// place of Punch and no focus keys.
    /// </summary>
    public AudioClip[] broken_bottle_fall;
    public AudioClip[] broken_bottle_wiff;
    public AudioClip[] broken_bottle_stab;
    public AudioClip[] broken_bottle_throw;

    public AudioClip[] head_fall;
    public AudioClip[] head_wiff;
    public AudioClip[] head_punch;
    public AudioClip[] head_wiff_focus;
    public AudioClip[] head_focus;
    public AudioClip[] head_break;
    public AudioClip[] head_throw;

    /// <summary>
    /// Body parts have only the Fall and Break keys, plus body_part_pitch.
    /// </summary>
    public AudioClip[] body_part_fall;
    public AudioClip[] body_part_break;

    public AudioClip[] helmet_fall;
    public AudioClip[] helmet_wiff;
    public AudioClip[] helmet_punch;
    public AudioClip[] helmet_wiff_focus;
    public AudioClip[] helmet_focus;
    public AudioClip[] helmet_break;
    public AudioClip[] helmet_throw;

    public AudioClip[] talkie_fall;
    public AudioClip[] talkie_wiff;
    public AudioClip[] talkie_punch;
    public AudioClip[] talkie_wiff_focus;
    public AudioClip[] talkie_focus;
    public AudioClip[] talkie_break;
    public AudioClip[] talkie_throw;

    public AudioClip[] rat_fall;
    public AudioClip[] rat_wiff;
    public AudioClip[] rat_punch;
    public AudioClip[] rat_wiff_focus;
    public AudioClip[] rat_focus;
    public AudioClip[] rat_break;
    public AudioClip[] rat_throw;

    public AudioClip[] knife_fall;
    public AudioClip[] knife_wiff;
    public AudioClip[] knife_stab;
    public AudioClip[] knife_throw;

    public AudioClip[] stool_fall;
    public AudioClip[] stool_wiff;
    public AudioClip[] stool_punch;
    public AudioClip[] stool_wiff_focus;
    public AudioClip[] stool_focus;
    public AudioClip[] stool_break;
    public AudioClip[] stool_throw;

    public AudioClip[] broken_stool_fall;
    public AudioClip[] broken_stool_wiff;
    public AudioClip[] broken_stool_stab;
    public AudioClip[] broken_stool_throw;

    public AudioClip[] brick_fall;
    public AudioClip[] brick_wiff;
    public AudioClip[] brick_punch;
    public AudioClip[] brick_wiff_focus;
    public AudioClip[] brick_focus;
    public AudioClip[] brick_break;
    public AudioClip[] brick_throw;

    public AudioClip[] baton_fall;
    public AudioClip[] baton_wiff;
    public AudioClip[] baton_punch;
    public AudioClip[] baton_wiff_focus;
    public AudioClip[] baton_focus;
    public AudioClip[] baton_break;
    public AudioClip[] baton_throw;

    public AudioClip[] toilet_paper_fall;
    public AudioClip[] toilet_paper_wiff;
    public AudioClip[] toilet_paper_punch;
    public AudioClip[] toilet_paper_wiff_focus;
    public AudioClip[] toilet_paper_focus;
    public AudioClip[] toilet_paper_break;
    public AudioClip[] toilet_paper_throw;

    public AudioClip[] syringe_fall;
    public AudioClip[] syringe_wiff;
    public AudioClip[] syringe_stab;
    public AudioClip[] syringe_throw;

    public AudioClip[] broken_chair_fall;
    public AudioClip[] broken_chair_wiff;
    public AudioClip[] broken_chair_stab;
    public AudioClip[] broken_chair_throw;

    public AudioClip[] can_fall;
    public AudioClip[] can_punch;
    public AudioClip[] can_throw;

    public AudioClip[] turd_fall;
    public AudioClip[] turd_punch;
    public AudioClip[] turd_throw;

    /// <summary>
    /// Breakable scenery (window, walls, dumpster, barricade, car) each has a Hit and a Break key.
    /// The window_* clips go to DOOR_WINDOW.
    /// </summary>
    public AudioClip[] window_hit;
    public AudioClip[] window_break;

    public AudioClip[] distrib_wall_hit;
    public AudioClip[] distrib_wall_break;

    public AudioClip[] extinguisher_wall_hit;
    public AudioClip[] extinguisher_wall_break;

    public AudioClip[] dumpster_hit;
    public AudioClip[] dumpster_break;

    public AudioClip[] barricade_hit;
    public AudioClip[] barricade_break;

    public AudioClip[] car_hit;
    public AudioClip[] car_break;

    public AudioClip[] boss6_armored_hit;
    public AudioClip[] boss6_hit;
    public AudioClip[] boss6_break;

    /// <summary>
    /// Motorcycle clips use the Run, Hit, Fall, Burn and Explosion keys.
    /// </summary>
    public AudioClip[] motorcycle_run;
    public AudioClip[] motorcycle_hit;
    public AudioClip[] motorcycle_fall;
    public AudioClip[] motorcycle_burn;
    public AudioClip[] motorcycle_explode;

    public AudioClip[] tile_wall_hit;
    public AudioClip[] tile_wall_break;

    public AudioClip[] stone_wall_hit;
    /// <summary>
    /// Only the stone wall has a HalfBreak key between Hit and Break.
    /// </summary>
    public AudioClip[] stone_wall_half_break;
    public AudioClip[] stone_wall_break;

    public AudioClip[] flesh_wall_hit;
    public AudioClip[] flesh_wall_break;

    /// <summary>
    /// Taser and chainsaw clips split stabbing into StabStart, Stab and StabEnd, and GetMixerGroup
    /// sends their Stab to mixer_sfx. Neither category has a pitch entry, so GetPitch returns 1 for
    /// both.
    /// </summary>
    public AudioClip[] taser_fall;
    public AudioClip[] taser_wiff;
    public AudioClip[] taser_stab_start;
    public AudioClip[] taser_stab;
    public AudioClip[] taser_stab_end;
    public AudioClip[] taser_punch;
    public AudioClip[] taser_break;
    public AudioClip[] taser_throw;

    /// <summary>
    /// Chainsaw is the only category with an Idle key.
    /// </summary>
    public AudioClip[] chainsaw_idle;
    public AudioClip[] chainsaw_fall;
    public AudioClip[] chainsaw_wiff;
    public AudioClip[] chainsaw_stab_start;
    public AudioClip[] chainsaw_stab;
    public AudioClip[] chainsaw_stab_end;
    public AudioClip[] chainsaw_punch;
    public AudioClip[] chainsaw_break;
    public AudioClip[] chainsaw_throw;

    /// <summary>
    /// Wearables have only a Fall key and no pitch entry.
    /// </summary>
    public AudioClip[] armor_fall;
    public AudioClip[] cigarette_fall;
    public AudioClip[] hat_fall;
    public AudioClip[] sunglasses_fall;

    /// <summary>
    /// Boss wall and boss leg clips. Both categories route to mixer_npc_delirium.
    /// </summary>
    public AudioClip[] boss_wall_punch;
    public AudioClip[] boss_wall_hit;
    public AudioClip[] boss_wall_break;

    public AudioClip[] boss_leg_charge;
    public AudioClip[] boss_leg_fall;
    public AudioClip[] boss_leg_fall_hard;
    public AudioClip[] boss_leg_punch;
    public AudioClip[] boss_leg_hit;
    public AudioClip[] boss_leg_break;

    /// <summary>
    /// Several nekro clips are filed under keys unlike their field names: arm punch as Attack, hard
    /// punch as PunchHard and throw syringes as Throw. For missing keys, GetSound falls back to
    /// CHARACTER.
    /// </summary>
    public AudioClip[] nekro_jump;
    public AudioClip[] nekro_fall;
    public AudioClip[] nekro_fall_hard;
    public AudioClip[] nekro_wiff_dash;
    public AudioClip[] nekro_arm_punch;
    public AudioClip[] nekro_hard_punch;
    public AudioClip[] nekro_throw_arm;
    public AudioClip[] nekro_force_field;
    public AudioClip[] nekro_throw_syringes;
    public AudioClip[] nekro_clone;
    public AudioClip[] nekro_die;

    /// <summary>
    /// Bird clips use the Fly key.
    /// </summary>
    public AudioClip[] bird_fly;

    public AudioClip[] thunder;

    /// <summary>
    /// The sniper uses the Hit and Miss keys.
    /// </summary>
    public AudioClip[] sniper_hit;
    public AudioClip[] sniper_miss;

    /// <summary>
    /// Whoosh clips are split by distance into DECOR_CLOSE and DECOR_FAR under the same Whoosh key.
    /// </summary>
    public AudioClip[] whoosh_close;
    public AudioClip[] whoosh_far;

    /// <summary>
    /// Keys of the outer sounds table and of pitches. Values with leading zeros are ordinary
    /// decimal literals in C#, so 000060 is 60. Start gives each member its own empty tables.
    /// </summary>
    [System.Flags]
    public enum Category
    {
        CHARACTER = 0,
        /// <summary>
        /// Start adds no entries of its own for CHARACTER_SUIT, so GetSound answers every request
        /// for it from the CHARACTER table.
        /// </summary>
        CHARACTER_SUIT = 000001,
        DOG = 000060,
        PIG = 000070,
        LEECH_RAT = 000079,
        LEECH_SYRINGE = 000080,
        MACHINE = 000085,
        HELICOPTER = 000090,
        FLAME_THROWER = 000094,
        MORTAR = 000095,
        NEKRO = 000099,
        PARKING_ATMOSPHERE = 000100,
        GLOCK = 000200,
        SHOTGUN = 000201,
        KALACH = 000202,
        BERETTA = 000203,
        REVOLVER = 000204,
        GRENADE = 000250,
        FLASHBANG = 000251,
        MOLOTOV = 000252,
        TEAR_GAS = 000253,
        SMOKE = 000254,
        BASEBALL_BAT = 000300,
        DISTRIB = 000301,
        EXTINGUISHER = 000302,
        ACCORDION = 000303,
        ARMY_HAMMER = 000304,
        BARREL = 000305,
        GOLF_CLUB = 000306,
        GIRDER = 000307,
        MALLET = 000308,
        CHAIR = 000309,
        POST = 000310,
        SABRE = 000311,
        TOILET = 000312,
        SPOTLIGHT = 000313,
        CROWBAR = 000400,
        BOTTLE = 000402,
        HEAD = 000403,
        TOILET_PAPER = 000404,
        BRICK = 000405,
        BATON = 000406,
        CHEMIST_BOTTLE = 000407,
        HELMET = 000408,
        TALKIE = 000409,
        RAT = 000410,
        HAMMER = 000411,
        BODY_PART = 000449,
        KNIFE = 000500,
        STOOL = 000501,
        BROKEN_STOOL = 000502,
        BROKEN_BOTTLE = 000503,
        SYRINGE = 000504,
        BROKEN_CHAIR = 000505,
        TASER = 000550,
        CHAINSAW = 000575,
        CAN = 000590,
        TURD = 000595,
        DOOR_WINDOW = 000600,
        DISTRIB_WALL = 000601,
        EXTINGUISHER_WALL = 000602,
        DUMPSTER = 000603,
        STONE_WALL = 000604,
        TILE_WALL = 000605,
        FLESH_WALL = 000606,
        BARRICADE = 000610,
        CAR = 000616,
        BOSS_LEG = 000628,
        BOSS_WALL = 000629,
        MOTORCYCLE = 000630,
        SNIPER = 000640,
        BOSS6 = 000649,
        HAT = 000650,
        SUNGLASSES = 000651,
        CIGARETTE = 000652,
        BIRD = 000660,
        THUNDER = 000670,
        DECOR_CLOSE = 000688,
        DECOR_FAR = 000689,
        ARMOR = 000690,
        MENU = 000700,
        GROUND_DIRTY_STONE = 000800,
        GROUND_METAL = 000801,
        GROUND_CARPET = 000802,
        GROUND_DIRTY_STONE_SLIMY = 000810,
        GROUND_METAL_SLIMY = 000811,
        GLOBAL = 000900,
        /// <summary>
        /// NONE gets empty tables like every member, so a lookup with it logs a missing sound and
        /// returns null.
        /// </summary>
        NONE = 999
    }

    /// <summary>
    /// Category to (key to clip array). Start fills it, and only GetSound reads it.
    /// </summary>
    private Dictionary<Category, Dictionary<string, AudioClip[]>> sounds = new Dictionary<Category, Dictionary<string, AudioClip[]>>();
    /// <summary>
    /// Category to a pitch factor, set only for the categories given one in Start. GetPitch returns
    /// 1 for all others.
    /// </summary>
    private Dictionary<Category, float> pitches = new Dictionary<Category, float>();
    /// <summary>
    /// Category to (key to min/max pitch range). Only CHARACTER entries are filled.
    /// </summary>
    private Dictionary<Category, Dictionary<string, Vector2>> random_pitches = new Dictionary<Category, Dictionary<string, Vector2>>();

    /// <summary>
    /// Min and max (x, y) of the random pitch for each character action, copied into random_pitches
    /// in Start. Left at zero, GetRandomPitch returns exactly 0.
    /// </summary>
    public Vector2 punch_random_pitch = Vector2.zero;
    public Vector2 bite_random_pitch = Vector2.zero;
    public Vector2 punch_hard_random_pitch = Vector2.zero;
    public Vector2 punch_blocked_random_pitch = Vector2.zero;
    public Vector2 punch_blocked_helmet_random_pitch = Vector2.zero;
    public Vector2 punch_blocked_shield_random_pitch = Vector2.zero;
    public Vector2 kick_random_pitch = Vector2.zero;
    public Vector2 jump_kick_random_pitch = Vector2.zero;
    public Vector2 combo_stun_random_pitch = Vector2.zero;
    public Vector2 combo_side_random_pitch = Vector2.zero;
    public Vector2 combo_up_random_pitch = Vector2.zero;
    public Vector2 slash_punch_random_pitch = Vector2.zero;
    public Vector2 slash_kick_random_pitch = Vector2.zero;
    public Vector2 focus_random_pitch = Vector2.zero;
    public Vector2 focus_ground_random_pitch = Vector2.zero;

    /// <summary>
    /// Per-category pitch factors copied into pitches in Start. The floats are copied, so inspector
    /// changes after Start do not reach GetPitch.
    /// </summary>
    public float gun_pitch = 1;
    public float beretta_pitch = 1;
    public float revolver_pitch = 1;
    public float shotgun_pitch = 1;
    public float kalash_pitch = 1;
    public float grenade_pitch = 1;
    public float flashbang_pitch = 1;
    public float molotov_pitch = 1;
    public float tear_gas_pitch = 1;
    public float smoke_pitch = 1;
    public float baseball_pitch = 1;
    public float distrib_pitch = 1;
    public float extinguisher_pitch = 1;
    public float accordion_pitch = 1;
    public float army_hammer_pitch = 1;
    public float barrel_pitch = 1;
    public float golf_club_pitch = 1;
    public float girder_pitch = 1;
    public float mallet_pitch = 1;
    public float chair_pitch = 1;
    public float post_pitch = 1;
    public float toilet_pitch = 1;
    public float spotlight_pitch = 1;
    public float sabre_pitch = 1;
    public float hammer_pitch = 1;
    public float small_hammer_pitch = 1;
    public float chemist_bottle_pitch = 1;
    public float bottle_pitch = 1;
    public float broken_bottle_pitch = 1;
    public float head_pitch = 1;
    public float body_part_pitch = 1;
    public float helmet_pitch = 1;
    public float talkie_pitch = 1;
    public float rat_pitch = 1;
    public float knife_pitch = 1;
    public float stool_pitch = 1;
    public float broken_stool_pitch = 1;
    public float brick_pitch = 1;
    public float baton_pitch = 1;
    public float toilet_paper_pitch = 1;
    public float syringe_pitch = 1;
    public float broken_chair_pitch = 1;

    /// <summary>
    /// Requests for ChangeSnapshot. Only FLASHBANG, CRISIS and the three NEKRO parts have their own
    /// case; DEFAULT and PAUSE both run the default branch.
    /// </summary>
    [System.Flags]
    public enum SnapshotType
    {
        DEFAULT,
        PAUSE,
        FLASHBANG,
        CRISIS,
        NEKRO_PART_2,
        NEKRO_PART_3,
        NEKRO_PART_4
    }

    /// <summary>
    /// Set by the first instance's Awake. Other components reach the catalogue through it.
    /// </summary>
    public static Soundbank Instance;

    // Shortcuts
    public static string submit_light_sound = "SubmitLight";
    /// <summary>
    /// Key strings used both when Start fills the tables and by callers of GetSound. They are
    /// mutable statics and the tables keep the values present at Start, so a string changed later
    /// would no longer match.
    /// </summary>
    public static string submit_sound = "Submit";
    public static string cancel_light_sound = "CancelLight";
    public static string cancel_sound = "Cancel";
    public static string navigate_sound = "Navigate";
    public static string level_switch_sound = "LevelSwitch";
    public static string validate_sound = "Validate";

    /// <summary>
    /// Ground action keys shared by the three GROUND_* categories. Jump and Fall are also reused in
    /// several NPC and boss categories.
    /// </summary>
    public static string walk_sound = "Walk";
    public static string jump_sound = "Jump";
    public static string land_sound = "Land";
    public static string fall_sound = "Fall";
    public static string fall_hard_sound = "FallHard";
    public static string fall_extra_hard_sound = "FallExtraHard";

    public static string idle_sound = "Idle";

    public static string punch_sound = "Punch";

    public static string stab_start_sound = "StabStart";
    public static string stab_end_sound = "StabEnd";

    public static string punch_hard_sound = "PunchHard";
    public static string punch_blocked_sound = "PunchBlocked";
    public static string punch_blocked_helmet_sound = "PunchBlockedHelmet";
    public static string punch_blocked_shield_sound = "PunchBlockedShield";

    public static string kick_sound = "Kick";
    public static string jump_kick_sound = "JumpKick";

    public static string combo_stun_sound = "ComboStun";
    public static string combo_side_sound = "ComboSide";
    public static string combo_up_sound = "ComboUp";

    public static string slash_punch_sound = "SlashPunch";
    public static string slash_kick_sound = "SlashKick";

    public static string focus_sound = "Focus";
    public static string focus_ground_sound = "FocusGround";

    public static string grab_sound = "Grab";
    public static string wiff_grab_sound = "WiffGrab";

    /// <summary>
    /// Many categories share this key: item throws, the character's grab release (wiff_grab_off),
    /// the flamethrower's fire and the nekro's syringe throw are all filed under it.
    /// </summary>
    public static string throw_sound = "Throw";
    public static string bite_sound = "Bite";

    public static string wiff_punch_sound = "PunchWiff";
    public static string wiff_kick_sound = "KickWiff";
    public static string wiff_focus_sound = "FocusWiff";
    public static string wiff_dash_sound = "DashWiff";
    public static string wiff_slash_sound = "SlashWiff";
    public static string wiff_throw_hard_sound = "ThrowHardWiff";

    public static string hook_sound = "Hook";
    public static string throw_hook_sound = "ThrowHook";
    public static string pull_hook_sound = "PullHook";

    public static string stun_sound = "Stun";
    public static string bear_claw_sound = "BearClaw";
    public static string roar_sound = "Roar";
    public static string slice_sound = "Slice";
    public static string grind_sound = "Grind";
    public static string crush_sound = "Crush";

    public static string drain_start_sound = "DrainStart";
    public static string drain_end_sound = "DrainStartEnd";
    public static string drain_locked_sound = "DrainLocked";

    public static string inject_self_sound = "InjectSelf";
    public static string inject_other_sound = "InjectOther";
    public static string gas_sound = "Gas";

    public static string fatality_sergei_sound = "FatalitySergei";
    public static string fatality_ivan_sound = "FatalityIvan";
    public static string fatality_natasha_sound = "FatalityNatasha";
    public static string fatality_boris_sound = "FatalityBoris";

    public static string body_explosion_sound = "BodyExplosion";

    public static string vomit_sound = "Vomit";
    public static string convulsion_sound = "Convulsion";
    public static string poisoned_sound = "Poisoned";
    public static string on_fire_sound = "OnFire";

    public static string charge_sound = "Charge";

    public static string leech_bite_sound = "LeechBite";

    public static string vx_seek_sound = "VXSeek";
    public static string vx_charge_sound = "VXCharge";
    public static string vx_focus_sergei_sound = "VXFocusSergei";
    public static string vx_focus_ivan_sound = "VXFocusIvan";
    public static string vx_focus_natasha_sound = "VXFocusNatasha";
    public static string vx_focus_boris_sound = "VXFocusBoris";
    public static string vx_hurt_sound = "VXHurt";
    public static string vx_death_sound = "VXDeath";

    public static string atmosphere_sound = "Atmosphere";

    /// <summary>
    /// Generic keys shared by items, scenery and NPCs. Which of them exist in a category depends
    /// only on the assignments in Start.
    /// </summary>
    public static string attack_sound = "Attack";
    public static string wiff_sound = "Wiff";
    public static string shot_sound = "Shot";
    public static string stab_sound = "Stab";
    public static string break_sound = "Break";
    public static string break_poison_sound = "BreakPoison";
    public static string break_fire_sound = "BreakFire";
    public static string emit_sound = "Emit";
    public static string hit_sound = "Hit";
    public static string armored_hit_sound = "Hit";
    public static string half_break_sound = "HalfBreak";
    public static string die_sound = "Die";

    public static string taunt_sergei_sound = "TauntSergei";
    public static string taunt_ivan_sound = "TauntIvan";
    public static string taunt_natasha_sound = "TauntNatasha";
    public static string taunt_boris_sound = "TauntBoris";

    public static string death_sergei_sound = "DeathSergei";
    public static string death_ivan_sound = "DeathIvan";
    public static string death_natasha_sound = "DeathNatasha";
    public static string death_boris_sound = "DeathBoris";

    public static string blood_d1_sound = "BloodD1";
    public static string blood_d2_sound = "BloodD2";
    public static string blood_death_sound = "BloodDeath";
    public static string blood_focus_sound = "BloodFocus";
    public static string blood_focus_ground_sound = "BloodFocusGround";

    public static string fly_sound = "Fly";

    public static string miss_sound = "Miss";
    public static string whoosh_sound = "Whoosh";

    public static string run_sound = "Run";
    public static string burn_sound = "Burn";
    public static string explosion_sound = "Explosion";

    public static string thunder_sound = "Thunder";

    public static string throw_arm_sound = "ThrowArm";
    public static string force_field_sound = "ForceField";
    public static string clone_sound = "Clone";

    public static string rope_throw_sound = "RopeThrow";
    public static string rope_slide_sound = "RopeSlide";


    /// <summary>
    /// Keeps the first instance reachable through Instance and destroys the GameObject of any later
    /// one. Instance is set here, but the tables exist only after Start, so GetSound calls made
    /// from other components' Awake find no tables.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // Destroying the GameObject rather than the component also removes anything else
            // attached to it.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Builds every lookup table from the inspector fields, then applies the default snapshot.
    /// Until it has run, sounds is empty and GetSound logs a missing category and returns null.
    /// </summary>
    void Start()
    {
        default_music_vol = 0f;

        // The current mixer values are captured as the state Resume returns to, so a Pause and
        // Resume before Start would restore inspector values instead.
        mixer_master.audioMixer.GetFloat("musicEQgain", out default_music_eq_gain);
        mixer_master.audioMixer.GetFloat("musicLPfrequency", out default_music_lp_frequency);
        mixer_master.audioMixer.GetFloat("musicLPresonance", out default_music_lp_resonance);

        // Init dictionaries
        foreach (Category category in System.Enum.GetValues(typeof(Category)))
        {
            // Every Category member, including ones with no clips such as NONE, gets empty tables,
            // so later indexing with any member never throws. After this loop, the "Category
            // missing" warning in GetSound can come only from values cast outside the enum.
            sounds[category] = new Dictionary<string, AudioClip[]>();
            random_pitches[category] = new Dictionary<string, Vector2>();
        }

        // Add sounds here
        // Menu
        sounds[Category.MENU][submit_light_sound] = submit_light;
        sounds[Category.MENU][submit_sound] = submit;
        sounds[Category.MENU][cancel_light_sound] = cancel_light;
        sounds[Category.MENU][cancel_sound] = cancel;
        sounds[Category.MENU][navigate_sound] = navigate;
        sounds[Category.MENU][level_switch_sound] = level_switch;
        sounds[Category.MENU][validate_sound] = validate;

        // Globals
        sounds[Category.GLOBAL][blood_d1_sound] = blood_d1;
        sounds[Category.GLOBAL][blood_d2_sound] = blood_d2;
        sounds[Category.GLOBAL][blood_death_sound] = blood_death;
        sounds[Category.GLOBAL][blood_focus_sound] = blood_focus;
        sounds[Category.GLOBAL][blood_focus_ground_sound] = blood_focus_ground;

        sounds[Category.GROUND_DIRTY_STONE][walk_sound] = dirty_stone_walk;
        sounds[Category.GROUND_DIRTY_STONE][jump_sound] = dirty_stone_jump;
        sounds[Category.GROUND_DIRTY_STONE][land_sound] = dirty_stone_land;
        sounds[Category.GROUND_DIRTY_STONE][fall_sound] = dirty_stone_fall;
        sounds[Category.GROUND_DIRTY_STONE][fall_hard_sound] = dirty_stone_fall_hard;
        sounds[Category.GROUND_DIRTY_STONE][fall_extra_hard_sound] = dirty_stone_fall_extra_hard;
        sounds[Category.GROUND_DIRTY_STONE][slash_kick_sound] = dirty_stone_slash_kick;

        sounds[Category.GROUND_METAL][walk_sound] = metal_walk;
        sounds[Category.GROUND_METAL][jump_sound] = metal_jump;
        sounds[Category.GROUND_METAL][land_sound] = metal_land;
        sounds[Category.GROUND_METAL][fall_sound] = metal_fall;
        sounds[Category.GROUND_METAL][fall_hard_sound] = metal_fall_hard;
        sounds[Category.GROUND_METAL][fall_extra_hard_sound] = metal_fall_extra_hard;
        sounds[Category.GROUND_METAL][slash_kick_sound] = metal_slash_kick;

        sounds[Category.GROUND_CARPET][walk_sound] = carpet_walk;
        sounds[Category.GROUND_CARPET][jump_sound] = carpet_jump;
        sounds[Category.GROUND_CARPET][land_sound] = carpet_land;
        sounds[Category.GROUND_CARPET][fall_sound] = carpet_fall;
        sounds[Category.GROUND_CARPET][fall_hard_sound] = carpet_fall_hard;
        sounds[Category.GROUND_CARPET][fall_extra_hard_sound] = carpet_fall_extra_hard;
        sounds[Category.GROUND_CARPET][slash_kick_sound] = carpet_slash_kick;

        // Characters
        random_pitches[Category.CHARACTER][punch_sound] = punch_random_pitch;
        // Each random range is stored under the same key as its clips, so
        // GetRandomPitch(CHARACTER, punch_sound) pairs with GetSound(CHARACTER, punch_sound, ...).
        sounds[Category.CHARACTER][punch_sound] = punch;

        random_pitches[Category.CHARACTER][bite_sound] = bite_random_pitch;
        sounds[Category.CHARACTER][bite_sound] = bite;

        random_pitches[Category.CHARACTER][punch_hard_sound] = punch_hard_random_pitch;
        sounds[Category.CHARACTER][punch_hard_sound] = punch_hard;

        random_pitches[Category.CHARACTER][punch_blocked_sound] = punch_blocked_random_pitch;
        sounds[Category.CHARACTER][punch_blocked_sound] = punch_blocked;

        random_pitches[Category.CHARACTER][punch_blocked_helmet_sound] = punch_blocked_helmet_random_pitch;
        sounds[Category.CHARACTER][punch_blocked_helmet_sound] = punch_blocked_helmet;

        random_pitches[Category.CHARACTER][punch_blocked_shield_sound] = punch_blocked_shield_random_pitch;
        sounds[Category.CHARACTER][punch_blocked_shield_sound] = punch_blocked_shield;

        random_pitches[Category.CHARACTER][kick_sound] = kick_random_pitch;
        sounds[Category.CHARACTER][kick_sound] = kick;

        random_pitches[Category.CHARACTER][jump_kick_sound] = jump_kick_random_pitch;
        sounds[Category.CHARACTER][jump_kick_sound] = jump_kick;

        random_pitches[Category.CHARACTER][combo_stun_sound] = combo_stun_random_pitch;
        sounds[Category.CHARACTER][combo_stun_sound] = combo_stun;

        random_pitches[Category.CHARACTER][combo_side_sound] = combo_side_random_pitch;
        sounds[Category.CHARACTER][combo_side_sound] = combo_side;

        random_pitches[Category.CHARACTER][combo_up_sound] = combo_up_random_pitch;
        sounds[Category.CHARACTER][combo_up_sound] = combo_up;

        random_pitches[Category.CHARACTER][slash_punch_sound] = slash_punch_random_pitch;
        sounds[Category.CHARACTER][slash_punch_sound] = slash_punch;

        random_pitches[Category.CHARACTER][slash_kick_sound] = slash_kick_random_pitch;
        sounds[Category.CHARACTER][slash_kick_sound] = slash_kick;

        random_pitches[Category.CHARACTER][focus_sound] = focus_random_pitch;
        sounds[Category.CHARACTER][focus_sound] = focus;

        sounds[Category.CHARACTER][vx_focus_sergei_sound] = vx_focus_sergei;
        sounds[Category.CHARACTER][vx_focus_ivan_sound] = vx_focus_ivan;
        sounds[Category.CHARACTER][vx_focus_natasha_sound] = vx_focus_natasha;
        sounds[Category.CHARACTER][vx_focus_boris_sound] = vx_focus_boris;

        random_pitches[Category.CHARACTER][focus_ground_sound] = focus_ground_random_pitch;
        sounds[Category.CHARACTER][focus_ground_sound] = focus_ground;

        // From here on, CHARACTER keys get no random range, so GetRandomPitch returns 0 for them.
        sounds[Category.CHARACTER][grab_sound] = grab;
        sounds[Category.CHARACTER][wiff_punch_sound] = wiff_punch;
        sounds[Category.CHARACTER][wiff_kick_sound] = wiff_kick;
        sounds[Category.CHARACTER][wiff_focus_sound] = wiff_focus;
        sounds[Category.CHARACTER][wiff_grab_sound] = wiff_grab;
        // The Throw key of CHARACTER holds the wiff_grab_off clips.
        sounds[Category.CHARACTER][throw_sound] = wiff_grab_off;

        sounds[Category.CHARACTER][wiff_focus_sound] = wiff_focus;
        sounds[Category.CHARACTER][wiff_dash_sound] = wiff_dash;
        sounds[Category.CHARACTER][wiff_slash_sound] = wiff_slash;
        sounds[Category.CHARACTER][wiff_throw_hard_sound] = wiff_throw_hard;
        sounds[Category.CHARACTER][inject_self_sound] = inject_self;
        sounds[Category.CHARACTER][inject_other_sound] = inject_other;
        sounds[Category.CHARACTER][gas_sound] = gas;

        sounds[Category.CHARACTER][fatality_sergei_sound] = fatality_sergei;
        sounds[Category.CHARACTER][fatality_ivan_sound] = fatality_ivan;
        sounds[Category.CHARACTER][fatality_natasha_sound] = fatality_natasha;
        sounds[Category.CHARACTER][fatality_boris_sound] = fatality_boris;

        sounds[Category.CHARACTER][hook_sound] = hook;
        sounds[Category.CHARACTER][throw_hook_sound] = throw_hook;
        sounds[Category.CHARACTER][pull_hook_sound] = pull_hook;
        sounds[Category.CHARACTER][stun_sound] = stun;


        sounds[Category.CHARACTER][bear_claw_sound] = bear_claw;
        sounds[Category.CHARACTER][roar_sound] = roar;
        sounds[Category.CHARACTER][slice_sound] = slice;
        sounds[Category.CHARACTER][grind_sound] = grind;
        sounds[Category.CHARACTER][crush_sound] = crush;

        sounds[Category.CHARACTER][drain_start_sound] = drain;
        sounds[Category.CHARACTER][drain_end_sound] = drain_end;
        sounds[Category.CHARACTER][drain_locked_sound] = drain_locked;

        sounds[Category.CHARACTER][body_explosion_sound] = body_explosion;
        sounds[Category.CHARACTER][vomit_sound] = vomit;
        sounds[Category.CHARACTER][convulsion_sound] = convulsion;
        sounds[Category.CHARACTER][poisoned_sound] = poisoned;
        sounds[Category.CHARACTER][on_fire_sound] = on_fire;

        sounds[Category.CHARACTER][taunt_sergei_sound] = taunt_sergei;
        sounds[Category.CHARACTER][taunt_ivan_sound] = taunt_ivan;
        sounds[Category.CHARACTER][taunt_natasha_sound] = taunt_natasha;
        sounds[Category.CHARACTER][taunt_boris_sound] = taunt_boris;

        sounds[Category.CHARACTER][taunt_sergei_sound] = taunt_sergei;
        sounds[Category.CHARACTER][death_sergei_sound] = death_sergei;
        sounds[Category.CHARACTER][death_ivan_sound] = death_ivan;
        sounds[Category.CHARACTER][death_natasha_sound] = death_natasha;
        sounds[Category.CHARACTER][death_boris_sound] = death_boris;

        sounds[Category.CHARACTER][rope_throw_sound] = rope_throw;
        sounds[Category.CHARACTER][rope_slide_sound] = rope_slide;

        // Travel
        sounds[Category.GROUND_DIRTY_STONE_SLIMY][fall_sound] = pig_dirty_stone_fall;
        sounds[Category.GROUND_METAL_SLIMY][fall_sound] = pig_metal_fall;

        // NPC
        sounds[Category.PIG][charge_sound] = pig_charge;
        sounds[Category.PIG][vx_seek_sound] = pig_vx_seek;
        sounds[Category.PIG][vx_charge_sound] = pig_vx_charge;
        sounds[Category.PIG][vx_hurt_sound] = pig_vx_hurt;
        sounds[Category.PIG][vx_death_sound] = pig_vx_death;

        sounds[Category.DOG][charge_sound] = dog_charge;
        sounds[Category.DOG][vx_seek_sound] = dog_vx_seek;
        sounds[Category.DOG][vx_charge_sound] = dog_vx_charge;
        sounds[Category.DOG][vx_hurt_sound] = dog_vx_hurt;
        sounds[Category.DOG][vx_death_sound] = dog_vx_death;

        sounds[Category.FLAME_THROWER][charge_sound] = flamethrower_charge;
        // For the flamethrower, the fire clips are filed under Throw.
        sounds[Category.FLAME_THROWER][throw_sound] = flamethrower_fire;

        // Both leech variants use the same four keys, so callers switch between them only by
        // category.
        sounds[Category.LEECH_RAT][jump_sound] = rat_jump;
        sounds[Category.LEECH_RAT][attack_sound] = rat_attack;
        sounds[Category.LEECH_RAT][leech_bite_sound] = rat_bite;
        sounds[Category.LEECH_RAT][die_sound] = rat_die;

        sounds[Category.LEECH_SYRINGE][jump_sound] = leech_jump;
        sounds[Category.LEECH_SYRINGE][attack_sound] = leech_attack;
        sounds[Category.LEECH_SYRINGE][leech_bite_sound] = leech_bite;
        sounds[Category.LEECH_SYRINGE][die_sound] = leech_die;

        sounds[Category.HELICOPTER][charge_sound] = helicopter_charge;
        sounds[Category.HELICOPTER][shot_sound] = helicopter_shoot;

        sounds[Category.MORTAR][shot_sound] = mortar_shoot;
        sounds[Category.MORTAR][fall_sound] = mortar_fall;
        // The explosion is filed as Break, the key other throwables also use for their destruction
        // sound.
        sounds[Category.MORTAR][break_sound] = mortar_explosion;

        sounds[Category.PARKING_ATMOSPHERE][atmosphere_sound] = parking_ambiance;

        // Weapons
        // Parking

        pitches[Category.ACCORDION] = accordion_pitch;
        // Each item with a pitch entry gets it from its *_pitch field before its clips are filed.
        // GetPitch returns that factor for the whole category, whatever the key.
        sounds[Category.ACCORDION][fall_sound] = accordion_fall;
        sounds[Category.ACCORDION][wiff_sound] = accordion_wiff;
        sounds[Category.ACCORDION][punch_sound] = accordion_punch;
        sounds[Category.ACCORDION][wiff_focus_sound] = accordion_wiff_focus;
        sounds[Category.ACCORDION][focus_sound] = accordion_focus;
        sounds[Category.ACCORDION][break_sound] = accordion_break;
        sounds[Category.ACCORDION][throw_sound] = accordion_throw;

        // ARMOR has a single Fall key and no pitch entry.
        sounds[Category.ARMOR][fall_sound] = armor_fall;

        pitches[Category.ARMY_HAMMER] = army_hammer_pitch;
        sounds[Category.ARMY_HAMMER][fall_sound] = army_hammer_fall;
        sounds[Category.ARMY_HAMMER][wiff_sound] = army_hammer_wiff;
        sounds[Category.ARMY_HAMMER][punch_sound] = army_hammer_punch;
        sounds[Category.ARMY_HAMMER][wiff_focus_sound] = army_hammer_wiff_focus;
        sounds[Category.ARMY_HAMMER][focus_sound] = army_hammer_focus;
        sounds[Category.ARMY_HAMMER][break_sound] = army_hammer_break;
        sounds[Category.ARMY_HAMMER][throw_sound] = army_hammer_throw;

        pitches[Category.BARREL] = barrel_pitch;
        sounds[Category.BARREL][fall_sound] = barrel_fall;
        sounds[Category.BARREL][wiff_sound] = barrel_wiff;
        sounds[Category.BARREL][punch_sound] = barrel_punch;
        sounds[Category.BARREL][wiff_focus_sound] = barrel_wiff_focus;
        sounds[Category.BARREL][focus_sound] = barrel_focus;
        sounds[Category.BARREL][break_sound] = barrel_break;
        sounds[Category.BARREL][throw_sound] = barrel_throw;

        sounds[Category.BARRICADE][hit_sound] = barricade_hit;
        sounds[Category.BARRICADE][break_sound] = barricade_break;

        pitches[Category.BASEBALL_BAT] = baseball_pitch;
        sounds[Category.BASEBALL_BAT][fall_sound] = baseball_fall;
        sounds[Category.BASEBALL_BAT][wiff_sound] = baseball_wiff;
        sounds[Category.BASEBALL_BAT][punch_sound] = baseball_punch;
        sounds[Category.BASEBALL_BAT][wiff_focus_sound] = baseball_wiff_focus;
        sounds[Category.BASEBALL_BAT][focus_sound] = baseball_focus;
        sounds[Category.BASEBALL_BAT][break_sound] = baseball_break;
        sounds[Category.BASEBALL_BAT][throw_sound] = baseball_throw;

        pitches[Category.BATON] = baton_pitch;
        sounds[Category.BATON][fall_sound] = baton_fall;
        sounds[Category.BATON][wiff_sound] = baton_wiff;
        sounds[Category.BATON][punch_sound] = baton_punch;
        sounds[Category.BATON][wiff_focus_sound] = baton_wiff_focus;
        sounds[Category.BATON][focus_sound] = baton_focus;
        sounds[Category.BATON][break_sound] = baton_break;
        sounds[Category.BATON][throw_sound] = baton_throw;

        pitches[Category.BERETTA] = beretta_pitch;
        sounds[Category.BERETTA][fall_sound] = beretta_fall;
        sounds[Category.BERETTA][wiff_sound] = beretta_wiff;
        sounds[Category.BERETTA][punch_sound] = beretta_punch;
        sounds[Category.BERETTA][shot_sound] = beretta_shot;
        sounds[Category.BERETTA][throw_sound] = beretta_throw;

        sounds[Category.BIRD][fly_sound] = bird_fly;

        pitches[Category.BODY_PART] = body_part_pitch;
        sounds[Category.BODY_PART][fall_sound] = body_part_fall;
        sounds[Category.BODY_PART][break_sound] = body_part_break;

        sounds[Category.BOSS6][armored_hit_sound] = boss6_armored_hit;
        sounds[Category.BOSS6][hit_sound] = boss6_hit;
        sounds[Category.BOSS6][break_sound] = boss6_break;

        sounds[Category.BOSS_WALL][punch_sound] = boss_wall_punch;
        sounds[Category.BOSS_WALL][hit_sound] = boss_wall_hit;
        sounds[Category.BOSS_WALL][break_sound] = boss_wall_break;

        sounds[Category.BOSS_LEG][charge_sound] = boss_leg_charge;
        sounds[Category.BOSS_LEG][fall_sound] = boss_leg_fall;
        sounds[Category.BOSS_LEG][fall_hard_sound] = boss_leg_fall_hard;
        sounds[Category.BOSS_LEG][punch_sound] = boss_leg_punch;
        sounds[Category.BOSS_LEG][hit_sound] = boss_leg_hit;
        sounds[Category.BOSS_LEG][break_sound] = boss_leg_break;

        pitches[Category.BOTTLE] = bottle_pitch;
        sounds[Category.BOTTLE][fall_sound] = bottle_fall;
        sounds[Category.BOTTLE][wiff_sound] = bottle_wiff;
        sounds[Category.BOTTLE][punch_sound] = bottle_punch;
        sounds[Category.BOTTLE][wiff_focus_sound] = bottle_wiff_focus;
        sounds[Category.BOTTLE][focus_sound] = bottle_focus;
        sounds[Category.BOTTLE][break_sound] = bottle_break;
        sounds[Category.BOTTLE][throw_sound] = bottle_throw;

        pitches[Category.BRICK] = brick_pitch;
        sounds[Category.BRICK][fall_sound] = brick_fall;
        sounds[Category.BRICK][wiff_sound] = brick_wiff;
        sounds[Category.BRICK][punch_sound] = brick_punch;
        sounds[Category.BRICK][wiff_focus_sound] = brick_wiff_focus;
        sounds[Category.BRICK][focus_sound] = brick_focus;
        sounds[Category.BRICK][break_sound] = brick_break;
        sounds[Category.BRICK][throw_sound] = brick_throw;

        pitches[Category.BROKEN_BOTTLE] = broken_bottle_pitch;
        sounds[Category.BROKEN_BOTTLE][fall_sound] = broken_bottle_fall;
        sounds[Category.BROKEN_BOTTLE][wiff_sound] = broken_bottle_wiff;
        sounds[Category.BROKEN_BOTTLE][stab_sound] = broken_bottle_stab;
        sounds[Category.BROKEN_BOTTLE][throw_sound] = broken_bottle_throw;

        pitches[Category.BROKEN_CHAIR] = broken_chair_pitch;
        sounds[Category.BROKEN_CHAIR][fall_sound] = broken_chair_fall;
        sounds[Category.BROKEN_CHAIR][wiff_sound] = broken_chair_wiff;
        sounds[Category.BROKEN_CHAIR][stab_sound] = broken_chair_stab;
        sounds[Category.BROKEN_CHAIR][throw_sound] = broken_chair_throw;

        pitches[Category.BROKEN_STOOL] = broken_stool_pitch;
        sounds[Category.BROKEN_STOOL][fall_sound] = broken_stool_fall;
        sounds[Category.BROKEN_STOOL][wiff_sound] = broken_stool_wiff;
        sounds[Category.BROKEN_STOOL][stab_sound] = broken_stool_stab;
        sounds[Category.BROKEN_STOOL][throw_sound] = broken_stool_throw;

        sounds[Category.CAN][fall_sound] = can_fall;
        sounds[Category.CAN][punch_sound] = can_punch;
        sounds[Category.CAN][throw_sound] = can_throw;

        sounds[Category.CAR][hit_sound] = car_hit;
        sounds[Category.CAR][break_sound] = car_break;


        // CHAINSAW gets no pitch entry, so GetPitch returns 1 for it.
        sounds[Category.CHAINSAW][idle_sound] = chainsaw_idle;
        sounds[Category.CHAINSAW][fall_sound] = chainsaw_fall;
        sounds[Category.CHAINSAW][wiff_sound] = chainsaw_wiff;
        sounds[Category.CHAINSAW][stab_start_sound] = chainsaw_stab_start;
        sounds[Category.CHAINSAW][stab_sound] = chainsaw_stab;
        sounds[Category.CHAINSAW][stab_end_sound] = chainsaw_stab_end;
        sounds[Category.CHAINSAW][punch_sound] = chainsaw_punch;
        sounds[Category.CHAINSAW][break_sound] = chainsaw_break;
        sounds[Category.CHAINSAW][throw_sound] = chainsaw_throw;

        pitches[Category.CHAIR] = chair_pitch;
        sounds[Category.CHAIR][fall_sound] = chair_fall;
        sounds[Category.CHAIR][wiff_sound] = chair_wiff;
        sounds[Category.CHAIR][punch_sound] = chair_punch;
        sounds[Category.CHAIR][wiff_focus_sound] = chair_wiff_focus;
        sounds[Category.CHAIR][focus_sound] = chair_focus;
        sounds[Category.CHAIR][break_sound] = chair_break;
        sounds[Category.CHAIR][throw_sound] = chair_throw;

        pitches[Category.CHEMIST_BOTTLE] = chemist_bottle_pitch;
        sounds[Category.CHEMIST_BOTTLE][fall_sound] = chemist_bottle_fall;
        sounds[Category.CHEMIST_BOTTLE][wiff_sound] = chemist_bottle_wiff;
        sounds[Category.CHEMIST_BOTTLE][punch_sound] = chemist_bottle_punch;
        sounds[Category.CHEMIST_BOTTLE][wiff_focus_sound] = chemist_bottle_wiff_focus;
        sounds[Category.CHEMIST_BOTTLE][focus_sound] = chemist_bottle_focus;
        sounds[Category.CHEMIST_BOTTLE][break_sound] = chemist_bottle_break;
        sounds[Category.CHEMIST_BOTTLE][break_poison_sound] = chemist_bottle_poison_break;
        sounds[Category.CHEMIST_BOTTLE][break_fire_sound] = chemist_bottle_fire_break;
        sounds[Category.CHEMIST_BOTTLE][throw_sound] = chemist_bottle_throw;

        sounds[Category.CIGARETTE][fall_sound] = cigarette_fall;

        pitches[Category.GOLF_CLUB] = golf_club_pitch;
        sounds[Category.GOLF_CLUB][fall_sound] = golf_club_fall;
        sounds[Category.GOLF_CLUB][wiff_sound] = golf_club_wiff;
        sounds[Category.GOLF_CLUB][punch_sound] = golf_club_punch;
        sounds[Category.GOLF_CLUB][wiff_focus_sound] = golf_club_wiff_focus;
        sounds[Category.GOLF_CLUB][focus_sound] = golf_club_focus;
        sounds[Category.GOLF_CLUB][break_sound] = golf_club_break;
        sounds[Category.GOLF_CLUB][throw_sound] = golf_club_throw;

        // CROWBAR takes the hammer_* clips and hammer_pitch.
        pitches[Category.CROWBAR] = hammer_pitch;
        sounds[Category.CROWBAR][fall_sound] = hammer_fall;
        sounds[Category.CROWBAR][wiff_sound] = hammer_wiff;
        sounds[Category.CROWBAR][punch_sound] = hammer_punch;
        sounds[Category.CROWBAR][wiff_focus_sound] = hammer_wiff_focus;
        sounds[Category.CROWBAR][focus_sound] = hammer_focus;
        sounds[Category.CROWBAR][break_sound] = hammer_break;
        sounds[Category.CROWBAR][throw_sound] = hammer_throw;

        sounds[Category.DECOR_CLOSE][whoosh_sound] = whoosh_close;
        sounds[Category.DECOR_FAR][whoosh_sound] = whoosh_far;

        pitches[Category.DISTRIB] = distrib_pitch;
        sounds[Category.DISTRIB][fall_sound] = distrib_fall;
        sounds[Category.DISTRIB][wiff_sound] = distrib_wiff;
        sounds[Category.DISTRIB][punch_sound] = distrib_punch;
        sounds[Category.DISTRIB][wiff_focus_sound] = distrib_wiff_focus;
        sounds[Category.DISTRIB][focus_sound] = distrib_focus;
        sounds[Category.DISTRIB][break_sound] = distrib_break;
        sounds[Category.DISTRIB][throw_sound] = distrib_throw;

        sounds[Category.DISTRIB_WALL][hit_sound] = distrib_wall_hit;
        sounds[Category.DISTRIB_WALL][break_sound] = distrib_wall_break;

        sounds[Category.DOOR_WINDOW][hit_sound] = window_hit;
        sounds[Category.DOOR_WINDOW][break_sound] = window_break;

        sounds[Category.DUMPSTER][hit_sound] = dumpster_hit;
        sounds[Category.DUMPSTER][break_sound] = dumpster_break;

        pitches[Category.EXTINGUISHER] = extinguisher_pitch;
        sounds[Category.EXTINGUISHER][fall_sound] = extinguisher_fall;
        sounds[Category.EXTINGUISHER][wiff_sound] = extinguisher_wiff;
        sounds[Category.EXTINGUISHER][punch_sound] = extinguisher_punch;
        sounds[Category.EXTINGUISHER][wiff_focus_sound] = extinguisher_wiff_focus;
        sounds[Category.EXTINGUISHER][focus_sound] = extinguisher_focus;
        sounds[Category.EXTINGUISHER][break_sound] = extinguisher_break;
        sounds[Category.EXTINGUISHER][throw_sound] = extinguisher_throw;

        sounds[Category.EXTINGUISHER_WALL][hit_sound] = extinguisher_wall_hit;
        sounds[Category.EXTINGUISHER_WALL][break_sound] = extinguisher_wall_break;

        pitches[Category.FLASHBANG] = flashbang_pitch;
        sounds[Category.FLASHBANG][fall_sound] = flashbang_fall;
        sounds[Category.FLASHBANG][wiff_sound] = flashbang_wiff;
        sounds[Category.FLASHBANG][punch_sound] = flashbang_punch;
        sounds[Category.FLASHBANG][throw_sound] = flashbang_throw;
        sounds[Category.FLASHBANG][break_sound] = flashbang_break;

        sounds[Category.FLESH_WALL][hit_sound] = flesh_wall_hit;
        sounds[Category.FLESH_WALL][break_sound] = flesh_wall_break;

        pitches[Category.GIRDER] = girder_pitch;
        sounds[Category.GIRDER][fall_sound] = girder_fall;
        sounds[Category.GIRDER][wiff_sound] = girder_wiff;
        sounds[Category.GIRDER][punch_sound] = girder_punch;
        sounds[Category.GIRDER][wiff_focus_sound] = girder_wiff_focus;
        sounds[Category.GIRDER][focus_sound] = girder_focus;
        sounds[Category.GIRDER][break_sound] = girder_break;
        sounds[Category.GIRDER][throw_sound] = girder_throw;

        pitches[Category.GLOCK] = gun_pitch;
        sounds[Category.GLOCK][fall_sound] = gun_fall;
        sounds[Category.GLOCK][wiff_sound] = gun_wiff;
        sounds[Category.GLOCK][punch_sound] = gun_punch;
        sounds[Category.GLOCK][shot_sound] = gun_shot;
        sounds[Category.GLOCK][throw_sound] = gun_throw;

        pitches[Category.GRENADE] = grenade_pitch;
        sounds[Category.GRENADE][fall_sound] = grenade_fall;
        sounds[Category.GRENADE][wiff_sound] = grenade_wiff;
        sounds[Category.GRENADE][punch_sound] = grenade_punch;
        sounds[Category.GRENADE][throw_sound] = grenade_throw;
        sounds[Category.GRENADE][break_sound] = grenade_break;

        // HAMMER takes the small_hammer_* clips.
        pitches[Category.HAMMER] = hammer_pitch;
        sounds[Category.HAMMER][fall_sound] = small_hammer_fall;
        sounds[Category.HAMMER][wiff_sound] = small_hammer_wiff;
        sounds[Category.HAMMER][punch_sound] = small_hammer_punch;
        sounds[Category.HAMMER][wiff_focus_sound] = small_hammer_wiff_focus;
        sounds[Category.HAMMER][focus_sound] = small_hammer_focus;
        sounds[Category.HAMMER][break_sound] = small_hammer_break;
        sounds[Category.HAMMER][throw_sound] = small_hammer_throw;

        sounds[Category.HAT][fall_sound] = hat_fall;

        pitches[Category.HEAD] = head_pitch;
        sounds[Category.HEAD][fall_sound] = head_fall;
        sounds[Category.HEAD][wiff_sound] = head_wiff;
        sounds[Category.HEAD][punch_sound] = head_punch;
        sounds[Category.HEAD][wiff_focus_sound] = head_wiff_focus;
        sounds[Category.HEAD][focus_sound] = head_focus;
        sounds[Category.HEAD][break_sound] = head_break;
        sounds[Category.HEAD][throw_sound] = head_throw;

        pitches[Category.HELMET] = helmet_pitch;
        sounds[Category.HELMET][fall_sound] = helmet_fall;
        sounds[Category.HELMET][wiff_sound] = helmet_wiff;
        sounds[Category.HELMET][punch_sound] = helmet_punch;
        sounds[Category.HELMET][wiff_focus_sound] = helmet_wiff_focus;
        sounds[Category.HELMET][focus_sound] = helmet_focus;
        sounds[Category.HELMET][break_sound] = helmet_break;
        sounds[Category.HELMET][throw_sound] = helmet_throw;

        // KALACH reads kalash_pitch, which is spelled differently from its clip fields.
        pitches[Category.KALACH] = kalash_pitch;
        sounds[Category.KALACH][fall_sound] = kalach_fall;
        sounds[Category.KALACH][wiff_sound] = kalach_wiff;
        sounds[Category.KALACH][punch_sound] = kalach_punch;
        sounds[Category.KALACH][shot_sound] = kalach_shot;
        sounds[Category.KALACH][throw_sound] = kalach_throw;

        pitches[Category.KNIFE] = knife_pitch;
        sounds[Category.KNIFE][fall_sound] = knife_fall;
        sounds[Category.KNIFE][wiff_sound] = knife_wiff;
        sounds[Category.KNIFE][stab_sound] = knife_stab;
        sounds[Category.KNIFE][throw_sound] = knife_throw;

        pitches[Category.MALLET] = mallet_pitch;
        sounds[Category.MALLET][fall_sound] = mallet_fall;
        sounds[Category.MALLET][wiff_sound] = mallet_wiff;
        sounds[Category.MALLET][punch_sound] = mallet_punch;
        sounds[Category.MALLET][wiff_focus_sound] = mallet_wiff_focus;
        sounds[Category.MALLET][focus_sound] = mallet_focus;
        sounds[Category.MALLET][break_sound] = mallet_break;
        sounds[Category.MALLET][throw_sound] = mallet_throw;

        pitches[Category.MOLOTOV] = molotov_pitch;
        sounds[Category.MOLOTOV][fall_sound] = molotov_fall;
        sounds[Category.MOLOTOV][wiff_sound] = molotov_wiff;
        sounds[Category.MOLOTOV][punch_sound] = molotov_punch;
        sounds[Category.MOLOTOV][throw_sound] = molotov_throw;
        sounds[Category.MOLOTOV][break_sound] = molotov_break;

        sounds[Category.MOTORCYCLE][run_sound] = motorcycle_run;
        sounds[Category.MOTORCYCLE][hit_sound] = motorcycle_hit;
        sounds[Category.MOTORCYCLE][fall_sound] = motorcycle_fall;
        sounds[Category.MOTORCYCLE][burn_sound] = motorcycle_burn;
        sounds[Category.MOTORCYCLE][explosion_sound] = motorcycle_explode;

        sounds[Category.NEKRO][jump_sound] = nekro_jump;
        sounds[Category.NEKRO][fall_sound] = nekro_fall;
        sounds[Category.NEKRO][fall_hard_sound] = nekro_fall_hard;
        sounds[Category.NEKRO][wiff_dash_sound] = nekro_wiff_dash;
        sounds[Category.NEKRO][attack_sound] = nekro_arm_punch;
        sounds[Category.NEKRO][punch_hard_sound] = nekro_hard_punch;
        sounds[Category.NEKRO][throw_arm_sound] = nekro_throw_arm;
        sounds[Category.NEKRO][force_field_sound] = nekro_force_field;
        sounds[Category.NEKRO][throw_sound] = nekro_throw_syringes;
        sounds[Category.NEKRO][clone_sound] = nekro_clone;
        sounds[Category.NEKRO][die_sound] = nekro_die;

        pitches[Category.POST] = post_pitch;
        sounds[Category.POST][fall_sound] = post_fall;
        sounds[Category.POST][wiff_sound] = post_wiff;
        sounds[Category.POST][punch_sound] = post_punch;
        sounds[Category.POST][wiff_focus_sound] = post_wiff_focus;
        sounds[Category.POST][focus_sound] = post_focus;
        sounds[Category.POST][break_sound] = post_break;
        sounds[Category.POST][throw_sound] = post_throw;

        pitches[Category.RAT] = rat_pitch;
        sounds[Category.RAT][fall_sound] = rat_fall;
        sounds[Category.RAT][wiff_sound] = rat_wiff;
        sounds[Category.RAT][punch_sound] = rat_punch;
        sounds[Category.RAT][wiff_focus_sound] = rat_wiff_focus;
        sounds[Category.RAT][focus_sound] = rat_focus;
        sounds[Category.RAT][break_sound] = rat_break;
        sounds[Category.RAT][throw_sound] = rat_throw;

        pitches[Category.REVOLVER] = revolver_pitch;
        sounds[Category.REVOLVER][fall_sound] = revolver_fall;
        sounds[Category.REVOLVER][wiff_sound] = revolver_wiff;
        sounds[Category.REVOLVER][punch_sound] = revolver_punch;
        sounds[Category.REVOLVER][shot_sound] = revolver_shot;
        sounds[Category.REVOLVER][throw_sound] = revolver_throw;

        pitches[Category.SABRE] = sabre_pitch;
        sounds[Category.SABRE][fall_sound] = sabre_fall;
        sounds[Category.SABRE][wiff_sound] = sabre_wiff;
        sounds[Category.SABRE][punch_sound] = sabre_punch;
        sounds[Category.SABRE][wiff_focus_sound] = sabre_wiff_focus;
        sounds[Category.SABRE][focus_sound] = sabre_focus;
        sounds[Category.SABRE][break_sound] = sabre_break;
        sounds[Category.SABRE][throw_sound] = sabre_throw;

        pitches[Category.SHOTGUN] = shotgun_pitch;
        sounds[Category.SHOTGUN][fall_sound] = shotgun_fall;
        sounds[Category.SHOTGUN][wiff_sound] = shotgun_wiff;
        sounds[Category.SHOTGUN][punch_sound] = shotgun_punch;
        sounds[Category.SHOTGUN][shot_sound] = shotgun_shot;
        sounds[Category.SHOTGUN][throw_sound] = shotgun_throw;

        pitches[Category.SMOKE] = smoke_pitch;
        sounds[Category.SMOKE][fall_sound] = smoke_fall;
        sounds[Category.SMOKE][wiff_sound] = smoke_wiff;
        sounds[Category.SMOKE][punch_sound] = smoke_punch;
        sounds[Category.SMOKE][emit_sound] = smoke_emit;
        sounds[Category.SMOKE][throw_sound] = smoke_throw;
        sounds[Category.SMOKE][break_sound] = smoke_break;

        sounds[Category.SNIPER][hit_sound] = sniper_hit;
        sounds[Category.SNIPER][miss_sound] = sniper_miss;

        pitches[Category.SPOTLIGHT] = spotlight_pitch;
        sounds[Category.SPOTLIGHT][fall_sound] = spotlight_fall;
        sounds[Category.SPOTLIGHT][wiff_sound] = spotlight_wiff;
        sounds[Category.SPOTLIGHT][punch_sound] = spotlight_punch;
        sounds[Category.SPOTLIGHT][wiff_focus_sound] = spotlight_wiff_focus;
        sounds[Category.SPOTLIGHT][focus_sound] = spotlight_focus;
        sounds[Category.SPOTLIGHT][break_sound] = spotlight_break;
        sounds[Category.SPOTLIGHT][throw_sound] = spotlight_throw;

        sounds[Category.STONE_WALL][hit_sound] = stone_wall_hit;
        sounds[Category.STONE_WALL][half_break_sound] = stone_wall_half_break;
        sounds[Category.STONE_WALL][break_sound] = stone_wall_break;

        pitches[Category.STOOL] = stool_pitch;
        sounds[Category.STOOL][fall_sound] = stool_fall;
        sounds[Category.STOOL][wiff_sound] = stool_wiff;
        sounds[Category.STOOL][punch_sound] = stool_punch;
        sounds[Category.STOOL][wiff_focus_sound] = stool_wiff_focus;
        sounds[Category.STOOL][focus_sound] = stool_focus;
        sounds[Category.STOOL][break_sound] = stool_break;
        sounds[Category.STOOL][throw_sound] = stool_throw;

        pitches[Category.SYRINGE] = syringe_pitch;
        sounds[Category.SYRINGE][fall_sound] = syringe_fall;
        sounds[Category.SYRINGE][wiff_sound] = syringe_wiff;
        sounds[Category.SYRINGE][stab_sound] = syringe_stab;
        sounds[Category.SYRINGE][throw_sound] = syringe_throw;
        sounds[Category.SUNGLASSES][fall_sound] = sunglasses_fall;

        pitches[Category.TALKIE] = talkie_pitch;
        sounds[Category.TALKIE][fall_sound] = talkie_fall;
        sounds[Category.TALKIE][wiff_sound] = talkie_wiff;
        sounds[Category.TALKIE][punch_sound] = talkie_punch;
        sounds[Category.TALKIE][wiff_focus_sound] = talkie_wiff_focus;
        sounds[Category.TALKIE][focus_sound] = talkie_focus;
        sounds[Category.TALKIE][break_sound] = talkie_break;
        sounds[Category.TALKIE][throw_sound] = talkie_throw;

        sounds[Category.TASER][fall_sound] = taser_fall;
        sounds[Category.TASER][wiff_sound] = taser_wiff;
        sounds[Category.TASER][stab_start_sound] = taser_stab_start;
        sounds[Category.TASER][stab_sound] = taser_stab;
        sounds[Category.TASER][stab_end_sound] = taser_stab_end;
        sounds[Category.TASER][punch_sound] = taser_punch;
        sounds[Category.TASER][break_sound] = taser_break;
        sounds[Category.TASER][throw_sound] = taser_throw;

        pitches[Category.TEAR_GAS] = tear_gas_pitch;
        sounds[Category.TEAR_GAS][fall_sound] = tear_gas_fall;
        sounds[Category.TEAR_GAS][wiff_sound] = tear_gas_wiff;
        sounds[Category.TEAR_GAS][punch_sound] = tear_gas_punch;
        sounds[Category.TEAR_GAS][emit_sound] = tear_gas_emit;
        sounds[Category.TEAR_GAS][throw_sound] = tear_gas_throw;
        sounds[Category.TEAR_GAS][break_sound] = tear_gas_break;

        sounds[Category.THUNDER][thunder_sound] = thunder;

        sounds[Category.TILE_WALL][hit_sound] = tile_wall_hit;
        sounds[Category.TILE_WALL][break_sound] = tile_wall_break;

        pitches[Category.TOILET] = toilet_pitch;
        sounds[Category.TOILET][fall_sound] = toilet_fall;
        sounds[Category.TOILET][wiff_sound] = toilet_wiff;
        sounds[Category.TOILET][punch_sound] = toilet_punch;
        sounds[Category.TOILET][wiff_focus_sound] = toilet_wiff_focus;
        sounds[Category.TOILET][focus_sound] = toilet_focus;
        sounds[Category.TOILET][break_sound] = toilet_break;
        sounds[Category.TOILET][throw_sound] = toilet_throw;

        pitches[Category.TOILET_PAPER] = toilet_paper_pitch;
        sounds[Category.TOILET_PAPER][fall_sound] = toilet_paper_fall;
        sounds[Category.TOILET_PAPER][wiff_sound] = toilet_paper_wiff;
        sounds[Category.TOILET_PAPER][punch_sound] = toilet_paper_punch;
        sounds[Category.TOILET_PAPER][wiff_focus_sound] = toilet_paper_wiff_focus;
        sounds[Category.TOILET_PAPER][focus_sound] = toilet_paper_focus;
        sounds[Category.TOILET_PAPER][break_sound] = toilet_paper_break;
        sounds[Category.TOILET_PAPER][throw_sound] = toilet_paper_throw;

        sounds[Category.TURD][fall_sound] = turd_fall;
        sounds[Category.TURD][punch_sound] = turd_punch;
        sounds[Category.TURD][throw_sound] = turd_throw;

        // Default snapshot
        ChangeSnapshot(SnapshotType.DEFAULT);
    }

    /// <summary>
    /// Returns one clip for a category and key, chosen by TakeRandom; old is passed through so a
    /// clip whose GetHashCode equals it is avoided. If the key is not found or its array is empty,
    /// CHARACTER_SUIT, PIG, DOG and NEKRO try CHARACTER. Otherwise a warning is logged and null is
    /// returned, so callers must handle null.
    /// </summary>
    public AudioClip GetSound(Category category, string name, int old)
    {
        Dictionary<string, AudioClip[]> category_dict;

        if (sounds.TryGetValue(category, out category_dict))
        {
            AudioClip[] sound;

            // A key whose array is empty counts as missing, which keeps TakeRandom from indexing
            // an empty array.
            if (category_dict.TryGetValue(name, out sound) && sounds[category][name].Length > 0)
            {
                return TakeRandom(sounds[category][name], old);
            }
            else if (category == Category.CHARACTER_SUIT || category == Category.PIG || category == Category.DOG || category == Category.NEKRO)
            {
                // Only one level of fallback: the recursive call uses CHARACTER, which is not in
                // the fallback list, so it cannot loop. GetSound(PIG, "Punch", h) finds no Punch
                // in PIG and returns a random CHARACTER punch clip.
                return GetSound(Category.CHARACTER, name, old);
            }
            else
            {
                // Reached for a key absent from a category with no fallback, such as asking MENU
                // for Walk.
                Debug.LogWarning("Sound missing : " + name + " of category " + category.ToString());
            }
        }
        else
        {
            // Before Start the outer table is empty, so every call made then ends here.
            Debug.LogWarning("Category missing : " + category.ToString());
        }

        return null;
    }

    /// <summary>
    /// Returns the category's pitch factor from pitches, or 1 for categories with no entry, such as
    /// CHARACTER, CHAINSAW or TASER.
    /// </summary>
    public float GetPitch(Category category)
    {
        float pitch = 1f;

        // On a miss, TryGetValue sets pitch to 0 and overwrites the 1f above, which is why the
        // else branch returns 1 explicitly.
        if (pitches.TryGetValue(category, out pitch))
        {
            return pitch;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Draws a pitch value from the range stored for a category and key, or returns 0 when none is
    /// stored.
    /// </summary>
    public float GetRandomPitch(Category category, string name)
    {
        Dictionary<string, Vector2> category_dict;

        if (random_pitches.TryGetValue(category, out category_dict))
        {
            Vector2 category_pitch = Vector2.zero;

            if (category_dict.TryGetValue(name, out category_pitch))
            {
                // Unity's float Random.Range includes both ends. With punch_random_pitch = (-0.1,
                // 0.1) the result lies between -0.1 and 0.1; a range left at (0, 0) always gives
                // 0.
                return Random.Range(category_pitch.x, category_pitch.y);
            }
        }

        // Same result as a zero range, so callers cannot tell a missing entry from one left at
        // zero.
        return 0;
    }

    /// <summary>
    /// Chooses the mixer group for a sound. Special cases are tested in a fixed order and the first
    /// match wins. Otherwise a group is chosen from the character name and hit_group.
    /// </summary>
    public AudioMixerGroup GetMixerGroup(string sound, Category category, Character.Name char_name, bool hit_group = false)
    {
        // Fatality names are checked first, so they win over every category rule below, the boss
        // ones included.
        if (sound == fatality_sergei_sound)
        {
            return mixer_fatality_sergei;
        }
        else if (sound == fatality_ivan_sound)
        {
            return mixer_fatality_ivan;
        }
        else if (sound == fatality_natasha_sound)
        {
            return mixer_fatality_natasha;
        }
        else if (sound == fatality_boris_sound)
        {
            return mixer_fatality_boris;
        }
        else if (category == Category.BOSS_WALL || category == Category.BOSS_LEG || category == Category.NEKRO)
        {
            // All sounds of these boss categories share one group, whatever hit_group or the
            // character name.
            return mixer_npc_delirium;
        }
        else if (sound == stab_sound && (category == Category.CHAINSAW || category == Category.TASER))
        {
            // Only the Stab key of CHAINSAW and TASER is forced to mixer_sfx. Their StabStart and
            // StabEnd take the character-based choice below.
            return mixer_sfx;
        }
        else if (category == Category.FLESH_WALL)
        {
            return mixer_sfx;
        }
        else if (category == Category.HELICOPTER)
        {
            return mixer_outisde_window;
        }
        else if (category == Category.FLASHBANG && sound == break_sound)
        {
            // Only the flashbang's Break sound goes to this group; its other sounds take the
            // normal path.
            return mixer_sfx_options;
        }

        // This default is kept when char_name matches none of the cases below.
        AudioMixerGroup mixer_group = hit_group ? mixer_hits : mixer_sfx;

        // GetMixerGroup(punch_sound, Category.BASEBALL_BAT, Character.Name.IVAN, true) passes
        // every check above and returns mixer_hits_ivan; the same call with false returns
        // mixer_ivan.
        switch (char_name)
        {
            case Character.Name.SERGEI:
                mixer_group = hit_group ? mixer_hits_sergei : mixer_sergei;
                break;
            case Character.Name.IVAN:
                mixer_group = hit_group ? mixer_hits_ivan : mixer_ivan;
                break;
            case Character.Name.NATASHA:
                mixer_group = hit_group ? mixer_hits_natasha : mixer_natasha;
                break;
            case Character.Name.BORIS:
                mixer_group = hit_group ? mixer_hits_boris : mixer_boris;
                break;
            case Character.Name.IA_DEFAULT:
                mixer_group = hit_group ? mixer_hits_npc_default : mixer_npc_default;
                break;
            case Character.Name.IA_LIGHT:
                mixer_group = hit_group ? mixer_hits_npc_light : mixer_npc_light;
                break;
            case Character.Name.IA_STRONG:
                mixer_group = hit_group ? mixer_hits_npc_strong : mixer_npc_strong;
                break;
        }

        return mixer_group;
    }

    /// <summary>
    /// Switches the global mixer snapshot and records the request in last_snapshot. FLASHBANG is
    /// temporary and returns to default by itself; CRISIS and the NEKRO parts stay until another
    /// call.
    /// </summary>
    public void ChangeSnapshot(SnapshotType snapshot = SnapshotType.DEFAULT)
    {
        switch(snapshot)
        {
            case SnapshotType.FLASHBANG:
                // Stopping the pending return restarts the flashbang timer. With duration 2,
                // flashbangs at 0 s and 1.5 s start the fade back at 3.5 s instead of 2 s.
                if (snapshot_coroutine != null)
                {
                    StopCoroutine(snapshot_coroutine);
                }
                snapshot_flashbang.TransitionTo(snapshot_flashbang_transition_in);
                // The wait starts together with the fade-in, so snapshot_flashbang_duration
                // includes snapshot_flashbang_transition_in.
                snapshot_coroutine = StartCoroutine(WaitAndChangeSnapshot(snapshot_default, snapshot_flashbang_duration));

                break;
            case SnapshotType.CRISIS:
                // CRISIS has no timer. It lasts until a default-branch request, which then fades
                // out over snapshot_crisis_transition_out.
                snapshot_crisis.TransitionTo(snapshot_crisis_transition_in);
                break;
            case SnapshotType.NEKRO_PART_2:
                snapshot_nekro2.TransitionTo(0.01f);
                break;
            case SnapshotType.NEKRO_PART_3:
                snapshot_nekro3.TransitionTo(0.01f);
                break;
            case SnapshotType.NEKRO_PART_4:
                snapshot_nekro4.TransitionTo(0.01f);
                break;
            default:
                // last_snapshot still holds the previous request here, because it is updated only
                // after the switch.
                if (last_snapshot == SnapshotType.CRISIS)
                {
                    snapshot_default.TransitionTo(snapshot_crisis_transition_out);
                }
                else
                {
                    snapshot_default.TransitionTo(0.01f);
                }
                break;
        }

        // Set to the requested type, FLASHBANG included; the coroutine's later return to default
        // does not change it.
        last_snapshot = snapshot;
    }

    /// <summary>
    /// Coroutine behind the flashbang: waits, fades to adms over snapshot_flashbang_transition_out
    /// whatever snapshot it is given, then clears snapshot_coroutine.
    /// </summary>
    IEnumerator WaitAndChangeSnapshot(AudioMixerSnapshot adms, float seconds)
    {
        // WaitForSeconds counts scaled time, so while Time.timeScale is 0 the return to default
        // does not happen.
        yield return new WaitForSeconds(seconds);

        adms.TransitionTo(snapshot_flashbang_transition_out);

        // Clearing the handle lets the next flashbang skip StopCoroutine.
        snapshot_coroutine = null;
    }

    /// <summary>
    /// Moves the window mixer to open1, open2 or open3 for index 1, 2 or 3 over 0.01 seconds. Any
    /// other index does nothing.
    /// </summary>
    public void ChangeWindowSnapshot(int index)
    {
        // Weights {0, 1} give the second snapshot of each pair full weight, so the result equals
        // that snapshot alone: index 2 ends on snapshot_window_open2.
        float[] weights = new float[] { 0.0f, 1.0f };

        switch(index)
        {
            case 1:
                mixer_outisde_window.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot_window_closed, snapshot_window_open1 }, weights, 0.01f);
                break;
            case 2:
                mixer_outisde_window.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot_window_open1, snapshot_window_open2 }, weights, 0.01f);
                break;
            case 3:
                mixer_outisde_window.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot_window_open2, snapshot_window_open3 }, weights, 0.01f);
                break;
        }
    }

    /// <summary>
    /// Returns both the global and the window mixer to their base state: default through
    /// ChangeSnapshot, and window closed over 0.1 seconds.
    /// </summary>
    public void ResetSnapshots()
    {
        ChangeSnapshot(SnapshotType.DEFAULT);

        snapshot_window_closed.TransitionTo(0.1f);
    }

    /// <summary>
    /// Resets only the global snapshot and leaves the window mixer as it is.
    /// </summary>
    public void ResetSnapshot()
    {
        ChangeSnapshot(SnapshotType.DEFAULT);
    }

    /// <summary>
    /// Moves one character's plain and hits mixers fully to berserk, or back to default when
    /// reverse is true, using the berserk transition times. Names other than the four player
    /// characters do nothing.
    /// </summary>
    public void ChangeMixerSnapshot(Character.Name char_name, bool reverse = false)
    {
        // The weight arrays follow the snapshot order {default, berserk}: weights_in puts all
        // weight on berserk, weights_out all on default.
        float[] weights_in = new float[] { 0.0f, 1.0f };
        float[] weights_out = new float[] { 1.0f, 0.0f };

        switch (char_name)
        {
            case Character.Name.SERGEI:
                // The plain and hits mixers get the same weights and time, so both reach the same
                // side together.
                mixer_sergei.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot_sergei_default, snapshot_sergei_berserk }, reverse ? weights_out : weights_in, reverse ? snapshot_berserk_transition_out : snapshot_berserk_transition_in);
                mixer_hits_sergei.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot_hits_sergei_default, snapshot_hits_sergei_berserk }, reverse ? weights_out : weights_in, reverse ? snapshot_berserk_transition_out : snapshot_berserk_transition_in);
                break;
            case Character.Name.IVAN:
                mixer_ivan.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot_ivan_default, snapshot_ivan_berserk }, reverse ? weights_out : weights_in, reverse ? snapshot_berserk_transition_out : snapshot_berserk_transition_in);
                mixer_hits_ivan.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot_hits_ivan_default, snapshot_hits_ivan_berserk }, reverse ? weights_out : weights_in, reverse ? snapshot_berserk_transition_out : snapshot_berserk_transition_in);
                break;
            case Character.Name.NATASHA:
                mixer_natasha.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot_natasha_default, snapshot_natasha_berserk }, reverse ? weights_out : weights_in, reverse ? snapshot_berserk_transition_out : snapshot_berserk_transition_in);
                mixer_hits_natasha.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot_hits_natasha_default, snapshot_hits_natasha_berserk }, reverse ? weights_out : weights_in, reverse ? snapshot_berserk_transition_out : snapshot_berserk_transition_in);
                break;
            case Character.Name.BORIS:
                mixer_boris.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot_boris_default, snapshot_boris_berserk }, reverse ? weights_out : weights_in, reverse ? snapshot_berserk_transition_out : snapshot_berserk_transition_in);
                mixer_hits_boris.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot_hits_boris_default, snapshot_hits_boris_berserk }, reverse ? weights_out : weights_in, reverse ? snapshot_berserk_transition_out : snapshot_berserk_transition_in);
                break;
        }
    }

    /// <summary>
    /// Writes fixed values to the three exposed music parameters, and Resume restores the values
    /// read in Start. It does not touch snapshots, and ChangeSnapshot(PAUSE) does not call it.
    /// </summary>
    public void Pause()
    {
        mixer_master.audioMixer.SetFloat("musicEQgain", 0.7f);
        mixer_master.audioMixer.SetFloat("musicLPfrequency", 982);
        mixer_master.audioMixer.SetFloat("musicLPresonance", 1.41f);
    }

    /// <summary>
    /// Writes back the parameter values captured in Start. Before Start has run, these fields still
    /// hold their inspector values.
    /// </summary>
    public void Resume()
    {
        mixer_master.audioMixer.SetFloat("musicEQgain", default_music_eq_gain);
        mixer_master.audioMixer.SetFloat("musicLPfrequency", default_music_lp_frequency);
        mixer_master.audioMixer.SetFloat("musicLPresonance", default_music_lp_resonance);
    }

    /// <summary>
    /// Picks a random clip, trying up to ten draws to avoid the clip whose GetHashCode equals old.
    /// A one-clip array skips the loop and returns element 0. An empty array must not be passed,
    /// which GetSound's length check ensures.
    /// </summary>
    AudioClip TakeRandom(AudioClip[] sounds, int old)
    {
        AudioClip sound = null;

        if (sounds.Length > 1)
        {
            // Ten draws bound the retries. With 3 clips and old matching one of them, each draw
            // repeats it with chance 1/3, so all ten repeat with chance 1/59049; the repeated clip
            // is then returned anyway.
            for (int i = 0; i < 10; i++)
            {
                // The integer Random.Range excludes its upper end, so with Length 3 the index is
                // 0, 1 or 2.
                int random = Random.Range(0, sounds.Length);

                sound = sounds[random];

                if (sound.GetHashCode() != old)
                {
                    break;
                }
                else
                {
                    sound = sounds[random];
                }
            }
        }

        // With one clip the loop is skipped and sound is still null here, so element 0 is
        // returned.
        if (sound == null)
        {
            sound = sounds[0];
        }

        return sound;
    }

    /// <summary>
    /// Stops any pending flashbang return coroutine of this component when the application quits.
    /// </summary>
    private void OnApplicationQuit()
    {
        StopAllCoroutines();
    }
}
