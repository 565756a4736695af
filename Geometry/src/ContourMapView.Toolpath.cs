/*
 * Builds a cutter toolpath over each stroke's surface by walking a generated point path and
 * testing the cutter against the faces stored in a per-stroke cell grid. For every stroke it
 * resets and lays out the geometry, copies the grid's cell size, column and row counts and
 * per-cell face lists into shared fields, then checks only the cells within the cutter radius of
 * each path point. Contact points are chained into segment paths that break where no contact is
 * found. The paths are then raised by Rotation, floored at the origin Z, scanned for their lowest
 * Z into Depth5 and stored back on the stroke.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ContourMapView : SketchElement
    {
        private void GenerateToolpath()
        {
            // a holds the tick count at the last progress refresh, and b is how many ticks must
            // pass before the next one.
            int a = TerrainRenderer.ReadTickCount(568, 618), b = 100;
            isActive = true;
            cutter.BuildProfile(cutter.Diameter);

            // With a zero diameter the method shows a message and returns before any stroke is
            // processed.
            if (cutter.Diameter == 0d) { Arc2.ShowMessage(StringDecoder.DecryptString(65597346), 529, 594); return; }

            // Depth5 starts at MaxValue so the Math.Min scan below takes the first endpoint Z, and
            // it is not reset per stroke, so it ends as the lowest Z over all strokes.
            this.Depth5 = double.MaxValue;
            var c = cutter.Diameter;

            foreach (var g in Strokes)
            {
                Stroke.GetPageManager().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.Decode(1825513678), Label, StringDecoder.DecodeString3(1419167283), Localizer.ResourceLookup.Localize(StringDecoder.DecodeString3(1419167282)), 1019, 911));
                DelayHelper.Wait(250);
                g.ClearFragmentsAndGroups();
                var h = Opacity;
                g.SetTolerance(this.Thickness);
                g.SetTolerance(ArcShape3.ExtractZ(ref origin, 457, 424));
                g.GetBlocks().Clear();
                g.GetSections().Clear();
                g.GetSections().AddRange(Layers);
                // The layout result replaces h and later feeds GeneratePath as its step-related
                // fourth argument.
                h = g.ComputeLayout(c, h, Alignment);

                var i = g.GetBounds2D();
                var j = g.GetBounds2D();
                TableParser.ScaleOrInflateRect(ref j, Interpolator.Combine(c, MeshBuilder.AbsoluteValue(this.Height, 295, 317), 1015, 1017), Interpolator.Combine(c, MeshBuilder.AbsoluteValue(this.Height, 377, 355), 138, 132), 682, 758);

                var k = g.GetBounds3D();
                // The per-point loop reads these: weight divides coordinates into cell indices,
                // rowIndex and columnIndex cap the x and y indices, and edgeGrid[x][y] holds a
                // cell's faces or null.
                weight = g.GetCellSize();
                rowIndex = g.GetColumnCount();
                columnIndex = g.GetRowCount();
                edgeGrid = g.GetCellLists();

                GroupedPaths = g.GetPointGroups();
                g.SetBaseColor(FillColor);
                g.ClearFragmentsAndGroups();
                Stroke.GetPageManager().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.ResolveString2(2082973739), Label, StringDecoder.DecodeString5(1122166558), Localizer.ResourceLookup.Localize(StringDecoder.DecodeString5(1122166757)), 555, 607));

                SegmentPath m = null;
                // n is the previous contact point and becomes the start of the next chained piece.
                var n = new Point3D(ViewItem.ReadRectEdge(ref i, 138, 243), ViewItem.ReadRectEdge(ref i, 547, 601), MeshBuilder.GetDepth(ref k, 1006, 920) + StateChangedEventArgs.GetDepth(ref k, 667, 649) + 1d);

                var r = default(Point3D);
                var s = new Box3D();
                double t = 0d;
                double v = 0d;
                Interpolator.Combine(Offset / 2d, this.MarginLeft / 2d, 972, 962);

                // The path step is 0.001 when the unit is millimetres, otherwise 0.0001.
                var x = Stroke.GetSettings().GetUnit() == TORVITRO.GraphicsUnit.Millimeter ? 0.001 : 0.0001;
                var y = CurveMath.GeneratePath(Width, Offset / 2d + this.Height, x, h, false);
                var z = new Point3D(0d, 0d, 0d);

                // Only leading points closer than Padding to the XY origin are dropped; removal
                // stops at the first point at or beyond Padding, so later near points stay.
                if (Padding > 0d)
                    while (y.Count > 0 && PointMath.Distance(z, new Point3D(y[0][0], y[0][1], 0d)) < Padding) y.RemoveAt(0);

                double done = 0d, total = y.Count;
                Stroke.GetPageManager().RequestNamedRefresh(PathHelper.Concat(new string[] { StringDecoder.ResolveString2(2082973739), Label, StringDecoder.DecodeString2(673209407), Localizer.ResourceLookup.Localize(StringDecoder.ResolveString3(1195819580)), StringDecoder.DecodeString3(1419167437) }, 877, 793));

                // m is the open path; AddPoint returns the path that becomes the new open one,
                // both here and whenever contact breaks.
                var allPaths = g.AddGroupList();
                m = g.AddPoint(m);
                foreach (var point in y)
                {
                    done++;
                    // Leaving early still runs the post-processing below on the paths built so
                    // far.
                    if (SketchElement.IsInitialized) break;

                    t = point[0] + CoordinateReader.ReadX(ref origin, 13, 106) + Offset / 2d;
                    v = point[1] + MainWindow.ReadPointY(ref origin, 859, 885) + this.MarginLeft / 2d;
                    var hit = false;
                    s = new Box3D(t, v, ArcShape3.ExtractZ(ref origin, 301, 332));
                    // The cell window spans the cutter radius around (t, v), offset by edges of i,
                    // widened by one cell and clamped. Example: t=10, radius 2, edge 0, weight 1
                    // gives minX 7 and maxX 13, so cells 7 to 12.
                    var minX = ElementEventArgs.Maximum(0, (int)((t - cutter.Radius - ViewItem.ReadRectEdge(ref i, 441, 448)) / weight) - 1, 765, 707);
                    var minY = ElementEventArgs.Maximum(0, (int)((v - cutter.Radius - FolderNode.ReadRectEdge(ref i, 63, 124)) / weight) - 1, 855, 873);
                    var maxX = RecordListParser.Smallest(rowIndex, (int)((t + cutter.Radius - ViewItem.ReadRectEdge(ref i, 426, 467)) / weight) + 1, 553, 591);
                    var maxY = RecordListParser.Smallest(columnIndex, (int)((v + cutter.Radius - FolderNode.ReadRectEdge(ref i, 234, 169)) / weight) + 1, 67, 37);
                    // A point past the grid yields minX equal to the count; stepping back and
                    // forcing max above min keeps at least one cell in the scan.
                    if (minX == rowIndex) minX--;
                    if (minY == columnIndex) minY--;
                    if (maxX <= minX) maxX++;
                    if (maxY <= minY) maxY++;

                    // Flat mode stays on only for a Flat cutter whose window cells all pass the
                    // mask; it stops at the first hit and takes Z from that face's VertexA.
                    var flat = cutter.get_Style() == TORVITRO.Cam.MillType.Flat;
                    for (var dx = minX; dx < maxX; dx++)
                        for (var dy = minY; dy < maxY; dy++)
                        {
                            // Clearing IsVisible first lets the second pass use it as a visited
                            // flag, so a face listed in several cells is tested at most once per
                            // point.
                            if (!g.GetCellMask()[dx][dy]) flat = false;
                            if (edgeGrid[dx] == null || edgeGrid[dx][dy] == null) continue;
                            foreach (var face in edgeGrid[dx][dy]) face.IsVisible = false;
                        }

                    for (var gx = minX; gx < maxX; gx++)
                    {
                        for (var gy = minY; gy < maxY; gy++)
                        {
                            if (edgeGrid[gx] != null && edgeGrid[gx][gy] != null)
                                foreach (var face in edgeGrid[gx][gy])
                                {
                                    if (face.IsVisible) continue;
                                    // s is passed by ref, and its vector after the loops becomes
                                    // the contact point r.
                                    if (cutter.get_Segment().StepCandidate(ref s, face))
                                    {
                                        hit = true;
                                        if (flat)
                                        {
                                            var vertex = face.VertexA;
                                            s.WriteX(ArcShape3.ExtractZ(ref vertex, 548, 581));
                                            break;
                                        }
                                    }
                                    face.IsVisible = true;
                                }

                            // Progress is posted at most once per b ticks, and total > 0 keeps the
                            // percentage from dividing by zero.
                            if (TerrainRenderer.ReadTickCount(178, 224) - a > b && total > 0d)
                            {
                                Stroke.GetPageManager().RequestNamedRefresh(ShapeChain.JoinParts(new object[] { StringDecoder.DecodeString3(1419167264), Label, StringDecoder.Decode(1825513677), Localizer.ResourceLookup.Localize(StringDecoder.ResolveString2(2082973770)), StringDecoder.DecodeString(1266591419), (int)(done / total * 100d), StringDecoder.DecryptString(65597275) }, 992, 905));
                                BoundsMath.ProcessEvents();
                                a = TerrainRenderer.ReadTickCount(588, 542);
                            }
                            // In flat mode the first hit ends both cell loops.
                            if (hit && flat) break;
                        }
                        if (hit && flat) break;
                    }

                    r = PointMath.ToPoint3D(s.GetVector());
                    // With IsLocked4 a missed point still counts as contact at the origin Z, so
                    // the path continues instead of breaking.
                    if (!hit && IsLocked4)
                    {
                        r = new Point3D(t, v, ArcShape3.ExtractZ(ref origin, 848, 817));
                        hit = true;
                    }

                    if (hit)
                    {
                        // The first piece of a path has no predecessor, so it runs from r to r;
                        // later pieces join n to r.
                        if (m.Count == 0) m.Add(new Arc2(r, r, null));
                        else m.Add(new Arc2(n, r, null));
                        n = r;
                    }
                    else if (m.Count > 0) m = g.AddPoint(m);
                }

                // A positive Rotation is added to the start and end Z, and to the center Z for
                // segments that are not straight.
                if (this.Rotation > 0d)
                    foreach (var list in allPaths)
                        foreach (var path in list)
                            foreach (var segment in path)
                            {
                                var start = segment.StartPoint;
                                segment.SetStartCoordinate(ArcShape3.ExtractZ(ref start, 94, 63) + this.Rotation);
                                var end = segment.EndPoint;
                                segment.SetEndCoordinate(ArcShape3.ExtractZ(ref end, 553, 584) + this.Rotation);
                                if (segment.IsStraight) continue;
                                var center = segment.CenterPoint;
                                segment.SetCenterCoordinate(ArcShape3.ExtractZ(ref center, 1018, 923) + this.Rotation);
                            }

                foreach (var list in allPaths)
                    foreach (var path in list)
                    {
                        // After merging, any endpoint below the origin Z is raised to it.
                        path.MergeDegenerate();
                        foreach (var segment in path)
                        {
                            var start = segment.StartPoint;
                            if (ArcShape3.ExtractZ(ref start, 4, 101) < ArcShape3.ExtractZ(ref origin, 282, 379)) segment.SetStartCoordinate(ArcShape3.ExtractZ(ref origin, 941, 972));
                            var end = segment.EndPoint;
                            if (ArcShape3.ExtractZ(ref end, 686, 719) < ArcShape3.ExtractZ(ref origin, 514, 611)) segment.SetEndCoordinate(ArcShape3.ExtractZ(ref origin, 527, 622));
                        }
                    }

                foreach (var list in allPaths)
                    foreach (var path in list)
                        foreach (var segment in path)
                        {
                            this.Depth5 = Math.Min(this.Depth5, segment.StartPoint.Z);
                            this.Depth5 = Math.Min(this.Depth5, segment.EndPoint.Z);
                        }

                g.AddGroups(allPaths);
                // The open path is stored only if it holds segments.
                if (m.Count > 0) g.AddPoint(m);

                // Empty paths are removed; pi-- re-checks the index after RemoveAt shifts the next
                // path into it.
                foreach (var groups in GroupedPaths)
                    for (var gi = 0; gi < groups.Count; gi++)
                    {
                        var paths = groups[gi];
                        for (var pi = 0; pi < paths.Count; pi++)
                            if (paths[pi].Count == 0) paths.RemoveAt(pi--);
                    }

                g.ClearCellData();
            }

            // Both flags are cleared only after every stroke is done, and then a silent refresh is
            // requested.
            isActive = false; IsDirty3 = false;
            Stroke.GetPageManager().RequestSilentRefresh();
        }
    }
}
