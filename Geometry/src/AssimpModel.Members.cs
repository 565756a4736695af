using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The members the model's pieces and the main window call under their own names: the
	/// shapes an operation works on (the selection, or every shape when nothing is selected),
	/// the view and the title.
	/// </summary>
	public partial class AssimpModel
	{
		private string title;

		/// <summary>
		/// With nothing selected, operations work on every shape of the model.
		/// </summary>
		private void LoadShapes()
		{
			SelectAll();
		}

		private void BuildShapes()
		{
			LoadShapes();
		}

		/// <summary>
		/// Moves the model so the centre of its box lies at the origin.
		/// </summary>
		private void CenterShape()
		{
			Rect3D box = groups.GetBounds3D();
			if (box.IsEmpty)
			{
				return;
			}
			Vector3D offset = new Vector3D(-(box.X + box.SizeX / 2.0), -(box.Y + box.SizeY / 2.0), -(box.Z + box.SizeZ / 2.0));
			foreach (ElementGroup group in groups)
			{
				foreach (Shape2 shape in group)
				{
					Matrix3D matrix = Matrix3D.Identity;
					matrix.Translate(offset);
					shape.ApplyTransform(matrix);
					shape.Invalidate();
				}
			}
			bounds = groups.GetBounds3D();
		}

		/// <summary>
		/// Marks the model changed before its shapes are moved.
		/// </summary>
		private void PrepareTransform()
		{
			SetModified(true);
		}

		private void UpdateShape()
		{
			Redraw();
		}

		private void updatematrix()
		{
			Redraw();
		}

		/// <summary>
		/// Brings the groups' boxes and the view up to date after an import.
		/// </summary>
		private void ApplyTransforms()
		{
			RefreshLayout();
			bounds = groups.GetBounds3D();
		}

		public D3DViewportBase Viewport()
		{
			return Header;
		}

		/// <summary>
		/// Fits the view to the model, as Load and the import call it once the bounds are rebuilt
		/// (the other version's model calls GetView().ZoomExtents() at that place).
		/// </summary>
		public void FitView()
		{
			GetView().ZoomExtents();
		}

		public void SetTitle(string value)
		{
			title = value;
		}

		public string GetTitle()
		{
			return title;
		}

		public Rect3D GetModelBounds()
		{
			return bounds;
		}

		public void RemoveItem(Shape2 shape)
		{
			DeleteShapes(new List<Shape2> { shape });
		}

		public void RemoveItems(List<Shape2> shapes)
		{
			DeleteShapes(shapes);
		}

		/// <summary>
		/// The shapes an operation started from are selected again.
		/// </summary>
		private void RestoreItems(List<Shape2> shapes)
		{
			Select(shapes);
		}

		private D3DViewportBase viewport
		{
			get { return Header; }
		}
	
		// The menu's calls

		/// <summary>
		/// Moves the model so the lower X and Y corner of its box is at the origin and its top at
		/// Z = 0.
		/// </summary>
		public void ZoomOut()
		{
			SplitFront();
		}

		/// <summary>
		/// Moves the model so the upper corner of its box is at the origin.
		/// </summary>
		public void ZoomIn()
		{
			SplitBack();
		}

		/// <summary>
		/// Moves the model to the origin, centred on its first mesh outline.
		/// </summary>
		public void Pause()
		{
			ApplyOutlineTransform();
		}

		/// <summary>
		/// Contours with several outlines are split into one contour each.
		/// </summary>
		public void Undo()
		{
			SplitFaces();
		}

		/// <summary>
		/// The outlines of the contours are merged.
		/// </summary>
		public void RotateLeft()
		{
			MergeAll();
		}

		/// <summary>
		/// Open contours whose ends meet are joined.
		/// </summary>
		public void RotateRight()
		{
			ResolveAll();
		}

		/// <summary>
		/// Aligns the far Z faces of the selected shapes with the first one.
		/// </summary>
		public void MoveRight()
		{
			LayoutCentered(selection);
		}

		/// <summary>
		/// Aligns the near Z faces of the selected shapes with the first one.
		/// </summary>
		public void MoveLeft()
		{
			ArrangeStacked();
		}

		/// <summary>
		/// Aligns the left edges of the selected shapes with the first one.
		/// </summary>
		public void MoveDown()
		{
			ArrangeAligned();
		}

		/// <summary>
		/// Aligns the right edges of the selected shapes with the first one.
		/// </summary>
		public void MoveUp()
		{
			ArrangeSpaced();
		}

		/// <summary>
		/// Aligns the top edges of the selected shapes with the first one.
		/// </summary>
		public void ResetView()
		{
			ArrangeScaled();
		}

		/// <summary>
		/// Aligns the X centres of the selected shapes with the first one.
		/// </summary>
		public void Play()
		{
			ArrangeInset();
		}

		/// <summary>
		/// Aligns the Z centres of the selected shapes with the first one.
		/// </summary>
		public void Record()
		{
			ArrangeMirrored();
		}

		/// <summary>
		/// Aligns the Y centres of the selected shapes with the first one; the model's button
		/// between Play and Record, where LayoutBase.Stop would only break off an operation.
		/// </summary>
		public new void Stop()
		{
			ArrangeOffset();
		}

		public void SetTransform(Matrix3D matrix)
		{
			TransformChildren(matrix);
		}

		/// <summary>
		/// The contours are sliced at the given depth.
		/// </summary>
		public void ApplyValue(double depth)
		{
			ClipToDepth(depth);
		}

		/// <summary>
		/// Drill operations along the slice outlines, as the array dialog sets them.
		/// </summary>
		public List<Shape2> CreateArray(double z, int count, double diameter, double depth, double radius)
		{
			return CreateSliceRibbons(z, count, diameter, depth, radius);
		}

		/// <summary>
		/// The buffer pool of the view, which new model groups draw from.
		/// </summary>
		public BufferPool GetScene()
		{
			return GetBufferPool();
		}
	}
}
