/*
 * Fetches config.json from serverUrl, keeps its text in PlayerPrefs under "Config" and its parse
 * in the static config, then saves the marker database's .xml and .dat in persistentDataPath; any
 * failed download is logged and ends the chain. Once Vuforia has started, LoadDataSet loads that
 * XML and activates it.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using SimpleJSON;
using Vuforia;

public class UpdateTargets : MonoBehaviour {
	public string serverUrl;
	public string DBName;

	public static JSONNode config;

	IEnumerator Start () {
		WWW www = new WWW (serverUrl + "/config.json");
		yield return www;
		if (www.error != null) {
			Debug.Log ("Nie pobrano konfiguracji: " + www.error);
			yield break;
		}
		PlayerPrefs.SetString ("Config", www.text);
		config = JSON.Parse (www.text);

		foreach (string rozszerzenie in new string[] { ".xml", ".dat" }) {
			www = new WWW (serverUrl + "/" + DBName + rozszerzenie);
			yield return www;
			if (www.error != null) {
				Debug.Log ("Nie pobrano znaczników: " + www.error);
				yield break;
			}
			File.WriteAllBytes (Application.persistentDataPath + "/" + DBName + rozszerzenie, www.bytes);
		}
		VuforiaARController.Instance.RegisterVuforiaStartedCallback (LoadDataSet);
	}

	void LoadDataSet () {
		ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker> ();
		DataSet dataSet = objectTracker.CreateDataSet ();
		string path = Application.persistentDataPath + "/" + DBName + ".xml";
		if (!dataSet.Load (path, VuforiaUnity.StorageType.STORAGE_ABSOLUTE)) {
			Debug.Log ("failed to load dataset at: " + path);
			return;
		}
		objectTracker.Stop ();
		if (!objectTracker.ActivateDataSet (dataSet) || !objectTracker.Start ()) {
			Debug.Log ("Unable to activate dataset: " + path);
		}
		foreach (TrackableBehaviour tb in TrackerManager.Instance.GetStateManager ().GetTrackableBehaviours ()) {
			// Trackables the dataset has just created still have the default name; each is renamed
			// to its target name, so GameObject.Find can reach it, and given the handler scripts.
			if (tb.name == "New Game Object") {
				tb.gameObject.name = tb.TrackableName;
				tb.gameObject.AddComponent<DefaultTrackableEventHandler> ();
				tb.gameObject.AddComponent<TurnOffBehaviour> ();
			}
		}
		Debug.Log ("Załadowano znaczniki: " + path);
	}
}
