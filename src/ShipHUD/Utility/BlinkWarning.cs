/*
 * Blinks a warning by swapping the colors of its Text and Background children every 0.1 seconds
 * for as long as the object lives. When an audio source and curve are set, it also replays a sound
 * at an interval taken from the curve at TimeToReact.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD.Utility
{
  public class BlinkWarning : MonoBehaviour
  {
    #region Inspector
    [SerializeField] AudioSource audioSource;
    [SerializeField] AnimationCurve soundFrequencyCurve;
    #endregion

    #region Public variables
    /// <summary>
    /// PlaySound reads this before each wait, so changes made while the warning is shown alter the
    /// beep interval.
    /// </summary>
    public float TimeToReact { get; set; }
    #endregion

    IEnumerator Start()
    {
      var text = transform
        .Find("Text")
        .GetComponent<Text>();
      var background = transform
        .Find("Background")
        .GetComponent<Image>();

      if (
        audioSource != null &&
        soundFrequencyCurve != null
      )
      {
        StartCoroutine(PlaySound());
      }

      while (true)
      {
        yield return new WaitForSeconds(0.1f);
        var background_color = background.color;
        var text_color = text.color;
        text.color = background_color;
        background.color = text_color;
      }
    }

    IEnumerator PlaySound()
    {
      while (true)
      {
        audioSource.Play();
        yield return new WaitForSeconds(
          soundFrequencyCurve.Evaluate(TimeToReact)
        );
      }
    }
  }
}
