/*
 * Edits shapes on the layout in three ways: cutting editable shapes at a clicked point, building
 * offset contours around the selected path, and merging a set of edges into new outline shapes.
 * SliceAt and ConnectEdges always run inside BeginUpdate/EndUpdate, and ExtractContours does so
 * only when commit is true. ExtractContours keeps anchor, currentLoop, segments, closedLoops and
 * faceGroups between calls. Repeated previews with the same first selected shape and distance
 * therefore reuse the offsets and only re-test the point. ConnectLoops passes the current
 * selection to ConnectEdges.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
  public partial class LayoutState : LayoutBase
  {
    public void SliceAt(Point3D point)
    {
      BeginUpdate();
      List<Shape2> hitShapes = new List<Shape2>();
      foreach (ElementGroup layer in Layers) {
        // Shapes on hidden or locked layers are never cut.
        if (!layer.GetIsVisible() || layer.GetIsLocked()) continue;
        foreach (Shape2 shape in layer) {
          if (!shape.HitTest(point)) continue;
          // The kinds listed below are ignored; any other kind that the point hits becomes a cut
          // candidate.
          switch (shape.Layout()) {
          case ShapeKind.Text:
          case ShapeKind.Image:
          case ShapeKind.Dimension:
          case ShapeKind.Leader:
          case ShapeKind.Group:
          case ShapeKind.Hatch:
          case ShapeKind.Reference:
            break;
          default:
            hitShapes.Add(shape);
            break;
          }
        }
      }
      Point3D cutPoint = point;
      // With two or more hits, the cut moves to the crossing of the first two shapes nearest the
      // clicked point; crossings at distances 3 and 1 pick the one at 1. With one hit or no
      // crossings the raw point is used.
      if (hitShapes.Count > 1) {
        Shape2 first = hitShapes[0];
        Shape2 second = hitShapes[1];
        List<Point3D> crossings = first.GetSnapPoints(second);
        if (crossings.Count > 0) {
          cutPoint = crossings[0];
          for (int i = 1; i < crossings.Count; ++i) {
            if (PointMath.Distance(crossings[i], point) < PointMath.Distance(cutPoint, point)) {
              cutPoint = crossings[i];
            }
          }
        }
      }
      for (int i = 0; i < hitShapes.Count; ++i) {
        Shape2 shape = hitShapes[i];
        List<Shape2> pieces = shape.FindShapesAt(cutPoint, true);
        // An empty result means this shape was not split, so it stays as it is.
        if (pieces.Count <= 0) continue;
        // The pieces take over the original's owning layer, and the original is detached from it.
        ElementGroup owner = shape.Renderer();
        shape.Renderer(null);
        hitShapes.Remove(shape);
        foreach (Shape2 piece in pieces) {
          piece.Renderer(owner);
        }
        // Removing the shape shifts later indices, so the scan restarts at index 0 after ++i.
        // Pieces are never added to hitShapes, so they are not cut again.
        i = -1;
      }
      ClearSelection();
      EndUpdate();
    }

    public List<Shape2> ExtractContours(double distance, Point3D point, bool commit = false)
    {
      List<Shape2> result = new List<Shape2>();
      if (commit) {
        BeginUpdate();
      }
      bool inside = false;
      // Offsets are rebuilt only when the first selected shape differs by reference, no offsetter
      // exists yet, or the distance changed. Selection must hold at least one shape.
      if (!ReferenceEquals(Selection[0], anchor) || currentLoop == null || distance != currentLoop.Offset()) {
        anchor = Selection[0];
        List<List<Shape2>> paths = Shape2.SplitPaths(Selection, true);
        if (paths.Count > 0) {
          List<Shape2> path = paths[0];
          List<List<PathSegment>> groups = ControlFinder.ToSegmentGroups(path);
          segments = Shape2.ExtractPaths(path);
          foreach (PointList outline in segments) {
            // inside becomes true if the point lies in any outline of the path.
            inside |= ClickBinder2.ContainsPoint(outline, point);
          }
          closedLoops = new List<List<PathSegment>>();
          faceGroups = new List<List<PathSegment>>();
          foreach (List<PathSegment> group in groups) {
            currentLoop = new PathOffsetter();
            currentLoop.Segments().AddRange(group);
            currentLoop.BuildOffsets(distance);
            closedLoops.AddRange(currentLoop.OuterOffsets());
            faceGroups.AddRange(currentLoop.InnerOffsets());
          }
        }
      } else {
        foreach (PointList outline in segments) {
          inside |= ClickBinder2.ContainsPoint(outline, point);
        }
      }
      // A point inside picks the outer offsets, otherwise the inner ones.
      List<List<PathSegment>> loops = inside ? closedLoops : faceGroups;
      if (commit) {
        ClearSelection();
        foreach (List<PathSegment> loop in loops) {
          Shape2 polyline = null;
          // Consecutive straight segments collect into one polyline. A circle or arc first flushes
          // the pending polyline, then adds its own shape, so results follow the loop's order.
          foreach (PathSegment segment in loop) {
            if (segment.IsCircle()) {
              if (polyline != null) {
                result.Add(AttachChild(polyline));
              }
              result.Add(AddAnnotationAt(PointMath2.ToPoint3D(segment.Center()), segment.Radius()));
              polyline = null;
            } else if (segment.IsArc()) {
              if (polyline != null) {
                result.Add(AttachChild(polyline));
              }
              result.Add(AddPolygon(PointMath2.ToPoint3D(segment.StartPoint()), PointMath2.ToPoint3D(segment.EndPoint()), PointMath2.ToPoint3D(segment.Center()), segment.IsClockwise()));
              polyline = null;
            } else {
              if (polyline == null) {
                polyline = new PolylineShape(StringDecoder.ResolveString(1296867048), CurrentSettings, true);
                polyline.AddPoint(PointMath2.ToPoint3D(segment.StartPoint()));
              }
              polyline.AddPoint(PointMath2.ToPoint3D(segment.EndPoint()));
            }
          }
          if (polyline != null) {
            result.Add(AttachChild(polyline));
          }
        }
      } else {
        // Preview shapes take the first selected shape's settings and are returned without being
        // added to the layout.
        foreach (List<PathSegment> loop in loops) {
          PolylineShape preview = new PolylineShape(StringDecoder.DecodeString4(877434034), Selection[0].Settings(), true);
          PointList outline = Shape2.BuildPath(loop);
          preview.Points2().AddRange(outline);
          preview.Color(ConvertHelper.CreateColor(725, 670));
          preview.Commit();
          result.Add(preview);
        }
      }
      if (commit) {
        EndUpdate();
      }
      return result;
    }

    public List<Shape2> ConnectLoops()
    {
      return ConnectEdges(Selection);
    }

    public List<Shape2> ConnectEdges(List<Shape2> shapes)
    {
      // The undo state is saved before any shape is removed or created.
      SaveUndoState();
      CancelTool();
      BeginUpdate();
      // Chains are split from a copy, not from the caller's list object.
      List<Shape2> source = new List<Shape2>(shapes);
      List<List<Shape2>> chains = SplitIntoChains(source);
      List<SegmentPath> polygons = CollectPolygons(chains);
      polygons = PolygonClipper.MergeBlocks(polygons);
      List<Shape2> created = FilterCurves(FlattenContours(polygons));
      // Originals are removed only after the new contours have been built.
      foreach (List<Shape2> chain in chains) {
        RemoveShapes(chain);
      }
      foreach (Shape2 shape in created) {
        shape.Color(ActiveLayer().GetColor());
        shape.Commit();
        // A layer stored in the shape's Tag chooses its target layer, otherwise the active layer
        // is used; the Tag is then cleared.
        ElementGroup layer = shape.Tag() as ElementGroup;
        if (layer != null) {
          shape.Renderer(layer);
        } else {
          shape.Renderer(ActiveLayer());
        }
        shape.Tag(null);
      }
      EndUpdate();
      RefreshView();
      NotifyChanged();
      return created;
    }
  }
}
