// Stand-in for the Unity engine: Rigidbody, integrated by Physics at each physics step.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Unity's ForceMode also has Acceleration and VelocityChange, which are absent here.
	/// </summary>
	public enum ForceMode { Force = 0, Impulse = 1 }

	/// <summary>
	/// There is no isKinematic or linear drag, unlike Unity's Rigidbody.
	/// </summary>
	public class Rigidbody : Component {
		internal static readonly List<Rigidbody> all = new List<Rigidbody>();

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public bool useGravity { get; set; } = true;
		internal float angularDrag = 0.05f;

		[NonSerialized] private Vector3 force, impulse;
		[NonSerialized] internal Vector3 lastPosition;
		[NonSerialized] internal bool tracked;

		public Rigidbody() { all.Add(this); }

		public Vector3 position => transform.position;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
			if (mode == ForceMode.Impulse) impulse += force;
			else this.force += force;
		}

		internal void Integrate(float dt) {
			float m = Math.Max(mass, 1e-7f);
			var v = velocity + impulse / m + force / m * dt;
			if (useGravity) v += Physics.gravity * dt;
			velocity = v;
			force = impulse = Vector3.zero;
			var t = transform;
			t.position += v * dt;
			var w = angularVelocity * (1f / (1f + dt * angularDrag));
			angularVelocity = w;
			float rate = w.magnitude;
			if (rate > 0) t.rotation = Quaternion.AngleAxis(rate * dt * Mathf.Rad2Deg, w / rate) * t.rotation;
		}
	}
}
