/*
 * Places a cylinder mesh along the segment from origin to the point held in axis. Setting either
 * end recomputes angle. ReleaseBuffers writes the orientation into the faces by rotating,
 * mirroring Z and translating, while DrawBuffers leaves the faces as they are and pushes a
 * translation and rotation onto the layout's transform stack around a SetSlotTopology call.
 */
using System;
using System.Windows.Media;

using System.Security;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using PririTra.Script;

using SlimDX.Direct3D9;
using SlimDX;


namespace Geometry
{
	public partial class SegmentTransform : CylinderMeshBuilder
	{
		private Point3D origin;
		/// <summary>
		/// Used as a second point, not a direction: the segment direction is axis minus origin.
		/// </summary>
		private Vector3D axis;
		/// <summary>
		/// Radians from 0 to pi, kept in step with origin and axis by UpdateAngle.
		/// </summary>
		private double angle;

		public Point3D GetFaces()
		{
			return this.origin;
		}
		public void SetOrigin(Point3D origin)
		{
			this.origin = origin;
			this.UpdateAngle();
		}
		public Vector3D GetAxis()
		{
			return axis;
		}
		public void SetAxis(Vector3D axis)
		{
			this.axis = axis;
			this.UpdateAngle();
		}
		public SegmentTransform(GeometryManager manager) : base(manager)
		{
			axis = default(Vector3D);
			this.origin = default(Point3D);
		}
		private void UpdateAngle()
		{
			Vector3D reference = default(Vector3D);
			Vector3D direction = default(Vector3D);
			reference = new Vector3D(0.0, 0.0, -1.0);
			direction = new Vector3D(axis.X - this.origin.X, axis.Y - this.origin.Y, axis.Z - this.origin.Z);
			direction.Normalize();
			// Both vectors are unit length, so the dot product is the cosine; a segment along -Z
			// gives 0 and one along +Z gives pi.
			angle = Math.Acos(Vector3D.DotProduct(reference, direction));
		}
		public void ReleaseBuffers()
		{
			Vector3D reference = default(Vector3D);
			Vector3D direction = default(Vector3D);
			Vector3D rotationAxis = default(Vector3D);
			Matrix3D matrix = default(Matrix3D);
			GeometryBuffer2 face = default(GeometryBuffer2);
			// Uses +Z here while the angle was measured from -Z. If direction lies along Z, the
			// cross product is zero and the X axis, perpendicular to Z, is used instead.
			reference = new Vector3D(0.0, 0.0, 1.0);
			direction = new Vector3D(axis.X - this.origin.X, axis.Y - this.origin.Y, axis.Z - this.origin.Z);
			direction.Normalize();
			rotationAxis = Vector3D.CrossProduct(reference, direction);
			if (rotationAxis.LengthSquared == 0.0)
			{
				rotationAxis = new Vector3D(1.0, 0.0, 0.0);
			}
			rotationAxis.Normalize();
			matrix = Matrix3D.Identity;
			// The WPF Quaternion takes degrees, hence the conversion from the stored radians.
			matrix.Rotate(new System.Windows.Media.Media3D.Quaternion(rotationAxis, AngleMath.ToDegrees(angle)));
			this.TransformGeometry(matrix);
			using (List<GeometryBuffer2>.Enumerator enumerator = faces.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					face = enumerator.Current;
					// Only positions are mirrored; normals in Corner4 to Corner6 stay as they are.
					// This comes after the rotation and before the translation, so origin's Z is
					// added unflipped.
					face.Corner1.Z = -face.Corner1.Z;
					face.Corner2.Z = -face.Corner2.Z;
					face.Corner3.Z = -face.Corner3.Z;
				}
			}
			matrix = Matrix3D.Identity;
			matrix.Translate((Vector3D)this.origin);
			this.TransformGeometry(matrix);
		}
		protected override void DrawBuffers()
		{
			Vector3D reference = default(Vector3D);
			Vector3D direction = default(Vector3D);
			Vector3D rotationAxis = default(Vector3D);
			if (effect != null)
			{
				effect.BindTexture(0);
			}
			// This path takes the rotation axis from -Z, the same reference UpdateAngle measured
			// from.
			reference = new Vector3D(0.0, 0.0, -1.0);
			direction = new Vector3D(axis.X - this.origin.X, axis.Y - this.origin.Y, axis.Z - this.origin.Z);
			direction.Normalize();
			rotationAxis = Vector3D.CrossProduct(reference, direction);
			if (rotationAxis.LengthSquared == 0.0)
			{
				rotationAxis = new Vector3D(1.0, 0.0, 0.0);
			}
			rotationAxis.Normalize();
			layout.CurrentCamera().GetZoomLevel();
			layout.PushCurrentTransform();
			layout.PushCurrentTransform();
			// Origin's Z is negated here, unlike the translation in ReleaseBuffers.
			layout.ApplyTranslation((float)this.origin.X, (float)this.origin.Y, (float)(-this.origin.Z));
			layout.ApplyRotation((float)rotationAxis.X, (float)rotationAxis.Y, (float)rotationAxis.Z, (float)angle);
			layout.ApplyWorldTransform();
			device.SetSlotTopology(bufferHandle, layout.TriangleListPrimitive());
			// Each of the two pushes is matched by a RestoreMatrix call, with the world transform
			// applied again between them.
			layout.RestoreMatrix();
			layout.ApplyWorldTransform();
			layout.RestoreMatrix();
			if (effect != null)
			{
				effect.UnbindTexture(0);
			}
		}
	}
}
