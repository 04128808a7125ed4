// Stand-in for the Unity engine: Physics raycasts against live colliders, RaycastHit, Collision, ContactPoint, and the
// physics step (rigidbodies move, then colliders that meet get OnCollisionEnter or OnTrigger Enter/Stay/Exit).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	/// <summary>
	/// Holds only the collider, point and distance; Unity's RaycastHit also gives a normal, the
	/// rigidbody and texture coordinates.
	/// </summary>
	public struct RaycastHit {
		private Collider hitCollider;
		private Vector3 hitPoint;
		private float hitDistance;

		internal RaycastHit(Collider collider, Vector3 point, float distance) {
			hitCollider = collider; hitPoint = point; hitDistance = distance;
		}

		public Collider collider => hitCollider;
		public Vector3 point => hitPoint;
		public float distance => hitDistance;
		// The hit rigidbody's transform, or the collider's when it has none.
		public Transform transform => hitCollider == null ? null : (hitCollider.Body?.transform ?? hitCollider.transform);
	}

	public struct ContactPoint {
		private Vector3 contactPoint;
		internal ContactPoint(Vector3 point) { contactPoint = point; }
		public Vector3 point => contactPoint;
	}

	/// <summary>
	/// Holds only the other collider and one contact point; Unity's Collision also gives the
	/// rigidbody, relativeVelocity and impulse, and its contacts carry a normal.
	/// </summary>
	public class Collision {
		internal Collision(Collider other, Vector3 point) {
			collider = other;
			contacts = new[] { new ContactPoint(point) };
		}
		public Collider collider { get; }
		public ContactPoint[] contacts { get; }
		public ContactPoint GetContact(int index) => contacts[index];
	}

	public static class Physics {
		/// <summary>
		/// Fixed and internal here; Unity's Physics.gravity is a public property that can be set.
		/// </summary>
		internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		private const int IgnoreRaycastLayer = 2;   // left out of the default layer mask

		/// <summary>
		/// There is no layer mask or trigger argument as in Unity's overloads; every layer but
		/// Ignore Raycast is tested and triggers are hit.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity) {
			var hits = Cast(origin, direction, maxDistance);
			hitInfo = hits.Count > 0 ? hits[0] : default;
			return hits.Count > 0;
		}

		/// <summary>
		/// Sorted nearest first here; Unity returns RaycastAll hits in no set order.
		/// </summary>
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity) =>
			Cast(origin, direction, maxDistance).ToArray();

		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity) =>
			RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance);

		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity) {
			var hits = Cast(origin, direction, maxDistance);
			int n = Math.Min(hits.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = hits[i];
			return n;
		}

		// Every live collider that the ray enters within maxDistance, nearest first.
		private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance) {
			var hits = new List<RaycastHit>();
			if (direction.sqrMagnitude < 1e-12f || maxDistance < 0) return hits;
			var dir = direction.normalized;
			foreach (var c in LiveColliders()) {
				if (c.gameObject.layer == IgnoreRaycastLayer) continue;
				c.BoundingSphere(out var center, out var radius);
				var m = center - origin;
				float along = Vector3.Dot(m, dir);
				if (m.sqrMagnitude > radius * radius && (along < 0 || along - radius > maxDistance || (m - dir * along).sqrMagnitude > radius * radius)) continue;
				if (c.CastShape(origin, dir, maxDistance, 0f, out var t)) hits.Add(new RaycastHit(c, origin + dir * t, t));
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		internal static List<Collider> LiveColliders() {
			Collider.all.RemoveAll(c => c.destroyed);
			return Collider.all.Where(c => c.Usable).ToList();
		}

		// ---------- the physics step ----------
		private struct Entry {
			internal Collider collider;
			internal Rigidbody body;
			internal Vector3 center, moved;
			internal float radius;
		}

		private struct Pair {
			internal Collider a, b;
			internal Rigidbody bodyA, bodyB;
			internal bool trigger;
			internal Vector3 point;
		}

		private static Dictionary<long, Pair> touching = new Dictionary<long, Pair>();

		/// <summary>
		/// Moves bodies and reports contacts, but it never separates colliders or changes
		/// velocities on contact, and it sends no OnCollisionStay or OnCollisionExit, both of which
		/// Unity sends.
		/// </summary>
		internal static void Step(float dt) {
			Rigidbody.all.RemoveAll(r => r.destroyed);
			var bodies = Rigidbody.all.Where(r => r.owner != null && r.owner.IsLive).ToList();
			foreach (var rb in bodies) {
				if (!rb.tracked) { rb.lastPosition = rb.transform.position; rb.tracked = true; }
				rb.Integrate(dt);
			}

			var entries = new List<Entry>();
			foreach (var c in LiveColliders()) {
				var e = new Entry { collider = c, body = c.Body };
				c.BoundingSphere(out e.center, out e.radius);
				if (e.body != null) e.moved = e.body.transform.position - e.body.lastPosition;
				entries.Add(e);
			}

			var now = new Dictionary<long, Pair>();
			for (int i = 0; i < entries.Count; i++) {
				if (entries[i].body == null) continue;
				for (int j = 0; j < entries.Count; j++) {
					if (i == j || entries[j].body == entries[i].body || (entries[j].body != null && j < i)) continue;
					if (!Meet(entries[i], entries[j], out var point)) continue;
					Entry a = entries[i], b = entries[j];
					if (a.collider.id > b.collider.id) { var tmp = a; a = b; b = tmp; }
					now[((long)a.collider.id << 32) | (uint)b.collider.id] = new Pair {
						a = a.collider, b = b.collider, bodyA = a.body, bodyB = b.body,
						trigger = a.collider.isTrigger || b.collider.isTrigger, point = point
					};
				}
			}

			var before = touching;
			touching = now;
			foreach (var kv in now) {
				var p = kv.Value;
				bool stays = before.ContainsKey(kv.Key);
				if (p.trigger) {
					Notify(p, stays ? "OnTriggerStay" : "OnTriggerEnter", p.b, p.a);
				} else if (!stays) {
					Notify(p, "OnCollisionEnter", new Collision(p.b, p.point), new Collision(p.a, p.point));
				}
			}
			foreach (var kv in before)
				if (!now.ContainsKey(kv.Key) && kv.Value.trigger && kv.Value.a.Usable && kv.Value.b.Usable)
					Notify(kv.Value, "OnTriggerExit", kv.Value.b, kv.Value.a);

			foreach (var rb in bodies) if (!rb.destroyed) rb.lastPosition = rb.transform.position;
		}

		// Whether two colliders overlap now, or met along the way that they moved during this step.
		private static bool Meet(Entry a, Entry b, out Vector3 point) {
			point = Vector3.zero;
			var rel = a.moved - b.moved;
			float reach = a.radius + b.radius;
			bool near = (a.center - b.center).sqrMagnitude <= reach * reach;
			if (!near && (rel.sqrMagnitude == 0 || Geometry.SegmentDistance(a.center - rel, a.center, b.center) > reach)) return false;
			// Test a sphere against the other shape: the sphere collider, else the smaller bounding sphere.
			bool aIsProbe = a.collider is SphereCollider || (!(b.collider is SphereCollider) && a.radius <= b.radius);
			var probe = aIsProbe ? a : b;
			var other = aIsProbe ? b : a;
			if (near) {
				point = other.collider.ClosestPointSolid(probe.center);
				if ((point - probe.center).sqrMagnitude <= probe.radius * probe.radius) return true;
			}
			var path = probe.moved - other.moved;
			float length = path.magnitude;
			if (length == 0 || !other.collider.CastShape(probe.center - path, path / length, length, probe.radius, out var t)) return false;
			point = other.collider.ClosestPointSolid(probe.center - path + path / length * t);
			return true;
		}

		// Sends to each collider's object and to the object of the rigidbody it belongs to.
		private static void Notify(Pair p, string message, object argForA, object argForB) {
			Send(p.a, p.bodyA, message, argForA);
			Send(p.b, p.bodyB, message, argForB);
		}

		private static void Send(Collider c, Rigidbody body, string message, object arg) {
			if (c.destroyed || c.owner == null) return;
			Engine.SendToObject(c.gameObject, message, arg);
			if (body != null && !body.destroyed && body.gameObject != c.gameObject) Engine.SendToObject(body.gameObject, message, arg);
		}
	}

	internal static partial class Engine {
		static partial void PhysicsStep(float dt) => Physics.Step(dt);
	}
}
