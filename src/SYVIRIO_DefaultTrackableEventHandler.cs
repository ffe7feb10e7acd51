/*
 * Shows a marker's content only while it is tracked: it registers with the TrackableBehaviour on
 * its own object in Start, then on each state change enables or disables every Renderer and
 * Collider beneath it, inactive ones included, and switches mainGO on when found but never off.
 */
using UnityEngine;
using Vuforia;

public class SYVIRIO_DefaultTrackableEventHandler : MonoBehaviour, ITrackableEventHandler {
	public GameObject mainGO;

	void Start () {
		TrackableBehaviour mTrackableBehaviour = GetComponent<TrackableBehaviour> ();
		if (mTrackableBehaviour) {
			mTrackableBehaviour.RegisterTrackableEventHandler (this);
		}
	}

	public void OnTrackableStateChanged (TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus) {
		bool found = newStatus == TrackableBehaviour.Status.DETECTED ||
			newStatus == TrackableBehaviour.Status.TRACKED ||
			newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED;

		foreach (Renderer component in GetComponentsInChildren<Renderer> (true)) {
			component.enabled = found;
		}
		foreach (Collider component in GetComponentsInChildren<Collider> (true)) {
			component.enabled = found;
		}
		if (found && mainGO != null) {
			mainGO.SetActive (true);
		}
		Debug.Log ("Trackable " + name + (found ? " found" : " lost"));
	}
}
