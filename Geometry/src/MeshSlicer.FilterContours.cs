/*
 * Filters and splits the slicer's planar contours, which are lists of arc segments. FilterContours
 * drops contours whose bounds area is too small, or too large when inverted. It sets the
 * hasSegments field when any contour reaches outside the outline's bounds shrunk by the radius,
 * and only then removes contours that HasIntersection or HasHole flag. SplitContour cuts one
 * segment at a set of points, and the remaining helpers are geometric predicates over segments and
 * points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
  public partial class MeshSlicer
  {
    /// <summary>
    /// Cuts a tagged clone of segment at each split location, keeping the pieces in order. A split
    /// hits only the first piece whose arc range holds its point; points near a piece's end, or
    /// outside every piece, are skipped. Example: splits A then B give [s1, s2], and if B lies in
    /// s2 the result is [s1, s2a, s2b].
    /// </summary>
    private Polygon2 SplitContour(ArcSegment segment, List<PendingSplit> splits)
    {
      Polygon2 local1 = new Polygon2();
      ArcSegment local2 = segment.Clone();
      local2.SetTag(true);
      local2.SetOrdinal(segment.GetOrdinal());
      local1.Add(local2);
      foreach (PendingSplit local3 in splits)
      {
        PendingSplit split = local3;
        for (int index = 0; index < local1.Count; ++index)
        {
          ArcSegment local4 = local1[index];
          if (local4.IsPointInArcRange(split.Location) && !local4.IsNearEndPoint(split.Location))
          {
            Polygon2 parts = local1[index].SplitAtPoint(split.Location);
            // The pieces are inserted after the original before it is removed, so they take its
            // place without disturbing the other pieces' order.
            local1.InsertRange(index + 1, parts);
            local1.RemoveAt(index);
            foreach (ArcSegment local5 in parts)
            {
              local5.SetTag(true);
              // Every piece keeps the source segment's ordinal, so pieces can still be traced to
              // the segment they came from.
              local5.SetOrdinal(segment.GetOrdinal());
            }
            break;
          }
        }
      }
      return local1;
    }

    /// <summary>
    /// Removes entries from contours in place and returns the same list.
    /// </summary>
    private List<Polygon2> FilterContours(List<Polygon2> contours)
    {
      FileLogger.Acknowledge(StringDecoder.DecodeText(1401823100));
      // Caches are reset first so that the ComputeBounds calls below read the current geometry.
      foreach (Polygon2 local in contours)
        local.ResetCache();
      // Area limit is a tenth of a circle of the slicer radius: for radius 2, 0.1·π·4 ≈ 1.257.
      double areaLimit = this.radius * this.radius * Math.PI * 0.1;
      for (int index = 0; index < contours.Count; ++index)
      {
        if (contours[index].Count > 1)
        {
          Rect rect1 = contours[index].ComputeBounds();
          double width = SortKeyComparer.GetRectEdge(ref rect1, 698, 684);
          Rect rect2 = contours[index].ComputeBounds();
          double height = TimelineView.GetRectDimension(ref rect2, 141, 186);
          if (width * height < areaLimit)
            contours.RemoveAt(index--);
        }
      }
      if (this.isInverted)
      {
        Rect rect2 = this.contour.ComputeBounds();
        double width1 = SortKeyComparer.GetRectEdge(ref rect2, 852, 834);
        Rect rect3 = this.contour.ComputeBounds();
        double height1 = TimelineView.GetRectDimension(ref rect3, 104, 95);
        // In inverted mode, contours whose bounds product exceeds 105% of the outline's product
        // are dropped: for an outline of 10 by 20, the limit is 210.
        areaLimit = width1 * height1 * 1.05;
        for (int index = 0; index < contours.Count; ++index)
        {
          if (contours[index].Count > 1)
          {
            Rect rect1 = contours[index].ComputeBounds();
            double width = SortKeyComparer.GetRectEdge(ref rect1, 225, 247);
            Rect rect4 = contours[index].ComputeBounds();
            double height = TimelineView.GetRectDimension(ref rect4, 812, 795);
            if (width * height > areaLimit)
              contours.RemoveAt(index--);
          }
        }
      }
      Rect bounds = this.contour.ComputeBounds();
      // Shrinks the outline bounds by the radius on every side; any contour not inside this
      // rectangle lies near the outline's edge.
      bounds.Inflate(-this.radius, -this.radius);
      // hasSegments is only ever set true here, so once set it stays set and this scan is skipped
      // on later calls.
      if (!this.hasSegments)
      {
        for (int index = 0; index < contours.Count; ++index)
        {
          if (contours[index].Count > 1 && !Route.RectContains(ref bounds, contours[index].ComputeBounds(), 1002, 999))
            this.hasSegments = true;
        }
      }
      FileLogger.Acknowledge(StringDecoder.DecodeString(1390533450));
      if (!this.hasSegments)
        return contours;
      FileLogger.Acknowledge(StringDecoder.DecodeText(1401823101));
      for (int index = 0; index < contours.Count; ++index)
      {
        if (this.HasIntersection(contours[index], this.edgeLookup))
          contours.RemoveAt(index--);
      }
      FileLogger.Acknowledge("Removing open paths");
      for (int index = 0; index < contours.Count; ++index)
      {
        if (this.HasHole(contours[index]))
          contours.RemoveAt(index--);
      }
      return contours;
    }

    /// <summary>
    /// Returns true as soon as an intersection point of some polygon segment with a nearby lookup
    /// segment lies in the quadrant of both segments. The lookup query narrows candidates to those
    /// whose bounds match each segment.
    /// </summary>
    private bool HasIntersection(Polygon2 polygon, QuadRectNode<ArcSegment> lookup)
    {
      foreach (ArcSegment local1 in polygon)
      {
        ArcSegment segment = local1;
        foreach (ArcSegment local2 in lookup.Query(segment.GetBounds()))
        {
          ArcSegment other = local2;
          Point3D[] points = other.IntersectWith(segment);
          if (points.Length > 0)
          {
            Point3D[] point3DArray = points;
            for (int index = 0; index < point3DArray.Length; ++index)
            {
              Point3D point3D = point3DArray[index];
              if (other.IsPointInQuadrant(point3D) && segment.IsPointInQuadrant(point3D))
                return true;
            }
          }
        }
        // Called once per polygon segment that finds no hit; an early return skips the remaining
        // calls.
        this.ThrottleUpdate();
      }
      return false;
    }

    /// <summary>
    /// True if ScanForConflicts reports any segment of the polygon.
    /// </summary>
    private bool HasHole(Polygon2 polygon)
    {
      foreach (ArcSegment segment in polygon)
      {
        if (ScanForConflicts(segment))
          return true;
      }
      return false;
    }

    private bool AreParallel(ArcSegment first, ArcSegment second)
    {
      Point3D point3D1 = first.GetEndPoint();
      double firstEndX = ScriptPanel2.ReadPointX(ref point3D1, 459, 494);
      Point3D point3D2 = first.GetStartPoint();
      double firstDeltaX = firstEndX - ScriptPanel2.ReadPointX(ref point3D2, 348, 377);
      Point3D point3D3 = first.GetEndPoint();
      double firstEndY = PropertyEditorWindow.ReadPointY(ref point3D3, 305, 257);
      Point3D point3D4 = first.GetStartPoint();
      double firstDeltaY = firstEndY - PropertyEditorWindow.ReadPointY(ref point3D4, 476, 492);
      Point3D point3D5 = second.GetEndPoint();
      double secondEndX = ScriptPanel2.ReadPointX(ref point3D5, 56, 29);
      Point3D point3D6 = second.GetStartPoint();
      double secondDeltaX = secondEndX - ScriptPanel2.ReadPointX(ref point3D6, 715, 750);
      Point3D point3D7 = second.GetEndPoint();
      double secondEndY = PropertyEditorWindow.ReadPointY(ref point3D7, 819, 771);
      Point3D point3D8 = second.GetStartPoint();
      double secondStartY = point3D8.Y;
      double secondDeltaY = secondEndY - secondStartY;
      // This is the 2D cross product of the two deltas, tested against BaseCost. For deltas (1,0)
      // and (2,0) it is 0, so the segments count as parallel; for (1,0) and (0,1) it is 1.
      return System.Math.Abs(firstDeltaX * secondDeltaY - secondDeltaX * firstDeltaY) < this.BaseCost;
    }

    private bool IsLeftOf(ArcSegment first, ArcSegment second)
    {
      // Squared distance is compared directly with ParallelTolerance, so the tolerance works in
      // squared units.
      if (Point3DExtensions.DistanceSquared(first.GetEndPoint(), second.GetStartPoint()) < CurveGeometry.ParallelTolerance)
        return true;
      if (Point3DExtensions.DistanceSquared(first.GetStartPoint(), second.GetEndPoint()) < CurveGeometry.ParallelTolerance)
        return true;
      return first.IsPointInArcRange(second.GetStartPoint()) || first.IsPointInArcRange(second.GetEndPoint());
    }

    private bool IsInsideTriangle(Point3D first, Point3D second, Point3D point)
    {
      double spanX = ArcSegment.ApplyTrig(ScriptPanel2.ReadPointX(ref first, 564, 529) - ScriptPanel2.ReadPointX(ref second, 969, 1004), 222, 138);
      double spanY = ArcSegment.ApplyTrig(PropertyEditorWindow.ReadPointY(ref first, 368, 320) - PropertyEditorWindow.ReadPointY(ref second, 908, 956), 696, 748);
      // The test uses only the axis with the larger span and passes if point lies between first
      // and second in either order or is within Tolerance of either end.
      if (spanX > spanY)
      {
        if (ScriptPanel2.ReadPointX(ref first, 280, 317) <= ScriptPanel2.ReadPointX(ref point, 306, 279) && ScriptPanel2.ReadPointX(ref point, 106, 79) <= ScriptPanel2.ReadPointX(ref second, 829, 792))
          return true;
        if (ScriptPanel2.ReadPointX(ref second, 269, 296) <= ScriptPanel2.ReadPointX(ref point, 1000, 973) && ScriptPanel2.ReadPointX(ref point, 641, 676) <= ScriptPanel2.ReadPointX(ref first, 353, 324))
          return true;
        if (ArcSegment.ApplyTrig(ScriptPanel2.ReadPointX(ref first, 832, 869) - ScriptPanel2.ReadPointX(ref point, 393, 428), 134, 210) < CurveGeometry.Tolerance)
          return true;
        return System.Math.Abs(second.X - point.X) < CurveGeometry.Tolerance;
      }
      if (first.Y <= point.Y && point.Y <= second.Y)
        return true;
      if (second.Y <= point.Y && point.Y <= first.Y)
        return true;
      if (System.Math.Abs(first.Y - point.Y) < CurveGeometry.Tolerance)
        return true;
      return System.Math.Abs(second.Y - point.Y) < CurveGeometry.Tolerance;
    }

    /// <summary>
    /// Indexes inner's segments and returns true when any segment of outer intersects one of them.
    /// </summary>
    public bool ContainsContour(Polygon2 outer, Polygon2 inner) => this.HasIntersection(outer, this.BuildPointIndex(inner));

    internal static void WriteDouble(BinaryWriter writer, double value, int key1, int key2)
    {
      writer.Write(value);
    }

    internal static string GetEncodingName(Encoding encoding, int key1, int key2)
    {
      return encoding.BodyName;
    }

    internal static int CountElements(UIElementCollection elements, int key1, int key2)
    {
      return elements.Count;
    }

    internal static Result PopMatrix(MatrixStack stack, int key1, int key2)
    {
      return stack.Pop();
    }
  }
}
