/*
 * Builds a cylinder or cone along the z axis, from z = 0 to z = height. Configure stores the
 * radii, height and capping flag. MarkDirty then samples a unit circle, scales it by the bottom
 * and top radii, and writes triangles straight into Faces. Configure must run first; otherwise the
 * radii and height stay 0 and every corner lands on the origin.
 */
namespace Geometry
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Media.Media3D;
	using SlimDX;

	public class CylinderMeshBuilder : MeshBuilder3
	{
		// Fields
		private double bottomRadius;
		private double topRadius;
		private double height;
		private double segmentCount;
		private double sideCount;
		private bool capped;

		// Methods
		public CylinderMeshBuilder(VertexBufferManager manager) : base(manager)
		{
			// 36 segments gives MarkDirty a 10 degree step.
			this.segmentCount = (this.sideCount = 36);
		}

		public int SegmentCount
		{
			set { this.segmentCount = value; }
		}

		public int SideCount
		{
			set { this.sideCount = value; }
		}

		public override void MarkDirty()
		{
			Point3D point3D;
			double num2;
			List<Point3D> coordList;
			double num;
			Point3D coord2;
			int i;
			double num6;
			GeometryBundle vertex3d;
			int j;
			Point3D coord1;
			int num3;
			GeometryBundle vertex3d2;
			Point3D coord0;
			Vector3 vector;
			Faces.Clear();
			// These lists are emptied but not refilled; this builder keeps its geometry only in
			// Faces.
			Positions.Clear();
			Normals.Clear();
			point3D = new Point3D();
			// A segmentCount of 0 makes the step infinite, so only angle 0 is sampled.
			num2 = 360 / segmentCount;
			coordList = new List<Point3D>();
			for (num = 0d; num< 360d; num += num2 )
			{
				// The radians are rounded to four decimals, so 90 degrees becomes 1.5708.
				num6 = Math.Round((double)((num * 0.017453292519943295d)), 4);
				coordList.Add(new Point3D(Math.Cos(num6), Math.Sin(num6), 0d));
			}
			// Repeating the first point closes the ring: with 36 segments the list holds 37 points
			// and each loop runs 36 times.
			coordList.Add(coordList[0]);
			if (capped)
			{
				i = 0;
				while (i<coordList.Count - 1)
				{
					vertex3d = new GeometryBundle();
					Faces.Add(vertex3d);
					coord0 = coordList[i];
					vertex3d.Corner1 = new Vector3((float)(coord0.X * bottomRadius), (float)(coord0.Y * bottomRadius), 0f);
					vertex3d.Corner4 = new Vector3(0f, 0f, -1f);
					coord1 = coordList[i + 1];
					vertex3d.Corner2 = new Vector3((float)(coord1.X * bottomRadius), (float)(coord1.Y * bottomRadius), 0f);
					vertex3d.Corner5 = new Vector3(0f, 0f, -1f);
					// point3D is the origin, so each cap triangle fans out from the circle's
					// centre.
					coord2 = point3D;
					vertex3d.Corner3 = new Vector3((float)(coord2.X * bottomRadius), (float)(coord2.Y * bottomRadius), 0f);
					vertex3d.Corner6 = new Vector3(0f, 0f, -1f);
					i += 1;
				}
				j = 0;
				while (j<coordList.Count - 1)
				{
					vertex3d2 = new GeometryBundle();
					Faces.Add(vertex3d2);
					coord0 = coordList[j];
					vertex3d2.Corner1 = new Vector3((float)(coord0.X * topRadius), (float)(coord0.Y * topRadius), (float)height);
					vertex3d2.Corner4 = new Vector3(0f, 0f, 1f);
					coord1 = coordList[j + 1];
					vertex3d2.Corner2 = new Vector3((float)(coord1.X * topRadius), (float)(coord1.Y * topRadius), (float)height);
					vertex3d2.Corner5 = new Vector3(0f, 0f, 1f);
					coord2 = point3D;
					vertex3d2.Corner3 = new Vector3((float)(coord2.X * topRadius), (float)(coord2.Y * topRadius), (float)height);
					vertex3d2.Corner6 = new Vector3(0f, 0f, 1f);
					j += 1;
				}
			}
			num3 = 0;
			while (num3<coordList.Count - 1)
			{
				// Each side segment becomes bottom0-bottom1-top1 and top1-top0-bottom0.
				vertex3d2 = new GeometryBundle();
				Faces.Add(vertex3d2);
				coord0 = coordList[num3];
				vertex3d2.Corner1 = new Vector3((float)(coord0.X * bottomRadius), (float)(coord0.Y * bottomRadius), 0f);
				coord1 = coordList[num3 + 1];
				vertex3d2.Corner2 = new Vector3((float)(coord1.X * bottomRadius), (float)(coord1.Y * bottomRadius), 0f);
				vertex3d2.Corner3 = new Vector3((float)(coord1.X * topRadius), (float)(coord1.Y * topRadius), (float)height);
				// All three corners share the one normal from CrossProduct, so each side triangle
				// is flat.
				vector = CrossProduct(vertex3d2.Corner1, vertex3d2.Corner2, vertex3d2.Corner3);
				vertex3d2.Corner4 = (vertex3d2.Corner5 = (vertex3d2.Corner6 = vector));
				vertex3d2 = new GeometryBundle();
				Faces.Add(vertex3d2);
				vertex3d2.Corner1 = new Vector3((float)(coord1.X * topRadius), (float)(coord1.Y * topRadius), (float)height);
				vertex3d2.Corner2 = new Vector3((float)(coord0.X * topRadius), (float)(coord0.Y * topRadius), (float)height);
				vertex3d2.Corner3 = new Vector3((float)(coord0.X * bottomRadius), (float)(coord0.Y * bottomRadius), 0f);
				vector = CrossProduct(vertex3d2.Corner1, vertex3d2.Corner2, vertex3d2.Corner3);
				vertex3d2.Corner4 = (vertex3d2.Corner5 = (vertex3d2.Corner6 = vector));
				num3 += 1;
			}
			base.MarkDirty();
		}

		public void Configure(double bottomRadius, double topRadius, double height, bool capped = true)
		{
			this.bottomRadius = bottomRadius;
			this.topRadius = topRadius;
			this.height = height;
			this.capped = capped;
		}
	}
}
