using UnityEngine;
using System.Collections;

public class AssetLoader : MonoBehaviour {
	public string target;
	public string ID;
	public string Name;
	public string Url;
	public int Version;
	public float Scale, PozX, PozY, PozZ, RotX, RotY, RotZ;
	public bool pobieranie;
	public bool dostepnosc;

	public IEnumerator DownloadAssetBundle () {
		return Pobierz (true);
	}

	// The handler has already given test1 a fresh Version, so it is downloaded anew each time.
	public IEnumerator DownloadTest1 () {
		return DownloadAssetBundle ();
	}

	// The model stays at the world origin, neither parented nor tagged, so losing the marker keeps it.
	public IEnumerator DownloadConstant () {
		return Pobierz (false);
	}

	IEnumerator Pobierz (bool naZnaczniku) {
		pobieranie = true;
		while (!Caching.ready) {
			yield return null;
		}
		using (WWW www = WWW.LoadFromCacheOrDownload (Url, Version)) {
			yield return www;
			if (www.error != null) {
				Debug.Log ("Błąd pobierania " + Url + ": " + www.error);
			} else {
				AssetBundle bundle = www.assetBundle;
				if (naZnaczniku && !dostepnosc) {
					// The marker was lost while downloading: back to scanning.
					Settings.UIScanningActive (true);
					Settings.where = "skanowanie";
				} else {
					GameObject model = Instantiate (bundle.LoadAsset (Name), Vector3.zero, Quaternion.identity) as GameObject;
					if (naZnaczniku) {
						model.transform.parent = GameObject.Find (target).transform;
						model.transform.localPosition = new Vector3 (PozX, PozY, PozZ);
						model.transform.localEulerAngles = new Vector3 (RotX, RotY, RotZ);
						model.transform.localScale = new Vector3 (Scale, Scale, Scale);
						model.tag = "TempObject";
					}
				}
				bundle.Unload (false);
			}
		}
		pobieranie = false;
		Settings.zawieszenie = false;
		Settings.UILoadingActive (false);
	}
}
