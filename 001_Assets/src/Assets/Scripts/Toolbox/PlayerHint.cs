/*
 * Shows a floating hint bubble above a target object, with a button icon chosen from input_string
 * and optional left and right animated arrows. Activate binds the target, restarts the bubble
 * animation and sizes the bubble through SetInput. While a target is set, FixedUpdate keeps the
 * bubble above it until Deactivate clears the target. Visibility is set through the alpha of the
 * bubble's CanvasGroup and follows the global hint setting through a Toolbox event that Start
 * subscribes to and OnDestroy removes. A "Berserk" hint hides itself after a five-second
 * coroutine, and any other input cancels that timer.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PlayerHint : MonoBehaviour
{
	public RectTransform bubble;
	public Image icon;
	public Image icon_left;
	public Image icon_right;
	public string input_string = "Sample";
    public string left_animation = string.Empty;
    public string right_animation = string.Empty;

	[HideInInspector]
	public Canvas canvas_parent;

	private CanvasGroup canvas_group;
	private GameObject target = null;
	private SpriteRenderer target_sprite;
	
    private void Awake ()
    {
		// The Canvas must sit on the bubble's direct parent; Init repeats this lookup before
		// configuring it.
		canvas_parent = bubble.transform.parent.GetComponent<Canvas> ();
	}
	
	private void Start ()
    {
		Init();
		Toolbox.ShowHintsSettingChangedEvent += OnShowHintsSettingChanged;
		Deactivate ();
	}

	private void FixedUpdate()
    {
		// canvas_group is assigned only in Activate or Deactivate, so nothing is positioned before
		// one of them has run.
		if (canvas_group == null)
			return;
		
		if (target != null)
			UpdatePosition ();
	}

	public void Init ()
    {
		canvas_parent = bubble.transform.parent.GetComponent<Canvas> ();
		canvas_parent.renderMode = RenderMode.ScreenSpaceCamera;
		canvas_parent.worldCamera = Camera.main;
		// UpdatePosition depth-sorts by height only while the sorting layer is still "Characters".
		canvas_parent.sortingLayerName = "Characters";

		Deactivate ();
	}

	public void SetInput (string new_input)
    {
		input_string = new_input;

		// If no icon is found, the bubble keeps its previous sprite and size, but the Berserk
		// timer check below still runs.
		Sprite new_icon = Toolbox.icon_bank.GetIcon(GameManager.GetButtonName(input_string), Iconbank.Category.NONE, 1);
		if (new_icon != null)
        {
			icon.sprite = new_icon;
			icon.preserveAspect = true;
			icon.SetNativeSize ();

			// Converts the sprite's world-unit bounds to UI size at a factor of 100.
			float size_x = new_icon.bounds.size.x * 100.0f;
			float size_y = new_icon.bounds.size.y * 100.0f;

            if (left_animation != string.Empty && icon_left != null)
            {
                icon_left.gameObject.GetComponent<Image>().enabled = true;
                icon_left.GetComponent<Animator>().SetBool("Up", left_animation == "Up");

                // Each shown arrow adds 52 to the width and fixes the height at 168. For example,
                // a 0.8 by 0.6 icon with both arrows gives 184 by 168, which becomes 204 by 208
                // after padding.
                size_x += 52.0f;
                size_y = 168.0f;
            }
            else if (icon_left != null)
            {
                icon_left.gameObject.GetComponent<Image>().enabled = false;
            }

            if (right_animation != string.Empty && icon_right != null)
            {
                icon_right.gameObject.GetComponent<Image>().enabled = true;
                icon_right.GetComponent<Animator>().SetBool("Up", right_animation == "Up");

                size_x += 52.0f;
                size_y = 168.0f;
            }
            else if (icon_right != null)
            {
                icon_right.gameObject.GetComponent<Image>().enabled = false;
            }

            bubble.sizeDelta = new Vector2 (size_x + 20.0f, size_y + 40.0f);
        }

		// Switching to any input other than Berserk cancels a pending auto-hide.
		if (input_string != "Berserk")
			StopCoroutine ("LaunchTimer");
	}

	private void Activate ()
    {
	}

	public void Activate (GameObject go, bool check_death = false)
    {
		// When check_death is true and at most one player remains, the hint is hidden instead of
		// shown.
		if (check_death && GameManager.GetNbPlayers () <= 1)
        {
            Deactivate ();
			return;
		}

		bubble.transform.parent.gameObject.SetActive (true);
		bubble.gameObject.SetActive (true);

		this.target_sprite = go.GetComponent<SpriteRenderer>();
		this.canvas_group = this.bubble.GetComponent<CanvasGroup>();
		this.target = go;
		canvas_group.alpha = 1.0f;

		// Restarts the Idle state from time 0 so each activation begins the animation fresh.
		bubble.GetComponent<Animator>().Play("Idle", 0, 0.0f);

		SetInput (this.input_string);
		// The target is set even when hints are turned off, so IsActivated reports true for a hint
		// with zero alpha.
		SetVisible (Toolbox.show_hints);
		UpdatePosition ();

		// The coroutine is started by name because StopCoroutine with a string only stops
		// coroutines started this way.
		if (input_string == "Berserk")
			StartCoroutine ("LaunchTimer", 5);
		else
			StopCoroutine ("LaunchTimer");
	}

	private IEnumerator LaunchTimer(float timer)
    {
		yield return new WaitForSeconds(timer);
		Deactivate ();
	}
	
	private void UpdatePosition ()
    {
		Vector2 pos = this.target.transform.position;
		
		// Height above the target's pivot is its sprite height plus 1.0 for Life or Berserk, or
		// plus 0.4 otherwise, and 2.0 without a SpriteRenderer. A 1.5-high sprite showing "Punch"
		// puts the bubble 1.9 above, rounded to two decimals.
		float y = this.target_sprite != null ? this.target_sprite.bounds.size.y + (this.input_string == "Life" || this.input_string == "Berserk" ? 1.0f : 0.4f) : 2.0f;
		this.bubble.transform.position = new Vector2(pos.x, (float)System.Math.Round(pos.y + y, 2));

		if (this.canvas_parent.sortingLayerName == "Characters")
			this.canvas_parent.sortingOrder = (int)(pos.y * -100);
	}

	public void Deactivate ()
    {
		// With no target, FixedUpdate stops moving the bubble and IsActivated returns false.
		this.target = null;
		if (this.bubble != null)
        {
			this.canvas_group = this.bubble.GetComponent<CanvasGroup>();
			SetVisible (false);
		}
	}

	private void OnShowHintsSettingChanged (bool show_hints)
    {
		if (this.target != null)
        {
			// In "Level 1-1", a setting change is ignored until the main camera has passed x = 1,
			// so the current visibility stays.
			if (GameManager.current_scene != "Level 1-1" || Camera.main.transform.position.x > 1f)
            {
				SetVisible (show_hints);
			}
		}
	}

	private void SetVisible (bool visible)
    {
		if (canvas_group != null)
			canvas_group.alpha = visible ? 1.0f : 0.0f;

		if (icon_left != null)
			icon_left.gameObject.GetComponent<Image>().enabled = visible && (left_animation != string.Empty);

		if (icon_right != null)
			icon_right.gameObject.GetComponent<Image>().enabled = visible && (right_animation != string.Empty);
	}

	public bool IsActivated ()
    {
		return this.target != null;
	}

	private void OnDestroy ()
    {
		Toolbox.ShowHintsSettingChangedEvent -= OnShowHintsSettingChanged;
	}

	private void OnDisable ()
    {
		// Stops a running Berserk timer, so a hint that is disabled mid-timer does not hide itself
		// afterwards.
		StopAllCoroutines ();
	}
}
