using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.UI.Components
{
	/// <summary>
	/// Escape hell at initialization: solves Unity's butthurt about reading initial values for stuff
	/// such as Text components.
	/// </summary>
	[RequireComponent(typeof(Text))]
	public class LorvevexTextWhoseInitialValueIsLabel : MonoBehaviour
	{
		Text text;
		string label;
		void Start()
		{
			text = GetComponent<Text>();
			// Whatever text the component holds at start becomes the fixed prefix.
			label = text.text;
		}

		public string Text
		{
			// Returns only what follows the prefix; text set by other means that is shorter than
			// the prefix makes Substring throw.
			get { return text.text.Substring(label.Length); }
			set { text.text = label + value; }
		}
	}
}
