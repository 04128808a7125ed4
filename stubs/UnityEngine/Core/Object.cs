// Stand-in for the Unity engine: UnityEngine.Object, the base of everything the engine owns.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public class Object {
		private string objectName = "";
		[NonSerialized] internal bool destroyed;

		public virtual string name { get => objectName; set => objectName = value; }

		public override string ToString() => $"{name} ({GetType().FullName})";

		internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

		public static bool operator ==(Object a, Object b) {
			bool aNull = !IsAlive(a), bNull = !IsAlive(b);
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => IsAlive(o);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
		/// <summary>
		/// Gives the runtime's reference hash, while Unity returns the instance ID here, so the
		/// instanceID that JsonUtility writes is not one.
		/// </summary>
		public override int GetHashCode() => base.GetHashCode();

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) {
			if (!IsAlive(obj)) return;
			Engine.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) {
			if (!IsAlive(obj)) return;
			Engine.DestroyNow(obj);
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, null, null, true);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
			(T)Cloner.Instantiate(original, parent, null, null, instantiateInWorldSpace);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
			(T)Cloner.Instantiate(original, null, position, rotation, true);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
			(T)Cloner.Instantiate(original, parent, position, rotation, true);
		public static Object Instantiate(Object original, Scene scene) {
			var clone = Cloner.Instantiate(original, null, null, null, true, scene.Data);
			return clone;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)Engine.FindLive(typeof(T)).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindLive(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type) => Engine.FindLive(type).ToArray();
	}

	public class MissingReferenceException : Exception {
		public MissingReferenceException() { }
		public MissingReferenceException(string message) : base(message) { }
	}

	public class ScriptableObject : Object { }
}
