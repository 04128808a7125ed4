/*
 * Replaces the shield library's own hit flash with a coroutine that fades the shield material.
 * Awake caches the shield, the renderer and an optional audio source; Start records the material's
 * color, texture color and pattern power, then hides the shield by zeroing both alphas and the
 * pattern power. Each hit is forwarded to FXVShield, any running flash is stopped, and a new flash
 * restores the recorded values and scales them each frame by the dissipation curve until the curve
 * reaches zero.
 */
using System.Collections;
using FXV;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipSystems
{
	/// <summary>
	/// Overrides FXVShield's OnHit to work around problems.
	/// </summary>
	[RequireComponent(typeof(FXVShield))]
	[RequireComponent(typeof(MeshRenderer))]
	public class LorvevexFxvShieldAdapter : MonoBehaviour
	{
		private FXVShield fxvShield;
		private Renderer shieldRenderer;
		private AudioSource audioSource;

		/// <summary>
		/// Sampled with seconds since the last flash; its output scales alpha and pattern power,
		/// and the flash loop runs until it returns zero or less.
		/// </summary>
		[SerializeField] private AnimationCurve dissipationCurve;

		/// <summary>
		/// Handle of the running flash, kept so a new hit can stop it before starting another.
		/// </summary>
		private Coroutine flashCoroutine;

		private static readonly int ColorProp = Shader.PropertyToID("_Color");
		private static readonly int TextureColorProp = Shader.PropertyToID("_TextureColor");
		private static readonly int PatternPowerProp = Shader.PropertyToID("_PatternPower");

		private Color initialColor, initialTextureColor;
		private float initialPatternPower, lastFlashTime;

		/// <summary>
		/// Runs after Awake, so the renderer is already cached; the initial values must be read
		/// before hiding the shield, because flashes restore them.
		/// </summary>
		void Start()
		{
			initialColor = shieldRenderer.material.GetColor(ColorProp);
			initialTextureColor = shieldRenderer.material.GetColor(TextureColorProp);
			initialPatternPower = shieldRenderer.material.GetFloat(PatternPowerProp);
			shieldRenderer.material.SetColor(ColorProp, ColorAlphaMod(initialColor, 0));
			shieldRenderer.material.SetColor(TextureColorProp, ColorAlphaMod(initialTextureColor, 0));
			shieldRenderer.material.SetFloat(PatternPowerProp, 0);
		}

		void Awake()
		{
			fxvShield = GetComponent<FXVShield>();
			shieldRenderer = GetComponent<MeshRenderer>();
			audioSource = GetComponent<AudioSource>();
		}

		/// <summary>
		/// Make sure that position of hit is set before calling this!
		/// </summary>
		public void OnHit(Vector3 hitPos, float hitScale)
		{
			fxvShield.OnHit(hitPos, hitScale);
			
			// Stopping the earlier flash keeps two fades from writing to the material at once, and
			// the new flash resets lastFlashTime so its fade restarts from zero elapsed time.
			if (flashCoroutine != null)
				StopCoroutine(flashCoroutine);
			flashCoroutine = StartCoroutine(Flash());
		}

		/// <summary>
		/// Do not use FXVShield's flash mechanism, it's shaky.
		/// </summary>
		private IEnumerator Flash()
		{
			shieldRenderer.material.SetColor(ColorProp, initialColor);
			shieldRenderer.material.SetColor(TextureColorProp, initialTextureColor);
			shieldRenderer.material.SetFloat(PatternPowerProp, initialPatternPower);
			if (audioSource != null)
				audioSource.Play();
			lastFlashTime = Time.time;
			
			float percentage;
			// The yield comes before the first sample, so the full initial values stay visible for
			// one frame; a curve value of 0.5 then halves both alphas and the pattern power.
			do
			{
				yield return new WaitForEndOfFrame();
				percentage = dissipationCurve.Evaluate(Time.time - lastFlashTime);
				shieldRenderer.material.SetColor(ColorProp, ColorAlphaMod(initialColor, percentage));
				shieldRenderer.material.SetColor(TextureColorProp, ColorAlphaMod(initialTextureColor, percentage));
				shieldRenderer.material.SetFloat(PatternPowerProp, initialPatternPower * percentage);
			} while (percentage > 0);
		}
		
		/// <summary>
		/// Copies RGB and multiplies only alpha; alpha 0.8 with a mod of 0.5 gives 0.4, and a mod
		/// of 0 makes the color fully transparent.
		/// </summary>
		private static Color ColorAlphaMod(Color colorToClone, float alphaMod)
		{
			return new Color(colorToClone.r, colorToClone.g, colorToClone.b, colorToClone.a * alphaMod);
		}
	}
}
