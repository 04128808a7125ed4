/*
 * Keeps a vendor's inspector-set stock and prices and answers price lookups. Each vendor registers
 * itself with EntityManagers.Instance.vendors in Start and unregisters in OnDestroy; both steps
 * are skipped when no instance exists. Prices come only from the missile and component lists, and
 * goods are matched by GuiName. Quantity changes touch only missile entries. The serializable
 * types below are the entries edited in the inspector, and SoldGood is the type the vendor's lists
 * hold.
 */
using System.Linq;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Inventory;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.Events;
using UnityExtensions;

namespace LORVEVEX.OuterSpace {
	public class EquipmentVendor : MonoBehaviour {

		[SerializeField] private float radius;
		[SerializeField] private SoldGood[] soldComponents;
		[SerializeField] private SoldGood[] soldMissiles;
		[SerializeField] private SoldGood[] soldShips;
		[SerializeField] private bool canRepair = false;
		[SerializeField] private CustomAction[] customActions;
		/// <summary>
		/// FormerlySerializedAs keeps values that were saved under the old field name.
		/// </summary>
		[SerializeField] [UnityEngine.Serialization.FormerlySerializedAs("canBuyEverythingForFree")] 
		private bool willBuyEverythingForFree;

		public float Radius => radius;

		public SoldGood[] SoldComponents => soldComponents;

		public SoldGood[] SoldMissiles => soldMissiles;

		public SoldGood[] SoldShips => soldShips;

		public bool CanRepair => canRepair;

		public CustomAction[] CustomActions => customActions;
		
		private void Start() {
			if (EntityManagers.Instance != null) {
				EntityManagers.Instance.vendors.Register(this);
			}
		}

		private void OnDestroy() {
			if (EntityManagers.Instance != null) {	
				EntityManagers.Instance.vendors.Unregister(this);
			}
		}

		/// <summary>
		/// Every missile entry whose prefab's CargoBayItem equals item is adjusted, so duplicate
		/// entries all change. Counts are not clamped and can go below zero.
		/// </summary>
		public void ChangeItemQuantity(CargoBayItem item, int quantityChange) {
			foreach (var m in soldMissiles) {
				if (m.Prefab.GetComponent<CargoBayItem>() == item) {
					m.Count += quantityChange;
				}
			}	
		}

		/// <summary>
		/// Searches the missiles and then the components for entries whose prefab has a T with the
		/// same GuiName; entries without a T never match. SelectSingle over those matches gives the
		/// price.
		/// </summary>
		public Optional<int> GetPriceFor<T>(T good) where T: class, IHasGuiName {
			var matchingItems = soldMissiles
				.Concat(soldComponents)
				.Where(i => i.Prefab.FindComponent<T>().Select(c => c.GuiName == good.GuiName).OrElse(false))
				;

			var result = matchingItems.SelectSingle(i => i.Price);
			// When no price is found and willBuyEverythingForFree is set, the price is 0 instead
			// of empty.
			if (!result.HasValue && willBuyEverythingForFree) return Optional<int>.Of(0);
			else return result;
		}
	}

	[System.Serializable]
	public struct SoldEquipmentComponent {
		[SerializeField] private Transform componentPrefab;

		public Transform ComponentPrefab => componentPrefab;
	}

	[System.Serializable]
	public class SoldMissileComponent {
		[SerializeField] private Transform prefab;
		[SerializeField] private int price;
		[SerializeField] private int count;
		
		public Transform Prefab => prefab;
		public int Price => price;

		public int Count {
			get { return count; }
			set { count = value; }
		}
	}
	
	[System.Serializable]
	public class SoldGood {
		[SerializeField] private Transform prefab;
		[SerializeField] private int price;
		[SerializeField] private int count;
		
		public Transform Prefab => prefab;
		public int Price => price;

		public int Count {
			get { return count; }
			set { count = value; }
		}
	}
	
	[System.Serializable]
	public class CustomAction {
		[SerializeField] private string label;
		[SerializeField] private int price = 0;
		[SerializeField] private UnityEvent<CustomAction> callback;
		[SerializeField] private UnityEvent<CustomAction> initCallback;
		[SerializeField] private UnityEvent<CustomAction> updateCallback;
		[SerializeField] private bool isEnabled = true;
		
		public int Price {
			get => price;
			set => price = value;
		}

		public string Label {
			get => label;
			set => label = value;
		}

		public bool IsEnabled {
			get => isEnabled;
			set => isEnabled = value;
		}
		
		/// <summary>
		/// As a plain auto-property, Button is not serialized by Unity, so it is not saved with the
		/// inspector data.
		/// </summary>
		public UnityEngine.UI.Button Button { get; set; }
		
		public UnityEvent<CustomAction> Callback => callback;

		public UnityEvent<CustomAction> InitCallback => initCallback;

		public UnityEvent<CustomAction> UpdateCallback => updateCallback;
	}
}
