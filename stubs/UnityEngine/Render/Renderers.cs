// Stand-in for the Unity engine: Renderer, MeshRenderer, LineRenderer, TextMesh, Material, Shader, Light and
// RenderSettings. Nothing is drawn; they keep the values set on them.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine {
	public class Renderer : Component {
		private Material sharedMaterial;
		[NonSerialized] private bool ownMaterial;

		// As in Unity, reading material gives this renderer its own copy of the shared one.
		public Material material {
			get {
				if (!ownMaterial) {
					sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" } : new Material();
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; ownMaterial = true; }
		}

		// The placeholder art is a unit cube around the object's origin.
		public virtual Bounds bounds {
			get {
				var b = new Bounds(transform.TransformPoint(new Vector3(-0.5f, -0.5f, -0.5f)), Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f)));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public sealed class LineRenderer : Renderer {
		private Vector3[] points = { Vector3.zero, Vector3.forward };

		public Gradient colorGradient { get; set; } = new Gradient();

		public int positionCount {
			get => points.Length;
			set => Array.Resize(ref points, Math.Max(0, value));
		}

		// Only the first positionCount positions are taken.
		public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));

		public void SetPositions(NativeArray<Vector3> positions) {
			for (int i = 0; i < Math.Min(positions.Length, points.Length); i++) points[i] = positions[i];
		}

		public int GetPositions(Vector3[] positions) {
			int n = Math.Min(positions.Length, points.Length);
			Array.Copy(points, positions, n);
			return n;
		}

		// Ramer-Douglas-Peucker: drops the points that lie within tolerance of the line kept.
		public void Simplify(float tolerance) {
			if (points.Length < 3) return;
			var keep = new bool[points.Length];
			keep[0] = keep[points.Length - 1] = true;
			var spans = new Stack<(int, int)>();
			spans.Push((0, points.Length - 1));
			while (spans.Count > 0) {
				var (first, last) = spans.Pop();
				int farthest = -1;
				float farDistance = tolerance;
				for (int i = first + 1; i < last; i++) {
					float d = Geometry.SegmentDistance(points[first], points[last], points[i]);
					if (d > farDistance) { farDistance = d; farthest = i; }
				}
				if (farthest < 0) continue;
				keep[farthest] = true;
				spans.Push((first, farthest));
				spans.Push((farthest, last));
			}
			var kept = new List<Vector3>();
			for (int i = 0; i < points.Length; i++) if (keep[i]) kept.Add(points[i]);
			points = kept.ToArray();
		}

		/// <summary>
		/// These bounds enclose only the stored positions, treated as world points, with no line
		/// width added; Unity's LineRenderer bounds also take in the line's width. With no
		/// positions they collapse to a point at the transform.
		/// </summary>
		public override Bounds bounds {
			get {
				if (points.Length == 0) return new Bounds(transform.position, Vector3.zero);
				var b = new Bounds(points[0], Vector3.zero);
				foreach (var p in points) b.Encapsulate(p);
				return b;
			}
		}
	}

	public class TextMesh : Component {
		public Color color { get; set; } = Color.white;
	}

	public class Material : Object {
		private static readonly int ColorId = Shader.PropertyToID("_Color");
		private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
		private readonly Dictionary<int, float> floats = new Dictionary<int, float>();

		internal Material() { }
		public Material(Material source) {
			name = source.name;
			colors = new Dictionary<int, Color>(source.colors);
			floats = new Dictionary<int, float>(source.floats);
		}

		public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }

		public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
		public Color GetColor(int nameID) => colors.TryGetValue(nameID, out var c) ? c : default;
		public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
		public void SetColor(int nameID, Color value) => colors[nameID] = value;
		public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
		public float GetFloat(int nameID) => floats.TryGetValue(nameID, out var f) ? f : 0f;
		public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => floats[nameID] = value;
	}

	public sealed class Shader : Object {
		private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		internal Shader() { }

		/// <summary>
		/// Ids here count up from 1 in the order names are first asked for, in one table shared by
		/// every material; Unity's ids are other integers that stay the same only within one run.
		/// </summary>
		public static int PropertyToID(string name) {
			if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
			return id;
		}
	}

	public sealed class Light : Behaviour {
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
	}

	public static class RenderSettings {
		public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f);
		public static Rendering.AmbientMode ambientMode { get; set; } = Rendering.AmbientMode.Skybox;
		public static Material skybox { get; } = new Material();
	}
}

namespace UnityEngine.Rendering {
	public enum AmbientMode { Skybox = 0, Flat = 3 }
}
