/*
 * Loads a Vuforia image-target dataset and the model attached to its main target, then signals the
 * UI controller when loading ends. Start parses a JSON config saved in PlayerPrefs and registers
 * vuforiaInitialized, which runs the LoadDataSet coroutine. For the target named mainTargetName,
 * LoadDataSet reads that target's URL, version and asset name from the config and waits on
 * DownloadAssetBundle. DownloadAssetBundle places the model under the target and sets ready, and
 * the next Update passes control to the UI through loadingFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using SimpleJSON;


using Vuforia;


public class SYVIRIO_DownloadTarget : MonoBehaviour
{

    /// <summary>
    /// Starts as an empty GameObject so setModel has something to toggle before any download;
    /// replaced by the instantiated model.
    /// </summary>
    private GameObject SYVIRIO_Model;

    public GameObject  target;
    private bool          ready;

    /// <summary>
    /// Parsed config, indexed as config["Assets"][trackableName] with the keys "Android", "Version"
    /// and "Name".
    /// </summary>
    private static JSONNode config;




    //** PUBLIC VARIABLES **/
    public string          DBName;
    public string          mainTargetName;


    //** PRIVATE VARIABLES **/



    private string                  AssetName;
    private GameObject              rodzic;
    private AssetBundle             bundle;

   


    public SYVIRIO_UIController            ui;
 




    private void Start()
    {
        SYVIRIO_Model = new GameObject();
        ready = false;
        string config_data = PlayerPrefs.GetString("Config");
        config = JSON.Parse(config_data);
        VuforiaARController.Instance.RegisterVuforiaStartedCallback(vuforiaInitialized);
        QualitySettings.SetQualityLevel(5);


    }

    void Update()
    {
        // ready is set when DownloadAssetBundle ends, which can be many frames later; clearing it
        // makes this handoff run once. The UI later calls setModel(true) after its video and
        // delay.
        if (ready)
        {
            ui.loadingFinished = true;
            setModel(false);
            ready = false;


        }

    }




    public void setModel(bool active)
    {
        SYVIRIO_Model.SetActive(active);
    }


    public void vuforiaInitialized()
    {
        StartCoroutine(LoadDataSet(DBName));
    }



    public IEnumerator LoadDataSet(string dataSetName)
    {
        Debug.Log("LoadDateSet name= " + dataSetName);
        // Instance of the Vuforia object tracker:
        ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        Debug.Log("Instance of ObjectTracker loaded");
        // Create the data set
        DataSet dataSet     = objectTracker.CreateDataSet();
        Debug.Log("dataSet created");
        // For example, DBName "Targets" gives <persistentDataPath>/Targets.xml, loaded as an
        // absolute path.
        string alaroPath    = Application.persistentDataPath + "/" + dataSetName + ".xml";
        Debug.Log("alaroPath set to: " + alaroPath);
        Debug.Log("alaroPath = " + alaroPath);
        // Load the dateset
        if (dataSet.Load(alaroPath, VuforiaUnity.StorageType.STORAGE_ABSOLUTE))
        {
            Debug.Log("Load succeeded of dataset: " + alaroPath);
            // The tracker is stopped before the dataset is activated and started again afterwards.
            objectTracker.Stop();

            // active target dataset found
            if (!objectTracker.ActivateDataSet(dataSet))
                Debug.Log("Unable to activate dataset: " + alaroPath);

            if (!objectTracker.Start())
                Debug.Log("Unable to start tracker after loading of Dataset: " + alaroPath);

            // Get list of declared targets
            IEnumerable<TrackableBehaviour> tbs = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();

            // Itterate through list:
            foreach (TrackableBehaviour tb in tbs)
            {
                // Only behaviours still carrying Unity's default object name are handled; renaming
                // them on the next line keeps them out of any later pass.
                if (tb.name == "New Game Object")
                {
                    tb.gameObject.name = tb.TrackableName;

                    // The rename also lets DownloadAssetBundle find this object by trackable name
                    // when parenting the model.
                    if (tb.gameObject.name == this.mainTargetName)
                    {

                        // Enable Extended tracking
                        tb.GetComponent<ImageTargetBehaviour>().ImageTarget.StartExtendedTracking();
                        // Add default trackable event handler
                        tb.gameObject.AddComponent<SYVIRIO_DefaultTrackableEventHandler>();


                        tb.gameObject.AddComponent<TurnOffBehaviour>();

                        this.target = tb.gameObject;
                        string Url = (string)config["Assets"][tb.TrackableName]["Android"];
                        // The version string is parsed as a double in the invariant culture and
                        // truncated, so "2.0" gives 2 and "3.7" gives 3.
                        int Version = (int)double.Parse((string)config["Assets"][tb.TrackableName]["Version"],
                                                        System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);

                        string modelName = (string)config["Assets"][tb.TrackableName]["Name"];
                        Debug.Log("Starting to download model: " + modelName +". From URL: " + Url + ". Version: " + Version + ". TrackableName: " + tb.TrackableName);



                        // Yielding on the nested coroutine makes the loop wait until this download
                        // has finished.
                        yield return StartCoroutine(this.DownloadAssetBundle(modelName, Url, Version, tb.TrackableName));
                    }
                    else
                    {
                        // Every other target from the dataset is disabled, so only the main target
                        // stays active.
                        tb.gameObject.SetActive(false);
                    }
                }
            }

        }
        else
        {
            Debug.Log("failed to load dataset at: " + alaroPath);

        }

    }

    public IEnumerator DownloadAssetBundle(string modelName, string Url, int Version, string parentName)
    {

        while (!Caching.ready)
        {
            yield return null;
        }

        Debug.Log("ROZPOCZĘCIE POBIERANIA");


        // A URL and version pair already in the cache is read from the cache; a different version
        // downloads the file again.
        using (WWW www = WWW.LoadFromCacheOrDownload(Url, Version))
        {
            yield return www;

            // On error, no model is created, but execution still reaches ready = true, so the UI
            // proceeds anyway.
            if (www.error != null)
            {
                Debug.Log("COŚ POSZŁO NIE TAK Z POBIERANIEM");
                Debug.Log(www.text);
                Debug.Log(parentName);
            }
            else
            {
                Debug.Log("POBIERANIE ZAKOŃCZONE SUKCESEM");


                bundle = www.assetBundle;



                // The model is instantiated whenever AssetName is not the empty string.
                if (AssetName == "")
                {
                    Debug.Log("OBIEKT BYŁ W CASCHE");
                }
                else
                {
                    Debug.Log("ROZPOCZECIE WYSWIETLANIA");
                    Debug.Log(modelName);
                    // The `as` cast yields null if the loaded asset is not a GameObject.
                    SYVIRIO_Model = Instantiate(bundle.LoadAsset(modelName), Vector3.zero, Quaternion.identity) as GameObject;
                    Debug.Log("PRZYPISANO ASSETA DO ZMIENNEJ");
                    rodzic = GameObject.Find(parentName);


                    Debug.Log(parentName);

                    SYVIRIO_Model.transform.parent = rodzic.transform;
                    




                    // The handler's mainGO is the scene object named "test01", which is the same
                    // object that the UI reset button toggles.
                    target.GetComponent<SYVIRIO_DefaultTrackableEventHandler>().mainGO = GameObject.Find("test01");
                    target.GetComponent<SYVIRIO_DefaultTrackableEventHandler>().mainGO.SetActive(false);


                }



                // Unload(false) releases the bundle but leaves the instantiated model in the
                // scene.
                bundle.Unload(false);



            }
            
        }

        ready = true;
        yield return null;
	}
}
