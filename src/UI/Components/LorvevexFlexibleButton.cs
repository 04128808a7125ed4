using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.UI.Components
{
	/// <summary>
	/// Flexible button: a button whose elements may be stretched or contracted. Usually as result
	/// of localization, though not localization-specific. After text is changed for a button
	/// (through localization or other means), it may have erroneous sizes. Therefore,
	/// rebuilding is necessary.
	/// </summary>
	public class LorvevexFlexibleButton : MonoBehaviour
	{
		void Start()
		{
			RebuildLayout();
		}

		/// <summary>
		/// Same as ForceRebuildLayoutImmediate, but with relevant preferred things.
		/// </summary>
		public void RebuildLayout()
		{
			// The first child must be the text pane. It is rebuilt before the button so the
			// button's layout uses the text's new preferred size.
			var textPane = transform.GetChild(0).GetComponent<RectTransform>();
			LayoutRebuilder.ForceRebuildLayoutImmediate(textPane);
			LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
		}
	}
}
