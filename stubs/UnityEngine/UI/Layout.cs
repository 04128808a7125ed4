// Stand-in for the Unity engine: ScrollRect and the layout components. They keep their settings; nothing is laid
// out, so the layout calls do nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour {
		public Vector2 normalizedPosition { get; set; }
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour {
		public RectOffset padding { get; private set; } = new RectOffset();
	}

	public class HorizontalLayoutGroup : LayoutGroup { }

	public class GridLayoutGroup : LayoutGroup {
		public enum Corner { UpperLeft }
		public Corner startCorner { get; set; }
		public int constraintCount { get; set; } = 2;
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour {
		public void SetLayoutVertical() { }
	}

	public static class LayoutRebuilder {
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
