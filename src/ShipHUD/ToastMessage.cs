/*
 * Shows toast popups one at a time through a static queue. Show instantiates the prefab under a
 * canvas, sets its texts and offset, and appends it. Something must keep calling ProcessQueue,
 * which drops finished toasts and marks the head as allowed to start. Each toast's Start coroutine
 * waits for that permission, then runs showAction, fades in, holds, runs dismissAction, fades out
 * and destroys itself. The builder methods configure a toast after Show returns and before its
 * coroutine reaches the matching step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD
{
  public class ToastMessage : MonoBehaviour
  {
    #region Static
    /// <summary>
    /// Toasts in display order. Only the head is ever given canStart.
    /// </summary>
    static List<ToastMessage> queue = new List<ToastMessage>();

    public static bool IsQueueEmpty => queue.Count == 0;

    public static ToastMessage Show(
      string message,
      string smallMessage = "",
      Canvas targetCanvas = null
    )
    {
      var parentCanvas =
        targetCanvas != null ? targetCanvas : EntityManagers.Instance.Canvas;
      var item = GameObject
        .Instantiate(
          GuiConfiguration.instance.ToastMessagePrefab,
          parentCanvas.transform
        )
        .WithMessages(message, smallMessage)
        .WithOffsetY(205);
      queue.Add(item);
      return item;
    }

    public static void ProcessQueue()
    {
      // Unity's overloaded == treats destroyed toasts as null, so finished toasts drop out and the
      // next one becomes the head.
      queue.RemoveAll(v => v == null);
      // A toast dismissed before it was allowed to start is dropped without showing. A dismissed
      // head that already started stays until its fade-out destroys it.
      queue.RemoveAll(v => v.isDismissed && !v.canStart);
      if (queue.Any())
      {
        queue[0].canStart = true;
      }
    }
    #endregion

    #region Inspector
    /// <summary>
    /// Alpha rises by fadeInDelta every fadeInInterval seconds. With 0.1 and 0.05 the fade takes 10
    /// steps, about half a second.
    /// </summary>
    [SerializeField] float fadeInDelta;
    [SerializeField] float fadeInInterval;
    [SerializeField] float fadeOutDelta;
    [SerializeField] float fadeOutInterval;
    /// <summary>
    /// Hold time, counted down in 0.1-second steps. WithDelay overrides it.
    /// </summary>
    [SerializeField] float delayTime;
    [SerializeField] Image extraImage;
    #endregion

    #region Implementation
    float currentAlpha;
    float backdropTargetAlpha;
    bool canStart;
    bool isDismissed;
    Action dismissAction;
    Action showAction;

    IEnumerator Start()
    {
      // The backdrop's authored alpha is captured before zeroing, so fades scale the backdrop
      // toward its original opacity.
      backdropTargetAlpha = Backdrop().color.a;
      SetTextsAlpha(0);
      SetBackdropAlpha(0);
      SetImageAlpha(0);

      // Waits a frame at a time until ProcessQueue makes this toast the head.
      while (!canStart)
      {
        yield return new WaitForEndOfFrame();
      }

      showAction?.Invoke();

      while (currentAlpha < 1)
      {
        // Dismissing skips the rest of the fade-in and the hold, then fades out from the current
        // alpha.
        if (isDismissed)
        {
          break;
        }

        currentAlpha += fadeInDelta;
        currentAlpha = Mathf.Min(currentAlpha, 1);
        SetTextsAlpha(currentAlpha);
        SetImageAlpha(currentAlpha);
        SetBackdropAlpha(currentAlpha * backdropTargetAlpha);
        yield return (new WaitForSeconds(fadeInInterval));
      }

      while (delayTime > 0)
      {
        if (isDismissed)
        {
          break;
        }

        // A delay of 2 gives about 20 steps. The field itself is consumed.
        delayTime -= 0.1f;
        yield return new WaitForSeconds(0.1f);
      }

      dismissAction?.Invoke();

      while (currentAlpha > 0)
      {
        currentAlpha -= fadeOutDelta;
        currentAlpha = Mathf.Max(currentAlpha, 0);
        SetTextsAlpha(currentAlpha);
        SetImageAlpha(currentAlpha);
        SetBackdropAlpha(currentAlpha * backdropTargetAlpha);
        yield return (new WaitForSeconds(fadeOutInterval));
      }

      // Once destroyed, the next ProcessQueue removes this toast and promotes the next one.
      Destroy(gameObject);
    }

    /// <summary>
    /// The first Image found, checking this object before its children.
    /// </summary>
    Image Backdrop() => GetComponentInChildren<Image>();
    List<Text> Texts() => GetComponentsInChildren<Text>().ToList();

    void SetTextsAlpha(float targetAlpha)
    {
      Texts()
        .ForEach(
          t =>
            t.color = new Color(
              t.color.r,
              t.color.g,
              t.color.b,
              targetAlpha
            )
        );
    }

    void SetImageAlpha(float targetAlpha)
    {
      extraImage.color = extraImage.color.WithAlpha(targetAlpha);
    }

    void SetBackdropAlpha(float targetAlpha)
    {
      var l_backdrop = Backdrop();
      l_backdrop.color =
        new Color(
          l_backdrop.color.r,
          l_backdrop.color.g,
          l_backdrop.color.b,
          targetAlpha
        );
    }

    /// <summary>
    /// Looks up the children by the names "Big text" and "Small text".
    /// </summary>
    public void SetMessages(string bigText, string smallText)
    {
      transform
        .Find("Big text")
        .GetComponent<Text>()
        .text = bigText;
      transform
        .Find("Small text")
        .GetComponent<Text>()
        .text = smallText;
    }

    public ToastMessage WithMessages(string bigText, string smallText = "")
    {
      SetMessages(bigText, smallText);
      return this;
    }

    public ToastMessage WithDelay(float delay)
    {
      delayTime = delay;
      return this;
    }

    public ToastMessage WithImage(Sprite imageSprite)
    {
      extraImage.sprite = imageSprite;
      extraImage
        .gameObject
        .SetActive(true);
      return this;
    }

    ToastMessage WithOffsetY(float offsetY)
    {
      transform.localPosition = transform
        .localPosition
        .WithY(offsetY);
      return this;
    }

    public ToastMessage WithAlignTop()
    {
      return WithOffsetY(410);
    }

    public ToastMessage WithDismissAction(Action action)
    {
      dismissAction = action;
      return this;
    }

    public ToastMessage WithShowAction(Action action)
    {
      showAction = action;
      return this;
    }

    /// <summary>
    /// Only sets a flag. The coroutine reacts at its next step.
    /// </summary>
    public void Dismiss()
    {
      isDismissed = true;
    }

    public static void DismissCurrentlyDisplayed()
    {
      if (!IsQueueEmpty)
      {
        queue[0].Dismiss();
      }
    }
    #endregion
  }
}
