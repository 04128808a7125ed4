// Stand-in for the FXV shield effect asset: a shield shows no hits.
using UnityEngine;

namespace FXV {
	public class FXVShield : MonoBehaviour {
		public void OnHit(Vector3 hitPos, float hitScale) { }
	}
}
