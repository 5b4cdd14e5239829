/*
 * Drives a mission pickup, the Weapon in talkie_script. While no enemy holds it, every seek_delay
 * seconds the first idle living enemy with no target is sent after it, and the item is kept inside
 * the camera's horizontal view. Once an enemy-tagged character owns it and stays unhurt and not
 * blocking for end_delay seconds of GameManager.delta, its controls are locked each frame.
 * EndMission then plays the cinematic with that owner as speaker, sets the achievement flag and
 * destroys this object. If the owner changes, current_owner is cleared and seeking resumes.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionTalkie : MonoBehaviour {

    public Weapon talkie_script;
    public CinematicDialog cinematic;

    public float seek_delay = 1f;
    float seek_timer = 1f;

    public float end_delay = 2f;
    float end_timer = 2f;

    Character current_owner = null;
    Enemy seeker = null;

    void Start()
    {
        seek_timer = seek_delay;
        end_timer = end_delay;
    }

    void Update()
    {
        if (current_owner == null)
        {
            if (seeker == null)
            {
                seek_timer -= GameManager.delta;
                if (seek_timer < 0)
                {
                    seek_timer = seek_delay;
                    List<Enemy> enemies = GameManager.GetEnemies();
                    foreach (Enemy enemy in enemies)
                    {
                        // An enemy qualifies when it is alive, in no hit, strike, punch or catch
                        // state, has no special active, and is not already seeking a weapon.
                        if (enemy != null && enemy.GetLife() > 0 && !enemy.hited && !enemy.struck && !enemy.punched && !enemy.catched && enemy.special==0
                            && enemy.seek_weapon==null)
                        {
                            enemy.seek_weapon = talkie_script;
                            seeker = enemy;
                            break;
                        }
                    }
                }
            }
            else
            {
                // A seeker that dies or gets hurt is dropped, so the next seek round can pick
                // another enemy.
                if(seeker.GetLife() == 0 || seeker.hited || seeker.struck || seeker.punched || seeker.catched)
                {
                    seeker = null;
                }
            }

            Character owner = talkie_script.GetOwner();
            if (owner != null && owner.IsEnemyTag())
            {
                current_owner = owner;
                // Each new pickup starts a full end_delay countdown.
                end_timer = end_delay;
            }
            else if (talkie_script != null)
            {
                if (!GameManager.IsPlayingFatality())
                {
                    Vector2 ground_pos = talkie_script.ground_box.transform.position;
                    Vector2 item_pos = talkie_script.transform.position;

                    // If the item moves past the left or right edge of the screen, it and its
                    // ground box are moved to 3% or 97% of the viewport width. Their y values are
                    // kept.
                    float x = Camera.main.WorldToViewportPoint(item_pos).x;

                    if (x < 0)
                    {
                        Vector3 view_pos = Camera.main.ViewportToWorldPoint(new Vector3(0.03f, 0, 0));
                        ground_pos.x = item_pos.x = view_pos.x;
                        talkie_script.ground_box.transform.position = ground_pos;
                        talkie_script.transform.position = item_pos;
                    }
                    else if (x > 1)
                    {

                        ground_pos.x = item_pos.x = Camera.main.ViewportToWorldPoint(new Vector3(0.97f, 0, 0)).x;
                        talkie_script.ground_box.transform.position = ground_pos;
                        talkie_script.transform.position = item_pos;
                    }
                }
            }
        }
        else if (talkie_script.GetOwner() != current_owner)
        {
            current_owner = null;
        }
        else if (!current_owner.struck
                && !current_owner.hited
                && !current_owner.blocking)
        {
            // The countdown only runs while the owner is not struck, hit or blocking. It pauses in
            // those states and is not reset.
            current_owner.LockControls();

            end_timer -= GameManager.delta;
            if (end_timer < 0)
                EndMission();
        }
    }

    void EndMission()
    {
        cinematic.gameObject.SetActive(true);
        cinematic.speaker = current_owner.gameObject;
        cinematic.DoLaunch(Camera.main.transform.position);
        GameAchievements.reinforcement_called = true;
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Receives the "Activate" message, such as the one Survival.LaunchNextWave sends to objects it
    /// enables, and does nothing with it.
    /// </summary>
    void Activate()
    {
        return;
    }
}
