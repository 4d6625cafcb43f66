// Stand-in for the Unity engine (UnityEngine), which can't run here: objects, components, transforms, the scene
// and its messages (Awake, OnEnable, OnDisable, Start, Update, OnDestroy), Instantiate, Resources and logging.
// Only the members the project calls; a host (example/ or a test) plays the editor's and the player's part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }
		internal bool destroyed;

		// As in Unity, a destroyed object equals null.
		public static bool operator ==(Object a, Object b) {
			bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return base.Equals(o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static void Destroy(Object o) {
			// Destroy acts at once here, where Unity waits until the end of the frame. A component
			// is only marked destroyed: it stays on its GameObject and gets no OnDisable or
			// OnDestroy.
			if(o is GameObject g) g.Kill(); else o.destroyed = true;
		}

		/// <summary>
		/// A component throws InvalidCastException here; Unity accepts one and keeps its
		/// GameObject.
		/// </summary>
		public static void DontDestroyOnLoad(Object o) { ((GameObject)o).kept = true; }

		// Copies the hierarchy: new components with the original's serialized fields, references into the
		// original pointing into the copy.
		public static T Instantiate<T>(T original) where T : Object {
			var map = new Dictionary<Object, Object>();
			var root = Copy(((original as Component)?.gameObject ?? original as GameObject).transform, map);
			foreach(var kv in map)
				if(kv.Key is Component c && !(c is Transform))
					CopyFields(c, kv.Value, map);
			root.name += "(Clone)";
			root.gameObject.Sync();
			return (T)map[original];
		}

		static Transform Copy(Transform t, Dictionary<Object, Object> map) {
			var g = new GameObject(t.name);
			g.active = t.gameObject.active;
			g.transform.localPosition = t.localPosition;
			g.transform.localRotation = t.localRotation;
			map[t.gameObject] = g;
			map[t] = g.transform;
			foreach(var c in t.gameObject.components)
				if(c != t) map[c] = g.Attach((Component)Activator.CreateInstance(c.GetType()));
			foreach(var child in t.children) {
				var cc = Copy(child, map);
				cc.parentT = g.transform;
				g.transform.children.Add(cc);
			}
			return g.transform;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
			for(Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
				foreach(var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute))) {
						object v = f.GetValue(from);
						if(v is Object o && map.TryGetValue(o, out var m)) v = m;
						// Arrays, lists and other reference values are shared with the original
						// here, whereas Unity gives the clone its own copies of serialized arrays
						// and lists.
						f.SetValue(to, v);
					}
		}
	}

	public class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		internal bool active = true, prefab, kept;
		public Transform transform { get; private set; }

		public GameObject(string name = "New Game Object", params Type[] types) {
			this.name = name;
			all.Add(this);
			transform = Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
			foreach(var t in types.Where(t => t != typeof(RectTransform))) AddComponent(t);
		}

		internal T Attach<T>(T c) where T : Component { c.gameObject = this; components.Add(c); return c; }

		public Component AddComponent(Type t) { var c = Attach((Component)Activator.CreateInstance(t)); Sync(); return c; }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		// A registered prefab (Resources.Register) and all below it neither wake nor are found in the scene.
		internal bool inPrefab { get { return prefab || transform.parent != null && transform.parent.gameObject.inPrefab; } }

		public void SetActive(bool value) { active = value; Sync(); }

		public static GameObject Find(string name) {
			return all.Find(g => g.name == name && g.activeInHierarchy && !g.inPrefab);
		}

		// Sends the messages that the hierarchy's activation calls for.
		internal void Sync() {
			foreach(var b in components.OfType<MonoBehaviour>().ToArray()) {
				bool on = activeInHierarchy && !inPrefab && !destroyed;
				if(on && !b.awoken) { b.awoken = true; b.Send("Awake"); }
				on &= b.enabled && activeInHierarchy;
				if(on != b.live) { b.live = on; b.Send(on ? "OnEnable" : "OnDisable"); }
			}
			foreach(var t in transform.children.ToArray()) t.gameObject.Sync();
		}

		internal void Kill() {
			SetActive(false);
			foreach(var t in transform.children.ToArray()) t.gameObject.Kill();
			foreach(var b in components.OfType<MonoBehaviour>())
				if(b.awoken) b.Send("OnDestroy");
			foreach(var c in components) c.destroyed = true;
			destroyed = true;
			transform.SetParent(null, false);
			all.Remove(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var list = new List<T>();
			Collect(transform, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> list) {
			if(!includeInactive && !t.gameObject.activeInHierarchy) return;
			list.AddRange(t.gameObject.components.OfType<T>());
			foreach(var c in t.children) Collect(c, includeInactive, list);
		}
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();
		internal Transform parentT;
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }

		public void SetParent(Transform p, bool worldPositionStays) {
			Vector3 pos = position;
			Quaternion rot = rotation;
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
			if(worldPositionStays) { position = pos; rotation = rot; }
			gameObject.Sync();
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int i) { return children[i]; }

		public Transform Find(string path) {
			Transform t = this;
			foreach(var n in path.Split('/'))
				if((t = t?.children.Find(c => c.name == n)) == null) break;
			return t;
		}

		public Vector3 position {
			get { return parentT == null ? localPosition : parentT.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
			set { localPosition = parentT == null ? value : parentT.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}
		public Quaternion rotation {
			get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		/// <summary>
		/// No scale: the matrices hold only position and rotation, unlike Unity, which includes the
		/// transform's scale.
		/// </summary>
		public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.TRS(position, rotation); } }
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; gameObject.Sync(); } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, live, started;

		// A message method is looked up on the class, then its bases, private or not.
		internal void Send(string message) {
			for(Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType) {
				var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if(m == null) continue;
				try { m.Invoke(this, null); }
				catch(TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
				return;
			}
		}
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// Plain construction sends no Awake or OnEnable, unlike Unity's CreateInstance.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		public Vector3 velocity;
	}

	public class Light : Behaviour { }

	// The scene that the player runs: a host calls RunFrame once a frame.
	public static class Scene
	{
		public static void RunFrame() {
			var live = GameObject.all.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
			foreach(var b in live)
				if(b.live && !b.started) { b.started = true; b.Send("Start"); }
			foreach(var b in live)
				if(b.live) b.Send("Update");
		}

		// A scene load: destroys every root object that DontDestroyOnLoad does not keep.
		public static void Unload() {
			foreach(var g in GameObject.all.ToArray())
				if(g.transform.parent == null && !g.inPrefab && !g.kept && !g.destroyed) Object.Destroy(g);
		}
	}

	public class TextAsset : Object
	{
		public string text;
		public TextAsset(string text) { this.text = text; }
	}

	public class ResourceRequest
	{
		public Object asset;
	}

	public static class Resources
	{
		static Dictionary<string, Object> assets = new Dictionary<string, Object>();

		// The editor's asset database: a host registers what the editor would have made. A GameObject becomes a prefab.
		public static void Register(string path, Object asset) {
			asset.name = Path.GetFileName(path);
			assets[path] = asset;
			if(asset is GameObject g) g.prefab = true;
		}

		// Text resources are the files under Resources/ in the build output.
		public static T Load<T>(string path) where T : Object {
			if(assets.TryGetValue(path, out var a)) return a as T;
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			return typeof(T) == typeof(TextAsset) && File.Exists(file) ? (T)(Object)new TextAsset(File.ReadAllText(file)) : null;
		}

		public static T[] LoadAll<T>(string folder) where T : Object {
			return assets.Where(kv => kv.Key.StartsWith(folder + "/")).Select(kv => kv.Value).OfType<T>().ToArray();
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object {
			// The asset is loaded before this returns, where Unity's request finishes over later
			// frames.
			return new ResourceRequest { asset = Load<T>(path) };
		}
	}

	public enum LogType { Log }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "persistent");

		internal static void Log(string message) {
			Console.WriteLine(message);
			logMessageReceived?.Invoke(message, "", LogType.Log);
		}
	}

	public static class Debug
	{
		/// <summary>
		/// A null message throws NullReferenceException here; Unity logs it as Null.
		/// </summary>
		public static void Log(object message) { Application.Log(message.ToString()); }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Gives the memory the .NET GC may use, in megabytes, not the device memory that Unity
		/// reports.
		/// </summary>
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
	}

	public class SerializeField : Attribute { }
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	public class CreateAssetMenuAttribute : Attribute { public string fileName; }
}
