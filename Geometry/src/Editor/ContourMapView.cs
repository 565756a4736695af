/*
 * Generates height-following toolpaths over voxel grids by dropping a cutter footprint onto the
 * mesh faces at a sequence of generated XY points. Each point keeps the highest acceptable surface
 * hit, and these are chained into SegmentPath runs of Arc2 segments. For each grid in Strokes the
 * cached fields weight, rowIndex, columnIndex, edgeGrid and GroupedPaths are filled first, then
 * read by the probe loop. After probing, segments are raised by Rotation, clamped to origin.Z and
 * scanned to lower Depth5, and the groups are written back to the grid. isActive is set while the
 * work runs and cleared at the end, and progress is posted through the page manager.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using Geometry;
using TORVITRO;
using Geometry;

namespace Geometry
{
    public partial class ContourMapView : SketchElement
    {
        /// <summary>
        /// Builds the cutter profile and validates its diameter, then processes every grid in
        /// Strokes in turn. Depth5 is reset only once, so it ends up holding the lowest Z across
        /// all grids.
        /// </summary>
        private void DrawContourLines()
        {
            int lastTick = Environment.TickCount;
            int interval = 100;

            isActive = true;
            cutter.BuildProfile(cutter.Diameter);

            // A zero diameter shows a message and returns before any grid is processed.
            if (cutter.Diameter == 0.0)
            {
                MessageBox.Show(StringDecoder.DecodeString3(1419167293));
                return;
            }

            this.Depth5 = double.MaxValue;
            double diameter = cutter.Diameter;
            // Vertical jumps larger than twice the diameter become two segments instead of one.
            // For example, a diameter of 6 gives a threshold of 12.
            double maxStep = diameter * 2.0;

            foreach (VoxelGrid grid in Strokes)
            {
                // Posts a named refresh whose text combines Label with translated resource
                // strings, so the user sees which element is being worked on.
                Stroke.GetPageManager().RequestNamedRefresh(string.Concat(StringDecoder.DecryptString(65597359), Label, StringDecoder.DecodeString2(673209407), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209583))));

                DelayHelper.Wait(250);
                // Clears earlier fragments, blocks and sections before Layers are copied in and
                // the layout is computed against the cutter diameter.
                grid.ClearFragmentsAndGroups();
                double layout = Opacity;
                grid.SetTolerance(this.Thickness);
                grid.SetTolerance(origin.Z);
                grid.GetBlocks().Clear();
                grid.GetSections().Clear();
                grid.GetSections().AddRange(this.Layers);
                layout = grid.ComputeLayout(diameter, layout, Alignment);

                Rect bounds = grid.GetBounds2D();
                Rect3D box = grid.GetBounds3D();
                // These grid values are cached in fields because the inner probe loop reads them
                // for every footprint point.
                weight = grid.GetCellSize();
                rowIndex = grid.GetColumnCount();
                columnIndex = grid.GetRowCount();
                edgeGrid = grid.GetCellLists();
                GroupedPaths = grid.GetPointGroups();
                grid.SetBaseColor(FillColor);
                grid.ClearFragmentsAndGroups();
                Stroke.GetPageManager().RequestNamedRefresh(string.Concat(StringDecoder.DecodeString2(673209540), Label, StringDecoder.ResolveString2(2082973780), Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973770))));

                SegmentPath path = null;
                // The first previous point sits 1 unit above the top of the grid box, so the first
                // real target always starts from above the stock.
                Point3D previous = new Point3D(bounds.Y, bounds.Y, box.Z + box.SizeZ + 1.0);
                Point3D hit = default(Point3D);
                double x = 0.0;
                double y = 0.0;

                // The sampling step depends on the unit: 0.001 for millimetres, otherwise 0.0001.
                double step = Stroke.GetSettings().GetUnit() == GraphicsUnit.Millimeter ? 0.001 : 0.0001;

                List<double[]> points = CurveMath.GeneratePoints(Width, Offset / 2.0 + Height, step, layout, false);
                Point3D start = new Point3D(0, 0, 0);

                // Only leading points are trimmed. Removal stops at the first point whose XY
                // distance from (0,0,0) is at least Padding.
                if (this.Padding > 0)
                    while (points.Count > 0 && PointMath.Distance(start, new Point3D(points[0][0], points[0][1], 0)) < this.Padding)
                        points.RemoveAt(0);

                double done = 0;
                double total = points.Count;

                Stroke.GetPageManager().RequestNamedRefresh(string.Concat(StringDecoder.ResolveString(1296866912), Label, StringDecoder.DecodeString5(1122166558), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434068)), StringDecoder.DecodeString2(673209406)));

                List<Point3D[]> hits = new List<Point3D[]>(1000);
                List<List<SegmentPath>> groups = grid.AddGroupList();
                // Opens an empty current path. AddPoint returns the path that later segments are
                // appended to.
                path = grid.AddPoint(path);

                foreach (double[] point in points)
                {
                    done++;
                    // The loop exits early once SketchElement.IsInitialized is true. Paths built
                    // so far are still post-processed below.
                    if (SketchElement.IsInitialized) break;

                    x = point[0] + origin.X + Offset / 2.0;
                    y = point[1] + origin.Y + MarginLeft / 2.0;

                    bool found = false;
                    List<Point3D> footprint = cutter.TransformPoints(new Point3D(x, y, 0));
                    // target keeps the previous hit until a new hit replaces it.
                    Point3D target = hit;
                    hits.Clear();

                    // hit is passed by ref to IntersectRay, so it is reset here with the previous
                    // Z before probing.
                    hit = new Point3D(x, y, previous.Z);
                    foreach (Point3D probe in footprint)
                    {
                        // Each probe casts a vertical ray from 10 units above the grid top to 10
                        // units below its base.
                        Point3D top = new Point3D(probe.X, probe.Y, grid.GetOriginZ() + grid.GetSizeZ() + 10.0);
                        Point3D bottom = new Point3D(probe.X, probe.Y, grid.GetOriginZ() - 10.0);

                        // Cell indices come from the offset divided by the cell size. For example,
                        // probe.X 12.5, bounds.X 10 and weight 0.5 give column 5. Because the last
                        // index is the first plus one, a single cell is examined.
                        int firstColumn = Math.Max(0, (int)((probe.X - bounds.X) / weight));
                        int firstRow = Math.Max(0, (int)((probe.Y - bounds.Y) / weight));
                        int lastColumn = Math.Min(rowIndex, firstColumn + 1);
                        int lastRow = Math.Min(columnIndex, firstRow + 1);

                        // inside stays true only if every examined cell is set in the cell mask.
                        // Only then may the search stop at the first hit.
                        bool inside = true;
                        for (int i = firstColumn; i < lastColumn; i++)
                            for (int j = firstRow; j < lastRow; j++)
                                if (!grid.GetCellMask()[i][j])
                                {
                                    inside = false;
                                    break;
                                }

                        for (int column = firstColumn; column < lastColumn; column++)
                        {
                            for (int row = firstRow; row < lastRow; row++)
                            {
                                if (edgeGrid[column] != null && edgeGrid[column][row] != null)
                                {
                                    Point3D best = default(Point3D);
                                    bool hasHit = false;
                                    foreach (MeshFace face in edgeGrid[column][row])
                                    {
                                        Rect faceBounds = face.Bounds2D;
                                        // A probe lying exactly on a face's bounding edge is
                                        // skipped, and so is one outside the face's bounds.
                                        if (probe.X == faceBounds.X || probe.X == faceBounds.Right || probe.Y == faceBounds.Bottom || probe.Y == faceBounds.Y)
                                            continue;
                                        if (!face.Bounds2D.Contains(probe.X, probe.Y))
                                            continue;
                                        if (!face.IntersectRay(top, bottom, ref hit))
                                            continue;

                                        // Keeps the highest Z among the faces in this cell.
                                        if (!hasHit || best.Z < hit.Z)
                                            best = hit;
                                        hasHit = true;

                                        // In a masked cell, the first face hit is taken without
                                        // checking the remaining faces.
                                        if (grid.GetCellMask()[column][row])
                                            break;
                                    }

                                    if (hasHit)
                                        hits.Add(new Point3D[] { probe, best });
                                }

                                // Progress is throttled to one update per 100 ms. For example, 250
                                // of 1000 points reports 25 percent. DoEvents keeps the UI
                                // responsive.
                                if (Environment.TickCount - lastTick > interval)
                                {
                                    Stroke.GetPageManager().RequestNamedRefresh(string.Concat(new object[]
                                    {
                                        StringDecoder.DecodeString2(673209540),
                                        Label,
                                        StringDecoder.DecryptString(65597276),
                                        Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866919)),
                                        StringDecoder.Decode(1825513559),
                                        (int)(done / total * 100.0),
                                        StringDecoder.ResolveString2(2082973760)
                                    }));
                                    BoundsMath.DoEvents();
                                    lastTick = Environment.TickCount;
                                }

                                if (inside && hits.Count > 0)
                                    break;
                            }

                            if (inside && hits.Count > 0)
                                break;
                        }
                    }

                    if (hits.Count > 0)
                    {
                        found = true;
                        // Starting from the first hit, a later hit replaces the target only if it
                        // is higher and its probe rise does not exceed its surface rise. For
                        // example, reference probe Z 0 with target 4, then probe Z 1 with hit 6:
                        // the probe rise of 1 is at most the surface rise of 2, so it is taken.
                        Point3D reference = hits[0][0];
                        target = new Point3D(x, y, hits[0][1].Z);
                        for (int k = 1; k < hits.Count; k++)
                        {
                            if (hits[k][1].Z > target.Z && (hits[k][0].Z <= reference.Z || hits[k][0].Z - reference.Z <= hits[k][1].Z - target.Z))
                            {
                                target = new Point3D(x, y, hits[k][1].Z);
                                reference = hits[k][0];
                            }
                        }
                    }

                    // With no hit and IsLocked4 set, the point falls back to origin.Z rather than
                    // breaking the path.
                    if (!found && IsLocked4)
                    {
                        target = new Point3D(x, y, origin.Z);
                        found = true;
                    }

                    // A point with no hit closes a non-empty path by handing it to the grid and
                    // starting a new one. The point itself is skipped.
                    if (!found)
                    {
                        if (path.Count > 0)
                            path = grid.AddPoint(path);
                        continue;
                    }

                    // The first point of a path is stored as a zero-length segment from target to
                    // target.
                    if (path.Count == 0)
                        path.Add(new Arc2(target, target, null));
                    else if (Math.Abs(previous.Z - target.Z) > maxStep)
                    {
                        // When descending past the threshold, the cutter moves across at the old
                        // height and then drops. For example, Z 20 to 5 with threshold 12 gives a
                        // move at Z 20 followed by a drop to 5.
                        if (previous.Z > target.Z)
                        {
                            path.Add(new Arc2(previous, new Point3D(target.X, target.Y, previous.Z), null));
                            path.Add(new Arc2(new Point3D(target.X, target.Y, previous.Z), target, null));
                        }
                        else if (previous.Z < target.Z)
                        {
                            path.Add(new Arc2(previous, new Point3D(previous.X, previous.Y, target.Z), null));
                            path.Add(new Arc2(new Point3D(previous.X, previous.Y, target.Z), target, null));
                        }
                    }
                    else
                        path.Add(new Arc2(previous, target, null));

                    // The accepted target becomes the start of the next segment and the Z used for
                    // the next probe.
                    previous = target;
                }

                // Raise all segments by the extra depth
                if (this.Rotation > 0)
                {
                    // Start, end and, for arcs, the centre are all offset, so curved segments keep
                    // their shape.
                    foreach (List<SegmentPath> group in groups)
                        foreach (SegmentPath segments in group)
                            foreach (Arc2 arc in segments)
                            {
                                arc.SetStartCoordinate(arc.StartPoint.Z + this.Rotation);
                                arc.SetEndCoordinate(arc.EndPoint.Z + this.Rotation);
                                if (!arc.IsStraight)
                                    arc.SetCenterCoordinate(arc.CenterPoint.Z + this.Rotation);
                            }
                }

                // Keep segments above the origin
                foreach (List<SegmentPath> group in groups)
                    foreach (SegmentPath segments in group)
                    {
                        // Degenerate segments are merged before clamping. Only start and end Z are
                        // raised to origin.Z; centres are left as they are.
                        segments.MergeDegenerate();
                        foreach (Arc2 arc in segments)
                        {
                            if (arc.StartPoint.Z < origin.Z)
                                arc.SetStartCoordinate(origin.Z);
                            if (arc.EndPoint.Z < origin.Z)
                                arc.SetEndCoordinate(origin.Z);
                        }
                    }

                // Find the lowest depth
                foreach (List<SegmentPath> group in groups)
                    foreach (SegmentPath segments in group)
                        foreach (Arc2 arc in segments)
                        {
                            // Depth5 is only lowered, never reset per grid, so it keeps the
                            // minimum over every grid processed.
                            this.Depth5 = Math.Min(this.Depth5, arc.StartPoint.Z);
                            this.Depth5 = Math.Min(this.Depth5, arc.EndPoint.Z);
                        }

                // The groups are stored on the grid, then the path still open when the loop ended
                // is added.
                grid.AddGroups(groups);
                if (path.Count > 0)
                    grid.AddPoint(path);

                foreach (List<List<SegmentPath>> pathGroups in GroupedPaths)
                    for (int g = 0; g < pathGroups.Count; g++)
                    {
                        List<SegmentPath> list = pathGroups[g];
                        // Empty paths are removed in place. The decrement keeps the index on the
                        // element that shifted into the removed slot.
                        for (int k = 0; k < list.Count; k++)
                            if (list[k].Count == 0)
                                list.RemoveAt(k--);
                    }

                // Cached cell data is released once this grid is finished.
                grid.ClearCellData();
            }

            // Clears the working flags after all grids are processed, then asks for a silent
            // refresh.
            isActive = false;
            IsDirty3 = false;

            Stroke.GetPageManager().RequestSilentRefresh();
        }
    }
}
