/*
 * Models a trajectory profile whose shape comes from a radius, an angle converted to radians as
 * Margin, and a height, from which the constructor derives Spacing, OffsetY and Height.
 * TraceSegment tests a mesh face against a box by solving the face's plane for height at two
 * points and passing each to box.Contains. SolveRoots returns an [x, z] pair, picking one of two
 * formulas by comparing a slope with a limit, and ComputeOffset and ComputeRadius map a value
 * through Margin.
 */
using System;

namespace Geometry
{
	public class ArcTrajectory : ProfileBase
	{
		public ArcTrajectory(double radius, double angle, double height) : base(radius, height)
		{
			Margin = CurveMath.ToRadians(angle);
			Spacing = height + radius / AlternateItemSet.ApplyMathFunction(Margin, 266, 342);
			OffsetY = radius / AlternateItemSet.ApplyMathFunction(Margin, 179, 239);
			Height = radius;
			OffsetX = 0;
		}

		/// <summary>
		/// Faces whose normal Z is below CurveMath.Tolerance are rejected at once; this also keeps
		/// the later division by normalZ away from zero.
		/// </summary>
		protected override bool TraceSegment(ref Box3D box, MeshFace face)
		{
			bool hit = false;
			System.Windows.Media.Media3D.Vector3D normal = face.GetFacingNormal();
			if (ParticleSystem.GetZ(ref normal, 495, 409) < CurveMath.Tolerance)
			{
				return false;
			}
			// A face with normal X and Y both near zero is treated as flat, so one point at the
			// box's X and Y with vertex A's Z is enough.
			if (MeshBuilder.AbsoluteValue(ConvertHelper.GetX(ref normal, 510, 388), 586, 592) < CurveMath.Tolerance && MeshBuilder.AbsoluteValue(RecordListParser.ReadVectorY(ref normal, 882, 803), 567, 557) < CurveMath.Tolerance)
			{
				System.Windows.Media.Media3D.Point3D vertex = face.VertexA;
				Position3D flat = new Position3D(box.ReadX(), box.ReadY(), ArcShape3.ExtractZ(ref vertex, 374, 279));
				return box.Contains(flat.ReadZ(), flat, face);
			}
			// The components are read before the normal is normalized in 2D, so the plane equation
			// keeps the original normal.
			double normalX = ConvertHelper.GetX(ref normal, 510, 388);
			double normalY = RecordListParser.ReadVectorY(ref normal, 656, 705);
			double normalZ = ParticleSystem.GetZ(ref normal, 972, 954);
			// The plane is n·p + planeOffset = 0, chosen so that it passes through vertex A.
			double planeOffset = -VectorGeometry.Dot(normal, PointMath.ToVector(face.VertexA));
			normal = VectorGeometry.Normalized2D(normal);
			Position3D rim = new Position3D(FileHelper.Offset(box.GetVector(), ValueConverter.Scale(Radius, normal, 234, 164), 532, 637));
			// The value written is the plane equation solved for height at the rim point's X and
			// Y.
			rim.WriteX(1 / normalZ * (-planeOffset - normalX * rim.ReadX() - normalY * rim.ReadY()));
			double rimLevel = rim.ReadZ() - OffsetY;
			Position3D center = new Position3D(box.ReadX(), box.ReadY(), 0);
			center.WriteX(1 / normalZ * (-planeOffset - normalX * center.ReadX() - normalY * center.ReadY()));
			// Both the center and the rim are tested, and a hit on either is enough.
			if (box.Contains(center.ReadZ(), center, face))
			{
				hit = true;
			}
			if (box.Contains(rimLevel, rim, face))
			{
				hit = true;
			}
			return hit;
		}

		protected override double[] SolveRoots(System.Windows.Media.Media3D.Vector3D start, System.Windows.Media.Media3D.Vector3D end)
		{
			double y = RecordListParser.ReadVectorY(ref start, 177, 224);
			double slope = (ParticleSystem.GetZ(ref end, 679, 721) - ParticleSystem.GetZ(ref start, 871, 785)) / (ConvertHelper.GetX(ref end, 407, 493) - ConvertHelper.GetX(ref start, 358, 284));
			double halfChord = ScriptPlotter.CosOrSqrt(Radius * Radius - RecordListParser.ReadVectorY(ref start, 721, 640) * RecordListParser.ReadVectorY(ref start, 999, 950), 776, 869);
			double limit = OffsetY / Radius * halfChord / ScriptPlotter.CosOrSqrt(halfChord * halfChord + y * y, 987, 950);
			bool onCone = MeshBuilder.AbsoluteValue(slope, 43, 49) <= MeshBuilder.AbsoluteValue(limit, 454, 476);
			double x;
			if (onCone)
			{
				// The denominator reaches zero when OffsetY equals Radius times |slope|.
				x = TreeEditorView.SignOf(slope, 604, 635) * ScriptPlotter.CosOrSqrt(Radius * Radius * (slope * slope) * (y * y) / (OffsetY * OffsetY - Radius * Radius * (slope * slope)), 878, 771);
			}
			else
			{
				x = TreeEditorView.SignOf(slope, 540, 571) * halfChord;
			}
			System.Windows.Media.Media3D.Vector3D contact = new System.Windows.Media.Media3D.Vector3D(x, y, 0);
			contact = VectorGeometry.ClipToPlane(contact, start, end);
			double z = 0;
			if (onCone)
			{
				// The extra term adds height on the cone; with Radius 5, x 3, y 0 and Margin π/4,
				// it adds (5 − 3) / 1 = 2.
				z = contact.Z - OffsetY + (Radius - Math.Sqrt(x * x + y * y)) / Math.Tan(Margin);
			}
			else
			{
				z = contact.Z - OffsetY;
			}
			// Callers get x at index 0 and z at index 1.
			double[] result = new double[2];
			result[0] = x;
			result[1] = z;
			return result;
		}

		public override double ComputeOffset(double value)
		{
			return value / AlternateItemSet.ApplyMathFunction(Margin, 918, 970);
		}

		public override double ComputeRadius(double value)
		{
			// Only a value strictly below OffsetY is scaled; OffsetY itself and anything above it
			// return Radius.
			if (value < OffsetY)
			{
				return value * AlternateItemSet.ApplyMathFunction(Margin, 571, 615);
			}
			return Radius;
		}
	}
}
