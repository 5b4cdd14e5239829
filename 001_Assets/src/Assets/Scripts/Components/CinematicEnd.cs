/*
 * Runs an end-of-level cutscene that walks the players through a set of waypoints and then fades
 * the scene out. A trigger contact calls Launch, which copies the player list, brings foreground
 * sprites forward, calls each player's EndLevel and arms a four-second countdown. Update then
 * either starts the credits coroutine or calls Move, which steers every player toward the
 * positions of this object's children in order. StartFade is the single exit: it ends the scene
 * through the shared FadeInOut and destroys this object. It is reached after the countdown, after
 * the last waypoint, or after the credits finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Colorful;

public class CinematicEnd : MonoBehaviour
{
    public bool drop_weapon;
    public bool pixelate;
    public GameObject[] foreground_objects;
    public bool save_end_pos;
    public Credits credits;

    protected bool credits_launched;
    protected FadeInOut fade;
    protected bool activated;
    protected List<Vector2> positions = new List<Vector2>();
    protected Vector2 first_pos = Vector2.zero;
    protected float force_end_time;
    protected List<Player> players = new List<Player>();

    protected SendMessageOptions message_option = SendMessageOptions.DontRequireReceiver;

    void Awake()
    {
        // Child positions become the waypoints in hierarchy order. positions[0] is always the
        // current target and is removed once a player reaches it.
        foreach (Transform tra in transform)
        {
            positions.Add(tra.position);
        }

        fade = GameObject.Find("_Game").GetComponent<FadeInOut>();

        first_pos = transform.position;
    }

    void Update()
    {
        // Keeps the object twitching around its starting x, because any step past first_pos.x is
        // reversed on the next frame. Awake runs before OnEnable, so first_pos is recorded before
        // OnEnable's 0.1 unit shift to the left.
        if (transform.position.x <= first_pos.x)
        {
            transform.Translate(0.1f * GameManager.delta, 0, 0);
        }
        else
        {
            transform.Translate(-0.1f * GameManager.delta, 0, 0);
        }

        if (activated)
        {
            if (credits != null)
            {
                // credits_launched ensures the coroutine starts only once. LaunchCredits also
                // clears activated, so this branch stops running.
                if (!credits_launched)
                {
                    StartCoroutine(LaunchCredits());
                    credits_launched = true;
                }
            }
            else
            {
                // Launch sets force_end_time to 4, so the fade starts after at most 4 delta units
                // even if the players never reach the waypoints. Move is skipped while a scene
                // transition is flagged.
                force_end_time -= GameManager.delta;
                if (force_end_time <= 0)
                {
                    StartFade();
                }
                else if (!GameManager.scene_transition)
                {
                    Move();
                }
            }
        }
    }

    public void Launch()
    {
        if (GameManager.current_scene == "Level 8-5" && credits == null)
        {
            GameManager.current_game_manager.next_level = "Level 8-6";
        }

        // The copied list fixes player indices for the rest of the cinematic. Index i below is
        // also the slot written in saved_end_pos.
        players = new List<Player>(GameManager.GetPlayers());

        activated = true;
        force_end_time = 4;

        if (foreground_objects != null)
        {
            foreach (GameObject plat in foreground_objects)
            {
                if (plat == null)
                {
                    continue;
                }

                SpriteRenderer sr = plat.GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    sr.sortingLayerName = "Foreground";
                    sr.sortingOrder = 2;
                }
            }
        }

        for (int i = 0; i < players.Count; i++)
        {
            Player player = players[i];
            if (player == null)
            {
                continue;
            }

            if (drop_weapon)
            {
                player.DropWeapon(true);
            }

            if (save_end_pos)
            {
                GameManager.saved_end_pos[i] = player.ground_box.transform.position;
            }

            player.EndLevel(credits != null);
        }

        // DontRequireReceiver avoids an error when nothing above the main camera handles
        // ActivateColliders.
        Camera.main.SendMessageUpwards("ActivateColliders", false, message_option);

        Toolbox.CheckEndSceneAchievements();
    }

    protected void Move()
    {
        if (positions.Count > 0)
        {
            foreach (Player player in players)
            {
                if (player == null || player.anim_info.IsName("VomitDelirium"))
                {
                    continue;
                }

                Vector2 pos = player.ground_box.transform.position;
                Vector2 target = positions[0];
                // Only the first waypoint is targeted, and the first player to come within 0.5
                // units removes it for everyone. Trace with children [A, B, C]: reaching A leaves
                // [B, C] and retargets B. Reaching B leaves [C], and since one remains, the fade
                // begins. Reaching C empties the list and returns. The next call to Move then
                // calls StartFade, and the repeated EndScene is ignored.
                if (Vector2.Distance(target, pos) < 0.5f)
                {
                    positions.RemoveAt(0);
                    if (positions.Count > 0)
                    {
                        target = positions[0];
                        if (positions.Count == 1)
                        {
                            fade.EndScene();
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // Each axis gets full input of ±1 only when the player is more than 0.2 units off,
                // so a player stops on an axis inside that band. Mathf.Sign(0) is 1, but that case
                // falls inside the band anyway.
                Vector2 dir = new Vector2(Mathf.Sign(target.x - pos.x), Mathf.Sign(target.y - pos.y));
                player.Move(Mathf.Abs(target.x - pos.x) > 0.2f ? dir.x : 0, Mathf.Abs(target.y - pos.y) > 0.2f ? dir.y : 0, 1f);
            }
        }
        else
        {
            StartFade();
        }
    }

    protected void StartFade()
    {
        fade.EndScene();
        if (pixelate)
        {
            Camera.main.GetComponent<Pixelate>().enabled = true;
        }
        // Destroying the object stops Update, which in turn stops the countdown and player
        // steering.
        Destroy(gameObject);
    }

    IEnumerator LaunchCredits()
    {
        // Clearing activated keeps Update from running the countdown or Move while the credits
        // play. has_ended is polled once per frame.
        activated = false;
        credits.Reset();
        while (!credits.has_ended)
        {
            yield return new WaitForEndOfFrame();
        }
        StartFade();
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        // Any collider triggers the cinematic, but only the first contact does, because Launch
        // sets activated.
        if (!activated)
        {
            Launch();
        }
    }

    void OnEnable()
    {
        transform.Translate(new Vector3(-0.1f, 0, 0));
    }
}
