/*
 * Keeps the display language, "pl" by default, and the parsed languagepack resource.
 */
using UnityEngine;
using SimpleJSON;

public class MultiLanguages : MonoBehaviour {
	public static string displayLanguage = "pl";
	public static JSONNode languagepack = JSON.Parse ((Resources.Load ("languagepack") as TextAsset).text);
}
