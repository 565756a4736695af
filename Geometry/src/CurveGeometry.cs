/*
 * Static helpers for plane and space geometry: point and segment distances, arc angle arithmetic
 * in degrees around a centre, circle–circle intersection, and the side of a plane that points lie
 * on. The arc methods all measure directions with PointMath.AngleOf and wrap at 360. The plane
 * routines form a chain: IntersectCurves builds a normalised normal from three points,
 * IntersectArcs sorts three more points by ProjectedDistance, and IntersectLines computes the
 * crossing for each edge that straddles the plane. The class holds no state. Two internal wrappers
 * forward calls to Array.GetValue and to SlimDX's CheckDepthStencilMatch.
 */
using System;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows;

namespace Geometry
{
    public static partial class CurveGeometry
    {
        /// <summary>
        /// Euclidean distance in the XY plane; the result is never negative.
        /// </summary>
        public static double Distance(double x1, double y1, double x2, double y2)
        {
            double e1x = x1 - x2;
            double e1y = y1 - y2;

            return Math.Abs(Math.Sqrt(e1x * e1x + e1y * e1y));
        }

        /// <summary>
        /// Projects the point onto the segment's line, clamps it to the segment, and measures to
        /// that clamped point. For example, segment (0,0)-(10,0) and point (15,3) give a scale of
        /// 150/100 = 1.5, clamped to 1, so the closest point is (10,0) and the distance is about
        /// 5.83.
        /// </summary>
        public static double DistanceToSegment(double px, double py, double x1, double y1, double x2, double y2)
        {
            double e1x = x2 - x1;
            double e1y = y2 - y1;
            double scaleFactor = 0;

            double closestX = 0;
            double closestY = 0;

            // A zero-length segment would make the denominator below zero, so the nearest point is
            // simply its single endpoint.
            if (e1x == 0 && e1y == 0)
            {
                closestX = x1;
                closestY = y1;
            }
            else
            {
                scaleFactor = ((px - x1) * e1x + (py - y1) * e1y) / (e1x * e1x + e1y * e1y);
                // Clamping to [0,1] keeps the foot inside the segment, so points beyond either end
                // measure to that endpoint.
                scaleFactor = Math.Min(Math.Max(0, scaleFactor), 1);
                closestX = x1 + scaleFactor * e1x;
                closestY = y1 + scaleFactor * e1y;
            }

            return Distance(px, py, closestX, closestY);
        }

        /// <summary>
        /// Finds the point on the arc halfway between start and end, keeping the radius of start,
        /// in the given direction of travel.
        /// </summary>
        public static Point3D ArcMidpoint(Point3D center, Point3D start, Point3D end, bool counterClockwise)
        {
            double a, b, c;

            if (start.Equals(end))
            {
                // When start and end coincide, no midpoint is computed: the start angle is passed
                // to PointAtAngle with the radius negated.
                return PointMath.PointAtAngle(center, PointMath.AngleOf(center, start), -PointMath.Distance(center, start));
            }

            a = PointMath.AngleOf(center, start);
            b = PointMath.AngleOf(center, end);
            c = 0;

            if (counterClockwise)
            {
                if (a < b)
                {
                    // Counter-clockwise travel with increasing angles needs no wrap, so the plain
                    // average is the midpoint.
                    c = a + (b - a) / 2;
                }
                else if (a > b)
                {
                    // The arc passes through 0 degrees. For a=300 and b=100 the span is 160,
                    // giving 300+80=380, which wraps to 20.
                    c = 360 - a + b;
                    c = a + c / 2;
                    if (c > 360)
                    {
                        c -= 360;
                    }
                }
            }
            else
            {
                if (a > b)
                {
                    c = b + (a - b) / 2;
                }
                else if (a < b)
                {
                    // Clockwise travel through 0 degrees. For a=20 and b=300 the span is 80,
                    // giving 300+40=340, which is 20 minus 40 wrapped.
                    c = 360 - b + a;
                    c = b + c / 2;
                    if (c > 360)
                    {
                        c -= 360;
                    }
                }
            }

            return PointMath.PointAtAngle(center, c, PointMath.Distance(center, start));
        }

        /// <summary>
        /// Despite the sweep name, this returns the direction halfway along the shorter arc between
        /// start and end, ignoring travel direction. Sorting a and b first makes b - a lie in
        /// [0,360).
        /// </summary>
        public static double ArcSweepAngle(Point3D start, Point3D center, Point3D end)
        {
            double c;

            double a = PointMath.AngleOf(center, start);
            double b = PointMath.AngleOf(center, end);

            if (a > b)
            {
                // swap a and b
                double temp = a;
                a = b;
                b = temp;
            }

            c = b - a;
            if (c < 180)
            {
                // The short way lies between a and b. For 10 and 100 this gives 100 - 45 = 55.
                c = b - c / 2;
                return c;
            }

            // The short way crosses 0. For 10 and 350 this gives 350 + 10 = 360; only values above
            // 360 are wrapped, so 360 itself is returned.
            c = b + (360 - b + a) / 2;
            if (c > 360)
            {
                c -= 360;
            }

            return c;
        }

        /// <summary>
        /// Returns the unsigned angle between the two directions, always in [0,180]. For 10 and 350
        /// the raw difference of 340 becomes 360 - 350 + 10 = 20.
        /// </summary>
        public static double ArcComplementAngle(Point3D start, Point3D center, Point3D end)
        {
            double c, d;

            c = PointMath.AngleOf(center, start);
            d = PointMath.AngleOf(center, end);
            if (c > d)
            {
                // swap c and d
                double temp = c;
                c = d;
                d = temp;
            }

            double result = d - c;
            if (result < 180)
            {
                return result;
            }

            result = 360 - d + c;
            return result;
        }

        /// <summary>
        /// Returns how far an arc turns from start to end in the given direction, in degrees. For
        /// counter-clockwise a=350 and b=10 this is 20; identical angles give 360, a full circle.
        /// </summary>
        public static double ArcSpan(Point3D start, Point3D center, Point3D end, bool counterClockwise)
        {
            double a, b, c;

            a = PointMath.AngleOf(center, start);
            b = PointMath.AngleOf(center, end);

            c = 0;
            // Swapping start and end turns a clockwise measure into the counter-clockwise one used
            // below.
            if (!counterClockwise)
            {
                c = a;
                a = b;
                b = c;
            }

            if (a < b)
            {
                c = b - a;
            }
            else
            {
                c = 360 - a + b;
            }

            return c;
        }

        /// <summary>
        /// Returns the two crossing points of two circles, or an empty array. Tangent circles give
        /// two equal points.
        /// </summary>
        public static Point3D[] IntersectCircles(Point3D center1, double radius1, Point3D center2, double radius2)
        {
            double distCenters = PointMath.Distance(center1, center2);

            // Too far apart to touch.
            if (distCenters > radius1 + radius2)
            {
                return new Point3D[0];
            }

            // One circle lies wholly inside the other.
            if (distCenters + Math.Min(radius1, radius2) < Math.Max(radius1, radius2))
            {
                return new Point3D[0];
            }

            // The checks above use the full 3D distance, but the construction below uses only X
            // and Y, and the results have Z set to 0.
            double planarDist = Math.Sqrt((center2.X - center1.X) * (center2.X - center1.X) + (center2.Y - center1.Y) * (center2.Y - center1.Y));
            // This product equals (2·d·h)², where d is the centre distance and h is half the
            // common chord. Dividing by 2d² below therefore scales the perpendicular offset to
            // exactly h.
            double root = Math.Sqrt(((radius1 + radius2) * (radius1 + radius2) - planarDist * planarDist) * (planarDist * planarDist - (radius2 - radius1) * (radius2 - radius1)));

            // This is the foot of the common chord on the centre line, moved from the middle
            // toward the smaller circle in proportion to r1² - r2².
            double midX = (center2.X + center1.X) / 2 + (center2.X - center1.X) * (radius1 * radius1 - radius2 * radius2) / (2 * planarDist * planarDist);
            double midY = (center2.Y + center1.Y) / 2 + (center2.Y - center1.Y) * (radius1 * radius1 - radius2 * radius2) / (2 * planarDist * planarDist);

            // Example: centres (0,0) and (6,0), both radii 5. Then root = √(64·36) = 48 and the
            // midpoint is (3,0), so the points are (3,-4) and (3,4).
            double x1 = midX + (center2.Y - center1.Y) / (2 * planarDist * planarDist) * root;
            double x2 = midX - (center2.Y - center1.Y) / (2 * planarDist * planarDist) * root;
            double y1 = midY - (center2.X - center1.X) / (2 * planarDist * planarDist) * root;
            double y2 = midY + (center2.X - center1.X) / (2 * planarDist * planarDist) * root;

            var pnts = new Point3D[2];
            pnts[0] = new Point3D(x1, y1, 0);
            pnts[1] = new Point3D(x2, y2, 0);
            return pnts;
        }

        /// <summary>
        /// Z component of the cross product of two plane vectors; its sign tells which way the
        /// second vector turns from the first.
        /// </summary>
        public static double Cross2D(double x1, double y1, double x2, double y2)
        {
            return x1 * y2 - y1 * x2;
        }

        public static double Sign(double value)
        {
            // Zero counts as positive here, unlike Math.Sign.
            return ((value < 0) ? -1 : 1);
        }

        /// <summary>
        /// Dot product of the plane normal with the offset from p1; points on the side the normal
        /// faces give positive values. The normal's direction, and so the sign, follows the order
        /// of p1, p2, p3.
        /// </summary>
        public static double SignedDistanceToPlane(Point3D point, Point3D p1, Point3D p2, Point3D p3)
        {
            var a = PointMath.Normalize(PointMath.Normal(p1, p2, p3));
            var result = Vector3D.DotProduct(a, point - p1) / PointMath.Length(a);
            return result;
        }

        /// <summary>
        /// Same measure as SignedDistanceToPlane, but with the normal and its length supplied, so
        /// one normal serves many points.
        /// </summary>
        public static double ProjectedDistance(Point3D point, Point3D origin, Vector3D normal, double length)
        {
            return Vector3D.DotProduct(normal, point - origin) / length;
        }

        /// <summary>
        /// Reports whether a, b and c do not all lie on the same side of the plane through p1, p2
        /// and p3. Math.Sign returns 0 on the plane, so a point exactly on it counts as differing
        /// from points off it.
        /// </summary>
        public static bool SegmentsIntersect(Point3D p1, Point3D p2, Point3D p3, Point3D a, Point3D b, Point3D c)
        {
            double tRay;
            double tCur;
            double tLastPt;

            tRay = SignedDistanceToPlane(a, p1, p2, p3);
            tCur = SignedDistanceToPlane(b, p1, p2, p3);

            if (Math.Sign(tRay) != Math.Sign(tCur))
            {
                return true;
            }

            tLastPt = SignedDistanceToPlane(c, p1, p2, p3);
            if (Math.Sign(tRay) != Math.Sign(tLastPt))
            {
                return true;
            }

            if (Math.Sign(tLastPt) != Math.Sign(tCur))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Intersects segment start–end with the plane through planePoint. The parameter t =
        /// -n·(start - planePoint) / n·(end - start) must lie in [0,1]. Example: plane z=0 with
        /// normal (0,0,1), start (0,0,-1), end (0,0,3) gives t = 1/4 and the point (0,0,0).
        /// </summary>
        public static IntersectionKind IntersectLines(Point3D planePoint, Vector3D normal, Point3D start, Point3D end, ref Point3D result)
        {
            Vector3D eyx, exz;
            double s1, t;

            eyx = end - start;
            exz = start - planePoint;

            s1 = Vector3D.DotProduct(normal, eyx);

            double check = -Vector3D.DotProduct(normal, exz);
            // The 1e-08 limit applies to the raw dot product and is not scaled by the normal's or
            // the segment's length.
            if (Math.Abs(s1) < 1e-08)  // The segment is parallel to the plane
            {
                // Only an exact zero counts as lying in the plane.
                if (check == 0)  // The segment lies in the plane
                {
                    return IntersectionKind.Coplanar;
                }

                return IntersectionKind.Parallel;
            }

            t = check / s1;
            if (t < 0)
            {
                return IntersectionKind.OutOfRange;
            }

            if (t > 1)
            {
                return IntersectionKind.OutOfRange;
            }

            // result is written only here, so for any other outcome the caller's value is
            // unchanged.
            result = start + t * eyx;
            return IntersectionKind.Intersection;
        }

        /// <summary>
        /// Intersects the edges of triangle a, b, c with the plane through p1, p2, p3.
        /// </summary>
        public static Point3D[] IntersectCurves(Point3D p1, Point3D p2, Point3D p3, Point3D a, Point3D b, Point3D c)
        {
            var n = PointMath.Normalize(PointMath.Normal(p1, p2, p3));
            return IntersectArcs(p1, n, PointMath.Length(n), a, b, c);
        }

        /// <summary>
        /// Each edge whose endpoints have different signed distances is intersected. The result is
        /// empty when no edge straddles the plane, or has two slots, filled in the order a–b, a–c,
        /// c–b.
        /// </summary>
        public static Point3D[] IntersectArcs(Point3D origin, Vector3D normal, double length, Point3D a, Point3D b, Point3D c)
        {
            Point3D[] intersectionPointArr;
            double dis1, dis2, dis3;

            intersectionPointArr = new Point3D[0];
            dis1 = ProjectedDistance(a, origin, normal, length);
            dis2 = ProjectedDistance(b, origin, normal, length);
            dis3 = ProjectedDistance(c, origin, normal, length);

            bool pin1 = false;

            if (Math.Sign(dis1) != Math.Sign(dis2))
            {
                intersectionPointArr = new Point3D[2];
                if (IntersectLines(origin, normal, a, b, ref intersectionPointArr[0]) != IntersectionKind.Intersection)
                {
                    // A failed edge intersection discards any points already found and returns
                    // empty.
                    return new Point3D[0];
                }

                pin1 = true;
            }

            if (Math.Sign(dis1) != Math.Sign(dis3))
            {
                if (pin1)
                {
                    IntersectLines(origin, normal, a, c, ref intersectionPointArr[1]);
                }
                else
                {
                    intersectionPointArr = new Point3D[2];
                    if (IntersectLines(origin, normal, a, c, ref intersectionPointArr[0]) != IntersectionKind.Intersection)
                    {
                        return new Point3D[0];
                    }
                }
            }

            if (Math.Sign(dis3) != Math.Sign(dis2))
            {
                // When all three signs differ, as when one point lies on the plane, this writes
                // slot 1 in place of the a–c point stored there.
                if (IntersectLines(origin, normal, c, b, ref intersectionPointArr[1]) != IntersectionKind.Intersection)
                {
                    return new Point3D[0];
                }
            }

            return intersectionPointArr;
        }

        internal static object GetArrayValue(Array array, int index, int key1, int key2)
        {
            while ((key2 ^ key1) != 71)
            {
            }

            // Reads through the untyped Array accessor, so value-type elements come back boxed.
            return array.GetValue(index);
        }

        internal static bool CheckDepthStencil(global::SlimDX.Direct3D9.Direct3D direct3D, int adapter, global::SlimDX.Direct3D9.DeviceType deviceType, global::SlimDX.Direct3D9.Format adapterFormat, global::SlimDX.Direct3D9.Format renderTargetFormat, global::SlimDX.Direct3D9.Format depthStencilFormat, ref global::SlimDX.Result result, int key1, int key2)
        {
            while ((key2 ^ key1) != 43)
            {
            }

            // Passes the adapter and format arguments straight through; the call's Result is
            // handed back through the ref parameter.
            return direct3D.CheckDepthStencilMatch(adapter, deviceType, adapterFormat, renderTargetFormat, depthStencilFormat, out result);
        }
    }
}
