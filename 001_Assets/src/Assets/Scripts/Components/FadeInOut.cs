/*
 * Drives the full-screen fade and title cards at scene start and scene end through three phases:
 * launching, starting and ending. Start shows black and, on a first start with a chapter title,
 * plays the chapter animation. StartScene then runs either the versus/survival "fight" intro or
 * DoStartScene, which on a first start waits for the language data and GameLoader before launching
 * the title. Launching fades the fade image's colour, EndIntro holds the title, and starting
 * lowers the canvas alpha until the scene is marked ready. EndScene and ForceEndScene raise it
 * back to black. The static first_start flag carries over between scenes and is cleared once a
 * start finishes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Colorful;

public class FadeInOut : MonoBehaviour
{
    public CanvasGroup fade_canvas_group;
    public Color title_background_color = Color.red;
    public bool display_chapter_title;
    public CanvasGroup title_canvas_group;
    public Text chapter_text;
    public int chapter_number;
    public Text chapter_subtitle;
    public Text fight_text;
    public Text fight_text_outline;
    public CanvasGroup survival_canvas_group;
    public float launch_fade_speed = 1.5f;
    public float start_fade_speed = 1.5f;
    public float start_wait;
    public float end_fade_speed = 1.5f;

    /// <summary>
    /// Update checks these flags in this order, so launching wins if more than one is set.
    /// </summary>
    protected bool sceneLaunching, sceneStarting, sceneEnding;
    protected Color color = Color.clear;
    protected Color color_clear = Color.clear;
    protected Color color_black = Color.black;
    protected bool force;
    protected Image fade_image;
    protected float current_alpha;
    protected float fade_time;

    static public bool first_start = true;
    static public bool is_ready = false;

    void Awake()
    {
        fade_image = transform.FindChild("Fade").GetComponent<Image>();
        // Set in Awake so that gameplay sees a transition before any Start runs. It is cleared
        // only when the starting phase completes.
        GameManager.scene_transition = true;
    }

    void Start()
    {
        is_ready = false;
        fade_canvas_group.alpha = 1;

        // Without a title, first_start is cleared here, so DoStartScene skips straight to the
        // optional wait and the fade-in.
        if (first_start && display_chapter_title)
        {
            title_canvas_group.alpha = 1;
            title_canvas_group.GetComponent<Image>().color = title_background_color;
            title_canvas_group.GetComponent<Animator>().Play("Chapter" + chapter_number, -1, 0);
        }
        else
        {
            title_canvas_group.alpha = 0;
            first_start = false;
        }

        current_alpha = 1;
        fade_image.color = color = color_black;
    }

    void Update()
    {
        if (sceneLaunching)
        {
            FadeToRed();
            fade_image.color = color;
            // fade_time grows by launch_fade_speed per delta unit, so at 1.5 the colour lerp
            // completes after about 0.67 units. EndIntro then holds for Global.title_display_time.
            if (fade_time >= 1)
            {
                sceneLaunching = false;
                StartCoroutine(EndIntro());
            }
        }
        else if (sceneStarting)
        {
            FadeToClear();
            // Completion is detected at 0.1 and snapped to 0, so the alpha never ends negative or
            // fractional.
            if (current_alpha <= 0.1f)
            {
                current_alpha = 0;
                title_canvas_group.alpha = 0;
                sceneStarting = false;
                is_ready = true;
                first_start = false;
                GameManager.scene_transition = false;

                survival_canvas_group.alpha = 0;
                if (GameManager.survival)
                {
                    Toolbox.Instance.UpdateSurvivalUI(1, 0);
                }
            }
        }
        else if (sceneEnding)
        {
            FadeToBlack();
            if (current_alpha >= 0.9f)
            {
                current_alpha = 1;
                sceneEnding = false;

                if (!force)
                {
                    // SendMessage reaches every component on this GameObject that has an EndLevel
                    // method, and missing receivers are ignored. ForceEndScene sets force, so a
                    // forced end only fades to black.
                    SendMessage("EndLevel", false, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        // Applied every frame, so the canvas alpha always mirrors current_alpha in every phase.
        fade_canvas_group.alpha = current_alpha;
    }

    void FadeToRed()
    {
        fade_time += launch_fade_speed * GameManager.delta;
        // color_clear is transparent black, so the lerp only lowers alpha. Color.Lerp clamps t, so
        // fade_time past 1 stays fully clear.
        color = Color.Lerp(color_black, color_clear, fade_time);
    }

    void FadeToClear()
    {
        current_alpha -= start_fade_speed * GameManager.delta;
    }

    void FadeToBlack()
    {
        current_alpha += end_fade_speed * GameManager.delta;
    }

    public void StartScene()
    {
        // In these modes the launching phase also starts EndIntro once its colour fade completes.
        // Whichever of the two coroutines finishes first switches to starting.
        if (GameManager.versus || GameManager.survival)
        {
            sceneLaunching = true;
            StartCoroutine(EndSurvivalIntro());
        }
        else
        {
            survival_canvas_group.alpha = 0;
            StartCoroutine(DoStartScene());
        }
    }

    IEnumerator DoStartScene()
    {
        // Defers the start by two rendered frames.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (first_start)
        {
            while (Toolbox.language == null)
            {
                yield return new WaitForEndOfFrame();
            }

            while (!GameLoader.ready)
            {
                yield return new WaitForEndOfFrame();
            }

            GetComponent<AudioSource>().Play();
            // For example, chapter_number 3 gives the uppercased "CHAPTER" entry followed by " 3",
            // and the subtitle is read from the key "CHAPTER3".
            chapter_text.text = Toolbox.language.GetData("CHAPTER").ToUpper() + " " + chapter_number;
            chapter_subtitle.text = Toolbox.language.GetData("CHAPTER" + chapter_number).ToUpper();
            sceneLaunching = true;
            current_alpha = 1;
        }
        else
        {
            // Later starts show no title, and a start_wait of 0 skips the delay.
            if (start_wait != 0)
            {
                yield return new WaitForSeconds(start_wait);
            }

            sceneLaunching = false;
            sceneStarting = true;
        }
    }

    IEnumerator EndIntro()
    {
        yield return new WaitForSeconds(Global.title_display_time);
        sceneLaunching = false;
        sceneStarting = true;
    }

    IEnumerator EndSurvivalIntro()
    {
        while (Toolbox.language == null)
        {
            yield return new WaitForEndOfFrame();
        }
        string text = Toolbox.language.GetData("FIGHT").ToUpper();
        fight_text.text = text;
        fight_text_outline.text = text;
        title_canvas_group.alpha = 0;
        survival_canvas_group.alpha = 1;
        survival_canvas_group.GetComponent<Animator>().Play("3", -1, 0);
        yield return new WaitForSeconds(4);

        sceneLaunching = false;
        sceneStarting = true;
    }

    public void EndScene()
    {
        // Calls made while already ending are ignored, so the fade is not restarted from 0.
        if (sceneEnding)
            return;

        fade_image.color = color_black;
        sceneLaunching = sceneStarting = false;
        sceneEnding = true;
        // fade_image is reset to black because launching may have left it transparent. The alpha
        // then climbs from 0.
        current_alpha = 0;
    }

    public void ForceEndScene()
    {
        if (sceneEnding)
            return;

        fade_image.color = color_black;
        sceneLaunching = sceneStarting = false;
        sceneEnding = true;
        force = true;
        current_alpha = 0;
    }
}
