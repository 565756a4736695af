/*
 * Splits drawing items into contours of connected edges, orders items into an end-to-end chain,
 * and links closed items by their endpoints. BuildChains turns each item into ArcEdge segments or
 * stroke point lists according to its kind. It feeds them through AppendSegment or AppendPoint,
 * which extend the current contour or start a new one in the shared list. OrderVertices grows a
 * chain from the first item, and Relink updates neighbour references.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
  public partial class DrawingItem : IDisposable, ICloneable, IPathElement
  {
    protected List<Contour> BuildChains(List<DrawingItem> items)
    {
      // The list starts with one empty contour so the first append has a target; contours still
      // empty at the end are removed below.
      Contour contour = new Contour();
      List<Contour> list = new List<Contour>();
      list.Add(contour);
      foreach (DrawingItem item in items)
      {
        ElementKind kind = item.Transform;
        switch (kind)
        {
          case ElementKind.Line:
            contour = AppendSegment(list, contour, new ArcEdge(item.Points[0], item.Points[1], null));
            continue;
          case ElementKind.Arc:
            ArcItem arc = (ArcItem) item;
            contour = AppendSegment(list, contour, new ArcEdge(arc.Points[0], arc.Points[1], arc.Points[2], arc.Mirrored, null));
            continue;
          case ElementKind.Circle:
            CircleShape circle = (CircleShape) item;
            Point3D center = circle.Center;
            double x = CurvePath.ExtractX(ref center, 388, 481);
            double y = ImageLibrary.GetY(ref center, 1021, 938);
            double z = PrintSettings.GetPointZ(ref center, 87, 100);
            // A full circle becomes one edge that passes the point (x + Radius, y, z) as both its
            // first and last point and the centre between them.
            contour = AppendSegment(list, contour, new ArcEdge(x + circle.Radius, y, z, x, y, z, x + circle.Radius, y, z, true, null));
            continue;
          case ElementKind.Spline:
          case ElementKind.Text:
          case ElementKind.Ellipse:
            foreach (PointList stroke in item.GetStrokes())
              contour = AppendPoint(list, contour, stroke);
            continue;
          case ElementKind.Group:
            // A group's contours are appended as separate entries while contour stays unchanged,
            // so the next item continues the chain from before the group.
            list.AddRange(BuildChains(((ItemGroup) item).NeedsRedraw));
            continue;
          case ElementKind.Polyline:
            // Polyline is the only kind that leaves the switch to reach the loop below; unlisted
            // kinds are skipped by default.
            break;
          default:
            continue;
        }
        for (int index = 0; index < item.Points.Count - 1; ++index)
          contour = AppendSegment(list, contour, new ArcEdge(item.Points[index], item.Points[index + 1], null));
        // A closed polyline gets one more edge from its last point back to its first.
        if (((PolylineItem) item).GetIsClosed())
          contour = AppendSegment(list, contour, new ArcEdge(item.Points[item.Points.Count - 1], item.Points[0], null));
      }
      for (int index = 0; index < list.Count; ++index)
      {
        // The index is decremented after RemoveAt so the element that shifts into the freed slot
        // is still checked.
        if (list[index].Count == 0)
          list.RemoveAt(index--);
      }
      return list;
    }

    private List<DrawingItem> OrderVertices(List<DrawingItem> items)
    {
      List<DrawingItem> remaining = new List<DrawingItem>(items);
      List<DrawingItem> ordered = new List<DrawingItem>();
      if (remaining.Count == 0)
        return remaining;
      DrawingItem first = remaining[0];
      remaining.RemoveAt(0);
      ordered.Add(first);
      // A circle, closed polyline, closed spline or ChainSegment at the start is returned alone,
      // with nothing joined to it.
      if (first is CircleShape
          || (first is PolylineItem && ((PolylineItem) first).GetIsClosed())
          || (first is SplineShape && ((SplineShape) first).IsClosed)
          || first is ChainSegment)
        return ordered;
      DrawingItem last = first;
      for (int index = 0; index < remaining.Count; ++index)
      {
        DrawingItem item = remaining[index];
        // The clone's first point is snapped exactly onto the chain end. Setting index to -1
        // restarts the scan at 0, so every remaining item is tested against each new end. Items
        // that never touch the chain are left out of the result.
        if (VectorMath.Distance(item.MinCorner, last.MaxCorner) < Tolerances.Epsilon)
        {
          item = (DrawingItem) item.Clone2();
          item.Points[0] = last.MaxCorner;
          ordered.Add(item);
          last = item;
          remaining.RemoveAt(index);
          index = -1;
        }
        else if (VectorMath.Distance(item.MaxCorner, last.MaxCorner) < Tolerances.Epsilon)
        {
          item = (DrawingItem) item.Clone2();
          item.Flip();
          item.Points[0] = last.MaxCorner;
          ordered.Add(item);
          last = item;
          remaining.RemoveAt(index);
          index = -1;
        }
      }
      return ordered;
    }

    /// <summary>
    /// Returns the contour that received the edge, which callers keep as the current contour; a gap
    /// in the chain starts a new contour and adds it to the list.
    /// </summary>
    private Contour AppendSegment(List<Contour> contours, Contour contour, ArcEdge edge)
    {
      if (contour.Count == 0)
      {
        contour.Add(edge);
        return contour;
      }
      if (PathBuilder2.PointsEqual(contour[contour.Count - 1].EndPoint(), edge.StartPoint(), 60, 64))
      {
        contour.Add(edge);
        return contour;
      }
      Contour next = new Contour();
      next.Add(edge);
      contours.Add(next);
      return next;
    }

    /// <summary>
    /// The whole stroke is converted to edges first; only its first edge's start is compared with
    /// the current contour's end.
    /// </summary>
    private Contour AppendPoint(List<Contour> contours, Contour contour, PointList points)
    {
      Contour next = new Contour();
      next.AddSegments(points, null);
      if (contour.Count == 0)
      {
        contour.AddRange(next);
        return contour;
      }
      if (PathBuilder2.PointsEqual(contour[contour.Count - 1].EndPoint(), next[0].StartPoint(), 114, 14))
      {
        contour.AddRange(next);
        return contour;
      }
      contours.Add(next);
      return next;
    }

    public virtual Point3D TransformPoint(Point3D point)
    {
      return point;
    }

    public virtual void Relink(DrawingItem other)
    {
      if (!this.IsClosed)
        return;
      // Passing the item itself counts as no partner; then links are only cut, for neighbours
      // whose endpoints no longer meet this item's.
      DrawingItem right = other == this ? null : other;
      if (right == null)
      {
        if (this.Parent != null && PathTrace.PointsDiffer(this.Previous.Points.LastPoint(), this.Points.FirstPoint(), 3, 103))
        {
          this.Previous.Next = null;
          this.Previous = null;
        }
        if (this.Next != null && this.Next.Points.FirstPoint() != this.Points.LastPoint())
        {
          this.Next.Previous = null;
          this.Next = null;
        }
        return;
      }
      // An item already linked on both sides is left as it is.
      if (this.Previous != null && this.Next != null)
        return;
      if (!right.IsClosed)
        return;
      // A start-to-start match flips this item and then every item reached through Parent, until
      // the chain ends or returns to this item.
      if (right.Parent == null && PathBuilder2.PointsEqual(this.Points.FirstPoint(), right.Points.FirstPoint(), 531, 623))
      {
        this.Flip();
        right.Parent = this;
        this.Anchor = right;
        for (DrawingItem item = this.Parent; item != null && item != this; item = item.Parent)
          item.Flip();
      }
      else if (right.Anchor == null && PathBuilder2.PointsEqual(this.Points.LastPoint(), right.Points.LastPoint(), 868, 792))
      {
        this.Flip();
        right.Anchor = this;
        this.Parent = right;
        for (DrawingItem item = this.Anchor; item != null && item != this; item = item.Anchor)
          item.Flip();
      }
      // End-to-start matches link the items without any flipping.
      if (right.Next == null && PathBuilder2.PointsEqual(this.Points.FirstPoint(), right.Points.LastPoint(), 268, 368))
      {
        right.Next = this;
        this.Parent = right;
      }
      if (right.Parent == null && PathBuilder2.PointsEqual(this.Points.LastPoint(), right.Points.FirstPoint(), 266, 374))
      {
        right.Parent = this;
        this.Anchor = right;
      }
    }
  }
}
