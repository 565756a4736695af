/*
 * Builds and draws a flat rectangle at the start point's Z height. The rectangle has a faint fill
 * that shows from both sides and an optional line grid. Build frees any earlier meshes, uploads
 * both vertex sets to the host and marks the builder built. Commit draws only when the builder is
 * both built and enabled. Setting Host or Divisions triggers a rebuild, but new start or end
 * points only take effect on the next Build.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
  public class MeshBuilder : System.IDisposable
  {
    VertexBufferManager host;

    ResourceHandle surface, grid;
    Color color;
    Point3D start;
    Point3D end;
    int divisions;
    bool built, enabled;
    double thickness;

    public VertexBufferManager Host
    {
      get
      {
        return host;
      }
      set
      {
        // Replacing the host first frees the meshes on the old host, so handles never outlive the
        // manager that made them. Setting the host to null leaves the builder unbuilt.
        if (host != value)
        {
          Release();
          host = value;
          if (host != null) Build();
        }
      }
    }

    public int Divisions
    {
      set
      {
        divisions = value;
        // This only rebuilds when already built, so setting Divisions before a host exists just
        // stores the value.
        if (built) Build();
      }
    }

    public Point3D StartPoint
    {
      set
      {
        start = value;
      }
    }

    public Point3D EndPoint
    {
      set
      {
        end = value;
      }
    }

    public bool IsEnabled
    {
      set
      {
        enabled = value;
      }
    }

    public double Thickness
    {
      get
      {
        return thickness;
      }
    }

    public MeshBuilder()
    {
      divisions = 10;
      color = MotionBridge.ResolveColor(312, 442);
      enabled = true;
    }

    public void Dispose()
    {
      Release();
    }

    void Release()
    {
      built = false;
      if (host != null)
      {
        host.RemoveMesh(surface); host.RemoveMesh(grid);
      }
    }

    public void Build()
    {
      Release();
      // Every corner uses start.Z, so end.Z has no effect, and Thickness reports that shared
      // height.
      thickness = start.Z;
      // The remaining two corners swap X and Y between start and end, which completes the
      // rectangle.
      var LB = new Point3D(start.X, end.Y, start.Z);
      var RT = new Point3D(end.X, start.Y, start.Z);

      var planeVertices = new ColoredLine[8];
      // The fill has the grid's hue at alpha 32 of 255, so it is mostly transparent.
      var fill = Color.FromArgb(32, color.R, color.G, color.B);
      planeVertices[0] = new ColoredLine(start, new Point3D(0, 0, 1), fill);
      planeVertices[1] = new ColoredLine(RT, new Point3D(0, 0, 1), fill);
      planeVertices[2] = new ColoredLine(LB, new Point3D(0, 0, 1), fill);
      planeVertices[3] = new ColoredLine(end, new Point3D(0, 0, 1), fill);
      // The back face uses the opposite normal and swaps RT and LB, which reverses the winding.
      planeVertices[4] = new ColoredLine(start, new Point3D(0, 0, -1), fill);
      planeVertices[5] = new ColoredLine(LB, new Point3D(0, 0, -1), fill);
      planeVertices[6] = new ColoredLine(RT, new Point3D(0, 0, -1), fill);
      planeVertices[7] = new ColoredLine(end, new Point3D(0, 0, -1), fill);
      surface = host.CreateFanMesh(planeVertices.Length, host.Context().GetVertexFormat(), false);
      host.SetVertexData(surface, planeVertices);

      if (divisions > 0)
      {
        // The array holds eight vertices for the outline plus two lines per division in each
        // direction, so divisions 3 gives 8 + 12 = 20.
        var gridVertices = new ColoredVertex[8 + divisions * 4];
        var N = 0;
        gridVertices[N++] = new ColoredVertex(start, color);
        gridVertices[N++] = new ColoredVertex(LB, color);
        gridVertices[N++] = new ColoredVertex(LB, color);
        gridVertices[N++] = new ColoredVertex(end, color);
        gridVertices[N++] = new ColoredVertex(end, color);
        gridVertices[N++] = new ColoredVertex(RT, color);
        gridVertices[N++] = new ColoredVertex(RT, color);
        gridVertices[N++] = new ColoredVertex(start, color);

        // Dividing by divisions + 1 keeps the lines off the edges: start.X 0, end.X 8 and
        // divisions 3 give H 2, with lines at X 2, 4 and 6.
        double H = (end.X - start.X) / (divisions + 1);
        for (int i = 0; i < divisions; ++i)
        {
          // Offsets step from start.X toward end.X, so the lines fall inside the rectangle in
          // either direction; the same holds for Y below.
          gridVertices[N++] = new ColoredVertex(new Point3D(start.X + (i + 1) * H, start.Y, start.Z), color);
          gridVertices[N++] = new ColoredVertex(new Point3D(start.X + (i + 1) * H, end.Y, start.Z), color);
        }

        double V = (end.Y - start.Y) / (divisions + 1);
        for (int j = 0; j < divisions; ++j)
        {
          gridVertices[N++] = new ColoredVertex(new Point3D(start.X, start.Y + (j + 1) * V, start.Z), color);
          gridVertices[N++] = new ColoredVertex(new Point3D(end.X, start.Y + (j + 1) * V, start.Z), color);
        }
        grid = host.CreatePointMesh(gridVertices.Length, host.Context().GetVertexFormat(), false);
        host.SetVertexData(grid, gridVertices);
      }

      built = true;
    }

    public void Commit()
    {
      if (!enabled) return;
      if (built)
      {
        // The blend mode is restored afterwards so the override does not leak into later drawing.
        var blendMode = host.Context().GetBlendMode();
        host.Context().SetBlendMode(BlendMode.None);
        // Each call draws a strip of two triangles, first from vertex 0 for the front face and
        // then from vertex 4 for the back face.
        host.WriteIndexPair(surface, host.Context().GetTriangleStripType(), 0, 2);
        host.WriteIndexPair(surface, host.Context().GetTriangleStripType(), 4, 2);
        host.Context().SetBlendMode(blendMode);
        if (divisions > 0)
        {
          bool depthEnabled = Host.Context().GetDepthEnabled();
          // Depth testing is off while the grid draws, so neither the fill nor other geometry
          // hides the lines.
          Host.Context().SetDepthEnabled(false);
          host.SetIndexRange(grid, host.Context().GetLineListType());
          Host.Context().SetDepthEnabled(depthEnabled);
        }
      }
    }
  }
}
