/*
 * For each panel, builds toolpath contours by sampling offset outlines and probing them against
 * mesh facets. BuildContours first collects facets from the slices into a spatial index and
 * gathers the outlines of ContourSet slices, optionally offsetting them by OffsetX. It then has
 * primaryLabel process those outlines and flattens the result into point lists at Pitch spacing.
 * Each point is tested against nearby facets with the Source collider, and hits become chained
 * segments in the panel's path groups. The groups are then adjusted by Gap, merged, levelled,
 * clamped to origin.Z and filtered, with progress reported through the workbook.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry {
    public partial class BranchGenerator : ShapeElement {
        private void BuildContours() {
            int lastTick = Environment.TickCount;
            int interval = 100;
            IsSuspended = true;
            // The diameter read after Configure decides whether any work is done; with zero the
            // method shows a message and leaves.
            Source.Configure(Source.GetDiameter(), 1d);
            if (Source.GetDiameter() == 0d) {
                MessageBox.Show(StringDecoder.DecodeString3(1596659305));
                return;
            }
            double diameter = Source.GetDiameter();

            foreach (SceneModel panel in Panels) {
                Clock.GetWorkbook().Notify(string.Concat(StringDecoder.DecodeText(1401822840), Label2, StringDecoder.ResolveCachedString(1265197038), DocumentManager.Catalog.GetString(StringDecoder.ResolveCachedString(1265197039))));
                TimerHelper.Delay(250);
                panel.ClearPending();
                double pitch = this.Pitch;
                // Each panel is reset before use: thickness comes from origin.Z, old shapes and
                // annotations go, and the slices become its annotations.
                panel.Thickness = origin.Z;
                panel.Shapes.Clear();
                panel.Annotations.Clear();
                panel.Annotations.AddRange(this.Slices);

                List<Facet> facets = new List<Facet>();
                foreach (PathNode slice in this.Slices) {
                    // The anchor mode picks which facet layers are collected: outputs, anchors, or
                    // both.
                    if (anchor == Mode.Outputs || anchor == Mode.Both) {
                        foreach (Layer2 layer in slice.GetOutputs())
                            facets.AddRange(layer);
                    }
                    if (anchor == Mode.Anchors || anchor == Mode.Both) {
                        foreach (Layer2 layer in slice.GetAnchors())
                            facets.AddRange(layer);
                    }
                }

                if (facets.Count == 0)
                    continue;
                // The Count check above guarantees facets[0] exists, so the bounds can be seeded
                // from it and grown over every facet.
                Rect bounds = facets[0].GetBounds2D();
                foreach (Facet facet in facets)
                    bounds.Union(facet.GetBounds2D());

                QuadRectNode<Facet> index = new QuadRectNode<Facet>(bounds, 0);
                foreach (Facet facet in facets) {
                    // The index covers the bounds of all facets, but a facet is inserted only if
                    // its reference Z is positive and at least one vertex is at or above origin.Z.
                    if (facet.GetReference().Z > 0d
                        && (facet.GetVertexA().Z >= origin.Z || facet.GetVertexB().Z >= origin.Z || facet.GetVertexC().Z >= origin.Z))
                        index.Insert(facet, facet.GetBounds2D());
                }

                // contourGroups keeps the panel's PathGroups so empty polygons can be pruned from
                // them after each point list.
                contourGroups = panel.PathGroups;
                panel.FillColor = Material2;
                panel.ClearPending();
                Clock.GetWorkbook().Notify(string.Concat(StringDecoder.DecodeString(1390533164), Label2, StringDecoder.DecodeString4(978986981), DocumentManager.Catalog.GetString(StringDecoder.DecodeString4(978986980))));

                Polygon2 path = null;
                Point3D previous = default(Point3D);

                List<Polygon2> outlines = new List<Polygon2>();
                foreach (PathNode slice in this.Slices) {
                    // Only slices whose anchor is ContourSet contribute outlines, projected from
                    // their view bounds.
                    if (slice.GetAnchor() == ShapeKind.ContourSet)
                        outlines.AddRange(MeshExtensions.ProjectItems(((ContourSet)slice).GetViewBounds()));
                }
                foreach (Polygon2 outline in outlines)
                    outline.TransformSegments(0d);

                // Nodes from WrapGroups are outer outlines and their children are inner ones, and
                // the two are offset in opposite directions. With OffsetX = 2, outer polygons go
                // through OffsetRight(2) and inner ones through OffsetLeft(2). With OffsetX = -2
                // the sides swap, and the distance passed is still 2.
                if (this.OffsetX != 0d) {
                    MeshExtensions.ApplyFlagToAll(outlines, isVisible);
                    List<SceneNode> nodes = PolygonClipper.WrapGroups(outlines);
                    List<Polygon2> inner = new List<Polygon2>();
                    List<Polygon2> outer = new List<Polygon2>();
                    foreach (SceneNode node in nodes) {
                        outer.Add(node.ToPolygon());
                        foreach (SceneNode child in node.Children)
                            inner.Add(child.ToPolygon());
                    }
                    outlines.Clear();
                    MeshSlicer slicer = new MeshSlicer();
                    foreach (Polygon2 polygon in outer) {
                        if (this.OffsetX < 0d)
                            outlines.AddRange(slicer.OffsetLeft(polygon, -this.OffsetX));
                        else
                            outlines.AddRange(slicer.OffsetRight(polygon, this.OffsetX));
                    }
                    foreach (Polygon2 polygon in inner) {
                        if (this.OffsetX > 0d)
                            outlines.AddRange(slicer.OffsetLeft(polygon, this.OffsetX));
                        else
                            outlines.AddRange(slicer.OffsetRight(polygon, -this.OffsetX));
                    }
                }

                MeshExtensions.ApplyFlagToAll(outlines, isVisible);
                primaryLabel.BeginProcessing(outlines, 0d, PreviousOffset, true);
                // Polls until primaryLabel reports it is no longer enabled, calling Refresh on it
                // whenever the shared cancel flag is set.
                while (primaryLabel.IsEnabled) {
                    ControlHelpers.Initialize();
                    if (ShapeElement.IsCancelled)
                        primaryLabel.Refresh();
                }

                List<Polygon2> contours = Transform(primaryLabel.RightOutline);
                double totalPoints = 0d;
                double donePoints = 0d;
                Clock.GetWorkbook().Notify(string.Concat(StringDecoder.DecryptString2(920046935), Label2, StringDecoder.DecodeString4(978986981), DocumentManager.Catalog.GetString(StringDecoder.DecodeString3(1596659306)), StringDecoder.ResolveCachedString(1265197036)));

                List<List<Point3D>> pointLists = new List<List<Point3D>>();
                foreach (Polygon2 contour in contours) {
                    List<Point3D> points = contour.ToPoints();
                    // Points are resampled at the pitch captured at the start of this panel.
                    // totalPoints counts the flattened points so progress can be reported as a
                    // share of them.
                    points = this.FlattenCurve(points, pitch);
                    if (points.Count > 0)
                        pointLists.Add(points);
                    totalPoints += points.Count;
                }

                foreach (List<Point3D> points in pointLists) {
                    if (ShapeElement.IsCancelled)
                        break;

                    List<List<Polygon2>> groups = panel.AddPathGroup();
                    // AddPathItem returns the path that the following hits are appended to; it is
                    // called again whenever a miss breaks a run.
                    path = panel.AddPathItem(path);

                    foreach (Point3D point in points) {
                        donePoints++;
                        if (ShapeElement.IsCancelled)
                            break;

                        double px = point.X;
                        double py = point.Y;
                        bool hit = false;
                        SpatialBounds probe = new SpatialBounds(px, py, origin.Z);
                        // The query window is a square of side GetDiameter centred on the point,
                        // so every facet the tool could touch is tested. probe is passed by ref,
                        // and the point used below is read back from it after all tests.
                        Rect area = new Rect(px - Source.GetRadius(), py - Source.GetRadius(), Source.GetDiameter(), Source.GetDiameter());
                        foreach (Facet facet in index.Query(area)) {
                            if (Source.GetCollider().Intersects(ref probe, facet))
                                hit = true;
                        }

                        // Progress is sent at most once per 100 ms interval. The totalPoints check
                        // keeps the division defined; for example, 50 of 200 points reports 25.
                        if (Environment.TickCount - lastTick > interval && totalPoints > 0d) {
                            Clock.GetWorkbook().Notify(string.Concat(new object[] {
                                StringDecoder.DecryptString2(920046935),
                                Label2,
                                StringDecoder.DecodeString4(978986981),
                                DocumentManager.Catalog.GetString(StringDecoder.DecodeString3(1596659306)),
                                StringDecoder.ResolveCachedString(1265197037),
                                (int)(donePoints / totalPoints * 100d),
                                StringDecoder.DecodeString2(417595610)
                            }));
                            ControlHelpers.Initialize();
                            lastTick = Environment.TickCount;
                        }

                        Point3D current = Point3DExtensions.VectorToPoint(probe.GetVector());
                        // With isHidden set, a miss still yields a point at origin.Z instead of
                        // breaking the path.
                        if (!hit && isHidden) {
                            current = new Point3D(px, py, origin.Z);
                            hit = true;
                        }

                        if (hit) {
                            // The first hit of a path becomes a zero-length segment from current
                            // to current. Later hits join the previous point to the current one.
                            if (path.Count != 0)
                                path.Add(new ArcSegment(previous, current, null));
                            else
                                path.Add(new ArcSegment(current, current, null));
                            previous = current;
                        }
                        else if (path.Count > 0) {
                            path = panel.AddPathItem(path);
                        }
                    }

                    if (this.Gap > 0d) {
                        foreach (List<Polygon2> group in groups) {
                            foreach (Polygon2 polygon in group) {
                                foreach (ArcSegment segment in polygon) {
                                    // With a positive Gap, every segment in the new groups gets
                                    // its start, end and, for non-lines, centre passed to the
                                    // Set…X calls as that point's Z plus Gap.
                                    segment.SetStartX(segment.GetStartPoint().Z + this.Gap);
                                    segment.SetEndX(segment.GetEndPoint().Z + this.Gap);
                                    if (!segment.IsLine())
                                        segment.SetCenterX(segment.GetCenterPoint().Z + this.Gap);
                                }
                            }
                        }
                    }

                    foreach (List<Polygon2> group in groups) {
                        foreach (Polygon2 polygon in group) {
                            for (int i = 0; i < polygon.Count - 1; i++) {
                                Point3D start = polygon[i].GetStartPoint();
                                Point3D end = polygon[i].GetEndPoint();
                                Point3D nextEnd = polygon[i + 1].GetEndPoint();
                                if (start.Z != end.Z || end.Z != nextEnd.Z)
                                    continue;
                                // Two consecutive segments at one Z that share X or Y along all
                                // three points are merged. For example, (0,0)-(1,0) and
                                // (1,0)-(2,0) become (0,0)-(2,0); the i-- makes the merged segment
                                // be compared with its new neighbour.
                                if ((start.X == end.X && start.X == nextEnd.X) || (start.Y == end.Y && start.Y == nextEnd.Y)) {
                                    polygon[i].SetEndPoint(nextEnd);
                                    polygon.RemoveAt(i + 1);
                                    i--;
                                }
                            }
                        }

                        if (!isClosed)
                            continue;

                        foreach (Polygon2 polygon in group) {
                            if (polygon.Count <= 0)
                                continue;

                            // When closed paths are wanted, runs of segments at the same end Z are
                            // summed by angular extent. When Z changes, a run shorter than the
                            // tool diameter is moved to the last accepted level. With a diameter
                            // of 6, a run of length 4 at Z 2 after a level of 0 is set to 0, while
                            // a run of length 8 makes its Z the new level.
                            int runStart = 0;
                            double runLength = polygon[0].GetAngularExtent();
                            double runZ = polygon[0].GetEndPoint().Z;
                            double levelZ = polygon[0].GetEndPoint().Z;
                            for (int i = 1; i < polygon.Count - 3; i++) {
                                if (polygon[i].GetEndPoint().Z == runZ) {
                                    runLength += polygon[i].GetAngularExtent();
                                    continue;
                                }
                                if (runLength < diameter) {
                                    for (int j = runStart; j < i; j++) {
                                        polygon[j].SetStartX(levelZ);
                                        polygon[j].SetEndX(levelZ);
                                    }
                                }
                                else {
                                    levelZ = runZ;
                                }
                                runLength = polygon[i].GetAngularExtent();
                                runStart = i;
                                runZ = polygon[i].GetEndPoint().Z;
                            }
                        }
                    }

                    foreach (List<Polygon2> group in groups) {
                        foreach (Polygon2 polygon in group) {
                            if (polygon.Count <= 0)
                                continue;
                            polygon.ReduceWithTimeBudget();
                            foreach (ArcSegment segment in polygon) {
                                // After each polygon is reduced, any endpoint Z below origin.Z is
                                // passed origin.Z, so no segment goes below the base.
                                if (segment.GetStartPoint().Z < origin.Z)
                                    segment.SetStartX(origin.Z);
                                if (segment.GetEndPoint().Z < origin.Z)
                                    segment.SetEndX(origin.Z);
                            }
                        }
                    }

                    for (int groupIndex = 0; groupIndex < groups.Count; groupIndex++) {
                        for (int i = 0; i < groups[groupIndex].Count; i++) {
                            // A polygon is dropped if it has fewer than two segments or if its
                            // first start and last end are farther apart than
                            // CurveGeometry.Tolerance; the i-- keeps the index on the next
                            // element.
                            if (groups[groupIndex][i].Count < 2)
                                groups[groupIndex].RemoveAt(i--);
                            else if (Point3DExtensions.Distance3D(groups[groupIndex][i].First().GetStartPoint(), groups[groupIndex][i].Last().GetEndPoint()) > CurveGeometry.Tolerance)
                                groups[groupIndex].RemoveAt(i--);
                        }
                    }

                    panel.RebuildPathGroups(groups);
                    // A path still holding segments after the last point is added to the panel as
                    // well.
                    if (path.Count > 0)
                        panel.AddPathItem(path);

                    foreach (List<List<Polygon2>> contourGroup in contourGroups) {
                        for (int i = 0; i < contourGroup.Count; i++) {
                            List<Polygon2> list = contourGroup[i];
                            for (int j = 0; j < list.Count; j++) {
                                if (list[j].Count == 0)
                                    list.RemoveAt(j--);
                            }
                        }
                    }
                }

                // The cell grid is released once per panel, after all of its point lists.
                panel.ReleaseCellGrid();
            }

            // Once every panel is done, suspension and the refresh request are cleared and the
            // workbook's notices are hidden.
            IsSuspended = false;
            NeedsRefresh = false;
            Clock.GetWorkbook().HideAll();
        }
    }
}
