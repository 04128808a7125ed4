/*
 * Scales each direct child by 1.1 on upward scroll and by 0.9 otherwise, including a zero delta.
 */
using System.Linq;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated {
	public class FleetContainer : MonoBehaviour {

		public void OnScroll() {
			foreach (var child in transform.GetComponentsInChildren<RectTransform>().Where(c => c.parent == transform))
				child.localScale *= Input.mouseScrollDelta.y > 0f ? 1.1f : 0.9f;
		}
	}
}
