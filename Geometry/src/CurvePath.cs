/*
 * Lays a straight run of evenly spaced points from the last stored vertex toward the first and
 * uploads them as a point mesh through the owning manager. SetEndpoints replaces the two vertices,
 * sets visibility and calls Invalidate. Invalidate drops the old mesh, rebuilds the points with
 * BuildVertices and creates a new mesh. OnAttached sets a line-strip index range once points exist
 * and the endpoints differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media.Media3D;

namespace Geometry {
	public class CurvePath : ViewElement
	{
		private double stepLength;
		private double scale;
		private List<Point3D> pathPoints;

		public static int Color ()
		{
			return 8;
		}

		public Point3D IsActive ()
		{
			return points.LastVertex ();
		}

		public CurvePath (VertexBufferManager manager)
			: base (manager)
		{
			this.scale = 1.0;
			this.pathPoints = new List <Point3D> ();
			this.dirty = true;
		}

		public void Visible ()
		{
			owner.RemoveMesh (renderer);
		}

		protected override void Invalidate ()
		{
			base.Invalidate ();
			owner.RemoveMesh (renderer);
			ColoredVertex[] vertices = BuildVertices ();
			if (vertices.Length <= 1) {
				return;
			}
			renderer = owner.CreatePointMesh (vertices.Length, owner.Context.WriteOnlyUsage (), true);
			owner.SetVertexData (renderer, vertices);
		}

		public override void Update ()
		{
			base.Update ();
		}

		protected override void OnRefresh ()
		{
		}

		private ColoredVertex[] BuildVertices ()
		{
			// The spacing shrinks as the view's default scale grows; a scale of 2 gives a step of
			// 4.
			this.stepLength = Color () / owner.Context.GetActiveView ().GetDefaultScale ();
			var start = points.LastVertex ();
			pathPoints.Clear ();
			var length = VectorMath.DistanceBetween (start, points.FirstVertex ());
			// Points march from the last vertex back toward the first.
			var direction = VectorMath.BearingTo (points.LastVertex (), points.FirstVertex ());
			pathPoints.Add (start);
			var current = VectorMath.OffsetByAngle (start, direction, stepLength);
			// Points are kept only while they lie strictly inside the distance; with length 10 and
			// step 4 the loop adds 4 and 8, then 12 ends it.
			while (VectorMath.DistanceBetween (start, current) < length) {
				pathPoints.Add (current);
				current = VectorMath.OffsetByAngle (current, direction, stepLength);
			}
			// The count is padded to even by repeating the last point, so three points become
			// four.
			if (pathPoints.Count % 2 != 0) {
				pathPoints.Add (pathPoints [pathPoints.Count - 1]);
			}
			return (from p in pathPoints select new ColoredVertex (p, color)).ToArray ();
		}

		public void SetEndpoints (Point3D start, Point3D end)
		{
			this.points.Clear ();
			this.points.Add (start);
			this.points.Add (end);
			// The path stays visible unless both endpoints give zero for X and for GetY.
			this.visible = start.X != 0.0 || ImageLibrary.GetY (ref start, 958, 1001) != 0.0 || end.X != 0.0 || ImageLibrary.GetY (ref end, 1001, 958) != 0.0;
			Invalidate ();
		}

		protected override void OnAttached ()
		{
			if (pathPoints.Count <= 1) {
				return;
			}
			if (!PathTrace.PointsDiffer (this.points.LastVertex (), this.points.FirstVertex (), 767, 667)) {
				return;
			}
			// The vertices are rebuilt when the stored scale no longer matches the view's.
			if ((this.scale != owner.Context.GetActiveView ().GetDefaultScale ())) {
				Invalidate ();
			}
			owner.SetIndexRange (renderer, owner.Context.LineStripType ());
		}

		internal static double ExtractX (ref Point3D point, int key1, int key2)
		{
			return point.X;
		}

		internal static Keys ExtractKeyCode (KeyEventArgs args, int key1, int key2)
		{
			return args.KeyCode;
		}
	}
}
