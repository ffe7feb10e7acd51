// Stand-in for the Vuforia engine, which cannot run here. Device tracking is not rebuilt: the host says
// what the camera sees through TrackableBehaviour.SetStatus. A dataset's XML gives the image targets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Vuforia {
	public class VuforiaARController {
		public static readonly VuforiaARController Instance = new VuforiaARController ();
		internal readonly List<Action> callbacks = new List<Action> ();
		internal VuforiaBehaviour started;

		// Called when the scene's VuforiaBehaviour starts, at once if it already has.
		public void RegisterVuforiaStartedCallback (Action callback) {
			if (started) callback ();
			else callbacks.Add (callback);
		}
	}

	public class VuforiaBehaviour : MonoBehaviour {
		void Start () {
			VuforiaARController c = VuforiaARController.Instance;
			c.started = this;
			Action[] callbacks = c.callbacks.ToArray ();
			c.callbacks.Clear ();
			// Callbacks end with their scene.
			foreach (Action a in callbacks) if (a.Target as UnityEngine.Object) a ();
		}
	}

	public class TrackerManager {
		public static readonly TrackerManager Instance = new TrackerManager ();
		readonly ObjectTracker tracker = new ObjectTracker ();
		public T GetTracker<T> () where T : class { return tracker as T; }
		public StateManager GetStateManager () { return new StateManager (); }
	}

	public class ObjectTracker {
		public DataSet CreateDataSet () { return new DataSet (); }
		public bool ActivateDataSet (DataSet dataSet) { return true; }
		public bool Start () { return true; }
		public void Stop () { }
		public bool PersistExtendedTracking (bool on) { return true; }
	}

	public static class VuforiaUnity {
		public enum StorageType { STORAGE_ABSOLUTE }
	}

	public class DataSet {
		// Each ImageTarget of the XML becomes an object "New Game Object" with its ImageTargetBehaviour.
		public bool Load (string path, VuforiaUnity.StorageType storageType) {
			if (!File.Exists (path)) return false;
			foreach (XElement e in XDocument.Load (path).Descendants ("ImageTarget"))
				new GameObject ().AddComponent<ImageTargetBehaviour> ().TrackableName = (string)e.Attribute ("name");
			return true;
		}
	}

	public class StateManager {
		public IEnumerable<TrackableBehaviour> GetTrackableBehaviours () {
			return Engine.live.Select (g => g.GetComponent<TrackableBehaviour> ()).Where (t => t != null).ToList ();
		}
	}

	public interface ITrackableEventHandler {
		void OnTrackableStateChanged (TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
	}

	public class TrackableBehaviour : MonoBehaviour {
		public enum Status { NOT_FOUND, DETECTED, TRACKED, EXTENDED_TRACKED }
		public string TrackableName;
		Status status;
		readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler> ();

		public void RegisterTrackableEventHandler (ITrackableEventHandler handler) { handlers.Add (handler); }

		// The host's side: the camera found or lost this target.
		public void SetStatus (Status newStatus) {
			Status previous = status;
			status = newStatus;
			foreach (ITrackableEventHandler h in handlers.ToArray ()) h.OnTrackableStateChanged (previous, newStatus);
		}
	}

	public class ImageTarget {
		public bool StartExtendedTracking () { return true; }
	}

	public class ImageTargetBehaviour : TrackableBehaviour {
		public ImageTarget ImageTarget { get; } = new ImageTarget ();
	}

	public class TurnOffBehaviour : MonoBehaviour { }

	public static class SurfaceUtilities {
		public static void OnSurfaceChanged (int screenWidth, int screenHeight) { }
	}

	public class VideoPlaybackBehaviour : MonoBehaviour {
		public string m_path;
		void Start () { Debug.Log ("VideoPlaybackBehaviour plays " + m_path); }
	}
}
