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
		/// Turns the view's camera onto the whole model.
		/// </summary>
		public void FitView()
		{
			if (Header != null)
			{
				Header.Camera().ApplyBounds(bounds);
			}
		}

		public void SetTitle(string value)
		{
			title = value;
		}

		public string GetTitle()
		{
			return title;
		}

		public Rect3D Ⴄ()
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

		/// <summary>
		/// The view the model is shown in.
		/// </summary>
		private ColorPickerBase viewer;

		public void SetViewer(ColorPickerBase value)
		{
			viewer = value;
		}

		private D3DViewportBase viewport
		{
			get { return Header; }
		}
	}
}
