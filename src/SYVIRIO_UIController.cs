using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using UnityEngine.Video;


public class SYVIRIO_UIController : MonoBehaviour
{

    public GameObject        load;
    public GameObject        httpBtn;
    public GameObject        resetBtn;
    public Camera            cam;




    public GameObject videoPlayer;
    private VideoPlayer vp;

    public GameObject ARcamera;
    public GameObject whitePane;

    public bool loadingFinished;
    private bool videoStarted;


    public SYVIRIO_DownloadTarget syvirio_downloadTargets;

    // Use this for initialization
    void Start()
    {
        loadingFinished = false;

        vp = videoPlayer.GetComponent<VideoPlayer>();
        this.videoStarted = false;


    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
#if !UNITY_WSA_10_0
            Application.Quit();
#endif
        }

        if (loadingFinished == true)
        {

            Debug.Log ("<color=green>Download finished</color>");
            videoPlayer.SetActive(true);

            this.ARcamera.GetComponent<Vuforia.VuforiaBehaviour>().enabled = false;
            this.ARcamera.GetComponent<Vuforia.VuforiaBehaviour>().enabled = true;

            vp.Play();
            load.SetActive(false);


            this.loadingFinished = false;
            this.videoStarted = true;

        }


        if (vp.isPrepared == true && vp.isPlaying == false)
        {
            if (this.videoStarted)
            {
                this.videoStarted = false;
               
                Debug.Log("<color=green>VideoFinished</color>");
                StartCoroutine( Waiting(3));

                this.whitePane.SetActive(false);

            }
        }
    }

    public void setLoading(bool active)
    {
        load.SetActive(active);
    }

    public void showButtons(bool show)
    {
        httpBtn.SetActive(show);
        resetBtn.SetActive(show);
    }

    public void httpBtnClicked()
    {
        string url = "https://www.bank.example/praktyki";
        #if !UNITY_WSA_10_0
                Application.OpenURL(url);
        #endif
    }

    public void resetBtnClicked()
    {
        GameObject box = GameObject.Find("test01");
        box.SetActive(false);
        box.SetActive(true);
    }

    private void enableTarget()
    {
        videoPlayer.SetActive(false);
        showButtons(true);
        syvirio_downloadTargets.setModel(true);

    }

    private IEnumerator Waiting(int sec)
    {
        yield return new WaitForSeconds(sec);
        Debug.Log("<color=blue>DONE!!!!!!!!!!!</color>");
        this.enableTarget();
       
    }
}
