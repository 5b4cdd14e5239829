/*
 * Declares one sound-playing call; the category defaults to CHARACTER and the character to NONE.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal interface HasAudioManager {

	void PlaySound(string sound_name, Soundbank.Category forced_category = Soundbank.Category.CHARACTER, Character.Name char_name = Character.Name.NONE, bool hit_group = false);

}
