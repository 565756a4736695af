using System;
using System.Collections.Generic;

namespace Geometry
{
	/// <summary>
	/// The members the layout's pieces and its controller call under their own names.
	/// </summary>
	public partial class LayoutState
	{
		/// <summary>
		/// The number of shapes read so far while a layout is loaded; arranging reports its
		/// progress against it.
		/// </summary>
		private int ShapeCount;

		private int shapeCount { get { return ShapeCount; } }

		/// <summary>
		/// The name of the file the layout was loaded from.
		/// </summary>
		private string fileName;

		public void ႣႷ(string name)
		{
			fileName = name;
		}

		public string GetFileName()
		{
			return fileName;
		}

		// Edit brackets

		public void BeginEdit()
		{
			BeginUpdate();
		}

		public void EndEdit()
		{
			EndUpdate();
		}

		protected void Zoom()
		{
			BeginUpdate();
		}

		protected void OnChanging()
		{
			EndUpdate();
		}

		protected void Settings()
		{
			OnChanged();
		}

		/// <summary>
		/// Marks the layout changed before an edit that the undo history records.
		/// </summary>
		public void SaveUndoState()
		{
			SetModified(true);
		}

		public void SnapshotState()
		{
			SaveUndoState();
		}

		public void PrepareSnapshot()
		{
			SaveUndoState();
		}

		private void PrepareCopies()
		{
			SaveUndoState();
		}

		private void PrepareRemoval()
		{
			SaveUndoState();
		}

		private void CancelTool()
		{
			CancelOperation();
		}

		private void RaiseMoved()
		{
			OnChanged();
		}

		private void RaiseColorChanged(ColorChangedArgs args)
		{
			ReportProgress(args);
		}

		/// <summary>
		/// A shape changed by an edit is drawn again.
		/// </summary>
		private void UpdateNode(Shape2 shape)
		{
			shape.Invalidate();
		}

		// Shapes

		/// <summary>
		/// Adds the shape to the current group.
		/// </summary>
		public void AddElement(Shape2 shape)
		{
			AddShapes(new List<Shape2> { shape });
		}

		public void RemoveElements(List<Shape2> shapes)
		{
			DeleteShapes(shapes);
		}

		/// <summary>
		/// The shapes become the selection.
		/// </summary>
		private void SetItems(List<Shape2> shapes)
		{
			ႣႰ(shapes);
		}

		/// <summary>
		/// Adds the points to the path as line segments, one between each point and the next.
		/// </summary>
		private SegmentPath AppendPoints(List<SegmentPath> paths, SegmentPath path, PointList points, ElementGroup renderer)
		{
			for (int i = 0; i < points.Count - 1; i++)
			{
				path = this.AppendSegment(paths, path, new Arc2(points[i], points[i + 1], renderer));
			}
			return path;
		}

		// Selection

		public bool HasSelection()
		{
			return io.Count > 0;
		}

		/// <summary>
		/// Adds a shape to the selection; UpdateSelection tells the listeners once all changes are
		/// made.
		/// </summary>
		public void AddToSelection(Shape2 shape)
		{
			if (!io.Contains(shape))
				io.Add(shape);
		}

		public void RemoveFromSelection(Shape2 shape)
		{
			io.Remove(shape);
		}

		public void UpdateSelection()
		{
			OnSelectionChanged();
		}

		public void Deselect(Shape2 shape)
		{
			io.Remove(shape);
			OnSelectionChanged();
		}

		/// <summary>
		/// Ctrl+A: every visible shape is selected.
		/// </summary>
		public void ShowAll()
		{
			SelectAll();
		}

		/// <summary>
		/// The controller showing the layout; its view's state is saved with the layout.
		/// </summary>
		private CanvasController ViewHost;

		public void ႨႨ(CanvasController host)
		{
			ViewHost = host;
		}

		public CanvasController GetController()
		{
			return ViewHost;
		}

		public void RotateShapes(List<Shape2> shapes, System.Windows.Media.Media3D.Point3D center, double angle)
		{
			RotateItems(shapes, center, angle);
		}

		/// <summary>
		/// The selected shapes become one composite.
		/// </summary>
		public void Group()
		{
			GetRootElement();
		}

		/// <summary>
		/// The selected composites are broken up into their shapes.
		/// </summary>
		public void Ungroup()
		{
			GetElements();
		}

		public ElementGroup CreateLayer(string name)
		{
			return CreateGroup(name);
		}

		public void ActivateLayer(ElementGroup group)
		{
			SetActiveLayer(group);
		}
	}
}
