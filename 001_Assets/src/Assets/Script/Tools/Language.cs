/*
 * Loads the Traduction table once into a static shared by every instance, and picks the language
 * whose key matches the code. GetData tries the text of the current form, then the plain language,
 * then "GLOBAL", and answers empty when none holds text. GetNext and GetPrevious walk the table
 * and wrap around at either end.
 */
using UnityEngine;

// Langue courante du jeu : lit les textes de la table Traduction (Resources/Traductions)
public class Language {

	public class Info {
		public string key;
		public string name;

		public Info(string key, string name) {
			this.key = key;
			this.name = name;
		}
	}

	private static Info[] languages = {
		new Info("ENG", "English"), new Info("FRA", "Français"), new Info("ESP", "Español"), new Info("DEU", "Deutsch"),
		new Info("ITA", "Italiano"), new Info("POR", "Português"), new Info("RUS", "Русский"), new Info("POL", "Polski")
	};

	private static Traduction traduction;

	public Info current;

	// "" : masculin singulier, "_F" : féminin (Natasha seule), "_P" : pluriel (plusieurs joueurs)
	private string form = string.Empty;

	public Language(string code) {
		if (traduction == null) {
			traduction = Resources.Load("Traductions", typeof(Traduction)) as Traduction;
		}
		// An unknown code falls back to the first entry, English.
		current = System.Array.Find(languages, l => l.key == code) ?? languages[0];
	}

	public string GetData(string key) {
		TraductionData data = (traduction != null) ? traduction.FindByKey(key) : null;
		if (data == null) {
			return string.Empty;
		}

		// With form "_F" and French, "FRA_F" is tried first, then "FRA", then "GLOBAL".
		string text = (form != string.Empty) ? data.GetText(current.key + form) : null;
		if (string.IsNullOrEmpty(text)) {
			text = data.GetText(current.key);
		}
		if (string.IsNullOrEmpty(text)) {
			text = data.GetText("GLOBAL");
		}
		return text ?? string.Empty;
	}

	public string GetNext() {
		return languages[(GetIndex() + 1) % languages.Length].key;
	}

	public string GetPrevious() {
		// Adding the length keeps the index non-negative: from index 0 of 8, (0 + 8 - 1) % 8 = 7,
		// the last language.
		return languages[(GetIndex() + languages.Length - 1) % languages.Length].key;
	}

	public void SetPlural() {
		form = "_P";
	}

	public void ResetPlural(bool masculine) {
		form = masculine ? string.Empty : "_F";
	}

	private int GetIndex() {
		return System.Array.IndexOf(languages, current);
	}
}
