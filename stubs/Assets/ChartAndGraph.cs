// Stand-in for the Graph and Chart asset (ChartAndGraph): a graph chart keeps its points per category and its view,
// raises OnRedraw on the first Update after its data changed, and maps data rectangles onto its canvas rect.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace ChartAndGraph {
	[Serializable]
	public struct DoubleRect {
		public double x, y, width, height;
		public DoubleRect(double x, double y, double width, double height) {
			this.x = x; this.y = y; this.width = width; this.height = height;
		}
	}

	/// <summary>A graph chart's data: points per category, and the view (the visible data range), which follows the
	/// data until it is set.</summary>
	[Serializable]
	public class GraphData {
		[Serializable]
		private class Category {
			public string name;
			public List<double> xs = new List<double>(), ys = new List<double>();
		}

		private List<Category> categories = new List<Category>();
		private double? horizontalViewSize, verticalViewSize;
		private bool inBatch;
		internal bool changed = true;

		private Category Get(string name) {
			var category = categories.FirstOrDefault(c => c.name == name);
			if (category == null) categories.Add(category = new Category { name = name });
			return category;
		}

		private void Changed() { if (!inBatch) changed = true; }

		private IEnumerable<double> Values(int axis) => categories.SelectMany(c => axis == 0 ? c.xs : c.ys);
		private double DataMin(int axis) => Values(axis).DefaultIfEmpty(0).Min();
		private double DataMax(int axis) => Values(axis).DefaultIfEmpty(0).Max();

		public double HorizontalViewOrigin => DataMin(0);
		public double HorizontalViewSize { get => horizontalViewSize ?? DataMax(0) - DataMin(0); set => horizontalViewSize = value; }
		public double VerticalViewOrigin => DataMin(1);
		public double VerticalViewSize { get => verticalViewSize ?? DataMax(1) - DataMin(1); set => verticalViewSize = value; }

		public void StartBatch() => inBatch = true;

		public void EndBatch() {
			inBatch = false;
			changed = true;
		}

		public void ClearCategory(string category) {
			var c = Get(category);
			c.xs.Clear();
			c.ys.Clear();
			Changed();
		}

		public void AddPointToCategory(string category, double x, double y) {
			var c = Get(category);
			c.xs.Add(x);
			c.ys.Add(y);
			Changed();
		}

		/// <summary>The largest value on an axis (0 horizontal, 1 vertical): of the data, or else of the view.</summary>
		public double GetMaxValue(int axis, bool dataValue) =>
			dataValue ? DataMax(axis) : axis == 0 ? HorizontalViewOrigin + HorizontalViewSize : VerticalViewOrigin + VerticalViewSize;
	}

	public abstract class AnyChart : MonoBehaviour {
		public UnityEvent OnRedraw = new UnityEvent();
	}

	public abstract class GraphChartBase : AnyChart {
		[SerializeField] private GraphData data = new GraphData();

		public GraphData DataSource => data;

		private void Update() {
			if (!data.changed) return;
			data.changed = false;
			OnRedraw.Invoke();
		}

		/// <summary>Places assignTo over the part of the chart's rect that shows the data rectangle; false when the view
		/// is empty.</summary>
		public bool RectToCanvas(RectTransform assignTo, DoubleRect rect) {
			double width = data.HorizontalViewSize, height = data.VerticalViewSize;
			if (width == 0 || height == 0) return false;
			var area = ((RectTransform)transform).rect;
			float x = area.xMin + (float)((rect.x - data.HorizontalViewOrigin) / width) * area.width;
			float y = area.yMin + (float)((rect.y - data.VerticalViewOrigin) / height) * area.height;
			var size = new Vector2((float)(rect.width / width) * area.width, (float)(rect.height / height) * area.height);
			assignTo.position = transform.TransformPoint(new Vector3(x + assignTo.pivot.x * size.x, y + assignTo.pivot.y * size.y, 0));
			assignTo.sizeDelta = size;
			return true;
		}
	}

	public class GraphChart : GraphChartBase { }
}
