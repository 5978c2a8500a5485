// Stand-in for the Unity engine: a plain scene of GameObjects and components, run one frame at a
// time by Engine.RunFrame, with only the members that the game's scripts call. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;

		public static implicit operator bool(Object o) {
			return o != null && !o.destroyed;
		}

		/// <summary>
		/// Destruction and OnDestroy happen immediately here; Unity delays the actual destruction
		/// until after the current Update loop.
		/// </summary>
		public static void Destroy(Object obj) {
			if (obj == null || obj.destroyed) {
				return;
			}
			if (obj is GameObject go) {
				foreach (Transform child in new List<Transform>(go.transform.children)) {
					Destroy(child.gameObject);
				}
				foreach (Component c in new List<Component>(go.components)) {
					Engine.Send(c, "OnDestroy");
					c.destroyed = true;
				}
				go.transform.SetParent(null);
				Engine.objects.Remove(go);
			} else if (obj is Component c) {
				Engine.Send(c, "OnDestroy");
				c.gameObject.components.Remove(c);
			}
			obj.destroyed = true;
		}

		public static void Destroy(Object obj, float t) {
			Engine.delayed.Add(new KeyValuePair<Object, double>(obj, Engine.time + t));
		}

		public static Object Instantiate(Object original) {
			Component c = original as Component;
			GameObject source = c != null ? c.gameObject : (GameObject)original;
			GameObject copy = source.copy();
			return c != null ? copy.components[source.components.IndexOf(c)] : copy;
		}

		public static T FindObjectOfType<T>() where T : Component {
			T[] found = FindObjectsOfType<T>();
			return found.Length > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Component {
			List<T> found = new List<T>();
			foreach (GameObject go in Engine.objects.ToArray()) {
				if (go.activeInHierarchy) {
					found.AddRange(go.components.FindAll(c => c is T).ConvertAll(c => (T)c));
				}
			}
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object {
		public string name;
		public string tag = "Untagged";
		public bool activeSelf = true;
		/// <summary>
		/// Every object here gets a RectTransform; in Unity only UI objects have one and others
		/// have a plain Transform.
		/// </summary>
		public readonly Transform transform = new RectTransform();
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name) : this(name, true) {
		}

		internal GameObject(string name, bool inScene) {
			this.name = name;
			attach(transform);
			if (inScene) {
				Engine.objects.Add(this);
			}
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Only sets the flag; Unity's SetActive also calls OnEnable or OnDisable on the object's
		/// behaviours.
		/// </summary>
		public void SetActive(bool value) {
			activeSelf = value;
		}

		private Component attach(Component c) {
			c.gameObject = this;
			components.Add(c);
			Engine.Send(c, "Awake");
			return c;
		}

		public Component AddComponent(Type componentType) {
			return attach((Component)Activator.CreateInstance(componentType));
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type) {
			return components.Find(type.IsInstanceOfType);
		}

		public T GetComponent<T>() where T : Component {
			return (T)GetComponent(typeof(T));
		}

		/// <summary>
		/// Shallow-clones the object's own components but not its children, unlike Unity's
		/// Instantiate, which clones the whole hierarchy.
		/// </summary>
		internal GameObject copy() {
			GameObject go = new GameObject(name + "(Clone)");
			go.tag = tag;
			go.activeSelf = activeSelf;
			go.transform.position = transform.position;
			foreach (Component c in components.GetRange(1, components.Count - 1)) {
				go.attach(c.copy());
			}
			return go;
		}

		public static GameObject Find(string name) {
			return Engine.objects.Find(go => go.name == name && go.activeInHierarchy);
		}

		/// <summary>
		/// An unknown tag just gives null here; Unity throws when the tag is not defined.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) {
			return Engine.objects.Find(go => go.tag == tag && go.activeInHierarchy);
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }

		public Transform transform {
			get { return gameObject.transform; }
		}

		public Animation animation {
			get { return GetComponent<Animation>(); }
		}

		public Component GetComponent(Type type) {
			return gameObject.GetComponent(type);
		}

		public T GetComponent<T>() where T : Component {
			return gameObject.GetComponent<T>();
		}

		internal Component copy() {
			Component c = (Component)MemberwiseClone();
			c.destroyed = false;
			return c;
		}
	}

	public class MonoBehaviour : Component {
		internal bool started;

		public void StartCoroutine(IEnumerator routine) {
			Engine.resume(new Engine.Coroutine { owner = this, routine = routine, frame = Engine.frame });
		}
	}

	public enum Space { World, Self }

	public class Transform : Component, IEnumerable {
		public Vector3 localPosition;
		internal readonly List<Transform> children = new List<Transform>();
		private float yaw; // degrees about the vertical axis

		public Transform parent { get; private set; }

		/// <summary>
		/// Adds only the parent's position and ignores the rotation and scale that Unity applies.
		/// </summary>
		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		/// <summary>
		/// Only the heading about the vertical axis is stored, and a vector with no horizontal part
		/// is ignored; Unity sets the full rotation, including pitch.
		/// </summary>
		public Vector3 forward {
			get { return TransformDirection(new Vector3(0, 0, 1)); }
			set {
				if (value.x != 0 || value.z != 0) {
					yaw = (float)(Math.Atan2(value.x, value.z) * 180 / Math.PI);
				}
			}
		}

		public Vector3 right {
			get { return TransformDirection(new Vector3(1, 0, 0)); }
		}

		public void SetParent(Transform p) {
			Vector3 world = position;
			parent?.children.Remove(this);
			parent = p;
			p?.children.Add(this);
			position = world;
		}

		public IEnumerator GetEnumerator() {
			return new List<Transform>(children).GetEnumerator();
		}

		public void Rotate(float x, float y, float z) {
			yaw += y;
		}

		public Vector3 TransformDirection(Vector3 v) {
			double a = yaw * Math.PI / 180;
			return new Vector3((float)(v.x * Math.Cos(a) + v.z * Math.Sin(a)), v.y, (float)(v.z * Math.Cos(a) - v.x * Math.Sin(a)));
		}

		/// <summary>
		/// The space argument is ignored and the move is always in world axes; in Unity, Space.Self
		/// moves along the object's own axes.
		/// </summary>
		public void Translate(Vector3 v, Space space) {
			position = position + v;
		}

		public void LookAt(Transform target) {
			forward = target.position - position;
		}
	}

	public class RectTransform : Transform {
		public Vector2 sizeDelta;
	}

	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public static readonly Vector3 up = new Vector3(0, 1, 0);

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public float magnitude {
			get { return (float)Math.Sqrt(Dot(this, this)); }
		}

		public void Normalize() {
			float m = magnitude;
			this = m > 1e-5f ? this / m : new Vector3(0, 0, 0);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		public static float Dot(Vector3 a, Vector3 b) {
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Vector3 Cross(Vector3 a, Vector3 b) {
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			return a + (b - a) * Math.Clamp(t, 0f, 1f);
		}

		public static float Angle(Vector3 from, Vector3 to) {
			float m = from.magnitude * to.magnitude;
			return m < 1e-5f ? 0 : (float)(Math.Acos(Math.Clamp(Dot(from, to) / m, -1f, 1f)) * 180 / Math.PI);
		}

		public static float Distance(Vector3 a, Vector3 b) {
			return (a - b).magnitude;
		}

		public override string ToString() {
			return "(" + x.ToString("0.0") + ", " + y.ToString("0.0") + ", " + z.ToString("0.0") + ")";
		}
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public class AnimationClip : Object {
		public string name;
		public float length;
	}

	public class AnimationState {
		public float speed = 1f;
		internal AnimationClip clip;
	}

	public class Animation : Component {
		private Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		private string playing;
		private float left;

		public AnimationState this[string name] {
			get { return states.GetValueOrDefault(name); }
		}

		public bool isPlaying {
			get { return playing != null; }
		}

		public void AddClip(AnimationClip clip, string name) {
			states[name] = new AnimationState { clip = clip };
		}

		public void Play(string name) {
			playing = name;
			left = states[name].clip.length / states[name].speed;
		}

		public bool IsPlaying(string name) {
			return playing == name;
		}

		public void Stop() {
			playing = null;
		}

		internal void advance(float dt) {
			left -= dt;
			if (left <= 0) {
				Stop();
			}
		}
	}

	public class CharacterController : Component {
		public float height = 2f;
		public float radius = 0.5f;

		/// <summary>
		/// No gravity or collision here, unlike Unity's SimpleMove.
		/// </summary>
		public bool SimpleMove(Vector3 speed) {
			transform.position = transform.position + new Vector3(speed.x, 0, speed.z) * Time.deltaTime;
			return true;
		}
	}

	public class Camera : Component {
		public static Camera main {
			get { return GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>(); }
		}

		/// <summary>
		/// World x and z become screen x and y with no projection; Unity projects through the
		/// camera to pixels.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 position) {
			return new Vector3(position.x, position.z, 0);
		}
	}

	public class Canvas : Component {
	}

	public class TextAsset : Object {
		private string text;

		public TextAsset(string text) {
			this.text = text;
		}

		public override string ToString() {
			return text;
		}
	}

	public static class Resources {
		public static Object Load(string path, Type systemTypeInstance) {
			string[] files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*");
			if (files.Length == 0) {
				return null;
			}
			if (systemTypeInstance == typeof(TextAsset)) {
				return new TextAsset(File.ReadAllText(files[0]));
			}
			return new GameObject(path, false).AddComponent(systemTypeInstance);
		}
	}

	/// <summary>
	/// Holds only integers, in memory; Unity's PlayerPrefs also stores floats and strings and keeps
	/// them between runs.
	/// </summary>
	public static class PlayerPrefs {
		private static Dictionary<string, int> ints = new Dictionary<string, int>();

		public static int GetInt(string key) {
			return ints.GetValueOrDefault(key);
		}

		public static void SetInt(string key, int value) {
			ints[key] = value;
		}

		public static void DeleteAll() {
			ints.Clear();
		}
	}

	public static class Random {
		private static System.Random random = new System.Random();

		public static int Range(int min, int max) {
			return random.Next(min, max);
		}

		public static float Range(float min, float max) {
			return min + (float)random.NextDouble() * (max - min);
		}
	}

	public static class Time {
		public static float deltaTime;
		public static float timeScale = 1f;
	}

	public static class Input {
		public static Vector2 axes; // what the on-screen joystick holds

		public static float GetAxis(string axisName) {
			return axisName == "Horizontal" ? axes.x : axes.y;
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}

		public static void LogError(object message) {
			Console.WriteLine("Error: " + message);
		}
	}

	public static class AudioListener {
		public static bool pause;
	}

	public static class Application {
		public static int loadedLevel;
		internal static int levelToLoad = -1;

		public static void OpenURL(string url) {
			Debug.Log("Open URL: " + url);
		}

		public static void LoadLevel(int index) {
			levelToLoad = index;
		}
	}

	public class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	/// <summary>
	/// Unity's player loop: RunFrame(dt) runs one frame, BuildScene builds the scene of a loaded level.
	/// </summary>
	public static class Engine {
		internal class Coroutine {
			public MonoBehaviour owner;
			public IEnumerator routine;
			public double resumeAt;
			public int frame;
		}

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<KeyValuePair<Object, double>> delayed = new List<KeyValuePair<Object, double>>();
		private static List<Coroutine> coroutines = new List<Coroutine>();
		internal static double time; // scaled seconds since the start
		internal static int frame;
		public static Action<int> BuildScene;

		internal static void Send(Component c, string message) {
			MethodInfo m = c is MonoBehaviour ? c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) : null;
			m?.Invoke(c, null);
		}

		internal static void resume(Coroutine c) {
			coroutines.Remove(c);
			if (c.owner && c.routine.MoveNext()) {
				WaitForSeconds wait = c.routine.Current as WaitForSeconds;
				c.resumeAt = time + (wait != null ? wait.seconds : 0);
				coroutines.Add(c);
			}
		}

		private static List<T> all<T>() where T : Component {
			return new List<T>(Object.FindObjectsOfType<T>());
		}

		public static void RunFrame(float dt) {
			frame++;
			foreach (MonoBehaviour b in all<MonoBehaviour>().FindAll(b => !b.started)) {
				b.started = true;
				Send(b, "Start");
			}
			Time.deltaTime = dt * Time.timeScale;
			time += Time.deltaTime;
			foreach (MonoBehaviour b in all<MonoBehaviour>()) {
				if (b && b.started) {
					Send(b, "Update");
				}
			}
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.frame != frame && time >= c.resumeAt - 1e-6) {
					resume(c);
				}
			}
			all<Animation>().ForEach(a => a.advance(Time.deltaTime));
			foreach (KeyValuePair<Object, double> d in delayed.ToArray()) {
				if (time >= d.Value - 1e-6) {
					delayed.Remove(d);
					Object.Destroy(d.Key);
				}
			}
			if (Application.levelToLoad >= 0) {
				Application.loadedLevel = Application.levelToLoad;
				Application.levelToLoad = -1;
				foreach (GameObject go in objects.ToArray()) {
					if (go.transform.parent == null) {
						Object.Destroy(go);
					}
				}
				BuildScene(Application.loadedLevel);
			}
		}
	}
}
