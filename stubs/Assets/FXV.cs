// Stand-in for the FXV shield effect asset: a shield keeps the last hit it was shown.
using UnityEngine;

namespace FXV {
	public class FXVShield : MonoBehaviour {
		public Vector3 lastHitPosition { get; private set; }
		public float lastHitScale { get; private set; }
		public int hitCount { get; private set; }

		public void OnHit(Vector3 hitPos, float hitScale) {
			lastHitPosition = hitPos;
			lastHitScale = hitScale;
			hitCount++;
		}
	}
}
