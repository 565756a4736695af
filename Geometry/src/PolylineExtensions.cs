using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Media;
using System.IO;

namespace Geometry
{
    public static class PolylineExtensions
    {
        /**
         * Vrátí orientovanou plochu polygonu, tj. součet křížových součinů sousedních bodů dělený dvěma.
         * Kladná hodnota znamená otáčení proti směru hodinových ručiček, záporná po směru.
         * Úsek z posledního bodu zpět na první se nezapočítává.
         * */
        public static double SignedArea(this List<Point> points)
        {
            double area = 0.0;
            int i;
            // Stops at the second-to-last point, so for an open list the sum equals the true area
            // only when the last point repeats the first. Example: (0,0),(1,0),(1,1),(0,1),(0,0)
            // gives 1; without the repeated (0,0) it gives 0.5.
            for (i = 0; i < points.Count - 1; i++)
            {
                area = area + points[i].X * points[i + 1].Y - points[i + 1].X * points[i].Y;
            }
            // With fewer than two points the loop does not run and the result is 0.
            return area / 2;
        }

        /// <summary>
        /// Vrací, zda body v tomto pořadí obíhají po směru hodinových ručiček (záporná orientovaná plocha).
        /// </summary>
        public static bool IsClockwise(this List<Point> points)
        {
            // A zero area (degenerate or too few points) counts as counterclockwise.
            return points.SignedArea() < 0;
        }

        /// <summary>
        /// Zkopíruje body do pole a zpět do listu.
        /// </summary>
        public static void CopyBackFromArray(this List<Point> points)
        {
            // The list is filled again from the array in the same order, so order and count stay
            // unchanged.
            Point[] buffer = new Point[points.Count];
            int i = points.Count - 1;
            while (i >= 0)
            {
                buffer[i] = points[i];
                i--;
            }
            points.Clear(); points.AddRange(buffer);
        }

        /// <summary>
        /// Pokud list neobíhá po směru hodinových ručiček, obrátí jeho pořadí.
        /// </summary>
        public static void MakeClockwise(this List<Point> points)
        {

            // Zero area counts as not clockwise, so such a list is reversed here.
            if (!points.IsClockwise())
            {
                points.Reverse();
            }
        }

        /// <summary>
        /// Pokud list obíhá po směru hodinových ručiček, obrátí jeho pořadí.
        /// </summary>
        public static void MakeCounterclockwise(this List<Point> points)
        {

            // Zero area counts as not clockwise, so such a list is left as it is.
            if (points.IsClockwise())
            {
                points.Reverse();
            }
        }
        /// <summary>
        /// Určí, zda se daný bod nachází v daném polygonu pomocí pravidla sudého a lichého počtu protnutí.
        /// </summary>
        public static bool ContainsPoint(this List<Point> points, Point point)
        {
            return points.ContainsPoint(point.X, point.Y);
        }
        /// <summary>
        /// Určí, zda se daný bod nachází v daném polygonu pomocí pravidla sudého a lichého počtu protnutí.
        /// </summary>
        public static bool ContainsPoint(this List<Point> points, double x, double y)
        {
            int i = 0;
            int j = points.Count - 1;
            bool inside = false;
            // j trails i by one, so the first pass pairs the last vertex with the first and the
            // polygon is closed. An empty list yields false.
            for (i = 0; i < points.Count; j = i++)
            {
                // Edge (j, i) counts only when it straddles the horizontal line through y, which
                // also keeps the divisor below from being zero.
                if (points[i].Y > y != points[j].Y > y
                && x < (points[j].X - points[i].X) * (y - points[i].Y) / (points[j].Y - points[i].Y) + points[i].X
                )
                {
                    inside = !inside;
                }
            }
            return inside;
        }
        /// <summary>
        /// Určí, zda se dané souřadnice nacházejí v polygonu; hrana se započítá, jen když y leží
        /// mezi jejím nižším vrcholem (včetně) a vyšším vrcholem (bez něj).
        /// </summary>
        public static bool ContainsCoordinates(this List<Point> points, double x, double y)
        {
            int i = 0;
            int j;
            bool inside = false;
            for (i = 0, j = points.Count - 1; i < points.Count; j = i++)
            {
                // The half-open range takes each vertex for only one of its two edges, so a ray
                // through a vertex is not counted twice; horizontal edges never match.
                if (((points[i].Y <= y && y < points[j].Y) || (points[j].Y <= y && y < points[i].Y))
                && x < (points[j].X - points[i].X) * (y - points[i].Y) / (points[j].Y - points[i].Y) + points[i].X
                )
                {
                    inside = !inside;
                }
            }
            return inside;
        }
        /// <summary>
        /// True for an empty list of points to test; each point is checked with the even-odd rule.
        /// </summary>
        public static bool ContainsAllPoints(this List<Point> points, List<Point> others)
        {
            foreach (Point point in others)
            {
                if (!points.ContainsPoint(point.X, point.Y))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// vrátí Min a Max souřadnice
        /// </summary>
        public static Rect3D GetBounds3D(this List<Polyline3D> polylines)
        {
            // With no polylines the default empty Rect3D is returned.
            Rect3D bounds = new Rect3D();
            if (polylines.Count > 0)
            {
                // Starting from the first box keeps the empty default from taking part in the
                // union.
                bounds = Point3DExtensions.BoundingBox(polylines[0]);
                for (int i = 1; i < polylines.Count; i++)
                {
                    bounds.Union(Point3DExtensions.BoundingBox(polylines[i]));
                }
            }
            return bounds;
        }
        /// <summary>
        /// Načte polylinie z dané čtečky: nejprve jejich počet, pak body každé z nich.
        /// </summary>
        public static void ReadPolylines(this List<Polyline3D> polylines, BinaryReader reader)
        {
            // The order count and then the points must match WritePolylines exactly.
            int count = reader.ReadInt32();
            Polyline3D polyline = null;
            for (int i = 0; i < count; i++)
            {
                // Each polyline is appended to whatever the list already holds.
                polyline = new Polyline3D(); PointListExtensions.ReadPoints(polyline, reader);
                polylines.Add(polyline);
            }
        }
        /// <summary>
        /// Uloží polylinie do daného zapisovače: nejprve jejich počet, pak body každé z nich.
        /// </summary>
        public static void WritePolylines(this List<Polyline3D> polylines, BinaryWriter writer)
        {
            writer.Write(polylines.Count);
            foreach (var polyline in polylines)
            {
                PointListExtensions.WritePoints(polyline, writer);
            }
        }
        /// <summary>
        /// Uloží název a za ním polylinie do daného zapisovače.
        /// </summary>
        public static void WriteNamedPolylines(this BinaryWriter writer, string name, List<Polyline3D> polylines)
        {
            // The name comes first, so a reader has to read the string before calling
            // ReadPolylines.
            writer.Write(name);
            polylines.WritePolylines(writer);
        }

    }
    /// <summary>
    /// Lomená čára složená z bodů v prostoru.
    /// </summary>
    public partial class Polyline3D : List<Point3D>
    {

        public Point3D First()
        {
            // Throws when the polyline is empty.
            return base[0];
        }

        public Point3D Last()
        {
            // Throws when the polyline is empty.
            return base[Count - 1];
        }
        public Polyline3D() { }
        public Polyline3D(IEnumerable<Point3D> points) : base(points) { }
        public Polyline3D DeepCopy()
        {
            Polyline3D copy = new Polyline3D();
            foreach (var point in this)
            {
                // Each point is passed through Point3DExtensions.Copy, so the copy shares no list
                // with this one.
                copy.Add(Point3DExtensions.Copy(point));
            }
            return copy;
        }

        /// <summary>Read a binary int</summary>
        internal static int ReadInteger(BinaryReader reader, int b, int n)
        {
            // The stream is read only when n ^ b equals 20; otherwise 0 is returned and no bytes
            // are consumed.
            switch (n ^ b) {
                case 20:
                    return reader.ReadInt32();
                default:
                    return 0;
            }
        }
    }
}
