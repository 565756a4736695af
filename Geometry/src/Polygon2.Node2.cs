/*
 * Declares Polygon2's shared Tolerance and the nested Node2 record of flags, position, depth,
 * parent and ArcSegment, whose ToString prints five of these.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
  public partial class Polygon2 : List<ArcSegment>
  {
    /// <summary>
    /// Static and writable, so one change applies to every user.
    /// </summary>
    public static double Tolerance = 0.1;

    public class Node2
    {
      override public string ToString()
      {
        return String.Format("{0} {1} {2} {3} {4}", IsActive, Position, Depth, this.IsEnabled, this.IsLocked);
      }
      public bool IsActive;
      public Point3D Position = new Point3D();
      public int Depth;
      public bool IsEnabled = true;
      public Node2 Parent;
      public ArcSegment Item;
      public bool IsDirty;
      public bool IsLocked;
      public bool IsHidden;
    }
  }
}
