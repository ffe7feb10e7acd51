/*
 * Plays a timed tutorial animation automatically on first launch, or again through
 * PlayInstruction. Both entry points call resetowanie to restore the timer, the starting scales
 * and the first localized hint, then start animacja. That coroutine derives each object's scale
 * and the hint's alpha from timer. When the run ends it hides instrukcja, returns control to the
 * menu through Settings, and stores the PlayerPrefs key that Start checks.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Instrukcja : MonoBehaviour {
	public GameObject magazyn, telefon, wow;
	public GameObject tekst;
	public GameObject instrukcja;
	/// <summary>
	/// Phone and magazine shrink from the B scale to the S scale between their IN and OUT times, in
	/// seconds.
	/// </summary>
	private float PhoneScaleS = 1f, PhoneScaleB = 3f;
	private float PhoneIN = 2f, PhoneOUT = 3f;
	private float MagazineScaleS = 1f, MagazineScaleB = 2f;
	private float MagazineIN = 2f, MagazineOUT = 3f;
	/// <summary>
	/// Wow grows the other way, from WowScaleS up to WowScaleB. Nothing here assigns WowScaleS, so
	/// it stays 0.
	/// </summary>
	private float WowScaleB = 1f;
	private float WowIN = 7.5f, WowOUT = 7.6f;

	private float timer;
	private float PhoneScaleT;
	private float MagazineScaleT;
	private float WowScaleS;
	private float WowScaleT;
	private float alpha;
	private bool active;
	private float PhonePos;
	private Color trans = new Color(1f, 1f, 1f, 1f);

	// Use this for initialization
	void Start () {
		// The key is written only when a run finishes, so the automatic run repeats on each launch
		// until one completes.
		if(!PlayerPrefs.HasKey("Instrukcja")){
				resetowanie ();
				active = true;
			tekst.gameObject.GetComponent<Text>().material.SetColor("_Color", trans);
			StartCoroutine (animacja());
		}
	}

	public void PlayInstruction () {
 		   trans = new Color(1f, 1f, 1f, 1f);
		
		resetowanie ();
		instrukcja.SetActive (true);
		active = true;
		tekst.gameObject.GetComponentInChildren<Text>().material.SetColor("_Color", trans);
		StartCoroutine (animacja());
	}

	public void resetowanie() {
		timer = 0;
		telefon.transform.localScale = new Vector3 (PhoneScaleB, PhoneScaleB, PhoneScaleB);
		magazyn.transform.localScale = new Vector3 (MagazineScaleB, MagazineScaleB, MagazineScaleB);
		wow.transform.localScale = new Vector3 (WowScaleS, WowScaleS, WowScaleS);

		tekst.GetComponent<Text>().text = (string)MultiLanguages.languagepack[MultiLanguages.displayLanguage]["instr_znajdz"];
	}

	IEnumerator animacja () {
		while (active) {
		if (timer >= PhoneIN && timer <= PhoneOUT) {
			// Linear interpolation: at timer 2.5 the phone scale is 3 - (2/1)*0.5 = 2, and it
			// reaches 1 at 3.
			PhoneScaleT = PhoneScaleB - (PhoneScaleB - PhoneScaleS) / (PhoneOUT - PhoneIN) * (timer - PhoneIN);
			telefon.transform.localScale = new Vector3 (PhoneScaleT, PhoneScaleT, PhoneScaleT);
		}
		if (timer >= MagazineIN && timer <= MagazineOUT) {
			MagazineScaleT = MagazineScaleB - (MagazineScaleB - MagazineScaleS) / (MagazineOUT - MagazineIN) * (timer - MagazineIN);
			magazyn.transform.localScale = new Vector3 (MagazineScaleT, MagazineScaleT, MagazineScaleT);
		}
		if (timer >= WowIN && timer <= WowOUT) {
			WowScaleT = WowScaleS + (WowScaleB - WowScaleS) / (WowOUT - WowIN) * (timer - WowIN);
			wow.transform.localScale = new Vector3 (WowScaleT, WowScaleT, WowScaleT);
		}

		/*ANIMACJA NA PRZEZROCZYSTOSC TEKSTU*/
		if (timer >= 1f && timer <= PhoneIN) {
			// Alpha falls from 1 at 1s to 0 at 2s, so the hint text is swapped while invisible. It
			// fades back in from 3 to 4.
			alpha = 1f - 1f * (timer - 1f);
			trans = new Color(1f, 1f, 1f, alpha);
			tekst.gameObject.GetComponentInChildren<Text>().material.SetColor("_Color", trans);
		}
		if (timer >= PhoneIN && timer <= PhoneOUT) {
			tekst.GetComponent<Text>().text = (string)MultiLanguages.languagepack[MultiLanguages.displayLanguage]["instr_skanuj"];
		}
		if (timer >= PhoneOUT && timer < PhoneOUT +	 1) {
			alpha = 1f * (timer - PhoneOUT);
			trans = new Color(1f, 1f, 1f, alpha);
			tekst.gameObject.GetComponentInChildren<Text>().material.SetColor("_Color", trans);
		}
		if (timer >= WowIN - 1 && timer <= WowIN) {
			// Alpha falls from 1 at 6.5 to 0 at 7.5 before the wow hint appears.
			alpha = 1f - (timer - WowIN +1);
			trans = new Color(1f, 1f, 1f, alpha);
			Debug.Log("Timer: " + timer + " WowIN: " + WowIN);
			tekst.gameObject.GetComponentInChildren<Text>().material.SetColor("_Color", trans);
		}
		if (timer >= WowIN && timer <= WowOUT) {
			tekst.GetComponent<Text>().text = (string)MultiLanguages.languagepack[MultiLanguages.displayLanguage]["instr_wow"];
		}
		if (timer >= WowOUT && timer <= WowOUT + 1) {
			alpha = 1f * (timer - WowOUT);
			trans = new Color(1f, 1f, 1f, alpha);
			tekst.gameObject.GetComponent<Text>().material.SetColor("_Color", trans);
		}
		/*ANIMACJA NA PRZEZROCZYSTOSC TEKSTU*/
		if (timer >= WowOUT + 3) {
			// This runs once timer reaches about 10.6. The loop exits after the next wait.
			active = false;
			instrukcja.SetActive(false);
			Settings.where = "menu";
			Settings.zawieszenie = false;
			PlayerPrefs.SetInt("Instrukcja", 1);
			}
		// Timer counts a fixed 0.04 per step, not the real elapsed time.
		yield return new WaitForSeconds (0.04f);
		timer += 0.04f;
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
