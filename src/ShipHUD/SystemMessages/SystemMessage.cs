/*
 * Shows one timed message for timeToLive seconds, fades its image and text out over the last
 * second, then destroys itself.
 */
using System.Collections;
using LORVEVEX.UI.Components;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD.SystemMessages
{
  public class SystemMessage : MonoBehaviour
  {
    #region Inspector
    [SerializeField] float timeToLive = 5;
    [SerializeField] Text textComponent;
    #endregion

    #region Implementation
    IEnumerator Start()
    {
      yield return new WaitForSeconds(timeToLive - 1);
      GetComponent<Image>().CrossFadeAlpha(0, 1, true);
      textComponent.CrossFadeAlpha(0, 1, true);
      yield return new WaitForSeconds(1);
      Destroy(gameObject);
    }

    public void SetText(string messageText)
    {
      textComponent.text = messageText;
      // A message ending in "!" turns red and stays ten times longer, e.g. 5 becomes 50 seconds.
      // This works because SetText runs before Start reads timeToLive.
      if (messageText.EndsWith("!"))
      {
        textComponent.color = Color.red;
        timeToLive *= 10;
      }
      GetComponent<LorvevexFlexibleButton>().RebuildLayout();
    }
    #endregion
  }
}
