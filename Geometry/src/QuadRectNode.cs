/*
 * Stores items by their rectangles in a quadtree: each node splits its bounds at the centre into
 * four equal quadrants, indexed top-left, top-right, bottom-right, bottom-left, and the children
 * array uses the same order. Insert sends an item to the first quadrant that wholly contains its
 * rectangle, creating all four children together on first need, and otherwise keeps it at the
 * current node. Query descends only into nodes whose bounds meet the query, gathering child
 * results before the node's own matches.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
  public class QuadRectNode<T> : ISpatialIndex<T>
  {
    private Rect bounds;
    private QuadRectNode<T>[] children;
    private Rect topLeft;
    private Rect topRight;
    private Rect bottomRight;
    private Rect bottomLeft;

    private List<T> items;
    private List<Rect> itemBounds;

    private int depth;

    public QuadRectNode(Rect bounds, int depth = 0)
    {
      this.bounds = bounds;
      var halfWidth = bounds.Width / 2.0;
      var halfHeight = bounds.Height / 2.0;
      topLeft = new Rect(bounds.X, bounds.Y, halfWidth, halfHeight);
      topRight = new Rect(bounds.X + halfWidth, bounds.Y, halfWidth, halfHeight);
      // Example: bounds (0,0,8,8) give top-left (0,0,4,4), top-right (4,0,4,4), bottom-right
      // (4,4,4,4) and bottom-left (0,4,4,4); neighbours share their edges.
      bottomRight = new Rect(bounds.X + halfWidth, bounds.Y + halfHeight, halfWidth, halfHeight);
      bottomLeft = new Rect(bounds.X, bounds.Y + halfHeight, halfWidth, halfHeight);
      items = new List<T>();
      itemBounds = new List<Rect>();
      this.depth = depth;
    }

    public void Insert(T item, Rect area)
    {
      // A quadrant equals the node's size only when width and height are both zero (or infinite),
      // which ends subdivision; a zero-width but tall node still splits. Containment includes
      // edges and the first match wins, so the area (4,4,0,0) goes to top-left, while (3,3,2,2)
      // crosses the centre and stays here.
      if (topLeft.Size != bounds.Size && topLeft.Contains(area))
      {
        EnsureChildren();
        children[0].Insert(item, area);
      }
      else if (topRight.Size != bounds.Size && topRight.Contains(area))
      {
        EnsureChildren();
        children[1].Insert(item, area);
      }
      else if (bottomRight.Size != bounds.Size && bottomRight.Contains(area))
      {
        EnsureChildren();
        children[2].Insert(item, area);
      }
      else if (bottomLeft.Size != bounds.Size && bottomLeft.Contains(area))
      {
        EnsureChildren();
        children[3].Insert(item, area);
      }
      else
      {
        items.Add(item);
        itemBounds.Add(area);
      }
    }

    // create children
    private void EnsureChildren()
    {
      // All four children are created at once, so Query can index 0 to 3 whenever the array is
      // non-null.
      if (children == null)
      {
        children = new QuadRectNode<T>[] { new QuadRectNode<T>(topLeft, depth + 1), new QuadRectNode<T>(topRight, depth + 1), new QuadRectNode<T>(bottomRight, depth + 1), new QuadRectNode<T>(bottomLeft, depth + 1) };
      }
    }

    public List<T> Query(Rect area)
    {
      List<T> result = new List<T>();
      if (bounds.Contains(area) || bounds.IntersectsWith(area) || area.Contains(bounds))
      {
        if (children != null)
        {
          result.AddRange(children[0].Query(area));
          result.AddRange(children[1].Query(area));
          result.AddRange(children[2].Query(area));
          result.AddRange(children[3].Query(area));
        }
        for (int i = 0; i < itemBounds.Count; i++)
        {
          Rect itemArea = itemBounds[i];
          if (itemArea.Contains(area) || itemArea.IntersectsWith(area) || area.Contains(itemArea))
          {
            result.Add(items[i]);
          }
        }
      }
      return result;
    }

    public List<T> Query(Point3D point)
    {
      List<T> result = new List<T>();
      if (Point3DExtensions.ContainsPoint(bounds, point))
      {
        if (children != null)
        {
          result.AddRange(children[0].Query(point));
          result.AddRange(children[1].Query(point));
          result.AddRange(children[2].Query(point));
          result.AddRange(children[3].Query(point));
        }
        for (int i = 0; i < itemBounds.Count; i++)
        {
          Rect itemArea = itemBounds[i];
          if (Point3DExtensions.ContainsPoint(itemArea, point))
          {
            result.Add(items[i]);
          }
        }
      }
      return result;
    }

    void ISpatialIndex<T>.Place(T item, Rect bounds) { this.Insert(item, bounds); }

    List<T> ISpatialIndex<T>.FindByRect(Rect area) { return this.Query(area); }

    List<T> ISpatialIndex<T>.FindByPoint(Point3D point) { return this.Query(point); }
  }
}
