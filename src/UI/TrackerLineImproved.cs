/*
 * Positions two thin RectTransforms as horizontal and vertical crosshair lines through the chart
 * point (TrackerX, TrackerY). Setting either coordinate redraws at once, and Start also hooks the
 * chart's redraw event so the lines follow view changes. Each line is a data rectangle of zero
 * height or width spanning the chart's view, mapped to the canvas, shifted by half the thickness
 * and sized to the thickness.
 */
using ChartAndGraph;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.UI
{
	public class TrackerLineImproved : MonoBehaviour
	{
		[SerializeField] private GraphChartBase chart;
		[SerializeField] private RectTransform areaHorizontal;
		[SerializeField] private RectTransform areaVertical;
		[SerializeField] private float lineThickness = 1;

		[SerializeField] private float trackerX;
		[SerializeField] private float trackerY;

		public float TrackerX
		{
			get { return trackerX; }
			set
			{
				trackerX = value;
				Redraw();
			}
		}

		public float TrackerY
		{
			get { return trackerY; }
			set
			{
				trackerY = value;
				Redraw();
			}
		}

		void Start()
		{
			if (chart != null)
			{
				chart.OnRedraw.AddListener(Redraw);
			}
		}

		void Redraw()
		{
			if (chart == null)
				return;
			
			RedrawLineHorizontal();
			RedrawLineVertical();
		}

		private void RedrawLineHorizontal()
		{
			// Zero-height region at trackerY across the whole visible width; with thickness 2 it
			// is moved down 1 and given height 2, so the line is centered on the value.
			var region = new DoubleRect(chart.DataSource.HorizontalViewOrigin, trackerY, chart.DataSource.HorizontalViewSize, 0);
			chart.RectToCanvas(areaHorizontal, region);
			areaHorizontal.Translate(0, -lineThickness / 2, 0);

			areaHorizontal.sizeDelta = areaHorizontal.sizeDelta.WithY(lineThickness);
		}

		private void RedrawLineVertical()
		{
			// Zero-width region at trackerX across the whole visible height, centered the same way
			// along X.
			var region = new DoubleRect(trackerX, chart.DataSource.VerticalViewOrigin, 0, chart.DataSource.VerticalViewSize);
			chart.RectToCanvas(areaVertical, region);
			areaVertical.Translate(-lineThickness / 2, 0, 0);

			areaVertical.sizeDelta = areaVertical.sizeDelta.WithX(lineThickness);
		}
	}
}
