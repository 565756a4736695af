/*
 * Builds an offset copy of the outline held in contour, then repairs the joints between
 * neighbouring offset edges. BuildOffset moves each source segment on its own: lines shift
 * sideways along a perpendicular angle, arcs keep their centre but change radius, and segments
 * flagged IsLargeArc become a closed edge that starts and ends at one point. ResolveIntersections
 * then walks adjacent pairs of that linked list in place. Depending on the pair, it merges
 * collinear or concentric pieces, trims edges to their crossing, or inserts straight or arc
 * bridges across gaps. It casts every node to Edge3D and looks back into contour through each
 * edge's Weight, so it expects a list produced by BuildOffset.
 */
namespace Geometry {
    
    public partial class OutlineClipper {
        
        /// <summary>
        /// Returns an empty Outline2 when contour is empty. The sign of offset picks the side for
        /// lines and ordinary arcs, while inward only matters for IsLargeArc segments.
        /// </summary>
        private Outline2 BuildOffset(double offset, bool inward) {
            FileLogger.Acknowledge(StringDecoder.DecryptString3(871139862));
            var result = new Outline2();
            ControlHelpers.Initialize();
            if (contour.Count == 0) {
                return result;
            }
            // index is incremented for every source segment, even for arcs dropped below, because
            // index++ is evaluated inside the constructor call before the radius check; numbering
            // therefore stays aligned with positions in contour.
            var index = 0;
            foreach (var segment in contour) {
                if (segment.IsLargeArc) {
                    var point = new System.Windows.Media.Media3D.Point3D(0d, 0d, 0d);
                    // The absolute value makes inward always shrink and outward always grow the
                    // radius. For example, radius 10 with offset -2 inward gives 8.
                    if (inward) {
                        point = Point3DExtensions.OffsetTowards(segment.GetCenterPoint(), segment.GetStartPoint(), segment.Radius - CurveGeometry.AbsoluteValue(offset));
                    }
                    else {
                        point = Point3DExtensions.OffsetTowards(segment.GetCenterPoint(), segment.GetStartPoint(), segment.Radius + CurveGeometry.AbsoluteValue(offset));
                    }
                    // Start and end are the same offset point, so the result is a closed edge
                    // around the original centre.
                    result.AddLast(new Edge3D(point, segment.GetCenterPoint(), point, segment.Clockwise, index++));
                }
                else if (segment.IsArc) {
                    // Clockwise arcs subtract offset from the radius and counter-clockwise arcs
                    // add it. For example, radius 5 with offset 1 gives 4 clockwise and 6
                    // counter-clockwise.
                    if (segment.Clockwise) {
                        var start = Point3DExtensions.OffsetTowards(segment.GetCenterPoint(), segment.GetStartPoint(), segment.Radius - offset);
                        var end = Point3DExtensions.OffsetTowards(segment.GetCenterPoint(), segment.GetEndPoint(), segment.Radius - offset);
                        var arc = new Edge3D(start, segment.GetCenterPoint(), end, segment.Clockwise, index++);
                        // Arcs whose constructed radius does not come out positive are left out of
                        // the result.
                        if (arc.Radius > 0d) {
                            result.AddLast(arc);
                        }
                    }
                    else {
                        var start = Point3DExtensions.OffsetTowards(segment.GetCenterPoint(), segment.GetStartPoint(), segment.Radius + offset);
                        var end = Point3DExtensions.OffsetTowards(segment.GetCenterPoint(), segment.GetEndPoint(), segment.Radius + offset);
                        var arc = new Edge3D(start, segment.GetCenterPoint(), end, segment.Clockwise, index++);
                        if (arc.Radius > 0d) {
                            result.AddLast(arc);
                        }
                    }
                }
                else {
                    // The line's SweepAngle serves as its direction in degrees, and adding 90
                    // gives a perpendicular. For example, 300 becomes 390 and wraps to 30; a
                    // single subtraction suffices while SweepAngle stays below 360.
                    var angle = segment.SweepAngle + 90d;
                    if (angle >= 360d) {
                        angle -= 360d;
                    }
                    // Both ends move the same distance along the same angle, so the offset line
                    // stays parallel to the source.
                    var start = Point3DExtensions.OffsetByPolar(segment.GetStartPoint(), angle, offset);
                    var end = Point3DExtensions.OffsetByPolar(segment.GetEndPoint(), angle, offset);
                    var line = new Edge3D(start, end, index++);
                    result.AddLast(line);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Does nothing for lists of zero or one edge, which also guarantees that First and its
        /// Next exist below.
        /// </summary>
        private void ResolveIntersections(Outline2 outline, bool inward, double offset) {
            FileLogger.Acknowledge(StringDecoder.DecodeString3(1596659582));
            if (outline.Count <= 1) {
                return;
            }
            // The three thresholds are derived from CurveGeometry.Tolerance and 5%, 1% and 5% of
            // the tolerance field. minLength is the smallest gap or bridge worth handling,
            // minBulge is the sag below which an arc bridge is flattened, and maxGap is the gap
            // above which an arc bridge is tried.
            double minLength = AngleMath.MaxOf(CurveGeometry.Tolerance, (0.05 * tolerance), 546, 576);
            double minBulge = AngleMath.MaxOf(CurveGeometry.Tolerance, (0.01 * tolerance), 831, 861);
            double maxGap = AngleMath.MaxOf(CurveGeometry.Tolerance, (0.05 * tolerance), 56, 90);
            System.Collections.Generic.LinkedListNode<ArcSegment> current = outline.First;
            System.Collections.Generic.LinkedListNode<ArcSegment> next = current.Next;
            try {
                var advance = true;
                var morePasses = true;
                var running = true;
                while (running && !CancelRequested) {
                    advance = true;
                    var first = (Edge3D)current.Value;
                    var second = (Edge3D)next.Value;
                    // Pairs whose end-to-start gap is within minLength are treated as already
                    // joined and left untouched.
                    if (Point3DExtensions.Distance3D(first.GetEndPoint(), second.GetStartPoint()) > minLength) {
                        if (first.IsLine() && second.IsLine()) {
                            // Equal direction means collinear pieces, so first is stretched over
                            // second and second is removed. advance stays false so first is next
                            // compared with its new neighbour.
                            if (first.SweepAngle == second.SweepAngle) {
                                first.SetEndPoint(second.GetEndPoint());
                                outline.Remove(next);
                                next = current.Next;
                                advance = false;
                            }
                            else {
                                // ContainsPoint then tells whether the single crossing lies on
                                // each edge; with any other crossing count the pair is left as it
                                // is.
                                System.Windows.Media.Media3D.Point3D[] crossings = first.IntersectWith(second);
                                if (crossings.Length == 1) {
                                    var onFirst = first.ContainsPoint(crossings[0]);
                                    var onSecond = second.ContainsPoint(crossings[0]);
                                    if (onFirst || onSecond) {
                                        if (onFirst && onSecond) {
                                            // When the crossing lies inside second's sweep, a
                                            // straight connector is inserted instead of trimming
                                            // both edges.
                                            if (second.IsInsideSweep(crossings[0])) {
                                                outline.AddAfter(current, new Edge3D(first.GetEndPoint(), second.GetStartPoint()));
                                            }
                                            else {
                                                // Both edges are cut back to the shared crossing so
                                                // they meet exactly.
                                                first.SetEndPoint(crossings[0]);
                                                second.SetStartPoint(crossings[0]);
                                            }
                                        }
                                        else {
                                            outline.AddAfter(current, new Edge3D(first.GetEndPoint(), second.GetStartPoint()));
                                        }
                                    }
                                    else {
                                        // When neither edge contains the crossing, an arc bridge
                                        // is tried only for gaps wider than maxGap; narrower gaps
                                        // get a straight connector.
                                        Edge3D bridge = null;
                                        if (Point3DExtensions.Distance3D(first.GetEndPoint(), second.GetStartPoint()) > maxGap) {
                                            // The bridge's middle point is the start of the
                                            // contour segment that second came from, found through
                                            // its Weight. Its direction comes from flipSide,
                                            // inverted for inward offsets.
                                            bridge = new Edge3D(first.GetEndPoint(), contour[second.Weight].GetStartPoint(), second.GetStartPoint(), (inward ? !flipSide : flipSide));
                                            // A bridge is accepted only if it is not a large arc,
                                            // is longer than minLength, and, when it is an arc,
                                            // sweeps at most 350 degrees; otherwise a straight
                                            // connector is used.
                                            if (!bridge.IsLargeArc && bridge.GetLength() > minLength && (!bridge.IsArc || bridge.SweepAngle <= 350d)) {
                                                outline.AddAfter(current, bridge);
                                            }
                                            else {
                                                outline.AddAfter(current, new Edge3D(first.GetEndPoint(), second.GetStartPoint()));
                                            }
                                        }
                                        else {
                                            outline.AddAfter(current, new Edge3D(first.GetEndPoint(), second.GetStartPoint()));
                                        }
                                    }
                                }
                            }
                        }
                        else if (first.IsArc && second.IsArc && first.Radius == second.Radius && first.Clockwise == second.Clockwise && ChartModel.Point3DEquals(first.GetCenterPoint(), second.GetCenterPoint(), 318, 342)) {
                            // Arcs with equal radius, direction and centre are merged the same way
                            // as collinear lines.
                            first.SetEndPoint(second.GetEndPoint());
                            outline.Remove(next);
                            next = current.Next;
                            advance = false;
                        }
                        else {
                            // Covers mixed line/arc pairs and arcs that cannot be merged.
                            System.Windows.Media.Media3D.Point3D[] crossings = first.IntersectWith(second);
                            if (crossings.Length == 0) {
                                Edge3D bridge = null;
                                if (Point3DExtensions.Distance3D(first.GetEndPoint(), second.GetStartPoint()) > maxGap) {
                                    bridge = new Edge3D(first.GetEndPoint(), contour[second.Weight].GetStartPoint(), second.GetStartPoint(), (inward ? !flipSide : flipSide));
                                    if (!bridge.IsLargeArc && bridge.GetLength() > minLength && (!bridge.IsArc || bridge.SweepAngle <= 350d)) {
                                        outline.AddAfter(current, bridge);
                                    }
                                    else {
                                        // If the bridge is rejected, second's start is moved onto
                                        // first's end, closing the gap without a new edge.
                                        next.Value.SetStartPoint(current.Value.GetEndPoint());
                                    }
                                }
                                else {
                                    outline.AddAfter(current, new Edge3D(first.GetEndPoint(), second.GetStartPoint()));
                                }
                            }
                            else {
                                // With two crossings, the one nearer first's end wins. For
                                // example, at distances 0.3 and 2.0 from that end, the 0.3
                                // crossing is used.
                                System.Windows.Media.Media3D.Point3D crossing = crossings[0];
                                if (crossings.Length == 2 && Point3DExtensions.Distance3D(first.GetEndPoint(), crossing) > Point3DExtensions.Distance3D(first.GetEndPoint(), crossings[1])) {
                                    crossing = crossings[1];
                                }
                                var onFirst = first.ContainsPoint(crossing);
                                var onSecond = second.ContainsPoint(crossing);
                                if (onFirst || onSecond) {
                                    if (onFirst && onSecond) {
                                        first.SetEndPoint(crossing);
                                        second.SetStartPoint(crossing);
                                        // Trimming can leave an arc sweeping more than 355
                                        // degrees; it is then replaced by a straight line between
                                        // its ends.
                                        if (first.IsArc && first.SweepAngle > 355d) {
                                            current.Value = new Edge3D(first.GetStartPoint(), first.GetEndPoint());
                                        }
                                    }
                                    else {
                                        outline.AddAfter(current, new Edge3D(first.GetEndPoint(), second.GetStartPoint()));
                                    }
                                }
                                else {
                                    Edge3D bridge = null;
                                    if (Point3DExtensions.Distance3D(first.GetEndPoint(), second.GetStartPoint()) > maxGap) {
                                        bridge = new Edge3D(first.GetEndPoint(), contour[second.Weight].GetStartPoint(), second.GetStartPoint(), (inward ? !flipSide : flipSide));
                                        if (!bridge.IsLargeArc && bridge.GetLength() > minLength && (!bridge.IsArc || bridge.SweepAngle <= 350d)) {
                                            // Bulge is the distance from the bridge's midpoint to
                                            // the midpoint of its chord. A bridge flatter than
                                            // minBulge is replaced by that chord.
                                            double bulge = Point3DExtensions.Distance3D(bridge.GetMidpoint(), Point3DExtensions.Midpoint(bridge.GetStartPoint(), bridge.GetEndPoint()));
                                            if (bulge > minBulge) {
                                                outline.AddAfter(current, bridge);
                                            }
                                            else {
                                                outline.AddAfter(current, new Edge3D(bridge.GetStartPoint(), bridge.GetEndPoint()));
                                            }
                                        }
                                        else {
                                            next.Value.SetStartPoint(current.Value.GetEndPoint());
                                        }
                                    }
                                    else {
                                        outline.AddAfter(current, new Edge3D(first.GetEndPoint(), second.GetStartPoint()));
                                    }
                                }
                            }
                        }
                    }
                    // After an insertion, next still refers to the old second node, so advancing
                    // steps past the inserted edge without examining it.
                    if (advance) {
                        current = next;
                        next = next.Next;
                    }
                    running = morePasses;
                    // At the end of the list, Last is paired with First for one closing check.
                    // Clearing morePasses makes that iteration the final one.
                    if (next == null) {
                        current = outline.Last;
                        next = outline.First;
                        morePasses = false;
                    }
                }
            }
            catch (System.Exception z) {
                // Any exception is logged by its message and swallowed, so the outline keeps
                // whatever changes were made before it.
                FileLogger.Write(new object[] {
                            z.Message});
            }
        }
    }
}
