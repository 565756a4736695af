/*
 * Draws a single segment between the item's first two points in its current color, using a
 * two-vertex mesh drawn as a line list.
 */
using System;
using System.Windows.Media.Media3D;

namespace Geometry
{
  public class SceneRenderer : DrawingItem
  {
    public SceneRenderer(string Loc, VertexBufferManager manager) : base(Loc, manager, true)
    {
      this.Style = ElementKind.Line;
    }

    public override bool Finish()
    {
      // The previous mesh is freed before its replacement is made.
      this.Context.RemoveMesh(Layers);
      Layers = this.Context.CreatePointMesh(2, this.Context.Context().GetVertexFormat(), false);
      this.Context.SetVertexData(Layers, new[] { new ColoredVertex(Points[0], CurrentColor), new ColoredVertex(Points[1], CurrentColor) });
      return base.Finish();
    }

    protected override Rect3D GetBounds3D()
    {
      // The box runs from the minimum to the maximum on each axis, so (2,5,0) and (-1,1,3) give
      // origin (-1,1,0) and size (3,4,3).
      var LB = Points[0];
      var UR = Points[1];
      return new Rect3D(
        new Point3D(Math.Min(LB.X, UR.X), Math.Min(LB.Y, UR.Y), Math.Min(LB.Z, UR.Z)),
        new Size3D(Math.Abs(LB.X - UR.X), Math.Abs(LB.Y - UR.Y), Math.Abs(LB.Z - UR.Z)));
    }

    protected override void OnUpdated2()
    {
      this.Context.SetIndexRange(Layers, this.Context.Context().GetLineListType());
    }
  }
}
