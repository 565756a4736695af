/*
 * Builds a Width by Height outline around the start point, drawing its shorter pair of edges with
 * three-point ArcSegments, and adds an optional Depth marker. Both outlines are appended to the
 * inherited paths, and the method returns the base builder's BuildPaths result. The end point is
 * used only by the bar rectangle.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class WedgeShape : PathBuilder4
    {
        public double Width;
        public double Height;
        public double Depth;
        public double BarLength;

        public override List<Outline2> BuildPaths(double x1, double y1, double x2, double y2)
        {
            Point3D a1 = new Point3D(x1 - Width / 2, y1 - Height / 2, 0); Point3D a2 = new Point3D(x1 + Width / 2, y1 - Height / 2, 0);
            Point3D b3 = new Point3D(x1 + Width / 2, y1 + Height / 2, 0); Point3D b4 = new Point3D(x1 - Width / 2, y1 + Height / 2, 0);

            Outline2 tmp = new Outline2();
            paths.Add(tmp);

            // When Width < Height, the horizontal edges of length Width take the arc form, with
            // the edge midpoint as the middle point. For Width=2 and Height=6 at (0,0), the lower
            // edge is (-1,-3), (0,-3), (1,-3). Otherwise, including equal sides, the vertical
            // edges take it.
            if (Width < Height) {
                tmp.AddLast(new ArcSegment(a1, new Point3D(x1, y1 - Height / 2, 0), a2, false));

                tmp.AddLast(new ArcSegment(a2, b3));
                tmp.AddLast(new ArcSegment(b3, new Point3D(x1, y1 + Height / 2, 0), b4, false));

                tmp.AddLast(new ArcSegment(b4, a1));
            } else {
                tmp.AddLast(new ArcSegment(a1, a2));
                tmp.AddLast(new ArcSegment(a2, new Point3D(x1 + Width / 2, y1, 0), b3, false));

                tmp.AddLast(new ArcSegment(b3, b4));
                tmp.AddLast(new ArcSegment(b4, new Point3D(x1 - Width / 2, y1, 0), a1, false));
            }

            if (Depth > 0) {
                tmp = new Outline2();
                paths.Add(tmp);
                // With BarLength, the marker spans x1-Depth/2 to x2+Depth/2 and y1-BarLength/2 to
                // y2+BarLength/2; otherwise it is the same single closed arc that PrismShape uses.
                if (BarLength > 0) {
                    Point3D conA = new Point3D(x1 - Depth / 2, y1 - BarLength / 2, 0);
                    Point3D conB = new Point3D(x2 + Depth / 2, y1 - BarLength / 2, 0);
                    Point3D conC = new Point3D(x2 + Depth / 2, y2 + BarLength / 2, 0);
                    Point3D conD = new Point3D(x1 - Depth / 2, y2 + BarLength / 2, 0);

                    tmp.AddLast(new ArcSegment(conA, conB));
                    tmp.AddLast(new ArcSegment(conB, conC));
                    tmp.AddLast(new ArcSegment(conC, conD));
                    tmp.AddLast(new ArcSegment(conD, conA));
                } else {
                    tmp.AddLast(new ArcSegment(
                        new Point3D(x1 + Depth / 2, y1, 0), new Point3D(x1, y1, 0), new Point3D(x1 + Depth / 2, y1, 0), true));
                }
            }

            return base.BuildPaths(x1, y1, x2, y2);
        }

        public WedgeShape() { }
    }
}
