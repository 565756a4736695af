/*
 * Draws a filled rectangle with a differently coloured outline from one nine-vertex buffer,
 * anchored at the single stored point and sized by width and height. The setters only record the
 * new value and set isDirty; the next OnUpdated or OnResize writes the new vertices into the
 * existing buffer before drawing. OnStateChanged instead releases and recreates the buffer, and
 * the constructor relies on it to create the buffer the first time. OnResize draws the same two
 * ranges under a temporary transform built from a delta, the camera origin and the zoom.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class RectangleShape : ViewBase2
	{
		#region Object

		private double width;
		private double height;

		public void WriteWidth(double value) { width = value; isDirty = true; }
		public void WriteHeight(double value) { height = value; isDirty = true; }
		/// <summary>
		/// Clearing first keeps the origin as the only point, and BuildVertices measures every
		/// vertex from it.
		/// </summary>
		public void WriteOrigin(Point3D value) { Points.Clear(); Points.Add(value); isDirty = true; }

		private bool isDirty;

		public RectangleShape(GeometryManager manager)
			: base(manager)
		{
			// Default size used until WriteWidth or WriteHeight is called.
			width = 297;
			height = 210;

			Tint = ValueChangedEventArgs.MapColor(899, 992);

			IsLocked = true;
			AddPoint(new Point3D(0, 0, 0));
			OnStateChanged();
		}

		#endregion

		#region part_overrides

		protected override void OnStateChanged()
		{
			Points.FirstVertex();
			Context.ReleaseSegment(Resources);
			// Nine vertices: four for the fill and five for the closed outline built by
			// BuildVertices.
			Resources = Context.CreateVertexSegment(9, Context.Device().WriteOnlyUsage(), true);

			Context.UploadData(Resources, BuildVertices());

			isDirty = false;
			base.OnStateChanged();
		}

		public override void Refresh()
		{
			base.Refresh();
			Bounds = PointCloudReader.CreateEmptyRect(314, 359);
		}

		protected override void OnInvalidated()
		{
		}

		#endregion

		#region own

		/// <summary>
		/// Unlike OnStateChanged, this keeps the existing segment and writes new data into it,
		/// which works because the vertex count is fixed at nine.
		/// </summary>
		private void UpdateVertices()
		{
			Context.UploadNonEmpty(Resources, BuildVertices());

			isDirty = false;
		}

		private ColoredVertex[] BuildVertices()
		{
			Color frameColor = ColorConverter.ColorFromTable(910, 1005);

			// Vertices 0 to 3 zigzag through (X, Y+height), (X, Y), (X+width, Y+height) and
			// (X+width, Y), so a triangle strip covers the rectangle with two triangles. Vertices
			// 4 to 8 walk the corners and return to the start, so a line strip closes the frame.
			ColoredVertex[] vertices = new ColoredVertex[9];

			vertices[0] = new ColoredVertex(new Point3D(Points.FirstVertex().X, Points.FirstVertex().Y + height, 0), Tint);

			vertices[1] = new ColoredVertex(new Point3D(Points.FirstVertex().X, Points.FirstVertex().Y, 0), Tint);

			vertices[2] = new ColoredVertex(new Point3D(Points.FirstVertex().X + width, Points.FirstVertex().Y + height, 0), Tint);

			vertices[3] = new ColoredVertex(new Point3D(Points.FirstVertex().X + width, Points.FirstVertex().Y, 0), Tint);

			vertices[4] = new ColoredVertex(new Point3D(Points.FirstVertex().X, Points.FirstVertex().Y, 0), frameColor);
			vertices[5] = new ColoredVertex(new Point3D(Points.FirstVertex().X, Points.FirstVertex().Y + height, 0), frameColor);

			vertices[6] = new ColoredVertex(new Point3D(Points.FirstVertex().X + width, Points.FirstVertex().Y + height, 0), frameColor);

			vertices[7] = new ColoredVertex(new Point3D((Points.FirstVertex().X + width), Points.FirstVertex().Y, 0), frameColor);

			vertices[8] = new ColoredVertex(new Point3D((Points.FirstVertex().X), Points.FirstVertex().Y, 0), frameColor);

			return vertices;
		}

		#endregion

		#region add_part_overides

		protected override void OnUpdated()
		{
			if (IsVisible)
			{
				if (isDirty)
				{
					UpdateVertices();
				}

				// Offset 0 with count 2 matches the two triangles of the fill; offset 4 with count
				// 4 matches the four outline edges through vertices 4 to 8.
				Context.SetOffsetRange(Resources, Context.Device().TriangleStripPrimitive(), 0, 2);
				Context.SetOffsetRange(Resources, Context.Device().LineStripPrimitiveType(), 4, 4);
			}
		}

		protected override void OnResize(double deltaX, double deltaY)
		{
			if (IsVisible)
			{
				if (isDirty)
				{
					UpdateVertices();
				}

				// Only the offset is translated here; the vertices already include the stored
				// origin, which stays the same.
				Point3D corner = new Point3D(0, 0, 0);
				corner.X = corner.X + deltaX;
				corner.Y = corner.Y + deltaY;
				// The current transform is saved so the translation and zoom here affect only
				// these two draws; RestoreTransform below undoes them.
				Context.Device().PushCurrentTransform();
				Context.Device().ResetToIdentity();
				Context.Device().TranslateBy(corner);
				Context.Device().TranslateBy(Context.Device().CurrentCamera().GetViewOrigin());

				// X and Y are scaled by the camera zoom, and Z by 0, which leaves the flat
				// vertices at Z = 0.
				Context.Device().ApplyLocalScale(Context.Device().CurrentCamera().GetZoomLevel(), Context.Device().CurrentCamera().GetZoomLevel(), 0);
				Context.Device().ApplyWorldTransform();
				Context.SetOffsetRange(Resources, Context.Device().TriangleStripPrimitive(), 0, 2);

				Context.SetOffsetRange(Resources, Context.Device().LineStripPrimitiveType(), 4, 4);

				Context.Device().RestoreTransform();
			}
		}

		#endregion
	}
}
