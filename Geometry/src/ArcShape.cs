/*
 * Builds a background grid of lines that covers whatever the current camera shows. Each state
 * change re-reads the camera's view corners, moves the single stored point to the view's
 * bottom-left corner and recomputes width and height from those corners. When the width, height
 * and scale are all positive, it then uploads a fresh vertex buffer of evenly spaced vertical and
 * horizontal lines. WriteScale marks the grid dirty, so the next visible update rebuilds it before
 * drawing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class ArcShape : ViewBase2
	{
		#region variables

		private double width;
		private double height;

		/// <summary>
		/// Distance between neighbouring grid lines, in the camera's view units; zero or less makes
		/// OnStateChanged upload no grid.
		/// </summary>
		private double scale;

		private bool isDirty;

		#endregion

		#region Object

		public double ReadScale() { return scale; }
		public void WriteScale(double value) { scale = value; isDirty = true; }

		/// <summary>
		/// The width and height given here are replaced by the camera's view size during the
		/// OnStateChanged call below, and origin is likewise overwritten with the view's
		/// bottom-left corner.
		/// </summary>
		public ArcShape(Point3D origin, double width, double height, double scale, GeometryManager manager)
			: base(manager)
		{
			this.width = width;
			this.height = height;

			Tint = Color.FromRgb(220, 220, 220);

			this.scale = scale;
			IsLocked = true;
			AddPoint(origin);
			OnStateChanged();
		}

		#endregion

		#region part_overrides

		protected override void OnStateChanged()
		{
			base.OnStateChanged();

			Context.ReleaseSegment(Resources);

			Point3D corner1 = Context.Device().CurrentCamera().GetViewTopLeft();
			Point3D corner2 = Context.Device().CurrentCamera().GetViewBottomRight();

			// Point 0 takes the top-left's X and the bottom-right's Y; BuildGrid measures all its
			// loop limits from this point.
			Points[0] = new Point3D(corner1.X, corner2.Y, 0);

			width = Math.Abs(corner1.X - corner2.X);
			height = Math.Abs(corner1.Y - corner2.Y);

			// A degenerate camera can yield NaN or infinite extents, so the device's view size is
			// used instead and the size checks below still see a real number.
			if (double.IsNaN(width) || double.IsInfinity(width))
			{
				width = Context.Device().GetViewWidth();
			}

			if (double.IsNaN(height) || double.IsInfinity(height))
			{
				height = Context.Device().GetViewHeight();
			}

			if (!Resources.HasNoVertices())
			{
				Context.ReleaseSegment(Resources);
				Resources.ClearCount();
			}

			if (Resources.HasNoVertices() && width > 0 && height > 0 && scale > 0)
			{
				double spacing = scale;

				ColoredVertex[] vertices = BuildGrid(spacing);

				// A new segment sized to the exact vertex count replaces the released one each
				// time, because the number of lines changes with the view and the spacing.
				Resources = Context.CreateVertexSegment(vertices.Length, Context.Device().WriteOnlyUsage(), true);
				Context.UploadData(Resources, vertices);
			}
		}

		#endregion

		#region own

		/// <summary>
		/// Emits two vertices per line: vertical lines run between the two view corners' Y values,
		/// and horizontal lines between their X values. Each axis has one loop stepping down from a
		/// small positive start until it passes the stored point, and one stepping up from zero
		/// until it passes the point plus the extent. With spacing 10 and point X at -25, the first
		/// loop emits X = 10, 0, -10, -20, -30 and stops.
		/// </summary>
		private ColoredVertex[] BuildGrid(double spacing)
		{
			Point3D corner1 = Context.Device().CurrentCamera().GetViewTopLeft();
			Point3D corner2 = Context.Device().CurrentCamera().GetViewBottomRight();

			List<ColoredVertex> vertices = new List<ColoredVertex>();

			double position = 2 * spacing;

			#region first

			while (position > Points.FirstVertex().X)
			{
				position -= spacing;

				vertices.Add(new ColoredVertex(new Point3D(position, corner1.Y, 0), Tint));
				vertices.Add(new ColoredVertex(new Point3D(position, corner2.Y, 0), Tint));
			}

			position = 0;
			while (position < Points.FirstVertex().X + width)
			{
				position += spacing;

				vertices.Add(new ColoredVertex(new Point3D(position, corner1.Y, 0), Tint));
				vertices.Add(new ColoredVertex(new Point3D(position, corner2.Y, 0), Tint));
			}

			#endregion

			#region second

			// Horizontal lines start one spacing lower than the vertical ones, so the first
			// downward step lands on Y = 0.
			position = spacing;
			while (position > Points.FirstVertex().Y)
			{
				position -= spacing;

				vertices.Add(new ColoredVertex(new Point3D(corner1.X, position, 0), Tint));
				vertices.Add(new ColoredVertex(new Point3D(corner2.X, position, 0), Tint));
			}

			position = 0;
			while (position < Points.FirstVertex().Y + height)
			{
				position += spacing;

				vertices.Add(new ColoredVertex(new Point3D(corner1.X, position, 0), Tint));
				vertices.Add(new ColoredVertex(new Point3D(corner2.X, position, 0), Tint));
			}

			#endregion

			return vertices.ToArray();
		}

		#endregion

		#region add_part_overides

		public override void Refresh()
		{
			base.Refresh();

			// Bounds is reset before the grid is rebuilt against the current camera.
			Bounds = PointCloudReader.CreateEmptyRect(972, 913);
			OnStateChanged();
		}

		protected override void OnInvalidated()
		{
		}

		protected override void OnUpdated()
		{
			if (IsVisible)
			{
				// Set by WriteScale, so a new spacing takes effect on the next visible update.
				if (isDirty)
				{
					OnStateChanged();
				}
				Context.SetTopology(Resources, Context.Device().LineStripPrimitive());
			}
		}

		#endregion

		/// <summary>
		/// Shows the message in a standard WPF message box and returns the button the user chose.
		/// </summary>
		internal static MessageBoxResult ShowMessage(string message, int key1, int key2)
		{
			return MessageBox.Show(message);
		}
	}
}
