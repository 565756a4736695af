/*
 * Event data that carries either one path node with its layer and a retention flag, or a list of
 * path nodes. It also holds two thin wrappers that read an XmlReader's current value and seek a
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Geometry
{
  public class ShapeEventArgs : EventArgs
  {
    public bool IsRetained;
    private PathNode shape;
    public PathNode GetShape() { return shape; }
    public void SetShape(PathNode shape) 
    {
      this.shape = shape;
    }
    private Layer3 context;
    public Layer3 GetContext() { return context; }
    public void SetContext(Layer3 context)
    {
      this.context = context;
    }
    private List<PathNode> shapes;
    public List<PathNode> GetShapes() { return shapes; }
    public void SetShapes(List<PathNode> shapes)
    {
      this.shapes = shapes;
    }
    /// <summary>
    /// Leaves the shapes list null, so only the single-shape accessors return data.
    /// </summary>
    public ShapeEventArgs(Layer3 context, PathNode shape, bool isRetained = false)
    {
      this.SetShape(shape);
      this.SetContext(context);
      this.IsRetained = isRetained;
    }
    /// <summary>
    /// Leaves shape and context null and IsRetained false, so handlers must check which form they
    /// received.
    /// </summary>
    public ShapeEventArgs(List<PathNode> shapes) 
    {
      SetShapes(shapes);
    }
    internal static string ReadXmlValue(XmlReader reader, int key1, int key2)
    {
      return reader.Value;
    }
    internal static long SeekStream(Stream stream, long offset, SeekOrigin origin, int key1, int key2)
    {
      return stream.Seek(offset, origin);
    }
  }
}
