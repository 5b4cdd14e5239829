/*
 * Shows the icon for one player's named input button on either a SpriteRenderer or a UI Image,
 * once the game data has loaded. The icon is looked up again on enable and whenever a Rewired
 * controller connects or disconnects, so it follows the current device.
 */
using UnityEngine;
using System.Collections;

public class InputSprite : MonoBehaviour {
	public int player = 1;
	public string input_name = string.Empty;
	public string input_animation = string.Empty;

	private SpriteRenderer sr;
    private UnityEngine.UI.Image image;
	private Animator anim;

	private Coroutine check_sprite_coroutine;

	void Awake () {
		sr = GetComponent<SpriteRenderer>();
        image = GetComponent<UnityEngine.UI.Image>();
        anim = GetComponentInChildren<Animator>();
	}

	void Start () {
		check_sprite_coroutine = StartCoroutine(CheckSprite());

        Rewired.ReInput.ControllerConnectedEvent += OnControllerConnected;
        Rewired.ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
    }

	public void DoCheckSprite () {
		// The coroutine handle doubles as a guard: FillSprite sets it back to null, so only one
		// lookup is pending at a time.
		if (check_sprite_coroutine == null)
			check_sprite_coroutine = StartCoroutine(CheckSprite());
	}

	private IEnumerator CheckSprite () {
		while (!Toolbox.data_loaded)
			yield return new WaitForEndOfFrame();

		FillSprite ();
	}

    private void FillSprite () {
		Sprite sprite = Toolbox.icon_bank.GetIcon(GameManager.GetButtonName(input_name, player), Iconbank.Category.NONE, player);
		if (sr != null) {
			sr.sprite = sprite;
			if (anim != null && input_animation != string.Empty)
				anim.Play("Input"+input_animation);
		}
        else if (image != null)
        {
            image.sprite = sprite;
            image.SetNativeSize();
        }
		check_sprite_coroutine = null;
	}

    void OnEnable()
    {
        DoCheckSprite();
    }

    void OnDisable()
    {
        // Clears the handle so a new lookup can start when the object is enabled again.
        check_sprite_coroutine = null;
        Rewired.ReInput.ControllerConnectedEvent -= OnControllerConnected;
        Rewired.ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
    }

    void OnControllerConnected(Rewired.ControllerStatusChangedEventArgs args)
    {
        DoCheckSprite();
    }

    void OnControllerDisconnected(Rewired.ControllerStatusChangedEventArgs args)
    {
        DoCheckSprite();
    }
}
