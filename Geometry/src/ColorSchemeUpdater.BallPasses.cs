/*
 * Generates a ring-shaped toolpath for each voxel grid by lowering a cutter probe onto the grid's
 * mesh faces. For each grid, the method prepares its sections and layout and caches the grid's
 * cell data in fields. It then builds concentric rings of sample points around the origin and
 * probes each point against the faces in the cells under the cutter. Hits are chained into paths
 * and grouped per ring, then lifted, floored and added back to the grid. Empty paths are removed
 * at the end, and progress is reported at most every 100 ms.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using TORVITRO.Cam;

namespace Geometry
{
    public partial class ColorSchemeUpdater : SketchElement
    {
        private void Generate()
        {
            // Starting tick and interval, in milliseconds, for throttling the progress refreshes
            // inside the probing loops.
            int lastTick = Environment.TickCount;
            int interval = 100;

            isBusy = true;
            // The cutter profile is built from the diameter before the zero-diameter check below,
            // so it is built even when generation stops there.
            cutter.BuildProfile(cutter.Diameter);

            if (cutter.Diameter == 0d)
            {
                MessageBox.Show(StringDecoder.DecryptString(65597346));
                return;
            }

            // Reset so the Math.Min calls further down record the lowest arc height over every
            // ring of every grid in this run.
            cornerRadius = double.MaxValue;
            double diameter = cutter.Diameter;

            foreach (VoxelGrid grid in segments)
            {
                Stroke.GetPageManager().RequestNamedRefresh(string.Concat(
                    StringDecoder.Decode(1825513678),
                    Label,
                    StringDecoder.DecodeString3(1419167283),
                    ResourceHost.Boxer.Lookup(StringDecoder.DecodeString3(1419167282))));

                DelayHelper.Pause(250);
                grid.ClearFragmentsAndGroups();

                // Starts from angle; ComputeLayout returns the value that each ring is then built
                // with.
                double layout = angle;
                grid.SetTolerance(baseZ);
                grid.SetTolerance(origin.Z);

                // Blocks and sections are emptied so a rerun does not stack on earlier results,
                // and sections are refilled from segments2 before the layout is computed.
                grid.GetBlocks().Clear();
                grid.GetSections().Clear();
                grid.GetSections().AddRange(segments2);
                layout = grid.ComputeLayout(diameter, layout, drawMode);

                Rect bounds = grid.GetBounds2D();
                Rect3D box = grid.GetBounds3D();

                // Cell size, column and row counts, per-cell face lists and point groups are
                // cached in fields, which the probing loops and the cleanup pass below read.
                minValue = grid.GetCellSize();
                startIndex = grid.GetColumnCount();
                endIndex = grid.GetRowCount();
                edgeGrid = grid.GetCellLists();
                gridVertices = grid.GetPointGroups();

                grid.SetBaseColor(FillColor);
                grid.ClearFragmentsAndGroups();

                Stroke.GetPageManager().RequestNamedRefresh(string.Concat(
                    StringDecoder.ResolveString2(2082973739),
                    Label,
                    StringDecoder.DecodeString5(1122166558),
                    ResourceHost.Boxer.Lookup(StringDecoder.DecodeString5(1122166757))));

                SegmentPath path = null;
                Point3D previous = new Point3D(bounds.X, bounds.X, box.Z + box.SizeZ + 1d);
                Point3D current = default(Point3D);
                Box3D probe = new Box3D();
                double px = 0d;
                double py = 0d;
                // Outer limit for the ring offsets; with radius 40, lift 20 and gap 2 it is
                // max(20, 10) + 2 = 22.
                double extent = Math.Max(radius / 2d, lift / 2d) + gap;

                Stroke.GetView().ClearPreview();

                List<List<double[]>> rings = new List<List<double[]>>();
                // With diameter 6, markerSize 2, depthScale 3 and gap 2, offsets start at max(3,
                // 3) = 3 and step by 3 while below 22, giving rings at 3, 6, ..., 21, seven in
                // all.
                for (double offset = Math.Max(cutter.Diameter / 2d, markerSize + depthScale - gap); offset < extent; offset += depthScale)
                {
                    rings.Add(CurveMath.CreateRing(0d, 0d, offset, layout));
                }

                // Total sample count across all rings, the denominator for the progress
                // percentage.
                double done = 0d;
                double total = 0d;
                foreach (List<double[]> ring in rings)
                {
                    total += ring.Count;
                }

                Stroke.GetPageManager().RequestNamedRefresh(string.Concat(new string[]
                {
                    StringDecoder.ResolveString2(2082973739),
                    Label,
                    StringDecoder.DecodeString2(673209407),
                    ResourceHost.Boxer.Lookup(StringDecoder.ResolveString3(1195819580)),
                    StringDecoder.DecodeString3(1419167437)
                }));

                foreach (List<double[]> ring in rings)
                {
                    // Each ring collects its arcs in a new group list, so the lift and floor
                    // passes below touch only this ring's arcs.
                    List<List<SegmentPath>> groups = grid.AddGroupList();
                    path = grid.AddPoint(path);

                    foreach (double[] point in ring)
                    {
                        // Counted before the check below, so skipped points still advance the
                        // progress figure.
                        done++;

                        // When true, the rest of this ring's points are skipped; each later ring
                        // still reaches this check on its first point.
                        if (SketchElement.IsInitialized)
                            break;

                        // Ring points are centred at the origin shifted by half of radius in X and
                        // half of lift in Y.
                        px = point[0] + origin.X + radius / 2d;
                        py = point[1] + origin.Y + lift / 2d;

                        bool hit = false;
                        probe = new Box3D(px, py, origin.Z);

                        // Exclusive cell range under the cutter footprint, padded by one cell on
                        // each side and clamped to the grid. For example, px 10, cutter radius 3,
                        // bounds.X 0 and cell size 1 give columns 6 to 13.
                        int firstColumn = Math.Max(0, (int)((px - cutter.Radius - bounds.X) / minValue) - 1);
                        int firstRow = Math.Max(0, (int)((py - cutter.Radius - bounds.Y) / minValue) - 1);
                        int lastColumn = Math.Min(startIndex, (int)((px + cutter.Radius - bounds.X) / minValue) + 1);
                        int lastRow = Math.Min(endIndex, (int)((py + cutter.Radius - bounds.Y) / minValue) + 1);

                        // These adjustments widen the range by one cell when clamping has made it
                        // empty.
                        if (firstColumn == startIndex)
                            firstColumn--;
                        if (firstRow == endIndex)
                            firstRow--;
                        if (lastColumn <= firstColumn)
                            lastColumn++;
                        if (lastRow <= firstRow)
                            lastRow++;

                        // Flat handling applies only to a flat cutter and is dropped if any cell
                        // in the range has a false mask entry.
                        bool flat = cutter.get_Style() == MillType.Flat;

                        // IsVisible serves as a tested flag: faces in range are cleared here so
                        // that a face listed in several cells is tested once in the next pass.
                        for (int column = firstColumn; column < lastColumn; column++)
                        {
                            for (int row = firstRow; row < lastRow; row++)
                            {
                                if (!grid.GetCellMask()[column][row])
                                    flat = false;

                                if (edgeGrid[column] == null || edgeGrid[column][row] == null)
                                    continue;

                                foreach (MeshFace face in edgeGrid[column][row])
                                {
                                    face.IsVisible = false;
                                }
                            }
                        }

                        for (int column = firstColumn; column < lastColumn; column++)
                        {
                            for (int row = firstRow; row < lastRow; row++)
                            {
                                if (edgeGrid[column] != null && edgeGrid[column][row] != null)
                                {
                                    foreach (MeshFace face in edgeGrid[column][row])
                                    {
                                        if (face.IsVisible)
                                            continue;

                                        // StepCandidate takes the probe by ref and may raise it. For
                                        // a flat cutter, the first hit sets the probe to the
                                        // height of the face's first vertex and leaves all three
                                        // loops.
                                        if (cutter.get_Segment().StepCandidate(ref probe, face))
                                        {
                                            hit = true;

                                            if (flat)
                                            {
                                                probe.WriteX(face.VertexA.Z);
                                                break;
                                            }
                                        }

                                        // Set after testing so later cells skip this face; a face
                                        // that ends the search through the flat break above is not
                                        // marked.
                                        face.IsVisible = true;
                                    }
                                }

                                // Progress is checked once per cell. The total > 0 test avoids
                                // division by zero, and 50 of 200 samples shows 25 percent.
                                if (Environment.TickCount - lastTick > interval && total > 0d)
                                {
                                    Stroke.GetPageManager().RequestNamedRefresh(string.Concat(new object[]
                                    {
                                        StringDecoder.ResolveString2(2082973739),
                                        Label,
                                        StringDecoder.DecodeString2(673209407),
                                        ResourceHost.Boxer.Lookup(StringDecoder.ResolveString3(1195819580)),
                                        StringDecoder.DecodeString3(1419167434),
                                        (int)(done / total * 100d),
                                        StringDecoder.DecodeString5(1122166754)
                                    }));

                                    // Lets pending events run during the long probing loop before
                                    // the throttle clock restarts.
                                    BoundsMath.PumpEvents();
                                    lastTick = Environment.TickCount;
                                }

                                // Carries the flat-cutter early exit out of the row and column
                                // loops.
                                if (hit && flat)
                                    break;
                            }

                            if (hit && flat)
                                break;
                        }

                        current = PointMath.ToPoint3D(probe.GetVector());

                        // With closed set, a point that hits no face is placed at origin height
                        // and treated as a hit.
                        if (!hit && closed)
                        {
                            current = new Point3D(px, py, origin.Z);
                            hit = true;
                        }

                        if (hit)
                        {
                            // A path's first arc is zero-length at the first hit; later arcs join
                            // the previous hit to this one.
                            if (path.Count == 0)
                                path.Add(new Arc2(current, current, null));
                            else
                                path.Add(new Arc2(previous, current, null));

                            previous = current;
                        }
                        else if (path.Count > 0)
                        {
                            // A miss closes the current path and starts a new one, but only when
                            // the current path is non-empty, so runs of misses add no empty paths.
                            path = grid.AddPoint(path);
                        }
                    }

                    // This adds lastValue to every arc in every group of this ring. Each ring gets
                    // its own group list, so no arc is lifted twice.
                    if (lastValue > 0d)
                    {
                        foreach (List<SegmentPath> group in groups)
                        {
                            foreach (SegmentPath segmentPath in group)
                            {
                                foreach (Arc2 arc in segmentPath)
                                {
                                    arc.SetStartCoordinate(arc.StartPoint.Z + lastValue);
                                    arc.SetEndCoordinate(arc.EndPoint.Z + lastValue);

                                    if (!arc.IsStraight)
                                        arc.SetCenterCoordinate(arc.CenterPoint.Z + lastValue);
                                }
                            }
                        }
                    }

                    // Runs after the lift, so any endpoint still below origin height after adding
                    // lastValue is raised to origin.Z.
                    foreach (List<SegmentPath> group in groups)
                    {
                        foreach (SegmentPath segmentPath in group)
                        {
                            foreach (Arc2 arc in segmentPath)
                            {
                                if (arc.StartPoint.Z < origin.Z)
                                    arc.SetStartCoordinate(origin.Z);

                                if (arc.EndPoint.Z < origin.Z)
                                    arc.SetEndCoordinate(origin.Z);
                            }
                        }
                    }

                    // Records the lowest endpoint height after lifting and flooring.
                    foreach (List<SegmentPath> group in groups)
                    {
                        foreach (SegmentPath segmentPath in group)
                        {
                            foreach (Arc2 arc in segmentPath)
                            {
                                cornerRadius = Math.Min(cornerRadius, arc.StartPoint.Z);
                                cornerRadius = Math.Min(cornerRadius, arc.EndPoint.Z);
                            }
                        }
                    }

                    grid.AddGroups(groups);

                    // Adds the path still open when the ring ends, if it holds arcs.
                    if (path.Count > 0)
                        grid.AddPoint(path);
                }

                foreach (List<List<SegmentPath>> vertexGroup in gridVertices)
                {
                    for (int i = 0; i < vertexGroup.Count; i++)
                    {
                        List<SegmentPath> paths = vertexGroup[i];

                        for (int j = 0; j < paths.Count; j++)
                        {
                            // RemoveAt shifts later entries down, so j-- makes the loop look at
                            // the same index again. For example, removing index 2 of 5 brings the
                            // old index 3 to index 2.
                            if (paths[j].Count == 0)
                                paths.RemoveAt(j--);
                        }
                    }
                }

                // Cached cell data is released once this grid's rings are done.
                grid.ClearCellData();
            }

            // Flags are reset only after every grid has been processed, and a silent refresh
            // follows.
            isBusy = false;
            dirty = false;
            Stroke.GetPageManager().RequestSilentRefresh();
        }
    }
}
