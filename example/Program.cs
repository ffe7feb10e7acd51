// The host's part, which Unity plays on the phone: builds the scenes in code, runs frames of the engine
// stand-in and reads typed commands from standard input (see README). Usage: Example SERVER [DATA_FOLDER]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Vuforia;

/// <summary>
/// Holds the scene and marker names both built scenes need, the scene builders and the command loop
/// that drives the engine frames.
/// </summary>
public static class Program {
	public const string Skanowanie = "Skanowanie", DBName = "Znaczniki", MainTarget = "bank_18_08_01";
	/// <summary>
	/// So the SYVIRIO video stops playing 5 s of engine time after Play, which is 250 frames at the
	/// 0.02 s step.
	/// </summary>
	public const float VideoLength = 5f;

	/// <summary>
	/// Runs one command per input line until input ends or Application.Quit sets the flag; an
	/// exception from a command is only logged, so the loop goes on.
	/// </summary>
	static void Main (string[] args) {
		if (args.Length == 0) {
			Console.WriteLine ("Usage: Example SERVER_FOLDER_OR_HTTP_ADDRESS [DATA_FOLDER]");
			return;
		}
		Start (args[0], args.Length > 1 ? args[1] : "dane");
		string line;
		while (!Application.quit && (line = Console.ReadLine ()) != null) {
			try {
				Command (line);
			} catch (Exception x) {
				Debug.Log (x);
			}
		}
	}

	/// <summary>
	/// Sets persistentDataPath first, since PlayerPrefs and the download cache read it, then
	/// registers the builders and runs one frame to build Skanowanie.
	/// </summary>
	public static void Start (string server, string dataFolder) {
		Directory.CreateDirectory (dataFolder);
		Application.persistentDataPath = Path.GetFullPath (dataFolder);
		// A local folder becomes an absolute file URI, which WWW reads like an http address; the
		// trailing slash is trimmed so paths such as "/config.json" append cleanly.
		if (!server.StartsWith ("http")) server = new Uri (Path.GetFullPath (server)).AbsoluteUri;
		server = server.TrimEnd ('/');
		// Runs on each load of the scene, so a reload rebuilds it with the same server.
		Engine.scenes[Skanowanie] = () => BuildSkanowanie (server);
		Engine.scenes["SYVIRIO_Scene"] = BuildSyvirio;
		// Engine.Asset takes the prefab out of the live objects, so it never runs, but
		// Resources.Load can still hand it to Instantiate.
		GameObject prefab = new GameObject ("VideoPlayer");
		prefab.AddComponent<VideoPlaybackBehaviour> ();
		Resources.prefabs["VideoPlayer"] = Engine.Asset (prefab);
		SceneManager.LoadScene (Skanowanie);
		Engine.Frame ();
	}

	/// <summary>
	/// A blank line gives a null first word and does nothing; a command missing its argument
	/// throws, which Main logs.
	/// </summary>
	public static void Command (string line) {
		string[] w = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
		switch (w.FirstOrDefault ()) {
		case "found":
		case "lost":
			// Matches target names over all live trackables, inactive ones included.
			TrackableBehaviour tb = TrackerManager.Instance.GetStateManager ().GetTrackableBehaviours ().FirstOrDefault (t => t.TrackableName == w[1]);
			if (tb == null) Console.WriteLine ("No marker " + w[1]);
			else tb.SetStatus (w[0] == "found" ? TrackableBehaviour.Status.TRACKED : TrackableBehaviour.Status.NOT_FOUND);
			break;
		case "wait":
			// E.g. "wait 0.05" runs 3 frames (0.05, 0.03, 0.01 left, then below zero); the
			// invariant culture fixes the period as the decimal mark.
			for (float t = float.Parse (w[1], CultureInfo.InvariantCulture); t > 0 && !Application.quit; t -= Engine.step) Engine.Frame ();
			break;
		case "hold":
			// Any word but "side" means normal; side puts gravity along -y and turns the camera 90
			// degrees about x.
			bool side = w[1] == "side";
			Input.acceleration = new Vector3 (0, side ? -1 : 0, side ? 0 : -1);
			Camera.main.transform.rotation = side ? new Quaternion (0.7071f, 0, 0, 0.7071f) : Quaternion.identity;
			break;
		case "key":
			// The key is down for one frame only, as Frame clears Input.down at its end.
			Input.down.Add (Enum.Parse<KeyCode> (w[1]));
			Engine.Frame ();
			break;
		case "send":
			// Find skips inactive objects, so an inactive or unknown name gives null and the call
			// throws.
			GameObject.Find (w[1]).SendMessage (w[2]);
			break;
		case "scene":
			foreach (GameObject g in Engine.live.Where (g => g.transform.parent == null)) Print (g, "");
			break;
		case null:
			break;
		default:
			Console.WriteLine ("Commands: found NAME, lost NAME, wait SECONDS, hold side|normal, key Escape, send OBJECT METHOD, scene");
			break;
		}
	}

	static void Print (GameObject g, string indent) {
		Transform t = g.transform;
		Text text = g.GetComponent<Text> ();
		Console.WriteLine (indent + g.name + (g.activeSelf ? "" : " (off)") + " pos " + (t.parent == null ? t.position : t.localPosition)
			+ " scale " + t.localScale + (text != null ? " \"" + text.text + "\"" : ""));
		foreach (Transform child in t) Print (child.gameObject, indent + "  ");
	}

	static GameObject Child (GameObject parent, string name, bool active = true) {
		GameObject g = new GameObject (name);
		g.transform.parent = parent.transform;
		g.SetActive (active);
		return g;
	}

	/// <summary>
	/// The child tagged MainCamera is what Camera.main returns.
	/// </summary>
	static GameObject ArCamera () {
		GameObject ar = new GameObject ("ARCamera") { tag = "ARCAMERA" };
		ar.AddComponent<VuforiaBehaviour> ();
		GameObject cam = Child (ar, "Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera> ();
		return ar;
	}

	/// <summary>
	/// Of the Canvas's panels only Skanowanie and Instrukcja start active.
	/// </summary>
	static void BuildSkanowanie (string server) {
		ArCamera ();
		GameObject canvas = new GameObject ("Canvas");
		Settings s = canvas.AddComponent<Settings> ();
		s.UIScanning = Child (canvas, "Skanowanie");
		s.UILoading = Child (canvas, "Ladowanie", false);
		s.UIZnacznikSpecjalny = Child (canvas, "ZnacznikSpecjalny", false);
		s.ColoringPages = Child (canvas, "Kolorowanki", false);
		GameObject region = Child (s.ColoringPages, "Region");
		region.tag = "KolorRegion";
		region.AddComponent<Region_Capture> ();
		s.FPS = Child (canvas, "FPS", false);
		s.analyticsUrl = server + "/analytics?marker=";
		Instrukcja ins = canvas.AddComponent<Instrukcja> ();
		ins.instrukcja = Child (canvas, "Instrukcja");
		ins.telefon = Child (ins.instrukcja, "telefon");
		ins.magazyn = Child (ins.instrukcja, "magazyn");
		ins.wow = Child (ins.instrukcja, "wow");
		ins.tekst = Child (ins.instrukcja, "tekst");
		ins.tekst.AddComponent<Text> ();
		UpdateTargets ut = new GameObject ("UpdateTargets").AddComponent<UpdateTargets> ();
		ut.serverUrl = server;
		ut.DBName = DBName;
		new GameObject ("GoogleAnalytics").AddComponent<GoogleAnalyticsV4> ();
	}

	/// <summary>
	/// The download script and the UI controller are linked both ways before the first frame.
	/// </summary>
	static void BuildSyvirio () {
		GameObject ar = ArCamera ();
		SYVIRIO_DownloadTarget dt = new GameObject ("DownloadTarget").AddComponent<SYVIRIO_DownloadTarget> ();
		dt.DBName = DBName;
		dt.mainTargetName = MainTarget;
		GameObject ui = new GameObject ("UI");
		SYVIRIO_UIController c = ui.AddComponent<SYVIRIO_UIController> ();
		c.load = Child (ui, "load");
		c.httpBtn = Child (ui, "httpBtn", false);
		c.resetBtn = Child (ui, "resetBtn", false);
		c.cam = ar.GetComponentInChildren<Camera> ();
		c.videoPlayer = Child (ui, "videoPlayer", false);
		c.videoPlayer.AddComponent<VideoPlayer> ().length = VideoLength;
		c.ARcamera = ar;
		c.whitePane = Child (ui, "whitePane");
		c.syvirio_downloadTargets = dt;
		dt.ui = c;
	}
}
