// Stand-in for the Unity engine, run by the host loop Engine.Frame/Run. Nothing is drawn.
// Rotations are stored, not applied; a new parent keeps the local values, as does a position set on
// a child. Messages are found by name through reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		public virtual string name { get; set; }

		// Public fields are copied; references into the tree point at the copy.
		public static Object Instantiate(Object original)
		{
			// Takes only a GameObject and copies only public instance fields that hold a value
			// type, string, Object or array. Unity also takes a component and copies serialized
			// private fields.
			var map = new Dictionary<Object, Object>();
			GameObject copy = Engine.Copy((GameObject)original, map);
			foreach (var pair in map)
				foreach (FieldInfo f in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					object value = f.GetValue(pair.Key);
					if (f.FieldType.IsValueType || value is string || value is Object || value is Array)
						f.SetValue(pair.Value, Engine.Remap(value, map));
				}
			Engine.Refresh(copy, true);
			return copy;
		}

		/// <summary>
		/// Acts at once and takes only a GameObject: it unparents it, drops it from the scene and
		/// runs OnDisable, and afterwards the object still differs from null. Unity waits for the
		/// end of the frame, also takes components, calls OnDestroy and makes destroyed objects
		/// compare equal to null.
		/// </summary>
		public static void Destroy(Object obj)
		{
			var g = (GameObject)obj;
			g.transform.parent = null;
			Engine.roots.Remove(g);
			Engine.Refresh(g, false);
		}
	}

	public sealed class GameObject : Object
	{
		public string tag = "Untagged";
		internal readonly List<Component> comps = new();
		internal bool active = true;

		public GameObject(string name = "New Game Object")
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			Engine.roots.Add(this);
		}

		public Transform transform { get; }
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent?.gameObject.activeInHierarchy ?? true);

		public void SetActive(bool value)
		{
			active = value;
			bool inScene = Engine.roots.Contains(transform.root.gameObject);
			Engine.Refresh(this, inScene && (transform.parent?.gameObject.activeInHierarchy ?? true));
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		internal Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			comps.Add(c);
			return c;
		}

		public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => Engine.Tree(this).SelectMany(g => g.comps).OfType<T>().ToArray();

		public void SendMessage(string methodName, object value = null,
			SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (var b in comps.OfType<MonoBehaviour>().ToArray())
			{
				MethodInfo m = Engine.Find(b, methodName);
				received |= m != null;
				m?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { value }, null);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>
		/// Matches a plain name only; Unity's Find also reads a name containing '/' as a path
		/// through the hierarchy.
		/// </summary>
		public static GameObject Find(string name) => Engine.Scene().FirstOrDefault(g => g.name == name);
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Scene().Where(g => g.tag == tag).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
	}

	public class Transform : Component, IEnumerable
	{
		Transform up;
		readonly List<Transform> children = new();
		public Vector3 localPosition, localScale = Vector3.one;
		public Quaternion localRotation;

		public Transform parent
		{
			get => up;
			set
			{
				if (up != null) up.children.Remove(this); else Engine.roots.Remove(gameObject);
				up = value;
				if (up != null) up.children.Add(this); else Engine.roots.Add(gameObject);
			}
		}

		public Transform root => up == null ? this : up.root;
		public Quaternion rotation { get => localRotation; set => localRotation = value; }

		public Vector3 position { get => up == null ? localPosition : up.TransformPoint(localPosition); set => localPosition = value; }

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localPosition + Vector3.Scale(localScale, point);
			return up == null ? p : up.TransformPoint(p);
		}

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}

	public class Behaviour : Component { public bool enabled = true; }

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, live, started;

		public void StartCoroutine(IEnumerator routine) => Engine.Begin(this, routine, null);

		/// <summary>
		/// Returns nothing, where Unity's StartCoroutine returns a Coroutine handle.
		/// </summary>
		public void StartCoroutine(string methodName) =>
			Engine.Begin(this, (IEnumerator)Engine.Find(this, methodName).Invoke(this, null), methodName);

		public void StopCoroutine(string methodName) => Engine.routines.RemoveAll(r => r.owner == this && r.name == methodName);
	}

	public class Collider : Component { public bool enabled = true; }

	public class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }

	public class Mesh : Object
	{
		public Vector3[] vertices;
		public int[] triangles;
	}

	public class MeshFilter : Component { public Mesh mesh; }

	public struct RaycastHit { public Collider collider; }

	public static class Physics
	{
		// Boxes are axis-aligned.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
		{
			// Only enabled BoxColliders are tested, and the hit carries only its collider. Unity
			// tests every collider type and also fills in point, normal and distance.
			hit = new RaycastHit();
			foreach (var box in Engine.Scene().SelectMany(g => g.comps).OfType<BoxCollider>().Where(b => b.enabled))
			{
				Vector3 a = box.transform.TransformPoint(box.center + box.size * -0.5f);
				Vector3 b = box.transform.TransformPoint(box.center + box.size * 0.5f);
				float near = 0, far = maxDistance;
				for (int i = 0; i < 3; i++)
				{
					float t1 = (a[i] - origin[i]) / direction[i], t2 = (b[i] - origin[i]) / direction[i];
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
				}
				if (near <= far)
				{
					maxDistance = near;
					hit.collider = box;
				}
			}
			return hit.collider != null;
		}
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3();
		public static Vector3 one => new Vector3(1, 1, 1);
		public float this[int i] => i == 0 ? x : i == 1 ? y : z;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator *(Vector3 a, float f) => Scale(a, new Vector3(f, f, f));
		public static Vector3 operator *(float f, Vector3 a) => a * f;
		public static Vector3 operator /(Vector3 a, float f) => a * (1 / f);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt(Math.Pow(a.x - b.x, 2) + Math.Pow(a.y - b.y, 2) + Math.Pow(a.z - b.z, 2));
	}

	public struct Quaternion
	{
		public Vector3 eulerAngles;
		public static Quaternion Euler(Vector3 euler) => new Quaternion { eulerAngles = euler };
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color red => new Color(1, 0, 0);
		public static Color white => new Color(1, 1, 1);

		public static Color Lerp(Color x, Color y, float t) =>
			new Color(Mathf.Lerp(x.r, y.r, t), Mathf.Lerp(x.g, y.g, t), Mathf.Lerp(x.b, y.b, t), Mathf.Lerp(x.a, y.a, t));
	}

	public static class Mathf
	{
		public static int Min(int a, int b) => Math.Min(a, b);
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
	}

	public static class Random
	{
		static readonly System.Random random = new();
		public static int Range(int min, int max) => random.Next(min, max);
		/// <summary>
		/// Never returns max, since NextDouble stays below 1; Unity's float Range can return either
		/// bound.
		/// </summary>
		public static float Range(float min, float max) => min + (max - min) * value;
		public static float value => (float)random.NextDouble();
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
		/// <summary>
		/// Writes only the message, where Unity logs the exception with its type and stack trace.
		/// </summary>
		public static void LogException(Exception e) => Console.WriteLine("Exception: " + e.Message);
	}

	public static class Time
	{
		public static float timeScale = 1f, deltaTime, time, realtimeSinceStartup;
		public static int frameCount;
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class Application
	{
		public static string loadedLevelName;
		public static bool hasQuit;
		public static void LoadLevel(string name) => Engine.level = name;
		public static void Quit() => hasQuit = true;
	}

	public static class Engine
	{
		internal class Routine { public MonoBehaviour owner; public string name; public IEnumerator body; public int frame; public float until; }

		internal static readonly List<GameObject> roots = new();
		internal static readonly List<Routine> routines = new();
		static readonly Dictionary<string, Action> levels = new();
		internal static string level;

		// The scene builder that Application.LoadLevel(name) runs.
		public static void Register(string name, Action build) => levels[name] = build;

		// Takes an object out of the scene, to serve as a prefab.
		public static GameObject Prefab(GameObject g)
		{
			roots.Remove(g);
			return g;
		}

		public static void Frame(float seconds = 0.02f)
		{
			Time.realtimeSinceStartup += seconds;
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.frameCount++;
			foreach (GameObject g in roots.ToArray())
				Refresh(g, true);
			var live = Scene().SelectMany(g => g.comps).OfType<MonoBehaviour>().Where(b => b.live).ToList();
			foreach (var b in live.Where(b => b.live && !b.started))
			{
				b.started = true;
				Call(b, "Start");
			}
			foreach (var b in live.Where(b => b.live))
				Call(b, "Update");
			foreach (Routine r in routines.ToArray())
				if (routines.Contains(r) && r.frame < Time.frameCount && Time.time >= r.until)
					Step(r);
			if (level == null)
				return;
			foreach (GameObject g in roots.ToArray())
				Object.Destroy(g);
			Application.loadedLevelName = level;
			level = null;
			levels[Application.loadedLevelName]();
		}

		public static void Run(float seconds, float frame = 0.02f)
		{
			for (int i = (int)Math.Round(seconds / frame); i > 0; i--)
				Frame(frame);
		}

		internal static void Refresh(GameObject g, bool on)
		{
			on &= g.active;
			foreach (var b in g.comps.OfType<MonoBehaviour>().ToArray())
			{
				if (on && !b.awoken)
				{
					b.awoken = true;
					Call(b, "Awake");
				}
				if (b.live == (on && b.enabled))
					continue;
				b.live = !b.live;
				if (!b.live)
					routines.RemoveAll(r => r.owner == b);
				Call(b, b.live ? "OnEnable" : "OnDisable");
			}
			foreach (Transform t in g.transform)
				Refresh(t.gameObject, on);
		}

		internal static IEnumerable<GameObject> Tree(GameObject g) => !g.active ? Enumerable.Empty<GameObject>()
			: g.transform.Cast<Transform>().SelectMany(t => Tree(t.gameObject)).Prepend(g);

		internal static IEnumerable<GameObject> Scene() => roots.ToArray().SelectMany(Tree);

		internal static MethodInfo Find(object target, string name) =>
			target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

		static void Call(MonoBehaviour b, string message)
		{
			if (Find(b, message)?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator e)
				Begin(b, e, null);
		}

		internal static void Begin(MonoBehaviour owner, IEnumerator body, string name)
		{
			var r = new Routine { owner = owner, body = body, name = name };
			routines.Add(r);
			Step(r);
		}

		static void Step(Routine r)
		{
			if (!r.body.MoveNext())
				routines.Remove(r);
			r.frame = Time.frameCount;
			r.until = Time.time + ((r.body.Current as WaitForSeconds)?.seconds ?? 0);
		}

		internal static GameObject Copy(GameObject g, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(g.name) { tag = g.tag, active = g.active };
			map[g] = copy;
			map[g.transform] = copy.transform;
			foreach (Component c in g.comps)
				map[c] = copy.AddComponent(c.GetType());
			foreach (Transform t in g.transform)
				Copy(t.gameObject, map).transform.parent = copy.transform;
			return copy;
		}

		internal static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Array a)
			{
				var copy = (Array)a.Clone();
				for (int i = 0; i < a.Length; i++)
					copy.SetValue(Remap(a.GetValue(i), map), i);
				return copy;
			}
			return value is Object o && map.TryGetValue(o, out Object m) ? m : value;
		}
	}
}
