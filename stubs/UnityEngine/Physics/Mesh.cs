// Stand-in for the Unity engine: Mesh, the vertex and index data that the host sets and mesh colliders use.
using System;

namespace UnityEngine {
	public sealed class Mesh : Object {
		private Vector3[] vertexData = new Vector3[0];
		private int[] indexData = new int[0];
		private Vector2[] uvData = new Vector2[0];
		private bool quads;   // index data in groups of four, as a mesh imported with quad topology keeps it
		[NonSerialized] internal int version;

		public Mesh() { }

		public Vector3[] vertices {
			get => (Vector3[])vertexData.Clone();
			set { vertexData = (Vector3[])value.Clone(); version++; }
		}
		public int[] triangles {
			get => quads ? (int[])TriangleIndices.Clone() : (int[])indexData.Clone();
			set { indexData = (int[])value.Clone(); quads = false; version++; }
		}
		public Vector2[] uv { get => (Vector2[])uvData.Clone(); set => uvData = (Vector2[])value.Clone(); }
		public int[] GetIndices(int submesh) => (int[])indexData.Clone();

		internal Vector3[] VertexData => vertexData;

		// Triangle list; a quad (a, b, c, d) splits into (a, b, c) and (a, c, d).
		internal int[] TriangleIndices {
			get {
				if (!quads) return indexData;
				var result = new int[indexData.Length / 4 * 6];
				for (int q = 0, t = 0; q + 3 < indexData.Length; q += 4) {
					result[t++] = indexData[q]; result[t++] = indexData[q + 1]; result[t++] = indexData[q + 2];
					result[t++] = indexData[q]; result[t++] = indexData[q + 2]; result[t++] = indexData[q + 3];
				}
				return result;
			}
		}
	}
}
