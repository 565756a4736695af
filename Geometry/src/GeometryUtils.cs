using System;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public static partial class GeometryUtils
    {
        /// <summary>
        /// Calculates the distance between two points in 2D space
        /// </summary>
        /// <param name="x1">X coordinante of point 1</param>
        /// <param name="y1">Y coordinante of point 1</param>
        /// <param name="x2">X coordinante of point 2</param>
        /// <param name="y2">Y coordinante of point 2</param>
        /// <returns>distance between two points</returns>
        public static double Distance(double x1, double y1, double x2, double y2)
        {
            double dx = x1 - x2;
            double dy = y1 - y2;
            return Math.Abs(Math.Sqrt(dx * dx + dy * dy));
        }

        /// <summary>
        /// Calculates the distance between a point and a line segment in 2D space
        /// </summary>
        /// <param name="x1">X coordinante of point</param>
        /// <param name="y1">Y coordinante of point</param>
        /// <param name="x2">X coordinante of the segment start</param>
        /// <param name="y2">Y coordinante of the segment start</param>
        /// <param name="x3">X coordinante of the segment end</param>
        /// <param name="y3">Y coordinante of the segment end</param>
        /// <returns>The distance between a point and a line segment</returns>
        public static double DistanceToSegment(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            double t;
            double X4;
            double Y4;
            double dX = x3 - x2;
            double dY = y3 - y2;
            X4 = 0;
            Y4 = 0;
            if (dX != 0 || dY != 0)
            {
                t = ((x1 - x2) * dX + (y1 - y2) * dY) / (dX * dX + dY * dY);
                t = Math.Min(Math.Max(0, t), 1);
                X4 = x2 + t * dX;
                Y4 = y2 + t * dY;
            }
            else
            {
                X4 = x2;
                Y4 = y2;
            }
            return Distance(x1, y1, X4, Y4);
        }

        /// <summary>
        /// Returs the mid point of an arc
        /// </summary>
        /// <param name="cen">center point of the arc</param>
        /// <param name="StartPt">startpoint of the arc</param>
        /// <param name="EndPt">endpoint of the arc</param>
        /// <param name="clockWise">true if the arc runs with increasing angle from the start point</param>
        /// <returns>the mid point of the arc</returns>
        public static Point3D ArcMidpoint(Point3D cen, Point3D StartPt, Point3D EndPt, bool clockWise)
        {
            if (StartPt == EndPt)
            {
                return VectorMath.PointAtAngle(cen, VectorMath.Angle(cen, StartPt), -VectorMath.Distance(cen, StartPt));
            }

            double s = 0, l = 0, m = 0;
            s = VectorMath.Angle(cen, StartPt);
            l = VectorMath.Angle(cen, EndPt);
            m = 0;
            if (clockWise)
            {
                if (s < l)
                {
                    m = s + (l - s) / 2;
                }
                if (s > l)
                {
                    double sweep = (360 - s + l);
                    m = s + sweep / 2;
                    if (m > 360)
                        m -= 360;
                }
            }
            else
            {
                if (s > l)
                {
                    m = l + (s - l) / 2;
                }
                if (s < l)
                {
                    double sweep = (360 - l + s);
                    m = l + sweep / 2;
                    if (m > 360)
                        m -= 360;
                }
            }
            double radius = VectorMath.Distance(cen, StartPt);
            return VectorMath.PointAtAngle(cen, m, radius);
        }

        /// <summary>
        /// Calculates the angle in degrees of the middle of the shorter arc between two points
        /// </summary>
        /// <param name="StartPt">start point of the arc</param>
        /// <param name="cen">center point of the arc</param>
        /// <param name="EndPt">end point of the arc</param>
        /// <returns>mid angle of the arc</returns>
        public static double ArcMidAngle(Point3D StartPt, Point3D cen, Point3D EndPt)
        {
            double PhStartDeg;
            double a, b, c;
            a = VectorMath.Angle(cen, StartPt);
            b = VectorMath.Angle(cen, EndPt);
            if (a > b)
            {
                c = a;
                a = b;
                b = c;
            }
            PhStartDeg = b - a;
            if (PhStartDeg < 180)
            {
                PhStartDeg = b - PhStartDeg / 2;
            }
            else
            {
                PhStartDeg = b + (360 - b + a) / 2;
                if (PhStartDeg > 360)
                    PhStartDeg -= 360;
            }
            return PhStartDeg;
        }

        /// <summary>
        /// Calculates the smaller angle in degrees between two points around a center
        /// </summary>
        /// <param name="StartPt">start point of the arc</param>
        /// <param name="cen">center point of the arc</param>
        /// <param name="EndPt">end point of the arc</param>
        /// <returns>swept angle of the shorter arc</returns>
        public static double ArcAngleDelta(Point3D StartPt, Point3D cen, Point3D EndPt)
        {
            double a, b, c, d;
            a = VectorMath.Angle(cen, StartPt);
            b = VectorMath.Angle(cen, EndPt);
            if (a > b)
            {
                c = a;
                a = b;
                b = c;
            }
            d = b - a;
            if (d < 180)
                return d;
            return 360 - b + a;
        }

        /// <summary>
        /// Calculates the sweep angle in degrees of an arc in the given direction
        /// </summary>
        /// <param name="StartPt">the Start point of the arc</param>
        /// <param name="cen">center point of the arc</param>
        /// <param name="EndPt">the End point of the arc</param>
        /// <param name="clockWise">True if the arc runs with increasing angle from the start point, otherwise False</param>
        /// <returns>sweep angle of the arc, in degrees</returns>
        public static double SignedArcAngle(Point3D StartPt, Point3D cen, Point3D EndPt, bool clockWise)
        {
            double a, b, c;
            a = VectorMath.Angle(cen, StartPt);
            b = VectorMath.Angle(cen, EndPt);
            c = 0;
            if (!clockWise)
            {
                c = a;
                a = b;
                b = c;
            }
            if (a < b)
                c = b - a;
            else
                c = 360 - a + b;
            return c;
        }

        /// <summary>
        /// Finds the intersection points of two circles in the XY plane
        /// </summary>
        /// <param name="cen1">the Center of the first circle</param>
        /// <param name="rad1">the Radius of the first circle</param>
        /// <param name="cen2">the Center of the second circle</param>
        /// <param name="rad2">the Radius of the second circle</param>
        /// <returns>Point3D intersection points, an empty array if no points are found</returns>
        public static Point3D[] CircleCircleIntersection(Point3D cen1, double rad1, Point3D cen2, double rad2)
        {
            double b = 0, c = 0, d = 0, e = 0, g = 0, h = 0, i = 0, j = 0;
            Point3D[] ret = null;
            double a = VectorMath.Distance(cen1, cen2);
            if (a > rad1 + rad2)
                return new Point3D[0]; //No intersect points found...
            if (a + Math.Min(rad1, rad2) < Math.Max(rad1, rad2))
                return new Point3D[0]; //No intersect points found...

            b = Math.Sqrt((cen2.X - cen1.X) * (cen2.X - cen1.X) + (cen2.Y - cen1.Y) * (cen2.Y - cen1.Y));
            c = Math.Sqrt(((rad1 + rad2) * (rad1 + rad2) - b * b) * (b * b - (rad2 - rad1) * (rad2 - rad1)));

            //calculating the intersept point, or both intrserctions
            d = (cen2.X + cen1.X) / 2 + (cen2.X - cen1.X) * (rad1 * rad1 - rad2 * rad2) / (2 * b * b);

            e = (cen2.Y + cen1.Y) / 2 + (cen2.Y - cen1.Y) * (rad1 * rad1 - rad2 * rad2) / (2 * b * b);

            g = d + (cen2.Y - cen1.Y) / (2 * b * b) * c;

            h = d - (cen2.Y - cen1.Y) / (2 * b * b) * c;

            i = e - (cen2.X - cen1.X) / (2 * b * b) * c;

            j = e + (cen2.X - cen1.X) / (2 * b * b) * c;

            ret = new Point3D[2];

            ret[0] = new Point3D(g, i, 0);
            ret[1] = new Point3D(h, j, 0);

            return ret;
        }

        public static double Cross2D(double x1, double y1, double x2, double y2)
        {
            //return the z part of the cross product between 2 vectors
            return (x1 * y2 - y1 * x2);

        }

        public static double Sign(double value)
        {
            int r = 1;
            if (value < 0)
                r = -1;
            return r;
        }

        /// <summary>
        /// Returns the signed distance of a point from the plane through three points
        /// </summary>
        /// <param name="pt">the point</param>
        /// <param name="p1">first point of the plane</param>
        /// <param name="p2">second point of the plane</param>
        /// <param name="p3">third point of the plane</param>
        /// <returns>signed distance of the point from the plane</returns>
        public static double PlaneDistance(Point3D pt, Point3D p1, Point3D p2, Point3D p3)
        {
            Vector3D n = VectorMath.Normalized(VectorMath.Normal(p1, p2, p3));
            double proj = Vector3D.DotProduct(n, pt - p1) / VectorMath.Length(n);
            return (proj);
        }

        public static double ProjectedDistance(Point3D pt, Point3D planePt, Vector3D normal, double length)
        {
            double proj = Vector3D.DotProduct(normal, pt - planePt) / length;
            return (proj);
        }

        /// <summary>
        /// Determines if the plane through TP1, TP2 and TP3 separates the corners P1, P2 and P3 of a second triangle
        /// </summary>
        /// <param name="TP1"></param>
        /// <param name="TP2"></param>
        /// <param name="TP3"></param>
        /// <param name="P1"></param>
        /// <param name="P2"></param>
        /// <param name="P3"></param>
        /// <remarks>Point3D TP1, Point3D TP2, Point3D TP3 are the tree corners of the triangle</remarks>
        public static bool SegmentPairIntersects(Point3D TP1, Point3D TP2, Point3D TP3, Point3D P1, Point3D P2, Point3D P3)
        {
            double a = PlaneDistance(P1, TP1, TP2, TP3);
            double b = PlaneDistance(P2, TP1, TP2, TP3);
            if (Math.Sign(a) != Math.Sign(b))
                return (true);
            double c = PlaneDistance(P3, TP1, TP2, TP3);
            if (Math.Sign(a) != Math.Sign(c))
                return (true);
            return (Math.Sign(c) != Math.Sign(b));
        }

        /// <summary>
        /// Determines where the segment P1-P2 crosses the plane through Pt with normal dir
        /// </summary>
        /// <param name="Pt">point on the plane</param>
        /// <param name="dir">normal of the plane</param>
        /// <param name="P1">start point of the segment</param>
        /// <param name="P2">end point of the segment</param>
        /// <param name="IntPt">point where the segment crosses the plane if the result is Intersects</param>
        /// <returns>None if the segment is parallel to the plane, InPlane if it lies in the plane,
        /// OutsideSegment if the crossing lies outside the segment, Intersects otherwise</returns>
        public static IntersectionResult IntersectRaySegment(Point3D Pt, Vector3D dir, Point3D P1, Point3D P2, ref Point3D IntPt)
        {
            Vector3D V1, V2;
            double Deno, Num, t;
            V1 = P2 - P1;
            V2 = P1 - Pt;
            Deno = Vector3D.DotProduct(dir, V1);
            Num = -Vector3D.DotProduct(dir, V2);
            if (Math.Abs(Deno) < 1e-08)
            {
                if (Num != 0)
                    return IntersectionResult.None;
                return IntersectionResult.InPlane;
            }
            t = Num / Deno;
            if (t < 0 || t > 1)
                return IntersectionResult.OutsideSegment; //no overlap

            IntPt = P1 + t * V1;
            return IntersectionResult.Intersects;
        }

        public static Point3D[] TriangleIntersections(Point3D TP1, Point3D TP2, Point3D TP3, Point3D P1, Point3D P2, Point3D P3)
        {
            Vector3D Vn = VectorMath.Normalized(VectorMath.Normal(TP1, TP2, TP3));

            return (CutTriangleByPlane(TP1, Vn, VectorMath.Length(Vn), P1, P2, P3));
        }

        public static Point3D[] CutTriangleByPlane(Point3D Pt, Vector3D Dir, double length, Point3D TriP1, Point3D TriP2, Point3D TriP3)
        {
            Point3D[] ret = new Point3D[0];
            double detProjA, detProjB, detProjC;
            bool found;

            detProjA = ProjectedDistance(TriP1, Pt, Dir, length);
            detProjB = ProjectedDistance(TriP2, Pt, Dir, length);
            detProjC = ProjectedDistance(TriP3, Pt, Dir, length);

            found = false;
            if (Math.Sign(detProjA) != Math.Sign(detProjB))
            {
                ret = new Point3D[2];
                if (IntersectRaySegment(Pt, Dir, TriP1, TriP2, ref ret[0]) != IntersectionResult.Intersects)
                    return new Point3D[0];
                found = true;
            }

            if (Math.Sign(detProjA) != Math.Sign(detProjC))
            {
                if (found)
                {
                    IntersectRaySegment(Pt, Dir, TriP1, TriP3, ref ret[1]);
                }
                else
                {
                    ret = new Point3D[2];
                    if (IntersectRaySegment(Pt, Dir, TriP1, TriP3, ref ret[0]) != IntersectionResult.Intersects)
                        return new Point3D[0];
                }
            }

            if (Math.Sign(detProjC) != Math.Sign(detProjB))
            {
                if (IntersectRaySegment(Pt, Dir, TriP3, TriP2, ref ret[1]) != IntersectionResult.Intersects)
                    return new Point3D[0];
            }

            return ret;
        }
    }
}
