// Stand-in for the Unity engine's player loop: frames (Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, end of frame, destroys) on a fixed clock, and the scene registry the start fills.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		/// <summary>
		/// Every Step moves Time on by exactly this, while Unity's frame time varies from frame to
		/// frame.
		/// </summary>
		public const float FrameTime = 1f / 30f;

		internal static int loadingAssets, deferLifecycle;
		static int frame, nextSceneHandle = 1;
		static bool endOfFrame, dirty;
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static List<Behaviour> toStart = new List<Behaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		static readonly List<Scene> scenes = new List<Scene>();
		static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pendingLoads = new List<(string, LoadSceneMode, AsyncOperation)>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static Scene activeScene, buildingScene;
		static readonly Scene dontDestroyScene = new Scene(-1, "DontDestroyOnLoad");

		// Exceptions thrown by game callbacks; like Unity, the loop logs them and goes on.
		public static readonly List<Exception> Exceptions = new List<Exception>();

		public static int frameCount { get { return frame; } }

		// The start supplies each scene: build creates its root objects (fields set before their Awake runs).
		public static void RegisterScene(string name, Action build) { sceneBuilders[name] = build; }

		// Builds a scene now (the first scene); its behaviours' Start runs in the next Step.
		public static Scene LoadScene(string name) { return BuildScene(name); }

		public static void Run(float seconds)
		{
			int n = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-3));
			for (int i = 0; i < n; i++) Step();
		}

		public static void Step()
		{
			frame++;
			Time.Advance(FrameTime);
			var loads = pendingLoads.ToArray();
			pendingLoads.Clear();
			foreach (var l in loads)
			{
				if (l.mode == LoadSceneMode.Single) UnloadOtherScenes();
				BuildScene(l.name);
			}
			RunStarts();
			foreach (var l in loads) l.op.done = true;
			// FixedUpdate runs exactly once per Step here; Unity runs it on its own fixed timestep
			// (0.02 s by default), zero or more times per frame.
			ForEach("FixedUpdate");
			ForEach("Update");
			RunInvokes();
			RunCoroutines();
			ForEach("LateUpdate");
			GUI.labels.Clear();
			// OnGUI runs once per Step here, while Unity may call it several times a frame, once
			// per GUI event.
			ForEach("OnGUI");
			endOfFrame = true;
			RunCoroutines();
			endOfFrame = false;
			RunDestroys();
			Input.EndFrame();
		}

		// Calls a method such as OnApplicationFocus(bool) on every active and enabled behaviour that has it.
		public static void Broadcast(string method, params object[] args)
		{
			foreach (var b in behaviours.ToArray())
				if (b.isActiveAndEnabled && FindMethod(b.GetType(), method, args.Length) != null) Call(b, method, args);
		}

		// Destroys every object and forgets scenes, coroutines and invokes (registered scene builders stay).
		public static void Reset()
		{
			foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			objects.Clear(); behaviours.Clear(); toStart.Clear(); coroutines.Clear(); invokes.Clear();
			destroyQueue.Clear(); scenes.Clear(); pendingLoads.Clear();
			activeScene = default(Scene);
		}

		// ---- objects and lifecycle ----

		internal static void Register(GameObject go)
		{
			objects.Add(go);
			go.m_Scene = buildingScene.IsValid() ? buildingScene : activeScene;
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			Purge();
			return objects.ToArray();
		}

		static void Purge()
		{
			if (!dirty) return;
			dirty = false;
			objects.RemoveAll(o => o.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
		}

		internal static void ComponentAdded(Component c)
		{
			ObjectCopier.FillNulls(c, 0);
			var b = c as Behaviour;
			if (b == null || c.gameObject.isAsset) return;
			behaviours.Add(b);
			toStart.Add(b);
			if (deferLifecycle == 0 && c.gameObject.activeInHierarchy) Wake(b);
		}

		static void Wake(Behaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Call(b, "Awake");
			}
			if (b.m_Enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
		}

		// Awake and OnEnable for the not yet awoken behaviours of an active hierarchy (a new copy or a built scene).
		internal static void WakeTree(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (var c in go.components.ToArray())
				if (c is Behaviour b && !b.awoken && !b.destroyed && go.activeInHierarchy) Wake(b);
			foreach (var t in go.transform.m_Children.ToArray()) WakeTree(t.gameObject);
		}

		internal static void ActivationChanged(GameObject go, bool active)
		{
			if (go.isAsset || go.destroyed) return;
			if (active && deferLifecycle > 0) return;
			foreach (var c in go.components.ToArray())
			{
				var b = c as Behaviour;
				if (b == null || b.destroyed) continue;
				if (active) { if (go.activeInHierarchy) Wake(b); }
				else if (!go.activeInHierarchy)
				{
					if (b.awoken && b.m_Enabled) Call(b, "OnDisable");
					StopCoroutines(b as MonoBehaviour, null);
				}
			}
			foreach (var t in go.transform.m_Children.ToArray())
				if (t.gameObject.activeSelf) ActivationChanged(t.gameObject, active);
		}

		internal static void MoveToScene(GameObject go, Scene scene)
		{
			go.m_Scene = scene;
			foreach (var t in go.transform.m_Children) MoveToScene(t.gameObject, scene);
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			while (go.transform.parent != null) go = go.transform.parent.gameObject;
			MoveToScene(go, dontDestroyScene);
		}

		// Finds a method by name up the class chain, private ones too (Awake, Update, ... and Invoke's names).
		static MethodInfo FindMethod(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
				foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length == argc && !mi.IsGenericMethod) { m = mi; break; }
			methods[key] = m;
			return m;
		}

		internal static object Call(object target, string name, params object[] args)
		{
			var m = FindMethod(target.GetType(), name, args.Length);
			if (m == null) return null;
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
			return null;
		}

		internal static void LogException(Exception e)
		{
			Exceptions.Add(e);
			Console.WriteLine(e.ToString());
		}

		static void ForEach(string method)
		{
			Purge();
			foreach (var b in behaviours.ToArray())
				if (b.started && b.isActiveAndEnabled && FindMethod(b.GetType(), method, 0) != null) Call(b, method);
		}

		static void RunStarts()
		{
			var list = toStart;
			toStart = new List<Behaviour>();
			foreach (var b in list)
			{
				if (b.destroyed) continue;
				if (!b.awoken || !b.isActiveAndEnabled) { toStart.Add(b); continue; }
				b.started = true;
				var routine = Call(b, "Start") as IEnumerator;
				if (routine != null && b is MonoBehaviour mb) StartCoroutine(mb, routine);
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine };
			Advance(c);
			if (!c.done) coroutines.Add(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			object y;
			try
			{
				if (!c.routine.MoveNext()) { Finish(c); return; }
				y = c.routine.Current;
			}
			catch (Exception e) { LogException(e); Finish(c); return; }
			c.wait = y;
			c.waitFrame = frame;
			c.waitEnd = endOfFrame;
			if (y is WaitForSeconds w) c.waitUntil = Time.time + w.m_Seconds;
			else if (y is IEnumerator ie && !(y is CustomYieldInstruction)) c.wait = StartCoroutine(c.owner, ie);
		}

		// A coroutine waiting on one that ends goes on at once, as in Unity.
		static void Finish(Coroutine c)
		{
			c.done = true;
			foreach (var w in coroutines.ToArray())
				if (w.wait == c && !w.done && !w.owner.destroyed && w.owner.gameObject.activeInHierarchy) Advance(w);
		}

		static bool Ready(Coroutine c)
		{
			var y = c.wait;
			if (y is WaitForEndOfFrame) return endOfFrame && (c.waitFrame < frame || !c.waitEnd);
			if (endOfFrame || c.waitFrame >= frame) return false;
			if (y is WaitForSeconds) return Time.time >= c.waitUntil;
			if (y is Coroutine k) return k.done;
			if (y is CustomYieldInstruction cy) return !cy.keepWaiting;
			if (y is AsyncOperation op) return op.isDone;
			return true;
		}

		static void RunCoroutines()
		{
			foreach (var c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
				if (Ready(c)) Advance(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
		{
			if (owner == null) return;
			foreach (var c in coroutines) if (c.owner == owner && (routine == null || c.routine == routine)) c.done = true;
		}

		// ---- Invoke ----

		class InvokeEntry { public MonoBehaviour owner; public string method; public float due, repeat; public bool cancelled; }

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			foreach (var e in invokes) if (e.owner == owner && (method == null || e.method == method)) e.cancelled = true;
		}


		static void RunInvokes()
		{
			foreach (var e in invokes.ToArray())
			{
				if (e.cancelled || e.owner.destroyed) { e.cancelled = true; continue; }
				if (Time.time < e.due) continue;
				if (e.repeat > 0f) e.due += e.repeat; else e.cancelled = true;
				Call(e.owner, e.method);
			}
			invokes.RemoveAll(e => e.cancelled);
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object obj, float t) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

		static void RunDestroys()
		{
			for (int guard = 0; guard < 100; guard++)
			{
				var due = destroyQueue.FindAll(e => e.Value <= Time.time);
				if (due.Count == 0) break;
				destroyQueue.RemoveAll(e => e.Value <= Time.time);
				foreach (var e in due) DestroyNow(e.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go) { DestroyGameObject(go); return; }
			if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); return; }
			var c = obj as Component;
			if (c != null)
			{
				if (c is Behaviour b)
				{
					if (b.awoken && b.m_Enabled && c.gameObject.activeInHierarchy) Call(b, "OnDisable");
					if (b.awoken) Call(b, "OnDestroy");
					Forget(b);
				}
				c.gameObject.components.Remove(c);
			}
			obj.destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			var all = new List<GameObject>();
			Subtree(go, all);
			var active = all.FindAll(g => g.activeInHierarchy);
			foreach (var g in active)
				foreach (var c in g.components.ToArray())
					if (c is Behaviour b && b.awoken && b.m_Enabled && !b.destroyed) Call(b, "OnDisable");
			foreach (var g in all)
				foreach (var c in g.components.ToArray())
					if (c is Behaviour b && b.awoken && !b.destroyed) Call(b, "OnDestroy");
			foreach (var g in all)
			{
				foreach (var c in g.components)
				{
					c.destroyed = true;
					if (c is Behaviour b) Forget(b);
				}
				g.destroyed = true;
			}
			var p = go.transform.m_Parent;
			if (p != null) p.m_Children.Remove(go.transform);
			dirty = true;
		}

		static void Subtree(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (var t in go.transform.m_Children) Subtree(t.gameObject, all);
		}

		static void Forget(Behaviour b)
		{
			b.destroyed = true;
			dirty = true;
			var mb = b as MonoBehaviour;
			if (mb == null) return;
			StopCoroutines(mb, null);
			CancelInvoke(mb, null);
		}

		// ---- scenes ----

		internal static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
		{
			if (!sceneBuilders.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			var op = new AsyncOperation();
			pendingLoads.Add((name, mode, op));
			return op;
		}

		static void UnloadOtherScenes()
		{
			foreach (var go in SceneObjects())
				if (!go.destroyed && go.transform.parent == null && go.m_Scene.handle != dontDestroyScene.handle) DestroyNow(go);
			scenes.Clear();
			activeScene = default(Scene);
		}

		static Scene BuildScene(string name)
		{
			Action build;
			if (!sceneBuilders.TryGetValue(name, out build)) throw new ArgumentException("No scene registered as '" + name + "'");
			var s = new Scene(nextSceneHandle++, name);
			scenes.Add(s);
			if (!activeScene.IsValid()) activeScene = s;
			var prev = buildingScene;
			buildingScene = s;
			deferLifecycle++;
			try { build(); }
			catch (Exception e) { LogException(e); }
			finally { deferLifecycle--; buildingScene = prev; }
			if (deferLifecycle == 0)
				foreach (var go in SceneObjects())
					if (go.transform.parent == null) WakeTree(go);
			return s;
		}

		internal static GameObject[] Roots(Scene s)
		{
			var list = new List<GameObject>();
			foreach (var go in SceneObjects()) if (!go.destroyed && go.m_Scene == s && go.transform.parent == null) list.Add(go);
			return list.ToArray();
		}

		internal static Scene GetSceneByName(string name)
		{
			foreach (var s in scenes) if (s.name == name) return s;
			return default(Scene);
		}

		internal static bool BuildingScene { get { return buildingScene.IsValid(); } }
		internal static bool IsLoaded(Scene s) { return scenes.Contains(s) || s == dontDestroyScene; }
	}
}
