/*
 * Turns each layer into tool-path groups. For every layer it collects facets from the path
 * segments and puts the raised ones into a 2D tree index. It gathers contour polygons and, when
 * Scale is nonzero, offsets them, then hands them to an OrthogonalRouter to lay out outlines. Each
 * outline is subdivided into points, and every point is passed to TryBuildContour together with
 * the index. The current polygon, start point and progress tick are threaded through those calls
 * by reference. Empty paths are pruned per layer, progress is reported on a time interval, and
 * cancellation is checked for each outline and each point.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry {
    public partial class PathBuilder2 : ShapeElement {
        /// <summary>
        /// Builds outlines for every layer; avoidOverlap is passed straight to the router, and a
        /// zero probe diameter ends the method before any layer is touched.
        /// </summary>
        private void BuildOutlines(bool avoidOverlap) {
            // Environment.TickCount is in milliseconds, so progress notices go out roughly every
            // 100 ms at most.
            int lastTick = Environment.TickCount;
            int progressInterval = 100;
            this.IsHidden2 = true;
            this.Probe.Update(this.Version, 1d);
            if (this.Probe.GetDiameter() == 0d) {
                MultiSelectTreeView.ShowMessage(StringDecoder.DecryptString3(871140117), 468, 464);
                return;
            }
            this.MinDistance = double.MaxValue;
            foreach (SceneModel model in this.Layers) {
                Clock.GetWorkbook().Notify(StringDecoder.DecryptString2(920046935) + Label2 + StringDecoder.DecodeString2(417595605) + DocumentManager.Instance.GetString(StringDecoder.DecodeString2(417595436)));
                model.Visible = false;
                TimerHelper.Delay(250);
                // The per-layer tolerance drives both the curve subdivision and the
                // TryBuildContour calls below.
                double stepTolerance = this.tolerance;
                model.Thickness = this.origin.Z;
                model.Shapes.Clear();
                model.Annotations.Clear();
                model.Annotations.AddRange(this.pathSegments);

                List<Facet> facets = new List<Facet>();
                foreach (PathNode node in this.pathSegments) {
                    // Mode.Both gathers outputs and anchors; Outputs or Anchors gathers only that
                    // kind.
                    if (this.Quality == Mode.Outputs || this.Quality == Mode.Both) {
                        foreach (Layer2 output in node.GetOutputs()) {
                            facets.AddRange(output);
                        }
                    }
                    if (this.Quality == Mode.Anchors || this.Quality == Mode.Both) {
                        foreach (Layer2 anchor in node.GetAnchors()) {
                            facets.AddRange(anchor);
                        }
                    }
                }

                // The layer is skipped when no facets were gathered, for example when Quality selects
                // neither outputs nor anchors, or when the segments yield none.
                if (facets.Count == 0) continue;
                // The bounds start from the first facet, which exists because of the check above,
                // and grow to cover all facets, so every insert fits inside the tree's root
                // rectangle.
                Rect bounds = facets[0].GetBounds2D();
                foreach (Facet facet in facets) {
                    bounds.Union(facet.GetBounds2D());
                }
                BinaryRectNode<Facet> index = new BinaryRectNode<Facet>(bounds, 0);

                foreach (Facet facet in facets) {
                    // Writing the test as a negated comparison also skips facets whose reference Z
                    // is NaN, not just those at or below zero.
                    if (!(facet.GetReference().Z > 0d)) continue;
                    // A facet is indexed if any one vertex reaches origin.Z; with origin.Z = 2 and
                    // vertex Zs of 1, 3 and 1 it is inserted.
                    if (facet.GetVertexA().Z >= this.origin.Z || facet.GetVertexB().Z >= this.origin.Z || facet.GetVertexC().Z >= this.origin.Z) {
                        index.Insert(facet, facet.GetBounds2D());
                    }
                }

                // The pruning loop at the end of the layer walks this.Paths, which is taken from
                // this model here.
                this.Paths = model.PathGroups;
                model.FillColor = Material2;
                model.ClearPending();
                Clock.GetWorkbook().Notify(StringDecoder.DecodeString3(1596659352) + Label2 + StringDecoder.DecryptString(428062736) + DocumentManager.Instance.GetString(StringDecoder.DecryptString(428062737)));
                ControlHelpers.Initialize();
                Polygon2 current = null;

                OrthogonalRouter router = new OrthogonalRouter();

                List<Polygon2> contours = new List<Polygon2>();
                foreach (PathNode node in this.pathSegments) {
                    // The cast to ContourSet relies on this check of GetAnchor.
                    if (node.GetAnchor() != ShapeKind.ContourSet) continue;
                    contours.AddRange(MeshExtensions.ProjectItems(((ContourSet)node).GetViewBounds()));
                }

                foreach (Polygon2 contour in contours) {
                    contour.TransformSegments(0d);
                }

                // A zero Scale passes the contours to the router unchanged; any other value
                // offsets them first.
                if (this.Scale != 0d) {
                    MeshSlicer slicer = new MeshSlicer();
                    MeshExtensions.ApplyFlagToAll(contours, this.IsVisible);
                    // Top-level groups give the outer outlines and their direct children give the
                    // holes; deeper nesting is not read.
                    List<SceneNode> groups = PolygonClipper.WrapGroups(contours);
                    List<Polygon2> holes = new List<Polygon2>();
                    List<Polygon2> outers = new List<Polygon2>();
                    foreach (SceneNode group in groups) {
                        outers.Add(group.GetOutline());
                        foreach (SceneNode child in group.Children) {
                            holes.Add(child.GetOutline());
                        }
                    }
                    // Outers and holes are offset in opposite directions, always by a positive
                    // distance: Scale 0.5 offsets outers right by 0.5 and holes left by 0.5, and
                    // Scale -0.5 does the reverse; every result goes into LeftOutline.
                    foreach (Polygon2 outer in outers) {
                        if (this.Scale < 0d)
                            router.LeftOutline.AddRange(slicer.OffsetLeft(outer, -this.Scale));
                        else
                            router.LeftOutline.AddRange(slicer.OffsetRight(outer, this.Scale));
                    }
                    foreach (Polygon2 hole in holes) {
                        if (this.Scale > 0d)
                            router.LeftOutline.AddRange(slicer.OffsetLeft(hole, this.Scale));
                        else
                            router.LeftOutline.AddRange(slicer.OffsetRight(hole, -this.Scale));
                    }
                }
                else {
                    router.LeftOutline.AddRange(contours);
                }

                // All router options are set before the LayoutRoutes call that uses the probe
                // diameter and Thickness.
                router.SetSnapping(true);
                router.SetAvoidOverlap(avoidOverlap);
                router.SetUseAlternate(this.IsRounded);
                router.SetAllowDetour(this.IsInverted);
                router.SetSpacingPercent(this.cornerRadius);
                router.SetSkipCollisions(this.IsHidden);
                router.SetRepeatLayout(this.IsEnabled2);
                router.SetCompact(this.IsVisible);
                router.LayoutRoutes(0d, this.Probe.GetDiameter(), this.Thickness);

                // ScratchOutline is always used; IsEnabled and RightOutline are added only under
                // IsEnabled2, the same flag that sets repeat layout.
                List<Polygon2> outlines = new List<Polygon2>();
                outlines.AddRange(router.ScratchOutline);
                if (this.IsEnabled2) {
                    outlines.AddRange(router.IsEnabled);
                    outlines.AddRange(router.RightOutline);
                }

                double totalPoints = 0d;
                double donePoints = 0d;
                Clock.GetWorkbook().Notify(StringDecoder.ResolveCachedString(1265197026) + Label2 + StringDecoder.DecodeText(1401822742) + DocumentManager.Instance.GetString(StringDecoder.DecryptString2(920046942)) + StringDecoder.DecryptString(428062730));

                List<List<Point3D>> pointLists = new List<List<Point3D>>();
                foreach (Polygon2 outline in outlines) {
                    List<Point3D> points = outline.ToPoints();
                    points = this.SubdivideCurve(points, stepTolerance);
                    // Empty point lists are dropped here, so points[0] below always exists.
                    if (points.Count > 0) pointLists.Add(points);
                    totalPoints += points.Count;
                }
                ControlHelpers.Initialize();

                foreach (List<Point3D> points in pointLists) {
                    if (ShapeElement.CancelRequested) break;
                    List<List<Polygon2>> pathGroup = model.AddPathGroup();
                    current = model.AddPathItem(current);
                    // start is passed by reference and may be moved by TryBuildContour, while its
                    // Z at call time is passed as a separate argument.
                    Point3D start = points[0];
                    foreach (Point3D point in points) {
                        donePoints++;
                        if (ShapeElement.CancelRequested) break;
                        this.TryBuildContour(point.X, point.Y, index, model, ref start, start.Z, ref current, stepTolerance, ref lastTick, donePoints, totalPoints, progressInterval, true);
                        // Each notice shows the percent done, for example 250 of 1000 points gives
                        // 25.
                        if (Environment.TickCount - lastTick <= progressInterval) continue;
                        Clock.GetWorkbook().Notify(StringDecoder.DecryptString2(920046935) + Label2 + StringDecoder.DecodeString4(978986981) + DocumentManager.Instance.GetString(StringDecoder.DecodeString3(1596659306)) + StringDecoder.ResolveCachedString(1265197037) + (int)(donePoints / totalPoints * 100d) + StringDecoder.DecodeString2(417595610));
                        ControlHelpers.Initialize();
                        lastTick = Environment.TickCount;
                    }

                    // With a positive Resolution, each segment's start and end, and its center
                    // unless it is a line, are set through SetStartX, SetEndX and SetCenterX to
                    // that point's Z plus Resolution.
                    if (this.Resolution > 0d) {
                        foreach (List<Polygon2> paths in pathGroup) {
                            foreach (Polygon2 path in paths) {
                                foreach (ArcSegment segment in path) {
                                    segment.SetStartX(segment.GetStartPoint().Z + this.Resolution);
                                    segment.SetEndX(segment.GetEndPoint().Z + this.Resolution);
                                    if (!segment.IsLine()) {
                                        segment.SetCenterX(segment.GetCenterPoint().Z + this.Resolution);
                                    }
                                }
                            }
                        }
                    }

                    // Only non-empty paths go through ReduceWithTimeBudget.
                    foreach (List<Polygon2> paths in pathGroup) {
                        foreach (Polygon2 path in paths) {
                            if (path.Count > 0) {
                                path.ReduceWithTimeBudget();
                            }
                        }
                    }

                    model.RebuildPathGroups(pathGroup);
                    // The in-progress polygon is added to the model only if it holds any items.
                    if (current.Count > 0) {
                        model.AddPathItem(current);
                    }
                    // Pumping events between outlines lets cancellation requests and progress
                    // notices get through during long layers.
                    DispatcherPump.DoEvents();
                }
                model.ReleaseCellGrid();

                foreach (List<List<Polygon2>> layerPaths in this.Paths) {
                    for (int i = 0; i < layerPaths.Count; i++) {
                        List<Polygon2> paths = layerPaths[i];
                        for (int j = 0; j < paths.Count; j++) {
                            if (paths[j].Count == 0) {
                                // Decrementing j makes the loop recheck the element that shifted
                                // into the removed slot.
                                paths.RemoveAt(j--);
                            }
                        }
                    }
                }
            }
            // Both flags are cleared only after all layers are done.
            this.IsHidden2 = false;
            this.IsClosed2 = false;

            Clock.GetWorkbook().HideAll();
        }
    }
}
