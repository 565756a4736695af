/*
 * Computes offset contours of a closed path made of line and arc segments at a given distance,
 * producing a set of inner loops and a set of outer loops. BuildOffsets drives the pipeline:
 * PrepareSegments cleans the source in place and records its bounds and orientation,
 * OffsetSegments moves each segment sideways, JoinSegments reconnects neighbours by trimming,
 * extending, bridging or rounding corners, and RemoveInvalidLoops splits the result at
 * self-intersections and discards unwanted loops. The later stages read the bounds, orientation
 * and cleaned source that PrepareSegments records. Offset segments carry their source index so
 * that corners can be looked up on the original path. Small distances can be handled by scaling
 * all geometry up and back down, and the offset value is kept in a static field that
 * ApproximateArc reads for its step size.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// Builds the inner and outer offset contours of a closed path made of lines and arcs.
    /// </summary>
    public class PathOffsetter
    {
        /// <summary>
        /// Decimal places used to round endpoint coordinates when OffsetSegments falls back to
        /// detecting vertical or horizontal lines. It is public, static and writable, so every
        /// instance shares it.
        /// </summary>
        public static int RoundingDigits = 4;
        /// <summary>
        /// General closeness threshold. Offset lines no longer than this are dropped, endpoint gaps
        /// below it count as touching, NearlyEqual compares against it, and IsClosed accepts gaps
        /// up to ten times this value.
        /// </summary>
        public static double Epsilon = 0.000001;
        /// <summary>
        /// Multiplier applied to every coordinate while scaling is active; unscaling divides by it.
        /// For example, an offset of 0.5 becomes a working distance of 50.
        /// </summary>
        public static double ScaleFactor = 100.0;
        /// <summary>
        /// Offsets smaller than this trigger scaling in BuildOffsets, but only when useScaling is
        /// set.
        /// </summary>
        public static double MinimumSpacing = 2.0;
        /// <summary>
        /// Source path. PrepareSegments replaces it with its cleaned form, and the Index() of each
        /// offset segment refers to a position in this list, as in segments[current.Index()].
        /// </summary>
        private List<PathSegment> segments;
        /// <summary>
        /// Each entry is one closed loop produced for the inner side.
        /// </summary>
        private List<List<PathSegment>> innerOffsets;
        /// <summary>
        /// Each entry is one closed loop produced for the outer side.
        /// </summary>
        private List<List<PathSegment>> outerOffsets;
        /// <summary>
        /// Winding of the cleaned source, set by PrepareSegments. It selects the sign of the offset
        /// per side, the corner arc direction, and the orientation that outer loops must keep.
        /// </summary>
        private bool isClockwise;
        /// <summary>
        /// Bounding box of the cleaned source. It is used for the room check and as a quick
        /// rejection in IsTooClose.
        /// </summary>
        private System.Windows.Rect bounds;
        private bool useScaling;
        /// <summary>
        /// Static, so it holds the last value passed to BuildOffsets on any instance.
        /// ApproximateArc derives its angular step from it.
        /// </summary>
        private static double offset;
        /// <summary>
        /// When true, ApproximateArc divides the offset by 2 instead of 5, which gives wider steps
        /// and fewer chords.
        /// </summary>
        private bool useFineSteps;

        /// <summary>
        /// Returns the live list rather than a copy, so adding segments to it sets the input for
        /// the next BuildOffsets call.
        /// </summary>
        public List<PathSegment> Segments()
        {
            return this.segments;
        }

        public List<List<PathSegment>> InnerOffsets()
        {
            return this.innerOffsets;
        }

        public List<List<PathSegment>> OuterOffsets()
        {
            return this.outerOffsets;
        }

        /// <summary>
        /// Returns the static offset, which is shared across instances.
        /// </summary>
        public double Offset()
        {
            return PathOffsetter.offset;
        }

        /// <summary>
        /// Starts with empty lists. The flags keep their default false values, so scaling and fine
        /// steps are off.
        /// </summary>
        public PathOffsetter()
        {
            this.segments = new List<PathSegment>();
            this.innerOffsets = new List<List<PathSegment>>();
            this.outerOffsets = new List<List<PathSegment>>();
        }

        /// <summary>
        /// Multiplies the source and both result sets in place. BuildOffsets calls this before
        /// PrepareSegments, so cleanup and offsetting run in scaled units.
        /// </summary>
        public void ScaleAll()
        {
            this.ScalePaths(this.outerOffsets);
            this.ScalePaths(this.innerOffsets);
            this.ScalePath(this.segments);
        }

        /// <summary>
        /// Scales each loop of the given set in place.
        /// </summary>
        public void ScalePaths(List<List<PathSegment>> paths)
        {
            foreach (List<PathSegment> current in paths)
            {
                this.ScalePath(current);
            }
        }

        /// <summary>
        /// Calls Scale on each segment, changing it in place.
        /// </summary>
        public void ScalePath(List<PathSegment> path)
        {
            for (int i = 0; i < path.Count; i++)
            {
                path[i].Scale(PathOffsetter.ScaleFactor);
            }
        }

        /// <summary>
        /// Reverses ScaleAll by dividing by the same factor. The round trip is exact only up to
        /// floating-point rounding.
        /// </summary>
        public void UnscaleAll()
        {
            this.UnscalePath(this.segments);
            this.UnscalePaths(this.outerOffsets);
            this.UnscalePaths(this.innerOffsets);
        }

        /// <summary>
        /// Unscales each loop of the given set in place.
        /// </summary>
        public void UnscalePaths(List<List<PathSegment>> paths)
        {
            foreach (List<PathSegment> current in paths)
            {
                this.UnscalePath(current);
            }
        }

        /// <summary>
        /// Calls Scale with the reciprocal, for example 0.01 when ScaleFactor is 100.
        /// </summary>
        public void UnscalePath(List<PathSegment> path)
        {
            for (int i = 0; i < path.Count; i++)
            {
                path[i].Scale(1.0 / PathOffsetter.ScaleFactor);
            }
        }

        /// <summary>
        /// Cleans the source and then measures the cleaned path, so bounds and orientation describe
        /// what is actually offset. Returns false when either side of the box is narrower than
        /// twice the distance. For example, a 10 by 3 box with distance 2 fails because 3 &lt; 4.
        /// </summary>
        private bool PrepareSegments(double distance)
        {
            // CleanupSegments edits the list in place and returns the same list.
            this.segments = this.CleanupSegments(this.segments, distance);
            this.bounds = this.ComputeBounds(this.segments);
            this.isClockwise = this.IsClockwise(this.segments);
            if (this.bounds.Width < 2.0 * distance)
            {
                return false;
            }
            if (this.bounds.Height < 2.0 * distance)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Entry point that rebuilds both result sets from the current source. The inner set is
        /// always attempted, while the outer set is added only when PrepareSegments reports room.
        /// </summary>
        public void BuildOffsets(double value)
        {
            // Start time for the elapsed-time log at the end.
            DateTime now = DateTime.Now;
            // Results from an earlier call are discarded first, so each call replaces them
            // completely.
            this.outerOffsets.Clear();
            this.innerOffsets.Clear();
            // Stored in unscaled units before any cleanup, because CleanupSegments may call
            // ApproximateArc, which reads this field.
            PathOffsetter.offset = value;
            // A zero offset skips cleanup and closing. Each side receives its own deep copy, made
            // by cloning every source segment.
            if (value == 0.0)
            {
                this.outerOffsets.Add(this.CopySegments(this.segments));
                this.innerOffsets.Add(this.CopySegments(this.segments));
                return;
            }
            double distance = value;
            bool scaled = false;
            // Example: with value 0.5, MinimumSpacing 2 and ScaleFactor 100, the geometry is
            // multiplied by 100 and the working distance becomes 50.
            if (this.useScaling && distance < PathOffsetter.MinimumSpacing)
            {
                this.ScaleAll();
                distance = value * PathOffsetter.ScaleFactor;
                scaled = true;
            }
            List<PathSegment> outer = null;
            List<PathSegment> inner = null;
            // Must run before isClockwise is read on the next line, because it computes that
            // value.
            bool hasRoom = this.PrepareSegments(distance);
            // The sign is flipped per winding so that outer and inner land on opposite sides
            // whatever the source orientation. The towardsCenter flag only affects full circles.
            if (this.isClockwise)
            {
                outer = this.OffsetSegments(this.segments, distance, true);
                inner = this.OffsetSegments(this.segments, -distance, false);
            }
            else
            {
                outer = this.OffsetSegments(this.segments, -distance, true);
                inner = this.OffsetSegments(this.segments, distance, false);
            }
            // Skipped when the shape is too small, which leaves the outer set empty.
            if (hasRoom)
            {
                this.outerOffsets.AddRange(this.RemoveInvalidLoops(this.JoinSegments(outer, true, distance), distance, true));
            }
            this.innerOffsets.AddRange(this.RemoveInvalidLoops(this.JoinSegments(inner, false, distance), distance, false));
            // Unscaling happens before ClosePaths, so any closing segments are built in the
            // caller's units.
            if (scaled)
            {
                this.UnscaleAll();
            }
            this.ClosePaths(this.outerOffsets);
            this.ClosePaths(this.innerOffsets);
            // Logs a resolved message followed by the total time of the build.
            Logger.Log(StringDecoder.ResolveString(1296867072) + (DateTime.Now - now).ToString());
        }

        /// <summary>
        /// Unions the GetBounds box of each segment. Returns Rect.Empty for an empty path, and
        /// callers that multiply its Width by Height rely on that.
        /// </summary>
        public System.Windows.Rect ComputeBounds(List<PathSegment> path)
        {
            if (path.Count <= 0)
            {
                return System.Windows.Rect.Empty;
            }
            System.Windows.Rect rect = path[0].GetBounds();
            for (int i = 0; i < path.Count; i++)
            {
                rect.Union(path[i].GetBounds());
            }
            return rect;
        }

        /// <summary>
        /// Creates one shifted copy of each source segment and leaves the joints open for
        /// JoinSegments. The index counter advances once per source segment even when the copy is
        /// dropped, so Index() always equals the source position, and dropped segments leave gaps
        /// in the numbering.
        /// </summary>
        private List<PathSegment> OffsetSegments(List<PathSegment> path, double distance, bool towardsCenter)
        {
            DateTime now = DateTime.Now;
            List<PathSegment> list = new List<PathSegment>();
            Initializer.Ensure();
            // An empty path gives an empty list before any indexing.
            if (path.Count == 0)
            {
                return list;
            }
            int index = 0;
            foreach (PathSegment current in path)
            {
                if (current.IsCurved())
                {
                    // Full circles ignore the sign of distance: towardsCenter chooses Radius()
                    // minus or plus |distance|, and the start point is reused as the end so the
                    // result stays a full circle.
                    if (current.Angle() == 360.0)
                    {
                        System.Windows.Point point;
                        if (towardsCenter)
                        {
                            point = PointMath2.PointOnRadius(current.Center(), current.Start(), current.Radius() - CurveMath.Abs(distance));
                        }
                        else
                        {
                            point = PointMath2.PointOnRadius(current.Center(), current.Start(), current.Radius() + CurveMath.Abs(distance));
                        }
                        list.Add(new CircularArc(point, point, current.Center(), current.IsClockwise(), index++));
                    }
                    else
                    {
                        CircularArc arc;
                        // Clockwise arcs pass Radius() minus distance and counterclockwise arcs
                        // pass Radius() plus distance, so the same signed distance moves both
                        // windings toward one side of the path.
                        if (current.IsClockwise())
                        {
                            System.Windows.Point start = PointMath2.PointOnRadius(current.Center(), current.Start(), current.Radius() - distance);
                            System.Windows.Point end = PointMath2.PointOnRadius(current.Center(), current.End(), current.Radius() - distance);
                            arc = new CircularArc(start, end, current.Center(), current.IsClockwise(), index++);
                        }
                        else
                        {
                            System.Windows.Point start = PointMath2.PointOnRadius(current.Center(), current.Start(), current.Radius() + distance);
                            System.Windows.Point end = PointMath2.PointOnRadius(current.Center(), current.End(), current.Radius() + distance);
                            arc = new CircularArc(start, end, current.Center(), current.IsClockwise(), index++);
                        }
                        // The shifted arc is kept only when its Radius() is positive, which
                        // discards arcs collapsed by a large inward offset.
                        if (arc.Radius() > 0.0)
                        {
                            list.Add(arc);
                        }
                    }
                }
                else
                {
                    // The angle used to shift the line comes from DirectionAngle(90.0), and both
                    // endpoints are then moved by distance along it.
                    double angle = current.DirectionAngle(90.0);
                    // Fallback for lines whose direction cannot be computed, using rounded
                    // coordinates. Example: start (0,0) and end (0,5) is vertical and upward,
                    // giving 0. A horizontal line running leftward gives 270. If no test matches,
                    // the angle stays NaN.
                    if (double.IsNaN(angle))
                    {
                        Logger.Log(StringDecoder.DecodeString(1266591511));
                        System.Windows.Point start = current.Start();
                        System.Windows.Point end = current.End();
                        bool vertical = Math.Round(start.X, PathOffsetter.RoundingDigits) == Math.Round(end.X, PathOffsetter.RoundingDigits);
                        bool horizontal = Math.Round(start.Y, PathOffsetter.RoundingDigits) == Math.Round(end.Y, PathOffsetter.RoundingDigits);
                        if (vertical && start.Y < end.Y)
                        {
                            angle = 0.0;
                        }
                        if (vertical && start.Y > end.Y)
                        {
                            angle = 180.0;
                        }
                        if (horizontal && start.X < end.X)
                        {
                            angle = 90.0;
                        }
                        if (horizontal && start.X > end.X)
                        {
                            angle = 270.0;
                        }
                    }
                    // Both endpoints are moved along the same angle, so the shifted line stays
                    // parallel to the original.
                    System.Windows.Point first = PointMath2.Polar(current.Start(), angle, distance);
                    System.Windows.Point second = PointMath2.Polar(current.End(), angle, distance);
                    PathSegment segment = new PathSegment(first, second, index++);
                    // Lines that collapse to Epsilon or less are dropped, although their index
                    // number has already been used.
                    if (segment.Length() > PathOffsetter.Epsilon)
                    {
                        list.Add(segment);
                    }
                }
            }
            TimeSpan timeSpan = DateTime.Now - now;
            Logger.Log(StringDecoder.DecodeString(1266591510) + timeSpan.ToString());
            return list;
        }

        /// <summary>
        /// Walks the offset segments cyclically, pairing each with its successor and the last with
        /// the first. It emits a connected chain in which each joint is trimmed to an intersection,
        /// extended to it, bridged with a straight line, or rounded with a corner arc. The branches
        /// depend on whether each side of the joint is a line or an arc, and corners are located
        /// through the source segment named by Index().
        /// </summary>
        private List<PathSegment> JoinSegments(List<PathSegment> path, bool outer, double distance)
        {
            DateTime now = DateTime.Now;
            List<PathSegment> list = new List<PathSegment>();
            // Corner arcs follow the source winding on the inner side and the opposite winding on
            // the outer side.
            bool clockwise = this.isClockwise;
            if (outer)
            {
                clockwise = !this.isClockwise;
            }
            // The diagonal of a square whose side is distance, plus 0.01. For distance 2 this is
            // sqrt(8)+0.01, about 2.838. When an intersection lies farther than this from the
            // source corner, a rounded corner is used instead of a sharp extension.
            double cornerLimit = Math.Sqrt(2.0 * distance * distance) + 0.01;
            // A lone offset segment survives only when the first source segment is a full circle.
            // Any other single segment gives an empty result.
            if (path.Count == 1)
            {
                if (this.segments[0].IsFullCircle())
                {
                    list.Add(path[0]);
                }
                return list;
            }
            Initializer.Ensure();
            // The count is rechecked because merging parallel lines removes elements from path
            // during the loop.
            for (int i = 0; i < path.Count && path.Count > 1; i++)
            {
                PathSegment current = path[i];
                PathSegment next;
                if (i == path.Count - 1)
                {
                    next = path[0];
                }
                else
                {
                    next = path[i + 1];
                }
                // Exact Point equality means the joint is already closed, so an unchanged clone is
                // emitted.
                if (current.End() == next.Start())
                {
                    list.Add(current.Clone());
                    continue;
                }
                System.Windows.Point point = default(System.Windows.Point);
                bool missing = true;
                // When there are two intersections, the one nearer to current.End() is used.
                // missing stays true only when there are none.
                System.Windows.Point[] intersections = current.IntersectWith(next);
                if (intersections.Length > 0)
                {
                    point = intersections[0];
                    missing = false;
                }
                if (intersections.Length == 2 && PointMath2.Distance(current.End(), point) > PointMath2.Distance(current.End(), intersections[1]))
                {
                    point = intersections[1];
                    missing = false;
                }
                if (!current.IsCurved() && !next.IsCurved())
                {
                    // Two lines: collinear overlap collapses the joint into one line from
                    // current.Start() to next.Start().
                    if (current.OverlapsWith(next))
                    {
                        list.Add(new PathSegment(current.Start(), next.Start()));
                    }
                    else if (missing)
                    {
                        if (path.Count > i + 1)
                        {
                            path.RemoveAt(i + 1);
                        }
                        current.SetEnd(next.End());
                        i--;
                    }
                    else
                    {
                        bool onCurrent = current.ContainsPoint(point);
                        bool onNext = next.ContainsPoint(point);
                        // The intersection lies on both lines, so current is trimmed to end there.
                        if (onCurrent && onNext)
                        {
                            list.Add(new PathSegment(current.Start(), point));
                        }
                        else if (!onCurrent && !onNext)
                        {
                            // Neither line reaches the intersection. The sharp corner is the end
                            // of the source segment that current came from. When the intersection
                            // is on current's extension but farther than cornerLimit, a rounded
                            // corner is used instead of extending.
                            System.Windows.Point corner = this.segments[current.Index()].End();
                            if (current.ExtendsTo(point))
                            {
                                if (PointMath2.Distance(point, corner) > cornerLimit)
                                {
                                    list.Add(current.Clone());
                                    list.AddRange(this.CreateCorner(current.End(), next.Start(), corner, this.ResolveArcDirection(current, next, corner, clockwise), distance, outer));
                                }
                                else
                                {
                                    list.Add(new PathSegment(current.Start(), point));
                                }
                            }
                            else
                            {
                                list.Add(current.Clone());
                                if (PointMath2.Distance(point, corner) > cornerLimit)
                                {
                                    list.AddRange(this.CreateCorner(current.End(), next.Start(), corner, this.ResolveArcDirection(current, next, corner, clockwise), distance, outer));
                                }
                                else
                                {
                                    list.Add(new PathSegment(current.End(), next.Start()));
                                }
                            }
                        }
                        else
                        {
                            list.Add(current.Clone());
                            list.Add(new PathSegment(current.End(), next.Start()));
                        }
                    }
                }
                else if (!current.IsCurved())
                {
                    if (missing)
                    {
                        list.Add(current.Clone());
                        // A gap below Epsilon is bridged with a straight line. Larger gaps get a
                        // corner around the source corner, using the side's winding.
                        if (PointMath2.Distance(current.End(), next.Start()) < PathOffsetter.Epsilon)
                        {
                            list.Add(new PathSegment(current.End(), next.Start()));
                        }
                        else
                        {
                            list.AddRange(this.CreateCorner(current.End(), next.Start(), this.segments[current.Index()].End(), clockwise, distance, outer));
                        }
                    }
                    else
                    {
                        bool onCurrent = current.ContainsPoint(point);
                        bool onNext = next.ContainsPoint(point);
                        if (onCurrent && onNext)
                        {
                            list.Add(new PathSegment(current.Start(), point));
                        }
                        else if (!onCurrent && !onNext)
                        {
                            list.Add(current.Clone());
                            if (PointMath2.Distance(current.End(), next.Start()) < PathOffsetter.Epsilon)
                            {
                                list.Add(new PathSegment(current.End(), next.Start()));
                            }
                            else
                            {
                                list.AddRange(this.CreateCorner(current.End(), next.Start(), this.segments[current.Index()].End(), clockwise, distance, outer));
                            }
                        }
                        else if (onCurrent)
                        {
                            list.Add(new PathSegment(current.Start(), point));
                        }
                        else if (current.ExtendsTo(point))
                        {
                            list.Add(new PathSegment(current.Start(), point));
                        }
                        else
                        {
                            list.Add(current.Clone());
                            list.Add(new PathSegment(current.End(), next.Start()));
                        }
                    }
                }
                else if (!next.IsCurved())
                {
                    if (missing)
                    {
                        list.Add(current.Clone());
                        // Tangent direction at the arc end: the angle from the center to the end
                        // plus 90, wrapped. Example: 300 becomes 390 and then 30. A corner is
                        // inserted only when this differs from next.Angle() by more than one
                        // degree. Otherwise the arc already runs into the line, and the start
                        // rewrite at the end closes the gap.
                        double angle = PointMath2.AngleTo(current.Center(), current.End()) + 90.0;
                        if (angle > 360.0)
                        {
                            angle -= 360.0;
                        }
                        if (CurveMath.Abs(angle - next.Angle()) > 1.0)
                        {
                            list.AddRange(this.CreateCorner(current.End(), next.Start(), this.segments[current.Index()].End(), clockwise, distance, outer));
                        }
                    }
                    else
                    {
                        bool onCurrent = current.ContainsPoint(point);
                        bool onNext = next.ContainsPoint(point);
                        if (onCurrent && onNext)
                        {
                            // The intersection is on both, so the arc is rebuilt by CreateCorner
                            // from its start to the intersection around its own center and
                            // direction, which trims it.
                            list.AddRange(this.CreateCorner(current.Start(), point, current.Center(), current.IsClockwise(), distance, outer));
                        }
                        else if (!onCurrent && !onNext)
                        {
                            list.Add(current.Clone());
                            list.AddRange(this.CreateCorner(current.End(), next.Start(), this.segments[current.Index()].End(), clockwise, distance, outer));
                        }
                        else if (onCurrent)
                        {
                            list.Add(current.Clone());
                            if (next.ExtendsTo(point))
                            {
                                list.Add(new PathSegment(current.End(), next.Start()));
                            }
                            else
                            {
                                list.Add(new PathSegment(current.End(), point));
                            }
                        }
                        else
                        {
                            list.Add(current.Clone());
                            list.Add(new PathSegment(current.End(), point));
                        }
                    }
                }
                else
                {
                    if (missing)
                    {
                        list.Add(current.Clone());
                        list.AddRange(this.CreateCorner(current.End(), next.Start(), this.segments[current.Index()].End(), clockwise, distance, outer));
                    }
                    else
                    {
                        bool onCurrent = current.ContainsPoint(point);
                        bool onNext = next.ContainsPoint(point);
                        if (onCurrent == onNext)
                        {
                            list.AddRange(this.CreateCorner(current.Start(), point, current.Center(), current.IsClockwise(), distance, outer));
                        }
                        else if (onNext)
                        {
                            list.Add(current.Clone());
                            list.AddRange(this.CreateCorner(current.End(), next.Start(), this.segments[current.Index()].End(), clockwise, distance, outer));
                        }
                    }
                }
            }
            Initializer.Ensure();
            // Forces continuity: the first start takes the last end, then each later start takes
            // its predecessor's end, so the emitted list forms a closed chain even where a joint
            // left a gap.
            if (list.Count > 1)
            {
                list[0].SetStart(list[list.Count - 1].End());
            }
            for (int j = 1; j < list.Count; j++)
            {
                list[j].SetStart(list[j - 1].End());
            }
            TimeSpan timeSpan = DateTime.Now - now;
            Logger.Log(StringDecoder.DecodeString2(673209709) + timeSpan.ToString());
            return list;
        }

        /// <summary>
        /// Builds the connection between two offset ends as an arc around center. It returns a
        /// single line when the sweep is under 1 degree or over 359 degrees. On the outer side it
        /// returns chords from ApproximateArc when the arc is tighter than distance, shorter than
        /// distance, or flat (its middle equals the chord midpoint). In every other case it returns
        /// the arc itself.
        /// </summary>
        private List<PathSegment> CreateCorner(System.Windows.Point start, System.Windows.Point end, System.Windows.Point center, bool clockwise, double distance, bool outer)
        {
            List<PathSegment> list = new List<PathSegment>();
            CircularArc arc = new CircularArc(start, end, center, clockwise);
            if (arc.Angle() < 1.0 || arc.Angle() > 359.0)
            {
                list.Add(new PathSegment(start, end));
                return list;
            }
            if (outer && (arc.Radius() < distance || arc.Length() < distance || PointMath2.Distance(arc.Middle(), PointMath2.Midpoint(start, end)) < PathOffsetter.Epsilon))
            {
                list.AddRange(this.ApproximateArc(arc));
                return list;
            }
            list.Add(arc);
            return list;
        }

        /// <summary>
        /// Replaces an arc with chords by stepping through angles around the origin, then moving
        /// each point onto the arc's center. The step in degrees is offset divided by 5, or by 2
        /// with fine steps, divided by the radius. Example: offset 1, divisor 5 and radius 10 give
        /// 0.02 rad, about 1.146 degrees per chord.
        /// </summary>
        private List<PathSegment> ApproximateArc(CircularArc arc)
        {
            List<PathSegment> list = new List<PathSegment>();
            double startAngle = PointMath2.AngleTo(arc.Center(), arc.Start());
            double endAngle = PointMath2.AngleTo(arc.Center(), arc.End());
            double radius = arc.Radius();
            double step = CurveMath.ToDegrees(PathOffsetter.offset / (this.useFineSteps ? 2 : 5) / radius);
            double from;
            double to;
            // IsClockwise arcs walk toward increasing angles and the others toward decreasing
            // angles. When the end lies across the 0/360 seam, the walk runs to the seam, restarts
            // from the other side and continues to the end angle.
            if (arc.IsClockwise())
            {
                from = startAngle;
                to = startAngle + step;
                if (startAngle < endAngle)
                {
                    while (to < endAngle)
                    {
                        list.Add(new PathSegment(this.PointAt(radius, from), this.PointAt(radius, to)));
                        from = to;
                        to += step;
                    }
                }
                else
                {
                    while (to < 360.0)
                    {
                        list.Add(new PathSegment(this.PointAt(radius, from), this.PointAt(radius, to)));
                        from = to;
                        to += step;
                    }
                    // from keeps the last angle before the seam, so the next chord spans from it
                    // across 0.
                    to = 0.0;
                    while (to < endAngle)
                    {
                        list.Add(new PathSegment(this.PointAt(radius, from), this.PointAt(radius, to)));
                        from = to;
                        to += step;
                    }
                }
            }
            else
            {
                from = startAngle;
                to = startAngle - step;
                if (startAngle > endAngle)
                {
                    while (to > endAngle)
                    {
                        list.Add(new PathSegment(this.PointAt(radius, from), this.PointAt(radius, to)));
                        from = to;
                        to -= step;
                    }
                }
                else
                {
                    while (to > 0.0)
                    {
                        list.Add(new PathSegment(this.PointAt(radius, from), this.PointAt(radius, to)));
                        from = to;
                        to -= step;
                    }
                    to = 360.0;
                    while (to > endAngle)
                    {
                        list.Add(new PathSegment(this.PointAt(radius, from), this.PointAt(radius, to)));
                        from = to;
                        to -= step;
                    }
                }
            }
            // The final chord always reaches the exact end angle, however the last step fell.
            list.Add(new PathSegment(this.PointAt(radius, from), this.PointAt(radius, endAngle)));
            System.Windows.Point center = arc.Center();
            for (int i = 0; i < list.Count; i++)
            {
                System.Windows.Point start = list[i].Start();
                // Points are placed at center.X plus x and center.Y minus y, so the local Y axis
                // is mirrored when the point is moved onto the center.
                list[i].SetStart(new System.Windows.Point(center.X + start.X, center.Y - start.Y));
                System.Windows.Point end = list[i].End();
                list[i].SetEnd(new System.Windows.Point(center.X + end.X, center.Y - end.Y));
            }
            // The first and last points are snapped to the arc's own endpoints so that
            // trigonometric rounding leaves no gap with neighbouring segments.
            if (list.Count > 0)
            {
                list[0].SetStart(arc.Start());
                list[list.Count - 1].SetEnd(arc.End());
            }
            return list;
        }

        /// <summary>
        /// Local point at radius along angle, relative to the origin. ApproximateArc adds the
        /// center afterwards.
        /// </summary>
        private System.Windows.Point PointAt(double radius, double angle)
        {
            return new System.Windows.Point(radius * CurveMath.Cos(angle), radius * CurveMath.Sin(angle));
        }

        /// <summary>
        /// Decides the corner arc direction. When the two segments meet exactly once, it probes 10
        /// units from center toward that point and reports whether a clockwise arc from first.End()
        /// to second.Start() contains the probe. Zero or two intersections return fallback. The 10
        /// is in working units, which are the scaled units when scaling is active.
        /// </summary>
        private bool ResolveArcDirection(PathSegment first, PathSegment second, System.Windows.Point center, bool fallback)
        {
            System.Windows.Point[] intersections = first.IntersectWith(second);
            if (intersections.Length != 1)
            {
                return fallback;
            }
            System.Windows.Point probe = PointMath2.Polar(center, PointMath2.AngleTo(center, intersections[0]), 10.0);
            CircularArc arc = new CircularArc(first.End(), second.Start(), center, true);
            return arc.ContainsPoint(probe);
        }

        /// <summary>
        /// Absolute difference strictly below Epsilon.
        /// </summary>
        private bool NearlyEqual(double first, double second)
        {
            return CurveMath.Abs(first - second) < PathOffsetter.Epsilon;
        }

        /// <summary>
        /// Normalises a path in place and returns the same list. For each index it makes the end
        /// equal the next start, squares nearly axis-aligned degenerate lines, turns short or
        /// shallow arcs into lines, merges concentric neighbouring arcs and collinear lines, and
        /// removes very short segments. Each removal steps i back so that the merged neighbour is
        /// checked again.
        /// </summary>
        private List<PathSegment> CleanupSegments(List<PathSegment> path, double distance)
        {
            // Half the distance, capped at 0.05. For example, distance 0.04 gives 0.02 and
            // distance 2 gives 0.05.
            double minimumLength = Math.Min(distance / 2.0, 0.05);
            double maximumLength = distance;
            int next;
            for (int i = 0; i < path.Count; i++)
            {
                next = (i == path.Count - 1) ? 0 : i + 1;
                // Continuity is enforced first, so every later check sees joined endpoints.
                path[i].SetEnd(path[next].Start());
                if (path[i].IsDegenerate())
                {
                    // Within 0.01 in Y, the segment is made exactly horizontal by moving its end
                    // and the next start to its start's Y. The X case does the same for vertical.
                    if (CurveMath.Abs(path[i].End().Y - path[i].Start().Y) < 0.01)
                    {
                        path[i].SetEnd(new System.Windows.Point(path[i].End().X, path[i].Start().Y));
                        path[next].SetStart(new System.Windows.Point(path[next].Start().X, path[i].Start().Y));
                    }
                    else if (CurveMath.Abs(path[i].End().X - path[i].Start().X) < 0.01)
                    {
                        path[i].SetEnd(new System.Windows.Point(path[i].Start().X, path[i].End().Y));
                        path[next].SetStart(new System.Windows.Point(path[i].Start().X, path[next].Start().Y));
                    }
                }
                if (path[i].IsCurved() && path[i].Angle() != 360.0)
                {
                    // An arc shorter than distance becomes two lines meeting at its midpoint. The
                    // second line is inserted right after it.
                    if (path[i].Length() < maximumLength)
                    {
                        PathSegment second = new PathSegment(path[i].Middle(), path[i].End());
                        path[i] = new PathSegment(path[i].Start(), path[i].Middle());
                        path.Insert(i + 1, second);
                    }
                    else if (path[i].ChordHeight() < maximumLength)
                    {
                        List<PathSegment> lines = this.ApproximateArc(path[i] as CircularArc);
                        path.RemoveAt(i);
                        path.InsertRange(i, lines);
                        i--;
                        next = (i == path.Count - 1) ? 0 : i + 1;
                    }
                }
                // Two non-full arcs whose centers lie within CurveMath.Tolerance are merged: the
                // next arc takes the current start and the current arc is removed.
                if (i > -1 && i < path.Count && !path[i].IsFullCircle() && !path[next].IsFullCircle()
                    && path[i].IsCurved() && path[next].IsCurved()
                    && PointMath2.Distance(path[i].Center(), path[next].Center()) < CurveMath.Tolerance)
                {
                    path[next].SetStart(path[i].Start());
                    path.RemoveAt(i);
                    i--;
                }
                if (i > -1 && i < path.Count && next < path.Count && !path[i].IsCurved() && !path[next].IsCurved())
                {
                    // Three points sharing X, or sharing Y, within Epsilon mean two axis-aligned
                    // lines continue each other, so they are merged into the next line.
                    if ((this.NearlyEqual(path[i].Start().X, path[i].End().X) && this.NearlyEqual(path[i].Start().X, path[next].End().X))
                        || (this.NearlyEqual(path[i].Start().Y, path[i].End().Y) && this.NearlyEqual(path[i].Start().Y, path[next].End().Y)))
                    {
                        path[next].SetStart(path[i].Start());
                        path.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        // Lines are also merged when their Angle() values differ by an amount in
                        // (0,1), (179,181) or (359,360) degrees.
                        double difference = CurveMath.Abs(path[i].Angle() - path[next].Angle());
                        if ((difference > 0.0 && difference < 1.0) || (difference > 359.0 && difference < 360.0) || (difference > 179.0 && difference < 181.0))
                        {
                            path[next].SetStart(path[i].Start());
                            path.RemoveAt(i);
                            i--;
                        }
                    }
                }
                // A segment shorter than minimumLength is removed, and the next start is pulled
                // back to its start so the chain stays connected.
                if (i > -1 && i < path.Count && path[i].Length() < minimumLength)
                {
                    path[next].SetStart(path[i].Start());
                    path.RemoveAt(i);
                    i--;
                }
            }
            return path;
        }

        /// <summary>
        /// Deep copy: each segment is cloned, so edits to the copy do not reach the source.
        /// </summary>
        private List<PathSegment> CopySegments(List<PathSegment> path)
        {
            List<PathSegment> list = new List<PathSegment>();
            foreach (PathSegment current in path)
            {
                list.Add(current.Clone());
            }
            return list;
        }

        /// <summary>
        /// Cuts a chain into simple loops using a worklist. Each pass finds the first pair of
        /// segments that cross, splits both at the crossing, and divides the chain into the stretch
        /// between the crossing points and the remainder. Both pieces are queued again, and chains
        /// without any crossing go to the result. Segments are renumbered 0 to n-1 first, so
        /// finished can record which ones have already been compared without finding a split.
        /// </summary>
        private List<List<PathSegment>> SplitAtSelfIntersections(List<PathSegment> path)
        {
            DateTime now = DateTime.Now;
            List<List<PathSegment>> result = new List<List<PathSegment>>();
            List<List<PathSegment>> pending = new List<List<PathSegment>>();
            // A new list is used so the caller's list is not reordered, although the segments
            // themselves are shared and SetIndex changes them.
            List<PathSegment> initial = new List<PathSegment>(path);
            pending.Add(initial);
            for (int i = 0; i < initial.Count; i++)
            {
                initial[i].SetIndex(i);
            }
            bool[] finished = new bool[initial.Count];
            while (pending.Count > 0)
            {
                Initializer.Ensure();
                bool split = false;
                int first = -1;
                int second = -1;
                List<PathSegment> current = pending[0];
                pending.RemoveAt(0);
                for (int i = 0; i < current.Count - 1 && !split; i++)
                {
                    PathSegment segment = current[i];
                    for (int j = 0; j < current.Count && !split; j++)
                    {
                        bool done = false;
                        if (segment.HasIndex())
                        {
                            done = finished[segment.Index()];
                        }
                        if (i != j && !done)
                        {
                            PathSegment other = current[j];
                            // Bounding-box prefilter: a pair is tested only when either box
                            // contains the other or they intersect.
                            if (segment.GetBounds().Contains(other.GetBounds()) || other.GetBounds().Contains(segment.GetBounds()) || segment.GetBounds().IntersectsWith(other.GetBounds()))
                            {
                                PathSegment[] parts;
                                // Neighbours, including the first and last as a pair, are tested
                                // only when one of them is curved. Points outside either segment
                                // and points at both segments' ends are skipped, and a point at an
                                // end of only one segment splits just the other segment.
                                if (i == j - 1 || i == j + 1 || (i == 0 && j == current.Count - 1))
                                {
                                    if (segment.IsCurved() || other.IsCurved())
                                    {
                                        foreach (System.Windows.Point point in segment.IntersectWith(other))
                                        {
                                            if (!segment.ContainsPoint(point) || !other.ContainsPoint(point))
                                            {
                                                continue;
                                            }
                                            if (segment.IsEndPoint(point))
                                            {
                                                if (other.IsEndPoint(point))
                                                {
                                                    continue;
                                                }
                                                first = i;
                                                parts = other.SplitInTwo(point);
                                                current.RemoveAt(j);
                                                current.InsertRange(j, parts);
                                                second = j;
                                            }
                                            else if (other.IsEndPoint(point))
                                            {
                                                first = i + 1;
                                                parts = segment.SplitInTwo(point);
                                                current.RemoveAt(i);
                                                current.InsertRange(i, parts);
                                                second = j + 1;
                                            }
                                            else
                                            {
                                                parts = segment.SplitInTwo(point);
                                                current.RemoveAt(i);
                                                current.InsertRange(i, parts);
                                                first = i + 1;
                                                parts = other.SplitInTwo(point);
                                                current.RemoveAt(j + 1);
                                                current.InsertRange(j + 1, parts);
                                                second = j + 1;
                                            }
                                            split = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // For non-neighbours, the first intersection that lies on both
                                    // segments splits both. first becomes the part starting at the
                                    // crossing and second the part of the other segment ending at
                                    // it.
                                    foreach (System.Windows.Point point in segment.IntersectWith(other))
                                    {
                                        if (segment.ContainsPoint(point) && other.ContainsPoint(point))
                                        {
                                            split = true;
                                            int index = j;
                                            parts = segment.SplitInTwo(point);
                                            current.RemoveAt(i);
                                            current.InsertRange(i, parts);
                                            first = i + 1;
                                            index++;
                                            parts = other.SplitInTwo(point);
                                            current.RemoveAt(index);
                                            current.InsertRange(index, parts);
                                            second = index;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // When the inner scan reaches the last j without a split, the segment is
                        // marked finished and later passes skip it.
                        if (j == current.Count - 1 && !split)
                        {
                            finished[segment.Index()] = true;
                        }
                    }
                }
                if (first == -1)
                {
                    result.Add(current);
                }
                else
                {
                    // first must not exceed second for the ranges that follow.
                    if (second < first)
                    {
                        int swap = first;
                        first = second;
                        second = swap;
                    }
                    List<PathSegment> loop = new List<PathSegment>();
                    // Loop from first to second inclusive: the piece that runs from the crossing
                    // back to the crossing.
                    loop.AddRange(current.GetRange(first, second - first + 1));
                    pending.Add(loop);
                    loop = new List<PathSegment>();
                    // The remaining loop is the part after second followed by the part before
                    // first, which keeps the original order around the seam.
                    if (second < current.Count - 1)
                    {
                        loop.AddRange(current.GetRange(second + 1, current.Count - second - 1));
                    }
                    if (first > 0)
                    {
                        loop.AddRange(current.GetRange(0, first));
                    }
                    pending.Add(loop);
                }
            }
            TimeSpan timeSpan = DateTime.Now - now;
            Logger.Log(StringDecoder.DecodeString3(1419167660) + timeSpan.ToString());
            return result;
        }

        /// <summary>
        /// Splits the joined chain into loops and keeps only plausible ones. It drops loops whose
        /// bounding box area is below half the area of a circle of radius distance. On the outer
        /// side it drops empty loops and loops wound against the source. When several loops remain,
        /// it drops those too close to the source. Each survivor is then cleaned again.
        /// </summary>
        private List<List<PathSegment>> RemoveInvalidLoops(List<PathSegment> path, double distance, bool outer)
        {
            List<List<PathSegment>> loops = this.SplitAtSelfIntersections(path);
            DateTime now = DateTime.Now;
            // A chain that is a single full circle is returned as split, without filtering or
            // cleanup.
            if (loops.Count == 1 && path.Count == 1 && path[0].IsFullCircle())
            {
                return loops;
            }
            // Example: distance 2 gives 2π, about 6.28, so a loop with a 2 by 3 bounding box (area
            // 6) is removed.
            double minimumArea = distance * distance * Math.PI / 2.0;
            for (int i = 0; i < loops.Count; i++)
            {
                System.Windows.Rect rect = this.ComputeBounds(loops[i]);
                if (rect.Width * rect.Height < minimumArea)
                {
                    loops.RemoveAt(i);
                    i--;
                }
            }
            if (outer)
            {
                for (int i = 0; i < loops.Count; i++)
                {
                    if (loops[i].Count == 0 || this.IsClockwise(loops[i]) != this.isClockwise)
                    {
                        loops.RemoveAt(i);
                        i--;
                    }
                }
            }
            if (loops.Count > 1)
            {
                for (int i = 0; i < loops.Count; i++)
                {
                    // Marks loops made of exactly two arcs, which enables the circle-gap test in
                    // SegmentIsTooClose.
                    bool arcPair = loops[i].Count == 2 && loops[i][0].IsCurved() && loops[i][1].IsCurved();
                    if (this.IsTooClose(loops[i], this.segments, distance, arcPair))
                    {
                        loops.RemoveAt(i);
                        i--;
                    }
                }
            }
            // Cleanup runs again because splitting and joining can leave short or collinear
            // pieces.
            for (int i = 0; i < loops.Count; i++)
            {
                loops[i] = this.CleanupSegments(loops[i], distance);
            }
            TimeSpan timeSpan = DateTime.Now - now;
            Logger.Log(StringDecoder.DecodeString4(877434134) + timeSpan.ToString());
            return loops;
        }

        /// <summary>
        /// The tolerance is 5 percent of distance, so with distance 2 a loop is rejected when any
        /// measured gap is below 1.9.
        /// </summary>
        private bool IsTooClose(List<PathSegment> path, List<PathSegment> original, double distance, bool arcPair)
        {
            return this.IsTooClose(path, original, distance, arcPair, 0.05 * distance);
        }

        /// <summary>
        /// Returns false at once when the loop's box and the source box are disjoint. Otherwise
        /// returns true as soon as any segment of the loop comes within the limit of any source
        /// segment.
        /// </summary>
        private bool IsTooClose(List<PathSegment> path, List<PathSegment> original, double distance, bool arcPair, double tolerance)
        {
            Initializer.Ensure();
            System.Windows.Rect rect = this.ComputeBounds(path);
            if (!this.bounds.Contains(rect) && !rect.Contains(this.bounds) && !this.bounds.IntersectsWith(rect))
            {
                return false;
            }
            for (int i = 0; i < path.Count; i++)
            {
                if (this.SegmentIsTooClose(path[i], original, distance, arcPair, tolerance))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests one loop segment against every source segment with limit = distance - tolerance.
        /// The checks depend on the pair. Two lines compare endpoint-to-segment distances both
        /// ways. A line and an arc compare endpoint and arc-midpoint distances, then line distances
        /// to the arc's points. Two arcs compare endpoints and midpoints, and any crossing that
        /// lies on both arcs counts as too close.
        /// </summary>
        private bool SegmentIsTooClose(PathSegment segment, List<PathSegment> original, double distance, bool arcPair, double tolerance)
        {
            double limit = distance - tolerance;
            Initializer.Ensure();
            foreach (PathSegment current in original)
            {
                if (!segment.IsCurved() && !current.IsCurved())
                {
                    double first = current.DistanceTo(segment.Start());
                    double second = current.DistanceTo(segment.End());
                    double third = segment.DistanceTo(current.Start());
                    double fourth = segment.DistanceTo(current.End());
                    if (Math.Min(Math.Min(Math.Min(first, second), third), fourth) < limit)
                    {
                        return true;
                    }
                }
                else if (segment is CircularArc && !(current is CircularArc))
                {
                    if (PointMath2.Distance(segment.Start(), current.Start()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(segment.Start(), current.End()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(segment.End(), current.Start()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(segment.End(), current.End()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(segment.Middle(), current.Start()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(segment.Middle(), current.End()) < limit)
                    {
                        return true;
                    }
                    double first = current.DistanceTo(segment.Start());
                    double second = current.DistanceTo(segment.End());
                    double third = current.DistanceTo(segment.Middle());
                    if (Math.Min(first, Math.Min(second, third)) < limit)
                    {
                        return true;
                    }
                }
                else if (!(segment is CircularArc) && current is CircularArc)
                {
                    if (PointMath2.Distance(current.Start(), segment.Start()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(current.Start(), segment.End()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(current.End(), segment.Start()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(current.End(), segment.End()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(current.Middle(), segment.Start()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(current.Middle(), segment.End()) < limit)
                    {
                        return true;
                    }
                    double first = segment.DistanceTo(current.Start());
                    double second = segment.DistanceTo(current.End());
                    double third = segment.DistanceTo(current.Middle());
                    if (Math.Min(first, Math.Min(second, third)) < limit)
                    {
                        return true;
                    }
                }
                else if (segment is CircularArc && current is CircularArc)
                {
                    // For two-arc loops with different centers and the same winding, the gap
                    // between the circles is the center distance minus both radii. Example:
                    // centers 10 apart with radii 4 and 5 give a gap of 1. With a limit of 1.9,
                    // this is too close if both arcs actually reach the line between the centers.
                    if (arcPair && segment.Center() != current.Center() && segment.IsClockwise() == current.IsClockwise())
                    {
                        double gap = PointMath2.Distance(segment.Center(), current.Center()) - (segment.Radius() + current.Radius());
                        if (gap >= 0.0 && gap < limit)
                        {
                            PathSegment axis = new PathSegment(segment.Center(), current.Center());
                            foreach (System.Windows.Point point in axis.IntersectWith(segment))
                            {
                                if (!segment.ContainsPoint(point))
                                {
                                    continue;
                                }
                                foreach (System.Windows.Point other in axis.IntersectWith(current))
                                {
                                    if (current.ContainsPoint(other))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    if (PointMath2.Distance(current.Start(), segment.Start()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(current.Start(), segment.End()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(current.End(), segment.Start()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(current.End(), segment.End()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(current.Middle(), segment.Start()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(current.Middle(), segment.End()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(segment.Middle(), current.Start()) < limit)
                    {
                        return true;
                    }
                    if (PointMath2.Distance(segment.Middle(), current.End()) < limit)
                    {
                        return true;
                    }
                    foreach (System.Windows.Point point in segment.IntersectWith(current))
                    {
                        if (segment.ContainsPoint(point) && current.ContainsPoint(point))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A single arc reports its own winding. Any other path is clockwise exactly when
        /// SignedArea is negative.
        /// </summary>
        private bool IsClockwise(List<PathSegment> path)
        {
            if (path.Count == 1 && path[0].IsCurved())
            {
                return path[0].IsClockwise();
            }
            return this.SignedArea(path) < 0.0;
        }

        /// <summary>
        /// Shoelace sum over segment endpoints, so arcs count only as their chords. Example: the
        /// square (0,0), (1,0), (1,1), (0,1) sums to 2 and gives area 1, which is positive and
        /// therefore not clockwise.
        /// </summary>
        private double SignedArea(List<PathSegment> path)
        {
            double area = 0.0;
            for (int i = 0; i < path.Count; i++)
            {
                area += path[i].Start().X * path[i].End().Y;
                area -= path[i].End().X * path[i].Start().Y;
            }
            return area / 2.0;
        }

        /// <summary>
        /// Returns true for a lone full circle, for exact closure, and for a gap under ten times
        /// Epsilon. In the last case it also appends the missing closing segment to the path.
        /// </summary>
        private bool IsClosed(List<PathSegment> path)
        {
            if (path.Count == 1 && path[0].IsFullCircle())
            {
                return true;
            }
            if (path.Count > 0 && path[0].Start() == path[path.Count - 1].End())
            {
                return true;
            }
            if (path.Count <= 0)
            {
                return false;
            }
            if (PointMath2.Distance(path[0].Start(), path[path.Count - 1].End()) < PathOffsetter.Epsilon * 10.0)
            {
                path.Add(new PathSegment(path[path.Count - 1].End(), path[0].Start()));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closes each loop of the set in place.
        /// </summary>
        private void ClosePaths(List<List<PathSegment>> paths)
        {
            foreach (List<PathSegment> current in paths)
            {
                this.ClosePath(current);
            }
        }

        /// <summary>
        /// Empty paths are left alone. An open path gets a straight line from its last end back to
        /// its first start. A nearly closed path is already completed inside IsClosed.
        /// </summary>
        private void ClosePath(List<PathSegment> path)
        {
            if (path.Count <= 0)
            {
                return;
            }
            if (!this.IsClosed(path))
            {
                path.Add(new PathSegment(path[path.Count - 1].End(), path[0].Start()));
            }
        }
    }
}
