/*
 * The EdgeArc class is a 2-D circular arc edge built from a start point, an end point, a centre
 * and a clockwise flag. RecalculateArc derives the radius, the sweep in degrees, the length, the
 * midpoint and a refitted centre from those fields. The constructors, FlipDirection and
 * TransformBy all end by calling it, so any change to the stored points must be followed by it to
 * keep the derived fields in step. GetBounds caches its rectangle until the next recalculation.
 * Cutting and splitting build new arcs on the same centre and direction, and fall back to a
 * straight Edge when the piece is too flat or too close to a full turn.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>Arc.</summary>
    public class EdgeArc : Edge
    {
        #region Properties

        /// <summary>Arc radius.</summary>
        private Double radius;

        /// <inheritdoc/>
        public override bool IsArc()
        {
            return true;
        }

        /// <inheritdoc/>
        public override double Radius()
        {
            return radius;
        }

        /// <inheritdoc/>
        public override bool IsFullCircle()
        {
            // A sweep of exactly 360 is set only when the start and end bearings from the centre
            // are equal, for example when start and end are the same point.
            return sweepAngle == 360;
        }

        /// <inheritdoc/>
        public override bool IsReversed()
        {
            return false;
        }

        #endregion

        #region Contructors

        /// <summary>Creates an arc by start point, end point, center and direction.</summary>
        public EdgeArc(Point start, Point end, Point center, Boolean clockwise)
            : base(start, end)
        {
            centerPoint = new Point(center.X, center.Y);
            isClockwise = clockwise;
            // isClockwise must be assigned before this call because the sweep and the refitted
            // centre both depend on it.
            RecalculateArc();
        }

        /// <summary>Creates an arc by start point, end point, center and direction.</summary>
        public EdgeArc(Point start, Point end, Point center, Boolean clockwise, int index)
            : base(start, end, index)
        {
            centerPoint = new Point(center.X, center.Y);
            isClockwise = clockwise;
            // Same steps as the constructor above, with the index passed through to the base edge.
            RecalculateArc();
        }

        #endregion

        #region Methods

        /// <inheritdoc/>
        protected override void RecalculateArc()
        {
            // Emptying the cache forces GetBounds to rebuild the box from the new geometry.
            cachedBounds = Rect.Empty;
            #region Calculate radius.
            // The radius is measured to the start point only, so an end point off that circle is
            // absorbed by the centre refit below.
            radius = PointMath.DistanceBetween(centerPoint, startPoint);
            #endregion
            #region Calculate angle.
            double startAngle = PointMath.BearingTo(centerPoint, startPoint);
            double endAngle = PointMath.BearingTo(centerPoint, endPoint);
            if (startAngle == endAngle)
                sweepAngle = 360;
            else
            {
                if (isClockwise)
                {
                    #region Clockwise.
                    // Clockwise sweeps run from the start bearing up to the end bearing, wrapping
                    // past 360: start 30, end 120 gives 90; start 300, end 60 gives 360 - 300 + 60
                    // = 120.
                    if (startAngle < endAngle)
                        sweepAngle = endAngle - startAngle;
                    else
                        sweepAngle = 360.0 - startAngle + endAngle;
                    #endregion
                }
                else
                {
                    #region Counterclockwise.
                    // Counterclockwise sweeps run downward: start 120, end 30 gives 90; start 30,
                    // end 300 gives 30 + (360 - 300) = 90.
                    if (startAngle > endAngle)
                        sweepAngle = startAngle - endAngle;
                    else
                        sweepAngle = startAngle + (360.0 - endAngle);
                    #endregion
                }
            }
            #region Fix up angles.
            // Example: radius 2 and sweep 90 give 2 * 90 * pi / 180, which is pi, about 3.14.
            if (sweepAngle == 360)
                measuredLength = radius * 2 * Math.PI;
            else
                measuredLength = radius * sweepAngle * Math.PI / 180f;
            #endregion
            #endregion
            #region Calculate middle.
            // The centre is refitted on the perpendicular through the chord midpoint, at sqrt(r^2
            // - d^2) from it, where d is half the chord. With radius 5 and half-chord 4 the offset
            // is 3. The offset goes to the other side when the sweep is 180 or more.
            if (sweepAngle != 360)
            {
                Point middle = PointMath.Halfway(startPoint, endPoint);
                double angle = PointMath.BearingTo(middle, endPoint);
                if (isClockwise)
                    angle += 90;
                else
                    angle -= 90;
                double distance = PointMath.DistanceBetween(startPoint, middle);
                if (angle >= 360)
                    angle -= 360;
                // When half the chord exceeds the radius the square root would be undefined, so
                // the given centre is kept.
                if (distance <= radius)
                {
                    #region Calculate extra angle.
                    double offset = Math.Sqrt(radius * radius - distance * distance);
                    if (sweepAngle < 180)
                        centerPoint = PointMath.PolarOffset(middle, angle, offset);
                    else
                        centerPoint = PointMath.PolarOffset(middle, angle, -offset);
                    #endregion
                }
            }
            #region Fix middle angle.
            // The midpoint bearing halves the sweep in the same direction as above. A full circle
            // leaves it at 0.
            Double middleAngle = 0;
            if (isClockwise)
            {
                #region Clockwise.
                if (startAngle < endAngle)
                    middleAngle = startAngle + (endAngle - startAngle) / 2;
                else if (startAngle > endAngle)
                {
                    // Clockwise start 330, end 90: sweep 120, so 330 + 60 = 390, which wraps to
                    // 30.
                    double sweep = 360.0 - startAngle + endAngle;
                    middleAngle = startAngle + sweep / 2;
                    if (middleAngle > 360)
                        middleAngle -= 360;
                }
                #endregion
            }
            else
            {
                #region Counterclockwise.
                if (startAngle > endAngle)
                    middleAngle = endAngle + (startAngle - endAngle) / 2;
                else if (startAngle < endAngle)
                {
                    // Counterclockwise start 30, end 300: sweep 360 - 300 + 30 = 90, so 300 + 45 =
                    // 345.
                    double sweep = 360.0 - endAngle + startAngle;
                    middleAngle = endAngle + sweep / 2;
                    if (middleAngle > 360)
                        middleAngle -= 360;
                }
                #endregion
            }
            #endregion
            // This runs after the center has been recomputed, so it uses the adjusted centerPoint.
            midPoint = PointMath.PolarOffset(centerPoint, middleAngle, radius);
            // This uses the same formula as measuredLength above, with the full-circle case chosen
            // through IsFullCircle.
            segmentLength = CalculateLength();
            #endregion
        }

        /// <summary>Calculates the arc length.</summary>
        double CalculateLength()
        {
            if (IsFullCircle())
                return radius * 2 * Math.PI;
            return radius * sweepAngle * Math.PI / 180f;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Prints the start, end and centre points in that order, separated by spaces.
            return startPoint.ToString() + " " + endPoint.ToString() + " " + centerPoint.ToString();
        }
        #region Change

        /// <inheritdoc/>
        public override void FlipDirection()
        {
            base.FlipDirection();
            isClockwise = !isClockwise;
            // Recalculating after the flag changes keeps the sweep, length, midpoint and cached
            // bounds in step with the new direction.
            RecalculateArc();
        }
        #endregion
        #region Copy

        /// <inheritdoc/>
        public override Edge Clone()
        {
            // The copy is built from the current, possibly refitted, centre through the
            // constructor without an index, so it reruns RecalculateArc.
            return new EdgeArc(startPoint, endPoint, centerPoint, isClockwise);
        }
        #endregion
        #region Extents

        /// <inheritdoc/>
        public override Rect GetBounds()
        {
            // Bounds are cached in cachedBounds until RecalculateArc empties them again.
            if (!cachedBounds.IsEmpty)
                return cachedBounds;
            // These are the four axis-extreme points of the full circle. Each one that lies on the
            // arc pushes the box out to the circle's edge on that side.
            Point maxYPoint = new Point(centerPoint.X, centerPoint.Y + Radius());
            Point minXPoint = new Point(centerPoint.X - Radius(), centerPoint.Y);
            Point minYPoint = new Point(centerPoint.X, centerPoint.Y - Radius());
            Point maxXPoint = new Point(centerPoint.X + Radius(), centerPoint.Y);
            Boolean onMaxX = ContainsPoint(maxXPoint);
            Boolean onMaxY = ContainsPoint(maxYPoint);
            Boolean onMinX = ContainsPoint(minXPoint);
            Boolean onMinY = ContainsPoint(minYPoint);
            Double minX = Math.Min(startPoint.X, endPoint.X);
            Double maxY = Math.Max(startPoint.Y, endPoint.Y);
            Double maxX = Math.Max(startPoint.X, endPoint.X);
            Double minY = Math.Min(startPoint.Y, endPoint.Y);
            // If the arc reaches the top or bottom extreme but not the left one, it still crosses
            // the centre's X, so minX is widened at least to centerPoint.X. The other three sides
            // follow the same rule.
            if (onMinX)
                minX = minXPoint.X;
            else if (onMaxY || onMinY)
                minX = Math.Min(minX, centerPoint.X);
            if (onMinY)
                minY = minYPoint.Y;
            else if (onMaxX || onMinX)
                minY = Math.Min(minY, centerPoint.Y);
            if (onMaxX)
                maxX = maxXPoint.X;
            else if (onMaxY || onMinY)
                maxX = Math.Max(maxX, centerPoint.X);
            if (onMaxY)
                maxY = maxYPoint.Y;
            else if (onMaxX || onMinX)
                maxY = Math.Max(maxY, centerPoint.Y);
            // Min and Abs keep the Rect's origin at the lower corner and its width and height
            // non-negative.
            cachedBounds = new Rect(Math.Min(minX, maxX), Math.Min(minY, maxY), Math.Abs(maxX - minX), Math.Abs(minY - maxY));
            return cachedBounds;
        }

        /// <inheritdoc/>
        public override Boolean OverlapsSegment(Edge other)
        {
            return false;
        }
        #endregion
        #region Offset

        /// <inheritdoc/>
        public override Edge CutBeforePoint(Point point)
        {
            // A full circle is cut from the given point up to its top point, at centre Y plus the
            // radius.
            if (sweepAngle == 360)
            {
                EdgeArc circlePart = new EdgeArc(point, new Point(centerPoint.X, centerPoint.Y + radius), centerPoint, isClockwise);
                // The arc is kept only when SweepAngle does not exceed this sweep and the distance test
                // against tolerance * 2 passes. Otherwise a straight Edge joins the same two points.
                if (circlePart.SweepAngle() <= sweepAngle && PointMath.DistanceBetween(circlePart.GetMidPoint(), PointMath.Halfway(point, circlePart.EndVertex())) >= tolerance * 2)
                    return circlePart;
                return new Edge(point, endPoint);
            }
            // For an ordinary arc, the part from the point to the end keeps the same centre and
            // direction.
            EdgeArc arcPart = new EdgeArc(point, endPoint, centerPoint, isClockwise);
            if (arcPart.SweepAngle() <= sweepAngle && PointMath.DistanceBetween(arcPart.GetMidPoint(), PointMath.Halfway(point, endPoint)) >= tolerance * 2)
                return arcPart;
            return new Edge(point, endPoint);
        }

        /// <inheritdoc/>
        public override Edge CutAfterPoint(Point point)
        {
            if (sweepAngle == 360)
            {
                // A full circle is cut from its top point round to the given point.
                EdgeArc circlePart = new EdgeArc(new Point(centerPoint.X, centerPoint.Y + radius), point, centerPoint, isClockwise);
                if (circlePart.SweepAngle() <= sweepAngle && PointMath.DistanceBetween(circlePart.GetMidPoint(), PointMath.Halfway(point, circlePart.StartVertex())) >= tolerance * 2)
                    return circlePart;
                return new Edge(startPoint, point);
            }
            // For an ordinary arc, the part from the start to the point keeps the same centre and
            // direction.
            EdgeArc arcPart = new EdgeArc(startPoint, point, centerPoint, isClockwise);
            // The same acceptance test as CutBeforePoint, measured against the start point startPoint.
            if (arcPart.SweepAngle() <= sweepAngle && PointMath.DistanceBetween(arcPart.GetMidPoint(), PointMath.Halfway(point, startPoint)) >= tolerance * 2)
                return arcPart;
            return new Edge(startPoint, point);
        }

        /// <inheritdoc/>
        public override Edge RotateAround(Double angle, Point center)
        {
            // A rotation keeps the radius and sweep, so the points are moved directly without
            // RecalculateArc. The clone's constructor has already emptied cachedBounds, so the box
            // is rebuilt from the rotated centre. RotateAt takes the angle in degrees.
            EdgeArc arc = (EdgeArc)Clone();
            Matrix matrix = new Matrix();
            matrix.RotateAt(angle, center.X, center.Y);
            arc.startPoint = matrix.Transform(arc.startPoint);
            arc.endPoint = matrix.Transform(arc.endPoint);
            arc.centerPoint = matrix.Transform(arc.centerPoint);
            arc.midPoint = matrix.Transform(arc.midPoint);
            return arc;
        }

        /// <inheritdoc/>
        public override Edge TransformBy(Matrix matrix)
        {
            EdgeArc arc = (EdgeArc)Clone();
            arc.startPoint = matrix.Transform(arc.startPoint);
            arc.endPoint = matrix.Transform(arc.endPoint);
            arc.centerPoint = matrix.Transform(arc.centerPoint);
            // A negative determinant means the matrix mirrors, which reverses the turning sense.
            // Flipping the flag keeps the same set of points on the arc.
            if (matrix.Determinant < 0)
                arc.isClockwise = !arc.isClockwise;
            // The radius is refitted from the transformed start point, so under uneven scaling the
            // result stays circular.
            arc.RecalculateArc();
            return arc;
        }
        #endregion
        #region Intersections

        /// <inheritdoc/>
        public override Point[] IntersectWith(Edge other)
        {
            if (!other.IsArc())
                return other.IntersectWith(this);
            Double centerDistance = PointMath.DistanceBetween(centerPoint, other.GetCenter());
            Double radius1 = Radius();
            Double radius2 = other.Radius();
            // The circles are too far apart to meet.
            if (centerDistance > radius1 + radius2)
                return new Point[] { };
            // One circle lies wholly inside the other. Example: radii 5 and 1 with centres 2 apart
            // give 2 + 1 < 5, so there are no points.
            if (centerDistance + Math.Min(radius1, radius2) < Math.Max(radius1, radius2))
                return new Point[] { };
            #region Circle x circle.
            Point otherCenter = other.GetCenter();
            Point center = GetCenter();
            Double deltaX = otherCenter.X - center.X;
            Double deltaY = otherCenter.Y - center.Y;
            Double distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            // Concentric circles give no points, which also avoids dividing by zero below.
            if (distance == 0)
                return new Point[] { };
            // Example: centres (0,0) and (6,0) with both radii 5 give d = 6 and root = sqrt(64 *
            // 36) = 48. The base point is (3,0), and the results are (3,-4) and (3,4). These are
            // points of the two full circles; the sweep ranges are not tested.
            Double root = Math.Sqrt(((radius1 + radius2) * (radius1 + radius2) - distance * distance) * (distance * distance - (radius2 - radius1) * (radius2 - radius1)));
            Double baseX = (otherCenter.X + center.X) / 2 + deltaX * (radius1 * radius1 - radius2 * radius2) / (2 * distance * distance);
            Double baseY = (otherCenter.Y + center.Y) / 2 + deltaY * (radius1 * radius1 - radius2 * radius2) / (2 * distance * distance);
            Double x1 = baseX + deltaY / (2 * distance * distance) * root;
            Double x2 = baseX - deltaY / (2 * distance * distance) * root;
            Double y1 = baseY - deltaX / (2 * distance * distance) * root;
            Double y2 = baseY + deltaX / (2 * distance * distance) * root;
            // Tangent circles make root zero, so both results coincide and only one point is
            // returned.
            if (x1 == x2 && y1 == y2)
                return new Point[] { new Point(x1, y1) };
            return new Point[] { new Point(x1, y1), new Point(x2, y2) };
            #endregion
        }

        /// <inheritdoc/>
        public override Boolean ContainsPoint(Point point)
        {
            // Exact endpoint matches count as on the arc before any angle test.
            if (point == startPoint)
                return true;
            if (point == endPoint)
                return true;
            if (sweepAngle == 360)
            {
                Double distance = PointMath.DistanceBetween(point, centerPoint);
                if (distance >= radius + tolerance)
                    return true;
                return distance <= radius + tolerance;
            }
            // The point's bearing must fall strictly inside the sweep, using the same direction
            // convention as RecalculateArc. Only the bearing is tested here, not the distance from
            // the centre.
            Double angle = PointMath.BearingTo(centerPoint, point);
            Double startAngle = PointMath.BearingTo(centerPoint, startPoint);
            Double endAngle = PointMath.BearingTo(centerPoint, endPoint);
            if (isClockwise)
            {
                if (startAngle < endAngle)
                {
                    if (angle > startAngle && angle < endAngle)
                        return true;
                }
                if (startAngle > endAngle)
                {
                    // Wrapping clockwise case: start 300, end 60 accepts bearing 10 because it is
                    // below 60.
                    if (angle < endAngle || angle > startAngle)
                        return true;
                }
                return false;
            }
            else
            {
                if (startAngle > endAngle)
                {
                    if (angle < startAngle && angle > endAngle)
                        return true;
                }
                if (startAngle < endAngle)
                {
                    if (angle < startAngle || angle > endAngle)
                        return true;
                }
                return false;
            }
        }
        #endregion
        #region Translation

        /// <inheritdoc/>
        public override Edge[] SplitAtPoint(Point point)
        {
            Edge[] parts = new Edge[2];
            // Both pieces keep the centre and direction, and each may come back as a straight
            // Edge.
            parts[0] = CreateArcOrLine(startPoint, point, centerPoint, isClockwise);
            parts[1] = CreateArcOrLine(point, endPoint, centerPoint, isClockwise);
            return parts;
        }

        private Edge CreateArcOrLine(Point start, Point end, Point center, Boolean clockwise)
        {
            EdgeArc arc = new EdgeArc(start, end, center, clockwise);
            // Pieces under 1 degree or over 359 degrees become lines. Splitting exactly at the
            // start point gives the first piece equal bearings, so its sweep is 360 and it becomes
            // a zero-length line.
            if (arc.SweepAngle() < 1)
                return new Edge(start, end);
            if (arc.SweepAngle() > 359)
                return new Edge(start, end);
            return arc;
        }
        #endregion
        #endregion
    }
}
