/*
 * Plays a talking character's animations by mood and sets its position and facing. If it has a
 * child named "Shadow", that ShadowMaker is kept in CUSTOM mode and given the current sprite and
 * facing sign every frame. CheckObjects switches on, or sends Activate to, each object in
 * activate_objects.
 */
using UnityEngine;

public class Speaker : MonoBehaviour {
	
	private Animator anim;

	private SpriteRenderer sprite_renderer;
	public GameObject[] activate_objects;
	ShadowMaker shadow_maker;

	void Awake() {
		anim = GetComponent<Animator>();
		sprite_renderer = GetComponent<SpriteRenderer>();
		if( transform.childCount > 0 && transform.FindChild("Shadow") != null ) {
			shadow_maker = transform.FindChild("Shadow").GetComponent<ShadowMaker>();
		}
	}

	void Start() {
		if( shadow_maker != null ) {
			shadow_maker.Init( ShadowMaker.ShadowType.CUSTOM );
			// The facing sign comes from the parent's x scale when there is a parent, else from
			// its own, so a scale of -2 gives -1.
			shadow_maker.Animate( sprite_renderer.sprite, 0.0f, (int)Mathf.Sign( transform.parent != null ? transform.parent.localScale.x : transform.localScale.x ), Quaternion.Euler(Vector3.zero), Vector3.one );
		}
	}

	void Update() {
		if( shadow_maker != null ) {
			shadow_maker.Animate( sprite_renderer.sprite, 0.0f, (int)Mathf.Sign( transform.parent != null ? transform.parent.localScale.x : transform.localScale.x ), Quaternion.Euler(Vector3.zero), Vector3.one );
		}
	}

	public void Talk( Vector2 talk_position, int talk_dir = 1, Character.Humor humor = Character.Humor.NORMAL ) {

        // Vector2.zero means the current position is kept.
        if (talk_position != Vector2.zero)
		    transform.position = talk_position;

		switch( humor ) {
		// Each talk animation restarts from the beginning.
		case Character.Humor.HAPPY: anim.Play("TalkHappy", -1, 0.0f); break;
		case Character.Humor.NERVOUS: anim.Play("TalkNervous", -1, 0.0f); break;
		case Character.Humor.EXCITED: anim.Play("TalkExcited", -1, 0.0f); break;
		default: anim.Play("Talk", -1, 0.0f); break;
		}
		// A talk_dir of 0 keeps the facing, while other values become the x scale and reset y to
		// 1.
		if ( talk_dir != 0 ) {
			if( transform.localScale.x != talk_dir ) {
				transform.localScale = new Vector3( talk_dir, 1, 1 );
			}
		}
	}

	public void StopTalk() {
		if( anim != null ) anim = GetComponent<Animator>();
		// Nothing plays when there is no Animator or it is not initialized yet.
		if( anim == null || !anim.isInitialized ) return;
		if( GameManager.current_scene != "Tutorial" ) {
			anim.Play("Idle",  -1, 0.0f);
		} else anim.Play("Waiting", -1, 0.0f);
	}

	public void Flip() {
		transform.localScale = new Vector3( -transform.localScale.x, 1, 1 );
	}

	public void CheckObjects() {
        foreach (GameObject ao in activate_objects)
        {
            if (ao != null)
            {
                // Active objects get an Activate message, which is ignored without a receiver, and
                // inactive ones are only enabled.
                if (ao.activeSelf)
                {
                    ao.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
                }
                else ao.SetActive(true);
            }
        }
	}

}
