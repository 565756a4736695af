/*
 * A profile of fixed Radius. Vertex contacts use zero offset, and edge contacts come from the
 * points where a circle of that radius meets the edge.
 */
using System;
using System.Windows.Media.Media3D;

namespace Geometry {
	public class SlopedProfile : ProfileBase {

		public SlopedProfile(double radius, double spacing) : base(radius, spacing) {
			// The base constructor does not store spacing, so it is set here.
			this.Spacing = spacing;
			this.Height = radius;
			this.OffsetX = 0.0;
			this.OffsetY = 0.0;
		}

		protected override double[] SolveRoots(Vector3D first, Vector3D second) {
			// ValidateWinding passes a distance no larger than Radius, so this root is real;
			// radius 5 and distance 3 give a half-chord of 4.
			double halfChord = Math.Sqrt(this.Radius * this.Radius - first.Y * first.Y);

			Vector3D right = new Vector3D(halfChord, first.Y, 0.0);
			Vector3D left = new Vector3D(-halfChord, first.Y, 0.0);

			right = VectorGeometry.ClipToPlane(right, first, second);
			left = VectorGeometry.ClipToPlane(left, first, second);

			double x;
			double z;
			// The higher of the two points clipped onto the edge decides the contact.
			if (right.Z > left.Z) {
				x = right.X;
				z = right.Z;
			}
			else {
				x = left.X;
				z = left.Z;
			}

			double[] roots = new double[2];
			roots[0] = x;
			roots[1] = z;
			return roots;
		}

		public override double ComputeOffset(double distance) {
			// A vertex within Radius gets zero offset, so the level offered is the vertex Z.
			if (distance > this.Radius) {
				return -1.0;
			}
			return 0.0;
		}

		public override double ComputeRadius(double distance) {
			return this.Radius;
		}

		internal static void AttachWorkHandler(System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventHandler handler, int key1, int key2)
		{
			// The handler runs on a background thread once RunWorkerAsync is called.
			worker.DoWork += handler;
		}

		internal static void SetContentType(System.Net.HttpWebRequest request, string value, int key1, int key2)
		{
			request.ContentType = value;
		}
	}
}
