/*
 * Xunit builds a new AppTests for each test, so the constructor gives every test its own temporary
 * server copy and data folder, and Dispose deletes them afterwards. Start resets the static app
 * state, points persistent data at the data folder and starts the program. Run feeds scripted
 * commands to Program.Command in order. Assertions read live objects by name through Obj and Text,
 * the static Settings fields, PlayerPrefs, and the console output captured in log.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

// Each test starts the example's scenes on a copy of example/serwer (a file:// server) and drives them with
// the example's commands. The engine stand-in's state is static: the tests of this one class run in turn.
public class AppTests : IDisposable {
	/// <summary>
	/// A fresh unique directory per instance keeps one test's server edits and saved data away from
	/// the next.
	/// </summary>
	readonly string dir = Directory.CreateTempSubdirectory ().FullName;
	/// <summary>
	/// Collects all console output once the constructor redirects it, so tests can search it for
	/// opened URLs, analytics calls, video plays and errors.
	/// </summary>
	readonly StringWriter log = new StringWriter ();
	string Server { get { return Path.Combine (dir, "serwer"); } }
	string Data { get { return Path.Combine (dir, "dane"); } }

	public AppTests () {
		Directory.CreateDirectory (Server);
		// Only the top-level files of the serwer folder beside the test binary are copied, not
		// subfolders.
		foreach (string f in Directory.GetFiles (Path.Combine (AppContext.BaseDirectory, "serwer")))
			File.Copy (f, Path.Combine (Server, Path.GetFileName (f)));
		string config = Path.Combine (Server, "config.json");
		File.WriteAllText (config, File.ReadAllText (config).Replace ("SERWER", new Uri (Server).AbsoluteUri));
		// Console.SetOut is process-wide, so log sees only output written after this constructor
		// ran.
		Console.SetOut (log);
	}

	public void Dispose () {
		// The recursive delete also removes the data folder with the saved dataset and
		// preferences.
		Directory.Delete (dir, true);
	}

	// A new start of the app: its static state is fresh, PlayerPrefs stay in the data folder.
	void Start (bool instructionSeen = true) {
		// These statics would otherwise carry over from an earlier Start or an earlier test.
		Settings.where = null;
		Settings.zawieszenie = false;
		Settings.losowaneTargety.Clear ();
		Application.quit = false;
		// The data folder is kept across repeated Start calls within a test, so saved PlayerPrefs
		// persist as on a real restart.
		Directory.CreateDirectory (Data);
		Application.persistentDataPath = Data;
		// By default the instruction counts as already seen so it stays out of the way; passing
		// false lets the first-start test watch it play.
		if (instructionSeen) PlayerPrefs.SetInt ("Instrukcja", 1);
		Program.Start (Server, Data);
		// One simulated second passes before the tests make their first assertions, such as the
		// config check right after Start.
		Run ("wait 1");
	}

	// A Polish phone takes a decimal comma; the config's numbers keep their dot.
	void PolishPhone () {
		// pl-PL uses a comma as the decimal separator.
		CultureInfo.CurrentCulture = new CultureInfo ("pl-PL");
		string config = Path.Combine (Server, "config.json");
		// The version becomes "1.0", so a number read with the current culture rather than an
		// invariant one would be misread under pl-PL.
		File.WriteAllText (config, File.ReadAllText (config).Replace ("\"Version\": \"1\"", "\"Version\": \"1.0\""));
	}

	void StartSyvirio () {
		Start ();
		// Finding this marker starts the Syvirio flow that the last four tests check.
		Run ("found bank_18_08_01", "wait 0.2");
	}

	void Run (params string[] commands) {
		// Commands run one after another; "wait N" lets N seconds of app time pass before the next
		// command.
		foreach (string c in commands) Program.Command (c);
	}

	static GameObject Obj (string name) {
		// Searches live objects, inactive ones included. First throws if no object matches the
		// name, which fails the test.
		return Engine.live.First (g => g.name == name);
	}

	string Text (string name) {
		// Returns null when the text was never set, which the replay test relies on.
		return Obj (name).GetComponent<Text> ().text;
	}

	[Fact]
	public void InstructionPlaysOnFirstStartThenHidesAndIsRemembered () {
		Start (instructionSeen: false);
		// After two seconds in total the first instruction line shows; five more give instr_wow
		// while the app is suspended; three more close the instruction.
		Run ("found menu_01", "wait 0.1", "lost menu_01", "wait 1.9");
		Assert.Equal ((string)MultiLanguages.languagepack["pl"]["instr_skanuj"], Text ("tekst"));
		Run ("wait 5");
		Assert.Equal ((string)MultiLanguages.languagepack["pl"]["instr_wow"], Text ("tekst"));
		Assert.True (Obj ("Instrukcja").activeSelf);
		Assert.True (Settings.zawieszenie);
		Run ("wait 3");
		Assert.False (Obj ("Instrukcja").activeSelf);
		Assert.Equal ("menu", Settings.where);
		Assert.False (Settings.zawieszenie);
		Assert.True (PlayerPrefs.HasKey ("Instrukcja"));
	}

	[Fact]
	public void InstructionDoesNotReplayOnceRememberedButTheHelpButtonReplaysIt () {
		Start ();
		Run ("wait 3");
		// With the instruction remembered, nothing has written to the text after three seconds.
		Assert.Null (Text ("tekst"));
		Run ("send Canvas PlayInstruction");
		Assert.Equal ((string)MultiLanguages.languagepack["pl"]["instr_znajdz"], Text ("tekst"));
		// Eleven seconds cover the whole replay started by the help button.
		Run ("wait 11");
		Assert.False (Obj ("Instrukcja").activeSelf);
	}

	[Fact]
	public void ConfigAndDatasetComeFromTheServerAndEveryMarkerGetsAHandler () {
		Start ();
		Assert.Equal (File.ReadAllText (Path.Combine (Server, "config.json")), PlayerPrefs.GetString ("Config"));
		Assert.Equal ("https://www.bank.example/oferta", (string)UpdateTargets.config["Assets"]["link_01"]["Url"]);
		Assert.True (File.Exists (Path.Combine (Data, "Znaczniki.dat")));
		TrackableBehaviour[] markers = TrackerManager.Instance.GetStateManager ().GetTrackableBehaviours ().ToArray ();
		// Every one of the 12 dataset markers gets its own object, named after its trackable.
		Assert.Equal (12, markers.Length);
		Assert.All (markers, t => Assert.Equal (t.TrackableName, t.name));
		Assert.All (markers, t => Assert.NotNull (t.GetComponent<DefaultTrackableEventHandler> ()));
	}

	[Fact]
	public void AnAssetIsPlacedOnItsMarkerWhenFoundAndRemovedWhenLost () {
		PolishPhone ();
		Start ();
		Run ("found model_01");
		Assert.True (Obj ("Ladowanie").activeSelf);
		Assert.Contains ("GoogleAnalyticsV4 LogScreen model_01", log.ToString ());
		Run ("wait 0.1");
		GameObject model = GameObject.Find ("Model");
		Assert.Equal ("model_01", model.transform.parent.name);
		Assert.Equal ("TempObject", model.tag);
		// The placement values come from the config entry for model_01 and must survive parsing
		// under pl-PL.
		Assert.Equal (0.1f, model.transform.localPosition.y);
		Assert.Equal (180, model.transform.localEulerAngles.y);
		Assert.False (Obj ("Ladowanie").activeSelf);
		Assert.Equal ("ar", Settings.where);
		Run ("lost model_01");
		// Unity's bool conversion is false for a destroyed object, so this checks the model was
		// removed.
		Assert.False (model);
		Assert.True (Obj ("Skanowanie").activeSelf);
		Assert.Equal ("skanowanie", Settings.where);
	}

	[Fact]
	public void SidewaysLayoutOnlyWhenHeldSidewaysWithSideVersion1 () {
		Start ();
		Run ("hold side", "found model_01", "wait 0.1");
		// Side scale 2 for model_01 and 0.5 for kolor_01 only while held sideways; held normally
		// the scale is 1.
		Assert.Equal (2, GameObject.Find ("Model").transform.localScale.x);
		Run ("lost model_01", "found kolor_01", "wait 0.1");
		Assert.Equal (0.5f, GameObject.Find ("Model").transform.localScale.x);
		Run ("lost kolor_01", "hold normal", "found model_01", "wait 0.1");
		Assert.Equal (1, GameObject.Find ("Model").transform.localScale.x);
	}

	[Fact]
	public void Test1VersionRisesOnEveryFind () {
		Start ();
		Run ("found test1", "wait 0.1", "lost test1", "found test1", "wait 0.1");
		// Two finds leave the handler's content at version 2 and the stored preference at 3.
		Assert.Equal (2, Obj ("test1").GetComponent<DefaultTrackableEventHandler> ().content.Version);
		Assert.Equal (3, PlayerPrefs.GetInt ("test1version"));
		Assert.NotNull (GameObject.Find ("Model"));
	}

	[Fact]
	public void SpecialsAreDrawnWithoutRepeatsAndADrawnLinkOpensItsOwnUrl () {
		Start ();
		Run ("found specjalny_01", "wait 0.1", "lost specjalny_01", "found specjalny_01", "wait 0.1", "lost specjalny_01");
		Assert.Contains ("OpenURL https://www.bank.example/niespodzianka", log.ToString ());
		Assert.Contains ("VideoPlaybackBehaviour plays " + new Uri (Server).AbsoluteUri + "/niespodzianka.mp4", log.ToString ());
		// Two finds draw both specials, so the draw list is empty afterwards.
		Assert.Empty (Settings.losowaneTargety);
		Assert.True (Obj ("ZnacznikSpecjalny").activeSelf);
	}

	[Fact]
	public void TeczkaPlaysItsMovieOnOddFindsOnlyAndProspectAsksForItsScene () {
		Start ();
		Run ("found teczka_01", "lost teczka_01", "found teczka_01", "lost teczka_01", "found teczka_01", "lost teczka_01");
		// Three finds give two movie plays, on the first and third.
		Assert.Equal (2, log.ToString ().Split ('\n').Count (l => l.StartsWith ("PlayFullScreenMovie")));
		Assert.False (Settings.zawieszenie);
		Assert.False (Obj ("Ladowanie").activeSelf);
		Run ("found prospect_01");
		// This log line shows that a load of the scene was attempted.
		Assert.Contains ("Scene 'AnimationScene' is not in the build", log.ToString ());
	}

	[Fact]
	public void ColorShowsTheColouringPagesOnItsMarkerAndDownloadsLikeAnAsset () {
		Start ();
		Run ("found kolor_01", "wait 0.1");
		Assert.True (Obj ("Kolorowanki").activeSelf);
		Assert.Same (Obj ("kolor_01"), Obj ("Region").GetComponent<Region_Capture> ().ImageTarget);
		Assert.Equal ("kolor_01", GameObject.Find ("Model").transform.parent.name);
		Run ("lost kolor_01");
		Assert.False (Obj ("Kolorowanki").activeSelf);
		Assert.Null (GameObject.Find ("Model"));
	}

	[Fact]
	public void LostUndoesWhatEachTypeSetUp () {
		PolishPhone ();
		Start ();
		Run ("found model_01", "lost model_01");
		// The cleanup is not immediate: right after lost the app still reports "ar" until 0.1 s
		// has passed.
		Assert.Equal ("ar", Settings.where);
		Run ("wait 0.1");
		Assert.Null (GameObject.Find ("Model"));
		Assert.Equal ("skanowanie", Settings.where);

		Run ("found stala_01", "wait 0.1", "lost stala_01");
		// Losing stala_01 leaves the model detached at the root and the camera at z -30.
		Assert.Null (GameObject.Find ("Model").transform.parent);
		Assert.Equal (-30, Obj ("ARCamera").transform.position.z);

		Run ("found link_01");
		Assert.Contains ("OpenURL https://www.bank.example/oferta", log.ToString ());
		Run ("lost link_01");
		Assert.Equal ("skanowanie", Settings.where);

		Run ("found wideo_01", "wait 0.1");
		GameObject video = GameObject.FindGameObjectWithTag ("TempObject");
		Assert.Equal ("wideo_01", video.transform.parent.name);
		Assert.Contains ("VideoPlaybackBehaviour plays " + new Uri (Server).AbsoluteUri + "/film.mp4", log.ToString ());
		Run ("lost wideo_01");
		Assert.False (video);
		Assert.False (Settings.zawieszenie);

		Run ("found menu_01", "wait 0.1", "lost menu_01");
		// The menu marker suspends the app, so the next link_01 opens no second URL.
		Assert.True (Settings.zawieszenie);
		Run ("found link_01");
		Assert.Single (log.ToString ().Split ('\n'), l => l.StartsWith ("OpenURL"));
	}

	[Fact]
	public void AMarkerWithoutEntryOrAFailedDownloadLeavesTheAppReadyForTheNextMarker () {
		Start ();
		Run ("found bez_wpisu");
		Assert.Null (Settings.where);
		Assert.False (Settings.zawieszenie);
		Assert.True (Obj ("Skanowanie").activeSelf);

		// Removing the bundle makes the model download fail.
		File.Delete (Path.Combine (Server, "model.bundle"));
		Run ("found model_01", "wait 0.1");
		Assert.Contains ("Błąd pobierania", log.ToString ());
		Assert.False (Settings.zawieszenie);
		Assert.False (Obj ("Ladowanie").activeSelf);
		Run ("lost model_01", "found link_01");
		Assert.Contains ("OpenURL https://www.bank.example/oferta", log.ToString ());
	}

	[Fact]
	public void SyvirioDownloadsItsModelPlaysTheIntroThenShowsModelAndButtons () {
		PolishPhone ();
		StartSyvirio ();
		Assert.True (Obj ("DownloadTarget"));
		Assert.False (Obj ("model_01").activeSelf);
		Assert.False (Obj ("load").activeSelf);
		Assert.True (Obj ("videoPlayer").activeSelf);
		Assert.False (Obj ("test01").activeSelf);
		// The buttons appear between 2.5 and 3.5 seconds after the intro video's length has
		// passed.
		Run ("wait " + (Program.VideoLength + 2.5f).ToString (CultureInfo.InvariantCulture));
		Assert.False (Obj ("httpBtn").activeSelf);
		Run ("wait 1");
		Assert.True (Obj ("httpBtn").activeSelf);
		Assert.True (Obj ("resetBtn").activeSelf);
		Assert.False (Obj ("videoPlayer").activeSelf);
		Assert.True (Obj ("Model").activeSelf);
		Run ("found bank_18_08_01");
		Assert.True (Obj ("test01").activeSelf);
		Run ("lost bank_18_08_01");
		// Losing the marker hides test01's renderer instead of deactivating the object.
		Assert.False (Obj ("test01").GetComponent<Renderer> ().enabled);
	}

	[Fact]
	public void HttpButtonOpensTheBankPage () {
		StartSyvirio ();
		Run ("send UI httpBtnClicked");
		Assert.Contains ("OpenURL https://www.bank.example/praktyki", log.ToString ());
	}

	[Fact]
	public void ResetButtonRestartsTest01 () {
		StartSyvirio ();
		Run ("wait 9", "found bank_18_08_01", "send UI resetBtnClicked");
		Assert.True (Obj ("test01").activeSelf);
		// A reset after waiting and finding the marker must not write any exception to the log.
		Assert.DoesNotContain ("Exception", log.ToString ());
	}

	[Fact]
	public void EscapeQuits () {
		StartSyvirio ();
		Run ("key Escape");
		Assert.True (Application.quit);
	}
}
