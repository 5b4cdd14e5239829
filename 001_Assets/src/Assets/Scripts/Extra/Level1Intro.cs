/*
 * Plays the first level's intro: a clock counts up while this object's Animator loops, and then
 * the clock freezes, the players' animators start and the level ends. Update waits for the
 * language data and one unit of scene time, then lets Start or Escape skip to the level end. It
 * fades out the start canvas before the clock runs. CheckCycle counts loops and, at nb_cycle,
 * starts StopTime, which sets the final clock texts, sets End on the animator and ends the level
 * after a fixed schedule of waits.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Colorful;

public class Level1Intro : MonoBehaviour
{
    public Text first_text;
    public CanvasGroup start_canvas;
    public float start_canvas_fade_out_speed = 1;
    public AudioSource ambiance_source;
    public Text time_text;
    public SpriteRenderer scientist;
    public Animator[] player_animators;
    public GameObject[] player_syringues;
    public float animation_speed = 1;
    public int nb_cycle = 1;

    protected bool activated;
    protected float last_hour = 1;
    protected int cycle;
    protected Animator animator;
    protected Glitch glitch;
    protected float minutes;
    protected float hours;

    void Start()
    {
        animator = GetComponent<Animator>();
        glitch = Camera.main.GetComponent<Glitch>();
        glitch.enabled = true;
        // Tearing is on for the whole intro, and StopTime turns it off.
        glitch.Mode = Glitch.GlitchingMode.Tearing;
    }

    void Update()
    {
        if (Toolbox.language == null)
        {
            return;
        }

        // Filled in Update rather than Start because the language may load later.
        if (first_text.text == string.Empty)
        {
            first_text.text = Toolbox.language.GetData("LVL1-01").ToUpper();
        }

        if (GameManager.scene_time < 1)
        {
            return;
        }

        if (GameManager.IsStartPressed() || Input.GetKeyDown(KeyCode.Escape))
        {
            if (!GameManager.scene_transition)
            {
                // Cancels StopTime so the level is not ended twice. Setting first_start makes the
                // next scene show its chapter title.
                StopAllCoroutines();
                FadeInOut.first_start = true;
                StartCoroutine(GameObject.Find("_Game").GetComponent<GameManager>().EndLevel(true));
            }
        }

        if (start_canvas.alpha > 0)
        {
            start_canvas.alpha -= Time.deltaTime * start_canvas_fade_out_speed;
            if (start_canvas.alpha <= 0)
            {
                start_canvas.alpha = 0;
            }
        }
        else if (animation_speed != 1)
        {
            // Minutes start at 93 and count at twice animation_speed per unit of scene time. With
            // a speed of 5 and scene_time 2: floor(20) + 93 = 113, giving hours 1 and minutes 53,
            // shown as "01:53".
            minutes = Mathf.Floor(GameManager.scene_time * animation_speed * 2) + 93;
            hours = 0;

            if (minutes >= 60)
            {
                hours += Mathf.Floor(minutes / 60);

                // last_hour starts at 1, and the clock already begins in hour 1, so the first
                // change comes at 120 minutes. The first change enables the animator, and later
                // changes raise Reset unless End is set. Frames without a change clear Reset
                // again, so it acts as a one-frame pulse.
                if (last_hour != hours)
                {
                    if (!activated)
                    {
                        activated = true;
                        animator.enabled = true;
                        animator.speed = animation_speed;
                    }
                    else if (!animator.GetBool("End"))
                    {
                        animator.SetBool("Reset", true);
                    }
                }
                else
                {
                    animator.SetBool("Reset", false);
                }
                minutes -= hours * 60;
            }
            
            last_hour = hours;
            time_text.text = "0" + hours + ":" + (minutes >= 10 ? minutes + string.Empty : "0" + minutes);
            if (activated)
            {
                // Sorting from negative height: y = -1.5 gives order 150, so lower positions draw
                // in front.
                scientist.sortingOrder = (int)(-scientist.transform.position.y * 100);
            }
        }
    }

    protected void TakeSyringue(int num)
    {
        // num is 1-based, so 1 maps to element 0.
        player_syringues[num - 1].SetActive(false);
    }

    protected void ReleaseSyringue(int num)
    {
        player_syringues[num - 1].SetActive(true);
    }

    protected void CheckCycle()
    {
        cycle++;

        if (cycle == nb_cycle)
        {
            if (!animator.GetBool("End"))
            {
                StartCoroutine(StopTime());
            }
        }
    }

    IEnumerator StopTime()
    {
        yield return new WaitForSeconds(2.7f);

        time_text.text = "0" + hours + ":58";

        for (int i = 1; i < 5; i++)
        {
            // Checks PlayerPrefs keys Player1 to Player4, where -1 means unassigned. A stored
            // value is a 1-based index into player_animators.
            int player_num = PlayerPrefs.GetInt("Player" + i, -1);
            if (player_num != -1)
            {
                player_animators[player_num - 1].GetComponent<Animator>().enabled = true;
            }
        }

        animation_speed = 1;
        animator.speed = animation_speed;
        glitch.enabled = false;

        yield return new WaitForSeconds(4.5f);

        time_text.text = "0" + hours + ":59";

        yield return new WaitForSeconds(0.5f);

        CheckEnd();

        // After End is set, the level ends 6 seconds later the same way a skip does.
        yield return new WaitForSeconds(6);

        FadeInOut.first_start = true;
        StartCoroutine(GameObject.Find("_Game").GetComponent<GameManager>().EndLevel(true));
    }

    protected void CheckEnd()
    {
        animator.SetBool("Reset", false);
        animator.SetBool("End", true);
    }
}
