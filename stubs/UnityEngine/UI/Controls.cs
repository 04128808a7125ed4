// Stand-in for the Unity engine: the UI controls (Selectable, Button, Toggle, Slider, Dropdown). Each keeps its
// state and raises its event when a new value is set; the host clicks them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[Serializable]
	public struct ColorBlock {
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color selectedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour {
		public ColorBlock colors { get; set; } = new ColorBlock {
			normalColor = Color.white,
			highlightedColor = new Color(0.96f, 0.96f, 0.96f),
			pressedColor = new Color(0.78f, 0.78f, 0.78f),
			selectedColor = new Color(0.96f, 0.96f, 0.96f),
			disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
			colorMultiplier = 1f,
			fadeDuration = 0.1f,
		};
		public bool interactable { get; set; } = true;
	}

	/// <summary>
	/// Nothing in this stub invokes onClick on a pointer click, so it fires only when something
	/// invokes it directly; Unity's Button invokes it on a click while the button is active and
	/// interactable.
	/// </summary>
	public class Button : Selectable {
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable {
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		private bool on;
		public ToggleEvent onValueChanged { get; private set; } = new ToggleEvent();
		public bool isOn {
			get => on;
			set {
				if (on == value) return;
				on = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Slider : Selectable {
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		[SerializeField] private float minValue = 0f, maxValue = 1f;
		private float current;
		public SliderEvent onValueChanged { get; private set; } = new SliderEvent();
		public float value {
			get => current;
			set {
				value = Mathf.Clamp(value, minValue, maxValue);
				if (current == value) return;
				current = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Dropdown : Selectable {
		[Serializable] public class DropdownEvent : UnityEvent<int> { }
		/// <summary>The options' texts, in order.</summary>
		internal List<string> options = new List<string>();
		private int selected;
		public DropdownEvent onValueChanged { get; private set; } = new DropdownEvent();

		public int value {
			get => selected;
			set {
				if (!Select(value)) return;
				onValueChanged.Invoke(selected);
			}
		}

		public void SetValueWithoutNotify(int input) => Select(input);

		private bool Select(int input) {
			input = Mathf.Clamp(input, 0, Math.Max(0, options.Count - 1));
			if (input == selected) return false;
			selected = input;
			return true;
		}

		public void AddOptions(List<string> options) => this.options.AddRange(options);
	}
}
