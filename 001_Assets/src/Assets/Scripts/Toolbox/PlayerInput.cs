/*
 * Builds a row of button icons in a UI panel from a prompt string that contains bracketed tokens
 * such as "[X]" or "[HOLD]". Activate parses up to ten tokens into the parallel lists input_icons
 * and icon_param. It then instantiates image_prefab for each sprite under button_panel and shows
 * the panel through its CanvasGroup alpha. Validate swaps the icons for a single validation
 * prefab, and Deactivate clears the panel and hides it. ClearPanel empties both lists at each
 * call, so no state carries over between prompts.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class PlayerInput : MonoBehaviour
{
	public RectTransform button_panel;
	public GameObject image_prefab;
	public GameObject validation_prefab;

	private CanvasGroup canvas_group;
	private Iconbank icon_bank;

	List<Sprite> input_icons = new List<Sprite> ();
	List<string> icon_param = new List<string>();

	private void Awake ()
    {
		canvas_group = button_panel.GetComponent<CanvasGroup> ();
		icon_bank = GetComponent<Iconbank> ();
	}

	public void Activate (string s)
    {
		ClearPanel ();
		
		int nb_holds = 0;
		// At most ten tokens are read, and any further brackets are left unparsed.
		for (int i = 0; i < 10; i++)
        {
			if (s.IndexOf ("[") == -1)
				break;
			
			int crochet = s.IndexOf ("[");
			
			// Takes the text between the first '[' and the first ']' in what remains of the
			// string.
			string input = s.Substring (crochet + 1, s.IndexOf (']') - crochet - 1);
			if (input.ToUpper () == "HOLD")
            {
				// HOLD adds no icon and instead attaches a "Hold" trigger to the icon before it.
				// For "[A][HOLD]", A adds an icon and an empty parameter and nb_holds becomes 1.
				// HOLD then inserts "Hold" at index 0, so A's image gets the trigger and the spare
				// empty entry falls past the icon count. HOLD leaves nb_holds unchanged overall.
				icon_param.Insert (--nb_holds, input[0] + input.Substring (1).ToLower ());
			}
			else if (input == "+" || input.ToUpper () == "HAMMER" || input.ToUpper () == "HAMMER_TAKEN" || input.ToUpper () == "TRASH" || input.ToUpper () == "GROUND_BODY")
            {
				// These tokens are looked up under their own name with only the first letter kept
				// as written, for example "TRASH" becomes "Trash", instead of being mapped to a
				// button.
				input_icons.Add (icon_bank.GetIcon (input[0] + input.Substring (1).ToLower (), Iconbank.Category.NONE, 0));
				icon_param.Add(string.Empty);
			}
			else
            {
				string inputMapped = GameManager.GetButtonName (input);
				input_icons.Add (icon_bank.GetIcon (inputMapped, Iconbank.Category.NONE, 0));
				icon_param.Add(string.Empty);
			}

			// Removes only the first occurrence of this token. "+" is escaped because it is a
			// regex quantifier, while other tokens go into the pattern as written.
			Regex regex = new Regex (@"\[" + (input == "+" ? @"\+" : input) + "\\]");
			s = regex.Replace (s, string.Empty, 1);

			nb_holds++;
		}

		for (int i = 0; i < input_icons.Count; ++i)
        {
			Sprite input_icon = input_icons [i];

			GameObject go = Instantiate(image_prefab);
			go.GetComponent<RectTransform>().SetParent(button_panel, false);
			go.GetComponent<Image>().sprite = input_icon;
			go.GetComponent<Image>().SetNativeSize ();

			if (icon_param [i] != string.Empty)
            {
				go.GetComponent<Animator>().SetTrigger (icon_param [i]);
			}
		}

		canvas_group.alpha = 1.0f;
	}
	
	public void Validate ()
    {
		ClearPanel ();
		
		GameObject go = Instantiate (validation_prefab);
		go.GetComponent<RectTransform>().SetParent(button_panel, false);
	}

	private void ClearPanel ()
    {
		int child_count = button_panel.transform.childCount - 1;
		for (int i = child_count; i >= 0; --i)
        {
			Destroy (button_panel.transform.GetChild (i).gameObject);
		}

		// Destroy only takes effect at the end of the frame, so detaching removes the old icons
		// from the panel at once, before new ones are added.
		button_panel.transform.DetachChildren ();
		input_icons.Clear ();
		icon_param.Clear();
	}

	public void Deactivate ()
    {
		ClearPanel ();
		canvas_group.alpha = 0.0f;
	}
}
