/*
 * Keeps a shown flag and plays the Animator's "Shown" or "Hidden" state only when the flag
 * changes, so repeated calls don't restart the animation.
 */
using LORVEVEX.ShipSystems;
using UnityEngine;

namespace LORVEVEX.ShipHUD.Utility
{
  /// <summary>
  /// Used to implement the show/hide behaviour of HUD icons such as
  /// VendorIcon.
  /// </summary>
  public class ShowHideable : MonoBehaviour
  {
    [SerializeField] float animationSpeedMod = 1.0f;

    protected bool isShown = false;
    private Animator animator;

    public virtual void Show()
    {
      if (isShown)
      {
        return;
      }

      // The speed is reapplied on every transition.
      GetComponent<Animator>().speed = animationSpeedMod;
      GetComponent<Animator>().Play("Shown");

      isShown = true;
    }

    public virtual void Hide()
    {
      if (!isShown)
      {
        return;
      }

      GetComponent<Animator>().speed = animationSpeedMod;
      GetComponent<Animator>().Play("Hidden");

      isShown = false;
    }
  }
}
