// Stand-in for the Unity engine: Collider, SphereCollider and MeshCollider, with their world-space shapes.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Unlike Unity's Collider, there is no public attachedRigidbody, ClosestPoint or
	/// ClosestPointOnBounds; Body and ClosestPointSolid serve the physics code internally.
	/// </summary>
	public abstract class Collider : Component {
		private static int nextId;
		[NonSerialized] internal readonly int id = ++nextId;
		internal static readonly List<Collider> all = new List<Collider>();

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		internal Collider() { all.Add(this); }

		internal bool Usable => !destroyed && enabled && owner != null && owner.IsLive && HasShape;

		// The Rigidbody on this object or the nearest parent, which the collider moves with.
		internal Rigidbody Body {
			get {
				for (var t = transform; t != null; t = t.parent) {
					var rb = t.gameObject.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		internal abstract bool HasShape { get; }
		internal abstract void BoundingSphere(out Vector3 center, out float radius);
		// First entry of the ray into the shape (grown by inflate, for sphere casts); none from inside.
		internal abstract bool CastShape(Vector3 origin, Vector3 dir, float maxDistance, float inflate, out float distance);
		// The point itself when inside the shape, else the nearest point on its surface.
		internal abstract Vector3 ClosestPointSolid(Vector3 point);

		public abstract Bounds bounds { get; }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = default;
			if (!enabled || !HasShape || ray.direction == Vector3.zero) return false;
			if (!CastShape(ray.origin, ray.direction, maxDistance, 0f, out var t)) return false;
			hitInfo = new RaycastHit(this, ray.origin + ray.direction * t, t);
			return true;
		}
	}

	public class SphereCollider : Collider {
		public float radius { get; set; } = 0.5f;

		/// <summary>
		/// The sphere always sits at the transform's position: this stub has no center offset,
		/// whereas Unity's SphereCollider has a center property that shifts the sphere from the
		/// transform.
		/// </summary>
		private Vector3 Center => transform.position;
		private float WorldRadius {
			get { var s = transform.lossyScale; return Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
		}

		internal override bool HasShape => true;
		internal override void BoundingSphere(out Vector3 center, out float r) { center = Center; r = WorldRadius; }
		internal override bool CastShape(Vector3 origin, Vector3 dir, float maxDistance, float inflate, out float distance) =>
			Geometry.RaySphere(origin, dir, Center, WorldRadius + inflate, out distance) && distance <= maxDistance;
		internal override Vector3 ClosestPointSolid(Vector3 point) {
			var d = point - Center;
			var r = WorldRadius;
			return d.sqrMagnitude <= r * r ? point : Center + d.normalized * r;
		}
		public override Bounds bounds => new Bounds(Center, Vector3.one * (2f * WorldRadius));
	}

	/// <summary>
	/// There is no convex property, unlike Unity's MeshCollider; the shape is always the mesh's own
	/// triangle list.
	/// </summary>
	public class MeshCollider : Collider {
		public Mesh sharedMesh { get; set; }

		// World-space vertices, recomputed when the mesh or the transform changes.
		[NonSerialized] private Vector3[] world;
		[NonSerialized] private Mesh cachedMesh;
		[NonSerialized] private int cachedVersion;
		[NonSerialized] private Vector3 cachedPos, cachedScale;
		[NonSerialized] private Quaternion cachedRot;
		[NonSerialized] private Bounds worldBounds;

		internal override bool HasShape => sharedMesh != null && sharedMesh.VertexData.Length > 0;

		private Vector3[] World {
			get {
				var t = transform;
				Vector3 pos = t.position, scale = t.lossyScale;
				Quaternion rot = t.rotation;
				if (world == null || !ReferenceEquals(cachedMesh, sharedMesh) || cachedVersion != sharedMesh.version ||
					!pos.Equals(cachedPos) || !rot.Equals(cachedRot) || !scale.Equals(cachedScale)) {
					var local = sharedMesh.VertexData;
					world = new Vector3[local.Length];
					for (int i = 0; i < local.Length; i++) world[i] = t.TransformPoint(local[i]);
					worldBounds = new Bounds(world.Length > 0 ? world[0] : pos, Vector3.zero);
					foreach (var v in world) worldBounds.Encapsulate(v);
					cachedMesh = sharedMesh; cachedVersion = sharedMesh.version;
					cachedPos = pos; cachedRot = rot; cachedScale = scale;
				}
				return world;
			}
		}

		public override Bounds bounds {
			get {
				if (!HasShape) return new Bounds(transform.position, Vector3.zero);
				var _ = World;
				return worldBounds;
			}
		}

		internal override void BoundingSphere(out Vector3 center, out float radius) {
			var b = bounds;
			center = b.center;
			radius = b.extents.magnitude;
		}

		internal override bool CastShape(Vector3 origin, Vector3 dir, float maxDistance, float inflate, out float distance) {
			distance = 0;
			var v = World;
			var tris = sharedMesh.TriangleIndices;
			if (tris.Length < 3) return Geometry.RayBox(origin, dir, worldBounds, out distance) && distance <= maxDistance;
			bool found = false;
			distance = maxDistance;
			for (int i = 0; i + 2 < tris.Length; i += 3)
				if (Geometry.RayTriangle(origin, dir, v[tris[i]], v[tris[i + 1]], v[tris[i + 2]], true, out var t) && t <= distance) {
					distance = t;
					found = true;
				}
			return found;
		}

		internal override Vector3 ClosestPointSolid(Vector3 point) {
			var v = World;
			var tris = sharedMesh.TriangleIndices;
			if (tris.Length < 3) return worldBounds.ClosestPoint(point);
			// Inside when a ray from the point crosses the surface an odd number of times.
			var probe = new Vector3(0.5773f, 0.5774f, 0.5775f);
			int crossings = 0;
			for (int i = 0; i + 2 < tris.Length; i += 3)
				if (Geometry.RayTriangle(point, probe, v[tris[i]], v[tris[i + 1]], v[tris[i + 2]], false, out _)) crossings++;
			if (crossings % 2 == 1) return point;
			var best = point;
			float bestSqr = float.PositiveInfinity;
			for (int i = 0; i + 2 < tris.Length; i += 3) {
				var q = Geometry.ClosestOnTriangle(point, v[tris[i]], v[tris[i + 1]], v[tris[i + 2]]);
				var d = (q - point).sqrMagnitude;
				if (d < bestSqr) { bestSqr = d; best = q; }
			}
			return best;
		}
	}

	internal static class Geometry {
		internal static bool RaySphere(Vector3 origin, Vector3 dir, Vector3 center, float radius, out float distance) {
			distance = 0;
			var m = origin - center;
			float c = Vector3.Dot(m, m) - radius * radius;
			if (c <= 0) return false;   // starts inside
			float b = Vector3.Dot(m, dir);
			float disc = b * b - c;
			if (b > 0 || disc < 0) return false;
			distance = -b - (float)Math.Sqrt(disc);
			return true;
		}

		// Möller–Trumbore. With cull, only the front face counts: Unity's clockwise winding, normal Cross(b - a, c - a).
		internal static bool RayTriangle(Vector3 origin, Vector3 dir, Vector3 a, Vector3 b, Vector3 c, bool cull, out float distance) {
			distance = 0;
			Vector3 e1 = b - a, e2 = c - a;
			var p = Vector3.Cross(dir, e2);
			float det = Vector3.Dot(e1, p);
			if (cull ? det < 1e-9f : Math.Abs(det) < 1e-9f) return false;
			float inv = 1f / det;
			var s = origin - a;
			float u = Vector3.Dot(s, p) * inv;
			if (u < 0 || u > 1) return false;
			var q = Vector3.Cross(s, e1);
			float v = Vector3.Dot(dir, q) * inv;
			if (v < 0 || u + v > 1) return false;
			distance = Vector3.Dot(e2, q) * inv;
			return distance >= 0;
		}

		// Slab test against an axis-aligned box; none from inside.
		internal static bool RayBox(Vector3 origin, Vector3 dir, Bounds box, out float distance) {
			distance = 0;
			if (box.Contains(origin)) return false;
			float tMin = 0, tMax = float.PositiveInfinity;
			Vector3 lo = box.min, hi = box.max;
			for (int axis = 0; axis < 3; axis++) {
				float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
				float d = axis == 0 ? dir.x : axis == 1 ? dir.y : dir.z;
				float l = axis == 0 ? lo.x : axis == 1 ? lo.y : lo.z;
				float h = axis == 0 ? hi.x : axis == 1 ? hi.y : hi.z;
				if (Math.Abs(d) < 1e-12f) { if (o < l || o > h) return false; continue; }
				float t1 = (l - o) / d, t2 = (h - o) / d;
				if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; }
				tMin = Math.Max(tMin, t1);
				tMax = Math.Min(tMax, t2);
				if (tMin > tMax) return false;
			}
			distance = tMin;
			return true;
		}

		internal static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c) {
			Vector3 ab = b - a, ac = c - a, ap = p - a;
			float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
			if (d1 <= 0 && d2 <= 0) return a;
			var bp = p - b;
			float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
			if (d3 >= 0 && d4 <= d3) return b;
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
			var cp = p - c;
			float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
			if (d6 >= 0 && d5 <= d6) return c;
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
			float va = d3 * d6 - d5 * d4;
			if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / (d4 - d3 + d5 - d6));
			float denom = 1f / (va + vb + vc);
			return a + ab * (vb * denom) + ac * (vc * denom);
		}

		internal static float SegmentDistance(Vector3 from, Vector3 to, Vector3 point) {
			var seg = to - from;
			float len2 = seg.sqrMagnitude;
			float t = len2 > 0 ? Mathf.Clamp01(Vector3.Dot(point - from, seg) / len2) : 0;
			return (from + seg * t - point).magnitude;
		}
	}
}
