/*
 * Keeps a list of contours plus a cached float vertex array per contour, and draws those arrays as
 * polylines three units thick through a line renderer. Edits to the contours (adding, removing,
 * transforming or the point callbacks) go through RebuildVertices, which converts the points,
 * swaps the cache under a lock, sets HasMatrix and recomputes the bounds. Update draws nothing
 * until both ready and HasMatrix are true. Copies deep-clone the vertex arrays and convert the
 * contours through MeshExtensions. Saving writes a name string followed by the contours.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using SlimDX;

namespace Geometry
{
  public class SurfaceModel : DrawingItem, IDisposable
  {
    /// <summary>
    /// Holds one array per contour with more than one point, so indexes here can fall out of step
    /// with contours; lock(this) guards it because Update walks it.
    /// </summary>
    private List<Vector3[]> vertexLists;
    private List<Contour> contours;
    /// <summary>
    /// Update draws only when this is true; it is set by SetReady, by loading a property and by
    /// copying.
    /// </summary>
    private bool ready;
    private LineRenderer renderer;
    /// <summary>
    /// Returns the live list, so a caller that edits it must call RebuildVertices to refresh the
    /// drawn lines.
    /// </summary>
    public List<Contour> Points { get { return contours; } }
    public void SetReady(bool value) { ready = value; }
    public SurfaceModel(string name, VertexBufferManager manager, bool attach = true)
      : base(name, manager, attach)
    {
      contours = new List<Contour>();
      Style = ElementKind.GeoRegion;
      // When the label equals a decoded default, it is replaced by a translated prefix, a
      // separator and the next id from ModelBase.
      if (Label == StringDecoder.ResolveString(1017064632))
        Label = string.Concat(Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998817)), StringDecoder.DecodeString4(1467998816), ModelBase.NextId().ToString());
      isRendered = true;
      renderer = manager.Context.CreateLineRenderer();
      renderer.SetThickness(3);
      vertexLists = new List<Vector3[]>();
    }
    public override void Dispose()
    {
      // Clearing HasMatrix first makes any later Update return before it reaches the released
      // renderer.
      ClearPrepared();
      if (renderer != null) { Context.Context.ReleaseLineRenderer(renderer); renderer = null; }
    }
    private void ClearPrepared()
    {
      HasMatrix = false;
    }
    public override VertexBufferManager Document
    {
      get
      {
        return base.Document;
      }
      set
      {
        if (Context != value)
        {
          base.Document = value;
          // A new renderer is made from the new document's context, after the base assignment, so
          // drawing uses that context.
          renderer = Context.Context.CreateLineRenderer();
          renderer.SetThickness(3);
        }
      }
    }
    public void RebuildVertices()
    {
      ClearPrepared();
      List<Vector3[]> rebuilt = new List<Vector3[]>();
      for (int i = 0; i < contours.Count; i++)
      {
        List<Point3D> points = contours[i].ToPoints();
        // A contour with zero or one point gives no segment to draw.
        if (points.Count <= 1)
          continue;
        Vector3[] vertices = new Vector3[points.Count];
        int index = 0;
        foreach (Point3D point in points)
          vertices[index++] = new Vector3((float)point.X, (float)point.Y, -(float)point.Z);
        rebuilt.Add(vertices);
      }
      // The arrays are built outside the lock, so Update is blocked only for the clear and add.
      lock (this)
      {
        vertexLists.Clear();
        vertexLists.AddRange(rebuilt);
      }
      HasMatrix = true;
      // Bounds come from the contours, not the negated vertices.
      Bounds3D = MeshExtensions.ComputeBounds(contours);
    }
    public override bool Finish() { RebuildVertices(); return base.Finish(); }
    protected override Rect3D GetBounds3D()
    {
      // An empty box resets every contour before the bounds are computed again.
      if (Bounds3D.IsEmpty)
      {
        foreach (Contour contour in contours)
          contour.Reset();
        Bounds3D = MeshExtensions.ComputeBounds(contours);
      }
      return Bounds3D;
    }
    public void AddContour(Contour contour)
    {
      // The contour is kept even when it yields no vertex array.
      contours.Add(contour);
      var points = contour.ToPoints();
      if (points.Count <= 1)
        return;
      Vector3[] vertices = new Vector3[points.Count];
      int index = 0;
      foreach (Point3D point in points)
        vertices[index++] = new Vector3((float)point.X, (float)point.Y, -(float)point.Z);
      lock (this)
        vertexLists.Add(vertices);
    }
    public void RemoveContour(int index)
    {
      // The contour itself is removed and the vertices rebuilt, so it does not come back later.
      lock (this)
        contours.RemoveAt(index);
      RebuildVertices();
    }
    protected override object CreateInstance(bool attach)
    {
      // The copy takes a decoded name, the ready flag, cloned vertex arrays and converted
      // contours.
      var copy = new SurfaceModel(StringDecoder.DecodeString6(224054228), Context, attach);
      copy.ready = ready;
      foreach (Vector3[] vertices in vertexLists)
        copy.vertexLists.Add((Vector3[])vertices.Clone());
      copy.contours.AddRange(MeshExtensions.ToAlternateList(contours));
      return copy;
    }
    protected override void CopyExtras(DrawingItem item)
    {
      var source = (SurfaceModel)item;
      this.ready = source.ready;
      // Both lists are replaced in one locked block, so Update never sees new vertices with old
      // contours.
      lock (this)
      {
        this.vertexLists.Clear();
        foreach (Vector3[] vertices in source.vertexLists)
          this.vertexLists.Add((Vector3[])vertices.Clone());
        this.contours.Clear();
        this.contours.AddRange(MeshExtensions.ToAlternateList(source.contours));
      }
      base.CopyExtras(item);
    }
    protected override DrawingItem CreateEmpty() { return new SurfaceModel(StringDecoder.DecodeString4(1467998781), Context, true); }
    public override void Refresh2() { Update(); }
    public override void Update()
    {
      if (!ready || !HasMatrix) return;
      SlimDX.Color4 color = new SlimDX.Color4(ColorConverter.ToArgb(CurrentColor));
      lock (this)
        foreach (Vector3[] vertices in this.vertexLists)
          renderer.Draw(vertices, color);
    }
    protected override bool CanUpdate() { return true; }
    /// <summary>
    /// Every edge is changed in place and the vertices are rebuilt; false is returned in all cases.
    /// </summary>
    protected override bool CanTransform(Matrix3D matrix)
    {
      foreach (Contour contour in contours)
        foreach (ArcEdge edge in contour)
          edge.Transform(matrix);
      RebuildVertices();
      return false;
    }
    protected override void OnPointAdded(Point3D point)
    {
      foreach (Contour contour in contours)
        foreach (ArcEdge edge in contour)
        {
          edge.SetStartX(point.Z + ((point.Z - edge.StartPoint().Z)));
          edge.SetEndX(point.Z + ((point.Z - edge.EndPoint().Z)));
          edge.SetCenterX(point.Z + ((point.Z - edge.Center().Z)));
        }
      RebuildVertices();
    }
    protected override void OnPointMoved(Point3D point)
    {
      foreach (Contour contour in contours)
        foreach (ArcEdge edge in contour)
        {
          // Mirrors X across point.X: with point.X = 5, a start X of 2 becomes 8.
          edge.AssignStart(new Point3D(point.X + ((point.X - edge.StartPoint().X)), edge.StartPoint().Y, edge.StartPoint().Z));
          edge.AssignEnd(new Point3D(point.X + ((point.X - edge.EndPoint().X)), edge.EndPoint().Y, edge.EndPoint().Z));
          edge.AssignCenter(new Point3D(point.X + ((point.X - edge.Center().X)), edge.Center().Y, edge.Center().Z));
        }
      RebuildVertices();
    }
    protected override void OnPointRemoved(Point3D point)
    {
      foreach (Contour contour in contours)
        foreach (ArcEdge edge in contour)
        {
          // Mirrors Y across point.Y: with point.Y = 4, a start Y of 1 becomes 7.
          edge.AssignStart(new Point3D(edge.StartPoint().X, point.Y + ((point.Y - edge.StartPoint().Y)), edge.StartPoint().Z));
          edge.AssignEnd(new Point3D(edge.EndPoint().X, point.Y + ((point.Y - edge.EndPoint().Y)), edge.EndPoint().Z));
          edge.AssignCenter(new Point3D(edge.Center().X, point.Y + ((point.Y - edge.Center().Y)), edge.Center().Z));
        }
      RebuildVertices();
    }
    /// <summary>
    /// One property is exposed, and its value is the number of contours.
    /// </summary>
    public override int GetCount() { return 1; }
    public override string GetName(int index) { return StringDecoder.Decrypt(957506137); }
    public override object GetValue(int index) { return contours.Count; }
    public override bool TryUpdate(int index, object value)
    {
      return base.TryUpdate(index, value);
    }
    protected override void OnLoadProperty(BinaryReader reader, string name, DrawingDocument document)
    {
      // Contours are replaced only for the matching name, but UpdateLayout and ready = true run
      // for every property read.
      if (name != null && name == StringDecoder.DecodeString6(224054257))
      {
        contours = new List<Contour>();
        MeshExtensions.ReadElements(contours, reader);
      }
      UpdateLayout();
      ready = true;
    }
    protected override void OnSave(BinaryWriter writer)
    {
      writer.Write(StringDecoder.DecodeString2(1906432674));
      // MeshExtensions writes the contours after the name string, and ReadElements reads them back
      // on load.
      MeshExtensions.WriteElements(contours, writer);
    }

    internal static byte GetGreen(ref System.Windows.Media.Color color, int key1, int key2)
    {
      return color.G;
    }

    internal static System.Windows.Media.Visual GetHitVisual(System.Windows.Media.HitTestResult result, int key1, int key2)
    {
      // VisualHit is a DependencyObject, so a hit on something that is not a Visual throws
      // InvalidCastException here.
      return (System.Windows.Media.Visual)result.VisualHit;
    }
  }
}
