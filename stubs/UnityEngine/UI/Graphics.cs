// Stand-in for the Unity engine: Canvas, CanvasScaler and the UI graphics (Graphic, Image, Text). They keep what is
// set on them; a root canvas drives its RectTransform to the screen; CrossFadeAlpha fades the rendered alpha over the
// frames.
using System;
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine {
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour {
		/// <summary>A root canvas (no canvas above it) renders in screen space, Unity's default, which drives its
		/// RectTransform: the screen's size, centred on the screen, so that its lower left corner is screen pixel (0, 0).</summary>
		internal void DriveRootRect() {
			if (transform.parent != null && transform.parent.GetComponentInParent<Canvas>() != null) return;
			var rt = (RectTransform)transform;
			rt.sizeDelta = new Vector2(Screen.width, Screen.height);
			rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
		}
	}
}

namespace UnityEngine.UI {
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour {
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour {
		public Color color { get; set; } = Color.white;
		/// <summary>The canvas renderer's alpha, which CrossFadeAlpha fades; it multiplies color.a on screen.</summary>
		[NonSerialized] internal float renderAlpha = 1f;
		[NonSerialized] private Coroutine fade;

		public RectTransform rectTransform => transform as RectTransform;

		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) {
			if (fade != null) StopCoroutine(fade);
			fade = null;
			if (duration <= 0f || !gameObject.IsLive) { renderAlpha = alpha; return; }
			fade = StartCoroutine(Fade(renderAlpha, alpha, duration, ignoreTimeScale));
		}

		private IEnumerator Fade(float from, float to, float duration, bool ignoreTimeScale) {
			for (float elapsed = 0f; elapsed < duration;) {
				yield return null;
				elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
				renderAlpha = Mathf.Lerp(from, to, elapsed / duration);
			}
			fade = null;
		}
	}

	public class Image : Graphic {
		private float fill = 1f;
		public Sprite sprite { get; set; }
		public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
		public int fillOrigin { get; set; }
	}

	public class Text : Graphic {
		private string content = "";
		public string text { get => content; set => content = value ?? ""; }
		public float lineSpacing { get; set; } = 1f;
	}
}
