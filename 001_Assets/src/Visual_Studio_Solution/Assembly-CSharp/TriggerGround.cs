using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TriggerGround:MonoBehaviour
{
	public bool black_to_color;
	public bool activate_reflection;
	public Soundbank.Category audio_category = Soundbank.Category.GROUND_DIRTY_STONE;

	void OnTriggerEnter2D(Collider2D other)
	{
		if(other.transform.parent == null)
			return;

		var character = other.transform.parent.GetComponentInChildren<Character>();
		if(character != null)
		{
			// Small non-dog characters get a slimy footstep. Metal maps to metal slimy, and every
			// other category maps to dirty stone slimy.
			if(character.little_char && !character.IsDog())
				character.ChangeFootstep((audio_category == Soundbank.Category.GROUND_METAL)? Soundbank.Category.GROUND_METAL_SLIMY : Soundbank.Category.GROUND_DIRTY_STONE_SLIMY);
			else character.ChangeFootstep(audio_category);
			character.ChangeShadowType(black_to_color);
			character.ActivateMirror(activate_reflection);
		}
	}

	void OnEnable()
	{
		// For an unknown reason, the trigger collider is not fired along the player 
		// when they are spawned in a trigger collider zone, unless they are moved.
		transform.Translate(new Vector3(-0.1f, 0, 0));
	}
}
