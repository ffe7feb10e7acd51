// Stand-ins for two plugins: GoogleAnalyticsV4 (prints the screens it would log) and Region_Capture
// (holds the image target whose region it would capture). Neither sends or draws anything.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour {
	public static GoogleAnalyticsV4 instance;
	void Awake () { instance = this; }
	public void LogScreen (string title) { Debug.Log ("GoogleAnalyticsV4 LogScreen " + title); }
}

public class Region_Capture : MonoBehaviour {
	public GameObject ImageTarget;
}
