// Stand-in for the Unity engine: what only the host needs (the Unity player's part). Registers scene builders,
// builds prefabs, runs frames and sets the input that Input and Rewired read.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class EngineHost {
		/// <summary>Seconds of real time a frame takes; one physics step a frame by default.</summary>
		private const float FrameTime = 0.02f;
		/// <summary>Where PlayerPrefs keeps its values; null for the user's own file.</summary>
		public static string PlayerPrefsPath;
		/// <summary>Everything that Debug.Log prints, and each scene load and unload.</summary>
		public static event Action<string> Output;
		/// <summary>Raised once a frame, after the Update messages (for the UniRx stand-in's timers).</summary>
		public static event Action Updated;
		/// <summary>Commands registered with the device console's stand-in, by name.</summary>
		public static readonly Dictionary<string, Action<string[]>> ConsoleCommands = new Dictionary<string, Action<string[]>>();
		internal static readonly List<Exception> exceptions = new List<Exception>();
		public static IReadOnlyList<Exception> Exceptions => exceptions;
		public static bool QuitRequested { get; private set; }

		internal static void Print(string line) => Output?.Invoke(line);
		internal static void RaiseUpdated() => Updated?.Invoke();

		public static void RegisterScene(string name, Action builder) => Engine.builders[name] = builder;

		/// <summary>Builds a prefab: a template that lives in no scene and gets no messages.</summary>
		public static GameObject BuildPrefab(string name, Action<GameObject> build) {
			bool was = Engine.BuildingPrefab;
			Engine.BuildingPrefab = true;
			try {
				var root = new GameObject(name);
				build(root);
				Cloner.FillDefaults(root);
				return root;
			} finally {
				Engine.BuildingPrefab = was;
			}
		}

		/// <summary>Wires a UI event to a method as the editor does: the call is kept with the event and copied by Instantiate.</summary>
		public static void Wire(Events.UnityEventBase e, Object target, string method, object argument = null) => e.AddPersistent(target, method, argument);

		/// <summary>Makes the random numbers repeat from run to run.</summary>
		public static void SeedRandom(int seed) => Random.InitState(seed);

		/// <summary>The state an Animator last played: the renderer's stand-in draws nothing under a "Hidden" one.</summary>
		public static string AnimatorState(Animator animator) => animator.state;

		public static void Frame() => Engine.Frame(FrameTime);

		/// <summary>Plays frames until the given seconds of game time have passed (of real time while paused).</summary>
		public static void Play(float seconds) {
			float startGame = Time.time, startReal = Time.unscaledTime;
			while (!QuitRequested) {
				if (Time.timeScale > 0 ? Time.time - startGame >= seconds - 1e-4f : Time.unscaledTime - startReal >= seconds - 1e-4f) break;
				Frame();
			}
		}

		public static void SetKey(KeyCode key, bool down) { if (down) Input.keys.Add(key); else Input.keys.Remove(key); }
		public static void SetMouseButton(int button, bool down) => Input.buttons[button] = down;
		public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;
		public static void Scroll(Vector2 delta) => Input.mouseScrollDelta = delta;

		/// <summary>Sets a Rewired action's value by its id: 1 for a held button, -1..1 for an axis, 0 released.</summary>
		public static void SetAction(int actionId, float value) { if (value == 0) Input.actions.Remove(actionId); else Input.actions[actionId] = value; }
		public static float GetAction(int actionId) => Input.actions.TryGetValue(actionId, out var v) ? v : 0f;
		public static float GetPreviousAction(int actionId) => Input.previousActions.TryGetValue(actionId, out var v) ? v : 0f;
		public static bool AnyAction => Input.actions.Count > 0 || Input.keys.Count > 0;

		public static void Quit() {
			if (QuitRequested) return;
			QuitRequested = true;
			Application.RaiseQuitting();
			foreach (var go in Engine.LiveObjects().ToList()) Engine.SendToObject(go, "OnApplicationQuit");
		}

		/// <summary>Unloads every scene and starts time and input afresh (between tests).</summary>
		public static void Reset() {
			Engine.Reset();
			Updated = null;
			exceptions.Clear();
			QuitRequested = false;
		}
	}
}
