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
            return ceu == 360;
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
            ces = new Point(center.X, center.Y);
            cet = clockwise;
            RecalculateArc();
        }

        /// <summary>Creates an arc by start point, end point, center and direction.</summary>
        public EdgeArc(Point start, Point end, Point center, Boolean clockwise, int index)
            : base(start, end, index)
        {
            ces = new Point(center.X, center.Y);
            cet = clockwise;
            RecalculateArc();
        }

        #endregion

        #region Methods

        /// <inheritdoc/>
        protected override void RecalculateArc()
        {
            // Clearing the cached bounds makes the next GetBounds call rebuild them from the
            // recalculated geometry.
            cez = Rect.Empty;
            #region Calculate radius.
            radius = PointMath.DistanceBetween(ces, ceq);
            #endregion
            #region Calculate angle.
            double startAngle = PointMath.BearingTo(ces, ceq);
            double endAngle = PointMath.BearingTo(ces, cer);
            // Equal start and end angles count as a full circle, so a segment whose start and end
            // coincide sweeps 360 degrees.
            if (startAngle == endAngle)
                ceu = 360;
            else
            {
                if (cet)
                {
                    #region Clockwise.
                    // The clockwise sweep wraps through 360 when the end angle is smaller. For
                    // example, start 350 and end 10 give 360 - 350 + 10 = 20 degrees.
                    if (startAngle < endAngle)
                        ceu = endAngle - startAngle;
                    else
                        ceu = 360.0 - startAngle + endAngle;
                    #endregion
                }
                else
                {
                    #region Counterclockwise.
                    // This mirrors the clockwise case. For example, start 10 and end 350 give 10 +
                    // (360 - 350) = 20 degrees.
                    if (startAngle > endAngle)
                        ceu = startAngle - endAngle;
                    else
                        ceu = startAngle + (360.0 - endAngle);
                    #endregion
                }
            }
            #region Fix up angles.
            // Length in the same units as the radius. For example, radius 10 with a 90 degree
            // sweep gives 10 * 90 * PI / 180 ≈ 15.71.
            if (ceu == 360)
                cev = radius * 2 * Math.PI;
            else
                cev = radius * ceu * Math.PI / 180f;
            #endregion
            #endregion
            #region Calculate middle.
            // For a partial arc the center is rebuilt from the start and end points, so it stays
            // consistent with radius and sweep. A full circle keeps the center it was given.
            if (ceu != 360)
            {
                Point middle = PointMath.Halfway(ceq, cer);
                double angle = PointMath.BearingTo(middle, cer);
                if (cet)
                    angle += 90;
                else
                    angle -= 90;
                double distance = PointMath.DistanceBetween(ceq, middle);
                if (angle >= 360)
                    angle -= 360;
                // When distance exceeds radius the square root below would be NaN, so the given
                // center is kept instead.
                if (distance <= radius)
                {
                    #region Calculate extra angle.
                    double offset = Math.Sqrt(radius * radius - distance * distance);
                    // Sweeps under 180 degrees place the center on one side of the chord and
                    // larger sweeps on the other. Flipping this test swaps minor and major arcs.
                    if (ceu < 180)
                        ces = PointMath.PolarOffset(middle, angle, offset);
                    else
                        ces = PointMath.PolarOffset(middle, angle, -offset);
                    #endregion
                }
            }
            #region Fix middle angle.
            Double middleAngle = 0;
            if (cet)
            {
                #region Clockwise.
                // When startAngle equals endAngle neither branch runs and middleAngle stays 0.
                if (startAngle < endAngle)
                    middleAngle = startAngle + (endAngle - startAngle) / 2;
                else if (startAngle > endAngle)
                {
                    // The half sweep wraps past 360. For example, start 340 and end 40 give a
                    // sweep of 60 and a middle of 370, stored as 10.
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
                    // For example, counterclockwise start 40 and end 340 give a sweep of 60 and a
                    // middle of 340 + 30 = 370, stored as 10.
                    double sweep = 360.0 - endAngle + startAngle;
                    middleAngle = endAngle + sweep / 2;
                    if (middleAngle > 360)
                        middleAngle -= 360;
                }
                #endregion
            }
            #endregion
            // This runs after the center has been recomputed, so it uses the adjusted ces.
            midPoint = PointMath.PolarOffset(ces, middleAngle, radius);
            cfa = CalculateLength();
            #endregion
        }

        /// <summary>Calculates the arc length.</summary>
        double CalculateLength()
        {
            if (IsFullCircle())
                return radius * 2 * Math.PI;
            return radius * ceu * Math.PI / 180f;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return ceq.ToString() + " " + cer.ToString() + " " + ces.ToString();
        }
        #region Change

        /// <inheritdoc/>
        public override void FlipDirection()
        {
            base.FlipDirection();
            cet = !cet;
            RecalculateArc();
        }
        #endregion
        #region Copy

        /// <inheritdoc/>
        public override Edge Clone()
        {
            return new EdgeArc(ceq, cer, ces, cet);
        }
        #endregion
        #region Extents

        /// <inheritdoc/>
        public override Rect GetBounds()
        {
            // Bounds are cached in cez until RecalculateArc empties them again.
            if (!cez.IsEmpty)
                return cez;
            Point maxYPoint = new Point(ces.X, ces.Y + Radius());
            Point minXPoint = new Point(ces.X - Radius(), ces.Y);
            Point minYPoint = new Point(ces.X, ces.Y - Radius());
            Point maxXPoint = new Point(ces.X + Radius(), ces.Y);
            Boolean onMaxX = ContainsPoint(maxXPoint);
            Boolean onMaxY = ContainsPoint(maxYPoint);
            Boolean onMinX = ContainsPoint(minXPoint);
            Boolean onMinY = ContainsPoint(minYPoint);
            Double minX = Math.Min(ceq.X, cer.X);
            Double maxY = Math.Max(ceq.Y, cer.Y);
            Double maxX = Math.Max(ceq.X, cer.X);
            Double minY = Math.Min(ceq.Y, cer.Y);
            // If the arc passes an extreme point of its circle, that side of the box reaches the
            // full radius. If it passes only a perpendicular extreme, the box is widened at least
            // to the center coordinate.
            if (onMinX)
                minX = minXPoint.X;
            else if (onMaxY || onMinY)
                minX = Math.Min(minX, ces.X);
            if (onMinY)
                minY = minYPoint.Y;
            else if (onMaxX || onMinX)
                minY = Math.Min(minY, ces.Y);
            if (onMaxX)
                maxX = maxXPoint.X;
            else if (onMaxY || onMinY)
                maxX = Math.Max(maxX, ces.X);
            if (onMaxY)
                maxY = maxYPoint.Y;
            else if (onMaxX || onMinX)
                maxY = Math.Max(maxY, ces.Y);
            // Min and Abs keep the width and height non-negative whatever order the values ended
            // in.
            cez = new Rect(Math.Min(minX, maxX), Math.Min(minY, maxY), Math.Abs(maxX - minX), Math.Abs(minY - maxY));
            return cez;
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
            if (ceu == 360)
            {
                // A full circle has no natural end, so the point directly above the center
                // (center.Y + radius) serves as the end of the kept part.
                EdgeArc circlePart = new EdgeArc(point, new Point(ces.X, ces.Y + radius), ces, cet);
                // The arc is kept only when SweepAngle does not exceed this sweep and the distance test
                // against cfb * 2 passes. Otherwise a straight Edge joins the same two points.
                if (circlePart.SweepAngle() <= ceu && PointMath.DistanceBetween(circlePart.GetMidPoint(), PointMath.Halfway(point, circlePart.EndVertex())) >= cfb * 2)
                    return circlePart;
                return new Edge(point, cer);
            }
            EdgeArc arcPart = new EdgeArc(point, cer, ces, cet);
            if (arcPart.SweepAngle() <= ceu && PointMath.DistanceBetween(arcPart.GetMidPoint(), PointMath.Halfway(point, cer)) >= cfb * 2)
                return arcPart;
            return new Edge(point, cer);
        }

        /// <inheritdoc/>
        public override Edge CutAfterPoint(Point point)
        {
            if (ceu == 360)
            {
                // The part after the cut starts at the point above the center, mirroring
                // CutBeforePoint.
                EdgeArc circlePart = new EdgeArc(new Point(ces.X, ces.Y + radius), point, ces, cet);
                if (circlePart.SweepAngle() <= ceu && PointMath.DistanceBetween(circlePart.GetMidPoint(), PointMath.Halfway(point, circlePart.StartVertex())) >= cfb * 2)
                    return circlePart;
                return new Edge(ceq, point);
            }
            EdgeArc arcPart = new EdgeArc(ceq, point, ces, cet);
            // The same acceptance test as CutBeforePoint, measured against the start point ceq.
            if (arcPart.SweepAngle() <= ceu && PointMath.DistanceBetween(arcPart.GetMidPoint(), PointMath.Halfway(point, ceq)) >= cfb * 2)
                return arcPart;
            return new Edge(ceq, point);
        }

        /// <inheritdoc/>
        public override Edge RotateAround(Double angle, Point center)
        {
            // Clone keeps this arc unchanged. Points are transformed directly on the copy without
            // calling RecalculateArc.
            EdgeArc arc = (EdgeArc)Clone();
            Matrix matrix = new Matrix();
            matrix.RotateAt(angle, center.X, center.Y);
            arc.ceq = matrix.Transform(arc.ceq);
            arc.cer = matrix.Transform(arc.cer);
            arc.ces = matrix.Transform(arc.ces);
            arc.midPoint = matrix.Transform(arc.midPoint);
            return arc;
        }

        /// <inheritdoc/>
        public override Edge TransformBy(Matrix matrix)
        {
            EdgeArc arc = (EdgeArc)Clone();
            arc.ceq = matrix.Transform(arc.ceq);
            arc.cer = matrix.Transform(arc.cer);
            arc.ces = matrix.Transform(arc.ces);
            if (matrix.Determinant < 0)
                arc.cet = !arc.cet;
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
            Double centerDistance = PointMath.DistanceBetween(ces, other.GetCenter());
            Double radius1 = Radius();
            Double radius2 = other.Radius();
            // Circles farther apart than the sum of their radii cannot meet.
            if (centerDistance > radius1 + radius2)
                return new Point[] { };
            // One circle lying wholly inside the other also has no crossing.
            if (centerDistance + Math.Min(radius1, radius2) < Math.Max(radius1, radius2))
                return new Point[] { };
            #region Circle x circle.
            Point otherCenter = other.GetCenter();
            Point center = GetCenter();
            Double deltaX = otherCenter.X - center.X;
            Double deltaY = otherCenter.Y - center.Y;
            Double distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            // Concentric circles return no points, even when they coincide. This also avoids
            // dividing by zero below.
            if (distance == 0)
                return new Point[] { };
            // Worked example: centers (0,0) and (2,0) with both radii 2 give root = sqrt((16 - 4)
            // * 4) ≈ 6.93 and base (1,0). The points are (1, -1.73) and (1, 1.73).
            Double root = Math.Sqrt(((radius1 + radius2) * (radius1 + radius2) - distance * distance) * (distance * distance - (radius2 - radius1) * (radius2 - radius1)));
            Double baseX = (otherCenter.X + center.X) / 2 + deltaX * (radius1 * radius1 - radius2 * radius2) / (2 * distance * distance);
            Double baseY = (otherCenter.Y + center.Y) / 2 + deltaY * (radius1 * radius1 - radius2 * radius2) / (2 * distance * distance);
            Double x1 = baseX + deltaY / (2 * distance * distance) * root;
            Double x2 = baseX - deltaY / (2 * distance * distance) * root;
            Double y1 = baseY - deltaX / (2 * distance * distance) * root;
            Double y2 = baseY + deltaX / (2 * distance * distance) * root;
            // Tangent circles yield two identical points, which are collapsed to one.
            if (x1 == x2 && y1 == y2)
                return new Point[] { new Point(x1, y1) };
            return new Point[] { new Point(x1, y1), new Point(x2, y2) };
            #endregion
        }

        /// <inheritdoc/>
        public override Boolean ContainsPoint(Point point)
        {
            // Endpoints are matched by exact equality, because the angle tests below use strict
            // comparisons that exclude them.
            if (point == ceq)
                return true;
            if (point == cer)
                return true;
            if (ceu == 360)
            {
                Double distance = PointMath.DistanceBetween(point, ces);
                if (distance >= radius + cfb)
                    return true;
                return distance <= radius + cfb;
            }
            Double angle = PointMath.BearingTo(ces, point);
            Double startAngle = PointMath.BearingTo(ces, ceq);
            Double endAngle = PointMath.BearingTo(ces, cer);
            if (cet)
            {
                if (startAngle < endAngle)
                {
                    if (angle > startAngle && angle < endAngle)
                        return true;
                }
                if (startAngle > endAngle)
                {
                    // A clockwise arc that wraps through 0 contains angles above the start or
                    // below the end.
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
                    // A counterclockwise arc that wraps through 0 contains angles below the start
                    // or above the end.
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
            parts[0] = CreateArcOrLine(ceq, point, ces, cet);
            parts[1] = CreateArcOrLine(point, cer, ces, cet);
            return parts;
        }

        private Edge CreateArcOrLine(Point start, Point end, Point center, Boolean clockwise)
        {
            EdgeArc arc = new EdgeArc(start, end, center, clockwise);
            // Pieces sweeping under 1 degree or over 359 degrees become straight edges between the
            // same points.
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
