/*
 * Reacts to an image target being found or lost by switching the target's child renderers and
 * colliders on or off and by driving the shared state in Settings. On a find, it looks up the
 * trackable's entry in UpdateTargets.config["Assets"] and picks a Type, drawing a random entry
 * from "Specials" for Special targets. It then downloads a bundle through the AssetLoader added in
 * Start, loads a scene, opens a URL or spawns a video player. On a loss, it lowers quality, resets
 * render settings and undoes UI and temporary objects according to the Type stored by the last
 * find. The typ and target fields carry that choice from OnTrackingFound to OnTrackingLost and
 * DownloadAsset.
 */
using Vuforia;
using UnityEngine;

namespace Vuforia {

    public class DefaultTrackableEventHandler : MonoBehaviour, ITrackableEventHandler {

        /// <summary>
        /// Found in Start on the same GameObject; its TrackableName is the key into the config
        /// everywhere below. If it is missing, the handler is never registered and no tracking
        /// callbacks arrive.
        /// </summary>
        TrackableBehaviour mTrackableBehaviour;
        /// <summary>
        /// Loader created in Start; it receives the target name, download parameters and flags, and
        /// its pobieranie flag blocks new finds while set.
        /// </summary>
        public AssetLoader content;

        public SimpleJSON.JSONNode config;
        /// <summary>
        /// JSON entry chosen on the last find: the trackable's Assets entry, or the drawn Specials
        /// entry. DownloadAsset and the Link and Video cases read their fields from it.
        /// </summary>
        public SimpleJSON.JSONNode target;

        GameObject rodzic;

        /// <summary>
        /// Type of the last find, read again by OnTrackingLost. Before any find it is null, so no
        /// loss case matches.
        /// </summary>
        string typ;
        public static GameObject UItext;

        /// <summary>
        /// Either "side" or "normal", recomputed on each find; DownloadAsset uses it to pick the
        /// b-prefixed transform fields.
        /// </summary>
        public string position;
        public int sideVersion;

        public GameObject regionCapture;

        bool wbkalreadyplaying = false;
        /// <summary>
        /// Counts finds of a "teczka" Asset target; the movie plays only on odd counts (1st, 3rd,
        /// 5th...).
        /// </summary>
        int countFound = 0;

        // Use this for initialization
        void Start () {
            // Each Start adds a fresh AssetLoader to this GameObject rather than reusing an
            // existing one.
            content = gameObject.AddComponent (typeof(AssetLoader)) as AssetLoader;
            mTrackableBehaviour = GetComponent<TrackableBehaviour> ();
            if (mTrackableBehaviour) {
                // Registration is what makes the tracker call OnTrackableStateChanged on this
                // component.
                mTrackableBehaviour.RegisterTrackableEventHandler (this);
            }
        }

        /// <summary>
        /// DETECTED, TRACKED and EXTENDED_TRACKED count as found and every other status as lost. A
        /// change between two found statuses, such as TRACKED to EXTENDED_TRACKED, runs
        /// OnTrackingFound again.
        /// </summary>
        public void OnTrackableStateChanged (
            TrackableBehaviour.Status previousStatus,
            TrackableBehaviour.Status newStatus) {

            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED ||
                newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED) {
                OnTrackingFound ();
            } else {
                OnTrackingLost ();
            }
        }

        private void OnTrackingFound () {
            // Started by name, so the string must match the coroutine's method name.
            StartCoroutine ("DelayedAndroidScreenFixWhenCameraActivated");

            // All three tests must hold for "side": for example y = -0.8 and rotation x = 0.7
            // gives side, while y = -0.5 gives normal. The single & evaluates every operand, which
            // gives the same result here because none has side effects.
            if (Input.acceleration.y < -0.7f &
                Camera.main.transform.rotation.x > 0.5f &
                Camera.main.transform.rotation.x < 0.95f) {
                position = "side";
            } else {
                position = "normal";
            }

            // Set even when the gate below blocks any download.
            content.target = mTrackableBehaviour.TrackableName;

            // Enable rendering:
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer> (true);
            // The true argument also collects components on inactive children.
            Collider[] colliderComponents = GetComponentsInChildren<Collider> (true);

            foreach (Renderer component in rendererComponents) {
                component.enabled = true;
            }

            foreach (Collider component in colliderComponents) {
                component.enabled = true;
            }

            // Nothing new starts while Settings.zawieszenie is set or the loader is downloading;
            // the quality change further down is also inside this gate.
            if (!Settings.zawieszenie & !content.pobieranie) {

                // Trackables without an Assets entry only get their renderers enabled and quality
                // raised.
                if (UpdateTargets.config["Assets"][mTrackableBehaviour.TrackableName] != null) {

                    Settings.UIScanningActive (false);
                    Settings.UILoadingActive (true);

                    Settings.where = "ar";

                    // Blocks later finds. In this file it is cleared by the teczka branch and by
                    // the Video and Link cases of OnTrackingLost.
                    Settings.zawieszenie = true;
                    content.dostepnosc = true;
                    content.ID = mTrackableBehaviour.TrackableName;

                    if (GoogleAnalyticsV4.instance) {
                        GoogleAnalyticsV4.instance.LogScreen (mTrackableBehaviour.TrackableName);
                    }

                    typ = (string)UpdateTargets.config["Assets"][mTrackableBehaviour.TrackableName]["Type"];
                    StartCoroutine (Settings.addAnalytics(mTrackableBehaviour.TrackableName));
                    Debug.Log(typ);

                    //obsługa znacznikoww specjalnych
                    if (typ == "Special") {
                        // The PlayerPrefs key persists across runs, so this UI appears only for
                        // the first Special ever found on the device.
                        if(PlayerPrefs.HasKey("FirstZnacznikSpecjalny") == false) {
                            PlayerPrefs.SetInt("FirstZnacznikSpecjalny",1);
                            Settings.UIZnacznikSpecjalnyActive(true);
                        }
                        Debug.Log("Znacznik Specialny loooool");
                        Debug.Log(Settings.losowaneTargety.Count);
                        // Settings.losowaneTargety is the pool of Specials indices not yet shown;
                        // an empty pool is refilled with 0..n-1, e.g. [0,1,2] for three entries.
                        if (Settings.losowaneTargety.Count == 0){
                            Debug.Log("Brak Danych w Tablicy");
                            int max = UpdateTargets.config["Specials"].Count;
                            for (var i = 0; i < max; i++){
                                Settings.losowaneTargety.Add(i);
                                Debug.Log("i: "+ Settings.losowaneTargety[i]);
                            }
                        } else {
                            Debug.Log("W Tablicy są jakieś dane");
                        }
                        // If Specials itself is empty the pool stays empty, typ remains "Special",
                        // target keeps its previous value and the switch falls to default.
                        if (Settings.losowaneTargety.Count != 0) {
                            int max = Settings.losowaneTargety.Count;
                            // The int overload of Random.Range excludes max, so value is 0..max-1.
                            // With pool [0,1,2] and value 1, Specials[1] is shown and the pool
                            // becomes [0,2], so each entry is shown once per cycle.
                            int value = UnityEngine.Random.Range(0,max);
                            // The drawn entry's own Type replaces "Special", so the switch below
                            // dispatches on it.
                            typ = (string)UpdateTargets.config["Specials"][Settings.losowaneTargety[value]]["Type"];
                            target = UpdateTargets.config["Specials"][Settings.losowaneTargety[value]];
                            Debug.Log("WYLOSOWANO DO WYŚWIETLENIA " + value);
                            Settings.losowaneTargety.RemoveAt(value);
                            Debug.Log("Pozostało do wyświetlenia " + Settings.losowaneTargety.Count);

                            max = Settings.losowaneTargety.Count;
                            for (var i = 0; i < max; i++){
                                Debug.Log("i: "+ Settings.losowaneTargety[i]);
                            }
                        }
                    } else if (typ == "Color"){
                        // Coloring targets turn on region capture and are then handled as a plain
                        // Asset, both here and on loss.
                        Settings.ColoringPagesActive(true);
                        regionCapture = GameObject.FindGameObjectWithTag("KolorRegion");
                        if(regionCapture != null){
                            Debug.Log("regionCapture nie jest puste");
                            // Assumes the target's GameObject is named exactly like the trackable.
                            rodzic = GameObject.Find(mTrackableBehaviour.TrackableName);
                            regionCapture.GetComponent<Region_Capture>().ImageTarget = rodzic;
                        }
                        
                        target = UpdateTargets.config["Assets"][mTrackableBehaviour.TrackableName];
                        typ = "Asset";
                        Debug.Log("Kolorowanka");
                    } else { 
                        target = UpdateTargets.config["Assets"][mTrackableBehaviour.TrackableName];
                    }

                    //obsługa typów znacznikowww
                    switch (typ) {
                        case "Asset":
                            // Case-insensitive substring checks, tried in order (teczka, prospect,
                            // 18_08_01); the first match wins and the others are skipped.
                            if (mTrackableBehaviour.TrackableName.ToLower().Contains("teczka")){
                                Debug.Log("Trying to play: " + UpdateTargets.config["Assets"][mTrackableBehaviour.TrackableName]["Android"].ToString());

                                countFound++;
                                // The flag is set and cleared around a single call, so only the
                                // odd-count test decides whether the movie plays.
                                if (!wbkalreadyplaying && (countFound % 2 != 0)){
                                    wbkalreadyplaying = true;
                                    Handheld.PlayFullScreenMovie("DORSAREL_v2-1.mp4", Color.black, FullScreenMovieControlMode.Minimal);
                                    wbkalreadyplaying = false;
                                }
                                    
                                // This branch clears the loading UI and zawieszenie at once, so
                                // the next find is not blocked.
                                Settings.UILoadingActive(false);
                                Settings.zawieszenie = false;
                                break;
                            } else if (mTrackableBehaviour.TrackableName.ToLower().Contains("prospect")){
                                Debug.Log("Target is prospect");
                                // Scene loads leave zawieszenie set as far as this file is
                                // concerned.
                                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("AnimationScene");
                                break;
                            }
                            else if (mTrackableBehaviour.TrackableName.ToLower().Contains("18_08_01")){
                                Debug.Log("Target is SYVIRIO");
                                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("SYVIRIO_Scene");
                                break;
                            }
                            else{
                                Debug.Log("Pobieranie Asseta");
                                // Every other Asset target downloads its bundle with the position
                                // computed above.
                                DownloadAsset(position);
                                break;
                            }
                        case "Menu":
                            Debug.Log("Pobieranie Menu");
                            DownloadAsset(position);
                             break;
                        case "Constant":
                            // Extended tracking is persisted before the download; on loss this
                            // type moves the AR camera back to a fixed pose.
                            ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
                            tracker.PersistExtendedTracking(true);
                            DownloadConstant();
                            break;
                        case "Link":
                            // Link reads target, so a drawn Special opens its own Url.
                            Application.OpenURL((string)target["Url"]);
                            break;
                        case "Video":
                            // The prefab is parented under the marker so it follows the target,
                            // and the TempObject tag lets OnTrackingLost find and destroy it.
                            GameObject Video = Instantiate(Resources.Load("VideoPlayer") as GameObject);
                            GameObject Marker = GameObject.Find(mTrackableBehaviour.TrackableName);
                            Video.GetComponent<VideoPlaybackBehaviour>().m_path = (string)target["Url"];
                            Video.transform.parent = Marker.transform;
                            Video.gameObject.tag = "TempObject";
                            Debug.Log("Zaimportuj wideo");
                            break;
                        default:

                            break;
                    }

                }
                
                // Quality goes to index 3 on a find and to 0 on a loss; the indices refer to the
                // project's quality level list.
                QualitySettings.SetQualityLevel(3);
                Settings.FPSDetection(true);
                
                Debug.Log("Scene quality set to: " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
                Debug.Log("Pobieranie: " + content.pobieranie);
            }
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
        }

        private void OnTrackingLost () {
            // Runs on every loss as well, so the surface size is refreshed on both transitions.
            StartCoroutine ("DelayedAndroidScreenFixWhenCameraActivated");
            
            //first turn off region detection
            Settings.ColoringPagesActive(false);

            QualitySettings.SetQualityLevel(0);
            Debug.Log("Scene quality set to: " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
            //reset the scene

            ResetScene();
            // Clears the loader's target so it no longer refers to the lost trackable.
            content.target = string.Empty;
            content.dostepnosc = false;
            // Dispatches on the Type chosen by the last find; types with no case here, such as
            // "Special", get no cleanup beyond rendering.
            switch(typ){
                case "Asset":
                    // Asset cleanup is skipped while blocked or downloading, so the loaded object
                    // stays until a later loss passes this test. FindGameObjectWithTag returns a
                    // single object, so only one TempObject is destroyed per loss.
                    if (!Settings.zawieszenie & !content.pobieranie){
                        Settings.UIScanningActive (true);
                        Settings.where = "skanowanie";

                        //usunięcia asset przy przypadku jak znacznik stracony
                        rodzic = GameObject.FindGameObjectWithTag("TempObject");
                        Destroy(rodzic);
                    }
                    break;
                case "Video":
                    Settings.UIScanningActive(true);
                    Settings.where = "skanowanie";
                    rodzic = GameObject.FindGameObjectWithTag("TempObject");
                    Destroy(rodzic);
                    Settings.zawieszenie = false;
                    break;
                case "Menu":
                    // Losing a Menu target sets zawieszenie, so later finds stay blocked until
                    // other code clears it.
                    Settings.zawieszenie = true;
                    break;
                case "Constant":
                    // Assumes an object tagged ARCAMERA exists; its rotation and position are
                    // reset to fixed values.
                    GameObject cam = GameObject.FindGameObjectWithTag("ARCAMERA");
                    cam.transform.rotation = Quaternion.identity;
                    cam.transform.position = new Vector3(0,3,-30);
                    break;
                case "Link":
                    // Restores the scanning UI and clears the gate that was set when the link was
                    // opened.
                    Settings.UIScanningActive(true);
                    Settings.UILoadingActive(false);
                    Settings.where = "skanowanie";
                    Settings.zawieszenie = false;
                    break;
            }

            // Disable rendering:
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer> (true);
            // Inactive children are included, matching the enable step in OnTrackingFound.
            Collider[] colliderComponents = GetComponentsInChildren<Collider> (true);

            foreach (Renderer component in rendererComponents) {
                component.enabled = false;
            }

            foreach (Collider component in colliderComponents) {
                component.enabled = false;
            }

            Debug.Log ("Pobieranie: " + content.pobieranie);
            Debug.Log ("Trackable " + mTrackableBehaviour.TrackableName + " lost");
        }

        /// <summary>
        /// Numbers are parsed with the invariant culture so "1.5" reads the same on any device
        /// locale. Version and sideVersion are parsed as double and truncated, so "2.9" becomes 2.
        /// double.Parse throws on a non-numeric string, which aborts the rest of OnTrackingFound,
        /// including the quality change.
        /// </summary>
        private void DownloadAsset (string position) {
            content.Name = (string)target["Name"];
            content.Url = (string)target["Android"];
            content.Version = (int) double.Parse (((string)target["Version"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            sideVersion = (int) double.Parse (((string)target["sideVersion"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);

            // The b-prefixed transform is used only when the device is held "side" and the entry
            // has sideVersion 1; PlayerPrefs records which set was used.
            if (position =="side" & sideVersion == 1){
                content.Scale = (float) double.Parse (((string)target["bScale"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                content.PozX = (float) double.Parse (((string)target["bPozX"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                content.PozY = (float) double.Parse (((string)target["bPozY"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                content.PozZ = (float) double.Parse (((string)target["bPozZ"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                content.RotX = (float) double.Parse (((string)target["bRotX"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                content.RotY = (float) double.Parse (((string)target["bRotY"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                content.RotZ = (float) double.Parse (((string)target["bRotZ"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                PlayerPrefs.SetInt("sideVersion",1);
            } else {
                content.Scale = (float) double.Parse (((string)target["Scale"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                content.PozX = (float) double.Parse (((string)target["PozX"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                content.PozY = (float) double.Parse (((string)target["PozY"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                content.PozZ = (float) double.Parse (((string)target["PozZ"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                content.RotX = (float) double.Parse (((string)target["RotX"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                content.RotY = (float) double.Parse (((string)target["RotY"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                content.RotZ = (float) double.Parse (((string)target["RotZ"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                PlayerPrefs.SetInt("sideVersion",0);
            }

            // For test1 the config Version is replaced by a PlayerPrefs counter that starts at 1
            // and is incremented on each download, so successive downloads use 1, 2, 3 and so on.
            if (mTrackableBehaviour.TrackableName == "test1") {
                if(!PlayerPrefs.HasKey("test1version")){
                    PlayerPrefs.SetInt("test1version", 1);
                }
                int PrefVersion = PlayerPrefs.GetInt("test1version");
                content.Version = PrefVersion;
                Debug.Log("test1 version: " + PrefVersion);
                PrefVersion++;
                PlayerPrefs.SetInt("test1version", PrefVersion);
                StartCoroutine(content.DownloadTest1());
            } else {
                StartCoroutine(content.DownloadAssetBundle());
            }
        }

        /// <summary>
        /// Reads the trackable's Assets entry rather than target, so a Constant drawn from Specials
        /// still uses the Assets fields.
        /// </summary>
        private void DownloadConstant() {
            content.Name = (string)UpdateTargets.config["Assets"][mTrackableBehaviour.TrackableName]["Name"];
            Debug.Log("content.Name "+content.Name);
            content.Url = (string)UpdateTargets.config["Assets"][mTrackableBehaviour.TrackableName]["Android"];
            content.Version = (int) double.Parse (((string)UpdateTargets.config["Assets"][mTrackableBehaviour.TrackableName]["Version"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            StartCoroutine(content.DownloadConstant());
        }

        /// <summary>
        /// Runs on every loss before the per-type cleanup, returning ambient light, reflections and
        /// fog to fixed values.
        /// </summary>
        public void ResetScene () {
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            RenderSettings.ambientSkyColor = new Color (1, 1, 1, 1);
            RenderSettings.ambientEquatorColor = new Color (0.25f, 0.25f, 0.25f, 1);
            RenderSettings.ambientGroundColor = new Color (0, 0, 0, 1);
            RenderSettings.ambientIntensity = 0;

            RenderSettings.reflectionIntensity = 1;
            RenderSettings.reflectionBounces = 0;

            RenderSettings.fog = false;
        }

        System.Collections.IEnumerator DelayedAndroidScreenFixWhenCameraActivated () {
            // The 0.1 s wait lets the screen size settle before it is passed on.
            yield return new WaitForSeconds (0.1f);
            SurfaceUtilities.OnSurfaceChanged (Screen.width, Screen.height);
        }

        /// <summary>
        /// LoadFromCacheOrDownload reuses a cached bundle when url and version match. A scene
        /// bundle causes the fixed "AnimationScene" to load rather than a scene named in the
        /// bundle.
        /// </summary>
        System.Collections.IEnumerator DownloadScene (string url, int version) {
            Debug.Log ("I'm about to download scene from url:" + url);
            Debug.Log ("attempting to downlaod asset bundle with scene...");
            WWW bundleWWW = WWW.LoadFromCacheOrDownload (url, version);
            yield return bundleWWW;

            Debug.Log ("attempting to extract assetbundle from WWW...");
            AssetBundle assetBundle = bundleWWW.assetBundle;
            if (assetBundle.isStreamedSceneAssetBundle) {
                Debug.Log ("Asset bundle is streamed scene asset bundle!");
                string sceneName = "AnimationScene";
                UnityEngine.SceneManagement.SceneManager.LoadScene (sceneName);
            } else {
                Debug.Log ("Asset bundle is NOT scene asset bundle!");
            }
        }
    }
}
