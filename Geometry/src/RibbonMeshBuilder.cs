/*
 * Builds a triangle mesh of half a sphere's surface, cut into latitude bands, for the MeshBuilder
 * base. Initialize reads the counts and the scale, so the setters must run first; both counts
 * start at 36 and the scale at zero. Initialize fills matching position and normal lists band by
 * band, turns each quad into two triangles in faces, then calls the base Initialize.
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
	public partial class RibbonMeshBuilder : MeshBuilder
	{
		/// <summary>
		/// Radius: each position is its unit normal times this value, so all vertices sit at the
		/// origin until SetScale is called.
		/// </summary>
		private double scale;
		/// <summary>
		/// Number of latitude bands from y = -1 to y = 1, each spanning pi divided by this count.
		/// </summary>
		private double segmentCount;
		/// <summary>
		/// Longitude divisions of a full turn; only steps from half this count up to it are used,
		/// so longitudes run from pi to 2 pi.
		/// </summary>
		private double stepCount;

		public void SetSegmentCount(int count)
		{
			this.segmentCount = count;
		}
		public void SetStepCount(int count)
		{
			this.stepCount = count;
		}
		public RibbonMeshBuilder(GeometryManager manager) : base(manager)
		{
			this.segmentCount = (this.stepCount = 36.0);
		}
		public override void Initialize()
		{
			List<SlimDX.Vector3> vertexList = default(List<SlimDX.Vector3>);
			List<SlimDX.Vector3> normalList = default(List<SlimDX.Vector3>);
			int ring = default(int);
			double latitude0 = default(double);
			double latitude1 = default(double);
			double cos0 = default(double);
			double cos1 = default(double);
			double sin0 = default(double);
			double sin1 = default(double);
			bool first = default(bool);
			int step = default(int);
			int bandSize = default(int);
			bool odd = default(bool);
			int p0 = default(int);
			int p1 = default(int);
			int p2 = default(int);
			int p3 = default(int);
			double longitude = default(double);
			double x0 = default(double);
			double z0 = default(double);
			double x1 = default(double);
			double z1 = default(double);
			GeometryBuffer2 face = default(GeometryBuffer2);
			faces.Clear();
			positions.Clear();
			normals.Clear();
			vertexList = new List<SlimDX.Vector3>();
			normalList = new List<SlimDX.Vector3>();
			ring = 0;
			while (ring < this.segmentCount)
			{
				// For ring 0 with 36 segments, latitude0 is -pi/2 and latitude1 is -pi/2 + pi/36.
				latitude0 = -1.5707963267948966 + ring * Math.PI / this.segmentCount;
				latitude1 = latitude0 + Math.PI / this.segmentCount;
				cos0 = Math.Cos(latitude0);
				cos1 = Math.Cos(latitude1);
				sin0 = Math.Sin(latitude0);
				sin1 = Math.Sin(latitude1);
				first = true;
				step = (int)this.stepCount / 2;
				while (step <= this.stepCount)
				{
					longitude = (double)step * 2 * Math.PI / this.stepCount;
					x0 = cos0 * Math.Cos(longitude);
					z0 = cos0 * Math.Sin(longitude);
					x1 = cos1 * Math.Cos(longitude);
					z1 = cos1 * Math.Sin(longitude);
					// The two vertices of a column alternate between lower-then-upper and
					// upper-then-lower; the triangle loop's odd test relies on this order.
					if (first)
					{
						normalList.Add(new SlimDX.Vector3((float)x0, (float)sin0, (float)z0));
						vertexList.Add(new SlimDX.Vector3((float)(this.scale * x0), (float)(this.scale * sin0), (float)(this.scale * z0)));
						normalList.Add(new SlimDX.Vector3((float)x1, (float)sin1, (float)z1));
						vertexList.Add(new SlimDX.Vector3((float)(this.scale * x1), (float)(this.scale * sin1), (float)(this.scale * z1)));
					}
					else
					{
						normalList.Add(new SlimDX.Vector3((float)x1, (float)sin1, (float)z1));
						vertexList.Add(new SlimDX.Vector3((float)(this.scale * x1), (float)(this.scale * sin1), (float)(this.scale * z1)));
						normalList.Add(new SlimDX.Vector3((float)x0, (float)sin0, (float)z0));
						vertexList.Add(new SlimDX.Vector3((float)(this.scale * x0), (float)(this.scale * sin0), (float)(this.scale * z0)));
					}
					first = !first;
					step++;
				}
				// With 36 steps, step runs 18 through 36, so 19 columns give 38 vertices, 18 quads
				// and 36 triangles per band, the same for every band.
				bandSize = 2 * (step - (int)this.stepCount / 2);
				ring++;
			}
			ring = 0;
			// Triangles are taken from the whole vertex list, breaking at band edges, so
			// consecutive bands are not joined. The last four vertices make the last quad.
			while (ring <= vertexList.Count - 4)
			{
				if ((ring + 2) % bandSize == 0)
				{
					ring += 2;
					continue;
				}
				// Odd quads within a band hold their vertices in reversed order, so they are
				// read in reverse to keep one winding.
				odd = ring % bandSize % 4 == 2;
				p0 = odd ? ring + 1 : ring;
				p1 = odd ? ring : ring + 1;
				p2 = odd ? ring + 3 : ring + 2;
				p3 = odd ? ring + 2 : ring + 3;
				// Each triangle keeps its positions in Corner1 to Corner3 and their normals in
				// Corner4 to Corner6.
				face = new GeometryBuffer2();
				faces.Add(face);
				face.Corner1 = vertexList[p0];
				face.Corner4 = normalList[p0];
				face.Corner2 = vertexList[p1];
				face.Corner5 = normalList[p1];
				face.Corner3 = vertexList[p2];
				face.Corner6 = normalList[p2];
				face = new GeometryBuffer2();
				faces.Add(face);
				face.Corner1 = vertexList[p2];
				face.Corner4 = normalList[p2];
				face.Corner2 = vertexList[p3];
				face.Corner5 = normalList[p3];
				face.Corner3 = vertexList[p0];
				face.Corner6 = normalList[p0];
				ring += 2;
			}
			base.Initialize();
		}
		public void SetScale(double scale)
		{
			this.scale = scale;
		}
	}
}
