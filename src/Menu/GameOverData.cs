/*
 * Holds label/value pairs that the game-over screen lists. The Fields setter replaces the whole
 * dictionary, while Reset empties the current one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORVEVEX.Menu
{
	public class GameOverData : MonoBehaviour
	{
		[SerializeField] private Dictionary<string, string> fields = new Dictionary<string, string>();

		public Dictionary<string, string> Fields
		{
			get { return fields; }
			set { fields = value; }
		}

		public void Reset()
		{
			fields.Clear();
		}
	}
}
