// Stand-in for the FORGE3D effects asset: the lightning beam keeps its maximum length; nothing is drawn.
using UnityEngine;

namespace FORGE3D {
	public class F3DLightning : MonoBehaviour {
		public float MaxBeamLength;
	}
}
