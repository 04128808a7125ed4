// Stand-in for the Unity engine: UnityEngine.EventSystems. The event system keeps the selection; the host
// delivers pointer events to the handler interfaces.
using System;

namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour {
		protected virtual void Start() { }
		protected virtual void OnDestroy() { }
	}

	public class EventSystem : UIBehaviour {
		[SerializeField] private GameObject firstSelected;
		[NonSerialized] private GameObject selected;

		public GameObject firstSelectedGameObject { get => firstSelected; set => firstSelected = value; }
		public GameObject currentSelectedGameObject => selected;
		public bool sendNavigationEvents { get; set; } = true;

		/// <summary>
		/// Only stores the object; Unity's also sends deselect and select events to the old and new
		/// selection.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected) => this.selected = selected;
	}

	public class BaseEventData {
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData {
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}
