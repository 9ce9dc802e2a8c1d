// Stand-in for the Unity engine, which is the host that loads MenuManager and can't run here. It holds
// only the members the project's code and the example call, and draws, plays and simulates nothing.
// Host is the host's side: it plays frames, presses keys and keeps prefabs out of the scene.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum KeyCode { UpArrow, DownArrow, LeftArrow, RightArrow, W, A, S, D, R, Space, Escape }

	public class Object
	{
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;
		public static bool operator ==(Object a, Object b) => (!a && !b) || ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object b && this == b;
		public override int GetHashCode() => base.GetHashCode();

		/// <summary>
		/// Only GameObjects are ever removed. Destroy on a component is recorded but does nothing
		/// in this stub, whereas Unity removes the component.
		/// </summary>
		public static void Destroy(Object obj, float t = 0f) { Host.destroys.Add((obj, Time.time + t)); }

		/// <summary>
		/// The rotation is ignored in this stub; Unity applies it to the copy.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject copy = (GameObject)Instantiate(original);
			copy.transform.position = position;
			return copy;
		}

		// Copies the hierarchy and its components, points references inside it at the copies and
		// wakes the copy.
		public static Object Instantiate(Object original)
		{
			var map = new Dictionary<Object, Object>();
			GameObject copy = Copy((GameObject)original, null, map);
			copy.name = original.name + "(Clone)";
			foreach (Object o in map.Values)
				for (System.Type t = o.GetType(); o is Component && t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.GetValue(o) is Object v && map.TryGetValue(v, out Object n))
							f.SetValue(o, n);
			Host.Wake(copy);
			return copy;
		}

		static GameObject Copy(GameObject o, Transform parent, Dictionary<Object, Object> map)
		{
			var c = new GameObject(o.name) { tag = o.tag, activeSelf = o.activeSelf };
			c.transform.localPosition = o.transform.localPosition;
			c.transform.localEulerAngles = o.transform.localEulerAngles;
			if (parent)
				c.transform.SetParent(parent, false);
			map[o] = c;
			map[o.transform] = c.transform;
			foreach (Component k in o.components)
				if (!(k is Transform)) {
					Component n = (Component)k.MemberwiseClone();
					n.gameObject = c;
					n.Cloned();
					c.components.Add(n);
					map[k] = n;
				}
			foreach (Transform child in o.transform)
				Copy(child.gameObject, c.transform, map);
			return c;
		}
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public bool activeSelf { get; internal set; } = true;
		internal bool asset;
		internal List<Component> components = new List<Component>();
		public Transform transform;
		public GameObject gameObject => this;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			Host.objects.Add(this);
		}

		public bool activeInHierarchy => this && activeSelf && (transform.parent ? transform.parent.gameObject.activeInHierarchy : !asset);

		/// <summary>
		/// This only sets the flag. Unity runs Awake when an object first becomes active and calls
		/// OnEnable and OnDisable; here Awake waits for the next Host.Frame, and those callbacks
		/// are never called.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T { gameObject = this };
			components.Add(c);
			if (c is MonoBehaviour m && activeInHierarchy)
				Host.Awake(m);
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in components)
				if (c is T t)
					return t;
			return null;
		}

		// A path "a/b/c" finds an object named c whose parent is b, whose parent is a.
		public static GameObject Find(string name)
		{
			string[] path = name.Split('/');
			foreach (GameObject g in Host.objects)
				if (g.activeInHierarchy && Named(g.transform, path, path.Length - 1))
					return g;
			return null;
		}

		static bool Named(Transform t, string[] path, int i) => t.gameObject.name == path[i] && (i == 0 || (t.parent && Named(t.parent, path, i - 1)));

		public static GameObject[] FindGameObjectsWithTag(string tag) => Host.objects.FindAll(g => g.activeInHierarchy && g.tag == tag).ToArray();

		public static GameObject FindGameObjectWithTag(string tag) => Host.objects.Find(g => g.activeInHierarchy && g.tag == tag);
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
		internal virtual void Cloned() { }
	}

	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPosition;
		public Vector3 localEulerAngles;

		public Vector3 position {
			// World position is only the sum of the local positions. Parent rotation and scale are
			// ignored, unlike Unity.
			get => parentTransform ? parentTransform.position + localPosition : localPosition;
			set => localPosition = parentTransform ? value - parentTransform.position : value;
		}

		public Transform parent { get => parentTransform; set => SetParent(value, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			Vector3 world = position;
			parentTransform?.children.Remove(this);
			parentTransform = parent;
			parentTransform?.children.Add(this);
			if (worldPositionStays)
				position = world;
		}

		public Transform GetChild(int index) => children[index];
		public int childCount => children.Count;
		public IEnumerator GetEnumerator() => children.GetEnumerator();
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public void StartCoroutine(IEnumerator routine) { Host.Run(this, null, routine); }

		public void StartCoroutine(string methodName)
		{
			MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			Host.Run(this, methodName, (IEnumerator)m.Invoke(this, null));
		}

		public void StopCoroutine(string methodName) { Host.routines.RemoveAll(r => r.owner == this && r.name == methodName); }
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForEndOfFrame { }

	public static class Time
	{
		public static float deltaTime, time, timeScale = 1f;
	}

	public static class Input
	{
		internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool anyKey => held.Count > 0;
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values are held in memory for the life of the process and Save writes nothing, whereas
		/// Unity stores them on disk. They survive Host.Clear and a new Game.
		/// </summary>
		static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
		public static bool HasKey(string key) => prefs.ContainsKey(key);
		public static int GetInt(string key) => prefs.TryGetValue(key, out object v) && v is int i ? i : 0;
		public static float GetFloat(string key) => prefs.TryGetValue(key, out object v) && v is float f ? f : 0f;
		public static string GetString(string key) => prefs.TryGetValue(key, out object v) && v is string s ? s : "";
		public static void SetInt(string key, int value) { prefs[key] = value; }
		public static void SetFloat(string key, float value) { prefs[key] = value; }
		public static void SetString(string key, string value) { prefs[key] = value; }
		public static void DeleteKey(string key) { prefs.Remove(key); }
		public static void DeleteAll() { prefs.Clear(); }
		public static void Save() { }
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		public static int Range(int min, int max) => random.Next(min, max);
	}

	public static class Mathf
	{
		public static int RoundToInt(float f) => (int)System.Math.Round(f);
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static float Distance(Vector3 a, Vector3 b) => (float)System.Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
		public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
	}

	public struct Quaternion
	{
		public static Quaternion identity => new Quaternion();
	}

	public static class Resources
	{
		/// <summary>
		/// Only objects made with Host.Prefab are found, by exact name.
		/// </summary>
		public static Object Load(string path) => Host.assets.TryGetValue(path, out GameObject g) ? g : null;
	}

	public class Texture : Object { }
	public class Material : Object { public Texture mainTexture; }
	public class AudioClip : Object { }
	public class CanvasRenderer { public float alpha; public void SetAlpha(float alpha) { this.alpha = alpha; } }

	public static class RenderSettings
	{
		public static Material skybox;
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
		public AudioClip lastOneShot;
		public void PlayOneShot(AudioClip clip) { lastOneShot = clip; }
	}

	public static class AudioListener
	{
		public static float volume = 1f;
	}

	public class Collider : Behaviour { }

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}

	public static class Application
	{
		// The host reads these: a quit asked for, the URL last opened, the scene to build again.
		public static bool quit;
		public static string url, levelToLoad;
		public static void Quit() { quit = true; }
		public static void OpenURL(string url) { Application.url = url; }
		/// <summary>
		/// Only the name is recorded. Game.Frame rebuilds the same scene whatever name is given,
		/// whereas Unity loads the named scene.
		/// </summary>
		public static void LoadLevel(string name) { levelToLoad = name; }
	}

	public static class Host
	{
		internal class Routine { public MonoBehaviour owner; public string name; public IEnumerator body; public int kind, frame; public float until; }

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Routine> routines = new List<Routine>();
		internal static List<(Object obj, float at)> destroys = new List<(Object, float)>();
		internal static Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();
		static int frame;
		static bool inUpdate;

		/// A prefab: kept out of the scene and served by Resources.Load under its name.
		public static GameObject Prefab(string name)
		{
			var g = new GameObject(name) { asset = true };
			assets[name] = g;
			return g;
		}

		public static void Press(KeyCode key) { Input.held.Add(key); Input.down.Add(key); }
		public static void Release(KeyCode key) { Input.held.Remove(key); Input.up.Add(key); }

		/// Unloads everything: the scene, the prefabs and the running coroutines.
		public static void Clear()
		{
			foreach (GameObject g in objects.ToArray())
				Kill(g);
			routines.Clear();
			destroys.Clear();
			assets.Clear();
		}

		/// Plays one frame of the given seconds: Awake and Start, Update, coroutines, end of frame,
		/// destroys that are due; then clears the key edges.
		public static void Frame(float seconds)
		{
			frame++;
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			inUpdate = true;
			var live = new List<MonoBehaviour>();
			foreach (GameObject g in objects.ToArray())
				if (g.activeInHierarchy)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour m) {
							Awake(m);
							if (m.enabled)
								live.Add(m);
						}
			foreach (MonoBehaviour m in live)
				if (!m.started && m) {
					m.started = true;
					Call(m, "Start");
				}
			foreach (MonoBehaviour m in live)
				if (m && m.enabled && m.gameObject.activeInHierarchy)
					Call(m, "Update");
			foreach (Routine r in routines.ToArray())
				if ((r.kind == 0 && frame >= r.frame) || (r.kind == 1 && Time.time >= r.until))
					Resume(r);
			inUpdate = false;
			foreach (Routine r in routines.ToArray())
				if (r.kind == 2 && frame >= r.frame)
					Resume(r);
			foreach (var d in destroys.ToArray())
				if (d.at <= Time.time) {
					destroys.Remove(d);
					if (d.obj is GameObject g)
						Kill(g);
				}
			Input.down.Clear();
			Input.up.Clear();
		}

		internal static void Wake(GameObject g)
		{
			if (g.activeInHierarchy)
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour m)
						Awake(m);
			foreach (Transform child in g.transform)
				Wake(child.gameObject);
		}

		internal static void Awake(MonoBehaviour m)
		{
			if (!m.awoken) {
				m.awoken = true;
				Call(m, "Awake");
			}
		}

		static void Call(MonoBehaviour m, string method)
		{
			m.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(m, null);
		}

		internal static void Run(MonoBehaviour owner, string name, IEnumerator body)
		{
			var r = new Routine { owner = owner, name = name, body = body };
			routines.Add(r);
			Resume(r);
		}

		// Runs a coroutine up to its next yield: null resumes next frame, WaitForSeconds after that
		// many scaled seconds, WaitForEndOfFrame at the end of this frame (or the next one, when
		// this frame's end or Update is over).
		static void Resume(Routine r)
		{
			if (!routines.Contains(r))
				return;
			// A coroutine stops only when its owner is destroyed. Unity also stops coroutines when
			// the GameObject is deactivated.
			if (!r.owner || !r.body.MoveNext()) {
				routines.Remove(r);
				return;
			}
			r.kind = r.body.Current is WaitForSeconds ? 1 : r.body.Current is WaitForEndOfFrame ? 2 : 0;
			r.frame = r.kind == 2 && inUpdate ? frame : frame + 1;
			if (r.body.Current is WaitForSeconds w)
				r.until = Time.time + w.seconds;
		}

		static void Kill(GameObject g)
		{
			foreach (Transform child in g.transform.children.ToArray())
				Kill(child.gameObject);
			g.transform.parent?.children.Remove(g.transform);
			g.destroyed = true;
			foreach (Component c in g.components)
				c.destroyed = true;
			objects.Remove(g);
		}
	}
}
