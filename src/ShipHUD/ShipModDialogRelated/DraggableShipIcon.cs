/*
 * Drives a ship icon that is dragged inside its parent container and takes its sprite and size
 * from a ship's radar icon and geometry. Properties toggle the flag-ship and selection markers.
 * Setting ActualShip sizes the icon from that ship. SoldGood does the same from a prefab by
 * briefly spawning it and measuring the instance. OnDragBegin must run before OnDrag, and
 * collision handling is left to FleetTabLogic.
 */
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.OuterSpace;
using LORVEVEX.UnityExtensions;
using UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated {
	public class DraggableShipIcon : MonoBehaviour {

		[SerializeField] private FleetTabLogic fleetTabLogic;
		[SerializeField] private Transform flagShipMarker;
		[SerializeField] private Transform selectionMarker;

		private RectTransform rt;
		private RectTransform fleetContainer;
		private Vector3 dragOffset = Vector2.zero;
		private Image image;
		private bool initialized;

		public Transform ShipPrefab { get => shipPrefab; set => shipPrefab = value; }
		private Transform shipPrefab;

		public Transform ActualShip {
			get => actualShip;
			set {
				actualShip = value;
				// Only the first of ActualShip or SoldGood to be set sizes the icon; later
				// assignments just store the value.
				if (!initialized)
					InitializeFromActualShip(value);
			}
		}
		private Transform actualShip;

		public SoldGood SoldGood {
			get => soldGood;
			set {
				soldGood = value;
				if (!initialized)
					InitializeFromShipPrefab(value.Prefab);
			}
		}
		private SoldGood soldGood;

		public bool IsFlagShip {
			get => flagShipMarker.gameObject.activeSelf;
			set => flagShipMarker.gameObject.SetActive(value);
		}

		public bool IsSelected {
			get => selectionMarker.gameObject.activeSelf;
			set => selectionMarker.gameObject.SetActive(value);
		}

		public void Awake() {
			rt = transform as RectTransform;
			fleetContainer = transform.parent as RectTransform;
			image = GetComponent<Image>();
		}

		/// <summary>
		/// Keeps the icon's offset from the cursor, so grabbing it off-centre doesn't make it jump.
		/// </summary>
		public void OnDragBegin() => dragOffset = rt.position - Input.mousePosition;

		public void OnDrag() {
			var mousePos = Input.mousePosition + dragOffset;
			// Keeps the centre at least half a width inside each side: a container at x=100 with
			// width 500 and an icon of width 50 gives 125 to 575.
			mousePos.x = Mathf.Clamp(mousePos.x, fleetContainer.position.x + rt.rect.width / 2, fleetContainer.position.x + fleetContainer.rect.width - rt.rect.width + rt.rect.width / 2);
			mousePos.y = Mathf.Clamp(mousePos.y, fleetContainer.position.y + rt.rect.height / 2, fleetContainer.position.y + fleetContainer.rect.height - rt.rect.height + rt.rect.height / 2 + 400);
			fleetTabLogic.MoveCollidingShipsOutOfTheWay(rt);
			// The collision test uses the icon's rect before this frame's move, because the
			// position is only assigned below.
			if (fleetTabLogic.HasCollision(rt.WorldRect(), rt, fleetContainer))
				image.color = Color.red;
			else
				image.color = Color.white;
			rt.position = mousePos;
		}

		private void InitializeFromShipPrefab(Transform newShipPrefab) {
			GetComponent<Image>().sprite = newShipPrefab.GetComponent<RadarTarget>().MapIcon;
			ActionOnTemporarilySpawnedPrefab.SpawnAndDo(newShipPrefab, InitializeFromActualShip);
			initialized = true;
		}

		private void InitializeFromActualShip(Transform ship) {
			GetComponent<Image>().sprite = ship.GetComponent<RadarTarget>().MapIcon;
			var size = ship.TargetDimensionsFromGeometry();
			rt.offsetMin = rt.localPosition.WithoutZ() - size;
			rt.offsetMax = rt.localPosition.WithoutZ() + size;
			initialized = true;
		}
	}
}
