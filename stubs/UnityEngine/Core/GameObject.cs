// Stand-in for the Unity engine: GameObject, with its components, active state, tag, layer and scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public sealed class GameObject : Object {
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal SceneData sceneData;   // null for a prefab
		[NonSerialized] internal bool isPrefab;
		private bool active = true;
		private Transform transformComponent;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Type.EmptyTypes) { }
		/// <summary>
		/// Adds no check for DisallowMultipleComponent, which Unity enforces when a component of
		/// that type is already on the object.
		/// </summary>
		public GameObject(string name, params Type[] components) {
			this.name = name;
			isPrefab = Engine.BuildingPrefab;
			if (!isPrefab) sceneData = Engine.SceneForNewObjects();
			var rect = components.Contains(typeof(RectTransform));
			transformComponent = rect ? new RectTransform() : new Transform();
			Attach(transformComponent);
			if (!isPrefab) sceneData?.roots.Add(this);
			foreach (var t in components.Where(t => t != typeof(RectTransform) && t != typeof(Transform))) AddComponent(t);
		}

		public Transform transform => transformComponent;
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is accepted as a tag in this stub, while Unity throws when the tag is not
		/// defined in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept as the layer here, while Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public Scene scene => new Scene(sceneData);
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		internal bool IsLive => !destroyed && !isPrefab && sceneData != null && sceneData.isLoaded && activeInHierarchy;

		public bool CompareTag(string t) => tag == t;

		public void SetActive(bool value) {
			if (active == value) return;
			bool wasLive = IsLive;
			active = value;
			if (wasLive && !IsLive) Engine.Deactivated(this);
			else if (!wasLive && IsLive) Engine.Activated(this);
		}

		internal void SetActiveSilently(bool value) => active = value;

		internal void Attach(Component c) {
			c.owner = this;
			components.Add(c);
		}

		internal void ReplaceTransform(Transform t) {
			var old = transformComponent;
			t.owner = this;
			t.CopyHierarchyFrom(old);
			components[components.IndexOf(old)] = t;
			transformComponent = t;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type) {
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var needed in req.Types)
					if (GetComponent(needed) == null) AddComponent(needed);
			if (type == typeof(RectTransform)) {
				if (transform is RectTransform r) return r;
				ReplaceTransform(new RectTransform());
				return transform;
			}
			var c = (Component)Cloner.Construct(type);
			Attach(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive) {
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (var child in transform.children.ToList())
				foreach (var go in child.gameObject.SelfAndDescendants(includeInactive)) yield return go;
		}

		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			SelfAndDescendants(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();

		public T GetComponentInParent<T>() {
			for (var t = transform; t != null; t = t.parent) {
				if (!t.gameObject.activeInHierarchy) continue;
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}

		public static GameObject Find(string name) {
			bool rooted = name.StartsWith("/");
			var path = name.Trim('/').Split('/');
			foreach (var go in Engine.LiveObjects()) {
				var t = go.transform;
				int i = path.Length - 1;
				while (i >= 0 && t != null && t.gameObject.name == path[i]) { t = t.parent; i--; }
				if (i < 0 && (!rooted || t == null)) return go;
			}
			return null;
		}
	}
}
