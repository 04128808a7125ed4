// Stand-in for the Unity engine: the player loop. Messages in Unity's order, coroutines, Destroy at the end of the
// frame, scene loads and unloads. The host drives it through EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	internal static partial class Engine {
		internal static readonly List<SceneData> scenes = new List<SceneData>();
		internal static SceneData activeScene, loadingScene;
		internal static bool BuildingPrefab;
		internal static int suppressMessages;
		internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static readonly Queue<MonoBehaviour> startQueue = new Queue<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
		internal static readonly List<SceneOp> sceneOps = new List<SceneOp>();
		private static int nextSceneHandle = 1;

		static partial void PhysicsStep(float dt);
		static partial void RenderCameras();

		internal static void Reset() {
			foreach (var s in scenes.ToList()) UnloadNow(s, false);
			scenes.Clear(); behaviours.Clear(); startQueue.Clear(); coroutines.Clear(); destroyQueue.Clear(); sceneOps.Clear();
			activeScene = loadingScene = null;
			BuildingPrefab = false; suppressMessages = 0;
			Time.Reset();
			Input.Reset();
		}

		internal static SceneData NewScene(string name) {
			var scene = new SceneData(name, nextSceneHandle++) { isLoaded = true };
			scenes.Add(scene);
			return scene;
		}

		internal static SceneData SceneForNewObjects() {
			if (loadingScene != null) return loadingScene;
			if (activeScene == null) {
				activeScene = NewScene("Untitled");
			}
			return activeScene;
		}

		// ---------- messages ----------
		private static readonly Dictionary<(Type, string), Func<MonoBehaviour, object, object>> messageCache =
			new Dictionary<(Type, string), Func<MonoBehaviour, object, object>>();

		private static Func<MonoBehaviour, object, object> Lookup(Type type, string message) {
			if (messageCache.TryGetValue((type, message), out var f)) return f;
			MethodInfo method = null;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
				method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition);
			if (method != null) {
				var self = Expression.Parameter(typeof(MonoBehaviour));
				var arg = Expression.Parameter(typeof(object));
				var ps = method.GetParameters();
				var args = ps.Select(p => (Expression)Expression.Convert(arg, p.ParameterType)).ToArray();
				Expression call = Expression.Call(Expression.Convert(self, method.DeclaringType), method, args);
				call = method.ReturnType == typeof(void)
					? (Expression)Expression.Block(call, Expression.Constant(null))
					: Expression.Convert(call, typeof(object));
				f = Expression.Lambda<Func<MonoBehaviour, object, object>>(call, self, arg).Compile();
			}
			messageCache[(type, message)] = f;
			return f;
		}

		internal static void Send(MonoBehaviour mb, string message, object arg = null) {
			var f = Lookup(mb.GetType(), message);
			if (f == null) return;
			try {
				// Any message whose method returns an IEnumerator runs as a coroutine here, Awake
				// and Update included; Unity runs Start and event messages that way but refuses it
				// for Awake and Update.
				if (f(mb, arg) is IEnumerator routine && mb.owner != null && mb.owner.IsLive) mb.StartCoroutine(routine);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

		/// <summary>Sends a message to every live behaviour of a GameObject.</summary>
		internal static void SendToObject(GameObject go, string message, object arg = null) {
			foreach (var c in go.components.ToList())
				if (c is MonoBehaviour mb && !mb.destroyed && mb.isActiveAndEnabled && go.IsLive) Send(mb, message, arg);
		}

		internal static void ComponentAdded(Component c) {
			if (c is Canvas canvas) canvas.DriveRootRect();
			if (c is MonoBehaviour && c.owner.IsLive && suppressMessages == 0) Sync(c.owner, false);
		}

		internal static void EnabledChanged(MonoBehaviour mb) {
			if (mb.owner != null && mb.owner.IsLive && suppressMessages == 0) SyncBehaviour(mb);
		}

		internal static void Activated(GameObject go) { if (suppressMessages == 0) Sync(go); }
		internal static void Deactivated(GameObject go) { if (suppressMessages == 0) Sync(go); }

		/// <summary>Brings each behaviour under go in line with its object's state: Awake, OnEnable, OnDisable; and a root
		/// canvas that comes live to the screen.</summary>
		internal static void Sync(GameObject go, bool recursive = true) {
			if (suppressMessages > 0 || go.destroyed) return;
			if (go.IsLive) go.GetComponent<Canvas>()?.DriveRootRect();
			foreach (var c in go.components.ToList())
				if (c is MonoBehaviour mb && !mb.destroyed) SyncBehaviour(mb);
			if (recursive)
				foreach (var child in go.transform.children.ToList()) Sync(child.gameObject);
		}

		private static void SyncBehaviour(MonoBehaviour mb) {
			var go = mb.owner;
			if (go == null || mb.destroyed) return;
			bool live = go.IsLive;
			if (live && !mb.awoken) {
				mb.awoken = true;
				behaviours.Add(mb);
				Send(mb, "Awake");
				if (mb.destroyed || !go.IsLive) return;
			}
			live = go.IsLive;
			if (live && mb.enabled && !mb.onEnableCalled) {
				mb.onEnableCalled = true;
				Send(mb, "OnEnable");
				if (!mb.started && !mb.queuedForStart) { mb.queuedForStart = true; startQueue.Enqueue(mb); }
			} else if ((!live || !mb.enabled) && mb.onEnableCalled) {
				mb.onEnableCalled = false;
				if (!live) foreach (var co in mb.coroutines.ToList()) co.Stop();
				Send(mb, "OnDisable");
			}
		}

		private static void RunStarts() {
			while (startQueue.Count > 0) {
				var mb = startQueue.Dequeue();
				mb.queuedForStart = false;
				if (mb.destroyed || mb.started) continue;
				if (!mb.isActiveAndEnabled || !mb.owner.IsLive) continue;
				mb.started = true;
				Send(mb, "Start");
			}
		}

		private static void CallAll(string message) {
			foreach (var mb in behaviours.ToArray())
				if (mb.started && !mb.destroyed && mb.enabled && mb.owner.IsLive) Send(mb, message);
		}

		// ---------- finding ----------
		internal static IEnumerable<GameObject> LiveObjects() {
			foreach (var s in scenes.Where(s => s.isLoaded).ToList())
				foreach (var root in s.roots.ToList())
					foreach (var go in root.SelfAndDescendants(false)) yield return go;
		}

		internal static IEnumerable<Object> FindLive(Type type) {
			foreach (var go in LiveObjects()) {
				if (type.IsInstanceOfType(go)) { yield return go; continue; }
				foreach (var c in go.components.ToList())
					if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		// ---------- destruction ----------
		internal static void QueueDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

		private static void ProcessDestroys() {
			var due = destroyQueue.Where(d => d.time <= Time.time).ToList();
			destroyQueue.RemoveAll(d => d.time <= Time.time);
			foreach (var d in due) if (Object.IsAlive(d.obj)) DestroyNow(d.obj);
		}

		internal static void DestroyNow(Object obj) {
			switch (obj) {
				case GameObject go:
					DisableTree(go);
					DestroyTree(go);
					go.transform.Detach();
					break;
				case Transform t:
					Debug.LogError("Can't destroy Transform component of '" + t.name + "'.");
					break;
				case Component c:
					if (c is MonoBehaviour mb) {
						if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
						foreach (var co in mb.coroutines.ToList()) co.Stop();
						if (mb.awoken) Send(mb, "OnDestroy");
						behaviours.Remove(mb);
					}
					c.owner?.components.Remove(c);
					c.destroyed = true;
					break;
				default:
					obj.destroyed = true;
					break;
			}
		}

		private static void DisableTree(GameObject go) {
			foreach (var c in go.components.ToList())
				if (c is MonoBehaviour mb && mb.onEnableCalled) {
					mb.onEnableCalled = false;
					foreach (var co in mb.coroutines.ToList()) co.Stop();
					Send(mb, "OnDisable");
				}
			foreach (var child in go.transform.children.ToList()) DisableTree(child.gameObject);
		}

		private static void DestroyTree(GameObject go) {
			if (go.destroyed) return;
			foreach (var c in go.components.ToList())
				if (c is MonoBehaviour mb) {
					foreach (var co in mb.coroutines.ToList()) co.Stop();
					if (mb.awoken) Send(mb, "OnDestroy");
					behaviours.Remove(mb);
				}
			go.destroyed = true;
			foreach (var c in go.components) c.destroyed = true;
			foreach (var child in go.transform.children.ToList()) DestroyTree(child.gameObject);
		}

		// ---------- scenes ----------
		internal static AsyncOperation QueueLoad(string name, LoadSceneMode mode, bool immediate) {
			if (!builders.ContainsKey(name)) {
				Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			var op = new AsyncOperation();
			if (immediate) op.progress = 0.9f;
			sceneOps.Add(new SceneOp { op = op, name = name, mode = mode });
			return op;
		}

		internal static AsyncOperation QueueUnload(SceneData scene) {
			// Unity refuses to unload the last loaded scene; this stub queues it like any other.
			if (scene == null || !scene.isLoaded || sceneOps.Any(o => o.unload && o.target == scene)) return null;
			var op = new AsyncOperation();
			sceneOps.Add(new SceneOp { op = op, unload = true, target = scene });
			return op;
		}

		private static void ProcessSceneOps() {
			while (sceneOps.Count > 0) {
				var head = sceneOps[0];
				if (head.unload) {
					sceneOps.RemoveAt(0);
					if (head.target.isLoaded) UnloadNow(head.target, true);
					head.op.Finish();
					continue;
				}
				// Progress here counts frames, not loading work. A queued load goes from 0 to 0.45
				// to 0.9 over two frames and is built on the third, at the head of this loop, if
				// allowSceneActivation is set. One marked immediate starts at 0.9 and is built on
				// the next frame. Unity's progress follows the real loading, though it also stops
				// at 0.9 until activation is allowed.
				if (head.op.progress < 0.9f) { head.op.progress = Mathf.Min(0.9f, head.op.progress + 0.45f); return; }
				if (!head.op.allowSceneActivation) return;
				sceneOps.RemoveAt(0);
				LoadNow(head.name, head.mode);
				head.op.Finish();
			}
		}

		internal static SceneData LoadNow(string name, LoadSceneMode mode) {
			if (mode == LoadSceneMode.Single)
				foreach (var s in scenes.Where(s => s.isLoaded).ToList()) UnloadNow(s, true);
			var scene = new SceneData(name, nextSceneHandle++);
			scenes.Add(scene);
			var previousLoading = loadingScene;
			loadingScene = scene;
			suppressMessages++;
			try { builders[name](); }
			finally { suppressMessages--; loadingScene = previousLoading; }
			scene.isLoaded = true;
			foreach (var root in scene.roots.ToList()) Cloner.FillDefaults(root);
			if (mode == LoadSceneMode.Single || activeScene == null || !activeScene.isLoaded) {
				activeScene = scene;
			}
			EngineHost.Print($"[scene] loaded \"{name}\"");
			foreach (var root in scene.roots.ToList()) Sync(root);
			SceneManager.RaiseLoaded(new Scene(scene), mode);
			return scene;
		}

		internal static void UnloadNow(SceneData scene, bool raise) {
			foreach (var root in scene.roots.ToList()) DisableTree(root);
			foreach (var root in scene.roots.ToList()) DestroyTree(root);
			scene.isLoaded = false;
			scene.roots.Clear();
			scenes.Remove(scene);
			if (activeScene == scene) activeScene = scenes.FirstOrDefault(s => s.isLoaded);
			if (!raise) return;
			EngineHost.Print($"[scene] unloaded \"{scene.name}\"");
			SceneManager.RaiseUnloaded(new Scene(scene));
		}

		// ---------- the frame ----------
		internal static void Frame(float dt) {
			Time.BeginFrame(dt);
			ProcessSceneOps();
			RunStarts();
			// The frame's time is not clamped in this stub: a 1-second frame runs 50 fixed steps
			// at 0.02. Unity caps a frame's step at Time.maximumDeltaTime and so runs fewer.
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f) {
				Time.BeginFixed();
				CallAll("FixedUpdate");
				PhysicsStep(Time.fixedDeltaTime);
				Resume(c => c.wait == Coroutine.Wait.Fixed);
				Time.EndFixed();
			}
			RunStarts();
			CallAll("Update");
			EngineHost.RaiseUpdated();
			Resume(c => c.IsDueAfterUpdate());
			RunStarts(); // what Update and the coroutines enabled starts before the end of this frame
			CallAll("LateUpdate");
			ProcessDestroys(); // Unity destroys after the Update loop, before rendering (and so before end-of-frame coroutines)
			RenderCameras();
			Resume(c => c.wait == Coroutine.Wait.EndOfFrame);
			ProcessDestroys();
			Input.EndFrame();
		}

		private static void Resume(Func<Coroutine, bool> due) {
			foreach (var c in coroutines.ToArray())
				if (!c.done && c.startFrame < Time.frameCount && due(c)) c.Step();
		}
	}

	internal class SceneData {
		internal readonly string name;
		internal readonly int handle;
		internal bool isLoaded;
		internal readonly List<GameObject> roots = new List<GameObject>();
		internal SceneData(string name, int handle) { this.name = name; this.handle = handle; }
	}

	internal class SceneOp {
		internal AsyncOperation op;
		internal string name;
		internal LoadSceneMode mode;
		internal bool unload;
		internal SceneData target;
	}

	public sealed class Coroutine : YieldInstruction {
		internal enum Wait { Frame, Seconds, Realtime, EndOfFrame, Fixed, Routine, Operation }
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		internal Wait wait;
		internal float until;
		internal int startFrame;
		internal Coroutine child;
		internal AsyncOperation operation;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			this.routine = routine;
			Engine.coroutines.Add(this);
		}

		internal bool IsDueAfterUpdate() {
			switch (wait) {
				case Wait.Frame: return true;
				case Wait.Seconds: return Time.time >= until;
				case Wait.Realtime: return Time.unscaledTime >= until;
				case Wait.Routine: return child == null || child.done;
				case Wait.Operation: return operation == null || operation.isDone;
				default: return false;
			}
		}

		internal void Stop() {
			done = true;
			Engine.coroutines.Remove(this);
			owner.coroutines.Remove(this);
		}

		internal void Step() {
			if (done) return;
			bool more;
			try {
				more = routine.MoveNext();
			} catch (Exception e) {
				Debug.LogException(e);
				more = false;
			}
			if (done) return;
			if (!more) { Stop(); return; }
			startFrame = Time.frameCount;
			child = null; operation = null;
			switch (routine.Current) {
				case WaitForSeconds w: wait = Wait.Seconds; until = Time.time + w.seconds; break;
				case WaitForSecondsRealtime w: wait = Wait.Realtime; until = Time.unscaledTime + w.seconds; break;
				case WaitForEndOfFrame _: wait = Wait.EndOfFrame; startFrame--; break;
				case WaitForFixedUpdate _: wait = Wait.Fixed; startFrame--; break;
				case Coroutine c: wait = Wait.Routine; child = c; break;
				case IEnumerator e: wait = Wait.Routine; child = owner.StartCoroutine(e); break;
				case AsyncOperation op: wait = Wait.Operation; operation = op; break;
				default: wait = Wait.Frame; break;
			}
		}
	}
}
