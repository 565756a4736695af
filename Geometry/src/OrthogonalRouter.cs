/*
 * Fills polygon outlines with back-and-forth routes built from parallel scan-line spans that are
 * joined by tracing along the outline edges between neighbouring lines. LayoutRoutes clusters the
 * outlines held in LeftOutline, can cluster them a second time into inner bands, and turns the
 * group tree into outline-plus-holes sets. It passes each set to GenerateRoutes, either directly
 * or turned by 90 degrees. LayoutGroups does the same for the raw outlines at a caller-given angle
 * and offset. GenerateRoutes cuts horizontal scan lines against the outline and its holes, pairs
 * the crossings on each line into spans, and ConnectRows stitches the spans of neighbouring lines
 * into paths. Flags must be set before a layout to take effect, and each layout clears the three
 * output lists before refilling them.
 */
namespace Geometry
{
    public class OrthogonalRouter : OutlineClipper
    {
        private Polygon2 workPolygon = new Polygon2();

        private System.Collections.Generic.List<Polygon2> workList = new System.Collections.Generic.List<Polygon2>();

        /// <summary>
        /// Input outlines for LayoutRoutes and LayoutGroups, exposed as LeftOutline. When
        /// LayoutRoutes scales up for small spacings, this list is offset and later scaled back in
        /// place.
        /// </summary>
        private System.Collections.Generic.List<Polygon2> leftOutlines = new System.Collections.Generic.List<Polygon2>();

        private bool snapping = false;

        /// <summary>
        /// When set, LayoutRoutes clusters a second time at a reduced spacing and routes those
        /// inner bands instead of the outer ones.
        /// </summary>
        private bool allowDetour = true;

        /// <summary>
        /// Percentage applied to the inner spacing for the second clustering. With the default of
        /// 50, an inner spacing of 4 clusters at 4 * (50 / 100) = 2.
        /// </summary>
        private double spacingPercent = 50;

        /// <summary>
        /// When set, LayoutRoutes routes each group turned by 90 degrees through LayoutRotated, so
        /// its spans run across the other axis.
        /// </summary>
        private bool avoidOverlap = false;

        /// <summary>
        /// Passed to ComputeClusters. When clear, third-level nodes of the group tree are discarded
        /// rather than promoted to groups of their own.
        /// </summary>
        private bool useAlternate = false;

        /// <summary>
        /// When set, GenerateRoutes returns every span as a separate one-segment path and skips
        /// ConnectRows.
        /// </summary>
        private bool skipCollisions = false;

        /// <summary>
        /// When set, LayoutRoutes also copies the hole outlines into RightOutline and the group
        /// outlines into IsEnabled.
        /// </summary>
        private bool repeatLayout = false;

        private bool compact = false;

        /// <summary>
        /// Hole outlines of the routed groups. This list is filled only by LayoutRoutes with
        /// repeatLayout set.
        /// </summary>
        private System.Collections.Generic.List<Polygon2> rightOutlines = new System.Collections.Generic.List<Polygon2>();

        /// <summary>
        /// Group outer outlines, filled under the same condition as rightOutlines and exposed as
        /// IsEnabled.
        /// </summary>
        private System.Collections.Generic.List<Polygon2> enabledOutlines = new System.Collections.Generic.List<Polygon2>();

        /// <summary>
        /// Projected copies of the last layout's routes, taken after any scaling back.
        /// </summary>
        private System.Collections.Generic.List<Polygon2> scratchOutlines = new System.Collections.Generic.List<Polygon2>();

        /// <summary>
        /// True only while LayoutRoutes works at the enlarged scale. ConnectRows reads it to report
        /// paths at the caller's scale.
        /// </summary>
        private bool scaled = false;

        /// <summary>
        /// When set, the first scan line starts one spacing inside the bounds edge instead of on
        /// it.
        /// </summary>
        private bool spreadLabels = true;

        /// <summary>
        /// Clusterer created anew by each LayoutRoutes call. It stays null until the first call, so
        /// OnRebuild does nothing before then.
        /// </summary>
        private OutlineClipper clipper = null;

        /// <summary>
        /// Returns the live list rather than a copy, so callers fill it directly before a layout.
        /// </summary>
        public System.Collections.Generic.List<Polygon2> LeftOutline
        {
            get { return this.leftOutlines; }
        }

        public void SetSnapping(bool value)
        {
            this.snapping = value;
        }

        public void SetAllowDetour(bool value)
        {
            this.allowDetour = value;
        }

        public void SetSpacingPercent(double value)
        {
            this.spacingPercent = value;
        }

        public void SetAvoidOverlap(bool value)
        {
            this.avoidOverlap = value;
        }

        public void SetUseAlternate(bool value)
        {
            this.useAlternate = value;
        }

        public void SetSkipCollisions(bool value)
        {
            this.skipCollisions = value;
        }

        public void SetRepeatLayout(bool value)
        {
            this.repeatLayout = value;
        }

        public void SetCompact(bool value)
        {
            this.compact = value;
        }

        public void SetSpreadLabels(bool value)
        {
            this.spreadLabels = value;
        }

        public System.Collections.Generic.List<Polygon2> RightOutline
        {
            get { return this.rightOutlines; }
        }

        /// <summary>
        /// Live list of group outlines from the last LayoutRoutes with repeatLayout set. Any layout
        /// clears it, so a held reference sees the new contents.
        /// </summary>
        public System.Collections.Generic.List<Polygon2> IsEnabled
        {
            get { return this.enabledOutlines; }
        }

        public System.Collections.Generic.List<Polygon2> ScratchOutline
        {
            get { return this.scratchOutlines; }
        }

        /// <summary>
        /// Refreshes the clusterer from the most recent LayoutRoutes call. Before any layout has
        /// run, the override does nothing.
        /// </summary>
        protected override void OnRebuild()
        {
            if (this.clipper != null)
            {
                this.clipper.Refresh();
            }
        }

        /// <summary>
        /// Uses one spacing for both the outer and the inner clustering.
        /// </summary>
        public System.Collections.Generic.List<Polygon2> BuildRoutes(double spacing, double step)
        {
            return this.LayoutRoutes(spacing, spacing, step);
        }

        /// <summary>
        /// Clusters the input outlines, routes each resulting group, simplifies the paths and
        /// restores the input scale. The spacing for the inner clustering is innerSpacing scaled by
        /// spacingPercent, and lineSpacing is the distance between scan lines.
        /// </summary>
        public System.Collections.Generic.List<Polygon2> LayoutRoutes(double outerSpacing, double innerSpacing, double lineSpacing)
        {
            var result = new System.Collections.Generic.List<Polygon2>();

            // Clears the outputs first, so a layout that yields nothing still leaves them empty.
            this.scratchOutlines.Clear();
            this.rightOutlines.Clear();
            this.enabledOutlines.Clear();
            double clusterSpacing = outerSpacing;
            double step = lineSpacing;
            double bandSpacing = innerSpacing;

            // When half the outer spacing is below MaximumTolerance, all three spacings are
            // multiplied by MinimumTolerance and the inputs are offset into that working scale.
            // The same test at the end undoes both.
            if (outerSpacing / 2 < OutlineClipper.MaximumTolerance)
            {
                clusterSpacing *= OutlineClipper.MinimumTolerance;
                step *= OutlineClipper.MinimumTolerance;
                bandSpacing *= OutlineClipper.MinimumTolerance;

                OutlineClipper.OffsetPaths(this.leftOutlines);
                this.scaled = true;
            }

            // A new clusterer for each layout; OnRebuild refreshes this instance.
            this.clipper = new OutlineClipper();

            // WrapGroups builds a tree of nodes from the clusters. Below, a node's children serve
            // as the holes of their parent.
            var clusters = this.clipper.ComputeClusters(this.leftOutlines, clusterSpacing, this.useAlternate);
            var bands = OutlineClipper.WrapGroups(clusters);

            // active refers to the same list object as bands, or later innerBands. Nodes promoted
            // into that list by AddRange are therefore routed as well.
            System.Collections.Generic.List<OutlineNode> active = bands;
            System.Collections.Generic.List<OutlineNode> innerBands = null;

            if (this.allowDetour == true)
            {
                // The inner pass clusters the projected outer clusters again. For example,
                // bandSpacing 4 with 50 percent gives a cluster spacing of 2.
                var innerClusters = this.clipper.ComputeClusters(MeshExtensions.ProjectItems(clusters), bandSpacing * (this.spacingPercent / 100), this.useAlternate);

                active = innerBands = OutlineClipper.WrapGroups(innerClusters);
            }

            // Without alternate mode, grandchildren are dropped here, so the promotion loop below
            // finds nothing to move.
            if (this.useAlternate == false)
            {
                foreach (var band in bands)
                {
                    foreach (var child in band.Children)
                    {
                        child.Children.Clear();
                    }
                }
            }

            // Grandchildren are detached from their hole and appended as top-level groups, so they
            // are routed as outlines with their own holes.
            var loose = new System.Collections.Generic.List<OutlineNode>();

            foreach (var band in bands)
            {
                foreach (var child in band.Children)
                {
                    if (child.Children.Count > 0)
                    {
                        loose.AddRange(child.Children);
                        child.Children.Clear();
                    }
                }
            }

            if (loose.Count > 0)
            {
                bands.AddRange(loose);
            }

            if (this.allowDetour == true)
            {
                if (this.useAlternate == false)
                {
                    foreach (var band in innerBands)
                    {
                        foreach (var child in band.Children)
                        {
                            child.Children.Clear();
                        }
                    }
                }

                // Reuses the list for the inner bands. Its earlier contents are already in bands,
                // so clearing it does not affect them.
                loose.Clear();

                foreach (var band in innerBands)
                {
                    foreach (var child in band.Children)
                    {
                        if (child.Children.Count > 0)
                        {
                            loose.AddRange(child.Children);
                        }

                        // Cleared whether or not the node had children, so every hole ends up as a
                        // leaf.
                        child.Children.Clear();
                    }
                }

                if (loose.Count > 0)
                {
                    innerBands.AddRange(loose);
                }
            }

            // Each group outline is routed with its direct children as holes. With allowDetour
            // set, the outer bands are not routed and are used only for the repeatLayout copies.
            foreach (var band in active)
            {
                var holes = new System.Collections.Generic.List<Polygon2>();

                foreach (Outline2 child in band.Children)
                {
                    holes.Add(child.ToSegmentList());
                }

                // The rotated route lays its spans along the other axis. Both branches pass a zero
                // offset.
                if (this.avoidOverlap == true)
                {
                    result.AddRange(this.LayoutRotated(band.ToSegmentList(), holes, step));
                }
                else
                {
                    result.AddRange(this.GenerateRoutes(band.ToSegmentList(), holes, step, 0));
                }
            }

            // Simplification runs at working scale, before the paths are scaled back.
            foreach (var path in result)
            {
                this.SimplifyPath(path);
            }

            // The outlines are stored as clones, inner bands before outer bands, holes in
            // RightOutline and group outlines in IsEnabled.
            if (this.repeatLayout == true)
            {
                if (this.allowDetour == true)
                {
                    foreach (var band in innerBands)
                    {
                        foreach (Outline2 child in band.Children)
                        {
                            this.rightOutlines.Add(child.ToSegmentList().Clone());
                        }
                    }
                }

                foreach (var band in bands)
                {
                    foreach (Outline2 child in band.Children)
                    {
                        this.rightOutlines.Add(child.ToSegmentList().Clone());
                    }
                }

                if (this.allowDetour == true)
                {
                    foreach (var band in innerBands)
                    {
                        this.enabledOutlines.Add(band.ToSegmentList().Clone());
                    }
                }

                foreach (var band in bands)
                {
                    this.enabledOutlines.Add(band.ToSegmentList().Clone());
                }
            }

            // Undoes the up-scaling on the inputs, the results and both outline outputs. They are
            // all still at working scale at this point. The flag is cleared with it, so a later
            // layout that works unscaled hands its paths on unchanged.
            if (outerSpacing / 2 < OutlineClipper.MaximumTolerance)
            {
                OutlineClipper.ScalePaths(this.leftOutlines);
                OutlineClipper.ScalePaths(result);
                OutlineClipper.ScalePaths(this.rightOutlines);
                OutlineClipper.ScalePaths(this.enabledOutlines);
                this.scaled = false;
            }

            // Filled after scaling back, so ScratchOutline holds the routes at the caller's scale.
            this.scratchOutlines.AddRange(MeshExtensions.ProjectItems(result));

            return result;
        }

        /// <summary>
        /// Routes the input outlines without clustering or scaling. offset moves the first scan
        /// line and angle sets the span direction. RightOutline and IsEnabled are cleared but not
        /// refilled here, and scaled is left unchanged.
        /// </summary>
        public System.Collections.Generic.List<Polygon2> LayoutGroups(double offset, double spacing, double angle)
        {
            var result = new System.Collections.Generic.List<Polygon2>();

            this.scratchOutlines.Clear();
            this.rightOutlines.Clear();
            this.enabledOutlines.Clear();

            // Each input outline is wrapped directly, so the grouping comes only from WrapGroups.
            var bands = OutlineClipper.WrapGroups(MeshExtensions.ProjectItems(this.leftOutlines));

            if (this.useAlternate == false)
            {
                foreach (var band in bands)
                {
                    foreach (var child in band.Children)
                    {
                        child.Children.Clear();
                    }
                }
            }

            var loose = new System.Collections.Generic.List<OutlineNode>();

            foreach (var band in bands)
            {
                foreach (var child in band.Children)
                {
                    if (child.Children.Count <= 0)
                    {
                        continue;
                    }

                    loose.AddRange(child.Children);
                    child.Children.Clear();
                }
            }

            if (loose.Count > 0)
            {
                bands.AddRange(loose);
            }

            foreach (var band in bands)
            {
                var holes = new System.Collections.Generic.List<Polygon2>();

                // Groups with a zero count are skipped before their holes are gathered.
                if (band.Count <= 0)
                {
                    continue;
                }

                foreach (Outline2 child in band.Children)
                {
                    holes.Add(child.ToSegmentList());
                }

                result.AddRange(this.LayoutAtAngle(band.ToSegmentList(), holes, offset, spacing, angle));
            }

            foreach (var path in result)
            {
                this.SimplifyPath(path);
            }

            this.scratchOutlines.AddRange(MeshExtensions.ProjectItems(result));

            return result;
        }

        /// <summary>
        /// Rotates clones of the outline and holes by 90 degrees, routes them with horizontal scan
        /// lines, then rotates the routes back by -90. The inputs stay untouched, and the spans end
        /// up perpendicular to those of an unrotated call.
        /// </summary>
        private System.Collections.Generic.List<Polygon2> LayoutRotated(Polygon2 outline,
            System.Collections.Generic.List<Polygon2> holes, double spacing)
        {
            var rotatedHoles = new System.Collections.Generic.List<Polygon2>();
            var rotatedOutline = outline.Clone();
            rotatedOutline.RotateSegments(90);

            foreach (var hole in holes)
            {
                var rotatedHole = hole.Clone();
                rotatedHole.RotateSegments(90);
                rotatedHoles.Add(rotatedHole);
            }

            var routes = this.GenerateRoutes(rotatedOutline, rotatedHoles, spacing, 0);

            foreach (var route in routes)
            {
                route.RotateSegments(-90);
            }

            return routes;
        }

        /// <summary>
        /// Same as LayoutRotated but with a caller-given angle, passing offset through to
        /// GenerateRoutes. The routes are rotated back by the negated angle.
        /// </summary>
        private System.Collections.Generic.List<Polygon2> LayoutAtAngle(
            Polygon2 outline, System.Collections.Generic.List<Polygon2> holes,
            double offset, double spacing, double angle)
        {
            var rotatedHoles = new System.Collections.Generic.List<Polygon2>();
            var rotatedOutline = outline.Clone();
            rotatedOutline.RotateSegments(angle);

            foreach (var hole in holes)
            {
                var rotatedHole = hole.Clone();
                rotatedHole.RotateSegments(angle);

                rotatedHoles.Add(rotatedHole);
            }

            var routes = this.GenerateRoutes(rotatedOutline, rotatedHoles, spacing, offset);

            foreach (var route in routes)
            {
                route.RotateSegments(-angle);
            }

            return routes;
        }

        /// <summary>
        /// Cuts evenly spaced horizontal scan lines against the outline and holes and collects the
        /// crossings per line. It cleans up rows with an odd count, then pairs the crossings into
        /// spans lying between entry and exit. It returns the spans either singly or joined by
        /// ConnectRows. If the outline is not crossed at all, the list is empty.
        /// </summary>
        private System.Collections.Generic.List<Polygon2> GenerateRoutes(Polygon2 outline,
            System.Collections.Generic.List<Polygon2> holes,
            double spacing, double offset = 0)
        {
            var result = new System.Collections.Generic.List<Polygon2>();

            var outerChain = outline.Clone().ToChain();

            var holeChains = new System.Collections.Generic.List<Outline2>();

            foreach (var hole in holes)
            {
                holeChains.Add(hole.Clone().ToChain());
            }

            // Five times the base tolerance is the window used for matching points to scan lines
            // and for endpoint lookups throughout this class.
            double tolerance = CurveGeometry.Tolerance * 5;

            System.Windows.Rect bounds = outline.GetBounds();
            double step = spacing;

            // A non-positive step would stop the level loop from descending, so it falls back to
            // 1.
            if (step <= 0)
            {
                step = 1;
            }

            var scanLines = new Outline2();
            // In System.Windows.Rect, Top is the smaller Y and Bottom the larger, so levels
            // descend. For example, Top 0, Bottom 30, spacing 10 gives lines at 20 and 10 with
            // spreadLabels set, or at 30, 20 and 10 without it.
            double start = bounds.Bottom + offset - (this.spreadLabels == true ? spacing : 0.0);

            for (double level = start; level > bounds.Top; level -= step)
            {
                // Each scan line reaches 10 units past both sides of the bounds, so it begins and
                // ends outside the outline.
                scanLines.AddLast(new ArcSegment(
                    new System.Windows.Media.Media3D.Point3D(bounds.Left - 10, level, 0),
                    new System.Windows.Media.Media3D.Point3D(bounds.Right + 10, level, 0), null));
            }

            // Slot 0 holds the outer outline's cut contour, and the remaining slots hold the holes
            // in input order.
            var contours = new Outline2[holeChains.Count + 1];

            contours[0] = IntersectContours(scanLines.Clone(), outerChain);

            if (contours[0] == null)
            {
                return result;
            }

            // Counts contours that were actually crossed, starting at 1 for the outer one that has
            // already been checked.
            int found = 1;

            for (int index = 0; index < holeChains.Count; index++)
            {
                contours[index + 1] = IntersectContours(scanLines.Clone(), holeChains[index]);

                if (contours[index + 1] != null)
                {
                    found++;
                }
            }

            // Holes no scan line crosses are dropped. The order is kept, so the outer contour
            // stays at index 0.
            if (found != contours.Length)
            {
                var compacted = new Outline2[found];
                int target = 0;

                for (int index = 0; index < contours.Length; index++)
                {
                    if (contours[index] == null)
                    {
                        continue;
                    }

                    compacted[target++] = contours[index];
                }

                contours = compacted;
            }

            // Outer contour clockwise, holes counter-clockwise.
            for (int index = 0; index < contours.Length; index++)
            {
                contours[index].IsClockwise = index == 0;
            }

            // One marker list per scan line, in scan-line order from the highest Y down.
            var rows = new System.Collections.Generic.List<Marker>[scanLines.Count];
            int row = 0;

            foreach (var scanLine in scanLines)
            {
                rows[row] = new System.Collections.Generic.List<Marker>();

                for (int contour = 0; contour < contours.Length; contour++)
                {
                    var owner = contours[contour];

                    for (var node = owner.First; node != null; node = node.Next)
                    {
                        var segment = node.Value;

                        // Crossing points inserted by IntersectContours, and any vertex at the
                        // scan line's height, show up as segment start points within the
                        // tolerance. IsSelected marks points on the outer contour.
                        if (System.Math.Abs(segment.GetStartPoint().Y - scanLine.GetStartPoint().Y) <= tolerance)
                        {
                            rows[row].Add(new Marker()
                            {
                                Position = segment.GetStartPoint(),
                                Owner = owner,
                                End = segment,
                                Link = node,
                                Start = scanLine,
                                IsSelected = contour == 0
                            });
                        }
                    }
                }

                row++;
            }

            for (row = 0; row < rows.Length; row++)
            {
                var markers = rows[row];

                // The even/odd pairing below depends on the order MarkerComparer produces.
                markers.Sort(new MarkerComparer());

                // An odd count cannot be split into entry/exit pairs, so only such rows get the
                // cleanup below.
                if (markers.Count % 2 != 0)
                {
                    // Drops neighbouring markers when the first one's segment ends where the
                    // second one's begins, meaning that segment runs between them. Stepping back
                    // retests the new neighbours: removing 3 and 4 leads to the pair 2 and old 5
                    // being checked next.
                    for (int index = 1; index < markers.Count - 1; index++)
                    {
                        if (Point3DExtensions.Distance3D(markers[index].End.GetEndPoint(), markers[index + 1].End.GetStartPoint()) <= tolerance)
                        {
                            markers.RemoveAt(index + 1);
                            markers.RemoveAt(index);

                            index -= 2;
                        }
                    }

                    for (int index = 0; index < markers.Count; index++)
                    {
                        var marker = markers[index];
                        var segment = marker.End;
                        ArcSegment previous;
                        ArcSegment next;

                        // Treats the contour as a closed ring, wrapping from the first node to the
                        // last and back.
                        if (marker.Link.Previous == null)
                        {
                            previous = marker.Owner.Last.Value;
                        }
                        else
                        {
                            previous = marker.Link.Previous.Value;
                        }

                        if (marker.Link.Next == null)
                        {
                            next = marker.Owner.First.Value;
                        }
                        else
                        {
                            next = marker.Link.Next.Value;
                        }

                        bool remove = false;

                        // A horizontal straight segment is never removed by this test.
                        if (segment.IsLine() == false || segment.GetStartPoint().Y != segment.GetEndPoint().Y)
                        {
                            double rise = segment.GetStartPoint().Y - previous.GetStartPoint().Y;
                            double drop = segment.GetStartPoint().Y - next.GetEndPoint().Y;

                            // Both neighbours lie lower than the point. For example, previous
                            // start Y 5, point Y 10, next end Y 4, tolerance 0.5 gives rise 5 and
                            // drop 6, so the point is dropped when next is not horizontal.
                            if (rise > tolerance)
                            {
                                if (next.GetStartPoint().Y != next.GetEndPoint().Y && !(drop <= tolerance))
                                {
                                    remove = true;
                                }
                            }
                            else if (rise < tolerance)
                            {
                                // Covers the opposite case, where the previous start and the next
                                // end are at or above the point. A rise exactly equal to the
                                // tolerance falls into neither branch.
                                if (previous.GetStartPoint().Y != previous.GetEndPoint().Y && drop < tolerance)
                                {
                                    remove = true;
                                }
                            }
                        }

                        if (remove == true)
                        {
                            // The post-decrement keeps the loop at the same position, so the
                            // marker that moved into it gets tested too.
                            markers.RemoveAt(index--);
                        }
                    }
                }

                // Markers at even positions open a span and odd ones close it.
                for (int index = 0; index < markers.Count; index++)
                {
                    markers[index].IsVisible = index % 2 == 0;
                }
            }

            var pairs = new System.Collections.Generic.List<Marker>[rows.Length];

            for (row = 0; row < rows.Length; row++)
            {
                pairs[row] = new System.Collections.Generic.List<Marker>();

                // Pairs markers 0-1, 2-3 and so on into a straight span between their start
                // points, dropping an unpaired last marker. Markers at X 2, 5, 8 and 11 give the
                // spans 2-5 and 8-11.
                for (int index = 0; index < rows[row].Count - 1; index += 2)
                {
                    pairs[row].Add(new Marker()
                    {
                        End = new ArcSegment(rows[row][index].End.GetStartPoint(),
                            rows[row][index + 1].End.GetStartPoint(), null)
                    });
                }
            }

            // The spans come back as separate paths, with no tracing between rows.
            if (this.skipCollisions == true)
            {
                for (row = 0; row < pairs.Length; row++)
                {
                    for (int index = 0; index < pairs[row].Count; index++)
                    {
                        var single = new Polygon2();
                        result.Add(single);
                        single.Add(pairs[row][index].End);
                    }
                }

                return result;
            }

            // Resets the orientation right before ConnectRows, which can set a hole's IsClockwise
            // to false in TraceAlongOwner.
            for (int index = 0; index < contours.Length; index++)
            {
                contours[index].IsClockwise = index == 0;
            }

            // The spans go in as the rows argument and the crossing markers as crossings, both
            // indexed by scan line.
            result.AddRange(this.ConnectRows(pairs, rows, spacing));

            return result;
        }

        /// <summary>
        /// rows holds the spans of each scan line and crossings the contour markers of the same
        /// scan line. Each pass starts at the first unlocked span in row order and alternates
        /// direction, joining each span to the next row through a piece traced along the contour.
        /// Every visited span is locked, so the loop ends once a pass finds none left. Each
        /// finished path is also reported through RaiseItemChanged.
        /// </summary>
        private System.Collections.Generic.List<Polygon2> ConnectRows(System.Collections.Generic.List<Marker>[] rows,
            System.Collections.Generic.List<Marker>[] crossings, double spacing)
        {
            var result = new System.Collections.Generic.List<Polygon2>();
            bool found = true;

            while (found == true)
            {
                var path = new Polygon2();
                found = false;
                Marker current = null;
                Marker next = null;
                int row = 0;
                int rowIndex = 0;
                int crossingIndex = 0;

                // Stops at the first unlocked span. If none is left, found stays false and both
                // loops end.
                for (int searchRow = 0; searchRow < rows.Length && found == false; searchRow++)
                {
                    for (rowIndex = 0; rowIndex < rows[searchRow].Count; rowIndex++)
                    {
                        var candidate = rows[searchRow][rowIndex];

                        if (candidate.IsLocked == true)
                        {
                            continue;
                        }

                        found = true;
                        current = candidate;
                        row = searchRow;
                        break;
                    }
                }

                bool forward = true;
                bool proceed = true;

                // A locked current span ends the walk, and every step locks the span it uses, so
                // the walk always terminates.
                while (found == true && proceed == true && row <= crossings.Length && current != null && current.IsLocked == false)
                {
                    double level = double.MinValue;
                    ArcSegment segment = current.End.Clone();
                    current.IsLocked = true;

                    // Every second span is traversed reversed, giving the back-and-forth pattern.
                    // In that direction the row index moves on before the lookups.
                    if (forward == false)
                    {
                        segment.Reverse(true);
                        row++;
                    }

                    path.Add(segment);

                    // The continue re-tests the loop condition, which fails because current has
                    // just been locked.
                    if (row >= crossings.Length)
                    {
                        continue;
                    }

                    // Going forward, the crossing whose contour segment starts at the span's end
                    // is wanted. In reverse, the one whose segment ends there is wanted, falling
                    // back to a search along the contour that also sets a target level for
                    // TraceToLevel.
                    if (forward == true)
                    {
                        next = this.FindByStartPoint(path.Last().GetEndPoint(), crossings[row], ref crossingIndex);
                    }
                    else
                    {
                        next = this.FindByEndPoint(path.Last().GetEndPoint(), crossings[row], ref crossingIndex);

                        if (next == null)
                        {
                            next = this.FindAlongOwner(path.Last().GetEndPoint(), crossings[row], ref crossingIndex);
                            level = segment.GetEndPoint().Y;
                        }
                    }

                    // A missing or already used crossing ends this path, so no contour piece is
                    // traced twice.
                    if (next == null || next.IsLocked == true)
                    {
                        proceed = false;
                        continue;
                    }

                    // Forward steps connect to the following row. Reverse steps use row, which has
                    // already been advanced.
                    int targetRow = forward == true ? row + 1 : row;

                    if (targetRow < rows.Length)
                    {
                        Polygon2 connection = null;

                        if (level != double.MinValue)
                        {
                            connection = this.TraceToLevel(next, level);
                        }
                        else if (rows[targetRow].Count > 0)
                        {
                            // The trace stops at the Y of the first span in the target row.
                            connection = this.TraceAlongOwner(next, rows[targetRow][0].End.GetStartPoint().Y, forward);
                        }

                        if (connection != null)
                        {
                            path.AddRange(connection);
                        }

                        if (forward == true)
                        {
                            if (row >= crossings.Length - 1)
                            {
                                proceed = false;
                            }
                            else
                            {
                                // The next span is matched by its end point because it will be
                                // reversed, turning that end into its start.
                                current = this.FindNearEndPoint(path.Last().GetEndPoint(), rows[++row], ref rowIndex);
                            }
                        }
                        else
                        {
                            // After a reverse step, the next span is traversed forward, so it must
                            // start where the path ends.
                            current = this.FindNearStartPoint(path.Last().GetEndPoint(), rows[row], ref rowIndex);
                        }
                    }

                    forward = !forward;
                }

                if (path.Count <= 0)
                {
                    continue;
                }

                // Trims the tail while the last segment is of the same kind and exactly repeats or
                // retraces the one before it. Point equality is exact here, not tolerance-based.
                while (path.Count > 1)
                {
                    var last = path[path.Count - 1];
                    var previous = path[path.Count - 2];

                    bool sameKind = (last.IsLine() && previous.IsLine()) || (last.IsArc && previous.IsArc);

                    if (sameKind == false)
                    {
                        break;
                    }

                    bool reversed = last.GetStartPoint() == previous.GetEndPoint() && last.GetEndPoint() == previous.GetStartPoint();
                    bool repeated = last.GetStartPoint() == previous.GetStartPoint() && last.GetEndPoint() == previous.GetEndPoint();

                    if (reversed == false && repeated == false)
                    {
                        break;
                    }

                    path.RemoveAt(path.Count - 1);
                }

                result.Add(path);

                // When working at the enlarged scale, listeners get a scaled-back clone, and the
                // path itself stays at working scale until LayoutRoutes scales all results.
                if (this.scaled == true)
                {
                    var copy = path.Clone();
                    OutlineClipper.ScalePathStatic(copy);
                    this.RaiseItemChanged(copy);
                }
                else
                {
                    this.RaiseItemChanged(path);
                }
            }

            return result;
        }

        /// <summary>
        /// Linear search for the first marker whose segment end lies strictly within the tolerance
        /// of point. index gets the match position, or the list count when there is no match.
        /// </summary>
        private Marker FindByEndPoint(System.Windows.Media.Media3D.Point3D point, System.Collections.Generic.List<Marker> markers, ref int index)
        {
            index = 0;
            double tolerance = CurveGeometry.Tolerance * 5;

            foreach (var marker in markers)
            {
                if (Point3DExtensions.Distance3D(marker.End.GetEndPoint(), point) < tolerance)
                {
                    return marker;
                }

                index++;
            }

            return null;
        }

        /// <summary>
        /// Like FindByEndPoint, but compares the segment start point.
        /// </summary>
        private Marker FindByStartPoint(System.Windows.Media.Media3D.Point3D point, System.Collections.Generic.List<Marker> markers, ref int index)
        {
            index = 0;
            double tolerance = CurveGeometry.Tolerance * 5;

            foreach (var marker in markers)
            {
                if (Point3DExtensions.Distance3D(marker.End.GetStartPoint(), point) < tolerance)
                {
                    return marker;
                }

                index++;
            }

            return null;
        }

        /// <summary>
        /// Looks only at markers in even positions, the span openers. It walks each one's contour
        /// forward from its node, looking for a segment end exactly equal to point. A walk stops
        /// once an end rises above point.Y, drops below the first segment's end Y, or wraps back to
        /// the start.
        /// </summary>
        private Marker FindAlongOwner(System.Windows.Media.Media3D.Point3D point, System.Collections.Generic.List<Marker> markers, ref int index)
        {
            index = 0;

            foreach (var marker in markers)
            {
                if (index % 2 == 0)
                {
                    var node = marker.Link;
                    double startY = node.Value.GetEndPoint().Y;

                    while (node != null)
                    {
                        var end = node.Value.GetEndPoint();

                        if (end == point)
                        {
                            return marker;
                        }

                        if (end.Y > point.Y || end.Y < startY)
                        {
                            break;
                        }

                        node = node.Next;

                        if (node == null)
                        {
                            node = marker.Owner.First;
                        }

                        if (node == marker.Link)
                        {
                            break;
                        }
                    }
                }

                index++;
            }

            return null;
        }

        /// <summary>
        /// Collects contour segments starting at the marker's own segment, moving forward or
        /// backward around the contour until the target level or a horizontal segment is reached.
        /// The marker is locked afterwards, even if the trace comes back empty.
        /// </summary>
        private Polygon2 TraceAlongOwner(Marker marker, double level, bool forward)
        {
            var path = new Polygon2();
            double tolerance = CurveGeometry.Tolerance * 5;
            Outline2 owner = marker.Owner;
            var start = owner.Find(marker.End);
            var node = start;

            if (forward == true)
            {
                bool keepGoing;

                do
                {
                    path.Add(node.Value.Clone());
                    node = node.Next;

                    if (node == null)
                    {
                        node = owner.First;
                    }

                    double endY = node.Value.GetEndPoint().Y;

                    // For example, with level 10 and tolerance 0.5, an end Y of 12 continues, 10.3
                    // is added and ends the trace, 9.8 continues and is added next pass, and 9
                    // stops without being added.
                    if (endY > level)
                    {
                        keepGoing = endY - level > tolerance;

                        if (keepGoing == false)
                        {
                            path.Add(node.Value.Clone());
                        }
                    }
                    else
                    {
                        keepGoing = level - endY < tolerance;
                    }
                }
                while (node.Value.GetEndPoint().Y != node.Value.GetStartPoint().Y && keepGoing == true && node != start);

                // A multi-segment trace that misses the level by more than the base tolerance is
                // discarded. That check is tighter than the 5x window used above, and an empty
                // trace adds nothing to the caller's path.
                if (path.Count > 1 && System.Math.Abs(path[path.Count - 1].GetEndPoint().Y - level) > CurveGeometry.Tolerance)
                {
                    path.Clear();
                }
            }
            else
            {
                // Only contours other than the outer one have their orientation set here.
                if (marker.IsSelected == false)
                {
                    owner.IsClockwise = false;
                }

                // Walks backward until the segment about to be added is horizontal, ends within
                // the tolerance of the level, or the walk is back at its start.
                do
                {
                    path.Add(node.Value.Clone());
                    node = node.Previous;

                    if (node == null)
                    {
                        node = owner.Last;
                    }
                }
                while (node.Value.GetEndPoint().Y != node.Value.GetStartPoint().Y
                    && System.Math.Abs(node.Value.GetEndPoint().Y - level) > tolerance
                    && node != start);

                // Reverses the segments collected while walking backward, in the same way
                // TraceToLevel does.
                path.ReverseSegments(true);
            }

            // Locking the marker keeps ConnectRows from using this crossing again.
            marker.IsLocked = true;
            return path;
        }

        /// <summary>
        /// Walks forward from the marker's segment, adding segments until the next one is
        /// horizontal or the last one added ends within the tolerance of level. The collected
        /// segments are then reversed and the marker is locked.
        /// </summary>
        private Polygon2 TraceToLevel(Marker marker, double level)
        {
            var path = new Polygon2();
            double tolerance = CurveGeometry.Tolerance * 5;
            Outline2 owner = marker.Owner;
            var node = owner.Find(marker.End);

            do
            {
                path.Add(node.Value.Clone());
                node = node.Next;

                if (node == null)
                {
                    node = owner.First;
                }
            }
            while (node.Value.GetEndPoint().Y != node.Value.GetStartPoint().Y
                && System.Math.Abs(path.Last().GetEndPoint().Y - level) > tolerance);

            path.ReverseSegments(true);
            marker.IsLocked = true;
            return path;
        }

        /// <summary>
        /// Same search as FindByEndPoint, except that a distance equal to the tolerance also counts
        /// as a match.
        /// </summary>
        private Marker FindNearEndPoint(System.Windows.Media.Media3D.Point3D point, System.Collections.Generic.List<Marker> markers, ref int index)
        {
            double tolerance = CurveGeometry.Tolerance * 5;
            index = 0;

            foreach (var marker in markers)
            {
                if (Point3DExtensions.Distance3D(marker.End.GetEndPoint(), point) <= tolerance)
                {
                    return marker;
                }

                index++;
            }

            return null;
        }

        /// <summary>
        /// Same search as FindByStartPoint, except that a distance equal to the tolerance also
        /// counts as a match.
        /// </summary>
        private Marker FindNearStartPoint(System.Windows.Media.Media3D.Point3D point, System.Collections.Generic.List<Marker> markers, ref int index)
        {
            double tolerance = CurveGeometry.Tolerance * 5;
            index = 0;

            foreach (var marker in markers)
            {
                if (Point3DExtensions.Distance3D(marker.End.GetStartPoint(), point) <= tolerance)
                {
                    return marker;
                }

                index++;
            }

            return null;
        }

        /// <summary>
        /// subject holds the scan lines and clip is one outline or hole. The method returns null
        /// when no interior crossing exists. Otherwise it returns the clip contour with the
        /// crossings inserted and zero-length vertices removed.
        /// </summary>
        private static Outline2 IntersectContours(Outline2 subject, Outline2 clip)
        {
            bool intersects = false;
            // The clip is forced to clockwise here. GenerateRoutes sets holes back to
            // counter-clockwise afterwards.
            clip.IsClockwise = true;
            var subjectNodes = OutlineClipper.ToSegmentList(subject);
            var clipNodes = OutlineClipper.ToSegmentList(clip);

            for (var subjectNode = subjectNodes.First; subjectNode != null; subjectNode = subjectNode.Next)
            {
                var subjectItem = subjectNode.Value;

                for (var clipNode = clipNodes.First; clipNode != null; clipNode = clipNode.Next)
                {
                    var clipItem = clipNode.Value;
                    System.Windows.Rect subjectBounds = subjectItem.Payload.GetBounds();
                    System.Windows.Rect clipBounds = clipItem.Payload.GetBounds();

                    // Bounding-box prefilter: a pair is tested only if either box contains the
                    // other or the two intersect.
                    if (subjectBounds.Contains(clipBounds) == false
                        && clipBounds.Contains(subjectBounds) == false
                        && subjectBounds.IntersectsWith(clipBounds) == false)
                    {
                        continue;
                    }

                    var segment = subjectItem.Payload;
                    var other = clipItem.Payload;

                    if (segment.OverlapsWith(other) == false)
                    {
                        continue;
                    }

                    FileLogger.Acknowledge(StringDecoder.DecodeString4(978986733));

                    // Overlapping subject segments are nudged by twice the base tolerance. For a
                    // horizontal scan line this moves Y by 2t, which stays inside the 5t window
                    // GenerateRoutes uses to match points to that scan line.
                    if (segment.GetStartPoint().X == segment.GetEndPoint().X)
                    {
                        segment.SetStartPoint(new System.Windows.Media.Media3D.Point3D(
                            segment.GetStartPoint().X + CurveGeometry.Tolerance * 2,
                            segment.GetStartPoint().Y,
                            segment.GetStartPoint().Z));
                        segment.SetEndPoint(new System.Windows.Media.Media3D.Point3D(
                            segment.GetEndPoint().X + CurveGeometry.Tolerance * 2,
                            segment.GetEndPoint().Y,
                            segment.GetEndPoint().Z));
                    }

                    if (segment.GetStartPoint().Y == segment.GetEndPoint().Y)
                    {
                        segment.SetStartPoint(new System.Windows.Media.Media3D.Point3D(
                            segment.GetStartPoint().X,
                            segment.GetStartPoint().Y + CurveGeometry.Tolerance * 2,
                            segment.GetStartPoint().Z));
                        segment.SetEndPoint(new System.Windows.Media.Media3D.Point3D(
                            segment.GetEndPoint().X,
                            segment.GetEndPoint().Y + CurveGeometry.Tolerance * 2,
                            segment.GetEndPoint().Z));
                    }
                }
            }

            // The second pass runs on the nudged subject segments.
            for (var subjectNode = subjectNodes.First; subjectNode != null; subjectNode = subjectNode.Next)
            {
                var subjectItem = subjectNode.Value;

                for (var clipNode = clipNodes.First; clipNode != null; clipNode = clipNode.Next)
                {
                    var clipItem = clipNode.Value;
                    System.Windows.Rect subjectBounds = subjectItem.Payload.GetBounds();
                    System.Windows.Rect clipBounds = clipItem.Payload.GetBounds();

                    if (subjectBounds.Contains(clipBounds) == false
                        && clipBounds.Contains(subjectBounds) == false
                        && subjectBounds.IntersectsWith(clipBounds) == false)
                    {
                        continue;
                    }

                    var segment = subjectItem.Payload;
                    var other = clipItem.Payload;
                    System.Windows.Media.Media3D.Point3D[] points = segment.IntersectWith(other);

                    for (int index = 0; index < points.Length; index++)
                    {
                        var point = points[index];
                        bool onSegment = segment.ContainsPoint(point);
                        bool onOther = other.ContainsPoint(point);
                        bool nearSegmentEnd = segment.IsNearEndPoint(point);
                        bool nearOtherEnd = other.IsNearEndPoint(point);

                        // Only crossings inside both segments and away from either segment's end
                        // points are recorded.
                        if (onSegment == true && onOther == true && nearSegmentEnd == false && nearOtherEnd == false)
                        {
                            var subjectCross = new GraphNode(subjectNode, point);
                            var clipCross = new GraphNode(clipNode, point);
                            // Each crossing is recorded on both sides, and each record points at
                            // the other through Parent.
                            subjectCross.Parent = clipCross;
                            clipCross.Parent = subjectCross;
                            intersects = true;
                        }
                    }
                }
            }

            if (intersects == false)
            {
                return null;
            }

            // Intersections are inserted into both lists. The chain is then built from the clip
            // side, so it follows the outline or hole.
            OutlineClipper.InsertIntersections(clipNodes, subject);
            OutlineClipper.InsertIntersections(subjectNodes, clip);
            var result = ToChain(clipNodes);
            OutlineClipper.RemoveZeroVertices(result);
            return result;
        }

        /// <summary>
        /// Copies each node's payload into a new chain in list order. An empty list gives an empty
        /// chain.
        /// </summary>
        protected static Outline2 ToChain(System.Collections.Generic.LinkedList<GraphNode> nodes)
        {
            var chain = new Outline2();

            foreach (var node in nodes)
            {
                chain.AddLast(node.Payload);
            }

            return chain;
        }
    }
}
