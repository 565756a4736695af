/*
 * Holds one pending split record: an id, a level, the source and target ArcSegment and a location,
 * with queued and done flags that start false and are changed by callers.
 */
using Geometry;
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Xml;

namespace Geometry
{
  sealed class PendingSplit
  {
    public int Id;
    public ArcSegment Source;
    public int Level;
    public ArcSegment Target;
    public Point3D Location;
    public bool IsQueued;
    public bool IsDone;
    public PendingSplit(int id, ArcSegment source, int level, ArcSegment target, Point3D location)
    {
      this.Id = id;
      this.Level = level;
      Source = source;
      Target = target;
      Location = location;
      IsQueued = false;
      IsDone = false;
    }

    public override string ToString()
    {
      return String.Format("{0} {1} {2}", Id, Level, Location);
    }

    internal static XmlReader CreateReader(System.IO.TextReader reader, int checkA, int checkB)
    {
      return XmlReader.Create(reader);
    }

    /// <summary>
    /// Point3D is a struct, so the ref parameter is what lets the new Z reach the caller's
    /// variable.
    /// </summary>
    internal static void SetZ(ref Point3D point, double z, int checkA, int checkB)
    {
      point.Z = z;
    }

    internal static void SetWindowTitle(Window window, string title, int checkA, int checkB)
    {
      window.Title = title;
    }
  }
}
