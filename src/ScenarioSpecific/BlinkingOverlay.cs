/*
 * Makes a UI image blink forever by switching its alpha every 0.3 seconds.
 */
using System.Collections;
using LORVEVEX.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ScenarioSpecific
{
    public class BlinkingOverlay : MonoBehaviour
    {
        private Image image;

        private void Awake()
        {
            image = GetComponent<Image>();
        }

        private IEnumerator Start()
        {
            // The overlay is moved to the last sibling so it draws above its UI siblings.
            transform.SetAsLastSibling();
            float initialAlpha = image.color.a;
            var alpha = 1f;

            while (true)
            {
                image.color = image.color.WithAlpha(alpha);
                // Alpha starts at 1 and then alternates between 0 and the original alpha. With an
                // original alpha of 0.5 the sequence is 1, 0, 0.5, 0, 0.5.
                alpha = alpha == 0f ? initialAlpha : 0f;
                yield return new WaitForSeconds(0.3f);
            }
        }
    }
}
