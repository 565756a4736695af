/*
 * Fills closed curves with evenly spaced parallel lines clipped to each region's outline and
 * holes, and can join the resulting spans into continuous zigzag paths that follow the contour
 * between lines. BuildLayout, or ComputeLayout as its shorthand, first offsets mainCurves with a
 * fresh PolygonClipper, arranges the results into outline, hole and island trees and fills every
 * region. BuildLayoutFromTree fills mainCurves directly at a chosen angle. Hatch cuts lines
 * against every contour and pairs the crossings on each line into inside spans, which LinkSegments
 * then chains row by row with WalkContour and WalkToLevel. The flags set through the setters are
 * read during a build, and each build clears and refills altCurves, pendingSegments and
 * otherSegments.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media.Media3D;

    public class DockLayout : PolygonClipper
    {
        private SegmentPath workPath = new SegmentPath();
        private List<SegmentPath> spareCurves = new List<SegmentPath>();
        /// <summary>
        /// Input contours for both build methods. BuildLayout scales them and scales them back when
        /// the offset is small, and BuildLayoutFromTree fills copies of them.
        /// </summary>
        private List<SegmentPath> mainCurves = new List<SegmentPath>();
        private bool collapsed = false;
        /// <summary>
        /// When true, BuildLayout runs a second, inner partition and fills those regions instead of
        /// the outer ones.
        /// </summary>
        private bool enabled = true;
        /// <summary>
        /// Percentage applied to the inner offset. The default of 50 halves it, so an inner offset
        /// of 4 reaches Partition as 2.
        /// </summary>
        private double spacing = 50.0;
        /// <summary>
        /// When true, BuildLayout fills with lines turned 90 degrees (HatchVertical) instead of the
        /// unrotated Hatch.
        /// </summary>
        private bool locked = false;
        /// <summary>
        /// Passed to Partition. When false, the build discards islands nested inside holes before
        /// filling, and when true it fills them as separate regions.
        /// </summary>
        private bool floating = false;
        /// <summary>
        /// When true, Hatch returns every inside span as its own one-segment path and skips
        /// LinkSegments.
        /// </summary>
        private bool visible;
        /// <summary>
        /// When true, BuildLayout records cloned hole contours in altCurves and cloned region
        /// outlines in pendingSegments.
        /// </summary>
        private bool dirty;
        private bool merged;
        /// <summary>
        /// Filled by BuildLayout only when dirty is set, with inner-pass holes first and then
        /// outer-pass holes. BuildLayoutFromTree leaves it empty.
        /// </summary>
        private List<SegmentPath> altCurves = new List<SegmentPath>();
        /// <summary>
        /// Region outlines recorded by BuildLayout when dirty is set, in the same inner-then-outer
        /// order as altCurves.
        /// </summary>
        private List<SegmentPath> pendingSegments = new List<SegmentPath>();
        /// <summary>
        /// Independent copy of the last build's result list, refilled at the end of each build.
        /// </summary>
        private List<SegmentPath> otherSegments = new List<SegmentPath>();
        /// <summary>
        /// True only between the scaling and unscaling steps of BuildLayout. LinkSegments reads it
        /// so that OnCurveAdded receives unscaled geometry while the build is still working in
        /// scaled units.
        /// </summary>
        private bool isScaled;
        /// <summary>
        /// When true, Hatch places its first line one step inside the starting bounds edge instead
        /// of on it.
        /// </summary>
        private bool initialized = true;
        /// <summary>
        /// Clipper made by the most recent BuildLayout. It stays null until the first call, and
        /// OnRefresh forwards to it.
        /// </summary>
        private PolygonClipper clipper;

        /// <summary>
        /// Returns the live list, not a copy, so callers that add or remove curves change the input
        /// of the next build.
        /// </summary>
        public List<SegmentPath> GetMainCurves()
        {
            return this.mainCurves;
        }

        public void SetCollapsed(bool value)
        {
            this.collapsed = value;
        }

        public void SetEnabled(bool value)
        {
            this.enabled = value;
        }

        public void SetSpacing(double value)
        {
            this.spacing = value;
        }

        public void SetLocked(bool value)
        {
            this.locked = value;
        }

        public void SetFloating(bool value)
        {
            this.floating = value;
        }

        public void SetVisible(bool value)
        {
            this.visible = value;
        }

        public void SetDirty(bool value)
        {
            this.dirty = value;
        }

        public void SetMerged(bool value)
        {
            this.merged = value;
        }

        public void SetInitialized(bool value)
        {
            this.initialized = value;
        }

        /// <summary>
        /// Like the other list getters, this hands out the internal list, which the next build
        /// clears and refills.
        /// </summary>
        public List<SegmentPath> GetAltCurves()
        {
            return this.altCurves;
        }

        public List<SegmentPath> GetPendingSegments()
        {
            return this.pendingSegments;
        }

        public List<SegmentPath> GetOtherSegments()
        {
            return this.otherSegments;
        }

        /// <summary>
        /// Forwards refresh to the clipper that BuildLayout created, and does nothing before the
        /// first BuildLayout.
        /// </summary>
        protected override void OnRefresh()
        {
            if (this.clipper != null)
            {
                this.clipper.Refresh();
            }
        }

        /// <summary>
        /// Uses the same offset for the outer and the inner partition, so with the default spacing
        /// of 50 the inner pass is offset by half that value.
        /// </summary>
        public List<SegmentPath> ComputeLayout(double offset, double step)
        {
            return this.BuildLayout(offset, offset, step);
        }

        /// <summary>
        /// Offsets mainCurves into regions, fills each region with lines step apart, and returns
        /// the fill paths in the units of mainCurves. The three output lists are reset first, so a
        /// build never adds to results from an earlier one.
        /// </summary>
        public List<SegmentPath> BuildLayout(double offset, double innerOffset, double step)
        {
            List<SegmentPath> list = new List<SegmentPath>();
            // Cleared up front so that a build with dirty off leaves altCurves and pendingSegments
            // empty instead of stale.
            this.otherSegments.Clear();
            this.altCurves.Clear();
            this.pendingSegments.Clear();
            double scaledOffset = offset;
            double scaledStep = step;
            double scaledInnerOffset = innerOffset;
            // Small offsets are worked in scaled units. The offsets, the step and mainCurves are
            // multiplied together, and the same test runs again after filling to undo the scaling,
            // so both tests must stay identical.
            if (offset / 2.0 < PolygonClipper.DefaultSpacing)
            {
                scaledOffset *= PolygonClipper.DefaultWeight;
                scaledStep *= PolygonClipper.DefaultWeight;
                scaledInnerOffset *= PolygonClipper.DefaultWeight;
                PolygonClipper.ScaleAll(this.mainCurves);
                this.isScaled = true;
            }
            // A new clipper for every build. OnRefresh reaches only this latest instance.
            this.clipper = new PolygonClipper();
            // Outer pass: regions offset by scaledOffset from mainCurves.
            List<SegmentPath> outerPaths = this.clipper.Partition(this.mainCurves, scaledOffset, this.floating);
            // Each wrapped node is a region outline, its Children are holes, and the holes'
            // Children are islands inside those holes.
            List<SceneNode> outerNodes = PolygonClipper.WrapAll(outerPaths);
            // Filled regions default to the outer pass and are swapped for the inner pass when
            // enabled is set.
            List<SceneNode> hatchNodes = outerNodes;
            List<SceneNode> innerNodes = null;
            if (this.enabled)
            {
                // The inner pass partitions a copy of the outer result so the outer paths stay
                // intact. Its offset is scaledInnerOffset times spacing/100.
                List<SegmentPath> innerPaths = this.clipper.Partition(PanelExtensions.CopyPanels(outerPaths), scaledInnerOffset * (this.spacing / 100.0), this.floating);
                // hatchNodes and innerNodes are the same list object, so islands appended to
                // innerNodes below are filled too.
                hatchNodes = innerNodes = PolygonClipper.WrapAll(innerPaths);
            }
            // Without floating, islands inside holes are dropped, so the lifting loop that follows
            // finds nothing.
            if (!this.floating)
            {
                foreach (SceneNode node in outerNodes)
                {
                    foreach (SceneNode child in node.Children)
                    {
                        child.Children.Clear();
                    }
                }
            }
            // With floating, each island found inside a hole is detached from the hole and added
            // as a top-level region. That way it is filled on its own, with its own children as
            // holes. Only one level of nesting is lifted.
            List<SceneNode> islands = new List<SceneNode>();
            foreach (SceneNode node in outerNodes)
            {
                foreach (SceneNode child in node.Children)
                {
                    if (child.Children.Count > 0)
                    {
                        islands.AddRange(child.Children);
                        child.Children.Clear();
                    }
                }
            }
            if (islands.Count > 0)
            {
                outerNodes.AddRange(islands);
            }
            // The same discard-or-lift treatment is applied to the inner-pass trees.
            if (this.enabled)
            {
                if (!this.floating)
                {
                    foreach (SceneNode node in innerNodes)
                    {
                        foreach (SceneNode child in node.Children)
                        {
                            child.Children.Clear();
                        }
                    }
                }
                islands.Clear();
                foreach (SceneNode node in innerNodes)
                {
                    foreach (SceneNode child in node.Children)
                    {
                        if (child.Children.Count > 0)
                        {
                            islands.AddRange(child.Children);
                            child.Children.Clear();
                        }
                    }
                }
                if (islands.Count > 0)
                {
                    innerNodes.AddRange(islands);
                }
            }
            // The hole contours of each region are gathered so that the fill lines stop at them.
            foreach (SceneNode node in hatchNodes)
            {
                List<SegmentPath> holes = new List<SegmentPath>();
                foreach (SceneNode child in node.Children)
                {
                    holes.Add(child.ToVertexList());
                }
                // locked fills with lines turned 90 degrees. Otherwise lines are horizontal,
                // starting at offset 0.
                if (this.locked)
                {
                    list.AddRange(this.HatchVertical(node.ToVertexList(), holes, scaledStep));
                }
                else
                {
                    list.AddRange(this.Hatch(node.ToVertexList(), holes, scaledStep, 0.0));
                }
            }
            // Every fill path is simplified in place before the optional outline capture and the
            // unscaling.
            foreach (SegmentPath path in list)
            {
                this.SimplifyCurve(path);
            }
            // Outlines are cloned while still in scaled units and are then unscaled together with
            // the result list.
            if (this.dirty)
            {
                if (this.enabled)
                {
                    foreach (SceneNode node in innerNodes)
                    {
                        foreach (SceneNode child in node.Children)
                        {
                            this.altCurves.Add(child.ToVertexList().Clone());
                        }
                    }
                }
                foreach (SceneNode node in outerNodes)
                {
                    foreach (SceneNode child in node.Children)
                    {
                        this.altCurves.Add(child.ToVertexList().Clone());
                    }
                }
                if (this.enabled)
                {
                    foreach (SceneNode node in innerNodes)
                    {
                        this.pendingSegments.Add(node.ToVertexList().Clone());
                    }
                }
                foreach (SceneNode node in outerNodes)
                {
                    this.pendingSegments.Add(node.ToVertexList().Clone());
                }
            }
            // Undoes the scaling applied above for exactly the same condition, on mainCurves, the
            // results and the recorded outlines.
            if (offset / 2.0 < PolygonClipper.DefaultSpacing)
            {
                PolygonClipper.UnscaleAll(this.mainCurves);
                PolygonClipper.UnscaleAll(list);
                PolygonClipper.UnscaleAll(this.altCurves);
                PolygonClipper.UnscaleAll(this.pendingSegments);
                this.isScaled = false;
            }
            // otherSegments receives a copy, so callers editing the returned list do not change
            // it.
            this.otherSegments.AddRange(PanelExtensions.CopyPanels(list));
            return list;
        }

        /// <summary>
        /// Fills mainCurves directly, with no offset partition and no scaling, using lines at the
        /// given angle, with the first line moved by startOffset. dirty and enabled are ignored, so
        /// altCurves and pendingSegments come back empty.
        /// </summary>
        public List<SegmentPath> BuildLayoutFromTree(double startOffset, double step, double angle)
        {
            List<SegmentPath> list = new List<SegmentPath>();
            this.otherSegments.Clear();
            this.altCurves.Clear();
            this.pendingSegments.Clear();
            // Wraps a copy, so the tree handling below never edits mainCurves.
            List<SceneNode> nodes = PolygonClipper.WrapAll(PanelExtensions.CopyPanels(this.mainCurves));
            if (!this.floating)
            {
                foreach (SceneNode node in nodes)
                {
                    foreach (SceneNode child in node.Children)
                    {
                        child.Children.Clear();
                    }
                }
            }
            List<SceneNode> islands = new List<SceneNode>();
            foreach (SceneNode node in nodes)
            {
                foreach (SceneNode child in node.Children)
                {
                    if (child.Children.Count > 0)
                    {
                        islands.AddRange(child.Children);
                        child.Children.Clear();
                    }
                }
            }
            if (islands.Count > 0)
            {
                nodes.AddRange(islands);
            }
            foreach (SceneNode node in nodes)
            {
                List<SegmentPath> holes = new List<SegmentPath>();
                // Regions whose node is empty are skipped instead of filled.
                if (node.Count <= 0)
                {
                    continue;
                }
                foreach (SceneNode child in node.Children)
                {
                    holes.Add(child.ToVertexList());
                }
                // Each region is turned by angle, filled with horizontal lines and turned back,
                // which gives lines at the requested angle.
                list.AddRange(this.HatchRotated(node.ToVertexList(), holes, startOffset, step, angle));
            }
            foreach (SegmentPath path in list)
            {
                this.SimplifyCurve(path);
            }
            this.otherSegments.AddRange(PanelExtensions.CopyPanels(list));
            return list;
        }

        /// <summary>
        /// Turns the outline and clones of the holes by 90 degrees, fills them with horizontal
        /// lines and turns the result back by -90. The lines therefore run perpendicular to the
        /// plain Hatch lines. The caller's outline and holes are left unrotated.
        /// </summary>
        private List<SegmentPath> HatchVertical(SegmentPath outline, List<SegmentPath> holes, double step)
        {
            List<SegmentPath> list = new List<SegmentPath>();
            SegmentPath rotatedOutline = outline.Clone();
            rotatedOutline.RotateSegments(90.0);
            foreach (SegmentPath hole in holes)
            {
                SegmentPath rotatedHole = hole.Clone();
                rotatedHole.RotateSegments(90.0);
                list.Add(rotatedHole);
            }
            List<SegmentPath> result = this.Hatch(rotatedOutline, list, step, 0.0);
            foreach (SegmentPath path in result)
            {
                path.RotateSegments(-90.0);
            }
            return result;
        }

        /// <summary>
        /// Same rotate, fill and rotate back scheme as HatchVertical, but with any angle and a
        /// start offset. For example, angle 30 fills at 30 degrees to the horizontal lines of a
        /// plain Hatch.
        /// </summary>
        private List<SegmentPath> HatchRotated(SegmentPath outline, List<SegmentPath> holes, double startOffset, double step, double angle)
        {
            List<SegmentPath> list = new List<SegmentPath>();
            SegmentPath rotatedOutline = outline.Clone();
            rotatedOutline.RotateSegments(angle);
            foreach (SegmentPath hole in holes)
            {
                SegmentPath rotatedHole = hole.Clone();
                rotatedHole.RotateSegments(angle);
                list.Add(rotatedHole);
            }
            List<SegmentPath> result = this.Hatch(rotatedOutline, list, step, startOffset);
            foreach (SegmentPath path in result)
            {
                path.RotateSegments(-angle);
            }
            return result;
        }

        /// <summary>
        /// Fills one outline minus its holes with horizontal lines. It cuts the lines against each
        /// contour, collects the contour segments that start on each line, filters them so that
        /// crossings pair up, and turns each pair into an inside span. It returns the spans as they
        /// are when visible is set, and otherwise links them into longer paths.
        /// </summary>
        private List<SegmentPath> Hatch(SegmentPath outline, List<SegmentPath> holes, double step, double startOffset = 0.0)
        {
            List<SegmentPath> list = new List<SegmentPath>();
            ShapeChain outlineChain = outline.Clone().ToLinkedPath();
            List<ShapeChain> holeChains = new List<ShapeChain>();
            foreach (SegmentPath hole in holes)
            {
                holeChains.Add(hole.Clone().ToLinkedPath());
            }
            // Five times CurveMath.PointEpsilon is the common matching tolerance for Y levels and point
            // equality in this class.
            double tolerance = CurveMath.PointEpsilon * 5.0;
            Rect bounds = outline.ComputeBounds();
            double lineStep = step;
            // A step of zero or less would never move the line down, so it is replaced by 1 for
            // the spacing between lines.
            if (lineStep <= 0.0)
            {
                lineStep = 1.0;
            }
            ShapeChain lines = new ShapeChain();
            // First line position: one bounds edge plus startOffset, minus one step when
            // initialized is set. With that edge at 100, startOffset 0 and step 5, initialized
            // gives 95 and otherwise 100.
            double lineY = ViewItem.ReadRectEdge(ref bounds, 502, 396) + startOffset - (this.initialized ? step : 0.0);
            // Lines are added going down while above the other bounds edge, each reaching 10 units
            // past the bounds on both ends. With edges 100 and 80, step 5 and initialized, lines
            // sit at 95, 90 and 85, and 80 itself is left out.
            while (lineY > FolderNode.ReadRectEdge(ref bounds, 424, 491))
            {
                lines.AddLast(new Arc2(new Point3D(ViewItem.ReadRectEdge(ref bounds, 581, 572) - 10.0, lineY, 0.0), new Point3D(RenderBatch.GetRightEdge(ref bounds, 479, 400) + 10.0, lineY, 0.0), null));
                lineY -= lineStep;
            }
            // Slot 0 holds the outline and the remaining slots hold the holes. Each slot receives
            // a contour chain with the line crossings inserted.
            ShapeChain[] clipped = new ShapeChain[holeChains.Count + 1];
            clipped[0] = IntersectContour(lines.Clone(), outlineChain);
            // If the lines never cross the outline there is nothing to fill, and the empty list is
            // returned even when holes exist.
            if (clipped[0] == null)
            {
                return list;
            }
            int clippedCount = 1;
            // Holes that no line crosses come back null and are not counted.
            for (int i = 0; i < holeChains.Count; i++)
            {
                clipped[i + 1] = IntersectContour(lines.Clone(), holeChains[i]);
                if (clipped[i + 1] != null)
                {
                    clippedCount++;
                }
            }
            // Null slots are removed while keeping order, so the outline stays at index 0 for the
            // IsSelected and IsReversed tests below.
            if (clippedCount != clipped.Length)
            {
                ShapeChain[] compact = new ShapeChain[clippedCount];
                int compactIndex = 0;
                for (int i = 0; i < clipped.Length; i++)
                {
                    if (clipped[i] != null)
                    {
                        compact[compactIndex++] = clipped[i];
                    }
                }
                clipped = compact;
            }
            // Marks the outline chain reversed and every hole chain not reversed.
            for (int i = 0; i < clipped.Length; i++)
            {
                clipped[i].IsReversed = i == 0;
            }
            // One row of hits per line, in line order from the first (highest) line down.
            List<ViewportNode>[] hitRows = new List<ViewportNode>[lines.Count];
            int row = 0;
            foreach (Arc2 line in lines)
            {
                hitRows[row] = new List<ViewportNode>();
                for (int chainIndex = 0; chainIndex < clipped.Length; chainIndex++)
                {
                    ShapeChain chain = clipped[chainIndex];
                    for (LinkedListNode<Arc2> node = chain.First; node != null; node = node.Next)
                    {
                        Arc2 segment = node.Value;
                        Point3D segmentStart = segment.StartPoint;
                        // Every contour segment whose start lies within tolerance of the line's Y
                        // becomes a hit. That covers the inserted crossings and also any original
                        // contour vertex sitting on the line.
                        double segmentY = MainWindow.ReadPointY(ref segmentStart, 551, 521);
                        Point3D lineStart = line.StartPoint;
                        if (MeshBuilder.AbsoluteValue(segmentY - MainWindow.ReadPointY(ref lineStart, 650, 676), 376, 354) <= tolerance)
                        {
                            ViewportNode hit = new ViewportNode();
                            hit.Position = segment.StartPoint;
                            hit.Mode = chain;
                            hit.Target = segment;
                            hit.Link = node;
                            hit.Anchor = line;
                            // IsSelected marks hits on the outline as opposed to a hole, and
                            // WalkContour uses it.
                            hit.IsSelected = chainIndex == 0;
                            hitRows[row].Add(hit);
                        }
                    }
                }
                row++;
            }
            for (row = 0; row < hitRows.Length; row++)
            {
                List<ViewportNode> rowHits = hitRows[row];
                // Rows are ordered with DepthComparer before pairing, because spans are built from
                // neighbouring hits.
                rowHits.Sort(new DepthComparer());
                // An odd count means some hit is only a touch, not a crossing, for example a
                // contour vertex lying on the line. With 3 hits, removing one touch leaves 2,
                // which form one span.
                if (rowHits.Count % 2 != 0)
                {
                    // First filter: two neighbouring hits where one segment ends where the next
                    // begins describe the contour running along the line, and both are removed.
                    // Index 0 is never tested here.
                    for (int i = 1; i < rowHits.Count - 1; i++)
                    {
                        if (PointMath.DistanceBetween(rowHits[i].Target.EndPoint, rowHits[i + 1].Target.StartPoint) <= tolerance)
                        {
                            rowHits.RemoveAt(i + 1);
                            rowHits.RemoveAt(i);
                            i -= 2;
                        }
                    }
                    // Second filter: keeps hits where the contour passes through the line and
                    // drops those where it only touches it.
                    for (int i = 0; i < rowHits.Count; i++)
                    {
                        ViewportNode hit = rowHits[i];
                        // The previous and next contour segments wrap around the ends of the
                        // chain, since contours are closed.
                        Arc2 previous = hit.Link.Previous != null ? hit.Link.Previous.Value : hit.Mode.Last.Value;
                        Arc2 next = hit.Link.Next != null ? hit.Link.Next.Value : hit.Mode.First.Value;
                        bool remove = false;
                        bool horizontal = false;
                        // A horizontal hit segment lies along the line and is never removed by
                        // this filter.
                        if (hit.Target.IsStraight)
                        {
                            Point3D targetStart = hit.Target.StartPoint;
                            double targetStartY = MainWindow.ReadPointY(ref targetStart, 396, 418);
                            Point3D targetEnd = hit.Target.EndPoint;
                            horizontal = targetStartY == MainWindow.ReadPointY(ref targetEnd, 456, 486);
                        }
                        if (!horizontal)
                        {
                            bool checkPrevious = true;
                            Point3D hitStart = hit.Target.StartPoint;
                            double hitY = MainWindow.ReadPointY(ref hitStart, 184, 150);
                            Point3D previousStart = previous.StartPoint;
                            // The hit is dropped when the previous segment starts more than
                            // tolerance below the hit and the next segment ends more than
                            // tolerance below it, with the next segment not horizontal. The
                            // contour then comes up to the line and goes back down.
                            if (hitY - MainWindow.ReadPointY(ref previousStart, 659, 701) > tolerance)
                            {
                                Point3D nextStart = next.StartPoint;
                                double nextStartY = MainWindow.ReadPointY(ref nextStart, 850, 892);
                                Point3D nextEnd = next.EndPoint;
                                if (nextStartY != MainWindow.ReadPointY(ref nextEnd, 826, 788))
                                {
                                    checkPrevious = false;
                                    Point3D hitStartAgain = hit.Target.StartPoint;
                                    double hitYAgain = MainWindow.ReadPointY(ref hitStartAgain, 523, 549);
                                    Point3D nextEndAgain = next.EndPoint;
                                    if (hitYAgain - MainWindow.ReadPointY(ref nextEndAgain, 423, 393) > tolerance)
                                    {
                                        remove = true;
                                    }
                                }
                            }
                            // Otherwise the hit is dropped when neither the previous start nor the
                            // next end is tolerance or more below the hit, with the previous
                            // segment not horizontal. The contour then comes down to the line and
                            // goes back up.
                            if (checkPrevious)
                            {
                                Point3D hitStartLow = hit.Target.StartPoint;
                                double hitYLow = MainWindow.ReadPointY(ref hitStartLow, 247, 217);
                                Point3D previousStartLow = previous.StartPoint;
                                if (hitYLow - MainWindow.ReadPointY(ref previousStartLow, 535, 569) < tolerance)
                                {
                                    Point3D previousStartY = previous.StartPoint;
                                    double previousY = MainWindow.ReadPointY(ref previousStartY, 644, 682);
                                    Point3D previousEnd = previous.EndPoint;
                                    if (previousY != MainWindow.ReadPointY(ref previousEnd, 275, 317))
                                    {
                                        Point3D hitStartNext = hit.Target.StartPoint;
                                        double hitYNext = MainWindow.ReadPointY(ref hitStartNext, 636, 594);
                                        Point3D nextEndLow = next.EndPoint;
                                        if (hitYNext - MainWindow.ReadPointY(ref nextEndLow, 131, 173) < tolerance)
                                        {
                                            remove = true;
                                        }
                                    }
                                }
                            }
                        }
                        if (remove)
                        {
                            rowHits.RemoveAt(i--);
                        }
                    }
                }
                // After filtering, even positions count as entering hits and odd positions as
                // leaving hits, and FindHitAlongContour searches only the even ones.
                for (int i = 0; i < rowHits.Count; i++)
                {
                    rowHits[i].IsHit = i % 2 == 0;
                }
            }
            // Pairs hits 0–1, 2–3 and so on into spans from one hit's start point to the next
            // hit's start point. If a row still has an odd count, its last hit is left unpaired.
            List<ViewportNode>[] segmentRows = new List<ViewportNode>[hitRows.Length];
            for (row = 0; row < hitRows.Length; row++)
            {
                segmentRows[row] = new List<ViewportNode>();
                for (int i = 0; i < hitRows[row].Count - 1; i += 2)
                {
                    ViewportNode segmentNode = new ViewportNode();
                    segmentNode.Target = new Arc2(hitRows[row][i].Target.StartPoint, hitRows[row][i + 1].Target.StartPoint, null);
                    segmentRows[row].Add(segmentNode);
                }
            }
            // Unlinked output: one path for each span, row by row.
            if (this.visible)
            {
                for (row = 0; row < segmentRows.Length; row++)
                {
                    for (int i = 0; i < segmentRows[row].Count; i++)
                    {
                        SegmentPath path = new SegmentPath();
                        list.Add(path);
                        path.Add(segmentRows[row][i].Target);
                    }
                }
                return list;
            }
            // Resets the chain direction flags to outline reversed, holes not, before linking.
            // WalkContour may have changed this flag on hole chains.
            for (int i = 0; i < clipped.Length; i++)
            {
                clipped[i].IsReversed = i == 0;
            }
            // step is passed on as it was given, not the lineStep replacement.
            list.AddRange(this.LinkSegments(segmentRows, hitRows, step));
            return list;
        }

        /// <summary>
        /// Repeatedly takes the first unused span, scanning rows from the top, and builds one path
        /// from it. The path goes along that span and down the contour to a span in the next row,
        /// then along that span reversed, then down to the next row again. Spans and hits are
        /// locked once used, so each one ends up in at most one path. It stops when no unlocked
        /// span is left.
        /// </summary>
        private List<SegmentPath> LinkSegments(List<ViewportNode>[] segmentRows, List<ViewportNode>[] hitRows, double step)
        {
            List<SegmentPath> list = new List<SegmentPath>();
            bool found = true;
            // Each pass of the outer loop produces at most one path, and the loop ends when a scan
            // finds no unlocked span.
            while (found)
            {
                SegmentPath path = new SegmentPath();
                found = false;
                ViewportNode current = null;
                ViewportNode hit = null;
                int row = 0;
                int segmentIndex = 0;
                int hitIndex = 0;
                // Only the first unlocked span of the first row that has one is taken.
                for (int rowIndex = 0; rowIndex < segmentRows.Length && !found; rowIndex++)
                {
                    for (segmentIndex = 0; segmentIndex < segmentRows[rowIndex].Count; segmentIndex++)
                    {
                        ViewportNode candidate = segmentRows[rowIndex][segmentIndex];
                        if (!candidate.IsLocked)
                        {
                            found = true;
                            current = candidate;
                            row = rowIndex;
                            break;
                        }
                    }
                }
                // downward alternates for each span: forward spans join the contour going down to
                // the next row, and reversed spans join it from the row below.
                bool downward = true;
                bool walking = true;
                // Each span is locked as soon as it is used, so finding an already-locked span
                // also ends the walk.
                while (found && walking && row <= hitRows.Length && current != null && !current.IsLocked)
                {
                    double stopY = double.MinValue;
                    Arc2 segment = current.Target.Clone();
                    current.IsLocked = true;
                    // Reversed spans are taken from the next row down, hence the row increment.
                    if (!downward)
                    {
                        segment.Reverse(true);
                        row++;
                    }
                    path.Add(segment);
                    // Past the last row there are no hits to follow. The span just locked fails
                    // the loop test, which ends the walk.
                    if (row >= hitRows.Length)
                    {
                        continue;
                    }
                    if (downward)
                    {
                        // Forward span: the hit whose contour segment starts at the span's end is
                        // where the walk leaves the line.
                        hit = this.FindHitByStart(path.GetLast().EndPoint, hitRows[row], ref hitIndex);
                    }
                    else
                    {
                        // Reversed span: a contour segment ending exactly at the span's end is
                        // preferred. Otherwise the walk searches along the contour from entering
                        // hits, and the span's end Y is kept as the level for WalkToLevel.
                        hit = this.FindHitByEnd(path.GetLast().EndPoint, hitRows[row], ref hitIndex);
                        if (hit == null)
                        {
                            hit = this.FindHitAlongContour(path.GetLast().EndPoint, hitRows[row], ref hitIndex);
                            Point3D segmentEnd = segment.EndPoint;
                            stopY = MainWindow.ReadPointY(ref segmentEnd, 100, 74);
                        }
                    }
                    // Without an unused hit, the path cannot continue, and it is closed here.
                    if (hit == null || hit.IsLocked)
                    {
                        walking = false;
                        continue;
                    }
                    int nextRow = downward ? row + 1 : row;
                    // There is no row below to join, so the direction flips. Because current is
                    // locked, the next loop test ends the walk.
                    if (nextRow >= segmentRows.Length)
                    {
                        downward = !downward;
                        continue;
                    }
                    SegmentPath connection = null;
                    // Two ways to join the rows: after a contour search, walk up to the remembered
                    // level. Otherwise walk to the Y of the first span of the row being entered.
                    if (stopY != double.MinValue)
                    {
                        connection = this.WalkToLevel(hit, stopY);
                    }
                    else if (segmentRows[nextRow].Count > 0)
                    {
                        Point3D nextStart = segmentRows[nextRow][0].Target.StartPoint;
                        connection = this.WalkContour(hit, MainWindow.ReadPointY(ref nextStart, 242, 220), downward);
                    }
                    if (connection != null)
                    {
                        path.AddRange(connection);
                    }
                    // Forward phase: move to the next row and take the span whose end meets the
                    // walk's end. It will be added reversed.
                    if (downward)
                    {
                        if (row >= hitRows.Length - 1)
                        {
                            walking = false;
                        }
                        else
                        {
                            row++;
                            current = this.FindSegmentByEnd(path.GetLast().EndPoint, segmentRows[row], ref segmentIndex);
                        }
                    }
                    else
                    {
                        // Reversed phase: the row was already advanced, so the span in this row
                        // that starts at the walk's end is taken.
                        current = this.FindSegmentByStart(path.GetLast().EndPoint, segmentRows[row], ref segmentIndex);
                    }
                    downward = !downward;
                }
                // Before a path is kept, trailing segments that only retrace the segment before
                // them are removed. Such a segment is of the same kind (straight or curved) with
                // the same endpoints in either direction.
                if (path.Count > 0)
                {
                    while (path.Count > 1)
                    {
                        Arc2 last = path[path.Count - 1];
                        Arc2 beforeLast = path[path.Count - 2];
                        if (!((last.IsStraight && beforeLast.IsStraight) || (last.IsCurved && beforeLast.IsCurved)))
                        {
                            break;
                        }
                        if (!((ScriptEditorControl.ArePointsEqual(last.StartPoint, beforeLast.EndPoint, 174, 194) && ScriptEditorControl.ArePointsEqual(last.EndPoint, beforeLast.StartPoint, 422, 458))
                            || (ScriptEditorControl.ArePointsEqual(last.StartPoint, beforeLast.StartPoint, 745, 645) && ScriptEditorControl.ArePointsEqual(last.EndPoint, beforeLast.EndPoint, 969, 933))))
                        {
                            break;
                        }
                        path.RemoveAt(path.Count - 1);
                    }
                    list.Add(path);
                    // During a scaled BuildLayout, listeners get an unscaled copy while the path
                    // in the returned list stays scaled until BuildLayout unscales it.
                    if (this.isScaled)
                    {
                        SegmentPath copy = path.Clone();
                        PolygonClipper.UnscaleSingle(copy);
                        this.OnCurveAdded(copy);
                    }
                    else
                    {
                        this.OnCurveAdded(path);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Linear search for the first hit whose contour segment ends within 5*PointEpsilon of
        /// point, with the distance strictly less. index gets the position of the hit, or the row
        /// length when there is none.
        /// </summary>
        private ViewportNode FindHitByEnd(Point3D point, List<ViewportNode> hits, ref int index)
        {
            index = 0;
            double tolerance = CurveMath.PointEpsilon * 5.0;
            foreach (ViewportNode hit in hits)
            {
                if (PointMath.DistanceBetween(hit.Target.EndPoint, point) >= tolerance)
                {
                    index++;
                    continue;
                }
                return hit;
            }
            return null;
        }

        /// <summary>
        /// Same as FindHitByEnd but matches the segment's start point. Used after a forward span to
        /// find where the contour leaves the line.
        /// </summary>
        private ViewportNode FindHitByStart(Point3D point, List<ViewportNode> hits, ref int index)
        {
            index = 0;
            double tolerance = CurveMath.PointEpsilon * 5.0;
            foreach (ViewportNode hit in hits)
            {
                if (PointMath.DistanceBetween(hit.Target.StartPoint, point) >= tolerance)
                {
                    index++;
                    continue;
                }
                return hit;
            }
            return null;
        }

        /// <summary>
        /// Searches only hits at even positions, which are the entering hits. From each one it
        /// follows the chain forward, wrapping at the end, and returns that hit if some segment
        /// ends at point. index holds the hit's position, or the row length when none matches.
        /// </summary>
        private ViewportNode FindHitAlongContour(Point3D point, List<ViewportNode> hits, ref int index)
        {
            index = 0;
            foreach (ViewportNode hit in hits)
            {
                if (index % 2 == 0)
                {
                    LinkedListNode<Arc2> node = hit.Link;
                    Point3D linkEnd = node.Value.EndPoint;
                    double startY = MainWindow.ReadPointY(ref linkEnd, 484, 458);
                    // A search gives up when a segment end rises above point, drops below the Y of
                    // the first segment's end, or comes back around to the hit.
                    while (node != null)
                    {
                        if (ScriptEditorControl.ArePointsEqual(node.Value.EndPoint, point, 86, 58))
                        {
                            return hit;
                        }
                        Point3D nodeEnd = node.Value.EndPoint;
                        if (MainWindow.ReadPointY(ref nodeEnd, 984, 1014) > MainWindow.ReadPointY(ref point, 843, 869))
                        {
                            break;
                        }
                        Point3D nodeEndLow = node.Value.EndPoint;
                        if (MainWindow.ReadPointY(ref nodeEndLow, 74, 100) < startY)
                        {
                            break;
                        }
                        node = node.Next;
                        if (node == null)
                        {
                            node = hit.Mode.First;
                        }
                        if (node == hit.Link)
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
        /// Forward, the walk follows the contour from the hit until an end point rises more than
        /// the tolerance above the level, a horizontal segment is reached, or the loop closes. If
        /// the walk does not finish within PointEpsilon of the level, the path is emptied. Backward, the walk
        /// follows previous segments and the result is reversed so it runs in travel order. The hit
        /// is always locked, even when the path is empty.
        /// </summary>
        private SegmentPath WalkContour(ViewportNode hit, double level, bool forward)
        {
            // The hit's segment is always the first one added, in both directions.
            SegmentPath path = new SegmentPath();
            double tolerance = CurveMath.PointEpsilon * 5.0;
            ShapeChain contour = hit.Mode;
            // The walk starts at the chain node holding the hit's segment.
            LinkedListNode<Arc2> start = contour.Find(hit.Target);
            LinkedListNode<Arc2> node = start;
            if (forward)
            {
                bool keepWalking = true;
                while (true)
                {
                    path.Add(node.Value.Clone());
                    node = node.Next;
                    if (node == null)
                    {
                        node = contour.First;
                    }
                    Point3D end = node.Value.EndPoint;
                    // Going forward: an end within tolerance above the level is added and ends the
                    // walk. An end more than tolerance above keeps it going, and an end at or
                    // below the level keeps it going only while within tolerance of it.
                    if (MainWindow.ReadPointY(ref end, 118, 88) > level)
                    {
                        Point3D aboveEnd = node.Value.EndPoint;
                        keepWalking = MainWindow.ReadPointY(ref aboveEnd, 928, 910) - level > tolerance;
                        if (!keepWalking)
                        {
                            path.Add(node.Value.Clone());
                        }
                    }
                    else
                    {
                        Point3D belowEnd = node.Value.EndPoint;
                        keepWalking = level - MainWindow.ReadPointY(ref belowEnd, 719, 737) < tolerance;
                    }
                    Point3D nodeEnd = node.Value.EndPoint;
                    double endY = MainWindow.ReadPointY(ref nodeEnd, 1023, 977);
                    Point3D nodeStart = node.Value.StartPoint;
                    // A horizontal next segment or a return to the starting node also stops the
                    // walk, and that segment is not added.
                    if (endY == MainWindow.ReadPointY(ref nodeStart, 524, 546) || !keepWalking || node == start)
                    {
                        break;
                    }
                }
                // Checked only for walks of two or more segments, so a single-segment path is
                // never cleared by this test.
                if (path.Count > 1)
                {
                    Point3D lastEnd = path[path.Count - 1].EndPoint;
                    if (MeshBuilder.AbsoluteValue(MainWindow.ReadPointY(ref lastEnd, 834, 876) - level, 623, 629) > CurveMath.PointEpsilon)
                    {
                        path.Clear();
                    }
                }
            }
            else
            {
                // Hole chains get IsReversed reset to false here; outline chains are left as they
                // are.
                if (!hit.IsSelected)
                {
                    contour.IsReversed = false;
                }
                while (true)
                {
                    path.Add(node.Value.Clone());
                    node = node.Previous;
                    if (node == null)
                    {
                        node = contour.Last;
                    }
                    Point3D end = node.Value.EndPoint;
                    double endY = MainWindow.ReadPointY(ref end, 885, 859);
                    Point3D nodeStart = node.Value.StartPoint;
                    if (endY == nodeStart.Y)
                    {
                        break;
                    }
                    Point3D nodeEnd = node.Value.EndPoint;
                    // Going backward, the walk stops at a horizontal segment, at a segment ending
                    // within tolerance of the level, or on returning to the start.
                    if (!(Math.Abs(nodeEnd.Y - level) > tolerance) || node == start)
                    {
                        break;
                    }
                }
                // Segments were collected against travel, so the list is reversed to run from the
                // upper row down to this hit.
                path.ReverseSegments(true);
            }
            hit.IsLocked = true;
            return path;
        }

        /// <summary>
        /// Follows the contour forward from the hit, adding segments until the last added segment
        /// ends within tolerance of level or the next segment is horizontal. The path is then
        /// reversed so it runs from the level to the hit, and the hit is locked. Unlike WalkContour
        /// it never clears the path, and it has no stop for a full loop.
        /// </summary>
        private SegmentPath WalkToLevel(ViewportNode hit, double level)
        {
            SegmentPath path = new SegmentPath();
            double tolerance = CurveMath.PointEpsilon * 5.0;
            ShapeChain contour = hit.Mode;
            LinkedListNode<Arc2> node = contour.Find(hit.Target);
            while (true)
            {
                path.Add(node.Value.Clone());
                node = node.Next;
                if (node == null)
                {
                    node = contour.First;
                }
                Point3D end = node.Value.EndPoint;
                double endY = MainWindow.ReadPointY(ref end, 959, 913);
                Point3D start = node.Value.StartPoint;
                if (endY == MainWindow.ReadPointY(ref start, 143, 161))
                {
                    break;
                }
                // This tests the segment just added, so the segment that reaches the level is
                // included.
                Point3D lastEnd = path.GetLast().EndPoint;
                if (!(MeshBuilder.AbsoluteValue(MainWindow.ReadPointY(ref lastEnd, 398, 416) - level, 486, 508) > tolerance))
                {
                    break;
                }
            }
            path.ReverseSegments(true);
            hit.IsLocked = true;
            return path;
        }

        /// <summary>
        /// Matching uses strictly greater to skip, so a span exactly 5*PointEpsilon away still
        /// counts, unlike the hit searches. index is the match's position or the row length.
        /// </summary>
        private ViewportNode FindSegmentByEnd(Point3D point, List<ViewportNode> segments, ref int index)
        {
            double tolerance = CurveMath.PointEpsilon * 5.0;
            index = 0;
            foreach (ViewportNode segment in segments)
            {
                if (PointMath.DistanceBetween(segment.Target.EndPoint, point) > tolerance)
                {
                    index++;
                    continue;
                }
                return segment;
            }
            return null;
        }

        /// <summary>
        /// Start-point counterpart of FindSegmentByEnd, with the same inclusive tolerance and index
        /// rule.
        /// </summary>
        private ViewportNode FindSegmentByStart(Point3D point, List<ViewportNode> segments, ref int index)
        {
            double tolerance = CurveMath.PointEpsilon * 5.0;
            index = 0;
            foreach (ViewportNode segment in segments)
            {
                if (PointMath.DistanceBetween(segment.Target.StartPoint, point) > tolerance)
                {
                    index++;
                    continue;
                }
                return segment;
            }
            return null;
        }

        /// <summary>
        /// Finds where the line arcs cross one contour and returns the contour, split at those
        /// crossings, as a new chain. Returns null when nothing crosses. The first pass nudges line
        /// arcs that share a stretch with a contour arc, and the second records proper crossings.
        /// </summary>
        private static ShapeChain IntersectContour(ShapeChain lines, ShapeChain contour)
        {
            bool intersected = false;
            // The passed contour chain is flagged reversed before its vertices are read.
            contour.IsReversed = true;
            LinkedList<Vertex2> lineVertices = PolygonClipper.ToLinkedList(lines);
            LinkedList<Vertex2> contourVertices = PolygonClipper.ToLinkedList(contour);
            // Every line arc is tested against every contour arc, so the work grows with the
            // product of their counts.
            for (LinkedListNode<Vertex2> lineNode = lineVertices.First; lineNode != null; lineNode = lineNode.Next)
            {
                Vertex2 lineVertex = lineNode.Value;
                for (LinkedListNode<Vertex2> contourNode = contourVertices.First; contourNode != null; contourNode = contourNode.Next)
                {
                    Vertex2 contourVertex = contourNode.Value;
                    Rect lineBounds = lineVertex.Node.Bounds;
                    // A pair goes on only if either bounds contains the other or they intersect,
                    // which cheaply skips far-apart arcs.
                    if (!GraphLayer.RectContains(ref lineBounds, contourVertex.Node.Bounds, 808, 789))
                    {
                        Rect contourBounds = contourVertex.Node.Bounds;
                        if (!GraphLayer.RectContains(ref contourBounds, lineVertex.Node.Bounds, 693, 648))
                        {
                            Rect overlapBounds = lineVertex.Node.Bounds;
                            if (!ActionPanel.RectsIntersect(ref overlapBounds, contourVertex.Node.Bounds, 875, 871))
                            {
                                continue;
                            }
                        }
                    }
                    Arc2 lineArc = lineVertex.Node;
                    Arc2 contourArc = contourVertex.Node;
                    if (!lineArc.OverlapsArc(contourArc))
                    {
                        continue;
                    }
                    Logger.LogMessage(StringDecoder.ResolveString3(1195819835));
                    Point3D lineStart = lineArc.StartPoint;
                    double startX = CoordinateReader.GetXCoordinate(ref lineStart, 776, 879);
                    Point3D lineEnd = lineArc.EndPoint;
                    // A vertical line arc that overlaps a contour arc is shifted 2*PointEpsilon in X, so the
                    // two cross at points instead of sharing a stretch.
                    if (startX == CoordinateReader.GetXCoordinate(ref lineEnd, 149, 242))
                    {
                        Point3D startForX = lineArc.StartPoint;
                        double shiftedStartX = CoordinateReader.GetXCoordinate(ref startForX, 1018, 925) + CurveMath.PointEpsilon * 2.0;
                        Point3D startForY = lineArc.StartPoint;
                        double startY = MainWindow.ReadPointY(ref startForY, 288, 270);
                        Point3D startForZ = lineArc.StartPoint;
                        lineArc.StartPoint = new Point3D(shiftedStartX, startY, ArcShape3.ExtractZ(ref startForZ, 756, 661));
                        Point3D endForX = lineArc.EndPoint;
                        double shiftedEndX = CoordinateReader.GetXCoordinate(ref endForX, 682, 717) + CurveMath.PointEpsilon * 2.0;
                        Point3D endForY = lineArc.EndPoint;
                        double endY = MainWindow.ReadPointY(ref endForY, 157, 179);
                        Point3D endForZ = lineArc.EndPoint;
                        lineArc.EndPoint = new Point3D(shiftedEndX, endY, ArcShape3.ExtractZ(ref endForZ, 205, 172));
                    }
                    Point3D currentStart = lineArc.StartPoint;
                    double currentStartY = MainWindow.ReadPointY(ref currentStart, 402, 444);
                    Point3D currentEnd = lineArc.EndPoint;
                    // A horizontal line lying along a contour edge is lifted 2*PointEpsilon in Y for the
                    // same reason. This changes the line arcs themselves.
                    if (currentStartY == MainWindow.ReadPointY(ref currentEnd, 339, 381))
                    {
                        Point3D startForX = lineArc.StartPoint;
                        double startXValue = CoordinateReader.GetXCoordinate(ref startForX, 304, 343);
                        Point3D startForY = lineArc.StartPoint;
                        double shiftedStartY = MainWindow.ReadPointY(ref startForY, 2, 44) + CurveMath.PointEpsilon * 2.0;
                        Point3D startForZ = lineArc.StartPoint;
                        lineArc.StartPoint = new Point3D(startXValue, shiftedStartY, ArcShape3.ExtractZ(ref startForZ, 829, 860));
                        Point3D endForX = lineArc.EndPoint;
                        double endXValue = CoordinateReader.GetXCoordinate(ref endForX, 704, 679);
                        Point3D endForY = lineArc.EndPoint;
                        double shiftedEndY = MainWindow.ReadPointY(ref endForY, 915, 957) + CurveMath.PointEpsilon * 2.0;
                        Point3D endForZ = lineArc.EndPoint;
                        lineArc.EndPoint = new Point3D(endXValue, shiftedEndY, ArcShape3.ExtractZ(ref endForZ, 310, 343));
                    }
                }
            }
            // Second pass over the same pairs, using the nudged line arcs, to compute crossing
            // points.
            for (LinkedListNode<Vertex2> lineNode = lineVertices.First; lineNode != null; lineNode = lineNode.Next)
            {
                Vertex2 lineVertex = lineNode.Value;
                for (LinkedListNode<Vertex2> contourNode = contourVertices.First; contourNode != null; contourNode = contourNode.Next)
                {
                    Vertex2 contourVertex = contourNode.Value;
                    Rect lineBounds = lineVertex.Node.Bounds;
                    if (!GraphLayer.RectContains(ref lineBounds, contourVertex.Node.Bounds, 495, 466))
                    {
                        Rect contourBounds = contourVertex.Node.Bounds;
                        if (!GraphLayer.RectContains(ref contourBounds, lineVertex.Node.Bounds, 365, 336))
                        {
                            Rect overlapBounds = lineVertex.Node.Bounds;
                            if (!ActionPanel.RectsIntersect(ref overlapBounds, contourVertex.Node.Bounds, 585, 581))
                            {
                                continue;
                            }
                        }
                    }
                    Arc2 lineArc = lineVertex.Node;
                    Arc2 contourArc = contourVertex.Node;
                    // Each candidate point is kept only if it lies on both arcs and is an endpoint
                    // of neither. A line passing exactly through a contour vertex therefore
                    // creates no cut here, and Hatch picks up such vertices from their start Y
                    // instead.
                    Point3D[] points = lineArc.IntersectWith(contourArc);
                    for (int i = 0; i < points.Length; i++)
                    {
                        Point3D point = points[i];
                        bool onLine = lineArc.ContainsPoint(point);
                        bool onContour = contourArc.ContainsPoint(point);
                        bool lineEndpoint = lineArc.IsEndpoint(point);
                        bool contourEndpoint = contourArc.IsEndpoint(point);
                        // Each kept crossing creates a pair of vertices, one on the line and one
                        // on the contour, that reference each other through Parent.
                        if (onLine && onContour && !lineEndpoint && !contourEndpoint)
                        {
                            Vertex2 lineCut = new Vertex2(lineNode, point);
                            Vertex2 contourCut = new Vertex2(contourNode, point);
                            lineCut.Parent = contourCut;
                            contourCut.Parent = lineCut;
                            intersected = true;
                        }
                    }
                }
            }
            // No proper crossing in any pair means the contour is skipped by Hatch, or ends the
            // fill when it is the outline.
            if (!intersected)
            {
                return null;
            }
            // The recorded crossings are inserted into both vertex lists, but only the contour
            // list is turned into the returned chain, with degenerate vertices removed.
            PolygonClipper.InsertIntersections(contourVertices, lines);
            PolygonClipper.InsertIntersections(lineVertices, contour);
            ShapeChain result = ToSegment(contourVertices);
            PolygonClipper.RemoveDegenerateVertices(result);
            return result;
        }

        /// <summary>
        /// Copies each vertex's arc into a new chain in list order, so the chain follows the
        /// contour direction.
        /// </summary>
        protected static ShapeChain ToSegment(LinkedList<Vertex2> vertices)
        {
            ShapeChain chain = new ShapeChain();
            foreach (Vertex2 vertex in vertices)
            {
                chain.AddLast(vertex.Node);
            }
            return chain;
        }

        /// <summary>
        /// Reads Y from a System.Drawing.Point, which has integer coordinates, not the Point3D
        /// values handled elsewhere in this class.
        /// </summary>
        internal static int GetPointY(ref System.Drawing.Point point, int key1, int key2)
        {
            while ((key2 ^ key1) != 68)
            {
            }
            return point.Y;
        }

        /// <summary>
        /// Returns the Windows Forms VSplit cursor.
        /// </summary>
        internal static System.Windows.Forms.Cursor ResolveSplitCursor(int key1, int key2)
        {
            while ((key2 ^ key1) != 55)
            {
            }
            return System.Windows.Forms.Cursors.VSplit;
        }

        /// <summary>
        /// Adds handler to the content's StateChanged event. Nothing here removes it again.
        /// </summary>
        internal static void SubscribeStateChanged(AvalonDock.DockableContent content, RoutedEventHandler handler, int key1, int key2)
        {
            while ((key2 ^ key1) != 125)
            {
            }
            content.StateChanged += handler;
        }
    }
}
