/*
 * Shows an overlay with a chart crosshair while the pointer is over the slider or the slider is
 * being dragged, and hides it otherwise. The pointer and drag handlers set two flags and
 * re-evaluate them, as does each value change. While the user interacts, the tracker's X is the
 * chart's maximum value scaled by the slider value and its Y is the warp coil's drain curve at
 * that value.
 */
using LORVEVEX.GalaxyView;
using ChartAndGraph;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LORVEVEX.UI
{
	public class SliderWithOverlay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IEndDragHandler, IBeginDragHandler
	{
		[SerializeField] private Transform overlay;
		
		[SerializeField] private Slider slider;
		[SerializeField] private GraphChart chart;
		[SerializeField] private TrackerLineImproved tracker;

		[SerializeField] private GalaxyLogic galaxyLogic;

		private bool isMouseOver, isDragging;
		private float hideTime;
		
		private bool IsInteracting { get { return isMouseOver || isDragging; } }

		void Awake()
		{
			// Replaces the serialized slider with the Slider on this object, so the component must
			// sit on the slider itself.
			slider = GetComponent<Slider>();
		}

		void Start()
		{
			slider.onValueChanged.AddListener(v =>
			{
				ShowHideTarget();
			});
		}
		
		void ShowHideTarget()
		{
			// Visibility is recomputed from both flags on every call, so ending a drag keeps the
			// overlay while the pointer is still over the slider.
			overlay.gameObject.SetActive(IsInteracting);
			
			if (IsInteracting)
			{
				// With a chart maximum of 200 and a slider value of 0.25, the vertical line is
				// placed at X 50.
				tracker.TrackerX = (float)chart.DataSource.GetMaxValue(0, false) * slider.value;
				// Y is read from the warp coil's drain curve at the slider's fraction of the maximum,
				// as the chart plots it, so the crosshair sits on the plotted power curve.
				tracker.TrackerY = galaxyLogic.PlayerShipWarpCoil.powerDrainAtSpeedMod().Evaluate(slider.value);
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			isMouseOver = true;
			ShowHideTarget();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			isMouseOver = false;
			ShowHideTarget();
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			isDragging = true;
			ShowHideTarget();
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			isDragging = false;
			ShowHideTarget();
		}
	}
}
