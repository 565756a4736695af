/*
 * Offsets a chain of source curves held in lastCurve by a distance, then repairs the joins between
 * the offset pieces. BuildOffsetPath moves each source curve on its own: circles and arcs keep
 * their centre and change radius, and straight pieces shift sideways along a perpendicular. Each
 * new segment records its source position as Index. TrimIntersections then walks each neighbouring
 * pair of such a chain, including a final pair from the last segment back to the first, and closes
 * gaps by merging, trimming to a shared crossing, or inserting a straight connector or a corner
 * arc centred on the source curve's start point, found through Index. It relies on lastCurve still
 * holding the curves the chain was built from, and it ends with SimplifySegment.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;


#endregion

namespace Geometry
{
    public partial class PolygonClipper
    {
        /// <summary>
        /// Builds one offset segment for each kept source curve in lastCurve, in the same order,
        /// without joining them, so neighbouring ends may sit apart or cross. An empty lastCurve
        /// yields an empty chain, and BoundsMath.Reset still runs first.
        /// </summary>
        private ShapeChain BuildOffsetPath(double distance, bool inward)
        {
            Logger.Trace(
                StringDecoder.ResolveString2(2082974036));

            var result = new ShapeChain();

            BoundsMath.Reset();

            if
            (
                lastCurve.Count != 0
            )
            {
                // Advanced by every constructed segment, including arcs that are later dropped, so
                // a segment's Index always equals its source curve's position in lastCurve;
                // TrimIntersections uses that value to look the source curve up again.
                var index = 0;

                foreach
                (
                    var curve in lastCurve
                )
                {
                    // Closed curves are handled first and leave through continue, so they never
                    // reach the arc or line branches.
                    if
                    (
                        curve.IsClosed
                    )
                    {
                        // Placeholder only; both branches below overwrite it.
                        var circlePoint = new Point3D
                        (
                            0,
                            0,
                            0
                        );

                        // Inward shrinks the radius by the absolute value of distance and outward
                        // grows it, so the sign of distance does not matter here. For example,
                        // radius 10 and distance -2 give 8 inward and 12 outward. The new point
                        // lies on the ray from the centre through the original start point.
                        if
                        (
                            inward
                        )
                            circlePoint = PointMath.OnRadius
                            (
                                curve.CenterPoint,
                                curve.StartPoint,
                                curve.Radius - CurveMath.Magnitude(distance)
                            );
                        else
                            circlePoint = PointMath.OnRadius
                            (
                                curve.CenterPoint,
                                curve.StartPoint,
                                curve.Radius + CurveMath.Magnitude(distance)
                            );


                        // The circle is stored with the same point as start and end around the
                        // original centre, keeping the source direction.
                        result.AddLast
                        (
                            new Segment3D
                            (
                                circlePoint,
                                curve.CenterPoint,
                                circlePoint,
                                curve.IsClockwise,
                                index++
                            )
                        );

                        continue;
                    }

                    // Open arcs keep their centre and direction; only the radius changes, and here
                    // distance is used with its sign.
                    if
                    (
                        curve.IsCurved
                    )
                    {
                        // Clockwise arcs take radius minus distance and counter-clockwise arcs
                        // take radius plus distance. For example, radius 5 and distance 1 give 4
                        // and 6, and a distance of -1 swaps them.
                        if
                        (
                            curve.IsClockwise
                        )
                        {
                            // Both ends are projected along the rays from the centre through the
                            // original ends, so the swept angle is unchanged and only the radius
                            // differs.
                            var arcStart = PointMath.OnRadius
                            (
                                curve.CenterPoint,
                                curve.StartPoint,
                                curve.Radius - distance
                            );

                            var arcEnd = PointMath.OnRadius
                            (
                                curve.CenterPoint,
                                curve.EndPoint,
                                curve.Radius - distance
                            );

                            var arc = new Segment3D
                            (
                                arcStart,
                                curve.CenterPoint,
                                arcEnd,
                                curve.IsClockwise,
                                index++
                            );

                            // Only arcs with a positive resulting radius are kept. Index has
                            // already been consumed, so later segments still match their lastCurve
                            // positions.
                            if
                            (
                                arc.Radius > 0
                            )
                                result.AddLast
                                (
                                    arc
                                );
                        }
                        else
                        {
                            // Mirror of the clockwise branch, with the radius grown by distance.
                            var arcStart = PointMath.OnRadius
                            (
                                curve.CenterPoint,
                                curve.StartPoint,
                                curve.Radius + distance
                            );
                            var arcEnd = PointMath.OnRadius
                            (
                                curve.CenterPoint,
                                curve.EndPoint,
                                curve.Radius + distance
                            );

                            var arc = new Segment3D
                            (
                                arcStart,
                                curve.CenterPoint,
                                arcEnd,
                                curve.IsClockwise,
                                index++
                            );

                            if
                            (
                                arc.Radius > 0
                            )
                                result.AddLast
                                (
                                    arc
                                );
                        }

                        continue;
                    }

                    // Anything neither closed nor curved is handled as a straight piece whose
                    // SweepAngle serves as its direction; adding 90 gives a perpendicular. For
                    // example, 300 + 90 = 390, which the wrap below turns into 30.
                    var angle = curve.SweepAngle +
                        90;

                    // A single subtraction brings directions from 270 upward back under 360.
                    if
                    (
                        angle >= 360
                    )
                        angle -=
                            360;

                    // Both ends move by the same distance along the same perpendicular, so the
                    // offset line stays parallel to the source and keeps its length.
                    var lineStart =
                        PointMath.Polar
                        (
                            curve.StartPoint,
                            angle,
                            distance
                        );

                    var lineEnd =
                        PointMath.Polar
                        (
                            curve.EndPoint,
                            angle,
                            distance
                        );

                    var line = new Segment3D
                    (
                        lineStart,
                        lineEnd,
                        index++
                    );

                    result.AddLast
                    (
                        line
                    );
                }
            }

            // Ends of consecutive segments are not yet connected; TrimIntersections is the step
            // that joins them.
            return result;
        }

        /// <summary>
        /// Repairs the joins of chain in place, one neighbouring pair at a time. Gaps are closed by
        /// merging same-line or same-circle pieces, by trimming both pieces to a shared crossing,
        /// or by inserting a connector. Inward selects the direction of inserted corner arcs, and
        /// all tolerances scale with the offsetDistance field.
        /// </summary>
        private void TrimIntersections(ShapeChain chain, bool inward, double distance)
        {
            Logger.Trace(
                StringDecoder.DecodeString5(1122166275));

            // Zero or one segment has no join, so this returns early, before SimplifySegment.
            if
            (
                chain.Count <= 1
            )
                return;

            // Gaps up to this size are left alone. With offsetDistance 2, the fractional term is
            // 0.1.
            double gapTolerance = Interpolator.Max(
                CurveMath.Tolerance,
                0.05 * offsetDistance,
                376, 374);

            // Corner arcs whose bulge stays at or below this are flattened to a straight chord.
            // With offsetDistance 2, the fractional term is 0.02.
            double bulgeTolerance = Interpolator.Max(
                CurveMath.Tolerance,
                0.01 * offsetDistance,
                396, 386);

            // Gaps at or below this size always get a straight connector instead of a corner arc.
            double bridgeLimit = Interpolator.Max(
                CurveMath.Tolerance,
                0.05 * offsetDistance,
                456, 454);

            // Count above one guarantees both First and its Next exist here.
            var current = chain.First;
            var next = current.Next;

            try
            {
                // The walk runs forward until the end of the chain, then wraps to compare Last
                // with First once more; firstPass marks the forward part and keepGoing ends the
                // loop one iteration after the wrap.
                bool firstPass = true;
                bool keepGoing = true;

                // If isClosed is already set, no pair is examined, but SimplifySegment still runs.
                while
                (
                    keepGoing && !isClosed
                )
                {
                    // Cleared when next has been merged into current, so the same current is
                    // compared with its new neighbour.
                    bool advance = true;

                    // Values must be Segment3D; a failed cast is caught below and ends the walk.
                    var currentSegment =
                        (Segment3D)
                        current.Value;

                    var nextSegment =
                        (Segment3D)
                        next.Value;

                    // Only joins whose gap exceeds gapTolerance are changed; smaller gaps are
                    // skipped.
                    if
                    (
                        PointMath.Distance
                        (
                            currentSegment.EndPoint,
                            nextSegment.StartPoint
                        )
                            >
                        gapTolerance
                    )
                    {
                        if
                        (
                            currentSegment.IsStraight &&
                            nextSegment.IsStraight
                        )
                        {
                            // SweepAngle is the line direction, so equal values mean the same
                            // heading. The comparison is exact, so near-parallel lines go to the
                            // intersection path instead.
                            if
                            (
                                currentSegment.SweepAngle == nextSegment.SweepAngle
                            )
                            {
                                // Noktayı diğerine uzat
                                currentSegment.EndPoint = nextSegment.EndPoint;

                                // Removing next and refetching it can leave next null when next
                                // was the last node, which triggers the wrap below.
                                chain.Remove(next);
                                next = current.Next;
                                advance = false;
                            }
                            else
                            {
                                // Intersection of the two straight segments, read as lines so the
                                // crossing may lie outside either one.
                                var crossings = currentSegment.IntersectWith
                                (
                                    nextSegment
                                );

                                // Only a single crossing is handled. For any other count, a
                                // straight pair keeps its gap.
                                if
                                (
                                    crossings.Length == 1
                                )
                                {
                                    // These tell whether the crossing lies within each segment's
                                    // own extent.
                                    bool onCurrent = currentSegment.ContainsPoint(crossings[0]);
                                    bool onNext = nextSegment.ContainsPoint(crossings[0]);

                                    // A crossing outside both segments means the lines meet beyond
                                    // both ends, so the gap is bridged rather than trimmed.
                                    if
                                    (
                                        !onCurrent && !onNext
                                    )
                                    {
                                        // Wide gaps get a corner arc; narrow ones get a straight
                                        // connector.
                                        if
                                        (
                                            PointMath.Distance
                                            (
                                                currentSegment.EndPoint,
                                                nextSegment.StartPoint
                                            )
                                                >
                                            bridgeLimit
                                        )
                                        {
                                            // Corner arc from current's end to next's start,
                                            // centred on the start point of next's source curve,
                                            // which is the corner of the original path. The
                                            // direction flag comes from lastIsClosed and is
                                            // inverted when inward.
                                            var bridge = new Segment3D
                                            (
                                                currentSegment.EndPoint,
                                                lastCurve[nextSegment.Index].StartPoint,
                                                nextSegment.StartPoint,
                                                inward ?
                                                    !lastIsClosed
                                                    :
                                                    lastIsClosed
                                            );

                                            // The arc is accepted only if it is not closed, is
                                            // longer than gapTolerance, and, when curved, sweeps
                                            // at most 350 degrees. Otherwise a straight connector
                                            // fills the gap.
                                            if
                                            (
                                                !bridge.IsClosed &&
                                                bridge.Length > gapTolerance &&
                                                (!bridge.IsCurved || bridge.SweepAngle <= 350)
                                            )
                                                chain.AddAfter
                                                (
                                                    current,
                                                    bridge
                                                );
                                            else
                                                chain.AddAfter
                                                (
                                                    current,
                                                    new Segment3D
                                                    (
                                                        currentSegment.EndPoint,
                                                        nextSegment.StartPoint
                                                    )
                                                );
                                        }
                                        else
                                            chain.AddAfter
                                            (
                                                current,
                                                new Segment3D
                                                (
                                                    currentSegment.EndPoint,
                                                    nextSegment.StartPoint
                                                )
                                            );
                                    }
                                    else if
                                    (
                                        onCurrent && onNext
                                    )
                                    {
                                        // Even with the crossing on both segments, a straight
                                        // connector is used when IsSweepExceeded reports true for
                                        // next at that point.
                                        if
                                        (
                                            nextSegment.IsSweepExceeded
                                            (
                                                crossings[0]
                                            )
                                        )
                                            chain.AddAfter
                                            (
                                                current,
                                                new Segment3D
                                                (
                                                    currentSegment.EndPoint,
                                                    nextSegment.StartPoint
                                                )
                                            );
                                        else
                                        {
                                            // Ortak bir nokta yarat
                                            currentSegment.EndPoint = crossings[0];
                                            // Both segments now meet at the crossing, which
                                            // removes the overlap without adding a segment.
                                            nextSegment.StartPoint = crossings[0];
                                        }
                                    }
                                    else
                                        chain.AddAfter
                                        (
                                            current,
                                            new Segment3D
                                            (
                                                currentSegment.EndPoint,
                                                nextSegment.StartPoint
                                            )
                                        );
                                }
                            }
                        }
                        else if
                        (
                            currentSegment.IsCurved &&
                            nextSegment.IsCurved &&
                            currentSegment.Radius == nextSegment.Radius &&
                            currentSegment.IsClockwise == nextSegment.IsClockwise &&
                            ScriptEditorControl.ArePointsEqual
                            (
                                currentSegment.CenterPoint,
                                nextSegment.CenterPoint,
                                184, 212
                            )
                        )
                        {
                            // Noktayı diğerine uzat
                            currentSegment.EndPoint = nextSegment.EndPoint;

                            // Two arcs with exactly equal radius, the same direction and centres
                            // matched by ArePointsEqual lie on one circle. Current is extended to
                            // next's end and next is removed, as in the straight merge.
                            chain.Remove(next);
                            next = current.Next;
                            advance = false;
                        }
                        else
                        {
                            // Mixed straight and curved pairs, and arcs on different circles, are
                            // solved through their crossings.
                            var crossings = currentSegment.IntersectWith
                            (
                                nextSegment
                            );

                            // With no crossing, the pieces cannot be trimmed to meet, so the gap
                            // is bridged.
                            if
                            (
                                crossings.Length == 0
                            )
                            {
                                if
                                (
                                    PointMath.Distance
                                    (
                                        currentSegment.EndPoint,
                                        nextSegment.StartPoint
                                    )
                                        >
                                    bridgeLimit
                                )
                                {
                                    var bridge = new Segment3D
                                    (
                                        currentSegment.EndPoint,
                                        lastCurve[nextSegment.Index].StartPoint,
                                        nextSegment.StartPoint,
                                        inward ?
                                            !lastIsClosed
                                            :
                                            lastIsClosed
                                    );

                                    // When the corner arc is rejected, next's start is moved onto
                                    // current's end instead of inserting a connector, which
                                    // changes next in place.
                                    if
                                    (
                                        !bridge.IsClosed &&
                                        bridge.Length > gapTolerance &&
                                        (!bridge.IsCurved || bridge.SweepAngle <= 350)
                                    )
                                        chain.AddAfter
                                        (
                                            current,
                                            bridge
                                        );
                                    else
                                        next.Value.StartPoint = current.Value.EndPoint;
                                }
                                else
                                    chain.AddAfter
                                    (
                                        current,
                                        new Segment3D
                                        (
                                            currentSegment.EndPoint,
                                            nextSegment.StartPoint
                                        )
                                    );
                            }
                            else
                            {
                                // Defaults to the first crossing.
                                var crossing = crossings[0];

                                // With two crossings, the one nearer current's end is kept. For
                                // example, distances of 3 and 1 select the second crossing.
                                if
                                (
                                    crossings.Length == 2 &&
                                    PointMath.Distance(currentSegment.EndPoint, crossing) >
                                    PointMath.Distance(currentSegment.EndPoint, crossings[1])
                                )
                                    crossing = crossings[1];

                                // Membership is tested against the chosen crossing only.
                                bool onCurrent = currentSegment.ContainsPoint(crossing);
                                bool onNext = nextSegment.ContainsPoint(crossing);

                                if
                                (
                                    !onCurrent && !onNext
                                )
                                {
                                    if
                                    (
                                        PointMath.Distance
                                        (
                                            currentSegment.EndPoint,
                                            nextSegment.StartPoint
                                        )
                                            >
                                        bridgeLimit
                                    )
                                    {
                                        // Same corner arc as in the straight case, centred on the
                                        // start of next's source curve.
                                        Arc2 bridge = new Segment3D
                                        (
                                            currentSegment.EndPoint,
                                            lastCurve[nextSegment.Index].StartPoint,
                                            nextSegment.StartPoint,
                                            inward ?
                                                !lastIsClosed
                                                :
                                                lastIsClosed
                                        );

                                        if
                                        (
                                            !bridge.IsClosed &&
                                            bridge.Length > gapTolerance &&
                                            (!bridge.IsCurved || bridge.SweepAngle <= 350)
                                        )
                                        {
                                            // Bulge is the distance from the arc's midpoint to the
                                            // midpoint of its chord, which measures how far the
                                            // arc departs from a straight line.
                                            var bulge =
                                                PointMath.Distance
                                                (
                                                    bridge.ArcMidpoint,

                                                    PointMath.Midpoint
                                                    (
                                                        bridge.StartPoint,
                                                        bridge.EndPoint
                                                    )
                                                );

                                            // An arc flatter than bulgeTolerance is replaced by
                                            // its straight chord between the same two ends.
                                            if
                                            (
                                                bulge > bulgeTolerance
                                            )
                                                chain.AddAfter
                                                (
                                                    current,
                                                    bridge
                                                );
                                            else
                                                chain.AddAfter
                                                (
                                                    current,
                                                    new Segment3D
                                                    (
                                                        bridge.StartPoint,
                                                        bridge.EndPoint
                                                    )
                                                );
                                        }
                                        else
                                            next.Value.StartPoint = current.Value.EndPoint;
                                    }
                                    else
                                        chain.AddAfter
                                        (
                                            current,
                                            new Segment3D
                                            (
                                                currentSegment.EndPoint,
                                                nextSegment.StartPoint
                                            )
                                        );
                                }
                                else if
                                (
                                    onCurrent && onNext
                                )
                                {
                                    // Ortak bir nokta yarat
                                    currentSegment.EndPoint = crossing;
                                    // Both pieces are cut back to the chosen crossing so they
                                    // share one point.
                                    nextSegment.StartPoint = crossing;

                                    // After trimming, an arc sweeping more than 355 degrees is
                                    // replaced by a straight segment between its new ends, which
                                    // keeps a near-full loop out of the chain.
                                    if
                                    (
                                        currentSegment.IsCurved &&
                                        currentSegment.SweepAngle > 355
                                    )
                                        current.Value = new Segment3D
                                        (
                                            currentSegment.StartPoint,
                                            currentSegment.EndPoint
                                        );
                                }
                                else
                                    chain.AddAfter
                                    (
                                        current,
                                        new Segment3D
                                        (
                                            currentSegment.EndPoint,
                                            nextSegment.StartPoint
                                        )
                                    );
                            }
                        }
                    }

                    // Moves to the old next, so any connector inserted after current is skipped
                    // and never re-examined.
                    if
                    (
                        advance
                    )
                    {
                        current = next;
                        next = next.Next;
                    }

                    // Stays true until the wrap has happened, which allows exactly one more
                    // iteration for the Last-to-First pair.
                    keepGoing = firstPass;

                    // At the end of the chain, the walk continues with the closing pair from Last
                    // to First.
                    if
                    (
                        next == null
                    )
                    {
                        current = chain.Last;
                        next = chain.First;
                        firstPass = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The walk stops, but the repairs already
                // made stay in the chain.
                object[] details = new object[1];
                details[0] = ex.Message;
                Logger.Error(details);
            }

            // Runs after the walk whether it finished or was stopped by an exception.
            SimplifySegment(chain);
        }
    }
}
