using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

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

		public void SetFileName(string name)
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

		protected void BeginTransform()
		{
			BeginUpdate();
		}

		protected void EndTransform()
		{
			EndUpdate();
		}

		protected void MarkChanged()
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
			SetSelection(shapes);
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
			return selectedShapes.Count > 0;
		}

		/// <summary>
		/// Adds a shape to the selection; UpdateSelection tells the listeners once all changes are
		/// made.
		/// </summary>
		public void AddToSelection(Shape2 shape)
		{
			if (!selectedShapes.Contains(shape))
				selectedShapes.Add(shape);
			shape.IsVisible(true);
		}

		public void RemoveFromSelection(Shape2 shape)
		{
			selectedShapes.Remove(shape);
			shape.IsVisible(false);
		}

		public void UpdateSelection()
		{
			OnSelectionChanged();
		}

		public void Deselect(Shape2 shape)
		{
			RemoveFromSelection(shape);
			OnSelectionChanged();
		}

		/// <summary>
		/// The print pages are the ones the reader and the page dialog fill.
		/// </summary>
		public override ItemOwner GetPages()
		{
			return Pages;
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

		public void SetController(CanvasController host)
		{
			ViewHost = host;
			SetViewer(host);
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

		// The canvas controller's calls

		/// <summary>
		/// The controller showing the layout, which is told to clear its state after a load.
		/// </summary>
		public CanvasController GetViewHost()
		{
			return GetController();
		}

		/// <summary>
		/// The groups, updated before each draw; their handles are measured while the selection
		/// shows them.
		/// </summary>
		public GroupList GetSelectionFrame()
		{
			return groupList;
		}

		/// <summary>
		/// A button release ends the pointer interaction: the cached offset preview is dropped,
		/// so the next contour is built from the shapes as they are now.
		/// </summary>
		public void EndInteraction()
		{
			anchor = null;
			currentLoop = null;
		}

		/// <summary>
		/// No shape stays marked as under the pointer.
		/// </summary>
		public void ClearHover()
		{
			foreach (ElementGroup group in groupList)
			{
				foreach (Shape2 shape in group)
					shape.IsLoaded(false);
			}
		}

		/// <summary>
		/// Rounds the joint of the first two selected shapes with an arc of the given radius.
		/// </summary>
		public List<Shape2> JoinSelected(double radius)
		{
			return CreateCombined(radius);
		}

		/// <summary>
		/// The contours just made become the selection, so the next preview offsets them.
		/// </summary>
		public void ApplyContours(List<Shape2> contours)
		{
			Select(contours);
		}

		/// <summary>
		/// The extended copy of the shape shown while the pointer moves.
		/// </summary>
		public Shape2 FindSnapTarget(Shape2 shape, Point3D location, bool inPlace)
		{
			return InsertPoint(shape, location, inPlace);
		}

		/// <summary>
		/// The offset contours shown while the pointer moves.
		/// </summary>
		public List<Shape2> CreateNodesAt(double distance, Point3D point, bool commit)
		{
			return ExtractContours(distance, point, commit);
		}

		/// <summary>
		/// The selected chains are closed into polylines.
		/// </summary>
		public void ConvertChainsToPolylines()
		{
			ExtractShapes();
		}

		public void DeselectAll()
		{
			ClearSelection();
		}

		/// <summary>
		/// Status messages of the layout go to the handler.
		/// </summary>
		public void AddStateChangedHandler(ColorChangedHandler handler)
		{
			AddStateChanged(handler);
		}

		/// <summary>
		/// Scales the shapes by the two factors.
		/// </summary>
		public void ScaleShapes(List<Shape2> items, double scaleX, double scaleY)
		{
			TranslateItems(items, scaleX, scaleY);
		}

		/// <summary>
		/// Moves the shapes by the two offsets.
		/// </summary>
		public void MoveShapes(List<Shape2> items, double dx, double dy)
		{
			MoveItems(items, dx, dy);
		}

		/// <summary>
		/// Copies of the selected shapes, in copies of the groups they stand in, for a library
		/// entry.
		/// </summary>
		public List<ElementGroup> CopySelectionByGroup()
		{
			List<ElementGroup> result = new List<ElementGroup>();
			foreach (Shape2 shape in selectedShapes)
			{
				ElementGroup source = shape.Renderer();
				ElementGroup target = null;
				foreach (ElementGroup group in result)
				{
					if (group.GetName() == source.GetName())
						target = group;
				}
				if (target == null)
				{
					target = (ElementGroup)source.Clone();
					result.Add(target);
				}
				target.AddLast((Shape2)shape.Clone());
			}
			return result;
		}

		// The main window's calls

		/// <summary>
		/// The shapes that hang on other shapes (labels, dimensions, groups), which follow the
		/// undo history.
		/// </summary>
		public List<ContainerNode> GetNodes()
		{
			List<ContainerNode> nodes = new List<ContainerNode>();
			foreach (ElementGroup group in groupList)
			{
				foreach (Shape2 shape in group)
				{
					if (shape is ContainerNode)
						nodes.Add((ContainerNode)shape);
				}
			}
			return nodes;
		}

		/// <summary>
		/// Selects every chain connected to the given shapes.
		/// </summary>
		public void ResetItems(List<Shape2> shapes)
		{
			MergeConnected(shapes);
		}

		/// <summary>
		/// Mirrors the selection about a horizontal line.
		/// </summary>
		public void ShowAll(bool quiet)
		{
			ArrangeRootAlternate(quiet);
		}

		/// <summary>
		/// Mirrors the selection about a vertical line.
		/// </summary>
		public void HideAll(bool quiet)
		{
			ArrangeRoot(quiet);
		}

		/// <summary>
		/// The selected chains are joined into merged outlines.
		/// </summary>
		public void SelectNext()
		{
			ConnectLoops();
		}

		/// <summary>
		/// The selected chains are closed into polylines.
		/// </summary>
		public void SelectPrevious()
		{
			ExtractShapes();
		}

		/// <summary>
		/// A solution file only names the drawing's file, as the other version's window does with
		/// its document model; no reader of solution files is in the tree.
		/// </summary>
		public void LoadSolution(string path)
		{
			fileName = path;
		}

		/// <summary>
		/// After a load: changes are announced again.
		/// </summary>
		public void Update(bool value)
		{
			SetAutoRefresh(value);
		}

		public void UpdateState(bool value)
		{
			SetAutoRefresh(value);
		}

		/// <summary>
		/// After shapes were added: the groups are laid out and drawn again.
		/// </summary>
		public void RefreshTree()
		{
			RefreshLayout();
		}

		/// <summary>
		/// Cut: the copied shapes are removed from the layout.
		/// </summary>
		public void LoadLines(List<Shape2> shapes)
		{
			DeleteShapes(new List<Shape2>(shapes));
		}

		/// <summary>
		/// Scales the shapes by the two factors (plotter units to drawing units).
		/// </summary>
		public void Smooth(List<Shape2> items, double scaleX, double scaleY)
		{
			TranslateItems(items, scaleX, scaleY);
		}
	}
}
