/*
 * Rounds the corner where two shapes meet by fitting an arc of the given radius tangent to both,
 * for line-line, arc-arc, line-arc and arc-line pairs. The method first decides which shape leads
 * into the corner and which trails out of it. It then computes the arc's center and two tangent
 * points, trims each shape to its tangent point, and builds a new three-point arc. The
 * Sibling/Parent link between the two shapes is cleared during the work and restored only when the
 * method gives up early. All work sits between BeginEdit and EndEdit, and each return path calls
 * EndEdit first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using PririTra.Script;

namespace Geometry
{
    public partial class LayoutState : LayoutBase
    {
        public List<Shape2> FindRoute(Shape2 first, Shape2 second, double radius)
        {
            this.BeginEdit();
            Shape2 leading;
            Shape2 trailing;

            Point3D start = new Point3D();
            Point3D corner = new Point3D();
            Point3D end = new Point3D();
            Point3D center = new Point3D();
            Point3D startTangent = new Point3D();
            Point3D endTangent = new Point3D();

            // A shape whose Sibling is the other shape is taken as the leading one. Otherwise
            // second is assumed to lead, and the endpoint tests below can override that.
            if (first.Sibling() == second)
            {
                leading = first;
            }
            else
            {
                leading = second;
            }

            if (leading == first)
            {
                trailing = second;
            }
            else
            {
                trailing = first;
            }

            // These tests run only when neither link ties the two shapes together. If both max
            // points coincide, or both min points coincide, one shape gets SwapNeighbours. The
            // max-to-min tests that follow then decide which shape leads.
            if (first.Sibling() != second && first.Parent() != second)
            {
                if (PointMath.Distance(first.MaxPoint(), second.MaxPoint()) < CurveMath.Epsilon)
                {
                    second.SwapNeighbours();
                }
                else if (PointMath.Distance(first.MinPoint(), second.MinPoint()) < CurveMath.Epsilon)
                {
                    first.SwapNeighbours();
                }

                if (PointMath.Distance(first.MaxPoint(), second.MinPoint()) < CurveMath.Epsilon)
                {
                    leading = first;
                    trailing = second;
                }
                else if (PointMath.Distance(first.MinPoint(), second.MaxPoint()) < CurveMath.Epsilon)
                {
                    leading = second;
                    trailing = first;
                }
            }

            // The corner is taken as the leading shape's end point. Start and end are the far
            // points of the two shapes, and the line-line case relies on them.
            start = leading.Points2().StartPoint();
            corner = leading.Points2().EndPoint();
            end = trailing.Points2().EndPoint();
            // The links are saved before being cleared, so each early return can put them back
            // unchanged. On success they stay null, because the fillet now sits between the two
            // shapes.
            Shape2 leadingSibling = leading.Sibling();
            Shape2 trailingParent = trailing.Parent();
            leading.Sibling(null);
            trailing.Parent(null);

            if (leading.Layout() == ShapeKind.Line && trailing.Layout() == ShapeKind.Line)
            {
                // Two lines with the same direction on both sides of the corner have no corner to
                // round. The method restores the links and returns an empty list.
                if (Math.Abs(PointMath.Angle(start, corner) - PointMath.Angle(corner, end)) < CurveMath.Epsilon)
                {
                    leading.Sibling(leadingSibling);
                    trailing.Parent(trailingParent);
                    this.EndEdit();
                    return new List<Shape2>();
                }

                Line2 firstLine = new Line2(start, corner);
                Line2 secondLine = new Line2(corner, end);
                double direction = CurveGeometry.ArcSweepAngle(start, corner, end);
                double angle = CurveGeometry.ArcComplementAngle(start, corner, end);

                // The center's distance from the corner is the radius divided by Layer.Sine of
                // half the angle, in radians, made non-negative. For radius 10 and angle 90,
                // Layer.Sine receives π/4 and the distance is 10 divided by its result.
                double distance = MeshBuilder.AbsoluteValue(radius / Layer.Sine(CurveMath.ToRadians(angle) / 2d, 612, 615), 857, 835);
                center = PointMath.Polar(corner, direction, distance);

                // Each tangent point is the foot of the perpendicular dropped from the center onto
                // that line. This is where a circle of the given radius around the center touches
                // the line.
                startTangent = firstLine.Intersect(firstLine.PerpendicularThrough(center));
                endTangent = secondLine.Intersect(secondLine.PerpendicularThrough(center));

                // Index 1 is the leading line's end point and index 0 is the trailing line's start
                // point. Both lines are shortened back to where the arc begins and ends.
                leading.ApplyPointOffset(1, startTangent);
                trailing.ApplyPointOffset(0, endTangent);
            }
            else if (leading.Layout() == ShapeKind.Arc && trailing.Layout() == ShapeKind.Arc)
            {
                ArcShape3 firstArc = (ArcShape3)leading;
                ArcShape3 secondArc = (ArcShape3)trailing;
                // Every point a fillet's distance from an arc lies on a circle around that arc's
                // pivot whose radius is enlarged by the fillet radius. The fillet center must lie
                // on both enlarged circles.
                double firstRadius = firstArc.Radius + radius;
                double secondRadius = secondArc.Radius + radius;

                Point3D[] intersections = CurveGeometry.IntersectCircles(firstArc.Pivot, firstRadius, secondArc.Pivot, secondRadius);

                if (intersections.Length == 1)
                {
                    center = intersections[0];
                }
                else if (intersections.Length == 2)
                {
                    // Two circles can cross twice. The crossing nearer the shared corner is the
                    // one that rounds this corner rather than the opposite side.
                    if (PointMath.Distance(intersections[0], corner) < PointMath.Distance(intersections[1], corner))
                    {
                        center = intersections[0];
                    }
                    else
                    {
                        center = intersections[1];
                    }
                }

                // The tangent point lies where the original arc's circle meets the fillet circle.
                // When they do not cross, the point on the fillet circle facing the first pivot is
                // used.
                intersections = CurveGeometry.IntersectCircles(firstArc.Pivot, firstArc.Radius, center, radius);
                if (intersections.Length == 0)
                {
                    startTangent = PointMath.Polar(center, PointMath.Angle(center, firstArc.Pivot), radius);
                }
                else if (intersections.Length == 1)
                {
                    startTangent = intersections[0];
                }
                else if (intersections.Length == 2)
                {
                    if (PointMath.Distance(intersections[0], corner) < PointMath.Distance(intersections[1], corner))
                    {
                        startTangent = intersections[0];
                    }
                    else
                    {
                        startTangent = intersections[1];
                    }
                }

                // The end tangent is found the same way against the second arc. When there are two
                // crossings, the one nearer the corner is kept.
                intersections = CurveGeometry.IntersectCircles(secondArc.Pivot, secondArc.Radius, center, radius);
                if (intersections.Length == 0)
                {
                    endTangent = PointMath.Polar(center, PointMath.Angle(center, secondArc.Pivot), radius);
                }
                else if (intersections.Length == 1)
                {
                    endTangent = intersections[0];
                }
                else if (intersections.Length == 2)
                {
                    if (PointMath.Distance(intersections[0], corner) < PointMath.Distance(intersections[1], corner))
                    {
                        endTangent = intersections[0];
                    }
                    else
                    {
                        endTangent = intersections[1];
                    }
                }

                // Both arcs are moved and invalidated only between the ResetState(true) and
                // ResetState(false) calls. Index 2 is an arc's last point and index 0 its first,
                // matching the start, center, end order used for the new fillet below.
                firstArc.ResetState(true);
                secondArc.ResetState(true);
                leading.ApplyPointOffset(2, startTangent);
                trailing.ApplyPointOffset(0, endTangent);

                leading.Invalidate();
                trailing.Invalidate();
                firstArc.ResetState(false);
                secondArc.ResetState(false);
            }
            else if (leading.Layout() == ShapeKind.Line && trailing.Layout() == ShapeKind.Arc)
            {
                ArcShape3 arc = (ArcShape3)trailing;
                // The angle is rounded and then cast to int, so only a value that rounds to
                // exactly 90 passes the test below. For example, 90.4 becomes 90, and the method
                // restores the links and returns an empty list.
                int angle = (int)MeshBuilder.AbsoluteValue(ControlFocusHelper.Round(CurveGeometry.ArcComplementAngle(arc.Pivot, arc.Points2().StartPoint(), leading.Points2().StartPoint()), 932, 896), 690, 680);
                if (angle < 91 && angle > 89)
                {
                    leading.Sibling(leadingSibling);
                    trailing.Parent(trailingParent);
                    this.EndEdit();
                    return new List<Shape2>();
                }

                double offsetRadius = arc.Radius + radius;
                Point3D arcMiddle = CurveGeometry.ArcMidpoint(arc.Pivot, arc.Points2().StartPoint(), arc.Points2().EndPoint(), arc.IsFlipped);

                double offsetAngle = PointMath.Angle(leading.Points2().StartPoint(), leading.Points2().EndPoint());
                // The line is offset to whichever side puts a point one radius from the corner
                // nearer the arc's midpoint. This keeps the fillet on the inside of the corner.
                if (PointMath.Distance(PointMath.Polar(corner, offsetAngle + 90d, radius), arcMiddle) < PointMath.Distance(PointMath.Polar(corner, offsetAngle - 90d, radius), arcMiddle))
                {
                    offsetAngle += 90d;
                }
                else
                {
                    offsetAngle -= 90d;
                }

                // The fillet center must lie both on this line, offset by the radius, and on the
                // arc's circle enlarged by the radius.
                Line2 offsetLine = new Line2(PointMath.Polar(start, offsetAngle, radius), PointMath.Polar(corner, offsetAngle, radius));
                Point3D[] intersections = offsetLine.IntersectCircle(arc.Pivot, offsetRadius);
                if (intersections.Length == 0)
                {
                    center = PointMath.Polar(center, PointMath.Angle(center, arc.Pivot), radius);
                }
                else if (intersections.Length == 1)
                {
                    center = intersections[0];
                }
                else if (intersections.Length == 2)
                {
                    // When the offset line crosses the enlarged circle twice, the candidate with
                    // the smaller summed distance to the arc midpoint and the corner is kept.
                    if (PointMath.Distance(intersections[0], arcMiddle) + PointMath.Distance(intersections[0], corner) < PointMath.Distance(intersections[1], arcMiddle) + PointMath.Distance(intersections[1], corner))
                    {
                        center = intersections[0];
                    }
                    else
                    {
                        center = intersections[1];
                    }
                }

                Line2 line = new Line2(leading.Points2().StartPoint(), leading.Points2().EndPoint());
                // A circle tangent to the line normally touches it once. If rounding yields two
                // points, the one nearer the corner is used.
                intersections = line.IntersectCircle(center, radius);
                if (intersections.Length == 1)
                {
                    startTangent = intersections[0];
                }
                else if (intersections.Length == 2)
                {
                    if (PointMath.Distance(intersections[0], corner) < PointMath.Distance(intersections[1], corner))
                    {
                        startTangent = intersections[0];
                    }
                    else
                    {
                        startTangent = intersections[1];
                    }
                }

                intersections = CurveGeometry.IntersectCircles(arc.Pivot, arc.Radius, center, radius);
                if (intersections.Length == 0)
                {
                    endTangent = PointMath.Polar(center, PointMath.Angle(center, arc.Pivot), radius);
                }
                else if (intersections.Length == 1)
                {
                    endTangent = intersections[0];
                }
                else if (intersections.Length == 2)
                {
                    // The arc-side tangent point is chosen by nearness to the arc midpoint, not to
                    // the corner. On an arc, the corner is one of its ends.
                    if (PointMath.Distance(intersections[0], arcMiddle) < PointMath.Distance(intersections[1], arcMiddle))
                    {
                        endTangent = intersections[0];
                    }
                    else
                    {
                        endTangent = intersections[1];
                    }
                }

                // The arc's first point is moved to the tangent point inside the ResetState
                // bracket. The line's end point is moved afterwards, outside it.
                arc.ResetState(true);
                arc.ApplyPointOffset(0, endTangent);
                arc.Invalidate();
                arc.ResetState(false);
                leading.ApplyPointOffset(1, startTangent);
            }
            else if (leading.Layout() == ShapeKind.Arc && trailing.Layout() == ShapeKind.Line)
            {
                ArcShape3 arc = (ArcShape3)leading;
                // This mirrors the line-then-arc case, measured at the arc's end point and the
                // line's far end. Again only a value that rounds to exactly 90 stops the method.
                int angle = (int)MeshBuilder.AbsoluteValue(ControlFocusHelper.Round(CurveGeometry.ArcComplementAngle(arc.Pivot, arc.Points2().EndPoint(), trailing.Points2().EndPoint()), 583, 611), 37, 63);
                if (angle < 91 && angle > 89)
                {
                    leading.Sibling(leadingSibling);
                    trailing.Parent(trailingParent);
                    this.EndEdit();
                    return new List<Shape2>();
                }

                double offsetRadius = arc.Radius + radius;
                Point3D arcMiddle = CurveGeometry.ArcMidpoint(arc.Pivot, arc.Points2().StartPoint(), arc.Points2().EndPoint(), arc.IsFlipped);

                double offsetAngle = PointMath.Angle(trailing.Points2().StartPoint(), trailing.Points2().EndPoint());
                // The trailing line is offset toward the side nearer the arc midpoint, so the
                // center lands inside the corner.
                if (PointMath.Distance(PointMath.Polar(corner, offsetAngle + 90d, radius), arcMiddle) < PointMath.Distance(PointMath.Polar(corner, offsetAngle - 90d, radius), arcMiddle))
                {
                    offsetAngle += 90d;
                }
                else
                {
                    offsetAngle -= 90d;
                }

                Line2 offsetLine = new Line2(PointMath.Polar(corner, offsetAngle, radius), PointMath.Polar(end, offsetAngle, radius));
                Point3D[] intersections = offsetLine.IntersectCircle(arc.Pivot, offsetRadius);
                if (intersections.Length == 0)
                {
                    center = PointMath.Polar(center, PointMath.Angle(center, arc.Pivot), radius);
                }
                else if (intersections.Length == 1)
                {
                    center = intersections[0];
                }
                else if (intersections.Length == 2)
                {
                    // The candidate with the smaller summed distance to the arc midpoint and the
                    // corner is kept, as in the line-then-arc case.
                    if (PointMath.Distance(intersections[0], arcMiddle) + PointMath.Distance(intersections[0], corner) < PointMath.Distance(intersections[1], arcMiddle) + PointMath.Distance(intersections[1], corner))
                    {
                        center = intersections[0];
                    }
                    else
                    {
                        center = intersections[1];
                    }
                }

                Line2 line = new Line2(trailing.Points2().StartPoint(), trailing.Points2().EndPoint());
                // The trailing line's tangent point is its touch point with the fillet circle. If
                // there are two, the one nearer the corner is used.
                intersections = line.IntersectCircle(center, radius);
                if (intersections.Length == 1)
                {
                    endTangent = intersections[0];
                }
                else if (intersections.Length == 2)
                {
                    if (PointMath.Distance(intersections[0], corner) < PointMath.Distance(intersections[1], corner))
                    {
                        endTangent = intersections[0];
                    }
                    else
                    {
                        endTangent = intersections[1];
                    }
                }

                intersections = CurveGeometry.IntersectCircles(arc.Pivot, arc.Radius, center, radius);
                if (intersections.Length == 0)
                {
                    startTangent = PointMath.Polar(center, PointMath.Angle(center, arc.Pivot), radius);
                }
                else if (intersections.Length == 1)
                {
                    startTangent = intersections[0];
                }
                else if (intersections.Length == 2)
                {
                    // Here the arc's end is trimmed, so the tangent point nearer the arc midpoint
                    // is kept.
                    if (PointMath.Distance(intersections[0], arcMiddle) < PointMath.Distance(intersections[1], arcMiddle))
                    {
                        startTangent = intersections[0];
                    }
                    else
                    {
                        startTangent = intersections[1];
                    }
                }

                // Index 2 moves the arc's last point. The trailing line's start point is moved
                // after the bracket.
                arc.ResetState(true);
                arc.ApplyPointOffset(2, startTangent);
                arc.Invalidate();
                arc.ResetState(false);
                trailing.ApplyPointOffset(0, endTangent);
            }

            ArcShape3 fillet = new ArcShape3(StringDecoder.ResolveString3(1195819591), owner, true);
            // The points are added in start, center, end order, and the trims above depend on that
            // order through indices 0 and 2.
            fillet.AddPoint(startTangent);
            fillet.AddPoint(center);
            fillet.AddPoint(endTangent);
            fillet.Color(first.Color());

            // Next to an arc, the fillet turns the opposite way to that arc. When both shapes are
            // arcs, the leading arc decides.
            if (leading is ArcShape3)
            {
                fillet.IsFlipped = !(leading as ArcShape3).IsFlipped;
            }
            else if (trailing is ArcShape3)
            {
                fillet.IsFlipped = !(trailing as ArcShape3).IsFlipped;
            }
            else
            {
                double startAngle = PointMath.Angle(corner, startTangent);
                double endAngle = PointMath.Angle(corner, endTangent);
                double centerAngle = PointMath.Angle(corner, center);

                // For two lines, the direction is chosen from how the angles of the start tangent,
                // end tangent and center, seen from the corner, are ordered. For example, start
                // 80, end 10 and center 45 matches the first test and gives true. Start 10, end 80
                // and center 45 matches none of the three tests and gives false.
                if (startAngle > endAngle && startAngle > centerAngle && endAngle < centerAngle)
                {
                    fillet.IsFlipped = true;
                }
                else if (startAngle < endAngle && startAngle > centerAngle && endAngle > centerAngle)
                {
                    fillet.IsFlipped = true;
                }
                else if (startAngle < endAngle && startAngle < centerAngle && endAngle < centerAngle)
                {
                    fillet.IsFlipped = true;
                }
                else
                {
                    fillet.IsFlipped = false;
                }
            }

            // Commit is called once all three points and the flip flag are set, and the renderer
            // from first is copied after that.
            fillet.Commit();
            fillet.Renderer(first.Renderer());

            List<Shape2> shapes = new List<Shape2>();
            shapes.Add(leading);
            shapes.Add(trailing);
            shapes.Add(fillet);
            // The sort works on its own list. The returned list is built separately, so the result
            // order is always leading, fillet, trailing, following the path through the corner.
            this.SortWithinTolerance(shapes, this.GetUnitScale(), true);
            this.Redraw();

            List<Shape2> result = new List<Shape2>();
            result.Add(leading);
            result.Add(fillet);
            result.Add(trailing);

            this.EndEdit();
            return result;
        }
    }
}
