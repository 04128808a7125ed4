// Stand-in for the FXV shield effect asset: a shield keeps the last hit it was shown.
using UnityEngine;

namespace FXV {
	public class FXVShield : MonoBehaviour {
		private Vector3 lastHitPosition;
		private float lastHitScale;
		private int hitCount;

		public void OnHit(Vector3 hitPos, float hitScale) {
			lastHitPosition = hitPos;
			lastHitScale = hitScale;
			hitCount++;
		}
	}
}
