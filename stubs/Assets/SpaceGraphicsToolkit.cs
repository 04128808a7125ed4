// Stand-in for the Space Graphics Toolkit asset: the starfields keep the values set on them; nothing is drawn.
using UnityEngine;

namespace SpaceGraphicsToolkit {
	public class SgtStarfield : MonoBehaviour {
		public Vector3 StretchVector;

		public void SetColor(Color color) => UpdateMaterial();

		/// <summary>Rebuilds the starfield's material from its settings; the stand-in has no material to rebuild.</summary>
		public void UpdateMaterial() { }
	}

	public class SgtStarfieldInfinite : SgtStarfield {
		public float FarRadius;
		public float NearThickness;
	}
}
