// Stand-in for Unity's Standard Assets image effects: Bloom, ScreenOverlay and VignetteAndChromaticAberration keep the
// values set on them; no image is processed.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
	public class Bloom : MonoBehaviour {
		public float bloomIntensity;
		public float bloomThreshold;
	}

	public class ScreenOverlay : MonoBehaviour {
		public enum OverlayBlendMode { AlphaBlend }

		public OverlayBlendMode blendMode;
		public float intensity;
		public Texture2D texture;
		public Shader overlayShader;
	}

	public class VignetteAndChromaticAberration : MonoBehaviour {
		public float intensity;
	}
}
