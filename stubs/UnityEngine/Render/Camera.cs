// Stand-in for the Unity engine: Camera, a perspective projection between world, viewport and screen; each frame's
// render sends OnPostRender to the live, enabled cameras.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public sealed class Camera : Behaviour {
		internal static readonly List<Camera> all = new List<Camera>();

		internal float fieldOfView = 60f;   // vertical, in degrees
		public float nearClipPlane { get; private set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public RenderTexture targetTexture { get; private set; }

		public Camera() { all.Add(this); }

		// The pixel size of what the camera draws into: its target texture, else the screen.
		private Vector2 PixelSize => targetTexture != null
			? new Vector2(targetTexture.width, targetTexture.height)
			: new Vector2(Screen.width, Screen.height);

		public float aspect { get { var s = PixelSize; return s.x / s.y; } }

		private float TanHalfFov => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

		// Viewport x and y run 0..1 across the view; z is the distance along the camera's forward.
		public Vector3 WorldToViewportPoint(Vector3 position) {
			var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = v.z * TanHalfFov;
			return new Vector3(0.5f + 0.5f * v.x / (h * aspect), 0.5f + 0.5f * v.y / h, v.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			var p = WorldToViewportPoint(position);
			var s = PixelSize;
			return new Vector3(p.x * s.x, p.y * s.y, p.z);
		}

		private Vector3 ViewportToWorldPoint(Vector3 position) {
			float h = position.z * TanHalfFov;
			var v = new Vector3((position.x * 2f - 1f) * h * aspect, (position.y * 2f - 1f) * h, position.z);
			return transform.position + transform.rotation * v;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			var s = PixelSize;
			return ViewportToWorldPoint(new Vector3(position.x / s.x, position.y / s.y, position.z));
		}

		// From the near plane, away from the camera through the viewport point.
		public Ray ViewportPointToRay(Vector3 position) {
			var start = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(start, start - transform.position);
		}
	}

	internal static partial class Engine {
		static partial void RenderCameras() {
			Camera.all.RemoveAll(c => c.destroyed);
			foreach (var camera in Camera.all.ToList())
				if (!camera.destroyed && camera.isActiveAndEnabled && camera.owner.IsLive) SendToObject(camera.gameObject, "OnPostRender");
		}
	}
}
