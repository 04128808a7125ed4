/*
 * Holds a serialized string event, dataSource, on an object required to carry a Text.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LORVEVEX.UI.Components
{
	[RequireComponent(typeof(Text))]
	public class LorvevexDynamicLabel : MonoBehaviour
	{
		[SerializeField] private UnityEvent<string> dataSource;
	}
}
