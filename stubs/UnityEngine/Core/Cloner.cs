// Stand-in for the Unity engine: Instantiate. Copies a whole hierarchy with its serialized fields and points each
// reference inside it at the copy, as Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	/// <summary>A serialized value that copies itself for Instantiate (UnityEvent keeps its editor-wired calls).</summary>
	internal interface IInstantiateCopy {
		object CopyFor(Func<Object, Object> remap);
	}

	internal static class Cloner {
		internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation,
			bool worldSpace, SceneData scene = null) {
			if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null) {
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, o => o);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			bool prefabBuild = Engine.BuildingPrefab;
			Engine.suppressMessages++;
			GameObject cloneRoot;
			try {
				cloneRoot = CloneTree(sourceGo, map);
				cloneRoot.name = sourceGo.name + "(Clone)";
				Func<Object, Object> remap = o => o != null && map.TryGetValue(o, out var c) ? c : o;
				foreach (var pair in map.ToList())
					if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, remap);
				var t = cloneRoot.transform;
				var srcT = sourceGo.transform;
				if (parent != null) {
					t.SetParent(parent, false);
					// A UI object keeps its anchored position: its place in the new parent's rect follows its anchors.
					if (t is RectTransform rt) rt.anchoredPosition = ((RectTransform)srcT).anchoredPosition;
					if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
					else if (worldSpace) { t.position = srcT.position; t.rotation = srcT.rotation; }
				} else {
					if (scene != null && !prefabBuild) { cloneRoot.transform.Detach(); cloneRoot.sceneData = scene; scene.roots.Add(cloneRoot); cloneRoot.transform.SetSceneRecursive(scene, false); }
					if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
					else { t.position = srcT.position; t.rotation = srcT.rotation; }
				}
			} finally {
				Engine.suppressMessages--;
			}
			if (!prefabBuild) Engine.Sync(cloneRoot);
			return map[original];
		}

		private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map) {
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			map[src] = go;
			if (src.transform is RectTransform) go.ReplaceTransform(new RectTransform());
			CopyFields(src.transform, go.transform, o => o);
			go.transform.localPos = src.transform.localPos;
			go.transform.localRot = src.transform.localRot;
			go.transform.localScl = src.transform.localScl;
			map[src.transform] = go.transform;
			foreach (var c in src.components.Where(c => !(c is Transform) && !c.destroyed)) {
				var copy = (Component)Construct(c.GetType());
				go.Attach(copy);
				if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
				map[c] = copy;
			}
			foreach (var child in src.transform.children.ToList()) {
				var childCopy = CloneTree(child.gameObject, map);
				childCopy.transform.Detach();
				childCopy.transform.parentTransform = go.transform;
				go.transform.children.Add(childCopy.transform);
			}
			if (!src.activeSelf) go.SetActiveSilently(false);
			return go;
		}

		/// <summary>Gives each serialized field of the game's scripts under go the value Unity's loader gives a field
		/// that the scene leaves empty: "" for a string, an empty list or array, a new instance of a serializable class.</summary>
		internal static void FillDefaults(GameObject go) {
			foreach (var c in go.components)
				if (!IsStub(c.GetType())) FillDefaults(c, 0);
			foreach (var child in go.transform.children) FillDefaults(child.gameObject);
		}

		private static void FillDefaults(object target, int depth) {
			if (depth > 7) return;
			foreach (var f in SerializedFields(target.GetType())) {
				var t = f.FieldType;
				var value = f.GetValue(target);
				if (value == null) {
					if (t == typeof(string)) value = "";
					else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
					else if (t.IsClass && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract) value = Construct(t);
					else continue;
					f.SetValue(target, value);
				}
				if (t.IsClass && t.IsSerializable && !(value is string) && !(value is Object) && !(value is System.Collections.IEnumerable)) FillDefaults(value, depth + 1);
			}
		}

		/// <summary>A new object of the type, as Unity makes one: a class with no parameterless constructor is made
		/// without running its own constructors (only those of its base classes that have one).</summary>
		internal static object Construct(Type type) {
			const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			if (type.GetConstructor(any, null, Type.EmptyTypes, null) != null) return Activator.CreateInstance(type, true);
			var o = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			for (var t = type.BaseType; t != null; t = t.BaseType)
				if (t.GetConstructor(any, null, Type.EmptyTypes, null) is ConstructorInfo ctor) { ctor.Invoke(o, null); break; }
			return o;
		}

		private static bool IsStub(Type t) => t.Assembly == typeof(Object).Assembly || t.Assembly.GetName().Name == "Assets";

		private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		private static FieldInfo[] SerializedFields(Type type) {
			if (fieldCache.TryGetValue(type, out var fields)) return fields;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(Object); t = t.BaseType) {
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					bool stub = IsStub(t);
					if (stub || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
				}
			}
			return fieldCache[type] = list.ToArray();
		}

		internal static void CopyFields(object src, object dst, Func<Object, Object> remap) {
			if (src is ISerializationCallbackReceiver before) before.OnBeforeSerialize();
			foreach (var f in SerializedFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), remap));
			if (dst is ISerializationCallbackReceiver after) after.OnAfterDeserialize();
		}

		private static object CopyValue(object value, Func<Object, Object> remap, int depth = 0) {
			if (depth > 10) return value;
			switch (value) {
				case null: return null;
				case Object o: return remap(o);
				case string _: return value;
				case IInstantiateCopy c: return c.CopyFor(remap);
				case Array a: {
					var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), remap, depth + 1), i);
					return copy;
				}
			}
			var type = value.GetType();
			if (type.IsPrimitive || type.IsEnum) return value;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value) list.Add(CopyValue(item, remap, depth + 1));
				return list;
			}
			if (type.IsSerializable && !(value is IDictionary)) {
				var copy = type.IsValueType ? value : Construct(type);
				if (copy == null) return value;
				// This stub copies every field of a nested serializable value, private ones too.
				// Unity copies only the public ones and those marked SerializeField.
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsNotSerialized) f.SetValue(copy, CopyValue(f.GetValue(value), remap, depth + 1));
				return copy;
			}
			// This stub hands a value of a non-serializable class to the copy as the same object.
			// Unity does not serialize such a field, so its clone keeps the field's own initial
			// value.
			return value;
		}
	}
}
