/*
 * Treats a list of 3D points as a polygon in the XY plane and ignores Z. It computes the polygon's
 * signed area and winding, and reverses the list in place to get a wanted winding. It also tests
 * points for inclusion, removes neighbours that lie too close together, and reads or writes the
 * list as a count followed by the points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public static partial class PointListExtensions
    {
        public static double SignedArea(this List<Point3D> li)
        {
            double ret = 0;
            // Sums only consecutive pairs, so the closing edge counts only when the last point
            // repeats the first.
            for (int i = 0; i < li.Count - 1; i++)
                ret += li[i].X * li[i + 1].Y - li[i + 1].X * li[i].Y;

            ret /= 2;

            return ret;
        }
        
        public static bool IsClockwise(this List<Point3D> li)
        {
            return li.SignedArea() < 0;
        }

		public static void ReverseOrder(this List<Point3D> li)
		{
			Point3D[] temp = new Point3D[li.Count];

			for (int i = li.Count - 1; i >= 0; i--)
				temp[li.Count - 1 - i] = li[i];

			li.Clear();
			li.AddRange(temp);
		}

		public static void EnsureClockwise(this List<Point3D> li)
		{
			// A zero area is not clockwise, so a degenerate list gets reversed here.
			if (!li.IsClockwise())
				li.Reverse();
		}
		public static void EnsureCounterClockwise(this List<Point3D> li)
		{
			if (li.IsClockwise())
				li.Reverse();
		}

		public static bool ContainsPoint(this List<Point3D> li, Point3D p)
		{
			return ContainsCoordinates(li, p.X, p.Y);
		}
		/// <summary>
		/// Even-odd ray cast: each edge straddling y that lies right of x toggles the result, so a
		/// square toggles once for an inside point.
		/// </summary>
		public static bool ContainsCoordinates(this List<Point3D> li, double x, double y)
        {
            int i, j;
            bool ret = false;

            j = li.Count - 1;
            for (i = 0; i < li.Count; i++)
            {
                // The straddle check guarantees the two Y values differ, so the division below
                // never divides by zero.
                if ((li[i].Y > y) != (li[j].Y > y))
                {
                    if (x < (li[j].X - li[i].X) * (y - li[i].Y) / (li[j].Y - li[i].Y) + li[i].X)
                        ret = !ret;
                }
                j = i;
            }

            return ret;
        }

		public static bool ContainsAll(this List<Point3D> Liste, List<Point3D> Punkte)
		{
			foreach (Point3D p in Punkte)
				if (!Liste.ContainsPoint(p))
					return false;

			return true;
		}

        public static void RemoveClosePoints(this List<Point3D> Contour, double toleranz)
        {
			for (int i = 0; i < Contour.Count - 1; i++)
				if (Point3DExtensions.Distance3D(Contour[i], Contour[i + 1]) < toleranz)
				{
					Contour.RemoveAt(i + 1);
					// Steps back so the new neighbour is compared with the same kept point, and a
					// run of close points collapses onto its first.
					i--;
				}
        }

        /// <summary>
        /// Appends to the existing contents and expects the layout that WritePoints produces.
        /// </summary>
        public static void ReadPoints(this List<Point3D> Contour, BinaryReader br)
        {
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
                Contour.Add(BinaryExtensions.ReadPoint3D(br));
        }
        public static void WritePoints(this List<Point3D> Contour, BinaryWriter bw)
        {
            bw.Write(Contour.Count);
            foreach (Point3D p in Contour)
                BinaryExtensions.WritePoint3D(bw, p);
        }
    }
}
