/*
 * Each frame, sets a starfield's stretch vector from how far this object moved since the previous
 * frame, scaled by the frame time and stretchMod. Faster movement therefore stretches the stars
 * more, and standing still gives a zero vector.
 */
using System;
using UnityEngine;
using SpaceGraphicsToolkit;

namespace LORVEVEX.OuterSpace
{
	public class StretchSgtStarfield : MonoBehaviour
	{
		[SerializeField] [Range(0, 1000)]private float stretchMod = 1;
		[SerializeField] private SgtStarfield starfieldToAffect;
		private Vector3 prevPosition;

		private void Start()
		{
			prevPosition = this.transform.position;
		}

		private void Update()
		{
			if (starfieldToAffect == null)
			{
				return;
			}
			
			// Example: a move of 10 units during a 0.02 s frame with stretchMod 1 gives a stretch
			// vector of length 0.2.
			starfieldToAffect.StretchVector = (this.transform.position - prevPosition) * Time.deltaTime * stretchMod;
			prevPosition = this.transform.position;
		}
	}
}
