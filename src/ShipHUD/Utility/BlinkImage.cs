/*
 * Flashes the attached Image between a blink color and its original color for a set time, then
 * removes this component and leaves the original color in place.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD.Utility
{
  [RequireComponent(typeof(Image))]
  public class BlinkImage : MonoBehaviour
  {
    #region Inspector
    [SerializeField] Color blinkColor = Color.white;
    [SerializeField] float blinkIntervalSeconds = 0.15f;
    [SerializeField] float effectDurationSeconds = 0.7f;
    #endregion

    Image image;
    Color originalColor;
    Color effectiveBlinkColor;
    float endTime;

    void Start()
    {
      image = this.GetComponent<Image>();
      originalColor = image.color;
      // If the image already has the blink color, grey is used so the flashing stays visible.
      effectiveBlinkColor = originalColor == blinkColor
        ? Color.grey
        : blinkColor;
      endTime = Time.unscaledTime + effectDurationSeconds;
      StartCoroutine(Loop());
    }

    System.Collections.IEnumerator Loop()
    {
      // Runs at least one cycle, and each cycle ends on the original color. With 0.15 and 0.7 at
      // normal time scale, that gives three cycles before the component removes itself.
      do
      {
        image.color = effectiveBlinkColor;
        yield return new WaitForSeconds(blinkIntervalSeconds);
        image.color = originalColor;
        yield return new WaitForSeconds(blinkIntervalSeconds);
      }
      while (Time.unscaledTime < endTime);
      Destroy(this);
    }
  }
}
