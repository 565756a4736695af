/*
 * Plane-geometry helpers for arcs, circles and planes built on Point3D values: XY distances,
 * midpoints and sweeps of circular arcs, the crossing points of two circles, and the points where
 * a plane cuts a segment or the edges of a three-point figure. Angles come from
 * Point3DExtensions.Bearing and are handled as degrees, wrapped at 360. The plane routines share
 * one pattern: build a normal from three points, take a signed distance for each point, and run a
 * line-plane solve only on edges whose endpoints fall on different sides. The last three methods
 * forward to WPF, file and PdfSharp calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using PdfSharp.Drawing;
using WindowsPoint = System.Windows.Point;

namespace Geometry
{
    public static class ArcGeometry
    {
        /// <summary>
        /// Result of IntersectLineSegment; callers test only for True, so the numeric values matter
        /// only as distinct codes.
        /// </summary>
        public enum LineIntersection
        {
            True = 3,
            False = 2,
            Coincident = 1,
            Parallel = 0
        }

        /// <summary>
        /// Euclidean distance in the XY plane from the squared sum of the coordinate differences;
        /// Math.Abs keeps the result non-negative.
        /// </summary>
        public static double Distance2D(double x1, double y1, double x2, double y2)
        {
            double dx = x1 - x2;
            double dy = y1 - y2;
            return Math.Abs(PathGeometry.SquareRoot(dx * dx + dy * dy, 832, 835));
        }

        /// <summary>
        /// Projects the point onto the segment's line and clamps the projection into the segment,
        /// so endpoints are nearest when the foot falls outside.
        /// </summary>
        public static double PointToSegmentDistance(double px, double py, double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            double nearestX = 0;
            double nearestY = 0;

            // A zero-length segment would give a zero divisor below, so it is treated as the
            // single point x1,y1.
            if (dx == 0 && dy == 0)
            {
                nearestX = x1;
                nearestY = y1;
            }
            else
            {
                // t is the projection parameter: 0 at x1,y1 and 1 at x2,y2; clamping to [0,1]
                // keeps the nearest point on the segment.
                double t = ((px - x1) * dx + (py - y1) * dy) / (dx * dx + dy * dy);
                t = Polyline3D.Min(AngleMath.Max(0d, t, 833, 803), 1d, 282, 336);
                nearestX = x1 + t * dx;
                nearestY = y1 + t * dy;
            }

            return Distance2D(px, py, nearestX, nearestY);
        }

        /// <summary>
        /// Bearing of the arc midpoint is found from the start and end bearings, then placed at the
        /// start's radius from center.
        /// </summary>
        public static Point3D ArcMidpoint(Point3D center, Point3D start, Point3D end, bool forward)
        {
            double startAngle = 0, endAngle = 0, midAngle = 0;

            // Equal start and end describe a full circle, so the point returned lies at the start
            // radius but with a negated distance along the start bearing.
            if (ChartModel.Point3DEquals(start, end, 474, 434))
            {
                return Point3DExtensions.OffsetByPolar(center, Point3DExtensions.Bearing(center, start), -Point3DExtensions.Distance3D(center, start));
            }
            else
            {
                startAngle = Point3DExtensions.Bearing(center, start);
                endAngle = Point3DExtensions.Bearing(center, end);
                // If the two bearings are equal while the points differ, neither branch below runs
                // and the midpoint bearing stays 0.
                midAngle = 0;
                if (forward)
                {
                    if (startAngle < endAngle)
                    {
                        midAngle = startAngle + (endAngle - startAngle) / 2;
                    }
                    else if (startAngle > endAngle)
                    {
                        // Forward sweep across 0: start 300 and end 100 give 300 + (60 + 100) / 2
                        // = 380, wrapped to 20.
                        midAngle = startAngle + (360 - startAngle + endAngle) / 2;
                        if (midAngle > 360)
                            midAngle -= 360;
                    }
                }
                else
                {
                    if (startAngle > endAngle)
                    {
                        midAngle = endAngle + (startAngle - endAngle) / 2;
                    }
                    else if (startAngle < endAngle)
                    {
                        // Backward sweep across 0: start 30 and end 300 give 300 + (60 + 30) / 2 =
                        // 345.
                        midAngle = endAngle + (360 - endAngle + startAngle) / 2;
                        if (midAngle > 360)
                            midAngle -= 360;
                    }
                }
                var radius = Point3DExtensions.Distance3D(center, start);
                return Point3DExtensions.OffsetByPolar(center, midAngle, radius);
            }
        }

        /// <summary>
        /// Returns the bearing that bisects the smaller of the two arcs between the bearings of
        /// first and second, with the bearings ordered so the result does not depend on argument
        /// order.
        /// </summary>
        public static double ArcAngleBetween(Point3D first, Point3D center, Point3D second)
        {
            double angle = 0;

            double up = Point3DExtensions.Bearing(center, first);
            double down = Point3DExtensions.Bearing(center, second);
            if (up > down)
            {
                var tmp = up;
                up = down;
                down = tmp;
            }

            angle = down - up;
            if (angle < 180)
            {
                // Example: bearings 40 and 100 give a span of 60, so 100 - 30 = 70.
                angle = down - angle / 2;
            }
            else
            {
                // The smaller arc passes through 0: bearings 10 and 300 give 300 + (60 + 10) / 2 =
                // 335; a span of exactly 180 also lands here.
                angle = down + (360 - down + up) / 2;
                if (angle > 360)
                    angle -= 360;
            }

            return angle;
        }

        /// <summary>
        /// Returns the smaller angular separation of the two bearings, always within 0 to 180;
        /// bearings 10 and 300 give 70.
        /// </summary>
        public static double ReversedArcAngle(Point3D first, Point3D center, Point3D second)
        {
            double angle;

            double up = Point3DExtensions.Bearing(center, first);
            double down = Point3DExtensions.Bearing(center, second);
            double tmp;
            if (up > down)
            {
                tmp = up;
                up = down;
                down = tmp;
            }
            angle = down - up;
            if (angle < 180)
                return angle;

            return 360 - down + up;
        }

        /// <summary>
        /// Sweep in degrees from first to second going up the bearings; with forward false the
        /// sweep runs from second to first instead.
        /// </summary>
        public static double AngleDelta(Point3D first, Point3D center, Point3D second, bool forward)
        {
            double startAngle = Point3DExtensions.Bearing(center, first);
            double endAngle = Point3DExtensions.Bearing(center, second);
            double delta = 0;

            if (!forward)
            {
                var tmp = startAngle;
                startAngle = endAngle;
                endAngle = tmp;
            }

            // Equal bearings fall to the else branch and give a full 360; start 350 and end 20
            // give 30.
            if (startAngle < endAngle)
                delta = endAngle - startAngle;
            else
                delta = 360 - startAngle + endAngle;

            return delta;
        }

        /// <summary>
        /// Returns an empty array when the circles are too far apart or one lies inside the other,
        /// otherwise two points with Z set to 0.
        /// </summary>
        public static Point3D[] IntersectCircles(Point3D center1, double radius1, Point3D center2, double radius2)
        {
            double distance = Point3DExtensions.Distance3D(center1, center2);
            // These rejection tests use the full 3D center distance, while the construction below
            // works on X and Y only.
            if (distance > radius1 + radius2)
                return new Point3D[0];

            if (distance + Polyline3D.Min(radius1, radius2, 507, 433) < AngleMath.Max(radius1, radius2, 343, 309))
                return new Point3D[0];

            double planarDistance = PathGeometry.SquareRoot(
                (ScriptPanel2.ReadPointX(ref center2, 416, 389) - ScriptPanel2.ReadPointX(ref center1, 422, 387)) * (ScriptPanel2.ReadPointX(ref center2, 836, 865) - ScriptPanel2.ReadPointX(ref center1, 186, 159))
                + (PropertyEditorWindow.ReadPointY(ref center2, 668, 684) - PropertyEditorWindow.ReadPointY(ref center1, 549, 533)) * (PropertyEditorWindow.ReadPointY(ref center2, 43, 27) - PropertyEditorWindow.ReadPointY(ref center1, 473, 489)),
                767, 764);

            // Closed form of the two-circle intersection: this root is four times the area of the
            // triangle with sides planarDistance, radius1 and radius2, and it scales the offset of
            // both points from the chord midpoint.
            double offset = PathGeometry.SquareRoot(((radius1 + radius2) * (radius1 + radius2) - planarDistance * planarDistance) * (planarDistance * planarDistance - (radius2 - radius1) * (radius2 - radius1)), 688, 691);

            // midX and midY locate where the common chord meets the center line, shifted from the
            // centers' midpoint by the difference of the squared radii.
            double midX = (ScriptPanel2.ReadPointX(ref center2, 1013, 976) + ScriptPanel2.ReadPointX(ref center1, 967, 994)) / 2 + (ScriptPanel2.ReadPointX(ref center2, 281, 316) - ScriptPanel2.ReadPointX(ref center1, 345, 380)) * (radius1 * radius1 - radius2 * radius2) / (2 * planarDistance * planarDistance);

            double midY = (PropertyEditorWindow.ReadPointY(ref center2, 410, 426) + PropertyEditorWindow.ReadPointY(ref center1, 309, 261)) / 2 + (PropertyEditorWindow.ReadPointY(ref center2, 265, 313) - PropertyEditorWindow.ReadPointY(ref center1, 892, 844)) * (radius1 * radius1 - radius2 * radius2) / (2 * planarDistance * planarDistance);

            // Worked case: centers (0,0) and (8,0) with radii 5 give offset 48, midpoint (4,0) and
            // points (4,-3) and (4,3); tangent circles give offset 0 and two equal points.
            double x1 = midX + (PropertyEditorWindow.ReadPointY(ref center2, 336, 352) - PropertyEditorWindow.ReadPointY(ref center1, 242, 194)) / (2 * planarDistance * planarDistance) * offset;
            double x2 = midX - (PropertyEditorWindow.ReadPointY(ref center2, 107, 91) - center1.Y) / (2 * planarDistance * planarDistance) * offset;
            double y1 = midY - (center2.X - center1.X) / (2 * planarDistance * planarDistance) * offset;
            double y2 = midY + (center2.X - center1.X) / (2 * planarDistance * planarDistance) * offset;

            var result = new Point3D[2];
            result[0] = new Point3D(x1, y1, 0);
            result[1] = new Point3D(x2, y2, 0);
            return result;
        }

        /// <summary>
        /// Z component of the cross product of two XY vectors; positive when the second vector
        /// turns counterclockwise from the first.
        /// </summary>
        public static double CrossProduct2D(double x1, double y1, double x2, double y2)
        {
            return x1 * y2 - y1 * x2;
        }

        /// <summary>
        /// Zero counts as positive, so the result is only ever -1 or 1.
        /// </summary>
        public static double SignOf(double value)
        {
            int sign;
            if (value < 0)
                sign = -1;
            else
                sign = 1;
            return sign;
        }

        /// <summary>
        /// Signed distance of point from the plane through the three plane points: dot product of
        /// the normal with point minus planeA, divided by the normal length.
        /// </summary>
        public static double SignedAngle(Point3D point, Point3D planeA, Point3D planeB, Point3D planeC)
        {
            Vector3D normal = Point3DExtensions.ToVector(Point3DExtensions.UnitNormal(planeA, planeB, planeC));

            double distance = ScriptHost.DotProductOf(normal, StateChangeEventArgs.PointDifference(point, planeA, 599, 575), 666, 720) / Point3DExtensions.VectorLength(normal);

            return distance;
        }

        /// <summary>
        /// Same signed distance as above with the normal and its length passed in, so one normal
        /// can serve many points.
        /// </summary>
        public static double ParameterAlongAxis(Point3D point, Point3D origin, Vector3D normal, double normalLength)
        {
            return ScriptHost.DotProductOf(normal, StateChangeEventArgs.PointDifference(point, origin, 155, 243), 765, 695) / normalLength;
        }

        /// <summary>
        /// True when the three points do not all lie on one side of the plane through planeA,
        /// planeB and planeC.
        /// </summary>
        public static bool IsArcCrossing(Point3D planeA, Point3D planeB, Point3D planeC, Point3D pointA, Point3D pointB, Point3D pointC)
        {
            double distanceA = SignedAngle(pointA, planeA, planeB, planeC);
            double distanceB = SignedAngle(pointB, planeA, planeB, planeC);

            if (PipeModel.SignOf(distanceA, 943, 919) != PipeModel.SignOf(distanceB, 863, 871))
            {
                return true;
            }

            double distanceC = SignedAngle(pointC, planeA, planeB, planeC);

            if (PipeModel.SignOf(distanceA, 819, 779) != PipeModel.SignOf(distanceC, 178, 138))
            {
                return true;
            }

            // Math.Sign returns 0 for a distance of exactly 0, so a point lying on the plane
            // counts as differing from either side in this last test.
            if (Math.Sign(distanceC) != Math.Sign(distanceB))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Solves planeNormal dot (segmentStart + t * segment - planePoint) = 0 for t; intersection
        /// is written only when True is returned.
        /// </summary>
        public static LineIntersection IntersectLineSegment(Point3D planePoint, Vector3D planeNormal, Point3D segmentStart, Point3D segmentEnd, ref Point3D intersection)
        {
            Vector3D segment = StateChangeEventArgs.PointDifference(segmentEnd, segmentStart, 129, 232);
            Vector3D toStart = StateChangeEventArgs.PointDifference(segmentStart, planePoint, 954, 979);
            double denominator = ScriptHost.DotProductOf(planeNormal, segment, 335, 261);
            double numerator = -ScriptHost.DotProductOf(planeNormal, toStart, 597, 543);

            // A denominator below 1e-08 after ApplyTrig is taken as the segment running parallel
            // to the plane; a zero numerator then means segmentStart lies in the plane.
            if (ArcSegment.ApplyTrig(denominator, 724, 640) < 1e-08)
            {
                if (numerator == 0)
                    return LineIntersection.Coincident;
                return LineIntersection.Parallel;
            }

            // Example: plane z = 0 with normal (0,0,1) and a segment from (0,0,-1) to (0,0,3) give
            // t = 1 / 4 = 0.25 and intersection (0,0,0).
            double t = numerator / denominator;
            if (t < 0 || t > 1)
                return LineIntersection.False;

            intersection = segmentStart + t * segment;
            return LineIntersection.True;
        }

        /// <summary>
        /// Builds the plane normal from three points and hands it, with its length, to
        /// ComputeArcIntersections.
        /// </summary>
        public static Point3D[] IntersectArc(Point3D planeA, Point3D planeB, Point3D planeC, Point3D first, Point3D second, Point3D third)
        {
            Vector3D normal = Point3DExtensions.ToVector(Point3DExtensions.UnitNormal(planeA, planeB, planeC));

            return ComputeArcIntersections(planeA, normal, Point3DExtensions.VectorLength(normal), first, second, third);
        }

        /// <summary>
        /// Tests the edges first-second, first-third and third-second against the plane and
        /// collects the crossing points; with a two-valued sign test either no edge or exactly two
        /// edges change sign, so the result has zero or two points.
        /// </summary>
        public static Point3D[] ComputeArcIntersections(Point3D planePoint, Vector3D normal, double normalLength, Point3D first, Point3D second, Point3D third)
        {
            Point3D[] intersections = new Point3D[0];

            double firstSide = ParameterAlongAxis(first, planePoint, normal, normalLength);
            double secondSide = ParameterAlongAxis(second, planePoint, normal, normalLength);
            double thirdSide = ParameterAlongAxis(third, planePoint, normal, normalLength);

            bool hasFirst = false;

            if (PipeModel.SignOf(firstSide, 9, 49) != PipeModel.SignOf(secondSide, 237, 213))
            {
                intersections = new Point3D[2];
                // A crossing edge that fails the line-plane solve makes the whole result empty
                // rather than partial.
                if (IntersectLineSegment(planePoint, normal, first, second, ref intersections[0]) != LineIntersection.True)
                    return new Point3D[0];
                hasFirst = true;
            }

            if (PipeModel.SignOf(firstSide, 720, 744) != PipeModel.SignOf(thirdSide, 787, 811))
            {
                if (hasFirst)
                {
                    // Both edges from first cross, so second and third are on one side and the
                    // third-second test below cannot fire.
                    IntersectLineSegment(planePoint, normal, first, third, ref intersections[1]);
                }
                else
                {
                    intersections = new Point3D[2];
                    if (IntersectLineSegment(planePoint, normal, first, third, ref intersections[0]) != LineIntersection.True)
                        return new Point3D[0];
                }
            }

            if (PipeModel.SignOf(thirdSide, 523, 563) != PipeModel.SignOf(secondSide, 728, 736))
            {
                // Reached with one crossing already in slot 0, so this edge fills slot 1.
                if (IntersectLineSegment(planePoint, normal, third, second, ref intersections[1]) != LineIntersection.True)
                    return new Point3D[0];
            }

            return intersections;
        }

        /// <summary>
        /// Forwards to Color.FromRgb, which gives a fully opaque color.
        /// </summary>
        internal static Color ColorFromRgb(byte red, byte green, byte blue, int key1, int key2)
        {
            return Color.FromRgb(red, green, blue);
        }

        /// <summary>
        /// Reads the whole file into one string; File.ReadAllText throws if the path cannot be
        /// read.
        /// </summary>
        internal static string ReadTextFile(string path, int key1, int key2)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// XGraphics.Restore brings back the most recently saved graphics state, so a matching Save
        /// must have come first.
        /// </summary>
        internal static void RestoreGraphicsState(XGraphics graphics, int key1, int key2)
        {
            graphics.Restore();
        }
    }
}
