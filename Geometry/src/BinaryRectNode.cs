/*
 * Stores items by their rectangles in a tree that halves each node's rectangle by width into a
 * left and a right child, so deeper nodes cover narrower strips of the same height. Insert pushes
 * an item down to the deepest half that wholly contains its rectangle, creating children lazily on
 * the way. Query visits only nodes whose bounds meet the query and tests the rectangles kept at
 * each visited node.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
  public class BinaryRectNode<T> : ISpatialIndex<T>
  {
    private Rect bounds;
    private BinaryRectNode<T>[] children;
    private Rect leftBounds;
    private Rect rightBounds;

    /// <summary>
    /// Parallel to itemBounds: index i of both lists describes one stored item.
    /// </summary>
    private List<T> items;
    private List<Rect> itemBounds;

    private int depth;

    public BinaryRectNode(Rect bounds, int depth = 0)
    {
      this.bounds = bounds;
      var halfWidth = bounds.Width / 2.0;
      // Example: bounds (0,0,10,4) give left (0,0,5,4) and right (5,0,5,4); both halves share the
      // line x = 5.
      leftBounds = new Rect(bounds.X, bounds.Y, halfWidth, bounds.Height);
      rightBounds = new Rect(bounds.X + halfWidth, bounds.Y, halfWidth, bounds.Height);
      items = new List<T>();
      itemBounds = new List<Rect>();
      this.depth = depth;
    }

    public void Insert(T item, Rect area)
    {
      // The width test ends subdivision once halving no longer narrows the rectangle, as at width
      // 0, where a zero-width area would otherwise recurse without end. Left is tried first, so an
      // area on the shared edge goes left; an area like (4,1,2,1) spans x = 5, fits neither half
      // and stays here.
      if (leftBounds.Width < bounds.Width && leftBounds.Contains(area))
      {
        EnsureChildren();
        children[0].Insert(item, area);
      }
      else if (rightBounds.Width < bounds.Width && rightBounds.Contains(area))
      {
        EnsureChildren();
        children[1].Insert(item, area);
      }
      else
      {
        items.Add(item);
        itemBounds.Add(area);
      }
    }

    private void EnsureChildren()
    {
      // create children
      if (children == null)
      {
        children = new BinaryRectNode<T>[] { new BinaryRectNode<T>(leftBounds, depth + 1), new BinaryRectNode<T>(rightBounds, depth + 1) };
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
