/*
 * Persistent singleton that holds the game's global settings, save data, unlock lists, stats and
 * achievements, and drives the music source, mixer volumes, timer HUD, survival gauge and
 * achievement popup. Settings live in static fields that LoadData fills from a SaveData and
 * SaveData() writes back; the static `data` field is only assigned lazily in Launch, so the
 * unlock, save and language methods need a Launch call first. Gameplay code flips mode flags
 * (berserk, fatality, delirium, death…) and Update turns them into pitch, volume and filter
 * changes every frame. Pause and Resume arm 1→0 countdowns that UpdateVolume maps onto mixer
 * levels.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awake keeps only the first instance; every later copy destroys its own GameObject, so the
/// instance members below belong to that single survivor.
/// </summary>
public class Toolbox : MonoBehaviour {

    public delegate void ShowHintsSettingChangedEventHandler(bool show_hints);
    /// <summary>
    /// Raised by the show_hints setter on every assignment, even when the value is unchanged,
    /// including the one in LoadData.
    /// </summary>
    public static event ShowHintsSettingChangedEventHandler ShowHintsSettingChangedEvent;

    public delegate void LeaderboardDataChangedEventHandler(Leaderboard leaderboard);
    /// <summary>
    /// Raised only through LeaderboardDataChanged, which other code calls once a leaderboard's data
    /// has been filled in.
    /// </summary>
    public static event LeaderboardDataChangedEventHandler LeaderboardDataChangedEvent;

    public delegate void PlatformOnlineStatusChangedEventHandler();
    /// <summary>
    /// Relays the platform manager's online-status event to listeners that don't hold a reference
    /// to it; subscribed in Awake.
    /// </summary>
    public static event PlatformOnlineStatusChangedEventHandler PlatformOnlineStatusChangedEvent;

    // Global functions

    public static bool debug = false;
    /// <summary>
    /// Set to true at the end of LoadData, after settings, stats and achievements have been built.
    /// </summary>
    public static bool data_loaded = false;
    /// <summary>
    /// Copied into the save file by SaveData() on every save.
    /// </summary>
    public static string version = "1.0.4";

    // Save data

    private static SaveData data;

    /// <summary>
    /// GetDifficultyString maps 1, 2 and 3 to EASY, NORMAL and HARD; any other value yields an
    /// empty string.
    /// </summary>
    public static int difficulty = 2;

    public static bool fullscreen = true;
    /// <summary>
    /// Start overwrites width and height with the primary display's system size, and LoadData then
    /// replaces them with the saved values.
    /// </summary>
    public static int width = 1920;
    public static int height = 1080;

    public static float music_volume = 1f;
    /// <summary>
    /// Volumes are 0–1 factors; UpdateVolume turns them into mixer decibels on a log scale, and
    /// SaveData() rounds them to one decimal.
    /// </summary>
    public static float sound_volume = 0.9f;

    public static bool friendly_fire = false;

    /// <summary>
    /// Copied to and from the save file only; nothing else in this class reads it.
    /// </summary>
    public static int gamma = 100;

    public static bool display_crt = false;

    public static CameraShake.ShakeForce shake_force = CameraShake.ShakeForce.DEFAULT;

    public static bool rumble = true;

    /// <summary>
    /// Backing field for show_hints; the setter stores the value and then notifies subscribers.
    /// </summary>
    private static bool m_show_hints = true;
    public static bool show_hints {
        get { 
            return m_show_hints; 
        }
        set { 
            m_show_hints = value;

            if (ShowHintsSettingChangedEvent != null) {
                ShowHintsSettingChangedEvent(m_show_hints);
            }

        }
    }

    // Stats and achievements

    private static GameStats stats;
    /// <summary>
    /// Both built by LoadData from the saved dictionaries, so the stat and achievement wrappers
    /// below need LoadData to have run.
    /// </summary>
    private static GameAchievements achievements;

    /// <summary>
    /// Cache of leaderboards by id, filled by GetOrCreateLeaderboard; Update resets any entry whose
    /// TimeSinceLastReset exceeds leaderboard_reset_duration.
    /// </summary>
    private static Dictionary<string, Leaderboard> leaderboards = new Dictionary<string, Leaderboard>();

    /// <summary>
    /// FIFO of achievements waiting for the popup; Update shows the head, and it is removed once
    /// the animator reaches its "Hidden" state.
    /// </summary>
    private static List<GameAchievements.AchievementType> achievements_queue = new List<GameAchievements.AchievementType>();
    /// <summary>
    /// True while the queue head is on screen, so a second popup never starts until the first has
    /// hidden.
    /// </summary>
    private static bool achievement_displayed = false;

    /// <summary>
    /// SwitchResolution clears this so the next ResizeScreen call is skipped once and sets it back
    /// to true, which stops the window resize caused by SwitchResolution from being handled again.
    /// </summary>
    public static bool can_change_resolution = true;
    /// <summary>
    /// Position in the resolutions list counted in half-steps: an even value 2*i means exactly
    /// entry i, and an odd value means between entry (i-1)/2 and the next one. For example, 11 sits
    /// between 1280*720 and 1366*768, and -1 means below the first entry.
    /// </summary>
    public static int resolution_index = -1;
    /// <summary>
    /// Must stay sorted by ascending width, because CheckResolution and ResizeScreen stop scanning
    /// at the first entry wider than the screen.
    /// </summary>
    public static string[] resolutions = new string[] { "640*360",
                                                           "768*432",
                                                           "896*504",
                                                           "1024*576",
                                                           "1152*648",
                                                           "1280*720",
                                                           "1366*768",
                                                           "1408*792",
                                                           "1600*900",
                                                           "1920*1080",
                                                           "2048*1152",
                                                           "2560*1440",
                                                           "2880*1620",
                                                           "3200*1800",
                                                           "3840*2160" };

    public static Language language;
    public static Iconbank icon_bank;

    // Sources

    public static GameObject soundbank;

    // Device manager

    private static PlatformManager platformManager;

    // Static class members

    public static Toolbox Instance;

    /// <summary>
    /// Fade rates in volume units per second: fading in to 0.8 takes 0.8 / 0.25 = 3.2 s, and fading
    /// out from 1.0 takes 1 s, or 5 s when the game manager forces the next level (×0.2).
    /// </summary>
    private float music_start_transition_speed = 0.25f;
    private float music_end_transition_speed = 1f;

    public PauseMenu pause_menu;

    public Text timer_minute_text;
    public Text timer_points_text;
    public Text timer_seconde_text;

    public AudioSource achievement_source;
    public Animator achievement_animator;
    public Text achievement_unlocked;
    public Image achievement_image;
    public Text achievement_title;

    public CanvasGroup survival_group;
    public Image survival_gauge;
    public RectTransform survival_mask;
    public Text survival_wave;

    [HideInInspector] public AudioSource audio_source;
    /// <summary>
    /// Target music volume recorded by LaunchMusic and DoLaunchMusic; the fades, the delirium
    /// restore and the Level 1-3 attenuation all aim at it.
    /// </summary>
    private float current_music_volume;
    /// <summary>
    /// 1 means fading in, -1 means fading out, and 0 means idle. It takes priority over
    /// delirium_mode in Update's else-if chain.
    /// </summary>
    private int music_transition = 0;

    private AudioLowPassFilter filter;

    private bool berserk_mode = false;
    private bool fatality_mode = false;
    private bool event_mode = false;
    private bool player_death_mode = false;
    /// <summary>
    /// Uses the same 1 / -1 / 0 convention as music_transition. Update only clears it after the -1
    /// restore completes, and it stays at 1 until EndDelirium is called.
    /// </summary>
    private int delirium_mode = 0;
    private bool player_special_move = false;
    private bool boss_death = false;

    /// <summary>
    /// Cutoff saved by ActiveBerserk for EndBerserk to restore; 0 means "re-derive the filter from
    /// the scene" instead.
    /// </summary>
    private float saved_frequency = -1;

    /// <summary>
    /// Countdowns that Pause and Resume set to 1. Update decrements them, and UpdateVolume uses
    /// them as the progress of the mixer fade.
    /// </summary>
    private static float pause_delay = 0f, resume_delay = 0f;

    /// <summary>
    /// Accumulated play time in GameManager.delta units, reset by Launch on survival runs or a
    /// level's first scene.
    /// </summary>
    [HideInInspector] public float game_time;
    /// <summary>
    /// Latched by SetTextsActivation(force_hide: true); nothing in this class clears it, so
    /// afterwards UpdateGame never re-shows the timer.
    /// </summary>
    private bool timer_force_hide = false;

    private const float leaderboard_reset_duration = 600.0f;

    /// <summary>
    /// Scene name last passed to Launch; several checks below read GameManager.current_scene
    /// instead, so the two can differ briefly during a transition.
    /// </summary>
    private string current_scene = string.Empty;

    void Awake() {

        // Singleton guard; the early return keeps a duplicate from touching the audio source or
        // re-subscribing to the platform manager.
        if (Instance == null) {
            Instance = this;
        } else if (Instance != this) {
            Destroy(gameObject);
            return;
        }

        audio_source = GetComponent<AudioSource>();
        // Keeps music audible when AudioListener.pause is set by the pause fade; the volume starts
        // at 0 so the first LaunchMusic can fade it in.
        audio_source.ignoreListenerPause = true;
        audio_source.volume = 0;

        filter = GetComponent<AudioLowPassFilter>();

        if (GetComponent<PlatformManager>() == null) {
            // The platform manager is added only when one of these native platform library files
            // is present next to the executable; otherwise platformManager stays null and every
            // online call below becomes a no-op.
            if (System.IO.File.Exists("steam_api.dll") || System.IO.File.Exists("steam_api64.dll") || System.IO.File.Exists("CSteamworks.bundle") || System.IO.File.Exists("libsteam_api.so") || System.IO.File.Exists("libsteam_api.dylib")) {
                gameObject.AddComponent<PlatformManager>();
            }
        }
        platformManager = GetComponent<PlatformManager>();
        if (platformManager != null) {
            platformManager.OnlineStatusChangedEvent += OnPlatformOnlineStatusChanged;
        }

        icon_bank = GetComponent<Iconbank>();

        // The soundbank is static and survives scene loads, so only the first Awake creates it: it
        // reuses an existing "_Soundbank" object or instantiates the prefab from Resources. The
        // name is set so that later Find calls locate the instance.
        if (soundbank == null) {

            soundbank = GameObject.Find("_Soundbank");

            if (soundbank == null) {
                soundbank = Instantiate(Resources.Load("Soundbank", typeof(GameObject)) as GameObject);
                soundbank.name = "_Soundbank";
            }

            DontDestroyOnLoad(soundbank);

        }

        Cursor.visible = debug;

    }

    private void OnDestroy() {
        if (platformManager != null) {
            platformManager.OnlineStatusChangedEvent -= OnPlatformOnlineStatusChanged;
        }
    }

    void Start() {

        width = Display.displays[0].systemWidth;
        height = Display.displays[0].systemHeight;

        // Hides the timer until Launch or UpdateGame decides that the scene should show it.
        SetTextsActivation(false);

        AudioListener.pause = false;

    }

    void Update() {

        // Wipes progress: F12 alone in debug builds, or Ctrl+Space+F12 in any build. The wipe
        // rebuilds the unlock lists with their starting entries and saves, so `data` must already
        // be loaded by Launch.
        if ((debug && Input.GetKeyDown(KeyCode.F12)) || (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.Space) && Input.GetKeyDown(KeyCode.F12))) {

            PlayerPrefs.DeleteAll();
            GameAchievements.achievements = new Dictionary<GameAchievements.AchievementType, bool>();
            data.achievements = GameAchievements.achievements;
            data.unlocked_levels = new List<int>() { 0, 1 };
            data.unlocked_versus_levels = new List<int>() { 0 };
            data.unlocked_arena_levels = new List<int>() { 0 };
            data.unlocked_syringues = new List<Syringue.Type> { Syringue.Type.KREMLIN_COLONEL };
            SaveData();
        }

        // Uses the game manager's delta when it is nonzero and falls back to Time.deltaTime
        // otherwise.
        float dt = (GameManager.delta == 0f) ? Time.deltaTime : GameManager.delta;

        // Transition de volume de la musique

        if (music_transition == 1) {

            audio_source.volume += dt * music_start_transition_speed;

            if (audio_source.volume >= current_music_volume) {
                audio_source.volume = current_music_volume;
                music_transition = 0;
            }

        } else if (music_transition == -1) {

            audio_source.volume -= dt * (GameManager.current_game_manager.force_next_level ? 0.2f : 1f) * music_end_transition_speed;

            if (audio_source.volume <= 0) {
                audio_source.volume = 0;
                music_transition = 0;
            }

        // Delirium

        } else if (delirium_mode == 1) {

            // While delirium is active, the music drains at 1 volume unit per second (0.3 per
            // second in Level 1-1) and is held at 0 until EndDelirium switches to the restore
            // branch.
            if (audio_source.volume > 0) {

                if (GameManager.current_scene == "Level 1-1") {
                    audio_source.volume -= dt * 0.3f;
                } else {
                    audio_source.volume -= dt;
                }

                if (audio_source.volume < 0) {
                    audio_source.volume = 0;
                }

            }

        } else if (delirium_mode == -1) {

            if (audio_source.volume < current_music_volume) {

                audio_source.volume += dt;

                if (audio_source.volume >= current_music_volume) {
                    audio_source.volume = current_music_volume;
                    delirium_mode = 0;
                }

            }

        }

        // Gestion des effets de pitch

        if (fatality_mode || boss_death || player_special_move || event_mode || player_death_mode) {

            float pitch = Global.min_pitch;

            if (audio_source.pitch > pitch) {

                audio_source.pitch -= dt;

                if (audio_source.pitch <= pitch) {

                    if (filter != null) {
                        filter.cutoffFrequency = 2000;
                    }

                    audio_source.pitch = pitch;
                }

            }

        } else if (berserk_mode && GameManager.current_scene != "Level 5-3") {

            float pitch = Global.max_pitch;

            if (audio_source.pitch < pitch) {

                audio_source.pitch += dt;

                if (audio_source.pitch >= pitch) {

                    if (filter != null) {
                        filter.cutoffFrequency = 2000;
                    }

                    audio_source.pitch = pitch;
                }

            }

        } else if (audio_source.pitch > 1) {

            audio_source.pitch -= dt;

            if (audio_source.pitch <= 1) {
                audio_source.pitch = 1;
            }

        } else if (audio_source.pitch < 1) {

            audio_source.pitch += dt;

            if (audio_source.pitch >= 1) {
                audio_source.pitch = 1;
            }

        }

        // Achievements

        if (GameManager.current_scene != "Level 1-Intro") {

            // Popups are held back during Level 1-Intro; the queue keeps growing and is shown
            // later. Titles come from "TROPHY_<type>" language keys with accents stripped.
            if (!achievement_displayed && achievements_queue.Count > 0) {

                achievement_displayed = true;

                achievement_source.Stop();
                achievement_source.Play();
                achievement_animator.Play("Show");

                achievement_unlocked.text = RemoveDiacritics(language.GetData("ACHIEVEMENT_UNLOCKED").ToUpper());
                achievement_title.text = RemoveDiacritics(language.GetData("TROPHY_" + achievements_queue[0].ToString()).ToUpper());

                achievement_image.sprite = icon_bank.GetIcon(achievements_queue[0].ToString(), Iconbank.Category.TROPHY, 1);

            }

            else if (achievement_displayed) {

                // The head is only dequeued after the "Show" animation has played out to "Hidden",
                // which paces one popup at a time.
                if (achievement_animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden")) {
                    achievements_queue.RemoveAt(0);
                    achievement_displayed = false;
                }

            }

        }

        // Pause/resume

        if (pause_delay > 0) {

            // The pause fade runs on unscaled time so it keeps progressing whatever Time.timeScale
            // is. When it reaches 0 the listener is paused, except for music, which ignores
            // listener pause.
            pause_delay -= Time.unscaledDeltaTime * AudioManager.pause_fade_speed;

            if (pause_delay <= 0) {
                pause_delay = 0;
                AudioListener.pause = true;
            }

            UpdateVolume();

        } else if (resume_delay > 0) {

            // The resume fade uses the same dt as the rest of Update; each step re-applies the
            // mixer levels through UpdateVolume.
            resume_delay -= dt * AudioManager.pause_fade_speed;

            if (resume_delay <= 0) {
                resume_delay = 0;
            }

            UpdateVolume();

        }

        // Leaderboard reset

        foreach (var leaderboard in leaderboards.Values) {
            // A leaderboard is reset once its TimeSinceLastReset passes 600.
            if (leaderboard.TimeSinceLastReset > leaderboard_reset_duration) {
                leaderboard.Reset();
            }
        }

    }

    /// <summary>
    /// Called each frame by gameplay code with the remaining distance to the level end. It shows or
    /// hides the timer, advances game_time, and drives the distance-based music volume and filter
    /// effects.
    /// </summary>
    public void UpdateGame(float end_distance) {

        // Display timer

        if (GameManager.IsStartAnimationActive() && timer_minute_text.enabled) {
            SetTextsActivation(false);
        } else if (!GameManager.IsStartAnimationActive() && !GameManager.boss_death && !timer_minute_text.enabled && !timer_force_hide && GameManager.current_scene != "Menu" && GameManager.current_scene != "Level 1-Intro" && GameManager.current_scene != "Level 7-4" && GameManager.current_scene != "Level 8-6" && !GameManager.scene_transition) {
            SetTextsActivation(true);
        }

        // Update timer

        if (!GameManager.IsStartAnimation() && !GameManager.IsPlayerWaiting()) {

            // Time is frozen while delirium plays, except in Level 8-5.
            if (!Delirium.delirium_playing || GameManager.current_scene == "Level 8-5") {

                if (!GameManager.scene_transition && current_scene != "Level 1-Intro" && current_scene != "Level 7-4" && current_scene != "Level 8-6") {
                    game_time += GameManager.delta;
                }

            }

        }

        // Convert timer into strings

        int minute = Mathf.FloorToInt(game_time / 60);
        // For example, game_time 125.7 gives minute 2 and seconde 125 − 120 = 5, displayed as "02"
        // and "05".
        int seconde = Mathf.FloorToInt(game_time) - (60 * minute);

        timer_minute_text.text = ((minute < 10) ? "0" : string.Empty) + minute;
        timer_seconde_text.text = ((seconde < 10) ? "0" : string.Empty) + seconde;

        // Level 1-3

        if (current_scene == "Level 1-3") {

            // The music fades out as the end approaches: with a target of 0.8 and end_distance 75,
            // the volume becomes 0.8 − 75/150 = 0.3.
            audio_source.volume = current_music_volume - ((end_distance > 0) ? (end_distance / 150f) : 0.0f);

        }

        // Audio filter

        if (!berserk_mode && filter != null && filter.enabled && !GameManager.scene_transition) {

            // Berserk owns the cutoff while active, so these scene effects only apply outside it.
            // In Level 5-1 the cutoff is 1000 − 8 × end_distance (50 → 600), clamped to 0 from 125
            // onward.
            if (current_scene == "Level 5-1") {

                float frequency = 1000 - (end_distance * 8f);

                if (frequency < 0) {
                    frequency = 0.0f;
                }

                filter.cutoffFrequency = frequency;

            } else if (current_scene == "Level 5-2") {
                // In Level 5-2, CheckFilter leaves the filter as it was, so it is switched off
                // here on the first frame this branch runs.
                ResetFilter();
            }

        }

    }

    /// <summary>
    /// Called when a scene starts, before its music. It restores full mixer levels, hides the HUD,
    /// resets per-scene state, and loads the save file on first use. A checkpoint above 0 means
    /// resuming, so the timer and achievement variables are kept.
    /// </summary>
    public void Launch(string scene, int checkpoint = -1) {

        AudioListener.volume = 1;

        if (GetComponent<Canvas>() != null) {
            GetComponent<Canvas>().worldCamera = Camera.main;
        }

        // Clears any pause or resume fade still in progress so the new scene starts at the
        // configured mixer levels.
        pause_delay = resume_delay = 0f;
        UpdateVolume();

        current_scene = scene;

        // Hide UI

        SetTextsActivation(false);

        if (current_scene != "Menu" && current_scene != "Loading" && current_scene != "Level 1-Intro" && current_scene != "Level 7-4" && current_scene != "Level 8-6") {
            // For gameplay scenes, the timer reappears only after the intro overlay is gone.
            StartCoroutine(WaitSceneStart());
        }

        // Load data

        if (checkpoint <= 0) {

            GameAchievements.ResetSceneVars();

            if (GameManager.survival) {
                game_time = 0;
            } else if (GameManager.IsFirstSceneLevel()) {
                game_time = 0;
                GameAchievements.ResetLevelVars();
            }

        }

        delirium_mode = 0;

        // Survival

        survival_group.alpha = 0;
        // Collapses the survival gauge mask to zero width; UpdateSurvivalUI grows it again.
        survival_mask.sizeDelta = new Vector2(0, survival_gauge.sprite.bounds.size.y * 100);
        survival_wave.text = string.Empty;

        if (data == null) {
            data = new SaveData();
            // Load returns the populated object, which replaces the empty one. This is the only
            // assignment of the static `data`, and everything that reads it depends on it.
            data = data.Load();
        }

        // Désactivation des vérifications coop

        if (!friendly_fire) {
            // These flags are set after the scene and level resets above, so they hold for this
            // scene regardless of what those resets assign.
            GameAchievements.friend_hurt = true;
            GameAchievements.player_coop_hurt = true;
        }

        // Réinitialisation des snapshots audio

        soundbank.SendMessage("ResetSnapshots", SendMessageOptions.DontRequireReceiver);

    }

    /// <summary>
    /// Polls once per frame until the game manager reports the intro is no longer displayed, then
    /// shows the timer.
    /// </summary>
    IEnumerator WaitSceneStart() {

        while (GameManager.IsIntroDisplayed()) {

            yield return new WaitForEndOfFrame();

        }

        SetTextsActivation(true);

    }

    /// <summary>
    /// force plays the clip immediately at full target volume from the start with pitch 1, and
    /// cancels any fade. Otherwise the change goes through DoLaunchMusic, which may wait for the
    /// title card and fade.
    /// </summary>
    public void LaunchMusic(AudioClip music, float volume, bool do_fade, bool force = false) {

        if (force) {

            music_transition = 0;

            current_music_volume = volume;

            audio_source.volume = volume;
            audio_source.clip = music;
            audio_source.time = 0;
            audio_source.pitch = 1;
            audio_source.Play();

            CheckFilter();

        } else {
            StartCoroutine(DoLaunchMusic(music, volume, do_fade));
        }

    }

    IEnumerator DoLaunchMusic(AudioClip music, float volume, bool do_fade) {

        // Two fade delays

        if (FadeInOut.first_start && GameManager.IsFirstSceneLevel()) {
            // The title card time is waited out only on the first start of a level's first scene,
            // so the music begins after it.
            yield return new WaitForSeconds(Global.title_display_time);
        }

        if (music != null) {

            // Clips are compared by name, so relaunching the track already loaded keeps it playing
            // without a restart.
            if (audio_source.clip == null || audio_source.clip.name != music.name) {

                if (GameManager.current_scene == "Level 2-2" && audio_source.isPlaying) {

                    // In Level 2-2 the new clip continues from the old one's playback position
                    // instead of restarting, which only makes sense for clips of matching layout.
                    float t = audio_source.time;

                    audio_source.clip = music;
                    audio_source.Play();

                    audio_source.time = t;

                } else {

                    audio_source.clip = music;
                    audio_source.time = 0;
                    audio_source.Play();

                }

            }

        } else if (music == null && audio_source.clip != null) {
            // A null music argument stops playback and clears the clip; a null request with no
            // clip loaded does nothing here.
            audio_source.Stop();
            audio_source.clip = null;
        }

        current_music_volume = volume;

        if (do_fade) {
            // The fade itself is done by Update, which raises the volume toward
            // current_music_volume at music_start_transition_speed.
            music_transition = 1;
        } else {
            music_transition = 0;
            audio_source.volume = volume;
        }

        // Start volume at 20% in level 1-3

        if (current_scene == "Level 1-3") {
            // With a target of 1.0 the start volume is 0.2; UpdateGame then sets it from the end
            // distance on every frame.
            audio_source.volume = current_music_volume - 0.8f;
        }

        CheckFilter();

    }

    /// <summary>
    /// Applies the scene's default filter: Level 5-1 enables it at 100 Hz, Level 5-2 leaves it
    /// untouched, and every other scene disables it.
    /// </summary>
    private void CheckFilter() {

        if (filter != null) {
            if (current_scene == "Level 5-1") {
                filter.enabled = true;
                filter.cutoffFrequency = 100f;
            } else if (current_scene != "Level 5-2") {
                ResetFilter();
            }
        }

    }

    /// <summary>
    /// Only disables the component and keeps its cutoff. Unlike CheckFilter it doesn't check filter
    /// for null, so callers rely on a filter being present.
    /// </summary>
    public void ResetFilter() {
        filter.enabled = false;
    }

    /// <summary>
    /// The parameter shadows the static `data` field and is not stored, so this method only copies
    /// values out of the save file. It needs Instance and Soundbank.Instance to exist, and is
    /// expected to run before the stat and achievement methods.
    /// </summary>
    public static void LoadData(SaveData data) {

        // Load data

        difficulty = data.difficulty;
        
        if (language == null) {
            // The language is built only once, so later loads don't override a language chosen
            // with SetLanguage.
            language = new Language(data.language);
        }

        stats = new GameStats(data.stats);
        achievements = new GameAchievements(data.achievements);

        // Load volume

        music_volume = data.music_volume;
        sound_volume = data.sound_volume;

        friendly_fire = data.friendly_fire;

        fullscreen = data.fullscreen;
        width = data.width;
        height = data.height;
        
        gamma = data.gamma;

        show_hints = data.show_hints;
        display_crt = data.display_crt;

        // Fullscreen snaps to the nearest listed resolution at or below the screen width. Windowed
        // mode goes through ResizeScreen's 16:9 correction.
        if (fullscreen) {
            Screen.fullScreen = true;
            CheckResolution();
        } else {
            Screen.fullScreen = false;
            ResizeScreen();
        }

        UpdateVolume();

        // Check online status

        Instance.CheckAchievements(data.achievements);

        // Load done

        data_loaded = true;

    }

    /// <summary>
    /// Keeps the first three characters uppercased as the language key: "english" becomes "ENG".
    /// Strings shorter than three characters make Substring throw, and the key is written to
    /// `data`, so Launch must have run.
    /// </summary>
    public static void SetLanguage(string l) {

        language = new Language(l.Substring(0, 3).ToUpper());
        data.language = language.current.key;

    }

    /// <summary>
    /// Maps the 0–1 volumes onto mixer decibels with Lerp(-80, top, log10(v) + 1), where Lerp
    /// clamps its factor. v = 1 gives top, v = 0.5 gives about −24 dB, and v ≤ 0.1 (including 0,
    /// whose log is −∞) gives −80.
    /// </summary>
    public static void UpdateVolume() {

        // Pause lerp 

        if (pause_delay > 0f) {

            // pause_delay goes from 1 to 0, so the top moves from 0 dB down to −11 dB over the
            // pause fade.
            float lerp = Mathf.Lerp(-11f, 0f, pause_delay);
            Soundbank.Instance.master.SetFloat("sfxVol", Mathf.Lerp(-80f, lerp, Mathf.Log10(sound_volume) + 1f));
            Soundbank.Instance.master.SetFloat("musicVol", Mathf.Lerp(-80f, lerp, Mathf.Log10(music_volume) + 1f));

        } else if (resume_delay > 0f) {

            // resume_delay goes from 1 to 0, so the top climbs from −11 dB back to 0 dB.
            float lerp = Mathf.Lerp(0f, -11f, resume_delay);
            Soundbank.Instance.master.SetFloat("sfxVol", Mathf.Lerp(-80f, lerp, Mathf.Log10(sound_volume) + 1f));
            Soundbank.Instance.master.SetFloat("musicVol", Mathf.Lerp(-80f, lerp, Mathf.Log10(music_volume) + 1f));

        } else {

            Soundbank.Instance.master.SetFloat("sfxVol", Mathf.Lerp(-80f, 0f, Mathf.Log10(sound_volume) + 1f));
            Soundbank.Instance.master.SetFloat("musicVol", Mathf.Lerp(-80f, 0f, Mathf.Log10(music_volume) + 1f));

        }

    }

    /// <summary>
    /// Enforces 16:9 on a manually resized window: the changed dimension wins and the other is
    /// derived. A width of 1280 gives a height of 720, and a height of 800 gives a width of
    /// round(1422.2) = 1422. When neither dimension changed, nothing happens.
    /// </summary>
    public static void ResizeScreen() {

        // Prevent from multiple switch on the border

        if (!can_change_resolution) {
            can_change_resolution = true;
            return;
        }

        if (Screen.width != width) {
            width = Screen.width;
            height = (int)Mathf.Round(((float) width / 16) * 9);
        }

        else if (Screen.height != height) {
            height = Screen.height;
            width = (int)Mathf.Round(((float) height / 9) * 16);
        }

        // No change

        else {
            return;
        }

        resolution_index = 0;

        // Rebuilds resolution_index in half-steps by adding 2 per entry narrower than the screen.
        // An exact width match also snaps to that entry's height; reaching a wider entry backs off
        // by one. For example, width 1300 passes six entries (12), meets 1366 and ends at 11.
        for (int i = 0; i < resolutions.Length; i++) {

            string[] data = resolutions[i].Split('*');

            if (int.Parse(data[0]) == Screen.width) {

                width = int.Parse(data[0]);
                height = int.Parse(data[1]);

                break;

            }

            if (int.Parse(data[0]) > Screen.width) {

                resolution_index--;
                break;

            }

            resolution_index += 2;

        }

        // The resize path always stays windowed, whatever `fullscreen` holds.
        Screen.SetResolution(width, height, false);

    }

    /// <summary>
    /// Copies every static setting plus the current stats and achievements into `data` and persists
    /// it. Volumes are rounded to one decimal (0.86 → 0.9); unlock lists are already held in `data`
    /// itself.
    /// </summary>
    public void SaveData() {

        data.version = version;

        data.difficulty = difficulty;
        data.language = language.current.key;

        data.stats = GameStats.stats;
        data.achievements = GameAchievements.achievements;

        data.width = width;
        data.height = height;
        data.fullscreen = fullscreen;

        data.music_volume = (float) Math.Round((double) music_volume, 1);
        data.sound_volume = (float) Math.Round((double) sound_volume, 1);
        data.gamma = gamma;

        data.friendly_fire = friendly_fire;
        data.show_hints = show_hints;
        data.display_crt = display_crt;

        data.Save();

    }

    /// <summary>
    /// Same half-step scan as ResizeScreen, but it then snaps to entry floor(index / 2). That is
    /// the exact match, or the largest entry narrower than the screen when the index is odd (11 →
    /// entry 5, 1280*720).
    /// </summary>
    public static void CheckResolution() {

        resolution_index = 0;

        for (int i = 0; i < resolutions.Length; i++) {

            string[] data = resolutions[i].Split('*');

            if (int.Parse(data[0]) == Screen.width) {
                break;
            }

            if (int.Parse(data[0]) > Screen.width) {
                resolution_index--;
                break;
            }

            resolution_index += 2;

        }

        int index = (int) Mathf.Floor(resolution_index / 2f);

        // A screen narrower than 640 ends at −1 (entry −1), and one wider than every entry ends at
        // 30 (entry 15). Both fall outside the list and only reset the index, with no resolution
        // change.
        if (index >= 0 && index < resolutions.Length) {

            string[] data = resolutions[index].Split('*');

            width = int.Parse(data[0]);
            height = int.Parse(data[1]);

            Screen.SetResolution(width, height, fullscreen);

        } else {
            resolution_index = 0;
        }
        
    }

    /// <summary>
    /// An odd index steps one half-step to the neighbouring exact entry; an even index steps a
    /// whole entry. For example, 11 with dir +1 becomes 12 (1366*768), and 12 with dir +1 becomes
    /// 14. The result is clamped to entries 0–14 and returned as the list string.
    /// </summary>
    public static string SwitchResolution(int dir) {

        resolution_index += ((resolution_index % 2) == 1) ? dir : 2 * dir;

        int index = (int) (resolution_index / 2);

        if (index < 0) {

            index = 0;
            resolution_index = 0;

        } else if (index > (resolutions.Length - 1)) {
            
            index = (resolutions.Length - 1);
            resolution_index = index * 2;

        }

        string[] data = resolutions[index].Split('*');

        width = int.Parse(data[0]);
        height = int.Parse(data[1]);

        Screen.SetResolution(width, height, fullscreen);
        // Makes the next ResizeScreen call, triggered by this SetResolution, skip its own
        // correction.
        can_change_resolution = false;

        return resolutions[index];

    }

    public void Pause(int controller) {
        pause_menu.Pause(controller);
        Soundbank.Instance.Pause();
        // Starts the 1→0 mixer fade; Update pauses the AudioListener when it ends.
        pause_delay = 1f;
    }

    public void Resume() {
        AudioListener.pause = false;
        // The listener is unpaused at once while the mixer is still at −11 dB, and resume_delay
        // brings it back up. The soundbank resume is deferred by two end-of-frame waits.
        StartCoroutine(ResumeVolume());
        resume_delay = 1f;
    }

    IEnumerator ResumeVolume() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        Soundbank.Instance.Resume();
    }

    /// <summary>
    /// Remembers the current cutoff for EndBerserk. A cutoff of exactly 5000 enables the filter and
    /// records 0, which tells EndBerserk to re-derive the scene's filter instead of restoring a
    /// value.
    /// </summary>
    public void ActiveBerserk() {

        berserk_mode = true;

        if (filter != null) {

            if (filter.cutoffFrequency == 5000) {
                filter.enabled = true;
                saved_frequency = 0;
            } else {
                saved_frequency = filter.cutoffFrequency;
            }

        }

    }

    public void EndBerserk() {

        berserk_mode = false;

        // Reset LPF

        if (filter != null && !GameManager.scene_transition) {

            // Skipped during scene transitions; the next LaunchMusic applies CheckFilter anyway.
            if (saved_frequency == 0) {
                CheckFilter();
            } else {
                filter.cutoffFrequency = saved_frequency;
            }

        }
        
    }

    public void ActiveFatality() {
        fatality_mode = true;
    }

    public void EndFatality() {
        fatality_mode = false;
    }

    public void ActiveDelirium() {
        delirium_mode = 1;
    }

    public void EndDelirium() {
        delirium_mode = -1;
    }

    public void ActivatePlayerSpecialMove() {
        player_special_move = true;
    }

    public void EndPlayerSpecialMove() {
        player_special_move = false;
    }

    public void ActivateEvent() {
        event_mode = true;
    }

    public void EndEvent() {
        event_mode = false;
    }

    public void ActivatePlayerDeath() {
        player_death_mode = true;
    }

    public void EndPlayerDeath() {
        player_death_mode = false;
    }

    /// <summary>
    /// Unlike EndPlayerDeath, this snaps the pitch back to 1 at once instead of letting Update ease
    /// it.
    /// </summary>
    public void ForceEndPlayerDeath() {
        player_death_mode = false;
        audio_source.pitch = 1f;
    }

    public void ActiveBossDeath() {
        boss_death = true;
    }

    /// <summary>
    /// Stops the music outright, except in Level 8-5. The null check covers the case where this is
    /// called before Awake has fetched the source.
    /// </summary>
    public void EndBossDeath() {

        if (audio_source != null && GameManager.current_scene != "Level 8-5") {
            audio_source.Stop();
        }

        boss_death = false;

    }

    public void EndLevel(bool do_fade) {

        SetTextsActivation(false);
        survival_group.alpha = 0;

        if (do_fade) {
            // Without do_fade the music keeps playing at its current volume; with it, Update fades
            // to 0 at the end-of-level rate.
            music_transition = -1;
        }

    }

    /// <summary>
    /// Level n unlocks the enum value at position n + 1 of Enum.GetValues, so level 0 gives the
    /// second value. Out-of-range levels throw. The method returns true and saves only when the
    /// type was not already unlocked.
    /// </summary>
    public static bool UnlockSyringe(int level) {

        Syringue.Type type = (Syringue.Type) Enum.GetValues(typeof(Syringue.Type)).GetValue(level + 1);

        if (!data.unlocked_syringues.Contains(type)) {

            data.unlocked_syringues.Add(type);

            Toolbox.Instance.SaveData();

            return true;

        }

        return false;

    }

    public static bool IsUnlockedSyringue(Syringue.Type type) {
        return data.unlocked_syringues.Contains(type);
    }

    public static bool IsEverySyringeUnlocked() {
        // Counts list entries; the unlock methods never add duplicates, so the count is the number
        // of distinct syringes.
        return (data.unlocked_syringues.Count >= 11);
    }

    public static bool UnlockSyringeDisplay(Syringue.Display display) {

        if (!data.unlocked_syringues_display.Contains(display)) {

            data.unlocked_syringues_display.Add(display);

            Toolbox.Instance.SaveData();

            return true;

        }

        return false;

    }

    public static bool IsUnlockedSyringeDisplay(Syringue.Display display) {
        return data.unlocked_syringues_display.Contains(display);
    }

    /// <summary>
    /// This and the versus and arena variants below share the same pattern: add the level once,
    /// save immediately, and return true only on a new unlock. They all need `data` loaded.
    /// </summary>
    public static bool UnlockLevel(int level) {

        if (!data.unlocked_levels.Contains(level)) {

            data.unlocked_levels.Add(level);

            Toolbox.Instance.SaveData();

            return true;

        }

        return false;

    }

    public static bool IsUnlockedLevel(int level) {
        return data.unlocked_levels.Contains(level);
    }

    public static bool UnlockVersusLevel(int level) {

        if (!data.unlocked_versus_levels.Contains(level)) {

            data.unlocked_versus_levels.Add(level);

            Toolbox.Instance.SaveData();

            return true;

        }

        return false;

    }

    public static bool IsUnlockedVersusLevel(int level) {
        return data.unlocked_versus_levels.Contains(level);
    }

    public static bool UnlockArenaLevel(int level) {

        if (!data.unlocked_arena_levels.Contains(level)) {

            data.unlocked_arena_levels.Add(level);

            Toolbox.Instance.SaveData();

            return true;

        }

        return false;

    }

    public static bool IsUnlockedArenaLevel(int level) {
        return data.unlocked_arena_levels.Contains(level);
    }

    public void RefreshMusicVolume() {
        // Reads the saved volume, not the static music_volume, so a change that hasn't gone
        // through SaveData() yet isn't applied here.
        audio_source.volume = data.music_volume;
    }

    public GameStats GetStats() {
        return stats;
    }

    public static void SetStat(GameStats.StatType type, int value) {
        stats.SetStat(type, value);
    }

    public static void AddStat(GameStats.StatType type) {
        stats.AddStat(type);
    }

    public static int GetStat(GameStats.StatType type) {
        return stats.GetStat(type);
    }

    public GameAchievements GetAchivements() {
        return achievements;
    }

    /// <summary>
    /// Sends the locally stored achievement map to the platform when a platform manager exists.
    /// </summary>
    private void CheckAchievements(Dictionary<GameAchievements.AchievementType, bool> achievements) {
        if (platformManager != null) {
            platformManager.CheckAchievements(achievements);
        }
    }

    /// <summary>
    /// GameAchievements.SetAchievement reports whether this call newly unlocked the achievement
    /// locally, and only then is a popup considered. The save runs on every call, even for
    /// achievements already held.
    /// </summary>
    public static void SetAchievement(GameAchievements.AchievementType type, bool check_online = true) {

        bool unlocked_offline = achievements.SetAchievement(type);

        if (check_online && platformManager != null) {
            platformManager.SetAchievement(type);
        }

        if (unlocked_offline) {

            // Do not add current achievement to the popup queue if the game is online
            // (achievements are displayed through the overlay in this case)

            if (platformManager == null || !platformManager.IsOnline()) {
                achievements_queue.Add(type);
            }

        }

        Toolbox.Instance.SaveData();

    }

    public static bool GetAchievement(GameAchievements.AchievementType type) {
        return achievements.GetAchievement(type);
    }

    public static void CheckAchievement(GameAchievements.AchievementType type) {
        achievements.CheckAchievement(type);
    }

    public static void CheckEndSceneAchievements() {
        achievements.CheckEndSceneVars(GameManager.current_scene);
    }

    public static void CheckEndLevelAchievements(int level) {
        achievements.CheckEndLevelVars(level);
    }

    public static void CheckEndGameAchievements() {
        achievements.CheckEndGameVars();
    }

    public void BeginDisplayLeaderboards() {
        if (platformManager != null) {
            platformManager.BeginDisplayLeaderboards();
        }
    }

    public void EndDisplayLeaderboards() {
        if (platformManager != null) {
            platformManager.EndDisplayLeaderboards();
        }
    }

    /// <summary>
    /// Repeated requests for the same id share one instance, which is also the one Update
    /// periodically resets.
    /// </summary>
    public Leaderboard GetOrCreateLeaderboard(string id) {

        Leaderboard leaderboard;
        if (!leaderboards.TryGetValue(id, out leaderboard)) {
            leaderboard = new Leaderboard(id);
            leaderboards[id] = leaderboard;
        }
        return leaderboard;

    }

    public void GetFriendLeaderboardData(string leaderboard_id) {
        if (platformManager != null) {
            platformManager.GetFriendLeaderboardData(leaderboard_id);
        }
    }

    public void GetLeaderboardEntryForPlayer(string leaderboard_id) {
        if (platformManager != null) {
            platformManager.GetLeaderboardEntryForPlayer(leaderboard_id);
        }
    }

    public void GetGlobalLeaderboardDataForPlayerPage(string leaderboard_id) {
        if (platformManager != null) {
            platformManager.GetGlobalLeaderboardDataForPlayerPage(leaderboard_id);
        }
    }

    public void GetGlobalLeaderboardDataForPage(string leaderboard_id, int page) {
        if (platformManager != null) {
            platformManager.GetGlobalLeaderboardDataForPage(leaderboard_id, page);
        }
    }

    public void LeaderboardDataChanged(Leaderboard leaderboard) {
        if (LeaderboardDataChangedEvent != null) {
            LeaderboardDataChangedEvent(leaderboard);
        }
    }

    public void SetLeaderboardData(string leaderboard_name, int score) {
        if (platformManager != null) {
            platformManager.SetLeaderboardData(leaderboard_name, score);
        }
    }

    /// <summary>
    /// The three timer texts are toggled together, each only when assigned. force_hide latches
    /// timer_force_hide for the rest of the session.
    /// </summary>
    public void SetTextsActivation(bool activated, bool force_hide = false) {

        if (force_hide) {
            timer_force_hide = true;
        }

        if (timer_minute_text != null) {
            timer_minute_text.enabled = activated;
        }

        if (timer_points_text != null) {
            timer_points_text.enabled = activated;
        }

        if (timer_seconde_text != null) {
            timer_seconde_text.enabled = activated;
        }

    }

    public void UpdateSurvivalUI(int current_wave, float completion) {

        survival_group.alpha = 1;
        // The mask width grows linearly with completion in 0–1: a sprite 3 units wide at
        // completion 0.5 gives 3 × 100 × 0.5 = 150, with the height fixed at the full sprite
        // height × 100.
        survival_mask.sizeDelta = new Vector2(survival_gauge.sprite.bounds.size.x * 100 * completion, survival_gauge.sprite.bounds.size.y * 100);
        survival_wave.text = language.GetData("SURVIVAL_WAVE").ToUpper() + " " + current_wave;

    }

    // Supprime les accents des textes au lieu d'utiliser les overrides de police

    public static string RemoveDiacritics(string s) {

        // FormD splits an accented letter into its base letter plus combining marks. The marks
        // (NonSpacingMark) are dropped, and FormC recomposes the remainder, so "ÉTÉ" becomes
        // "ETE".
        string normalizedString = s.Normalize(System.Text.NormalizationForm.FormD);
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

        for (int i = 0; i < normalizedString.Length; i++) {

            char c = normalizedString[i];

            if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                stringBuilder.Append(c);

        }

        return (stringBuilder.ToString().Normalize(System.Text.NormalizationForm.FormC));

    }

    /// <summary>
    /// Formats whole seconds as zero-padded mm:ss without wrapping hours: 125 gives "02:05" and
    /// 3600 gives "60:00".
    /// </summary>
    public static string GetTimeFromSeconds(int t) {

        int minute = Mathf.FloorToInt(t / 60);
        int seconde = Mathf.FloorToInt(t) - (60 * minute);

        return ((minute < 10) ? "0" : string.Empty) + minute + ":" + ((seconde < 10) ? "0" : string.Empty) + seconde;

    }

    public static string GetDifficultyString() {

        string s = string.Empty;

        switch (difficulty)
        {
            case 1:
                s = "EASY";
            break;

            case 2:
                s = "NORMAL";
            break;

            case 3:
                s = "HARD";
            break;

        }

        return s;

    }

    /// <summary>
    /// False when no platform manager was created, as well as when it reports offline.
    /// </summary>
    public bool IsConnected() {
        return platformManager != null && platformManager.IsOnline();
    }

    private void OnPlatformOnlineStatusChanged() {
        if (PlatformOnlineStatusChangedEvent != null) {
            PlatformOnlineStatusChangedEvent();
        }
    }

    public void Reset() {
        // Shows the pause menu only while time is stopped.
        pause_menu.GetComponent<CanvasGroup>().alpha = Time.timeScale == 0 ? 1 : 0;
    }

    /// <summary>
    /// Reuses the end-of-level fade-out; ActivateMusic fades back in to the last
    /// current_music_volume.
    /// </summary>
    public void DeactivateMusic() {
        music_transition = -1;
    }

    public void ActivateMusic() {
        music_transition = 1;
    }

    public static Vector2 AdaptToPixelPerfect(Vector2 p) {
        // Rounds each coordinate to two decimals: (1.236, −0.004) becomes (1.24, 0).
        return new Vector2((float) Math.Round(p.x, 2), (float) Math.Round(p.y, 2));
    }

}
