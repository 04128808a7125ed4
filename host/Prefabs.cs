// The shared prefabs (templates that live in no scene and get no messages), each built once a session on first use.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host {
	public static partial class Prefabs {
		private static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();

		/// <summary>The prefab of that name, built by build the first time it is asked for in this session.</summary>
		public static GameObject Get(string name, Action<GameObject> build) {
			if (built.TryGetValue(name, out var prefab) && prefab != null) return prefab;
			return built[name] = EngineHost.BuildPrefab(name, build);
		}

		internal static void Clear() => built.Clear();
	}
}
