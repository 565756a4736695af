/*
 * Samples the straight segment between two endpoints into evenly spaced points and uploads them as
 * a colored vertex mesh. SetEndpoints replaces the point list and calls RaiseChanged, which
 * releases the previous mesh, builds vertices through BuildVertices and allocates a new mesh when
 * more than one vertex results. OnBoundsChanged rebuilds when the camera zoom differs from Angle,
 * then sets index data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Point = System.Windows.Media.Media3D.Point3D;

namespace Geometry
{
    public class PathSampler : ChartElement
    {
		double MinDist;
		double Angle;
		List<Point> plist;

		public static int GetColor()
		{
			return 8;
		}

		public Point IsActive()
		{
			return points.First();
		}

		public PathSampler(BufferManager manager) : base(manager)
		{
			Angle = 1.0;
			plist = new List<Point>();
			isSuspended = true;
		}

		public void IsVisible()
		{
			context.ReleaseMesh(resources);
		}

		protected override void RaiseChanged()
		{
			base.RaiseChanged();
			context.ReleaseMesh(resources);
			ColoredVertex[] vertices = BuildVertices();
			// With one vertex or fewer, no new mesh is allocated after the release above.
			if (vertices.Length <= 1)
				return;
			resources = context.AllocateMesh(vertices.Length, context.Device2().VertexFormat(), true);
			context.UploadData<ColoredVertex>(resources, vertices);
		}

		public override void Refresh()
		{
			base.Refresh();
		}

		protected override void OnInvalidated()
		{
		}

		private ColoredVertex[] BuildVertices()
		{
			// Spacing shrinks as zoom grows: GetColor returns 8, so a zoom of 4 gives samples 2
			// units apart.
			MinDist = GetColor() / context.Device2().Camera.Zoom();
			Point begin = points.First();
			plist.Clear();
			double length = Point3DExtensions.Distance3D(begin, points.Last());
			double bearing = Point3DExtensions.Bearing(points.First(), points.Last());
			plist.Add(begin);
			Point p = Point3DExtensions.OffsetByPolar(begin, bearing, MinDist);
			// Steps along the bearing until the distance reaches the segment length, so the end
			// point itself is not added; steps of 2 on a length-5 segment give samples at 0, 2 and
			// 4.
			while (Point3DExtensions.Distance3D(begin, p) < length)
			{
				plist.Add(p);
				p = Point3DExtensions.OffsetByPolar(p, bearing, MinDist);
			}
			// An odd count repeats the last point, so 3 samples become 4.
			if (plist.Count % 2 != 0)
				plist.Add(plist[plist.Count - 1]);
			ColoredVertex[] vertices = new ColoredVertex[plist.Count];
			for (int i = 0; i < plist.Count; i++)
				vertices[i] = new ColoredVertex(plist[i], color);
			return vertices;
		}

		public void SetEndpoints(Point start, Point end)
		{
			points.Clear();
			points.Add(start);
			points.Add(end);
			// isVisible is true when any of the four reads returns nonzero.
			isVisible = ScriptPanel2.ReadPointX(ref start, 585, 620) != 0d
				|| PropertyEditorWindow.ReadPointY(ref start, 769, 817) != 0d
				|| ScriptPanel2.ReadPointX(ref end, 308, 273) != 0d
				|| PropertyEditorWindow.ReadPointY(ref end, 504, 456) != 0d;
			RaiseChanged();
		}

		protected override void OnBoundsChanged()
		{
			// Does nothing until BuildVertices has stored at least two samples.
			if (plist.Count <= 1)
				return;
			if (!ItemEditorWindow.PointsDiffer(points.First(), points.Last(), 667, 751))
				return;
			if (Angle != context.Device2().Camera.Zoom())
				RaiseChanged();
			context.SetIndexData(resources, context.Device2().PrimitiveCount());
		}

		internal static string ReadLabelText(TextBlock label, int first, int second)
		{
			return label.Text;
		}
	}
}
