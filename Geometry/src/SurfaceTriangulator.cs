using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The regular polygon aperture: centerX is the outer diameter, rangeY the number of
	/// vertices, stepSize the rotation of the first vertex in degrees, and scaleFactor and offset
	/// the optional hole, as for the rectangle apertures.
	/// </summary>
	public class SurfaceTriangulator : PathBuilder2
	{
		public double centerX;
		public double rangeY;
		public double stepSize;
		public double scaleFactor;
		public double offset;

		/// <summary>
		/// Like NotchedShape, the polygon is always placed at the start point; a polygon aperture
		/// only flashes.
		/// </summary>
		public override List<Outline> BuildFigures(double startX, double startY, double endX, double endY)
		{
			int vertices = (int)rangeY;
			double radius = centerX / 2;
			Outline p = new Outline();
			Figures.Add(p);
			Point3D first = new Point3D(startX + radius * Math.Cos(stepSize * Math.PI / 180), startY + radius * Math.Sin(stepSize * Math.PI / 180), 0);
			Point3D previous = first;
			for (int i = 1; i < vertices; i++)
			{
				double angle = (stepSize + 360.0 * i / vertices) * Math.PI / 180;
				Point3D next = new Point3D(startX + radius * Math.Cos(angle), startY + radius * Math.Sin(angle), 0);
				p.AddLast(new ArcEdge(previous, next, null));
				previous = next;
			}
			p.AddLast(new ArcEdge(previous, first, null));

			// Optional hole, added as its own outline: a scaleFactor x offset rectangle when
			// offset > 0, otherwise a full circle of radius scaleFactor / 2.
			if (scaleFactor > 0)
			{
				p = new Outline();
				Figures.Add(p);
				if (offset > 0)
				{
					Point3D a = new Point3D(startX - scaleFactor / 2, startY - offset / 2, 0);
					Point3D b = new Point3D(startX + scaleFactor / 2, startY - offset / 2, 0);
					Point3D c = new Point3D(startX + scaleFactor / 2, startY + offset / 2, 0);
					Point3D d = new Point3D(startX - scaleFactor / 2, startY + offset / 2, 0);
					p.AddLast(new ArcEdge(a, b, null));
					p.AddLast(new ArcEdge(b, c, null));
					p.AddLast(new ArcEdge(c, d, null));
					p.AddLast(new ArcEdge(d, a, null));
				}
				else
				{
					p.AddLast(new ArcEdge(new Point3D(startX + scaleFactor / 2, startY, 0), new Point3D(startX, startY, 0), new Point3D(startX + scaleFactor / 2, startY, 0), true, null));
				}
			}
			return base.BuildFigures(startX, startY, endX, endY);
		}
	}
}
