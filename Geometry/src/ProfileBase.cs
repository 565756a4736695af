/*
 * Tests whether a cutter profile centred at a box's XY position touches a mesh triangle, and if it
 * does, lets the box take a new contact level. StepCandidate rejects faces with a 2D bounds check.
 * It then tries a plane contact in TraceSegment. Only if that fails and the box still intersects
 * the face does it try a vertex test and then an edge test. Derived classes shape the profile
 * through ComputeOffset and SolveRoots.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry {
	public partial class ProfileBase {

		protected double Diameter;
		protected double Radius;
		protected double Height;

		protected double OffsetX;
		protected double OffsetY;

		protected double Spacing;
		protected double OuterSize;
		protected double InnerSize;

		protected double Tolerance;
		protected double Clearance;
		protected double Margin;

		public ProfileBase(double radius, double spacing) {
			Diameter = radius * 2.0;
			Radius = radius;
			Height = radius;

			OffsetX = 0.0;
			OffsetY = 0.0;

			// These add 10 percent: with radius 5, OuterSize is 11 and InnerSize is 5.5.
			OuterSize = Diameter + Diameter * 0.1;
			InnerSize = Radius + Radius * 0.1;
		}

		public virtual bool StepCandidate(ref Box3D box, MeshFace face) {
			// Square of side Diameter centred on the box; a face is skipped only if this square
			// and the face's 2D bounds neither overlap nor contain one another.
			Rect area = new Rect(box.ReadX() - Radius, box.ReadY() - Radius, Diameter, Diameter);
			if (!area.Contains(face.Bounds2D) && !area.IntersectsWith(face.Bounds2D)) {
				Rect bounds = face.Bounds2D;
				if (!bounds.Contains(area)) {
					return false;
				}
			}

			// The result is true if any test that ran succeeded; the edge test needs
			// box.Intersects to hold again after the vertex test.
			bool traced = false, projected = false, wound = false;
			traced = this.TraceSegment(ref box, face);
			if (box.Intersects(face) && !traced) {
				projected = this.ValidateProjection(ref box, face);
				if (box.Intersects(face)) {
					wound = this.ValidateWinding(ref box, face);
				}
			}

			if (traced || projected) {
				return true;
			}
			return wound;
		}

		public virtual double ComputeOffset(double distance) {
			return -1.0;
		}

		public virtual double ComputeRadius(double distance) {
			return -1.0;
		}

		/// <summary>
		/// Every vertex within Radius is offered at its Z minus the profile offset, and none is
		/// skipped after an earlier one is accepted.
		/// </summary>
		protected virtual bool ValidateProjection(ref Box3D box, MeshFace face) {
			bool result = false;
			for (int i = 0; i < 3; i++) {
				Vector3D vertex = (Vector3D)face.PickVertex(i);
				double distance = VectorGeometry.DistanceTo(box.GetVector(), vertex);
				if (distance <= Radius) {
					Position3D position = new Position3D(vertex);
					if (box.TryAdvance(vertex.Z - this.ComputeOffset(distance), position)) {
						result = true;
					}
				}
			}
			return result;
		}

		protected virtual bool TraceSegment(ref Box3D box, MeshFace face) {
			Vector3D normal = face.GetFacingNormal();
			// Faces whose facing normal does not point upward cannot be touched from above.
			if (normal.Z < CurveMath.PointEpsilon) {
				return false;
			}

			// For a horizontal face, the contact lies straight below the box at the face's height.
			if (Math.Abs(normal.X) < CurveMath.PointEpsilon && Math.Abs(normal.Y) < CurveMath.PointEpsilon) {
				double x = box.ReadX();
				double y = box.ReadY();
				Point3D anchor = face.VertexA;
				Position3D flat = new Position3D(x, y, anchor.Z);
				return box.Contains(flat.ReadZ(), flat, face);
			}

			double planeOffset = -Vector3D.DotProduct(normal, (Vector3D)face.VertexA);
			Vector3D direction = new Vector3D(normal.X, normal.Y, 0.0);
			direction = VectorGeometry.Normalized2D(direction);
			// Steps from the box centre toward the face by Height along the normal's horizontal
			// direction, plus OffsetX along the normal.
			Vector3D toolOffset = Height * direction + OffsetX * normal;

			Position3D contact = new Position3D(box.GetVector() - toolOffset);
			contact.WriteX(1.0 / normal.Z * (-planeOffset - normal.X * contact.ReadX() - normal.Y * contact.ReadY()));

			double level = contact.ReadZ() + toolOffset.Z - OffsetY;
			return box.Contains(level, contact, face);
		}

		protected virtual bool ValidateWinding(ref Box3D box, MeshFace face) {
			bool result = false;
			for (int i = 0; i < 3; i++) {
				int startIndex = i;
				int endIndex = (i + 1) % 3;

				Vector3D start = (Vector3D)face.PickVertex(startIndex);
				Vector3D end = (Vector3D)face.PickVertex(endIndex);

				// Edges that are vertical in XY have no horizontal direction, so they are skipped.
				if (Math.Abs(start.X - end.X) > CurveMath.PointEpsilon || Math.Abs(start.Y - end.Y) > CurveMath.PointEpsilon) {
					// The TriangleArea2D value stands for the distance to the edge and must not
					// exceed Radius.
					double distance = VectorGeometry.TriangleArea2D(box.GetVector(), start, end);
					if (distance <= Radius && this.TestCollision(box, start, end, distance)) {
						result = true;
					}
				}
			}
			return result;
		}

		protected bool TestCollision(Box3D box, Vector3D start, Vector3D end, double distance) {
			Vector3D edge = end - start;
			Vector3D direction = new Vector3D(edge.X, edge.Y, 0.0);
			direction = VectorGeometry.Normalized2D(direction);

			Vector3D closest = VectorGeometry.LineIntersection2D(box.GetVector(), start, end);
			// The endpoints are put in edge-local form: X runs along the edge from the closest
			// point, Y is the distance, and Z is kept as it is.
			Vector3D first = new Vector3D(VectorGeometry.Dot(start - closest, direction), distance, start.Z);
			Vector3D second = new Vector3D(VectorGeometry.Dot(end - closest, direction), distance, end.Z);

			double[] roots = this.SolveRoots(first, second);
			Position3D position = new Position3D(closest + roots[0] * direction);
			position.SetVector(VectorGeometry.ClipToPlane(position.GetVector(), start, end));

			return box.TryAdvanceWithin(roots[1], position, start, end);
		}

		protected virtual double[] SolveRoots(Vector3D first, Vector3D second) {
			double[] roots = new double[2];
			return roots;
		}
	}
}
