/*
 * Moves this object to a fixed sibling position every frame; a negative index counts from the end,
 * so -1 with 5 siblings gives index 4.
 */
using UnityEngine;

namespace LORVEVEX.Utility
{
	public class MakeNthChild : MonoBehaviour
	{
		[SerializeField] private int desiredIndex;
		private void Update()
		{
			transform.SetSiblingIndex(desiredIndex < 0 ? transform.parent.childCount + desiredIndex : desiredIndex);
		}
	}
}
