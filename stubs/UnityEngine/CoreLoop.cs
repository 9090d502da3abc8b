// Stand-in for the game engine's player loop (UnityEngine): scenes built by registered builders, prefabs,
// Instantiate, Destroy, Awake/OnEnable/Start/Update/LateUpdate, coroutines, Invoke, 2D triggers and Time.
// `Player` is the host that a start program or a test drives with Step() and Run(seconds).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator root, routine;
		internal string method;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal Func<bool> waiting;
		internal bool endOfFrame, done;
	}

	public static class Time {
		public static float time, deltaTime, unscaledTime, unscaledDeltaTime, realtimeSinceStartup, timeSinceLevelLoad;
		public static float timeScale = 1f, fixedDeltaTime = 0.02f;
	}

	public static class Player {
		/// <summary>Length of one simulated frame, in seconds.</summary>
		public static float frameTime = 1f / 30f;
		public static bool quitRequested;
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<string> sceneOrder = new List<string>();
		static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static readonly List<GameObject> live = new List<GameObject>();
		static readonly List<Component> components = new List<Component>();
		static readonly HashSet<Component> awoken = new HashSet<Component>(), started = new HashSet<Component>(), enabledSent = new HashSet<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
		static readonly List<(MonoBehaviour mb, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
		static readonly HashSet<(Component, Component)> touching = new HashSet<(Component, Component)>();
		static int buildDepth, prefabDepth, cloneDepth;
		static readonly List<Component> built = new List<Component>();
		static string pendingLevel;
		internal static int loadedLevel = -1;
		internal static string loadedLevelName = "";

		public static void RegisterScene(string name, Action builder) { if (!scenes.ContainsKey(name)) sceneOrder.Add(name); scenes[name] = builder; }
		public static void RegisterPrefab(string path, Func<GameObject> builder) { prefabBuilders[path] = builder; prefabs.Remove(path); }
		internal static bool HasScene(string name) { return scenes.ContainsKey(name); }
		internal static string SceneName(int index) { return sceneOrder[index]; }
		internal static bool BuildingPrefab { get { return prefabDepth > 0; } }

		/// <summary>Destroys every object and forgets all state of the loop (tests start from here).</summary>
		public static void Reset() {
			foreach (GameObject g in live.ToList()) DestroyNow(g);
			live.Clear(); components.Clear(); awoken.Clear(); started.Clear(); enabledSent.Clear(); coroutines.Clear();
			destroys.Clear(); invokes.Clear(); touching.Clear(); prefabs.Clear(); built.Clear();
			buildDepth = prefabDepth = 0; pendingLevel = null; loadedLevel = -1; loadedLevelName = ""; quitRequested = false;
			Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = Time.timeSinceLevelLoad = 0f;
			Time.timeScale = 1f;
			Input.Clear();
			PlayerPrefs.Reload();
		}

		// ---------- scenes and prefabs ----------
		public static void LoadLevel(string name) {
			if (!scenes.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded"); return; }
			pendingLevel = null;
			foreach (GameObject g in live.Where(g => g.transform.parentTransform == null && !g.keep).ToList()) DestroyNow(g);
			loadedLevel = sceneOrder.IndexOf(name);
			loadedLevelName = name;
			Time.timeSinceLevelLoad = 0f;
			Build(scenes[name], false);
			foreach (Component c in components.ToList()) Send(c, "OnLevelWasLoaded", loadedLevel);
		}
		internal static void RequestLevel(string name) { pendingLevel = name; }

		internal static GameObject LoadPrefab(string path) {
			if (prefabs.TryGetValue(path, out GameObject p)) return p;
			if (!prefabBuilders.TryGetValue(path, out Func<GameObject> builder)) return null;
			prefabDepth++;
			try { Build(() => p = builder(), true); } finally { prefabDepth--; }
			p.name = path.Substring(path.LastIndexOf('/') + 1);
			return prefabs[path] = p;
		}

		static void Build(Action builder, bool prefab) {
			int from = built.Count;
			buildDepth++;
			try { builder(); } finally { buildDepth--; }
			List<Component> mine = built.Skip(from).ToList();
			built.RemoveRange(from, built.Count - from);
			foreach (Component c in mine) Inspector.FillNulls(c);
			if (prefab) return;
			foreach (GameObject g in mine.Select(c => c.go).Distinct().ToList()) if (!g.destroyed && g.activeInHierarchy) Awaken(g);
		}

		// ---------- object registry ----------
		internal static void Register(GameObject g) { if (!g.asset) live.Add(g); }
		internal static IEnumerable<GameObject> LiveObjects() { return live.Where(g => !g.destroyed); }
		/// <summary>Live objects of a type, inactive ones too (a start's commands and tests look them up).</summary>
		public static IEnumerable<Object> FindAll(Type type) { return FindObjects(type, true); }
		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive) {
			if (type == typeof(GameObject)) return LiveObjects().Where(g => includeInactive || g.activeInHierarchy);
			return components.Where(c => !c.destroyed && type.IsInstanceOfType(c) && (includeInactive || c.go.activeInHierarchy)
);
		}
		internal static IEnumerable<GameObject> Descendants(GameObject g) {
			yield return g;
			foreach (Transform c in g.transform.children.ToList()) foreach (GameObject d in Descendants(c.gameObject)) yield return d;
		}

		internal static void Added(Component c) {
			if (buildDepth > 0 && cloneDepth == 0) { built.Add(c); Inspector.ApplyData(c); }
			if (c.go.asset) return;
			components.Add(c);
			if (buildDepth == 0 && cloneDepth == 0 && c.go.activeInHierarchy && live.Contains(c.go)) WakeComponent(c);
		}

		static void WakeComponent(Component c) {
			if (c.destroyed) return;
			if (awoken.Add(c)) Send(c, "Awake", null);
			if (c is Behaviour b && b.enabled && !c.destroyed && c.go.activeInHierarchy && enabledSent.Add(c)) Send(c, "OnEnable", null);
		}
		static void Awaken(GameObject root) {
			foreach (GameObject g in Descendants(root).ToList())
				if (g.activeInHierarchy) foreach (Component c in g.components.ToList()) WakeComponent(c);
		}
		internal static void Activate(GameObject g) { if (buildDepth == 0 && cloneDepth == 0 && !g.asset && g.activeInHierarchy) Awaken(g); }
		internal static void Deactivated(GameObject g) {
			foreach (Component c in g.components.ToList()) if (enabledSent.Remove(c)) Send(c, "OnDisable", null);
			coroutines.RemoveAll(co => co.owner.go == g && Stop(co));
		}
		internal static void EnabledChanged(Behaviour b) {
			if (b.go == null || b.go.asset || buildDepth > 0 || !b.go.activeInHierarchy) return;
			if (b.enabled) WakeComponent(b);
			else if (enabledSent.Remove(b)) Send(b, "OnDisable", null);
		}

		// ---------- Instantiate ----------
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent) {
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.go;
			if (source == null) {
				// Copies the fields shallowly, so arrays, lists and other references stay shared
				// with the original, while the engine's Instantiate gives serialized lists and
				// arrays their own copies.
				Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			cloneDepth++;
			GameObject clone;
			try {
				clone = CloneHierarchy(source, map);
				foreach (var pair in map.ToList()) if (pair.Key is Component c) Inspector.CopyFields(c, (Component)pair.Value, map);
			} finally { cloneDepth--; }
			clone.name = source.name + "(Clone)";
			if (parent != null) clone.transform.SetParent(parent, false);
			if (position.HasValue) clone.transform.position = position.Value;
			if (rotation.HasValue) clone.transform.rotation = rotation.Value;
			if (buildDepth > 0) built.AddRange(map.Values.OfType<Component>());
			else if (!clone.asset && clone.activeInHierarchy) Awaken(clone);
			return original is GameObject ? clone : map[original];
		}
		static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map) {
			GameObject g = new GameObject(source.name);
			g.tag = source.tag; g.activeSelfValue = source.activeSelfValue;
			map[source] = g;
			map[source.transform] = g.transform;
			foreach (Component c in source.components.Skip(1)) map[c] = g.AddComponent(c.GetType());
			foreach (Transform child in source.transform.children) {
				GameObject cg = CloneHierarchy(child.gameObject, map);
				cg.transform.parentTransform = g.transform;
				g.transform.children.Add(cg.transform);
			}
			return g;
		}

		// ---------- Destroy ----------
		internal static void Destroy(Object obj, float t) { if ((object)obj != null) destroys.Add((obj, Time.time + t)); }
		internal static void DestroyNow(Object obj) {
			if ((object)obj == null || obj.destroyed) return;
			if (obj is GameObject g) {
				foreach (GameObject d in Descendants(g).Reverse().ToList()) {
					foreach (Component c in d.components.ToList()) DestroyComponent(c);
					d.destroyed = true;
					live.Remove(d);
				}
				g.transform.parentTransform?.children.Remove(g.transform);
			} else if (obj is Component c) {
				if (c is Transform) DestroyNow(c.go); else { DestroyComponent(c); c.go.components.Remove(c); }
			} else obj.destroyed = true;
		}
		static void DestroyComponent(Component c) {
			if (enabledSent.Remove(c)) Send(c, "OnDisable", null);
			if (awoken.Contains(c)) Send(c, "OnDestroy", null);
			c.destroyed = true;
			components.Remove(c);
			awoken.Remove(c); started.Remove(c);
			coroutines.RemoveAll(co => co.owner == c && Stop(co));
			invokes.RemoveAll(i => i.mb == c);
		}

		// ---------- messages ----------
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static MethodInfo FindMethod(Type type, string name) {
			if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name);
			return methods[(type, name)] = m;
		}
		/// <summary>Calls a message method (private ones too) on a component; an IEnumerator result runs as a coroutine.</summary>
		internal static object Send(Component c, string name, object arg) {
			if (!(c is MonoBehaviour mb) || c.destroyed) return null;
			MethodInfo m = FindMethod(c.GetType(), name);
			if (m == null) return null;
			object result;
			try { result = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
			if (result is IEnumerator routine) return StartCoroutine(mb, routine);
			return result;
		}
		internal static void Send(GameObject g, string name, object arg) { foreach (Component c in g.components.ToList()) Send(c, name, arg); }
		/// <summary>Sends a message to every live, active component (OnApplicationPause, OnApplicationQuit...).</summary>
		public static void Broadcast(string name, object arg = null) {
			foreach (Component c in components.ToList()) if (c is Behaviour b && b.isActiveAndEnabled) Send(c, name, arg);
		}

		// ---------- coroutines and Invoke ----------
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			var co = new Coroutine { owner = owner, root = routine, routine = routine };
			co.stack.Push(routine);
			if (routine.GetType().Name.StartsWith("<")) co.method = routine.GetType().Name.Split('<', '>')[1];
			Advance(co);
			if (!co.done) coroutines.Add(co);
			return co;
		}
		static bool Stop(Coroutine co) { co.done = true; return true; }
		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match) {
			coroutines.RemoveAll(co => co.owner == owner && match(co) && Stop(co));
		}
		static void Advance(Coroutine co) {
			while (!co.done) {
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.done = true; return; }
				if (co.done) return;
				if (!more) {
					co.stack.Pop();
					if (co.stack.Count == 0) { co.done = true; return; }
					continue;
				}
				object y = top.Current;
				co.endOfFrame = false;
				switch (y) {
					case WaitForSeconds w: { float until = Time.time + w.seconds; co.waiting = () => Time.time < until; return; }
					case WaitForEndOfFrame _: co.waiting = null; co.endOfFrame = true; return;
					case Coroutine other: co.waiting = () => !other.done; return;
					case WWW www: co.waiting = () => !www.isDone; return;
					case IEnumerator nested: co.stack.Push(nested); continue;
					default: co.waiting = null; return;
				}
			}
		}
		static void RunCoroutines(bool endOfFrame) {
			foreach (Coroutine co in coroutines.ToList()) {
				if (co.done || co.endOfFrame != endOfFrame) continue;
				if (co.waiting != null && co.waiting()) continue;
				if (!co.owner.go.activeInHierarchy) continue;
				Advance(co);
			}
			coroutines.RemoveAll(co => co.done);
		}
		internal static void Invoke(MonoBehaviour mb, string method, float delay) { invokes.Add((mb, method, Time.time + delay)); }
		static void RunInvokes() {
			foreach (var i in invokes.Where(i => Time.time >= i.at).ToList()) {
				invokes.Remove(i);
				if (!i.mb.destroyed) Send(i.mb, i.method, null);
			}
		}

		// ---------- the loop ----------
		/// <summary>Runs one frame.</summary>
		public static void Step() {
			float dt = frameTime;
			Time.unscaledDeltaTime = dt;
			Time.unscaledTime += dt;
			// realtimeSinceStartup advances by the simulated frame length, not by wall-clock time
			// as in the engine, so it stands still between steps and ignores how long a frame
			// really takes.
			Time.realtimeSinceStartup += dt;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.timeSinceLevelLoad += Time.deltaTime;

			foreach (Component c in components.ToList())
				if (c is MonoBehaviour mb && mb.isActiveAndEnabled && awoken.Contains(c) && started.Add(c)) Send(c, "Start", null);
			// No FixedUpdate message is ever sent here, unlike the engine, which calls it on a
			// fixed physics step.
			Call("Update");
			RunCoroutines(false);
			RunInvokes();
			Call("LateUpdate");
			// 2D trigger messages come once a frame after LateUpdate, where the engine sends them
			// during its physics step before Update.
			if (Time.timeScale > 0) Triggers();
			RunCoroutines(true);
			foreach (var d in destroys.Where(d => Time.time >= d.at).ToList()) { destroys.Remove(d); DestroyNow(d.obj); }
			Input.EndFrame();
			PlayerPrefs.Flush();
			if (pendingLevel != null) LoadLevel(pendingLevel);
		}
		/// <summary>Runs the loop for that many simulated seconds of unscaled time.</summary>
		public static void Run(float seconds) {
			for (float t = 0; t < seconds - 1e-4f && !quitRequested; t += frameTime) Step();
		}
		static void Call(string message) {
			foreach (Component c in components.ToList())
				if (c is MonoBehaviour mb && mb.isActiveAndEnabled && started.Contains(c)) Send(c, message, null);
		}

		static void Triggers() {
			// Any two enabled BoxCollider2D on active objects are tested, with no Rigidbody2D
			// needed, whereas the engine sends trigger messages only when at least one of the pair
			// has a Rigidbody2D; other collider shapes are never tested here.
			List<BoxCollider2D> boxes = components.OfType<BoxCollider2D>().Where(b => b.enabled && b.go.activeInHierarchy).ToList();
			for (int i = 0; i < boxes.Count; i++)
				for (int j = i + 1; j < boxes.Count; j++) {
					var pair = (boxes[i] as Component, boxes[j] as Component);
					bool overlap = Overlap(boxes[i], boxes[j]);
					if (overlap && touching.Add(pair)) {
						// When neither box is a trigger, the pair is still recorded as touching
						// but nothing is sent, where the engine would send collision messages for
						// such a contact.
						if (!boxes[i].isTrigger && !boxes[j].isTrigger) continue;
						Send(boxes[i].go, "OnTriggerEnter2D", boxes[j]);
						Send(boxes[j].go, "OnTriggerEnter2D", boxes[i]);
					} else if (!overlap && touching.Remove(pair) && (boxes[i].isTrigger || boxes[j].isTrigger)) {
						Send(boxes[i].go, "OnTriggerExit2D", boxes[j]);
						Send(boxes[j].go, "OnTriggerExit2D", boxes[i]);
					}
				}
		}
		static Rect Box(BoxCollider2D b) {
			// The box ignores the transform's rotation and stays axis-aligned around the
			// transformed offset, while the engine's BoxCollider2D turns with its object.
			Vector3 s = b.transform.lossyScale;
			Vector3 c = b.transform.TransformPoint(new Vector3(b.offset.x, b.offset.y, 0));
			float w = Math.Abs(b.size.x * s.x), h = Math.Abs(b.size.y * s.y);
			return new Rect(c.x - w / 2, c.y - h / 2, w, h);
		}
		static bool Overlap(BoxCollider2D a, BoxCollider2D b) {
			Rect ra = Box(a), rb = Box(b);
			return ra.xMin < rb.xMax && rb.xMin < ra.xMax && ra.yMin < rb.yMax && rb.yMin < ra.yMax;
		}
	}
}
