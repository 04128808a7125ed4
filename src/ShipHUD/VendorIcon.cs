/*
 * Every 1.5 seconds, checks whether the camera target has a Steering component with a vendor in
 * range, then shows or hides the icon through its base class.
 */
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;
using LORVEVEX.ShipHUD.Utility;
using System.Collections;

namespace LORVEVEX.ShipHUD
{
  public class VendorIcon : ShowHideable
  {
    Image image;

    void Start()
    {
      StartCoroutine(SlowLoop());
    }

    IEnumerator SlowLoop()
    {
      while (true)
      {
        var is_display_needed = false;
        var target = EntityManagers.Instance.starshipCameraControl.Target;

        // No target, or a target without Steering, counts as no vendor, so the icon is hidden.
        if (target != null)
        {
          var steering = target.GetComponent<ShipSystems.Steering>();
          if (steering != null && steering.VendorInRange != null)
          {
            is_display_needed = true;
          }
        }

        if (!isShown && is_display_needed)
        {
          Show();
        }

        if (isShown && !is_display_needed)
        {
          Hide();
        }

        yield return new WaitForSeconds(1.5f);
      }
    }
  }
}
