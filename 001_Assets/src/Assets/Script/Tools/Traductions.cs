/*
 * Holds a table of translated strings as a ScriptableObject: each TraductionData row carries a
 * key, a tone and one text per language, with feminine and plural variants for each language
 * besides the global column. Callers find a row by key with FindByKey, then ask it for one column
 * with GetText and a language code. The sheet and worksheet names are stored with the rows but
 * kept out of the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

//Classe listant l'ensemble des classes de traduction
[System.Serializable]
public class Traduction : ScriptableObject {


	/// <summary>
	/// Rows in stored order; FindByKey scans them from the start.
	/// </summary>
	public TraductionData[] dataArray;
	/// <summary>
	/// Serialized with the asset but hidden in the inspector; reached through SheetName below.
	/// </summary>
	[SerializeField][HideInInspector]
	public string sheetName = string.Empty;
	/// <summary>
	/// Serialized but hidden, like sheetName; reached through WorksheetName.
	/// </summary>
	[SerializeField][HideInInspector]
	public string worksheetName = string.Empty;

	[ExposeProperty]
	public string SheetName { get { return sheetName; } set { sheetName = value; } }

	[ExposeProperty]
	public string WorksheetName { get { return worksheetName; } set { worksheetName = value; } }

	// If data is empty, initializes dataArray with empty TraductionData
	void OnEnable(){
		// Array.Find throws on a null array, so an empty one lets FindByKey on a new asset return
		// null instead.
		if (dataArray == null) {
			dataArray = new TraductionData[0];
		}
	}

	/// <summary>
	/// Returns the first row whose Key equals key exactly, or null when none does; with duplicate
	/// keys the later rows are never found.
	/// </summary>
	public TraductionData FindByKey(string key){
		return System.Array.Find(dataArray, d => d.Key == key);
	}
}

// Classe locale avec chaque colonne des traductions existantes
[System.Serializable]
public class TraductionData{
	/// <summary>
	/// Each column is a private serialized field; its public property below is the only way other
	/// code reads or writes it.
	/// </summary>
	[SerializeField]
	private string key;
	[SerializeField]
	private string tone;
	[SerializeField]
	private string textglobal;
	[SerializeField]
	private string texteng;
	[SerializeField]
	private string textfemaleeng;
	[SerializeField]
	private string textpluraleng;
	[SerializeField]
	private string textfra;
	[SerializeField]
	private string textfemalefra;
	[SerializeField]
	private string textpluralfra;
	[SerializeField]
	private string textesp;
	[SerializeField]
	private string textfemaleesp;
	[SerializeField]
	private string textpluralesp;
	[SerializeField]
	private string textdeu;
	[SerializeField]
	private string textfemaledeu;
	[SerializeField]
	private string textpluraldeu;
	[SerializeField]
	private string textita;
	[SerializeField]
	private string textfemaleita;
	[SerializeField]
	private string textpluralita;
	[SerializeField]
	private string textpor;
	[SerializeField]
	private string textfemalepor;
	[SerializeField]
	private string textpluralpor;
	[SerializeField]
	private string textrus;
	[SerializeField]
	private string textfemalerus;
	[SerializeField]
	private string textpluralrus;
	[SerializeField]
	private string textpol;
	[SerializeField]
	private string textfemalepol;
	[SerializeField]
	private string textpluralpol;

	static Dictionary<string, int> dic;

	/// <summary>
	/// Key is the value FindByKey compares against.
	/// </summary>
	[ExposeProperty]
	public string Key { get { return key; } set { key = value; } }

	[ExposeProperty]
	public string Tone { get { return tone; } set { tone = value; } }

	[ExposeProperty]
	public string Textglobal { get { return textglobal; } set { textglobal = value; } }

	[ExposeProperty]
	public string Texteng { get { return texteng; } set { texteng = value; } }

	[ExposeProperty]
	public string Textfemaleeng{ get { return textfemaleeng; } set { textfemaleeng = value; } }

	[ExposeProperty]
	public string Textpluraleng{ get { return textpluraleng; } set { textpluraleng = value; } }

	[ExposeProperty]
	public string Textfra { get { return textfra; } set { textfra = value; } }

	[ExposeProperty]
	public string Textfemalefra{ get { return textfemalefra; } set { textfemalefra = value; } }

	[ExposeProperty]
	public string Textpluralfra{ get { return textpluralfra; } set { textpluralfra = value; } }

	[ExposeProperty]
	public string Textesp { get { return textesp; } set { textesp = value; } }

	[ExposeProperty]
	public string Textfemaleesp{ get { return textfemaleesp; } set { textfemaleesp = value; } }

	[ExposeProperty]
	public string Textpluralesp{ get { return textpluralesp; } set { textpluralesp = value; } }

	[ExposeProperty]
	public string Textdeu { get { return textdeu; } set { textdeu = value; } }

	[ExposeProperty]
	public string Textfemaledeu{ get { return textfemaledeu; } set { textfemaledeu = value; } }

	[ExposeProperty]
	public string Textpluraldeu{ get { return textpluraldeu; } set { textpluraldeu = value; } }

	[ExposeProperty]
	public string Textita { get { return textita; } set { textita = value; } }

	[ExposeProperty]
	public string Textfemaleita{ get { return textfemaleita; } set { textfemaleita = value; } }

	[ExposeProperty]
	public string Textpluralita{ get { return textpluralita; } set { textpluralita = value; } }

	[ExposeProperty]
	public string Textpor { get { return textpor; } set { textpor = value; } }

	[ExposeProperty]
	public string Textfemalepor{ get { return textfemalepor; } set { textfemalepor = value; } }

	[ExposeProperty]
	public string Textpluralpor{ get { return textpluralpor; } set { textpluralpor = value; } }

	[ExposeProperty]
	public string Textrus { get { return textrus; } set { textrus = value; } }

	[ExposeProperty]
	public string Textfemalerus{ get { return textfemalerus; } set { textfemalerus = value; } }

	[ExposeProperty]
	public string Textpluralrus{ get { return textpluralrus; } set { textpluralrus = value; } }

	[ExposeProperty]
	public string Textpol { get { return textpol; } set { textpol = value; } }

	[ExposeProperty]
	public string Textfemalepol{ get { return textfemalepol; } set { textfemalepol = value; } }

	[ExposeProperty]
	public string Textpluralpol{ get { return textpluralpol; } set { textpluralpol = value; } }

	/// <summary>
	/// Maps a code to one column: a plain code such as "FRA" gives the base text, a "_F" suffix the
	/// feminine variant and "_P" the plural, and "GLOBAL" the Textglobal column. A matched column
	/// that was never filled comes back as whatever it holds, not as "ERROR".
	/// </summary>
	public string GetText (string language) {
		switch (language) {
		case "GLOBAL":
			return Textglobal;
		// Codes are case-sensitive, so "eng" falls through to the default.
		case "ENG":
			return Texteng;
		case "ENG_F":
			return Textfemaleeng;
		case "ENG_P":
			return Textpluraleng;
		case "FRA":
			return Textfra;
		case "FRA_F":
			return Textfemalefra;
		case "FRA_P":
			return Textpluralfra;
		case "ESP":
			return Textesp;
		case "ESP_F":
			return Textfemaleesp;
		case "ESP_P":
			return Textpluralesp;
		case "DEU":
			return Textdeu;
		case "DEU_F":
			return Textfemaledeu;
		case "DEU_P":
			return Textpluraldeu;
		case "ITA":
			return Textita;
		case "ITA_F":
			return Textfemaleita;
		case "ITA_P":
			return Textpluralita;
		case "POR":
			return Textpor;
		case "POR_F":
			return Textfemalepor;
		case "POR_P":
			return Textpluralpor;
		case "RUS":
			return Textrus;
		case "RUS_F":
			return Textfemalerus;
		case "RUS_P":
			return Textpluralrus;
		case "POL":
			return Textpol;
		case "POL_F":
			return Textfemalepol;
		case "POL_P":
			return Textpluralpol;
		// An unknown or null code yields the literal text "ERROR" rather than null, so callers
		// receive a string they can display.
		default:
			return "ERROR";
		}
	}
}
