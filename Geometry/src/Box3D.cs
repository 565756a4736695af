/*
 * Keeps a vector whose Z component acts as a running distance threshold, plus the point recorded
 * when that threshold last changed. TryAdvance is the one path that updates both; TryAdvanceWithin
 * and Contains first test the point through Position3D and only then call it. Intersects compares
 * the stored Z with depths taken from a face's bounds.
 */
using System;
using System.Drawing;
using System.Security;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class Box3D
	{
		private Vector3D vector;

		private Position3D hit;

		public double ReadX() {
			return vector.X;
		}

		public double ReadY() {
			return vector.Y;
		}

		public void WriteX(double value) {
			this.vector.Z = value;
		}

		public Vector3D GetVector() {
			return vector;
		}

		public Box3D() {
		}

		public Box3D(double x, double y, double z) {
			vector = new Vector3D(x, y, z);
		}

		public bool Intersects(MeshFace face) {
			double depth = vector.Z;
			Rect3D start = face.Bounds3D;
			double low = MeshBuilder.GetDepth(ref start, 202, 188);
			Rect3D extent = face.Bounds3D;
			// The comparison is strict, so a Z exactly equal to the summed depth returns false.
			if (depth < low + StateChangedEventArgs.GetDepth(ref extent, 59, 41))
				return true;
			return false;
		}

		public bool TryAdvance(double distance, Position3D point) {
			// Rejects a distance below the stored Z, and NaN too because the negated comparison
			// fails for it. With Z=3, distance 2 returns false, while 3 or 5 becomes the new Z.
			if (!(distance >= this.vector.Z))
				return false;
			this.vector.Z = distance;
			// Copies the point's components, so later changes to the caller's instance leave the
			// recorded hit unchanged.
			this.hit = new Position3D(point);
			return true;
		}

		public bool TryAdvanceWithin(double distance, Position3D point, Vector3D first, Vector3D second) {
			if (!point.IsWithin(first, second))
				return false;
			return TryAdvance(distance, point);
		}

		public bool Contains(double distance, Position3D point, MeshFace face) {
			if (!point.Overlaps(face))
				return false;
			return TryAdvance(distance, point);
		}

		public override string ToString() {
			return CylinderMeshBuilder.FormatText(StringDecoder.DecodeString2(673209553), vector, 357, 315);
		}

		[SecuritySafeCritical]
		static Box3D() {
			Bootstrap.Initialize();
		}

		internal static int GetBottom(ref Rectangle rectangle, int key1, int key2) {
			return rectangle.Bottom;
		}
	}
}
