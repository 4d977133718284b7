// Stand-in for the Unity engine (UnityEngine, UnityEngine.SocialPlatforms, UnityEngine.Analytics).
// Not Unity: a plain replacement with only the members that GameManger, the pool and the start use,
// so that the game runs on .NET. host/Program.cs does the player's part and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SocialPlatforms;

namespace UnityEngine {

	public struct Vector2 {
		public float x, y;
		public Vector2 (float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero { get { return new Vector2 (0f, 0f); } }
		public static implicit operator Vector3 (Vector2 v) { return new Vector3 (v.x, v.y, 0f); }
		public static implicit operator Vector2 (Vector3 v) { return new Vector2 (v.x, v.y); }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3 (0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3 (1f, 1f, 1f); } }
		public static Vector3 left { get { return new Vector3 (-1f, 0f, 0f); } }
		public static Vector3 right { get { return new Vector3 (1f, 0f, 0f); } }
		public static Vector3 down { get { return new Vector3 (0f, -1f, 0f); } }
		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return a + b * -1f; }
		public static Vector3 operator * (Vector3 a, float f) { return new Vector3 (a.x * f, a.y * f, a.z * f); }
		/// <summary>
		/// Lerp leaves t unclamped here, unlike Unity's Vector3.Lerp, which clamps t to 0..1.
		/// </summary>
		public static Vector3 Lerp (Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
		public static float Distance (Vector3 a, Vector3 b) {
			Vector3 d = a - b;
			return (float)Math.Sqrt (d.x * d.x + d.y * d.y + d.z * d.z);
		}
		public override string ToString () { return string.Format (CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }
	}

	public struct Color {
		public float r, g, b, a;
		public Color (float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color Lerp (Color x, Color y, float t) {
			t = Math.Clamp (t, 0f, 1f);
			return new Color (x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
		}
		public override string ToString () { return string.Format (CultureInfo.InvariantCulture, "RGBA({0:F2}, {1:F2}, {2:F2}, {3:F2})", r, g, b, a); }
	}

	public struct Color32 {
		public byte r, g, b, a;
		public Color32 (byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public class Material {
		public Color color = new Color (1f, 1f, 1f);
		internal Material () { }
		public Material (Material source) { color = source.color; }
	}

	public class GameObject {
		internal static List<GameObject> all = new List<GameObject> ();
		public string name;
		public readonly Transform transform;
		List<Component> components = new List<Component> ();
		bool active = true;

		public GameObject (string name) {
			this.name = name;
			transform = AddComponent<Transform> ();
			all.Add (this);
		}
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		/// <summary>
		/// Changing the active state calls no OnEnable or OnDisable here, unlike Unity.
		/// </summary>
		public void SetActive (bool value) { active = value; }
		public T GetComponent<T> () where T : Component { return components.OfType<T> ().FirstOrDefault (); }
		/// <summary>
		/// AddComponent sends no Awake in this stub, unlike Unity, which wakes a new behaviour on
		/// an active object at once.
		/// </summary>
		public T AddComponent<T> () where T : Component, new () { return (T)Attach (new T ()); }

		Component Attach (Component component) {
			component.gameObject = this;
			components.Add (component);
			if (component is MonoBehaviour) {
				MonoBehaviour.all.Add ((MonoBehaviour)component);
			}
			return component;
		}

		public static GameObject Instantiate (GameObject original, Transform parent) {
			// The copy keeps the original's name, unlike Unity, which appends (Clone), and
			// children are not copied.
			GameObject copy = new GameObject (original.name);
			copy.transform.parent = parent;
			copy.transform.localPosition = original.transform.localPosition;
			foreach (Component component in original.components.Where (c => !(c is Transform))) {
				copy.Attach (component.Clone ());
			}
			return copy;
		}

		/// <summary>
		/// Removal happens at once and leaves children in place, unlike Unity, which destroys the
		/// object and its children after the current frame's updates.
		/// </summary>
		public static void Destroy (GameObject item) {
			all.Remove (item);
			MonoBehaviour.all.RemoveAll (b => b.gameObject == item);
		}
	}

	public class Component {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public string name { get { return gameObject.name; } }
		public T GetComponent<T> () where T : Component { return gameObject.GetComponent<T> (); }
		internal virtual Component Clone () { return (Component)MemberwiseClone (); }
	}

	public class Transform : Component {
		public Transform parent;
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class Renderer : Component {
		public Material material;
	}

	public class BoxCollider2D : Component {
		public Vector2 size = new Vector2 (1f, 1f);
	}

	public class Camera : Behaviour {
		public Color backgroundColor;
		// Screen and world units are the same here.
		public Vector3 ScreenToWorldPoint (Vector3 position) { return position; }
	}

	public class AudioSource : Behaviour {
		public void Play () {
			if (AudioListener.volume > 0f) {
				Console.WriteLine ("sound " + name);
			}
		}
	}

	public static class AudioListener {
		public static float volume = 1f;
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}

	/// <summary>
	/// Life cycle and coroutines. Messages and coroutines are found by name, private ones too. A
	/// coroutine runs at once up to its first yield, then resumes on the first frame after its wait in
	/// scaled time.
	/// </summary>
	public class MonoBehaviour : Behaviour {
		internal static List<MonoBehaviour> all = new List<MonoBehaviour> ();
		const BindingFlags anyMethod = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		public bool useGUILayout = true;
		List<Routine> routines = new List<Routine> ();

		class Routine {
			public string name;
			public IEnumerator body;
			public float until;
		}

		public void SendMessage (string methodName, params object[] args) {
			MethodInfo method = GetType ().GetMethod (methodName, anyMethod);
			// The message reaches only this component and is silently skipped when no method
			// matches, unlike Unity, which sends it to every script on the object and logs an
			// error when none receives it.
			if (method != null) {
				method.Invoke (this, args);
			}
		}

		public void StartCoroutine (string methodName, object value = null) {
			object[] args = value == null ? null : new object[] { value };
			Routine routine = new Routine { name = methodName, body = (IEnumerator)GetType ().GetMethod (methodName, anyMethod).Invoke (this, args) };
			routines.Add (routine);
			Step (routine);
		}

		public void StopCoroutine (string methodName) { routines.RemoveAll (r => r.name == methodName); }

		public void StopAllCoroutines () { routines.Clear (); }

		void Step (Routine routine) {
			if (!routine.body.MoveNext ()) {
				routines.Remove (routine);
				return;
			}
			WaitForSeconds wait = routine.body.Current as WaitForSeconds;
			routine.until = Time.time + (wait == null ? 0f : wait.seconds);
		}

		internal override Component Clone () {
			MonoBehaviour copy = (MonoBehaviour)base.Clone ();
			copy.routines = new List<Routine> ();
			return copy;
		}

		/// <summary>
		/// One frame: Update on every enabled behaviour whose object is active, then the coroutines
		/// whose wait is over.
		/// </summary>
		internal static void Frame (float deltaTime) {
			Time.unscaledDeltaTime = deltaTime;
			Time.time += deltaTime * Time.timeScale;
			foreach (MonoBehaviour behaviour in all.ToArray ()) {
				if (behaviour.enabled && behaviour.gameObject.activeInHierarchy) {
					behaviour.SendMessage ("Update");
				}
			}
			foreach (MonoBehaviour behaviour in all.ToArray ()) {
				foreach (Routine routine in behaviour.routines.ToArray ()) {
					if (behaviour.routines.Contains (routine) && Time.time >= routine.until) {
						behaviour.Step (routine);
					}
				}
			}
		}
	}

	public static class Time {
		public static float timeScale = 1f;
		public static float time;
		public static float unscaledDeltaTime;
	}

	public struct RaycastHit2D {
		public Transform transform;
		public Vector2 point;
	}

	public static class Physics2D {
		/// <summary>
		/// The collider under the point, on an object active with all its parents; where several
		/// overlap, the one nearest the camera (the lowest z).
		/// </summary>
		public static RaycastHit2D Raycast (Vector2 origin, Vector2 direction) {
			RaycastHit2D hit = new RaycastHit2D { point = origin };
			float nearest = float.MaxValue;
			foreach (GameObject item in GameObject.all) {
				BoxCollider2D box = item.GetComponent<BoxCollider2D> ();
				Vector3 place = item.transform.position;
				// The direction is ignored and the lowest z wins, and the box is not scaled by the
				// transform, unlike Unity, which scales colliders and orders hits along the ray.
				if (box != null && item.activeInHierarchy && place.z < nearest
					&& Math.Abs (origin.x - place.x) <= box.size.x / 2f && Math.Abs (origin.y - place.y) <= box.size.y / 2f) {
					nearest = place.z;
					hit.transform = item.transform;
				}
			}
			return hit;
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public int fingerId;
		public TouchPhase phase;
		public Vector2 position;
	}

	public enum KeyCode { Escape }

	public static class Input {
		internal static List<Touch> touches = new List<Touch> ();
		internal static bool escape;
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch (int index) { return touches [index]; }
		/// <summary>
		/// The key argument is ignored: any key reads as the escape flag, unlike Unity.
		/// </summary>
		public static bool GetKey (KeyCode key) { return escape; }
	}

	public enum RuntimePlatform { Android }

	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

	public enum SystemLanguage { Chinese, English, French, German, Japanese, Korean, Spanish, Unknown }

	public static class Application {
		public static int targetFrameRate;
		public static bool runInBackground;
		internal static bool quitting;
		public static NetworkReachability internetReachability { get; internal set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		// From the current culture: LANG=ko_KR.UTF-8 gives Korean.
		public static SystemLanguage systemLanguage {
			get {
				SystemLanguage language;
				return Enum.TryParse (CultureInfo.CurrentCulture.EnglishName.Split (' ') [0], out language) ? language : SystemLanguage.Unknown;
			}
		}
		public static void OpenURL (string url) { Console.WriteLine ("OpenURL " + url); }
		public static void Quit () {
			Console.WriteLine ("Quit");
			quitting = true;
		}
	}

	public static class Screen {
		public static int sleepTimeout;
	}

	public static class SleepTimeout {
		public const int NeverSleep = -1;
	}

	public static class Random {
		static System.Random random = new System.Random ();
		public static void InitState (int seed) { random = new System.Random (seed); }
		public static int Range (int min, int max) { return random.Next (min, max); }
	}

	/// <summary>
	/// Kept in a plain text file, a key=value line each, so that one launch sees the last. The file is
	/// PLAYERPREFS, by default PlayerPrefs.txt in the working folder.
	/// </summary>
	public static class PlayerPrefs {
		static string path { get { return Environment.GetEnvironmentVariable ("PLAYERPREFS") ?? "PlayerPrefs.txt"; } }

		static Dictionary<string, string> Load () {
			Dictionary<string, string> prefs = new Dictionary<string, string> ();
			if (File.Exists (path)) {
				foreach (string line in File.ReadAllLines (path)) {
					int a = line.IndexOf ('=');
					prefs [line.Substring (0, a)] = line.Substring (a + 1);
				}
			}
			return prefs;
		}

		public static void SetString (string key, string value) {
			Dictionary<string, string> prefs = Load ();
			prefs [key] = value;
			File.WriteAllLines (path, prefs.Select (p => p.Key + "=" + p.Value));
		}

		public static string GetString (string key) {
			string value;
			return Load ().TryGetValue (key, out value) ? value : string.Empty;
		}

		public static void SetInt (string key, int value) { SetString (key, value.ToString ()); }

		public static int GetInt (string key) {
			int value;
			int.TryParse (GetString (key), out value);
			return value;
		}

		public static void DeleteAll () { File.Delete (path); }
	}

	/// <summary>The sign-in service: it signs in at once and prints what it is asked.</summary>
	public static class Social {
		public static ILocalUser localUser = new LocalUser ();

		public static void ReportScore (long score, string board, Action<bool> callback) {
			Console.WriteLine ("ReportScore " + score + " " + board);
			callback (true);
		}

		public static void ReportProgress (string achievement, double progress, Action<bool> callback) {
			Console.WriteLine ("ReportProgress " + achievement + " " + progress);
			callback (true);
		}

		public static void ShowLeaderboardUI () { Console.WriteLine ("ShowLeaderboardUI"); }

		public static void ShowAchievementsUI () { Console.WriteLine ("ShowAchievementsUI"); }
	}

	class LocalUser : ILocalUser {
		public bool authenticated { get; private set; }

		public void Authenticate (Action<bool> callback) {
			Console.WriteLine ("Authenticate");
			authenticated = true;
			callback (true);
		}
	}
}

namespace UnityEngine.SocialPlatforms {

	public interface ILocalUser {
		bool authenticated { get; }
		void Authenticate (Action<bool> callback);
	}
}

namespace UnityEngine.Analytics {

	public static class Analytics {
		public static void CustomEvent (string eventName, IDictionary<string, object> eventData) {
			Console.WriteLine ("CustomEvent " + eventName);
		}
	}
}
