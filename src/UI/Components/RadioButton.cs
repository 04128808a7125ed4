/*
 * Makes a Button act as one choice in a group formed by its siblings, each optionally tied to a
 * panel shown while it is selected. Selecting plays the click sound, deselects every active
 * sibling RadioButton, applies a color block whose normal color is the button's selected color,
 * and activates the panel. Start captures both color blocks, waits until the end of the frame,
 * then hooks Select to the click and selects the button if it is flagged or its panel is already
 * active.
 */
using System.Collections;
using System.Linq;
using LORVEVEX.Common;
using UnityEngine;
using UnityEngine.UI;
using LORVEVEX.UnityExtensions;
using UnityExtensions;

namespace LORVEVEX.UI.Components
{
	[RequireComponent(typeof(Button))]
	public class RadioButton : MonoBehaviour
	{
		[SerializeField] RectTransform panel;

		[SerializeField] bool initiallySelected;

		/// <summary>
		/// Selection state is the panel's activity rather than a field, so this needs a panel, and
		/// a panel hidden by an inactive parent reads as unselected.
		/// </summary>
		public bool IsSelected { get { return panel.gameObject.activeInHierarchy; } }
	
		public RectTransform Panel
		{
			get { return panel; }
			set { panel = value; }
		}

		private Button button;
		public Button.ButtonClickedEvent onClick { get { return button.onClick; } }
	
		private ColorBlock selectedColors, normalColors;

		void Awake()
		{
			button = GetComponent<Button>();
		}
	
		/// <summary>
		/// There needs to be firm separation between start and awake because OnDisable may be called between a
		/// awake and start call to ensure a MonoBehaviour is initialized in the correct order.
		/// </summary>
		IEnumerator Start()
		{
			normalColors = button.colors;
			selectedColors = new ColorBlock()
			{
				normalColor = normalColors.selectedColor,
				colorMultiplier = normalColors.colorMultiplier,
				disabledColor = normalColors.disabledColor,
				fadeDuration = normalColors.fadeDuration,
				highlightedColor = normalColors.highlightedColor,
				pressedColor = normalColors.pressedColor,
				selectedColor = normalColors.selectedColor,
			};
				
			yield return new WaitForEndOfFrame();
			button.onClick.AddListener(Select);

			// && binds tighter than ||, so the panel is only checked when the button is not
			// flagged as initially selected.
			if (initiallySelected || panel != null && panel.gameObject.activeInHierarchy)
			{
				Select();
			}
		}

		public void Select()
		{
			RootLogic.PlayButtonClickSound();
			
			// Only active siblings are deselected, each hiding its own panel;
			// GetComponentsInSiblings skips this button itself.
			transform.GetComponentsInSiblings<RadioButton>()
				.Where(rb => rb.gameObject.activeInHierarchy)
				.ForEach(rb => rb.Deselect());
			
			button.colors = selectedColors;
			if (panel != null)
				panel.gameObject.SetActive(true);
		}

		public void Deselect()
		{
			button.colors = normalColors;
			if (panel != null)
				panel.gameObject.SetActive(false);
		}
	}
}
