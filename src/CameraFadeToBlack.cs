/*
 * Drives the camera's vignette intensity over time. It rises linearly from 0 to 1 across
 * transitionTimeSeconds, or falls from 1 to 0 when isReverse is set.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[RequireComponent(typeof(VignetteAndChromaticAberration))]
public class CameraFadeToBlack : MonoBehaviour {

	public float transitionTimeSeconds = 2.5f;
	public bool isReverse = false;
	private float transitionProgress = 0;

	// Use this for initialization
	void Start () {
		if(GetComponent<VignetteAndChromaticAberration> () == null) {
			this.gameObject.AddComponent<VignetteAndChromaticAberration> ();
		}
		GetComponent<VignetteAndChromaticAberration> ().intensity = isReverse ? 1 : 0;
	}
	
	// Update is called once per frame
	void Update () {
		transitionProgress += Time.deltaTime;
		// Clamped progress fraction: 1.25 s into a 2.5 s transition gives 0.5, and past the end it
		// stays at 1.
		float intensity = Mathf.Clamp (transitionProgress / transitionTimeSeconds, 0, 1);

		if (isReverse) {
			intensity = 1 - intensity;
		}

		GetComponent<VignetteAndChromaticAberration> ().intensity = intensity;
	}

	public void startOver() {
		transitionProgress = 0;
	}
}
