// Stand-in for the Unity engine (UnityEngine), which cannot run here. It is not the engine: it holds only
// the members the scripts and the example call, stores what is set, draws nothing and has no physics.
// Engine is the host's side: the live objects, the frame loop and the scenes that the host registers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine {
	public static class Engine {
		public const float step = 0.02f;
		public static float time;
		public static readonly List<GameObject> live = new List<GameObject> ();
		public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action> ();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine> ();
		internal static string pending;

		// One frame: a scene asked for is built, then Start once and Update on the enabled components of
		// active objects, then the coroutines whose wait is over go on.
		public static void Frame () {
			if (pending != null) {
				foreach (GameObject g in live) g.destroyed = true;
				live.Clear ();
				coroutines.Clear ();
				string name = pending;
				pending = null;
				scenes[name] ();
			}
			time += step;
			foreach (MonoBehaviour b in Running ()) if (!b.started) { b.started = true; Call (b, "Start"); }
			foreach (MonoBehaviour b in Running ()) if (b.started) Call (b, "Update");
			foreach (Coroutine c in coroutines.ToArray ()) c.Resume ();
			Input.down.Clear ();
		}

		static List<MonoBehaviour> Running () {
			return live.Where (g => g.activeInHierarchy).SelectMany (g => g.components.OfType<MonoBehaviour> ()).Where (b => b.enabled).ToList ();
		}

		internal static void Call (Component c, string method) {
			MethodInfo m = c.GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			try {
				if (m != null && m.Invoke (c, null) is IEnumerator e) ((MonoBehaviour)c).StartCoroutine (e);
			} catch (TargetInvocationException x) {
				Debug.Log (x.InnerException);
			}
		}

		// Takes an object out of the scene: a prefab or an asset, to be copied with Instantiate.
		public static GameObject Asset (GameObject g) {
			foreach (GameObject o in g.Tree ()) live.Remove (o);
			return g;
		}
	}

	public class Object {
		internal bool destroyed;
		public virtual string name { get; set; }
		public static implicit operator bool (Object o) { return o is GameObject g ? !g.destroyed : o is Component c ? c.gameObject : o != null; }

		/// <summary>
		/// Only GameObjects can be copied here, while Unity's Instantiate also takes a component
		/// and copies its whole object.
		/// </summary>
		public static T Instantiate<T> (T original) where T : Object {
			return (T)(Object)Copy ((GameObject)(Object)original);
		}

		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
			GameObject g = Copy ((GameObject)original);
			g.transform.position = position;
			g.transform.rotation = rotation;
			return g;
		}

		static GameObject Copy (GameObject original) {
			// The copy keeps the original's name, where Unity appends "(Clone)"; only public
			// fields are carried over, where Unity copies all serialized fields.
			GameObject g = new GameObject (original.name) { tag = original.tag };
			g.SetActive (original.activeSelf);
			foreach (Component c in original.components) {
				Component n = c is Transform ? g.transform : (Component)Activator.CreateInstance (c.GetType ());
				foreach (FieldInfo f in c.GetType ().GetFields (BindingFlags.Public | BindingFlags.Instance)) f.SetValue (n, f.GetValue (c));
				if (n != g.transform) g.Add (n);
			}
			foreach (Transform child in original.transform.children) Copy (child.gameObject).transform.parent = g.transform;
			return g;
		}

		/// <summary>
		/// Here a component passed in is ignored and a GameObject goes at once, while Unity removes
		/// components too and destroys after the current Update loop.
		/// </summary>
		public static void Destroy (Object o) {
			if (!(o is GameObject g)) return;
			g.transform.parent = null;
			foreach (GameObject d in g.Tree ()) { d.destroyed = true; Engine.live.Remove (d); }
		}
	}

	public class GameObject : Object {
		internal readonly List<Component> components = new List<Component> ();
		public readonly Transform transform;
		/// <summary>
		/// Any string is taken as a tag, while Unity throws for a tag not defined in the project.
		/// </summary>
		public string tag = "Untagged";
		bool active = true;

		public GameObject () : this ("New Game Object") { }

		public GameObject (string name) {
			this.name = name;
			transform = AddComponent<Transform> ();
			Engine.live.Add (this);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		/// <summary>
		/// Unlike Unity, no OnEnable or OnDisable calls are made here.
		/// </summary>
		public void SetActive (bool value) { active = value; }

		internal IEnumerable<GameObject> Tree () {
			return new[] { this }.Concat (transform.children.SelectMany (c => c.gameObject.Tree ()));
		}

		public T GetComponent<T> () { return components.OfType<T> ().FirstOrDefault (); }
		public T GetComponentInChildren<T> () { return GetComponentsInChildren<T> (false).FirstOrDefault (); }

		public T[] GetComponentsInChildren<T> (bool includeInactive) {
			return Tree ().Where (g => includeInactive || g.activeInHierarchy).SelectMany (g => g.components.OfType<T> ()).ToArray ();
		}

		public T AddComponent<T> () where T : Component { return (T)AddComponent (typeof (T)); }
		public Component AddComponent (Type type) { return Add ((Component)Activator.CreateInstance (type)); }

		internal Component Add (Component c) {
			c.go = this;
			components.Add (c);
			Engine.Call (c, "Awake");
			return c;
		}

		public void SendMessage (string method) {
			foreach (Component c in components.ToArray ()) Engine.Call (c, method);
		}

		// As in Unity, only active objects are found.
		public static GameObject Find (string name) {
			// Only a plain name matches here, while Unity also accepts a path with slashes.
			return Engine.live.FirstOrDefault (g => g.name == name && g.activeInHierarchy);
		}

		public static GameObject FindGameObjectWithTag (string tag) {
			return Engine.live.FirstOrDefault (g => g.tag == tag && g.activeInHierarchy);
		}
	}

	public class Component : Object {
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public T GetComponent<T> () { return go.GetComponent<T> (); }
		public T[] GetComponentsInChildren<T> (bool includeInactive) { return go.GetComponentsInChildren<T> (includeInactive); }
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		public Coroutine StartCoroutine (IEnumerator routine) {
			Coroutine c = new Coroutine { routine = routine, owner = this };
			Engine.coroutines.Add (c);
			c.Step ();
			return c;
		}

		public Coroutine StartCoroutine (string methodName) {
			return StartCoroutine ((IEnumerator)GetType ().GetMethod (methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke (this, null));
		}
	}

	public class Coroutine {
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool done;
		float until;

		internal void Step () {
			try {
				done = !routine.MoveNext ();
			} catch (Exception x) {
				done = true;
				Debug.Log (x);
			}
			if (done) Engine.coroutines.Remove (this);
			else if (routine.Current is WaitForSeconds w) until = Engine.time + w.seconds;
		}

		// A coroutine ends with its object; null, WWW and other values wait one frame.
		internal void Resume () {
			if (!(owner && owner.gameObject.activeInHierarchy)) {
				done = true;
				Engine.coroutines.Remove (this);
			} else if (routine.Current is WaitForSeconds ? Engine.time + 0.0001f >= until : !(routine.Current is Coroutine c) || c.done) {
				Step ();
			}
		}
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}

	public class Transform : Component, IEnumerable {
		Transform p;
		internal readonly List<Transform> children = new List<Transform> ();
		/// <summary>
		/// position and localPosition are separate fields that never follow each other or the
		/// parent, unlike Unity, where world values derive from local ones; the same goes for
		/// rotation and localEulerAngles.
		/// </summary>
		public Vector3 position, localPosition, localEulerAngles;
		public Vector3 localScale = new Vector3 (1, 1, 1);
		public Quaternion rotation = Quaternion.identity;

		/// <summary>
		/// Setting parent moves nothing here, while Unity's parent setter keeps the world position
		/// by changing the local one.
		/// </summary>
		public Transform parent {
			get { return p; }
			set { p?.children.Remove (this); p = value; p?.children.Add (this); }
		}

		public IEnumerator GetEnumerator () { return children.ToList ().GetEnumerator (); }
	}

	public class Renderer : Behaviour { }
	public class Collider : Behaviour { }

	public class Camera : Behaviour {
		public static Camera main {
			get { return Engine.live.Where (g => g.tag == "MainCamera" && g.activeInHierarchy).Select (g => g.GetComponent<Camera> ()).FirstOrDefault (); }
		}
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3 (); } }
		public override string ToString () { return "(" + x + ", " + y + ", " + z + ")"; }
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion (float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion (0, 0, 0, 1); } }
	}

	public struct Color {
		public float r, g, b, a;
		public Color (float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color black { get { return new Color (0, 0, 0, 1); } }
	}

	public class Material {
		public Color color;
		/// <summary>
		/// The property name is ignored, while Unity sets the named shader property.
		/// </summary>
		public void SetColor (string name, Color value) { color = value; }
	}

	public class TextAsset : Object {
		public string text;
	}

	public static class Debug {
		public static void Log (object message) { Console.WriteLine (message); }
	}

	public enum KeyCode { Escape }

	public static class Input {
		public static Vector3 acceleration;
		public static readonly HashSet<KeyCode> down = new HashSet<KeyCode> ();
		public static bool GetKeyDown (KeyCode key) { return down.Contains (key); }
	}

	public static class Application {
		public static string persistentDataPath = ".";
		public static bool quit;
		public static void Quit () { quit = true; Debug.Log ("Application.Quit"); }
		public static void OpenURL (string url) { Debug.Log ("OpenURL " + url); }
	}

	// Kept in persistentDataPath, so a second start remembers.
	public static class PlayerPrefs {
		static Dictionary<string, string> prefs;
		static string file;

		static Dictionary<string, string> Prefs {
			get {
				string f = Path.Combine (Application.persistentDataPath, "PlayerPrefs.json");
				if (f != file) {
					file = f;
					prefs = File.Exists (f) ? JsonSerializer.Deserialize<Dictionary<string, string>> (File.ReadAllText (f)) : new Dictionary<string, string> ();
				}
				return prefs;
			}
		}

		public static bool HasKey (string key) { return Prefs.ContainsKey (key); }
		public static string GetString (string key) { return Prefs.TryGetValue (key, out string v) ? v : ""; }
		public static int GetInt (string key) { return HasKey (key) ? int.Parse (Prefs[key]) : 0; }
		public static void SetInt (string key, int value) { SetString (key, value.ToString ()); }

		/// <summary>
		/// Each call writes the file at once, while Unity writes on PlayerPrefs.Save or on
		/// quitting.
		/// </summary>
		public static void SetString (string key, string value) {
			Prefs[key] = value;
			File.WriteAllText (file, JsonSerializer.Serialize (prefs));
		}
	}

	public static class Screen {
		public static int width = 1080, height = 1920;
	}

	public static class Random {
		static readonly System.Random random = new System.Random ();
		public static int Range (int min, int max) { return random.Next (min, max); }
	}

	public static class QualitySettings {
		/// <summary>
		/// These names are fixed here, while in Unity they come from the project's quality
		/// settings.
		/// </summary>
		public static readonly string[] names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		static int level;
		public static int GetQualityLevel () { return level; }
		public static void SetQualityLevel (int index) { level = index; }
	}

	public static class RenderSettings {
		public static Rendering.AmbientMode ambientMode;
		public static Color ambientSkyColor, ambientEquatorColor, ambientGroundColor;
		public static float ambientIntensity, reflectionIntensity;
		public static int reflectionBounces;
		public static bool fog;
	}

	public enum FullScreenMovieControlMode { Minimal }

	public static class Handheld {
		public static void PlayFullScreenMovie (string path, Color bgColor, FullScreenMovieControlMode controlMode) {
			Debug.Log ("PlayFullScreenMovie " + path);
		}
	}

	// Prefabs that the host registers; text assets from the Resources folder that ships with the code.
	public static class Resources {
		public static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object> ();

		public static Object Load (string path) {
			if (prefabs.TryGetValue (path, out Object prefab)) return prefab;
			// Directory.GetFiles throws when the Resources folder does not exist, while Unity's
			// Resources.Load gives null.
			string file = Directory.GetFiles (Path.Combine (AppContext.BaseDirectory, "Resources"), path + ".*").FirstOrDefault ();
			return file == null ? null : new TextAsset { name = path, text = File.ReadAllText (file) };
		}
	}

	public static class Caching {
		public static bool ready { get { return true; } }
	}

	// Reads http(s) and file:// addresses at once; a coroutine that yields it goes on at the next frame.
	public class WWW : IDisposable {
		static readonly HttpClient http = new HttpClient ();
		public string error;
		public byte[] bytes = new byte[0];

		/// <summary>
		/// Blocks until the whole response arrives, while Unity's WWW loads in the background.
		/// </summary>
		public WWW (string url) {
			try {
				bytes = url.StartsWith ("http") ? http.GetByteArrayAsync (url).Result : File.ReadAllBytes (new Uri (url).LocalPath);
			} catch (Exception x) {
				error = (x.InnerException ?? x).Message;
			}
		}

		public string text { get { return Encoding.UTF8.GetString (bytes); } }
		public AssetBundle assetBundle { get { return error == null ? new AssetBundle (text) : null; } }
		public void Dispose () { }

		// Cached in persistentDataPath by address and version: the same version loads from the cache.
		public static WWW LoadFromCacheOrDownload (string url, int version) {
			string dir = Path.Combine (Application.persistentDataPath, "Cache");
			string file = Path.Combine (dir, string.Concat (url.Select (c => char.IsLetterOrDigit (c) ? c : '_')) + "." + version);
			if (File.Exists (file)) {
				Debug.Log ("Cache: " + url + " version " + version);
				return new WWW (new Uri (file).AbsoluteUri);
			}
			WWW www = new WWW (url);
			if (www.error == null) {
				Directory.CreateDirectory (dir);
				File.WriteAllBytes (file, www.bytes);
			}
			return www;
		}
	}

	// The stand-in's own bundle format: text, one object path a line ("Model", "Model/test01").
	public class AssetBundle : Object {
		readonly string[] paths;
		public AssetBundle (string text) { paths = text.Split ('\n').Select (l => l.Trim ()).ToArray (); }
		public bool isStreamedSceneAssetBundle { get { return false; } }
		/// <summary>
		/// Does nothing, while Unity frees the bundle's data.
		/// </summary>
		public void Unload (bool unloadAllLoadedObjects) { }

		public Object LoadAsset (string name) {
			return paths.Contains (name) ? Engine.Asset (Build (name)) : null;
		}

		GameObject Build (string path) {
			GameObject g = new GameObject (path.Substring (path.LastIndexOf ('/') + 1));
			g.AddComponent<Renderer> ();
			foreach (string p in paths.Where (p => p.StartsWith (path + "/") && p.IndexOf ('/', path.Length + 1) < 0)) Build (p).transform.parent = g.transform;
			return g;
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text;
		public Material material = new Material ();
	}
}

namespace UnityEngine.Video {
	public class VideoPlayer : Behaviour {
		/// <summary>
		/// Settable here, while in Unity length is read-only and comes from the clip.
		/// </summary>
		public float length;
		float end = -1;
		public bool isPrepared { get { return end >= 0; } }
		public bool isPlaying { get { return Engine.time < end; } }
		public void Play () { end = Engine.time + length; }
	}
}

namespace UnityEngine.Rendering {
	public enum AmbientMode { Flat }
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		// The scene is built at the next frame, in place of the live objects.
		public static void LoadScene (string sceneName) {
			if (Engine.scenes.ContainsKey (sceneName)) Engine.pending = sceneName;
			else Debug.Log ("Scene '" + sceneName + "' is not in the build");
		}

		/// <summary>
		/// Returns nothing, while Unity's returns an AsyncOperation.
		/// </summary>
		public static void LoadSceneAsync (string sceneName) { LoadScene (sceneName); }
	}
}
