/*
 * Runs a step-by-step tutorial whose current step is the static state, resumed from
 * GameManager.current_checkpoint. While active, Update checks each living player against the
 * step's goal, mostly a nonzero count in stats_tuto for one move type. The first player to meet it
 * triggers Validate, which plays a sound, lights that step's light, ends enemy invulnerability and
 * clears the matching camera checkpoint. Activate advances state, but input_locked makes some
 * steps need an extra Activate call before their goal counts.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour {

    public Transform light_parent;
    private bool input_locked;
    private AudioSource audio_source;
    private Player[] players = new Player[4];
    private bool activated = true;

    /// <summary>
    /// 0 means no goal is checked; Update does nothing until Activate moves on to step 1.
    /// </summary>
    public static int state = 0;

    void Awake()
    {
        audio_source = GetComponent<AudioSource>();
    }

    // Use this for initialization
    void Start() {
        CheckPlayers();
        // A positive checkpoint resumes the tutorial at that step.
        state = GameManager.current_checkpoint > 0 ? GameManager.current_checkpoint : 0;

        // Resuming at one of these steps starts locked, so one Activate call is needed to unlock
        // the goal.
        if(state == 10 || state == 14 || state == 17 || state == 18 || state == 19)
        {
            input_locked = true;

            if(state == 18)
            {
                for (int i = 0; i < players.Length; i++)
                {
                    Player p = players[i];
                    if (p == null || p.IsDead()) continue;
                    // Players who resume at step 18 lose 5 life.
                    p.Damage(5);
                }
            }
        }
    }

    void CheckPlayers()
    {
        
        players = GameManager.GetPlayers();
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Nothing is checked on step 0, while deactivated, while a player is waiting, or during
        // the scene's first second.
        if (state == 0 || !activated || GameManager.IsPlayerWaiting() || GameManager.scene_time < 1) return;

        bool condition_met = false;
        for (int i = 0; i < players.Length; i++)
        {
            Player p = players[i];
            if (p == null || p.IsDead()) continue;

            int score = 0;
            // Most steps need at least one recorded use of a move; a missing key in stats_tuto
            // counts as not done.
            switch (state)
            {
                case 1:
                    //punch
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.PUNCH, out score) && score > 0) condition_met = true;
                    break;
                case 2:
                    //focus
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.FOCUS, out score) && score > 0) condition_met = true;
                    break;
                case 3:
                    //kick
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.KICK, out score) && score > 0) condition_met = true;
                    break;
                case 4:
                    //throw
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.THROW, out score) && score > 0) condition_met = true;
                    break;
                case 5:
                    //punch_grab
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.PUNCH_GRAB, out score) && score > 0) condition_met = true;
                    break;
                case 6:
                    //focus_grab
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.FOCUS_GRAB, out score) && score > 0) condition_met = true;
                    break;
                case 7:
                    //kick_air
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.KICK_AIR, out score) && score > 0) condition_met = true;
                    break;
                case 8:
                    //punch_ground
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.PUNCH_GROUND, out score) && score > 0) condition_met = true;
                    break;
                case 9:
                    //focus_ground
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.FOCUS_GROUND, out score) && score > 0) condition_met = true;
                    break;
                case 10:
                    //dash
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.DASH, out score) && score > 0) condition_met = true;
                    break;

                case 11:
                    //slash_punch
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.SLASH_PUNCH, out score) && score > 0) condition_met = true;
                    break;
                case 12:
                    //slash_kick
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.SLASH_KICK, out score) && score > 0) condition_met = true;
                    break;
                case 13:
                    //tackle
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.TACKLE, out score) && score > 0) condition_met = true;
                    break;
                case 14:
                    //weapon object
                    if (p.weapon != null) condition_met = true;
                    
                    break;
                case 15:
                    //kill foe with weapon
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.WEAPON, out score) && score > 0) condition_met = true;
                    break;
                case 16:
                    //kill foe with weapon focus
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.FOCUS_WEAPON, out score) && score > 0) condition_met = true;
                    break;
                case 17:
                    //pick syringue
                    if (p.syringue.IsFull()) condition_met = true;
                    break;

                case 18:
                    //life syringue
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.INJECT_LIFE, out score) && score > 0) condition_met = true;
                    break;
                case 19:
                    //berserk syringue
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.INJECT_BERSERK, out score) && score > 0 && GameManager.enemies.Count > 0) condition_met = true;
                    break;
                case 20:
                    //fatality
                    if (p.player_score.stats_tuto.TryGetValue(PlayerScore.ScoreType.FATALITY, out score) && score > 0) condition_met = true;
                    break;
                case 21:
                    //run
                    if (p.run) condition_met = true;
                    
                    break;
                default:
                    // Any state above 21 never validates.
                    condition_met = false;
                    break;
            }

            // A locked step ignores its goal until Activate unlocks it.
            if (condition_met && !input_locked)
            {
                Validate();

                // These steps advance right away through Activate; other steps stop checking and
                // wait for the next Activate call.
                if (state == 10 || state == 14 || state == 17 || state == 18)
                {
                    GameManager.camera_following.Unlock();
                    Activate();
                }
                else
                {
                    activated = false;
                }
                return;
            }
        }
    }

    void Validate()
    {
        audio_source.Play();

        // Expects a child named Light plus the step number under light_parent, such as Light5 for
        // step 5.
        light_parent.FindChild("Light" + state).GetComponent<SpriteRenderer>().enabled = true;


        List<Enemy> enemies = GameManager.GetEnemies();
        foreach (Enemy e in enemies)
        {
            // Enemies can be hurt again once the goal is met.
            e.invulnerability = false;
        }

        if(state>0)
        {
            GameObject camera_checkpoint = GameObject.Find("CameraCheckpoint"+state);
            // A step with no matching CameraCheckpoint object is skipped.
            if (camera_checkpoint != null) camera_checkpoint.GetComponent<CameraCheckpoint>().ClearCheckpoints();
        }
    }

    protected void Activate()
    {
        // Calls in the first second are ignored without advancing.
        if (GameManager.scene_time < 1) return;

        if (state == 0)
        {
            // Step 0 has no goal: it is validated at once and moves to 1.
            Validate();
        }
        else {

            activated = true;
            CheckPlayers();
            // Trace from 9: this call locks and moves to 10, the next call unlocks without
            // advancing, and meeting the dash goal then calls Activate, which moves to 11.
            if (!input_locked && (state == 9 || state == 13 || state == 16 || state == 17 || state == 18))
            {
                input_locked = true;
            }
            else if (input_locked && (state == 10 || state == 14 || state == 17 || state == 18 || state == 19))
            {
                // Unlocking keeps the same step so its goal can now be met.
                input_locked = false;
                return;
            }

        }
        state++;
    }

}
