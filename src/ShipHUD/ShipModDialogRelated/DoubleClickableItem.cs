/*
 * Stores the unscaled time of each click, so IsDoubleClickNow stays true for 0.4 seconds
 * afterward, even at zero time scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated {
	public class DoubleClickableItem : MonoBehaviour {

		public bool IsDoubleClickNow => Time.unscaledTime - lastClickTime <= 0.4f;
		private float lastClickTime;

		public void OnClick(BaseEventData eventData) => lastClickTime = Time.unscaledTime;
	}
}
