// Stand-in for the Unity engine: UnityEngine.SceneManagement, running the host's scene builders.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode { Single, Additive }
	public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

	public struct Scene {
		internal readonly SceneData Data;
		internal Scene(SceneData data) { Data = data; }
		public string name => Data?.name;
		public bool isLoaded => Data != null && Data.isLoaded;
		public GameObject[] GetRootGameObjects() => Data?.roots.Where(g => !g.destroyed).ToArray() ?? new GameObject[0];
		public override bool Equals(object obj) => obj is Scene s && s.Data == Data;
		public override int GetHashCode() => Data?.handle ?? 0;
	}

	public static class SceneManager {
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;

		internal static void RaiseLoaded(Scene s, LoadSceneMode mode) => sceneLoaded?.Invoke(s, mode);
		internal static void RaiseUnloaded(Scene s) => sceneUnloaded?.Invoke(s);

		public static int sceneCount => Engine.scenes.Count;
		public static Scene GetSceneAt(int index) => new Scene(Engine.scenes[index]);
		public static Scene GetActiveScene() => new Scene(Engine.activeScene);
		public static Scene GetSceneByName(string name) => new Scene(Engine.scenes.FirstOrDefault(s => s.name == name));
		public static bool SetActiveScene(Scene scene) {
			if (!scene.isLoaded) return false;
			Engine.activeScene = scene.Data;
			return true;
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.QueueLoad(sceneName, mode, true);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.QueueLoad(sceneName, mode, false);

		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
		/// <summary>
		/// The options argument is ignored in this stub, while Unity acts on
		/// UnloadAllEmbeddedSceneObjects.
		/// </summary>
		public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByName(sceneName));
		public static AsyncOperation UnloadSceneAsync(Scene scene) {
			return scene.isLoaded ? Engine.QueueUnload(scene.Data) : null;
		}

		public static Scene CreateScene(string sceneName) {
			if (Engine.scenes.Any(s => s.name == sceneName)) throw new ArgumentException($"A scene named '{sceneName}' already exists.");
			var scene = Engine.NewScene(sceneName);
			return new Scene(scene);
		}

		public static void MoveGameObjectToScene(GameObject go, Scene scene) {
			if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
			if (!scene.isLoaded) throw new ArgumentException("Scene is invalid");
			go.transform.Detach();
			go.transform.SetSceneRecursive(scene.Data, false);
			scene.Data.roots.Add(go);
		}

		public static void MergeScenes(Scene sourceScene, Scene destinationScene) {
			foreach (var root in sourceScene.GetRootGameObjects()) MoveGameObjectToScene(root, destinationScene);
			Engine.UnloadNow(sourceScene.Data, true);
		}
	}
}
