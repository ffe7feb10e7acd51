/*
 * Static methods let other scripts show or hide the scanning, loading, special-marker,
 * coloring-page and FPS panels and send analytics, all through the instance stored in Awake, so
 * none may run before that Awake. The static fields hold state that scripts share, such as where
 * and zawieszenie, which AssetLoader resets after a download.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Settings : MonoBehaviour {
	public GameObject UIScanning, UILoading, UIZnacznikSpecjalny, ColoringPages, FPS;
	public string analyticsUrl;

	public static string where;
	public static bool zawieszenie;
	public static List<int> losowaneTargety = new List<int> ();

	private static Settings instance;

	void Awake () {
		// A later Settings replaces an earlier one as the instance.
		instance = this;
	}

	public static void UIScanningActive (bool active) {
		instance.UIScanning.SetActive (active);
	}

	public static void UILoadingActive (bool active) {
		instance.UILoading.SetActive (active);
	}

	public static void UIZnacznikSpecjalnyActive (bool active) {
		instance.UIZnacznikSpecjalny.SetActive (active);
	}

	public static void ColoringPagesActive (bool active) {
		instance.ColoringPages.SetActive (active);
	}

	public static void FPSDetection (bool active) {
		instance.FPS.SetActive (active);
	}

	public static IEnumerator addAnalytics (string name) {
		WWW www = new WWW (instance.analyticsUrl + System.Uri.EscapeDataString (name));
		yield return www;
		if (www.error != null) {
			Debug.Log ("Analytics nie wysłane: " + www.error);
		}
	}
}
