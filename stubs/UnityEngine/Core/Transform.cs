// Stand-in for the Unity engine: Transform and RectTransform, a real hierarchy with local and world space.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable {
		[System.NonSerialized] internal Transform parentTransform;
		[System.NonSerialized] internal List<Transform> children = new List<Transform>();
		internal Vector3 localPos = Vector3.zero;
		internal Quaternion localRot = Quaternion.identity;
		internal Vector3 localScl = Vector3.one;

		public Vector3 localPosition { get => localPos; set => localPos = value; }
		public Quaternion localRotation { get => localRot; set => localRot = value; }
		public Vector3 localScale { get => localScl; set => localScl = value; }

		public Vector3 position {
			get => parentTransform == null ? localPos : parentTransform.TransformPoint(localPos);
			set => localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
		}
		public Quaternion rotation {
			get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
			set => localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
		}
		/// <summary>
		/// Internal in this stub, while Unity's lossyScale is public. Here it multiplies parent and
		/// local scales axis by axis, ignoring rotation, so it can differ from Unity: a child
		/// turned 90 degrees about z under a parent scaled (2, 1, 1) gives (2, 1, 1) here, where
		/// Unity reports about (1, 2, 1).
		/// </summary>
		internal Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);

		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p) {
			var local = localPos + localRot * Vector3.Scale(localScl, p);
			return parentTransform == null ? local : parentTransform.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			var inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
			return Unscale(Quaternion.Inverse(localRot) * (inParent - localPos), localScl);
		}
		public Vector3 TransformVector(Vector3 v) {
			var local = localRot * Vector3.Scale(localScl, v);
			return parentTransform == null ? local : parentTransform.TransformVector(local);
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		private static Vector3 Unscale(Vector3 v, Vector3 s) =>
			new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
			var q = Quaternion.Euler(eulers.x, eulers.y, eulers.z);
			if (relativeTo == Space.Self) localRot = localRot * q; else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) {
			if (relativeTo == Space.Self) localRot = localRot * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
			position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
		public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
		public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			var dir = worldPosition - position;
			if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public Transform parent { get => parentTransform; set => SetParent(value, true); }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays) {
			if (p == parentTransform) return;
			var go = gameObject;
			bool wasLive = go.IsLive;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scl = lossyScale;
			Detach();
			parentTransform = p;
			if (p != null) {
				p.children.Add(this);
				SetSceneRecursive(p.gameObject.sceneData, p.gameObject.isPrefab);
			} else if (go.sceneData != null) go.sceneData.roots.Add(go);
			if (worldPositionStays) {
				position = pos; rotation = rot;
				localScl = p == null ? scl : Unscale(scl, p.lossyScale);
			}
			if (wasLive != go.IsLive || go.IsLive) Engine.Sync(go);
		}

		internal void Detach() {
			if (parentTransform != null) parentTransform.children.Remove(this);
			else gameObject.sceneData?.roots.Remove(gameObject);
			parentTransform = null;
		}

		internal void SetSceneRecursive(SceneData scene, bool prefab) {
			gameObject.sceneData = scene;
			gameObject.isPrefab = prefab;
			foreach (var c in children) c.SetSceneRecursive(scene, prefab);
		}

		internal void CopyHierarchyFrom(Transform old) {
			parentTransform = old.parentTransform;
			if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
			children = old.children;
			foreach (var c in children) c.parentTransform = this;
			localPos = old.localPos; localRot = old.localRot; localScl = old.localScl;
		}

		private List<Transform> Siblings => parentTransform != null ? parentTransform.children
			: gameObject.sceneData?.roots.Select(g => g.transform).ToList() ?? new List<Transform> { this };

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public int GetSiblingIndex() => Siblings.IndexOf(this);
		public void SetSiblingIndex(int index) {
			if (parentTransform != null) {
				children_Move(parentTransform.children, this, index);
			} else if (gameObject.sceneData != null) {
				children_Move(gameObject.sceneData.roots, gameObject, index);
			}
		}
		private static void children_Move<T>(List<T> list, T item, int index) {
			list.Remove(item);
			list.Insert(Mathf.Clamp(index, 0, list.Count), item);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public Transform Find(string path) {
			Transform current = this;
			foreach (var part in path.Split('/')) {
				if (part.Length == 0) continue;
				current = current.children.FirstOrDefault(c => c.gameObject.name == part);
				if (current == null) return null;
			}
			return current;
		}

		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	public class RectTransform : Transform {
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100, 100);

		private Vector2 ParentSize => parentTransform is RectTransform p ? p.rect.size : Vector2.zero;
		private Vector2 ParentPivot => parentTransform is RectTransform p ? p.pivot : Vector2.zero;
		private Vector2 Size => sizeDelta + Mul(anchorMax - anchorMin, ParentSize);

		private static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

		public Rect rect => new Rect(-pivot.x * Size.x, -pivot.y * Size.y, Size.x, Size.y);

		private Vector2 AnchorReference {
			get {
				var ps = ParentSize;
				var anchor = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
				return Mul(anchor - ParentPivot, ps);
			}
		}
		public Vector2 anchoredPosition {
			get => (Vector2)localPosition - AnchorReference;
			set { var r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
		}
		public Vector2 offsetMin {
			get => anchoredPosition - Mul(sizeDelta, pivot);
			set {
				var max = offsetMax;
				sizeDelta = max - value;
				anchoredPosition = value + Mul(sizeDelta, pivot);
			}
		}
		public Vector2 offsetMax {
			get => anchoredPosition + Mul(sizeDelta, Vector2.one - pivot);
			set {
				var min = offsetMin;
				sizeDelta = value - min;
				anchoredPosition = min + Mul(sizeDelta, pivot);
			}
		}
	}
}
