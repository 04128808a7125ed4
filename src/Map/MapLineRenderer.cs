/*
 * Draws straight coloured lines on the canvas by cloning a template image, shaping it into a thin
 * bar that starts at the first point, and rotating it toward the second point. Each clone is
 * remembered so that ClearAll can destroy every line drawn since the last clear.
 */
using System.Collections.Generic;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.Map
{
	[RequireComponent(typeof(Canvas))]
	public class MapLineRenderer : MonoBehaviour
	{
		[SerializeField] private RectTransform imageTemplate;
		[SerializeField] private float width = 5;

		private readonly List<RectTransform> mySegments = new List<RectTransform>();

		public void DrawLine(Vector2 pointA, Vector2 pointB, Color color)
		{
			var length = Vector3.Distance(pointA, pointB);

			var line = Instantiate(imageTemplate, this.transform);
			line.GetComponent<Image>().color = color;
			// With anchors and pivot all at the bottom-left corner, the offsets below are plain
			// positions in the parent's space. The bar becomes `width` wide, centred on pointA
			// horizontally, and `length` tall, pointing straight up before it is rotated.
			line.anchorMin = line.anchorMax = line.pivot = Vector2.zero;
			line.offsetMin =
				pointA + new Vector2(-width / 2, 0);
			line.offsetMax =
				pointA + new Vector2(width / 2, length);

			// Acos of dy/length gives the angle between straight up and the line, from 0 to π.
			// Positive Z rotation turns counterclockwise, so lines going right need a negative
			// angle. Example: A(0,0), B(10,0) gives length 10 and acos(0)=π/2, negated to -90°,
			// which turns the upward bar to point right.
			var angle = Mathf.Acos((pointB.y - pointA.y) / length);

			if (pointB.x > pointA.x)
			{
				angle *= -1;
			}

			line.transform.Rotate(Vector3.forward, angle * Mathf.Rad2Deg);

			mySegments.Add(line);
		}

		public void ClearAll()
		{
			foreach (var segment in mySegments)
			{
				Destroy(segment.gameObject);
			}
			
			mySegments.Clear();
		}

	}
}
