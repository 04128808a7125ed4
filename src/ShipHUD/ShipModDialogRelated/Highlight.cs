/*
 * Fades an Image in and out to mark a drop zone, tinted with a positive or negative colour, with
 * an optional child Text label. ShowHighlight and HideHighlight set a target alpha and start one
 * coroutine if none is running. The coroutine moves alpha toward the target each frame by
 * transitionSpeed per second of unscaled time. When it reaches the target, it disables a
 * transparent image and clears workRoutine, so the next call starts a new one.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityExtensions;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated {
    using LORVEVEX.Utility;
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Image))]
    public class Highlight : MonoBehaviour {
        [SerializeField] float maxAlpha = .2f;
        [SerializeField] Color positiveColor = Color.green;
        [SerializeField] Color negativeColor = Color.red;
        [SerializeField] float transitionSpeed = 10;

        Image image;
        Coroutine workRoutine;
        float targetAlpha;
        Color currentColor;
        Text childText;

        /// <summary>
        /// The getter returns null when there is no child Text, but the setter expects one to
        /// exist.
        /// </summary>
        [CanBeNull]
        public string LabelText {
            get => childText == null ? null : childText.text;
            set => childText.text = value ?? "";
        }

        void Awake() {
            image = GetComponent<Image>();
            childText = GetComponentInChildren<Text>();
        }

        void Start() {
            currentColor = negativeColor;
            targetAlpha = 0;
            image.color = new Color(0, 0, 0, 0);
            image.enabled = false;
            if (childText != null)
                childText.gameObject.SetActive(false);
        }

        IEnumerator Work() {
            // Waits until Awake has assigned the image.
            while (image == null)
                yield return new WaitForEndOfFrame();
            image.enabled = true;

            while (true) {
                var colorDifference = targetAlpha - image.color.a;

                // Within 0.0001 of the target, the colour is snapped to the latest tint. The image
                // is disabled if it is fully transparent.
                if (Mathf.Abs(colorDifference) < .0001f) {
                    image.color = new Color(currentColor.r, currentColor.g, currentColor.b, image.color.a);
                    image.enabled = image.color.a.isNotNearZero();
                    workRoutine = null;
                    yield break;
                }

                // Example: at speed 10 and a 0.016 s frame the step is 0.16. Fading from 0 to 0.2
                // reaches 0.16 on the first frame, then snaps to 0.2 because the remaining 0.04 is
                // below the step.
                var newAlpha = Mathf.Abs(colorDifference) <= transitionSpeed*Time.unscaledDeltaTime
                                   ? targetAlpha
                                   : image.color.a + transitionSpeed*Mathf.Sign(colorDifference)*Time.unscaledDeltaTime;
                image.color = new Color(currentColor.r, currentColor.g, currentColor.b, newAlpha);

                yield return new WaitForEndOfFrame();
            }
        }

        public void ShowHighlight(bool isPositive = true) {
            targetAlpha = maxAlpha;
            currentColor = isPositive ? positiveColor : negativeColor;
            // A coroutine that is already running picks up the new target and colour, so only one
            // runs at a time.
            if (workRoutine == null)
                workRoutine = StartCoroutine(Work());
            if (childText != null) {
                childText.gameObject.SetActive(true);
                childText.color = currentColor;
            }
        }

        public void HideHighlight() {
            // Hiding keeps the current tint while the image fades out.
            targetAlpha = 0;
            if (workRoutine == null)
                workRoutine = StartCoroutine(Work());
            if (childText != null)
                childText.gameObject.SetActive(false);
        }
    }
}
