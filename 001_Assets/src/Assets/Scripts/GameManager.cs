/*
 * Coordinates one game scene from load to exit and keeps the state that must outlive it. Awake
 * works out the scene name, level number and mode flags, and creates or reuses the persistent
 * global object, the GUI and the particle roots. InitStart then places players at a checkpoint or
 * spawn point and starts each other saved player through coroutines (WaitSpawn, SpawnNewPlayer,
 * EndPlayerJoined); EndStart starts the music. Update drives the frame delta, drop-in joining,
 * defeat detection, level poison and ambiance pitch. ReloadLevel, EndLevel and ReturnToMenu save,
 * tear down players and load the next scene. Players, character selections and checkpoints sit in
 * static fields so they survive scene loads; static helpers reach the live instance through
 * current_game_manager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Filled only when InitAwake has to build the GUI root; each entry is the "Selection" child of
    /// a PlayerUI, indexed by controller number minus one, and other methods reach its "PressStart"
    /// sibling through the entry's parent.
    /// </summary>
    private GameObject[] player_uis = new GameObject[4];
    public float wait_at_start = 0f;
    /// <summary>
    /// Cleared by EndStart and set again either right away in Menu and Intro scenes or once
    /// scene_time passes 2 seconds in Update.
    /// </summary>
    private bool loaded = false;
    public AudioClip[] musics;
    /// <summary>
    /// Index into musics that Activate advances. EndStart falls back to musics[0] when it is out of
    /// range, and ReloadLevel checks whether it moved past 0 to decide how music ends.
    /// </summary>
    private int current_music = 0;

    /// <summary>
    /// Where the first player is placed. It comes from the "Player" placeholder, from
    /// start_spawn_pos with an offset, from a spawn sprite or from saved_end_pos[0]; SpawnNewPlayer
    /// also reuses it as the entry point for joining players.
    /// </summary>
    private Vector2 spawn_point = Vector2.zero;

    public GameObject[] player_prefabs;
    public GameObject[] player_spawn_prefabs;
    public GameObject[] player_spawn_sprites;
    public GameObject foreground_spawn;
    /// <summary>
    /// Static working copies of the inspector prefab arrays, cloned once per new game. A
    /// character's entries are nulled when it is selected, so non-null entries mark characters
    /// still free. ResetPlayers nulls both arrays so the next InitAwake clones them afresh.
    /// </summary>
    private static GameObject[] current_player_prefabs;
    private static GameObject[] current_player_spawn_prefabs;
    private static GameObject footprints;
    public GameObject footprints_object;
    private static GameObject breath;
    public GameObject breath_object;
    /// <summary>
    /// Enemy that each controller has taken over, indexed by controller minus one; a non-null slot
    /// stops that controller from joining as a player in Update.
    /// </summary>
    private Enemy[] enemy_players = new Enemy[4];
    public Vector2 start_spawn_pos = Vector2.zero;

    public float start_x = 0f;

    public int limit_scene = 0;

    public bool force_next_level = false;
    public string next_level = string.Empty;
    /// <summary>
    /// Per-frame time that game code reads instead of Time.deltaTime; Update forces it to 0 while
    /// paused or when the engine reports a negative value.
    /// </summary>
    public static float delta = 0f;
    public static bool friendly_fire = true;
    public static bool survival = false;
    public static bool versus = false;
    public static bool challenge = false;
    public static bool boss_rush = false;
    /// <summary>
    /// Indexed by controller number minus one, so slots can be null in any pattern; GetFirstPlayer
    /// returns the lowest filled slot.
    /// </summary>
    private static Player[] players = new Player[4];
    /// <summary>
    /// Indexed by character (0 SERGEI, 1 IVAN, 2 NATASHA, 3 BORIS, as CheckVars and ResetPlayer map
    /// them), not by controller.
    /// </summary>
    private static bool[] players_selected = new bool[4];
    /// <summary>
    /// Per controller slot: true while that controller is choosing, spawning or playing, so a
    /// second Start press cannot open another selection for it.
    /// </summary>
    private static bool[] players_lock = new bool[4];
    /// <summary>
    /// Player count kept by hand: set to 1 by WaitSpawn, raised by SpawnNewPlayer, lowered by
    /// RemovePlayer and zeroed only by ResetVariables.
    /// </summary>
    private static int nb_players = 0;
    public static bool scene_transition = false;
    /// <summary>
    /// -1 means no checkpoint. InitStart treats a value of 0 or more as a restart at
    /// "CameraCheckpoint&lt;n&gt;", while several spawn checks treat 0 or less as the level start.
    /// </summary>
    public static int current_checkpoint = -1;

    /// <summary>
    /// Root objects of players who left mid-scene; they are destroyed only once ReloadLevel or
    /// ReturnToMenu has begun the scene transition.
    /// </summary>
    private static List<GameObject> players_removed = new List<GameObject>();
    public static bool[] spawn_in_progress = new bool[4];

    public GameObject start_cinematic;
    public GameObject last_start_cinematic;
    public GameObject death_cinematic;
    public GameObject[] start_objects;
    public GameObject[] objects_to_activate_if_checkpoint;
    public GameObject start_ally;

    /// <summary>
    /// nb_dead, nb_sample and sample_interval feed AddDead's random countdown; sample_interval is
    /// refreshed from Global.sample_interval in EndStart.
    /// </summary>
    private static int nb_dead = 0;
    private static int nb_sample = 0;
    private static Vector2 sample_interval = Vector2.zero;

    public static bool berserk_playing = false;
    public static bool fatality_playing = false;
    public static bool delirium_playing = false;
    public static bool event_playing = false;
    public static bool player_death_playing = false;
    public static float player_special_move = 0f;
    public static float scene_time = 0f;

    public static bool boss_death = false;

    /// <summary>
    /// Set by EndBossLevel and cleared to zero whenever a reload or level end begins.
    /// </summary>
    public static Vector2 level_ended = Vector2.zero;

    public static bool good_ending = true;

    public AudioSource[] ambiances;
    /// <summary>
    /// Parallel lists: a source and its starting volume share an index. Start zeroes each listed
    /// source so LateUpdate can fade it back in during the first 2 seconds.
    /// </summary>
    List<AudioSource> ambiances_at_start = new List<AudioSource>();
    List<float> ambiances_volume_at_start = new List<float>();

    /// <summary>
    /// Cache of enemy ground boxes, rebuilt by ForceCheckEnemies at most every
    /// enemies_check_cooldown_max seconds, and emptied in WaitSpawn.
    /// </summary>
    public static List<GameObject> enemies = new List<GameObject>();
    public static List<GameObject> berserks = new List<GameObject>();
    public static List<GameObject> dead_bodies = new List<GameObject>();
    public static float max_delta = 0.2f;
    public static GameObject blood_emitter;

    /// <summary>
    /// Set in InitAwake so static methods such as EndBerserk, ActiveBossDeath and GetSpawnX can
    /// reach the live instance's fields.
    /// </summary>
    public static GameManager current_game_manager = null;
    /// <summary>
    /// Once set by a reload, level end or menu return, LateUpdate fades every ambiance out instead
    /// of in.
    /// </summary>
    private bool do_end_fade = false;

    public static int flesh_generated = 0;
    public static int corpse_generated = 0;

    public static int current_level = 0;
    public static string current_scene = string.Empty;

    public bool versus_mode = false;
    public bool survival_mode = false;
    public bool challenge_mode = false;
    public bool boss_rush_mode = false;

    /// <summary>
    /// Per player slot; non-zero entries override the default spawn spot. InitStart clears it
    /// except in Level 8-5, and EndStart clears it again after players are placed.
    /// </summary>
    public static Vector2[] saved_end_pos = new Vector2[4];

    private float enemies_check_cooldown_max = 0.5f;
    private float enemies_check_cooldown = 0f;

    // max nb of player connected to the same pc (not network)
    public static int nb_player_max = 2;

    public static CameraShake camera_shake;
    public static CameraZoom camera_zoom;
    public static CameraFollowing camera_following;

    /// <summary>
    /// Slot 0 is the "System" Rewired player and slots 1 to 4 are "Player1" to "Player4"; the
    /// Is*Pressed helpers read only slots 1 to 4.
    /// </summary>
    public static Rewired.Player[] rewired_players = new Rewired.Player[5];

    /// <summary>
    /// Seconds before poison starts; 0 or less turns it off. level_poison_timer counts down in
    /// Update.
    /// </summary>
    public int level_poison_delay;
    private float level_poison_timer;

    private FadeInOut fade_in_out;

    public bool play_on_awake = true;
    /// <summary>
    /// Keeps the inspector value of play_on_awake, because Activate and the Level 2-1 checkpoint
    /// path can switch play_on_awake on during the scene and ReloadLevel needs the starting value.
    /// </summary>
    private bool init_play_on_awake = true;
    public float music_volume = 1f;
    public bool music_fade_start = true;
    public bool music_fade_end = true;

    /// <summary>
    /// Gates Update until the scene has been set up, whether InitStart ran from Start or was called
    /// later.
    /// </summary>
    private bool started = false;

    void Awake()
    {
        started = false;

        // A Canvas on this object is bound to the main camera so its UI renders in camera space.
        if (GetComponent<Canvas>() != null)
            GetComponent<Canvas>().worldCamera = Camera.main;

        InitAwake();
    }

    void Start ()
    {
        // The saved keyboard mapping is loaded before the Rewired players are fetched, so the
        // fetched players reflect the saved layout.
        Remapping.LoadKeyboardMapping();

        CheckKeyboardAssignment();

        // Rewired events are static, so OnDestroy removes these handlers; without that a later
        // scene would still call into this destroyed manager.
        Rewired.ReInput.ControllerConnectedEvent += OnControllerConnected;
        Rewired.ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;
        Rewired.ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;

        // Only active sources that play on awake are listed and silenced here; LateUpdate raises
        // each back to its saved volume.
        foreach (AudioSource source in ambiances)
        {
            if (source == null)
                continue;

            if (source.gameObject.activeSelf)
            {
                if (source.playOnAwake)
                {
                    ambiances_at_start.Add(source);
                    ambiances_volume_at_start.Add(source.volume);
                    source.volume = 0f;
                }
            }
        }

        init_play_on_awake = play_on_awake;

        // In any other scene Start does not call InitStart, so started stays false and Update does
        // nothing until InitStart is called from outside.
        if (!GameLoader.activated || current_scene == "Menu" || current_scene == "Level 1-Intro" || current_scene == "Level 7-4" || current_scene == "Level 8-6")
            InitStart();
    }

    private void CheckKeyboardAssignment()
    {
        // Re-fetches all five Rewired players by name; it runs at Start, on every controller
        // connect and on disconnect in the Menu.
        rewired_players[0] = Rewired.ReInput.players.GetPlayer("System");

        for (int i = 1; i <= 4; ++i)
        {
            rewired_players[i] = Rewired.ReInput.players.GetPlayer("Player" + i);
        }
    }

    public void InitAwake()
    {
        // LoadLevel stores the target scene in GameLoader.next_level before loading the "Loading"
        // scene, so a stored name wins over the active scene's name.
        if (GameLoader.next_level != string.Empty)
            current_scene = GameLoader.next_level;
        else
            current_scene = SceneManager.GetActiveScene().name;
        current_level = GetLevel(current_scene);

        // Inspector mode flags are copied into statics here, before anything reads them, so static
        // helpers and other classes see this scene's mode.
        versus = versus_mode;
        survival = survival_mode;
        challenge = challenge_mode;

        RiotManager.gray_material = null;
        BossMouth.suction_characters_speed = 0f;
        LeechWaveSpawn.nb_leech = 0;

        // From here on, static methods act on this instance.
        current_game_manager = this;

        fade_in_out = GetComponent<FadeInOut>();

        // general object active in each scenes

        GameObject global = GameObject.Find("_Global");
        GameObject global_toolbox = GameObject.Find("_Toolbox");

        // If a persistent "_Global" and this scene's "_Toolbox" both exist, the toolbox's clip
        // moves to "_Global", which restarts, and the toolbox is destroyed. If neither exists, a
        // GlobalObject is loaded from Resources, named "_Global" and kept across loads. If only
        // the toolbox exists, it is promoted the same way; if only "_Global" exists, nothing
        // changes.
        if (global != null && global_toolbox != null)
        {
            AudioClip clip = global_toolbox.GetComponent<AudioSource>().clip;

            DestroyObject(global_toolbox);
            
            global.GetComponent<AudioSource>().clip = clip;

            global.GetComponent<AudioSource>().Play();
        }
        else if (global == null && global_toolbox == null)
        {
            global_toolbox = Instantiate(Resources.Load("GlobalObject", typeof(GameObject)) as GameObject);
            global_toolbox.name = "_Global";

            DontDestroyOnLoad(global_toolbox);
        }
        else if (global_toolbox != null)
        {
            global_toolbox.name = "_Global";

            DontDestroyOnLoad(global_toolbox);
        }

        // These lookups expect the main camera to have a parent carrying CameraFollowing, with
        // CameraShake and CameraZoom on the camera itself.
        camera_following = Camera.main.transform.parent.GetComponent<CameraFollowing>();
        camera_shake = Camera.main.GetComponent<CameraShake>();
        camera_zoom = Camera.main.GetComponent<CameraZoom>();

        // game objects need different config by scenes

        GameObject gui = GameObject.Find("GUI");
        // Menu and Intro scenes keep no players or GUI, so setup stops before UI, prefab and
        // particle setup.
        if (current_scene == "Menu" || current_scene == "Level 1-Intro")
        {
            ResetPlayers();
            if (gui != null)
                Destroy(gui);
            return;
        }
        else if (gui == null)
        {
            gui = new GameObject();
            gui.name = "GUI";

            // Four player UIs are built up front, one per controller, whatever the current player
            // count.
            for (int i = 0; i < 4; ++i)
            {
                GameObject player_ui = Instantiate(Resources.Load("PlayerUI", typeof(GameObject)) as GameObject);
                player_ui.name = "Player" + (i+1) + "UI";
                player_ui.transform.SetParent(gui.transform);
                player_uis[i] = player_ui.transform.FindChild("Selection").gameObject;
            }
        }

        // current_player_* should be empty when a new game begin
        if (current_player_prefabs == null || current_player_prefabs.Length == 0)
        {
            current_player_prefabs = player_prefabs.Clone() as GameObject[];
            current_player_spawn_prefabs = player_spawn_prefabs.Clone() as GameObject[];
        }

        // Scene prefabs go into statics so Footprints and Breath can hand them to other classes
        // without a reference to this manager.
        footprints = footprints_object;
        breath = breath_object;

        // The blood emitter is created only along with a fresh "Particle Systems" root; if the
        // root already exists, blood_emitter keeps its old value.
        GameObject particle_systems = GameObject.Find("Particle Systems");
        if (particle_systems == null)
        {
            particle_systems = new GameObject();
            particle_systems.name = "Particle Systems";

            blood_emitter = Instantiate(Resources.Load("BloodEmitter", typeof(GameObject)) as GameObject);
            blood_emitter.name = "BloodEmitter";
            blood_emitter.transform.SetParent(particle_systems.transform);
        }
    }

    // Use this for initialization
    public void InitStart()
    {
        // Undoes any slow motion or pause from the previous scene before anything is spawned.
        Time.timeScale = 1f;

        flesh_generated = 0;
        corpse_generated = 0;
        // Publishes this scene's next level, so InitAwake in the following scene reads it as that
        // scene's name.
        GameLoader.next_level = next_level;
        BossNekro.force_field_current_wind_force = 0f;

        if (current_scene == "Menu" || current_scene == "Level 1-Intro")
        {
            started = true;
            EndStart();
            return;
        }

        // Level 8-5 keeps saved_end_pos so positions carried from the previous scene survive.
        if (current_scene != "Level 8-5") // to not remove recovery card
            saved_end_pos = new Vector2[4];

        Toolbox.Instance.Reset();

        // Versus and challenge have no drop-in joining, so every "Start to join" prompt is hidden.
        if (versus || challenge)
        {
            foreach(GameObject player_ui in player_uis)
                player_ui.transform.parent.FindChild("PressStart").gameObject.SetActive(false);
        }

        else if (current_scene == "Level 8-5") // we go in good ending if character alive on final boss
            good_ending = true;

        // Poison is armed fresh on every (re)start of the scene.
        if (level_poison_delay > 0)
            level_poison_timer = level_poison_delay;

        GameObject checkpoint = null;

        // it's a camera checkpoint
        checkpoint = GameObject.Find("CameraCheckpoint" + current_checkpoint);

        if (checkpoint == null)
        {
            if (GameObject.Find("Checkpoints") != null && GameObject.Find("Checkpoints").transform.FindChild("CameraCheckpoint" + current_checkpoint) != null)
                checkpoint = GameObject.Find("Checkpoints").transform.FindChild("CameraCheckpoint" + current_checkpoint).gameObject;

            else if (GameObject.Find("CameraCheckpoints") != null && GameObject.Find("CameraCheckpoints").transform.FindChild("CameraCheckpoint" + current_checkpoint) != null)
                checkpoint = GameObject.Find("CameraCheckpoints").transform.FindChild("CameraCheckpoint" + current_checkpoint).gameObject;

            if (checkpoint == null) // for older scenes
                current_checkpoint = -1;
        }

        // On a checkpoint restart, every earlier checkpoint from 0 to n-1 is force-destroyed so it
        // cannot fire again; Level 6-2 skips this.
        if (current_checkpoint >= 0)
        {
            if (current_scene != "Level 6-2")
            {
                for (int i = 0; i < current_checkpoint; ++i)
                {
                    GameObject object_to_disable = GameObject.Find("CameraCheckpoint" + i);

                    if (object_to_disable == null)
                    {
                        if (GameObject.Find("Checkpoints") != null)
                            object_to_disable = GameObject.Find("Checkpoints").transform.FindChild("CameraCheckpoint" + i).gameObject;

                        else if (GameObject.Find("CameraCheckpoints") != null)
                            object_to_disable = GameObject.Find("CameraCheckpoints").transform.FindChild("CameraCheckpoint" + i).gameObject;
                    }

                    CameraCheckpoint camera_checkpoint = object_to_disable.GetComponent<CameraCheckpoint>();
                    camera_checkpoint.ForceDestroy();
                }
            }

            GameObject checkpoint_object = checkpoint;
            checkpoint_object.SetActive(true);

            // Players are stacked left of and below the checkpoint. spawn_pos starts at checkpoint
            // minus (12, 4), and each filled slot adds a shrinking offset: the first lands at y-3,
            // then y-2.2, y-1.6, y-1.2. Only the parent moves; the child is reset to its local
            // origin.
            float current_offset = 1f;

            Vector2 checkpoint_pos = checkpoint_object.transform.position;
            SpriteManager.ForceCheckSprites(checkpoint_pos.x);

            Vector2 spawn_pos = checkpoint_pos;
            spawn_pos.x -= 12f;
            spawn_pos.y -= 4f;
            foreach(Player player in players)
            {
                if (player == null)
                    continue;

                spawn_pos.y += current_offset;
                current_offset -= 0.2f;
                player.transform.parent.position = spawn_pos;
                player.transform.localPosition = new Vector2(0f, 0f);
            }

            // After the loop spawn_pos moves back 12 in x and up 2; with two players y ends at
            // -4+1+0.8+2 = -0.2 from the checkpoint. The ally below is placed from this point.
            spawn_pos.x += 12f;
            spawn_pos.y += 2f;
            start_spawn_pos = checkpoint_pos;
            Camera.main.transform.parent.position = checkpoint_pos;

            // Intro and start objects belong to the level opening, so they are removed when
            // starting mid-level; objects meant for checkpoint starts are switched on and sent
            // "Activate".
            GameObject intro = GameObject.Find("Intro");
            if (intro != null)
                DestroyObject(intro);

            foreach (GameObject start_object in start_objects)
            {
                if (start_object == null)
                    continue;

                DestroyObject(start_object);
            }

            foreach (GameObject object_to_activate in objects_to_activate_if_checkpoint)
            {
                if (object_to_activate == null)
                    continue;

                object_to_activate.SetActive(true);
                object_to_activate.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
            }

            // The start ally appears 9 left and 2 below spawn_pos; in Level 2-1 it is shown but
            // not activated or flipped.
            if (start_ally != null)
            {
                start_ally.transform.position = new Vector2(spawn_pos.x - 9f, spawn_pos.y - 2f);
                start_ally.SetActive(true);
                if (current_scene != "Level 2-1")
                {
                    start_ally.GetComponentInChildren<Enemy>().Activate();
                    start_ally.GetComponentInChildren<Enemy>().DoFlip();
                }
            }

            // In Level 2-1, a checkpoint start turns on autoplay and starts the first track at
            // once.
            if (current_scene == "Level 2-1")
            {
                play_on_awake = true;

                if (musics.Length > 0)
                    Toolbox.Instance.LaunchMusic(musics[0], music_volume, music_fade_start);
            }

            if (current_scene == "Level 2-2")
                Activate();
        }

        // first object put in the explore scene by the developper
        GameObject player_spawn = GameObject.Find("Player");
        if (player_spawn != null)
        {
            spawn_point = player_spawn.transform.position;
            DestroyObject(player_spawn);
        }

        // default spawn point
        else
        {
            spawn_point = start_spawn_pos;
            // Without a placeholder, the spawn point is start_spawn_pos shifted left 16 on
            // unzoomed levels or 12 otherwise, and down 2.8.
            spawn_point.x -= IsLevelUnzoomed() ? 16f : 12f;
            spawn_point.y -= 2.8f;
        }

        // if there's a player, we don't need create something
        
        Player need_player = null;
        // need_player is the first non-null slot; when it exists, the players came from an earlier
        // scene and only need repositioning.
        for (int i = 0; i < players.Length; ++i)
        {
            Player current_player = players[i];
            if (current_player != null)
            {
                need_player = current_player;
                break;
            }
        }

        if (need_player == null)
        {
            // in case we start on a level, the first player is the first available in list
            GameObject first_player_prefab;
            // The first of the Player1 to Player4 prefs that holds a value decides who is created;
            // with none stored, slot 1 is used. A stored value of 1, 2 or 3 picks prefab 0, 1 or
            // 2; anything else picks prefab 3. For example, Player1 absent and Player2 = 3 gives
            // slot 2 and prefab 2.
            int first_player_index = 1;
            for (int i = 1; i < 5; ++i)
            {
                if (PlayerPrefs.GetInt(Global.string_player + i, -1) != -1)
                {
                    first_player_index = i;
                    break;
                }
            }

            int name_player = PlayerPrefs.GetInt(Global.string_player + first_player_index, 1);
            if (name_player == 1)
            {
                first_player_prefab = player_prefabs[0];
                SelectPlayer(0);
            }
            else if (name_player == 2)
            {
                first_player_prefab = player_prefabs[1];
                SelectPlayer(1);
            }
            else if (name_player == 3)
            {
                first_player_prefab = player_prefabs[2];
                SelectPlayer(2);
            }
            else
            {
                first_player_prefab = player_prefabs[3];
                SelectPlayer(3);
            }

            GameObject new_player = Instantiate(first_player_prefab);

            OnPlayerCreated(new_player, first_player_index);
        }

        // multiplayer player object can already be there (not destroyed in 'Player' class)
        else
        {
            // Index 0 tells WaitSpawn to skip creation and only place the players already present.
            WaitSpawn(0, null);
        }

        started = true;
    }

    public void OnPlayerCreated(GameObject new_object, int first_player_index)
    {
        // Public entry for handing over a freshly instantiated first player; it defers to
        // WaitSpawn.
        WaitSpawn(first_player_index, new_object);
    }

    private void WaitSpawn(int index_first_player, GameObject first_player)
    {
        // For a new first player: the object is named after its slot, a stored syringe of -1 is
        // reset to 0, the controller is bound with the syringe enum value at that index, the slot
        // is filled and locked, the count set to 1, and the object kept across loads. Every other
        // slot with a stored character is locked and spawned by its own coroutine.
        if (index_first_player > 0)
        {
            first_player.name = "Player" + index_first_player;
            Player first_player_script = first_player.GetComponentInChildren<Player>();
            if (PlayerPrefs.GetInt(Global.string_syringe + index_first_player, 0) == -1)
                PlayerPrefs.SetInt(Global.string_syringe + index_first_player, 0);
            first_player_script.InitController(new KeyValuePair<int, Syringue.Type>(index_first_player, ((Syringue.Type[])System.Enum.GetValues(typeof(Syringue.Type)))[PlayerPrefs.GetInt(Global.string_syringe + index_first_player, 0)]));
            players[index_first_player - 1] = first_player_script;
            players_lock[index_first_player - 1] = true;
            nb_players = 1;

            DontDestroyOnLoad(first_player);

            for (int i = 1; i < 5; ++i)
            {
                if (i == index_first_player)
                    continue;

                int name_player = PlayerPrefs.GetInt(Global.string_player + i, -1); // defaut is -1
                if (name_player != -1)
                {
                    int syringue_type = PlayerPrefs.GetInt(Global.string_syringe + i, 0);
                    if (syringue_type == -1)
                    {
                        syringue_type = 0;
                        PlayerPrefs.SetInt(Global.string_syringe + i, 0);
                    }

                    players_lock[i-1] = true;
                    StartCoroutine(SpawnNewPlayer(i, name_player - 1, ((Syringue.Type[])System.Enum.GetValues(typeof(Syringue.Type)))[syringue_type]));
                }
            }
        }

        // set spawn point to where the player is supposed to be
        if (current_checkpoint <= 0 && player_spawn_sprites.Length > 0)
        {
            int index_min = 1;
            for (int i = 1; i < 5; ++i)
            {
                if (PlayerPrefs.GetInt(Global.string_player + i, 1) != -1)
                {
                    index_min = i;
                    break;
                }
            }

            GameObject spawn_sprite = player_spawn_sprites[PlayerPrefs.GetInt(Global.string_player + index_min, 1) - 1];
            if (spawn_sprite != null)
                spawn_point = spawn_sprite.transform.position;
        }
        else if (saved_end_pos[0] != Vector2.zero)
            spawn_point = saved_end_pos[0];

        // because if players is already here, first player is not index 0

        // check all of available players and place it
        if (versus_mode)
            GetFirstPlayer().transform.parent.position = Versus.spawn_pos[0];
        else
            GetFirstPlayer().transform.parent.position = spawn_point;
        // The body and the ground box are snapped to the parent's origin so both sit where the
        // parent was placed.
        Transform main_player_transform = GetFirstPlayer().transform;
        Vector2 pos = Vector2.zero;
        GetFirstPlayer().ground_box.transform.localPosition = pos;
        main_player_transform.localPosition = pos;

        // Every present player loses its join prompt and is force-started. Slots other than the
        // first get an entry spot: a visible "Player<Name>Spawn" object at level start, else a
        // saved end position, else a small offset from spawn_point.
        for (int i = 0; i < players.Length; ++i)
        {
            Player current_player = players[i];
            if (current_player == null)
                continue;

            GameObject player_ui = player_uis[current_player.controller - 1];
            player_ui.transform.parent.FindChild("PressStart").gameObject.SetActive(false);
            current_player.ForceStart();

            if (i == 0) // main player, no spawn
                continue;

            // set pos following last position
            Vector2 player_pos = spawn_point;
            GameObject player_null_object = GameObject.Find("Player" + System.Enum.GetValues(typeof(Character.Name)).GetValue(PlayerPrefs.GetInt(Global.string_player + i, 1)) + "Spawn");
            bool null_object_visible = false;
            // A viewport x above 0 means the marker is not off the left edge of the screen.
            if (current_checkpoint <= 0 && player_null_object != null)
            {
                pos = Camera.main.WorldToViewportPoint(player_null_object.transform.position);
                null_object_visible = pos.x > 0;
            }

            if (null_object_visible)
                player_pos = player_null_object.transform.position;
            else if (saved_end_pos[i] != Vector2.zero)
                player_pos = saved_end_pos[i];
            else
            {
                // The fallback fans players out behind the first: slot 1 at x-0.2, y+0.4; slot 2
                // at x-0.4, y-0.4; slot 3 at x-0.4, y-0.8.
                player_pos.x -= i == 2 || i == 3 ? 0.4f : 0.2f;
                if (i == 1)
                    player_pos.y += 0.4f;
                else if (i == 2)
                    player_pos.y -= 0.4f;
                else if (i == 3)
                    player_pos.y -= 0.8f;
            }

            current_player.transform.parent.position = player_pos;
            Transform player_transform = current_player.transform;
            pos = Vector2.zero;
            current_player.ground_box.transform.localPosition = pos;
            player_transform.localPosition = pos;
        }

        // "AllyOld" is an ally carried over from an earlier scene and "Ally" is this scene's copy.
        // A dead carried ally is dropped with the new copy; a living one takes the new copy's spot
        // and replaces it; a carried ally with no new copy is dropped. Level 5-3 always drops the
        // carried one.
        GameObject new_ally = GameObject.Find("Ally");
        GameObject old_ally = GameObject.Find("AllyOld");
        if (old_ally != null && current_scene == "Level 5-3")
        {
            DestroyObject(old_ally);
            old_ally = null;
        }
        if (old_ally != null)
        {
            Enemy ally_enemy = old_ally.GetComponentInChildren<Enemy>();
            if (ally_enemy != null && ally_enemy.IsDead())
            {
                DestroyObject(old_ally);
                if (new_ally != null)
                    DestroyObject(new_ally);
            }
            else if (new_ally != null)
            {
                Vector2 new_ally_pos = new_ally.transform.position;
                old_ally.transform.position = new_ally_pos;
                DestroyObject(new_ally);
                if (ally_enemy != null)
                {
                    // In Level 5-4 the carried ally is topped up by its missing life (life minus
                    // current_life), so it arrives at full health.
                    if (current_scene == "Level 5-4")
                        ally_enemy.AddLife(ally_enemy.life - ally_enemy.current_life);
                    ally_enemy.Activate();
                    old_ally.transform.FindChild("GroundHitbox").transform.localPosition = Vector2.zero;
                    old_ally.transform.FindChild("Body").transform.localPosition = Vector2.zero;
                }
            }
            else
                DestroyObject(old_ally);
        }
        else if (new_ally != null)
        {
            // A scene ally with nothing carried over becomes "AllyOld" and persists into the next
            // scene, except in Level 5-5, where it is removed.
            if (current_scene == "Level 5-5")
            {
                DestroyObject(new_ally);
            }
            else
            {
                new_ally.name = "AllyOld";
                DontDestroyOnLoad(new_ally);
            }
        }

        // The enemy cache starts empty for the new scene until the next periodic refresh.
        enemies = new List<GameObject>();
        EndStart();
    }

    private void EndStart()
    {
        // Shared tail of scene start: timers and the sample interval reset, the Toolbox is told
        // the scene and checkpoint, and the music starts.
        scene_time = 0f;
        loaded = false;
        sample_interval = Global.sample_interval;
        
        Toolbox.Instance.Launch(current_scene, current_checkpoint);

        // current_music is used only while in range, else the first track. The fade is forced on
        // the first start, and the last argument is true only in the Menu. With autoplay off or no
        // tracks, null is passed so the Toolbox gets no track.
        if (play_on_awake && musics.Length > 0)
        {
            Toolbox.Instance.LaunchMusic(current_music < musics.Length ? musics[current_music] : musics[0], music_volume, music_fade_start || FadeInOut.first_start, current_scene == "Menu");
        }
        else
        {
            Toolbox.Instance.LaunchMusic(null, music_volume, music_fade_start);
        }

        if (fade_in_out != null)
            fade_in_out.StartScene();

        // Menu and Intro stop here: no GUI, snapshot or player setup.
        if (current_scene == "Menu" || current_scene == "Level 1-Intro")
        {
            loaded = true;
            return;
        }

        if (current_scene == "Level 7-4" || current_scene == "Level 8-6")
            current_game_manager.HideGUI();

        // Level 8-5 and Survival 9 get their own Soundbank snapshots; every other scene gets the
        // default.
        if (current_scene == "Level 8-5")
            Soundbank.Instance.ChangeSnapshot(Soundbank.SnapshotType.CRISIS);
        else if (current_scene == "Survival 9")
            Soundbank.Instance.ChangeSnapshot(Soundbank.SnapshotType.NEKRO_PART_2);
        else
            Soundbank.Instance.ChangeSnapshot();

        // Saved end positions have done their job in WaitSpawn, so they are cleared, along with
        // bodies left from before.
        saved_end_pos = new Vector2[4];
        dead_bodies.Clear();

        StartCoroutine(InitPlayers());
    }

    /// <summary>
    /// Destroys the root object of each current player and empties the slots and character prefab
    /// arrays. It leaves nb_players, the selections and the locks alone; ResetVariables covers
    /// those.
    /// </summary>
    public static void ResetPlayers()
    {
        current_player_prefabs = null;
        current_player_spawn_prefabs = null;

        foreach (Player p in players)
        {
            if (p == null)
                continue;

            DestroyObject(p.transform.parent.gameObject);
        }

        players = new Player[4];

        GameObject old_ally = GameObject.Find("AllyOld");
        if (old_ally != null)
            DestroyObject(old_ally);
    }

    /// <summary>
    /// Returns all static player bookkeeping and the per-player prefs to a fresh-game state.
    /// </summary>
    public static void ResetVariables()
    {
        ResetPlayers();

        // other variables
        players_selected = new bool[4];
        players_lock = new bool[4];
        spawn_in_progress = new bool[4];
        nb_players = 0;
        ResetPrefs();
        scene_transition = false;
    }

    /// <summary>
    /// Deletes the five per-player keys and three score keys for slots 1 to 4, plus the init key,
    /// and switches every game mode off.
    /// </summary>
    public static void ResetPrefs()
    {
        current_checkpoint = -1;

        for (int i = 1; i <= 4; ++i)
        {
            PlayerPrefs.DeleteKey(Global.string_player + i);
            PlayerPrefs.DeleteKey(Global.string_bot + i);
            PlayerPrefs.DeleteKey(Global.string_syringe + i);
            PlayerPrefs.DeleteKey(Global.string_life + i);
            PlayerPrefs.DeleteKey(Global.string_drug + i);

            PlayerPrefs.DeleteKey(Global.string_score_score + i);
            PlayerPrefs.DeleteKey(Global.string_score_kill + i);
            PlayerPrefs.DeleteKey(Global.string_score_combo + i);
        }

        PlayerPrefs.DeleteKey(Global.string_init);

        versus = false;
        survival = false;
        challenge = false;
    }

    /// <summary>
    /// At a level start, the coroutine waits frame by frame until both start cinematics are
    /// destroyed and the camera is unlocked. At a checkpoint start it ends the start cinematic at
    /// once instead. It then sets friendly fire, waits out any scene transition and refreshes the
    /// join prompts.
    /// </summary>
    IEnumerator InitPlayers()
    {
        if (current_checkpoint <= 0)
        {
            // do not spawn player during start cinematic
            while (start_cinematic != null || last_start_cinematic != null || CameraFollowing.locked)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        else if (start_cinematic != null)
        {
            CinematicDialog ci_script = start_cinematic.GetComponent<CinematicDialog>();
            ci_script.LaunchEnd();
            ci_script.EndDestroy();
            camera_following.EndTravelling();
        }

        nb_dead = 0;

        // Versus always allows friendly fire; other modes follow the Toolbox setting.
        if (versus_mode)
            friendly_fire = true;
        else
            friendly_fire = Toolbox.friendly_fire;

        while (scene_transition)
            yield return new WaitForEndOfFrame();

        CheckPlayerSelections();

        // Texts use plural wording with two or more players. With one player the plural is reset,
        // passing whether that player is not NATASHA.
        if (GetNbPlayers() > 0)
        {
            if (GetNbPlayers() > 1)
                Toolbox.language.SetPlural();
            else
                Toolbox.language.ResetPlural(GetFirstPlayer().char_name != Character.Name.NATASHA);
        }
    }


    void Update ()
    {
        if (!started)
            return;

        // Gameplay code reads delta rather than Time.deltaTime, so a pause freezes it; a negative
        // frame time is clamped to 0.
        delta = Time.deltaTime;

        if (IsPaused())
            delta = 0f;
        else if (delta < 0f)
        {
            delta = 0f;
        }

        // During a transition, a boss death or in the Menu, scene_time stops and no joining,
        // defeat checks, poison or enemy refresh happen.
        if (scene_transition || boss_death || current_scene == "Menu")
            return;

        scene_time += delta;

        if (current_scene == "Level 1-Intro")
            return;

        Player main_player = GetFirstPlayer();

        // Joining and debug keys open only after the first 2 seconds of the scene.
        if (scene_time > 2f)
        {
            if (!loaded)
            {
                loaded = true;
            }

            // players joint
            if (CanPlayerJoin() && main_player != null && !main_player.IsWaiting(false) && !IsPaused() && !versus_mode && !challenge_mode)
            {
                if (!IsNetworkOn())
                {
                    // Controller 1 opens a selection directly. For controllers 2 to 4 a Start
                    // press first hands over the first bot in slot order, whichever slot it is in,
                    // and locks this controller's slot; only without a bot is a selection opened.
                    if (!players_lock[0] && rewired_players[1].GetButtonDown("Start"))
                    {
                        StartCoroutine(LaunchPlayerSelection(1));
                    }
                    if (!players_lock[1] && enemy_players[1] == null && rewired_players[2].GetButtonDown("Start"))
                    {
                        bool bot_found = false;
                        foreach (Player p in players)
                        {
                            if (p != null && p.is_bot)
                            {
                                bot_found = true;
                                p.SwitchToPlayer();
                                players_lock[1] = true;
                                break;
                            }
                        }
                        if (!bot_found)
                            StartCoroutine(LaunchPlayerSelection(2));
                    }
                    if (!players_lock[2] && enemy_players[2] == null && rewired_players[3].GetButtonDown("Start"))
                    {
                        bool bot_found = false;
                        foreach (Player p in players)
                        {
                            if (p != null && p.is_bot)
                            {
                                bot_found = true;
                                p.SwitchToPlayer();
                                players_lock[2] = true;
                                break;
                            }
                        }
                        if (!bot_found)
                            StartCoroutine(LaunchPlayerSelection(3));
                    }
                    if (!players_lock[3] && enemy_players[3] == null && rewired_players[4].GetButtonDown("Start"))
                    {
                        bool bot_found = false;
                        foreach (Player p in players)
                        {
                            if (p != null && p.is_bot)
                            {
                                bot_found = true;
                                p.SwitchToPlayer();
                                players_lock[3] = true;
                                break;
                            }
                        }
                        if (!bot_found)
                            StartCoroutine(LaunchPlayerSelection(4));
                    }
                }
                else
                {
                    int current_nb_players = GetNbLocalPlayers();
                    if (GetNbPlayers() < 4 && current_nb_players > 0 && current_nb_players < players_lock.Length && !players_lock[current_nb_players] && rewired_players[current_nb_players + 1].GetButtonDown("Start"))
                    {
                        StartCoroutine(LaunchPlayerSelection(GetNbPlayers() + 1));
                    }
                }
            }

            // for tests
            if (Toolbox.debug)
            {
                if (Input.GetKeyDown(KeyCode.F11) && !Input.GetKey(KeyCode.LeftControl))
                {
                    HideGUI();
                }
                else if (Input.GetKeyDown(KeyCode.Keypad4))
                {
                    Toolbox.difficulty = 1;
                }
                else if (Input.GetKeyDown(KeyCode.Keypad5))
                {
                    Toolbox.difficulty = 2;
                }
                else if (Input.GetKeyDown(KeyCode.Keypad6))
                {
                    Toolbox.difficulty = 3;
                }
                else if (next_level != string.Empty && Input.GetKeyDown(KeyCode.B))
                {
                    UnityEngine.PlayerPrefs.SetInt("Init", 1);
                    StartCoroutine(ReloadLevel());
                }
                else if (next_level != string.Empty && Input.GetKeyDown(KeyCode.N))
                {
                    UnityEngine.PlayerPrefs.SetInt("Init", 1);
                    StartCoroutine(EndLevel(true));
                }
                else if (Input.GetKeyDown(KeyCode.G))
                {
                    if (!scene_transition)
                    {
                        foreach (Player player in players)
                        {
                            if (player == null)
                                continue;
                            RemovePlayer(player);
                        }

                        ResetVariables();

                        PlayerPrefs.SetInt("Player1", 1);
                        StartCoroutine(ReloadLevel(false));
                    }
                }
                else if (Input.GetKeyDown(KeyCode.H))
                {
                    if (!scene_transition)
                    {
                        foreach (Player player in players)
                        {
                            if (player == null)
                                continue;
                            RemovePlayer(player);
                        }

                        ResetVariables();

                        PlayerPrefs.SetInt("Player1", 2);
                        StartCoroutine(ReloadLevel(false));
                    }
                }
                else if (Input.GetKeyDown(KeyCode.T))
                {
                    if (!scene_transition)
                    {
                        foreach (Player player in players)
                        {
                            if (player == null)
                                continue;
                            RemovePlayer(player);
                        }

                        ResetVariables();

                        PlayerPrefs.SetInt("Player1", 3);
                        StartCoroutine(ReloadLevel(false));
                    }
                }
                else if (Input.GetKeyDown(KeyCode.Y) && !scene_transition)
                {
                    foreach (Player player in players)
                    {
                        if (player == null)
                            continue;
                        RemovePlayer(player);
                    }

                    StartCoroutine(ReloadLevel(false));

                    ResetVariables();

                    PlayerPrefs.SetInt("Player1", 4);
                }
            }
        }

        // test if all players are dead
        bool all_player_dead = true;
        for (int i = 0; i < players.Length; ++i)
        {
            Player player = players[i];

            if (player == null)
                continue;

            if (!player.IsDead())
            {
                all_player_dead = false;
                break;
            }
        }

        if (all_player_dead)
        {
            // When all players are dead, an unplayed death cinematic is launched on levels that
            // force the next level; survival ends the level; anything else reloads it.
            if (force_next_level && death_cinematic != null)
            {
                if (!death_cinematic.activeSelf)
                {
                    death_cinematic.SetActive(true);
                    death_cinematic.GetComponent<CinematicDialog>().DoLaunch(Camera.main.transform.position);
                }
            }
            else if (survival)
            {
                StartCoroutine(EndLevel(true));
            }
            else
            {
                StartCoroutine(ReloadLevel());
            }
        }
        else
        {
            // self damage
            if (level_poison_timer > 0)
            {
                level_poison_timer -= delta;
                if (level_poison_timer < 0)
                {
                    for (int i = 0; i < players.Length; ++i)
                    {
                        Player player = players[i];

                        if (player == null)
                            continue;

                        if (player.GetLife() > 0)
                        {
                            player.DamagePoison(new Vector2(99, Global.level_poison_damage));
                            break;
                        }
                    }

                    level_poison_timer = 1f;
                }
            }

            // The Toolbox receives how far the main player still is from limit_scene; limit 100
            // with the player at x = 40 gives 60, and 0 is passed with no player.
            Toolbox.Instance.UpdateGame((main_player != null ? limit_scene - main_player.transform.position.x : 0));

            // Dividing by timeScale turns the scaled delta back into real seconds, so slow motion
            // does not stretch the special move; at timeScale 0.5 a 0.01 delta removes 0.02.
            if (player_special_move > 0)
            {
                player_special_move -= delta/Time.timeScale;
                if (player_special_move <= 0)
                    EndPlayerSpecialMove();
            }
        }
        
        // Enemy lists are rebuilt every 0.5 seconds, because they come from a full tag search; the
        // refresh is skipped while the first player waits.
        if (!IsPlayerWaiting())
        {
            enemies_check_cooldown -= delta;
            if (enemies_check_cooldown <= 0f)
            {
                ForceCheckEnemies();
                enemies_check_cooldown = enemies_check_cooldown_max;
            }
        }

        // Ambiance pitch drops by delta per second down to Global.min_pitch during a fatality or
        // boss death, and rises toward Global.max_pitch during berserk except in Level 5-3.
        // EndBerserk sets it back to 1.
        foreach (AudioSource source in ambiances)
        {
            if (source == null)
                continue;

            // slow ambiance
            if (fatality_playing || boss_death)
            {
                float min = Global.min_pitch;
                if (source.pitch > min)
                {
                    source.pitch -= delta;
                    if (source.pitch <= min)
                        source.pitch = min;
                }
            }

            // speed ambiance
            else if (berserk_playing && current_scene != "Level 5-3")
            {
                float min = Global.max_pitch;
                if (source.pitch < min)
                {
                    source.pitch += delta;
                    if (source.pitch >= min)
                        source.pitch = min;
                }
            }
        }
    }

    void LateUpdate()
    {
        // The body list is capped at 300 by destroying entries from the end; with 305 bodies,
        // indices 304 down to 300 are destroyed.
        if (dead_bodies.Count > 300)
        {
            for (int i = dead_bodies.Count - 1; i >= 300; --i)
            {
                DestroyObject(dead_bodies[i]);
                dead_bodies.RemoveAt(i);
            }
        }

        // fade out ambiances at the end
        if (do_end_fade)
        {
            foreach (AudioSource source in ambiances)
            {
                if (source == null)
                    continue;

                if (source.volume > 0)
                {
                    source.volume -= delta * 2;
                    if (source.volume < 0)
                        source.volume = 0f;
                }
            }
        }

        // fade in ambiances at the start
        else if (!scene_transition && scene_time < 2f)
        {
            for (int i = 0; i < ambiances_at_start.Count; ++i)
            {
                AudioSource source = ambiances_at_start[i];
                if (source == null)
                    continue;

                float max_volume = ambiances_volume_at_start[i];
                if (source.volume < max_volume)
                {
                    source.volume += delta * 2;
                    if (source.volume > max_volume)
                        source.volume = max_volume;
                }
            }
        }
    }

    /// <summary>
    /// Ignored with no players, during a transition or boss death, when already paused, or while
    /// the first player waits.
    /// </summary>
    public static void Pause(int controller)
    {
        if (nb_players == 0)
            return;

        if (scene_transition || boss_death)
            return;

        if (!IsPaused() && !IsPlayerWaiting())
        {
            Toolbox.Instance.Pause(controller);
        }
    }

    /// <summary>
    /// Paused means a time scale of exactly 0; slow motion does not count.
    /// </summary>
    public static bool IsPaused()
    {
        return Time.timeScale == 0f;
    }

    public static void ActiveBerserk(Player player)
    {
        berserk_playing = true;
        camera_zoom.ActiveBerserk(player);
        Toolbox.Instance.ActiveBerserk();
    }

    /// <summary>
    /// Berserk ends globally only when no player has berserk time left, so one player leaving
    /// berserk does not cut another's short; ambiance pitch then returns to 1.
    /// </summary>
    public static void EndBerserk()
    {
        for (int i = 0; i < players.Length; ++i)
        {
            Player player = players[i];

            if (player == null)
                continue;

            // not possible to end if someone else is still berserk
            if (player.GetBerserkTime() > 0)
                return;
        }

        berserk_playing = false;
        if (camera_zoom != null)
            camera_zoom.EndBerserk();

        foreach(AudioSource source in current_game_manager.ambiances)
        {
            if (source != null)
                source.pitch = 1f;
        }
        Toolbox.Instance.EndBerserk();
    }

    public static void ActiveFatality()
    {
        fatality_playing = true;
        Toolbox.Instance.ActiveFatality();
    }

    /// <summary>
    /// After a fatality, players near the left or right of the view are nudged 0.1 inward.
    /// </summary>
    public static void EndFatality()
    {
        fatality_playing = false;
        for (int i = 0; i < players.Length; ++i)
        {
            Player player = players[i];

            if (player == null)
                continue;

            Vector3 player_pos = player.ground_box.transform.position;
            Vector3 player_view_pos = Camera.main.WorldToScreenPoint(player_pos);
            if (player_view_pos.x < 0.1)
            {
                player.ground_box.transform.position = new Vector2(player_pos.x + 0.1f, player_pos.y);
                player.transform.position = new Vector2(player_pos.x + 0.1f, player_pos.y);
            }
            else if (player_view_pos.x > 0.9)
            {
                player.ground_box.transform.position = new Vector2(player_pos.x - 0.1f, player_pos.y);
                player.transform.position = new Vector2(player_pos.x - 0.1f, player_pos.y);
            }

            // Airborne or punched players lose their horizontal velocity and slide speed; vertical
            // velocity is kept.
            if (!player.grounded || player.punched)
            {
                player.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, player.GetComponent<Rigidbody2D>().velocity.y);
                player.slide_speed = 0f;
            }
        }
        Toolbox.Instance.EndFatality();
    }

    public static void ActivateEvent()
    {
        event_playing = true;
        Toolbox.Instance.ActivateEvent();
    }

    public static void EndEvent()
    {
        event_playing = false;
        Toolbox.Instance.EndEvent();
    }

    /// <summary>
    /// A second death while one is playing first ends the current one and forces the camera out of
    /// it, so the new one starts cleanly.
    /// </summary>
    public static void ActivatePlayerDeath()
    {
        if (player_death_playing)
        {
            EndPlayerDeath();
            camera_zoom.ForceEndPlayerDeath();
        }
        player_death_playing = true;
        Toolbox.Instance.ActivatePlayerDeath();
    }

    public static void EndPlayerDeath()
    {
        player_death_playing = false;
        Toolbox.Instance.EndPlayerDeath();
    }

    public static void ActiveDelirium()
    {
        delirium_playing = true;
        Toolbox.Instance.ActiveDelirium();
    }

    /// <summary>
    /// Delirium ends by ending every active player berserk plus the camera and Toolbox berserk
    /// effects, then clearing the delirium flag.
    /// </summary>
    public static void EndDelirium()
    {
        for (int i = 0; i < players.Length; ++i)
        {
            Player player = players[i];

            if (player == null)
                continue;

            if (player.GetBerserkTime() > 0)
                player.EndBerserk();
        }

        Camera.main.SendMessage("EndBerserk", SendMessageOptions.DontRequireReceiver);
        Toolbox.Instance.EndBerserk();

        delirium_playing = false;
        Toolbox.Instance.EndDelirium();
    }

    /// <summary>
    /// Sets the countdown that Update decreases in real time; when it reaches 0,
    /// EndPlayerSpecialMove runs.
    /// </summary>
    public static void ActivatePlayerSpecialMove(Character char_script)
    {
        player_special_move = Global.player_special_move_duration;
        Toolbox.Instance.ActivatePlayerSpecialMove();

        camera_zoom.ActivatePlayerSpecialMove(char_script);
    }

    public static void EndPlayerSpecialMove()
    {
        player_special_move = 0f;
        Toolbox.Instance.EndPlayerSpecialMove();
        camera_zoom.EndPlayerSpecialMove();
    }

    /// <summary>
    /// Boss death ends every player berserk, destroys each enemy that is neither a boss nor
    /// visible, and hands camera and Toolbox the boss-death effects. In Level 8-5 the GUI is
    /// hidden, and on the bad ending the end fade runs at speed 100.
    /// </summary>
    public static void ActiveBossDeath(Character boss_script)
    {
        boss_death = true;

        for (int i = 0; i < players.Length; ++i)
        {
            Player player = players[i];

            if (player == null)
                continue;

            if (player.GetBerserkTime() > 0)
            {
                player.EndBerserk();
            }
        }

        List<Enemy> enemies_list = GetEnemies();
        for (int i = 0; i < enemies_list.Count; ++i)
        {
            Enemy enemy = enemies_list[i];

            if (enemy == null)
                continue;

            // not boss and not visible
            if (enemy.IsBoss() || enemy.is_visible)
                continue;

            enemy.ForceDestroy();
        }

        camera_zoom.EndBerserk();
        Toolbox.Instance.EndBerserk();
        camera_zoom.ActiveBossDeath(boss_script);
        Toolbox.Instance.ActiveBossDeath();

        if (current_scene == "Level 8-5")
        {
            if (!good_ending)
                current_game_manager.fade_in_out.end_fade_speed = 100f;

            current_game_manager.HideGUI();
        }
    }

    /// <summary>
    /// Hides each player UI by setting its parent CanvasGroup alpha to 0; the objects stay active.
    /// </summary>
    public void HideGUI()
    {
        foreach (GameObject player_ui in player_uis)
        {
            player_ui.transform.parent.GetComponent<CanvasGroup>().alpha = 0f;
            Toolbox.Instance.SetTextsActivation(false);
        }
    }

    public static void EndBossDeath()
    {
        camera_zoom.EndBossDeath();
        Toolbox.Instance.EndBossDeath();
    }

    /// <summary>
    /// True while the camera is zoomed at all or time is scaled away from 1, so a pause also
    /// counts.
    /// </summary>
    public static bool IsPlayingFatality()
    {
        return camera_zoom.zoom != 0 || Time.timeScale != 1f;
    }

    // choose a player in the list for a new player
    private IEnumerator LaunchPlayerSelection(int num)
    {
        // "num" start at 1 but index begin at 0
        num--;

        players_lock[num] = true;

        int free_index = 0;
        for (int i = 0; i < players_selected.Length; ++i)
        {
            if (!players_selected[i])
            {
                free_index = i;
                break;
            }
        }

        players_selected[free_index] = true;

        // PLAYER_UI
        GameObject player_ui_object = player_uis[num];
        GameObject press_start_object = player_ui_object.transform.parent.Find("PressStart").gameObject;
        press_start_object.SetActive(false);
        player_ui_object.SetActive(true);

        PlayerSelection player_ui = player_ui_object.GetComponent<PlayerSelection>();
        player_ui.Init(num + 1, free_index, player_prefabs[free_index]);

        // wait until player is selected
        while (!player_ui.ready)
            yield return new WaitForEndOfFrame();

        // player left
        if (player_ui.cancelled)
        {
            players_selected[player_ui.GetIndex()] = false;
            players_lock[num] = false;
            // PLAYER_UI
            press_start_object.SetActive(true);
        }

        else
        {
            StartCoroutine(SpawnNewPlayer(num + 1, player_ui.GetIndex(), player_ui.GetSyringue()));
        }

        // PLAYER_UI
        player_ui_object.SetActive(false);
    }

    /// <summary>
    /// Searches forward from index+1 with wrap-around, excluding index itself; with none free it
    /// returns index. With selected = [T,F,T,F], index 2 gives 3 and index 3 wraps to 1.
    /// </summary>
    public static int GetNextFreePlayer(int index)
    {
        int ret = -1;

        // search next free player
        for (int i = index + 1; i < players_selected.Length; ++i)
        {
            if (!players_selected[i])
            {
                ret = i;
                break;
            }
        }

        // not encountered ? return first free player
        if (ret == -1)
        {
            for (int i = 0; i < index; ++i)
            {
                if (!players_selected[i])
                {
                    ret = i;
                    break;
                }
            }
        }

        return ret != -1 ? ret : index;
    }

    /// <summary>
    /// Unlike GetNextFreePlayer, the backward search includes index itself, then wraps from the
    /// end. With selected = [T,F,T,F], index 2 gives 1 and index 0 wraps to 3.
    /// </summary>
    public static int GetPreviousFreePlayer(int index)
    {
        int ret = -1;

        // search previous free player
        for (int i = index; i >= 0; --i)
        {
            if (!players_selected[i])
            {
                ret = i;
                break;
            }
        }

        // not encountered ? return last free player
        if (ret == -1)
        {
            for (int i = players_selected.Length-1; i > index; --i)
            {
                if (!players_selected[i])
                {
                    ret = i;
                    break;
                }
            }
        }

        return ret != -1 ? ret : index;
    }

    /// <summary>
    /// Moves a selection mark so two selection screens never show the same character.
    /// </summary>
    public static void PreselectFreePlayer(int old_index, int index)
    {
        players_selected[old_index] = false;
        players_selected[index] = true;
    }

    /// <summary>
    /// Reads the name from the working prefab copy, so index must be a character that is still
    /// unselected; selected entries are null.
    /// </summary>
    public static Character.Name GetCharacterName(int index)
    {
        Player temp_player = current_player_prefabs[index].GetComponentInChildren<Player>();

        return temp_player.char_name;
    }

    // the player wasn't here at the launch of the level and a new controller is connected
    public IEnumerator SpawnNewPlayer(int num_player, int index, Syringue.Type syringue_type)
    {
        if (current_player_spawn_prefabs[index] == null)
            yield break;

        spawn_in_progress[num_player-1] = true;
        PlayerPrefs.SetInt(Global.string_player + num_player, index + 1);
        PlayerPrefs.SetInt(Global.string_syringe + num_player, Syringue.GetSyringeIndex(syringue_type));
        nb_players++;

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (current_scene != "Level 1-1" && current_scene != "Level 7-4" && !versus_mode)
        {
            while (start_cinematic != null || last_start_cinematic != null || CameraFollowing.locked)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // ensure that the old player doesn't exists anymore (if we load a other scene and he is still here)
        GameObject old_player = GameObject.Find("Player" + num_player);
        if (old_player != null)
            DestroyObject(old_player);

        while (scene_transition)
            yield return new WaitForEndOfFrame();

        player_uis[num_player - 1].transform.parent.FindChild("PressStart").gameObject.SetActive(false);

        // The foreground spawn is lifted to the Foreground layer while the player enters;
        // EndPlayerJoined drops it back to Background.
        if (foreground_spawn != null)
            foreground_spawn.GetComponent<Renderer>().sortingLayerName = "Foreground";

        // (level dependant) spawn point with a big screen effect
        GameObject spawn_sprite = null;
        if (player_spawn_sprites.Length > 0)
        {
            spawn_sprite = player_spawn_sprites[index];
            if (spawn_sprite != null)
                spawn_point = spawn_sprite.transform.position;
        }
        
        // (player spawn) instantiate spawn object and wait it to be in position before instantiate player
        Vector3 dest_pos = spawn_point;
        Vector2 camera_pos = Camera.main.transform.position;
        if (versus_mode)
            dest_pos = Versus.spawn_pos[num_player - 1];
        else if (challenge_mode)
        {
            dest_pos = Camera.main.transform.position;
            dest_pos.y -= 2f;
        }
        else if (spawn_sprite == null && !SpawnInAir())
        {
            GameObject player_spawn = Instantiate(current_player_spawn_prefabs[index]);
            player_spawn.transform.position = spawn_point;

            if (spawn_sprite == null)
            {
                dest_pos = Camera.main.ViewportToWorldPoint(new Vector3(scene_time > 1f ? -0.1f : -num_player * 0.01f - 0.1f, 0.25f, 0f));
                if ((camera_pos.x - spawn_point.x) < 20f)
                    dest_pos.y = spawn_point.y;

                dest_pos.z = 0f;
            }

            // Lerps with factor delta*5 until within 0.5. If the first player is waiting after the
            // first second, the spawn object snaps 1 left and 0.5 above that player's ground box
            // and the walk ends.
            while (Vector2.Distance(player_spawn.transform.position, dest_pos) > 0.5f)
            {
                if (GetFirstPlayer() != null && GetFirstPlayer().IsWaiting() && scene_time > 1f)
                {
                    dest_pos = GetFirstPlayer().ground_box.transform.position;
                    dest_pos.x -= 1f;
                    dest_pos.y += 0.5f;
                    player_spawn.transform.position = dest_pos;
                    break;
                }

                player_spawn.transform.position = Vector2.Lerp(player_spawn.transform.position, dest_pos, delta * 5);

                yield return new WaitForEndOfFrame();
            }

            DestroyObject(player_spawn);

        }

        else if (SpawnInAir())
        {
            if (current_scene == "Level 8-5")
                dest_pos = new Vector2(GetFirstPlayer().transform.position.x, Camera.main.transform.position.y - 3f);
            else
                dest_pos = new Vector2(Camera.main.transform.position.x, Camera.main.transform.position.y - 3f);
        }

        // player appear
        current_player_spawn_prefabs[index] = null;

        GameObject new_player = Instantiate(current_player_prefabs[index]);
        
        OnPlayerJoined(new_player, index, dest_pos, num_player, syringue_type);
    }

    private void OnPlayerJoined(GameObject new_player, int index, Vector2 dest_pos, int num_player, Syringue.Type syringue_type)
    {
        StartCoroutine(EndPlayerJoined(new_player, index, dest_pos, num_player, syringue_type));
    }

    /// <summary>
    /// Finishes the join: the sprite stays hidden in versus and challenge, the character is marked
    /// taken, and the object is moved from its instantiation at the origin to dest_pos (versus uses
    /// the arena spot). After two frames the controller is bound, the player spawns and is
    /// registered and kept across loads. One second later all enemies re-pick targets, and the
    /// spawn flag is cleared.
    /// </summary>
    private IEnumerator EndPlayerJoined(GameObject new_player, int index, Vector2 dest_pos, int num_player, Syringue.Type syringue_type)
    {
        Player player = new_player.transform.GetComponentInChildren<Player>();
        if (versus_mode || challenge_mode)
            player.sprite_renderer.enabled = false;

        SelectPlayer(index);

        // position player, because he is instanciated at (0,0)
        if (!versus_mode)
            new_player.transform.position = dest_pos;
        else
            new_player.transform.position = Versus.spawn_pos[num_player - 1];

        Vector2 pos = Vector2.zero;
        player.ground_box.transform.localPosition = pos;
        player.transform.localPosition = pos;

        new_player.name = "Player" + num_player;

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // player spawns
        StartCoroutine(player.SetController(num_player, new KeyValuePair<int, Syringue.Type>(num_player, syringue_type)));
        player.Spawn(SpawnInAir());

        // Tutorial players start with no drug.
        if (current_scene == "Tutorial")
            player.syringue.drug_quantity = 0;

        players[num_player - 1] = player;
        DontDestroyOnLoad(new_player);

        camera_following.Init();

        yield return new WaitForSeconds(1f);

        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (GameObject enemy_object in enemies)
        {
            Enemy enemy = enemy_object.transform.parent.GetComponentInChildren<Enemy>();
            if (enemy != null)
            {
                enemy.FindTargets(true);
            }
        }

        if (foreground_spawn != null)
            foreground_spawn.GetComponent<Renderer>().sortingLayerName = "Background";

        spawn_in_progress[num_player - 1] = false;
        Toolbox.language.SetPlural();
    }



    /// <summary>
    /// Gives the controller a random living, visible enemy that is not CRAZY_KNIFE, DOG or CRAMP,
    /// and only when it does not already control one.
    /// </summary>
    void SelectRandomEnemy(int controller)
    {
        if (enemy_players[controller-1] != null)
            return;

        List<Enemy> enemies = GetEnemies();

        if (enemies.Count == 0)
            return;

        List<Enemy> potential_ennemies = new List<Enemy>();
        foreach(Enemy enemy in enemies)
        {
            if (enemy == null || enemy.GetLife() == 0f || !enemy.is_visible || enemy.ai_type == AI.Type.CRAZY_KNIFE || enemy.ai_type == AI.Type.DOG || enemy.ai_type == AI.Type.CRAMP)
                continue;

            potential_ennemies.Add(enemy);
        }

        if (potential_ennemies.Count == 0)
            return;

        int random_index = UnityEngine.Random.Range(0, potential_ennemies.Count);
        potential_ennemies[random_index].ActivatePlayerControls(controller);
        enemy_players[controller-1] = potential_ennemies[random_index];
    }

    /// <summary>
    /// Expects the controller to hold an enemy, which it releases first. Candidates are sorted
    /// along dir, and the first beyond the old x in that direction is taken. Otherwise the first in
    /// sort order is taken, which can be the old enemy. For dir 1, old x 5 and candidates at 2, 7,
    /// 9, the pick is 7; with only 2 and 3 it is 2. With no candidates the controller is left with
    /// none.
    /// </summary>
    void SelectNextEnemy(int controller, int dir)
    {
        float player_pos_x = enemy_players[controller - 1].transform.position.x;
        Enemy last_enemy = enemy_players[controller-1];
        enemy_players[controller - 1].DeactivatePlayerControls();
        enemy_players[controller - 1] = null;

        List<Enemy> enemies = GetEnemies();

        if (enemies.Count == 0)
            return;

        List<Enemy> potential_ennemies = new List<Enemy>();
        foreach (Enemy enemy in enemies) {
            if (enemy == null || enemy.GetLife() == 0f || !enemy.is_visible || enemy.ai_type == AI.Type.CRAZY_KNIFE || enemy.ai_type == AI.Type.DOG || enemy.ai_type == AI.Type.CRAMP)
                continue;

            potential_ennemies.Add(enemy);
        }

        if (potential_ennemies.Count == 0)
            return;

        // sort enemy to see if there's ennemy on axis pressed
        potential_ennemies.Sort(delegate(Enemy e1, Enemy e2) {
            if (dir == 1)
                return e1.transform.position.x.CompareTo(e2.transform.position.x);
            else
                return e2.transform.position.x.CompareTo(e1.transform.position.x);
        });

        for (int i = 0; i < potential_ennemies.Count; ++i)
        {
            Enemy enemy = potential_ennemies[i];
            if (enemy == last_enemy || (!(dir == 1 && enemy.transform.position.x > player_pos_x) && !(dir == -1 && enemy.transform.position.x < player_pos_x)))
                continue;

            potential_ennemies[i].ActivatePlayerControls(controller);
            enemy_players[controller - 1] = potential_ennemies[i];
            return;
        }

        // or the nearest in list
        potential_ennemies[0].ActivatePlayerControls(controller);
        enemy_players[controller - 1] = potential_ennemies[0];
    }

    public void ClearEnemyPlayer(int controller)
    {
        enemy_players[controller-1] = null;
    }

    /// <summary>
    /// Air spawns happen only in Level 3-4 from checkpoint 5 on, and in Level 8-5 after 3 seconds.
    /// </summary>
    bool SpawnInAir()
    {
        return (current_scene == "Level 3-4" && current_checkpoint >= 5) || (current_scene == "Level 8-5" && scene_time > 3f);
    }

    /// <summary>
    /// Marks the character taken and nulls both working prefabs, which SpawnNewPlayer and
    /// GetCharacterName rely on.
    /// </summary>
    public void SelectPlayer(int index)
    {
        players_selected[index] = true;
        current_player_prefabs[index] = null;
        current_player_spawn_prefabs[index] = null;
    }

    /// <summary>
    /// Restores the character's working prefabs from the inspector arrays so it can be chosen
    /// again.
    /// </summary>
    public void ReAddPlayer(int index)
    {
        players_selected[index] = false;
        current_player_spawn_prefabs[index] = player_spawn_prefabs[index];
        current_player_prefabs[index] = player_prefabs[index];
    }

    // if a player wants to leave
    public static void RemovePlayer(Player p)
    {
        players_removed.Add(p.transform.parent.gameObject);

        current_game_manager.ResetPlayer(p);

        nb_players--;
        players[p.controller - 1] = null;
        players_lock[p.input_controller - 1] = false;

        Camera.main.SendMessageUpwards("WaitAndInit", SendMessageOptions.DontRequireReceiver);
    }

    

    // makes available the character selection of the player
    protected void ResetPlayer(Player p)
    {
        switch (p.char_name)
        {
            case Character.Name.SERGEI:
                ReAddPlayer(0);
                break;
            case Character.Name.IVAN:
                ReAddPlayer(1);
                break;
            case Character.Name.NATASHA:
                ReAddPlayer(2);
                break;
            case Character.Name.BORIS:
                ReAddPlayer(3);
                break;
        }

        player_uis[p.controller - 1].transform.parent.FindChild("PressStart").gameObject.SetActive(true);
    }

    public static void SaveCheckpoint(int checkpoint)
    {
        current_checkpoint = checkpoint;
    }

    public static void ResetCheckpoint()
    {
        current_checkpoint = -1;
    }

    /// <summary>
    /// Scenes go through the "Loading" scene, which reads GameLoader.next_level, except Level
    /// 1-Intro, 7-4 and 8-6, which load directly.
    /// </summary>
    public static void LoadLevel(string name, bool with_loading = true)
    {
        GameLoader.next_level = name;
        if (name != "Level 1-Intro" && name != "Level 7-4" && name != "Level 8-6")
        {
            SceneManager.LoadScene("Loading");
        }
        else
            SceneManager.LoadScene(name);
    }

    public static void SaveGame()
    {
        Toolbox.Instance.SaveData();
    }

    /// <summary>
    /// Rebuilds the selection marks from the players actually present and unlocks empty slots;
    /// locks on filled slots stay as they were.
    /// </summary>
    public void CheckVars()
    {
        players_selected = new bool[4];
        for (int i = 0; i < players.Length; ++i)
        {
            Player current_player = players[i];
            if (current_player == null)
            {
                players_lock[i] = false;
                continue;
            }
            
            if (current_player.char_name == Character.Name.SERGEI)
            {
                players_selected[0] = true;
            }
            else if (current_player.char_name == Character.Name.IVAN)
            {
                players_selected[1] = true;
            }
            else if (current_player.char_name == Character.Name.NATASHA)
            {
                players_selected[2] = true;
            }
            else if (current_player.char_name == Character.Name.BORIS)
            {
                players_selected[3] = true;
            }
        }
    }

    public static void MissionFailed()
    {
        current_game_manager.LaunchReloadLevel();
    }

    public void LaunchReloadLevel()
    {
        StartCoroutine(ReloadLevel());
    }

    /// <summary>
    /// Clears the checkpoint so the restart goes to the level's first scene without checkpoint
    /// placement.
    /// </summary>
    public void LaunchReloadWholeLevel()
    {
        current_checkpoint = -1;
        StartCoroutine(ReloadLevel(wait: true, restart_whole_level: true));
    }

    /// <summary>
    /// When the level must advance anyway, a reload becomes EndLevel. Otherwise it saves, marks the
    /// transition, ends berserk and starts the fade. Music ends when restarting the whole level, or
    /// when the track changed or autoplay was off and no checkpoint above 0 is set; at checkpoint 3
    /// with current_music 1 it keeps playing.
    /// </summary>
    public IEnumerator ReloadLevel(bool wait = true, bool restart_whole_level = false)
    {
        if (force_next_level)
        {
            StartCoroutine(EndLevel(true));
            yield break;
        }

        Time.timeScale = 1f;
        SaveGame();
        CheckVars();
        scene_transition = true;
        CameraFollowing.locked = false;

        EndBerserk();
        fade_in_out.ForceEndScene();

        Toolbox.Instance.EndLevel(restart_whole_level || (!init_play_on_awake || current_music > 0) && (current_checkpoint <= 0));
        // One second of fade and ambiance fade-out before the load.
        if (wait)
        {
            do_end_fade = true;
            yield return new WaitForSeconds(1f); // wait end music and take fade
        }

        // good scene is loaded we can restore object to not bother the other things (between, the load occurs only one frame later)
        foreach (GameObject p in players_removed)
        {
            if (p != null)
                DestroyObject(p);
        }
        players_removed.Clear();

        scene_time = 0f;
        level_ended = Vector2.zero;

        // Survivors lose the stored life and drug so the reload starts them fresh; stats, malus,
        // UI, colliders, controls and coroutines are reset for the next scene.
        for (int i = 0; i < players.Length; ++i)
        {
            Player player = players[i];
            if (player == null)
                continue;

            PlayerPrefs.DeleteKey(Global.string_life + (i + 1));
            PlayerPrefs.DeleteKey(Global.string_drug + (i + 1));

            player.DestroyOldWeapon();
            player.ResetStats();
            player.AddMalus();
            player.ResetUI();
            player.ActivateColliders(false);
            player.LockControls();
            player.StopAllCoroutines();
        }
        Camera.main.SendMessage("EndBerserk", SendMessageOptions.DontRequireReceiver);
        Toolbox.Instance.EndBerserk();
        Soundbank.Instance.ResetSnapshot();

        // The first-start flag is set only for a whole-level restart, so EndStart forces the music
        // fade only then.
        FadeInOut.first_start = restart_whole_level;
        if (wait)
            yield return new WaitForEndOfFrame();
        LoadLevel(restart_whole_level ? GetFirstSceneOfLevel() : current_scene);
    }


    public void LaunchReturnToMenu()
    {
        StartCoroutine(ReturnToMenu());
    }

    /// <summary>
    /// Clears all player state before fading out over 1.5 seconds and loading the Menu; the menu
    /// first-launch flag is turned off.
    /// </summary>
    IEnumerator ReturnToMenu()
    {
        Time.timeScale = 1f;

        CheckVars();
        ResetVariables();

        scene_transition = true;

        fade_in_out.ForceEndScene();
        Toolbox.Instance.EndLevel(false);
        Menu.first_launch = false;
        EndBerserk();

        yield return new WaitForEndOfFrame();

        // good scene is loaded we can restore object to not bother the other things (between, the load occurs only one frame later)
        foreach (GameObject p in players_removed)
        {
            if (p != null)
                DestroyObject(p);
        }
        players_removed.Clear();

        scene_time = 0f;
        level_ended = Vector2.zero;

        do_end_fade = true;
        fade_in_out.ForceEndScene();
        yield return new WaitForSeconds(1.5f); // wait end music
        LoadLevel("Menu");
    }

    public static void EndBossLevel(Vector2 pos)
    {
        level_ended = pos;
    }

    /// <summary>
    /// Saves to file and memory, clears the checkpoint so the next scene starts at its beginning,
    /// and ends berserk. With wait it fades for 1.5 seconds, or 5 in Level 0-1.
    /// </summary>
    public IEnumerator EndLevel(bool wait)
    {
        Time.timeScale = 1f;

        SaveGame(); // save in file
        CheckVars(); // save in memory

        current_checkpoint = -1;
        scene_transition = true;
        CameraFollowing.locked = false;

        EndBerserk();
        
        Toolbox.Instance.EndLevel(music_fade_end);

        if (wait)
        {
            do_end_fade = true;
            fade_in_out.ForceEndScene();

            if (current_scene == "Level 0-1")
                yield return new WaitForSeconds(5f);
            else
                yield return new WaitForSeconds(1.5f); // wait end music and take fade
        }

        // Mid-campaign, each player's life and drug are stored per controller so the next scene
        // restores them. At the end of a level chain or in special modes, weapons are reset and
        // those keys deleted.
        if (!IsLastSceneLevel() && !versus_mode && !survival_mode && !challenge_mode)
        {
            for (int i = 0; i < players.Length; ++i)
            {
                Player player = players[i];
                if (player == null)
                    continue;

                player.Save();
                PlayerPrefs.SetFloat(Global.string_life + player.controller, player.GetLife());
                PlayerPrefs.SetFloat(Global.string_drug + player.controller, player.syringue.drug_quantity);
            }
        }
        else
        {
            if (IsLastSceneLevel())
                FadeInOut.first_start = true;

            for (int i = 0; i < players.Length; ++i)
            {
                Player player = players[i];
                if (player == null)
                    continue;

                player.ResetWeapon();
                PlayerPrefs.DeleteKey(Global.string_life + player.controller);
                PlayerPrefs.DeleteKey(Global.string_drug + player.controller);
            }
        }

        // Every surviving player is torn down the same way whichever branch ran above.
        for (int i = 0; i < players.Length; ++i)
        {
            Player player = players[i];
            if (player == null)
                continue;

            player.DestroyOldWeapon();
            player.SaveStats();
            player.ResetUI();
            player.ActivateColliders(false);
            player.LockControls();
            player.StopAllCoroutines();
            player.EndBerserk();
        }

        Camera.main.SendMessage("EndBerserk", SendMessageOptions.DontRequireReceiver);
        Toolbox.Instance.EndBerserk();
        scene_time = 0f;
        boss_death = false;
        level_ended = Vector2.zero;
        Soundbank.Instance.ResetSnapshot();
        if (current_scene != "Level 5-1")
            Toolbox.Instance.ResetFilter();

        yield return new WaitForEndOfFrame();

        // Boss levels, versus and survival load "EndScore" additively, clear enemies, merge it
        // into the current scene, drop any "Credits" object and wait until GameScore reports ready
        // before moving on.
        if (IsBossLevel() || versus_mode || survival_mode)
        {
            AsyncOperation op = SceneManager.LoadSceneAsync("EndScore", LoadSceneMode.Additive);
            GameScore.ready = false;

            while (!op.isDone)
                yield return null;

            DestroyEnemies();
            SceneManager.MergeScenes(SceneManager.GetSceneByName("EndScore"), SceneManager.GetSceneByName(current_scene));

            GameObject credits = GameObject.Find("Credits");
            if (credits != null)
                DestroyObject(credits);
            
            while (!GameScore.ready)
                yield return new WaitForEndOfFrame();
        }

        // The scene change destroys this manager; players survive because they were kept across
        // loads.
        LoadLevel(next_level); // load and destroy the game manager
    }

    
    public static bool IsFirstSceneLevel()
    {
        return current_scene == "Tutorial" || current_scene == "Level 0-1" || current_scene == "Level 1-1" || current_scene == "Level 2-1" || current_scene == "Level 3-1"
            || current_scene == "Level 4-1" || current_scene == "Level 5-1" || current_scene == "Level 6-1" || current_scene == "Level 7-1" || current_scene == "Level 8-1";
    }

    // test if it's boss level to have good image at the end (special boss => loads end before level)
    public static bool IsBossLevel()
    {
        return current_scene == "Level 1-3" || current_scene == "Level 2-3" || current_scene == "Level 3-4" || current_scene == "Level 4-4" || current_scene == "Level 5-5" || current_scene == "Level 6-3" || current_scene == "Level 7-3" || current_scene == "Level 8-5";
    }

    // same but with last scene to end game
    public static bool IsLastSceneLevel()
    {
        // The end of a level chain: Level 8-5 counts only on the bad ending and Level 8-6 only on
        // the good one.
        return current_scene == "Level 1-3" || current_scene == "Level 2-3" || current_scene == "Level 3-4" || current_scene == "Level 4-4" || current_scene == "Level 5-5" || current_scene == "Level 6-3" || current_scene == "Level 7-4" || (current_scene == "Level 8-5" && !good_ending) || (current_scene == "Level 8-6" && good_ending);
    }

    // static scripts

    public static GameObject Footprints()
    {
        return footprints;
    }

    public static GameObject Breath()
    {
        return breath;
    }

    /// <summary>
    /// Lowest non-null slot, or null with no players; "first" follows slot order, not join order.
    /// </summary>
    public static Player GetFirstPlayer()
    {
        for (int i = 0; i < 4; ++i)
        {
            if (players[i] != null)
                return players[i];
        }
        return null;
    }

    /// <summary>
    /// Each input helper scans Rewired players 1 to 4 and reports whether any pressed the action
    /// this frame; the System player in slot 0 is never checked.
    /// </summary>
    public static bool IsStartPressed()
    {
        for (int i = 1; i <= 4; ++i)
        {
            Rewired.Player player = rewired_players[i];

            if (player.GetButtonDown("Start"))
                return true;
        }

        return false;
    }

    public static bool IsNextPressed()
    {
        for (int i = 1; i <= 4; ++i)
        {
            Rewired.Player player = rewired_players[i];

            if (player.GetButtonDown("Jump") || player.GetButtonDown("Punch"))
                return true;
        }

        return false;
    }

    public static bool IsSpecialPressed()
    {
        for (int i = 1; i <= 4; ++i)
        {
            Rewired.Player player = rewired_players[i];

            if (player.GetButtonDown("Kick"))
                return true;
        }

        return false;
    }

    public static bool IsCancelPressed()
    {
        for (int i = 1; i <= 4; ++i)
        {
            Rewired.Player player = rewired_players[i];

            if (player.GetButtonDown("Grab"))
                return true;
        }

        return false;
    }

    /// <summary>
    /// The directional helpers also accept a stick past joystick_cap: above +cap for up and right,
    /// below -cap for down and left.
    /// </summary>
    public static bool IsUpPressed(float joystick_cap)
    {
        for (int i = 1; i <= 4; ++i)
        {
            Rewired.Player player = rewired_players[i];

            if (player.GetButtonDown("Up") || player.GetAxis("Vertical") > joystick_cap)
                return true;
        }

        return false;
    }

    public static bool IsDownPressed(float joystick_cap)
    {
        for (int i = 1; i <= 4; ++i)
        {
            Rewired.Player player = rewired_players[i];

            if (player.GetButtonDown("Down") || player.GetAxis("Vertical") < -joystick_cap)
                return true;
        }

        return false;
    }

    public static bool IsLeftPressed(float joystick_cap)
    {
        for (int i = 1; i <= 4; ++i)
        {
            Rewired.Player player = rewired_players[i];

            if (player.GetButtonDown("Left") || player.GetAxis("Horizontal") < -joystick_cap)
                return true;
        }

        return false;
    }

    public static bool IsRightPressed(float joystick_cap)
    {
        for (int i = 1; i <= 4; ++i)
        {
            Rewired.Player player = rewired_players[i];

            if (player.GetButtonDown("Right") || player.GetAxis("Horizontal") > joystick_cap)
                return true;
        }

        return false;
    }

    public static bool IsButtonLeftPressed()
    {
        for (int i = 1; i <= 4; ++i)
        {
            Rewired.Player player = rewired_players[i];

            if (player.GetButtonDown("Sample"))
                return true;
        }

        return false;
    }

    public static bool IsButtonRightPressed()
    {
        for (int i = 1; i <= 4; ++i)
        {
            Rewired.Player player = rewired_players[i];

            if (player.GetButtonDown("Dash"))
                return true;
        }

        return false;
    }

    public static int GetNbPlayers()
    {
        return nb_players;
    }

    /// <summary>
    /// Equals GetNbPlayers, as no networked players are counted.
    /// </summary>
    public static int GetNbLocalPlayers()
    {
        return GetNbPlayers();
    }

    public static Player[] GetPlayers()
    {
        return players;
    }

    /// <summary>
    /// A life of exactly 0 counts as dead; empty slots are skipped.
    /// </summary>
    public static List<Player> GetAlivePlayers()
    {
        List<Player> ret = new List<Player>();
        for (int i = 0; i < players.Length; ++i)
        {
            Player player = players[i];

            if (player == null || player.GetLife() == 0f)
                continue;

            ret.Add(player);
        }
        return ret;
    }
    /// <summary>
    /// Like GetAlivePlayers, but also leaves out players currently punched.
    /// </summary>
    public static List<Player> GetPunchablePlayers()
    {
        List<Player> ret = new List<Player>();
        for (int i = 0; i < players.Length; ++i)
        {
            Player player = players[i];

            if (player == null || player.GetLife() == 0f || player.punched)
                continue;

            ret.Add(player);
        }
        return ret;
    }

    /// <summary>
    /// Compacts the slots into an array sized by nb_players, so it expects the count to equal the
    /// number of non-null slots.
    /// </summary>
    public static Player[] GetAvailablePlayers()
    {
        Player[] ret = new Player[nb_players];

        int cursor = 0;
        for (int i = 0; i < players.Length; ++i)
        {
            if (players[i] != null)
                ret[cursor++] = players[i];
        }

        return ret;
    }

    /// <summary>
    /// Rebuilds both cached lists with full tag searches; Update calls it every 0.5 seconds.
    /// </summary>
    public static void ForceCheckEnemies()
    {
        enemies = GetEnemiesObject();
        berserks = GetBerserksObject();
    }

    public static List<Character> GetCharacters()
    {
        List<Character> ret = new List<Character>();

        GameObject[] characters_objects = GameObject.FindGameObjectsWithTag(Global.Tags.character);

        foreach (GameObject obj in characters_objects)
        {
            Character character = obj.GetComponentInChildren<Character>();

            if (character != null)
                ret.Add(character);
        }

        return ret;
    }

    /// <summary>
    /// Tagged objects are children; the Enemy is found through the parent. The list holds ground
    /// boxes of living, active enemies that are not DEAD_BODY and have a ground box.
    /// </summary>
    public static List<GameObject> GetEnemiesObject()
    {
        List<GameObject> ret = new List<GameObject>();

        GameObject[] enemies_objects = GameObject.FindGameObjectsWithTag("Enemy");

        foreach (GameObject obj in enemies_objects)
        {
            Enemy enemy = obj.transform.parent.GetComponentInChildren<Enemy>();

            if (enemy == null || enemy.GetLife() == 0f || enemy.ground_box == null || !enemy.gameObject.activeInHierarchy || enemy.ai_type == AI.Type.DEAD_BODY)
                continue;

            ret.Add(enemy.ground_box);
        }

        return ret;
    }

    /// <summary>
    /// Unlike GetEnemiesObject, it returns the Enemy scripts and does not require a ground box or
    /// an active object.
    /// </summary>
    public static List<Enemy> GetEnemies()
    {
        List<Enemy> ret = new List<Enemy>();

        GameObject[] enemies_objects = GameObject.FindGameObjectsWithTag("Enemy");

        foreach (GameObject obj in enemies_objects)
        {
            Enemy enemy = obj.transform.parent.GetComponentInChildren<Enemy>();

            if (enemy == null || enemy.GetLife() == 0f || enemy.ai_type == AI.Type.DEAD_BODY)
                continue;

            ret.Add(enemy);
        }

        return ret;
    }

    public static List<GameObject> GetBerserksObject()
    {
        List<GameObject> ret = new List<GameObject>();

        GameObject[] berserks_objects = GameObject.FindGameObjectsWithTag("Berserk");

        foreach (GameObject obj in berserks_objects)
        {
            Enemy enemy = obj.transform.parent.GetComponentInChildren<Enemy>();

            if (enemy == null || enemy.GetLife() == 0f || enemy.ground_box == null || !enemy.gameObject.activeInHierarchy)
                continue;

            ret.Add(enemy.ground_box);
        }

        return ret;
    }

    /// <summary>
    /// Destroys the root of every enemy and berserk found, reached through each ground box's
    /// parent.
    /// </summary>
    public static void DestroyEnemies()
    {
        List<GameObject> enemies_list = GetEnemiesObject();
        foreach (GameObject enemy_obj in enemies_list)
            DestroyObject(enemy_obj.transform.parent.gameObject);

        List<GameObject> berserks_list = GetBerserksObject();
        foreach (GameObject berserk_obj in berserks_list)
            DestroyObject(berserk_obj.transform.parent.gameObject);
    }

    /// <summary>
    /// Destroys the root of every "DeadBody" within Global.body_explosion_radius of pos; bodies
    /// with no parent are skipped.
    /// </summary>
    public static void CheckDeadBodies(Vector2 pos)
    {
        GameObject[] bodies = GameObject.FindGameObjectsWithTag("DeadBody");
        if (bodies != null)
        {
            for (int i = 0; i < bodies.Length; ++i)
            {
                if (bodies[i].transform.parent == null)
                    continue;

                if (Vector2.Distance(bodies[i].transform.position, pos) < Global.body_explosion_radius)
                    DestroyObject(bodies[i].transform.parent.gameObject);
            }
        }
    }

    /// <summary>
    /// Counts a death and returns true once the count reaches a random threshold between
    /// sample_interval.x and .y. The counter then restarts at 0, or at 1 when fewer than x-1
    /// samples were added since the last trigger, and the sample count resets. With (3, 6) and a
    /// threshold of 4.7, the fifth death triggers. The Tutorial never triggers.
    /// </summary>
    public static bool AddDead()
    {
        if (current_scene == "Tutorial")
            return false;

        nb_dead++;

        if (nb_dead >= UnityEngine.Random.Range(sample_interval.x, sample_interval.y))
        {
            nb_dead = 0;
            if (nb_sample < sample_interval.x - 1)
                nb_dead = 1;

            nb_sample = 0;

            return true;
        }

        return false;
    }

    public static void AddSample()
    {
        nb_sample++;
    }

    // time between two character arrival
    public static float GetSpawnTime()
    {
        // level 1-1 when hitting first s.d. without fatality
        if ((current_scene == "Level 1-1" && Camera.main.transform.parent.position.x < 3) || current_scene == "Level 7-4")
            return 0.01f;

        if (current_scene == "Level 5-5" && scene_time < 1f)
            return 1.4f;

        if (current_scene == "Level 8-6")
            return 0.5f;

        if (scene_time < 1f)
            return 0.6f;

        if (current_checkpoint >= 0)
            return 0.3f;

        return 0.7f;
    }

    // the coordonate where to spawn new characters
    public static float GetSpawnX()
    {
        return current_game_manager.start_x;
    }

    public static bool IsIntroDisplayed()
    {
        return !FadeInOut.is_ready;
    }

    /// <summary>
    /// The start counts as running while a start cinematic exists, scene_time is below
    /// wait_at_start or the intro fade is not ready.
    /// </summary>
    public static bool IsStartAnimationActive()
    {
        return current_game_manager.start_cinematic != null || current_game_manager.last_start_cinematic != null || scene_time < current_game_manager.wait_at_start || IsIntroDisplayed();
    }

    public static bool IsStartAnimation()
    {
        return IsStartAnimationActive() || CameraFollowing.locked;
    }

    public static bool IsPlayerWaiting()
    {
        return GetFirstPlayer() != null && GetFirstPlayer().IsWaiting(false);
    }

    public static AudioSource GetMusicSource()
    {
        return Toolbox.Instance.audio_source;
    }

    /// <summary>
    /// Maps campaign, versus and survival scene names to their level number; unknown names give 0.
    /// </summary>
    public static int GetLevel(string scene)
    {
        int level = 0;
        switch (scene)
        {
            case "Tutorial":
            case "Level 0-1":
            case "Versus 0":
            case "Survival 0":
                level = 0;
                break;

            case "Level 1-1":
            case "Level 1-2":
            case "Level 1-3":
            case "Versus 1":
            case "Survival 1":
                level = 1;
                break;

            case "Level 2-1":
            case "Level 2-2":
            case "Level 2-3":
            case "Versus 2":
            case "Survival 2":
                level = 2;
                break;

            case "Level 3-1":
            case "Level 3-2":
            case "Level 3-3":
            case "Level 3-4":
            case "Versus 3":
            case "Survival 3":
                level = 3;
                break;

            case "Level 4-1":
            case "Level 4-2":
            case "Level 4-3":
            case "Level 4-4":
            case "Versus 4":
            case "Survival 4":
                level = 4;
                break;

            case "Level 5-1":
            case "Level 5-2":
            case "Level 5-3":
            case "Level 5-4":
            case "Level 5-5":
            case "Versus 5":
            case "Survival 5":
                level = 5;
                break;

            case "Level 6-1":
            case "Level 6-2":
            case "Level 6-3":
            case "Versus 6":
            case "Survival 6":
                level = 6;
                break;

            case "Level 7-1":
            case "Level 7-2":
            case "Level 7-3":
            case "Level 7-4":
            case "Versus 7":
            case "Survival 7":
                level = 7;
                break;

            case "Level 8-1":
            case "Level 8-2":
            case "Level 8-3":
            case "Level 8-4":
            case "Level 8-5":
            case "Level 8-6":
            case "Versus 8":
            case "Survival 8":
                level = 8;
                break;

            case "Versus 9":
            case "Survival 9":
                level = 9;
                break;
        }

        return level;
    }

    /// <summary>
    /// Used for whole-level restarts: versus and survival rebuild their mode name, level 0 is the
    /// Tutorial, and campaign level 3 gives "Level 3-1".
    /// </summary>
    public string GetFirstSceneOfLevel()
    {
        if (versus)
            return "Versus " + current_level;
        else if (survival)
            return "Survival " + current_level;
        else if (current_level == 0)
            return "Tutorial";

        return "Level " + current_level + "-1";
    }

    public static bool IsSpawnInProgress()
    {
        foreach (bool ret in spawn_in_progress)
        {
            if (ret)
                return true;
        }
        return false;
    }

    public static bool IsLevelUnzoomed()
    {
        return current_scene == "Level 6-3" || current_scene == "Level 7-3" || current_scene == "Level 8-3" || current_scene == "Level 8-5" || current_scene == "Survival 7" || current_scene == "Survival 6" || current_scene == "Survival 8" || current_scene == "Level 2-3";
    }

    /// <summary>
    /// Drop-in joining is allowed only outside survival, versus, challenge and boss rush.
    /// </summary>
    private bool CanPlayerJoin()
    {
        return !survival_mode && !versus_mode && !challenge_mode && !boss_rush_mode;
    }

    /// <summary>
    /// The first call with autoplay off starts track 0. Later calls advance to the next track; past
    /// the last one, Level 0-1 sets force_next_level, so the next death or reload ends the level
    /// instead. With two tracks and autoplay on, one call plays track 1 and a second sets the flag
    /// in Level 0-1.
    /// </summary>
    public void Activate()
    {
        if (musics.Length == 0)
            return;

        if (!play_on_awake)
        {
            play_on_awake = true;
            Toolbox.Instance.LaunchMusic(musics[0], music_volume, music_fade_start);
        }
        else
        {
            if (++current_music < musics.Length)
            {
                Toolbox.Instance.LaunchMusic(musics[current_music], music_volume, music_fade_start);
            }
            else if (current_scene == "Level 0-1")
            {
                force_next_level = true;
            }
        }
    }

    /// <summary>
    /// Outside the Menu, the player on the controller slot that now owns the joystick stops being a
    /// bot. In every scene, keyboard assignment and join prompts are then refreshed.
    /// </summary>
    private void OnControllerConnected(Rewired.ControllerStatusChangedEventArgs args)
    {
        if (current_scene != "Menu")
        {
            for (int i = 1; i <= 4; ++i)
            {
                if (rewired_players[i].controllers.ContainsController(Rewired.ControllerType.Joystick, args.controllerId))
                {
                    foreach (Player player in players)
                    {
                        if (player == null)
                            continue;

                        if (player.controller == i)
                        {   
                            if (player.is_bot)
                                player.is_bot = false;
                            
                            break;
                        }
                    }

                    break;
                }
            }
        }

        CheckKeyboardAssignment();
        CheckPlayerSelections();
    }

    /// <summary>
    /// Only players on controllers 3 and 4 become bots when their joystick is about to disconnect;
    /// controllers 1 and 2 are left as they are.
    /// </summary>
    private void OnControllerPreDisconnect(Rewired.ControllerStatusChangedEventArgs args)
    {
        if (current_scene == "Menu")
            return;

        for (int i = 1; i <= 4; ++i)
        {
            if (rewired_players[i].controllers.ContainsController(Rewired.ControllerType.Joystick, args.controllerId))
            {
                foreach (Player player in players)
                {
                    if (player == null)
                        continue;

                    if (player.controller == i)
                    {
                        if (player.controller > 2)
                        {
                            player.is_bot = true;
                            player.InitAI();
                        }

                        return;
                    }
                }
            }
        }
    }

    private void OnControllerDisconnected(Rewired.ControllerStatusChangedEventArgs args)
    {
        if (current_scene == "Menu")
            CheckKeyboardAssignment();

        CheckPlayerSelections();
    }

    /// <summary>
    /// For each controller with no stored character and no player, the join prompt shows when that
    /// controller has a joystick or one of the two keyboard layouts is assigned to it.
    /// </summary>
    public void CheckPlayerSelections()
    {
        if (!CanPlayerJoin())
            return;

        for (int i = 1; i <= 4; ++i)
        {
            if (PlayerPrefs.GetInt(Global.string_player + i, -1) != -1)
                continue;

            Player player = players[i-1];
            if (player == null && player_uis[i-1] != null)
                player_uis[i-1].transform.parent.FindChild("PressStart").gameObject.SetActive(rewired_players[i].controllers.joystickCount > 0 || Remapping.GetKeyboardAssignement(0) == i || Remapping.GetKeyboardAssignement(1) == i);
        }
    }

    /// <summary>
    /// Returns the element name bound to an action, matched without regard to case: first from
    /// joystick maps for controller id player minus one, unless only_keyboard is set, then from
    /// enabled keyboard maps. With no match it returns the action name itself.
    /// </summary>
    public static string GetButtonName(string button, int player = 1, bool only_keyboard = false)
    {
        if (!only_keyboard && rewired_players[player].controllers.joystickCount > 0)
        {
            foreach (Rewired.ControllerMap map in rewired_players[player].controllers.maps.GetMaps(Rewired.ControllerType.Joystick, player - 1))
            {
                foreach (Rewired.ActionElementMap action_map in map.AllMaps)
                {
                    Rewired.InputAction action = Rewired.ReInput.mapping.GetAction(action_map.actionId);
                    
                    if (action.name.ToUpper() == button.ToUpper())
                        return action_map.elementIdentifierName;
                }
            }
        }

        foreach (Rewired.ControllerMap map in rewired_players[player].controllers.maps.GetMaps(Rewired.ControllerType.Keyboard, 0))
        {
            if (map.enabled)
            {
                foreach (Rewired.ActionElementMap action_map in map.AllMaps)
                {
                    Rewired.InputAction action = Rewired.ReInput.mapping.GetAction(action_map.actionId);

                    if (action.name.ToUpper() == button.ToUpper())
                        return action_map.elementIdentifierName;
                }
            }
        }

        return button;
    }

    public static bool IsNetworkOn()
    {
        return false;
    }

    /// <summary>
    /// Losing focus in a built game pauses as if controller 1 pressed pause, except in the Menu or
    /// when already paused.
    /// </summary>
    void OnApplicationFocus(bool focusStatus)
    {
        if (!IsNetworkOn() && !focusStatus && !Application.isEditor && current_scene != "Menu" && !IsPaused())
            Pause(1);
    }

    void OnDestroy()
    {
        Rewired.ReInput.ControllerConnectedEvent -= OnControllerConnected;
        Rewired.ReInput.ControllerPreDisconnectEvent -= OnControllerPreDisconnect;
        Rewired.ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
    }

    void OnApplicationQuit()
    {
        StopAllCoroutines();
    }
}
