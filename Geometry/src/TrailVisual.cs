/*
 * Draws a trail as a line strip through the stored points, with one more vertex at the current
 * cursor. The constructor and ResetTrail each set up a two-vertex placeholder at the origin. Each
 * Render call with at least one point throws away the current segment, builds and uploads a new
 * one, then sets line-strip topology. BuildLayers turns the same points into a committed polyline
 * shape in the group's color.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;
namespace Geometry
{
  public class TrailVisual : DecoderBase
  {
    public TrailVisual(GeometryManager geometryManager)
      : base(geometryManager)
    {
      // The placeholder means segment already holds a valid allocation before the first Render.
      segment = geometryManager.CreateVertexSegment(2, geometryManager.Device().VertexFormat(), false);
      geometryManager.UploadData(segment, new ColoredVertex[]{ new ColoredVertex(new
      Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(349, 271)), new ColoredVertex(new
      Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(132, 214))});
      isActive = false;
      activeIndex = -1;
    }
    override public List< Point3D > GetPoints()
    {
      return points;
    }
    public override ColorChangedArgs CreateConfig()
    {
      ColorChangedArgs config = new ColorChangedArgs();
      config.Text = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819535));
      config.IsRefresh = true;
      return config;
    }
    protected override void ResetTrail()
    {
      // The old segment is released before it is replaced, so each reset swaps one allocation for
      // another.
      manager.ReleaseSegment(segment);
      segment = manager.CreateVertexSegment(2, manager.Device().VertexFormat(), false);
      manager.UploadData(segment, new ColoredVertex[]{ new ColoredVertex(new
      Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(883, 801)), new ColoredVertex(new
      Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(322, 272))});
    }
    private void UploadTrail(Point3D cursor, System.Windows.Media.Color color)
    {
      ColoredVertex[] vertices;
      manager.ReleaseSegment(segment);
      // The segment has one slot per point plus one for the cursor. With 3 points it holds 4
      // vertices, and the last one follows the cursor.
      segment = manager.CreateVertexSegment(points.Count + 1, manager.Device().VertexFormat(), false);
      vertices = new ColoredVertex[points.Count + 1];
      for(int i = 0; i < points.Count; i++)
        vertices[i] = new ColoredVertex(points[i], color);
      vertices[vertices.Length - 1] = new ColoredVertex(cursor, color);
      manager.UploadData(segment, vertices);
    }
    public override void Render(Point3D cursor, System.Windows.Media.Color color, Shape2
    target)
    {
      // With no points, the segment left by the last upload or reset stays in place.
      if (points.Count == 0)
        return;
      this.UploadTrail(cursor, color);
      // Topology is set on every call because each upload creates a new segment.
      manager.SetTopology(segment, manager.Device().LineStripTopology());
    }
    public override List< Shape2 > BuildLayers(ElementGroup group)
    {
      List< Shape2 > shapes = new List< Shape2 >();
      PolylineShape shape = new PolylineShape(StringDecoder.DecodeString5(1122166639), manager, true);
      shape.Points2().AddRange(points);
      shape.Color(group.GetColor());
      shape.Commit();
      shape.Renderer(group);
      shapes.Add(shape);
      return shapes;
    }

    /// <summary>
    /// The element's rendered width or height, chosen by the keys.
    /// </summary>
    internal static double GetElementSize(System.Windows.FrameworkElement element, int key1, int key2)
    {
      // For example, key1 = 96 and key2 = 4 XOR to 100, which returns the width. Any other result
      // returns the height.
      if ((key1 ^ key2) == 100)
      {
        return element.ActualWidth;
      }
      return element.ActualHeight;
    }

    internal static Point3D TransformPoint(Point3D point, Matrix3D transform, int key1, int key2)
    {
      return transform.Transform(point);
    }
  }
}
