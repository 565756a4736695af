/*
 * Interactive ellipse tool: clicks are collected until pointCount is reached, and each cursor move
 * previews the ellipse and its axis guides in GPU line meshes. In Center mode the first click is
 * the center and the second ends the major semi-axis. In Diameter mode the first two clicks are
 * the ends of the major axis. A third click sets the minor diameter, and SplitStroke turns the
 * final center, diameters and angle into one arc shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Globalization;

namespace Geometry
{
  public class ShapeSketch : PathRendererBase
  {
    Phase mode;

    /// <summary>
    /// Sampled, rotated ellipse points; stays empty until a third point makes both diameters known.
    /// </summary>
    Polyline3D outline;

    /// <summary>
    /// Full minor-axis length, twice the third point's distance from the major semi-axis.
    /// </summary>
    double minorDiameter = 0;

    double diameter = 0;

    /// <summary>
    /// Negated bearing from the center to the second point; the guide offsets negate it again.
    /// </summary>
    double angle = 0;

    BufferSlice guideMesh;

    /// <summary>
    /// Starts false and becomes true only through SetMode.
    /// </summary>
    bool showGuides = false;

    /// <summary>
    /// Both modes need three clicks and show guides; any other Phase value only stores the mode and
    /// leaves pointCount and showGuides unchanged.
    /// </summary>
    public void SetMode(Phase mode)
    {
      this.mode = mode;
      if (this.mode == Phase.Center)
      {
        this.pointCount = 3;
        this.showGuides = true;
        return;
      }
      if (this.mode == Phase.Diameter)
      {
        this.pointCount = 3;
        this.showGuides = true;
        return;
      }
    }


    /// <summary>
    /// Axis endpoints, recomputed on each preview and drawn as guide lines.
    /// </summary>
    Point3D center, minorStart, minorEnd, majorStart, majorEnd;

    /// <summary>
    /// Uploads placeholder vertices at the origin so both buffers exist before the first preview;
    /// pointCount stays 2 until SetMode raises it to 3.
    /// </summary>
    public ShapeSketch(BufferManager manager)
      : base(manager)
    {
      outline = new Polyline3D();
      options = manager.AllocateMesh(2, manager.Device2().VertexFormat(), true);
      manager.UploadData(options, new ColoredVertex[] {
        new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(132, 183)),
        new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(312, 267))
      });
      guideMesh = manager.AllocateMesh(3, manager.Device2().VertexFormat(), true);
      manager.UploadData(guideMesh, new ColoredVertex[] {
        new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(319, 268)),
        new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(785, 802)),
        new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(488, 475))
      });
      isSealed = false;
      this.mode = Phase.Center;
      pointCount = 2;
    }
    public override void AddPoint(System.Windows.Media.Media3D.Point3D point, PathNode node)
    {
      base.AddPoint(point, node);
      // Marks the sketch finished on the click that reaches pointCount, for example the third
      // click after SetMode.
      if (points.Count == pointCount) isFinished = true;
    }
    /// <summary>
    /// Replaces both meshes with two origin vertices so a new sketch shows nothing left over from
    /// the last one.
    /// </summary>
    protected override void ResetPointCount()
    {
      context.ReleaseMesh(options);
      options = context.AllocateMesh(2, context.Device2().VertexFormat(), true);
      context.UploadData(options, new ColoredVertex[] {
        new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(970, 1017)),
        new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(244, 199))
      });
      context.ReleaseMesh(guideMesh);
      guideMesh = context.AllocateMesh(2, context.Device2().VertexFormat(), true);
      context.UploadData(guideMesh, new ColoredVertex[] {
        new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(21, 38)),
        new ColoredVertex(new Point3D(0, 0, 0), Colors.Black)
      });
    }
    /// <summary>
    /// Temporarily appends the cursor point so the mode update treats it as the next click,
    /// rebuilds the meshes, then removes it; nothing happens before the first click.
    /// </summary>
    void UpdatePreview(Point3D point, Color color)
    {
      if (points.Count <= 0)
      {
        return;
      }
      outline.Clear();
      points.Add(point);
      switch (this.mode)
      {
        case Phase.Center:
          this.UpdateFromCenter();
          break;
        case Phase.Diameter:
          this.UpdateFromDiameter();
          break;
      }
      // With only two points the outline stays empty, so the previous mesh is kept.
      if((outline.Count > 1))
      {
        context.ReleaseMesh(options);
        options = context.AllocateMesh(outline.Count, context.Device2().VertexFormat(), true);

        ColoredVertex[] vertices = new ColoredVertex[outline.Count];
        for(int i = 0;(i < outline.Count);i = (i + 1))
        {
          vertices[i] = new ColoredVertex(outline[i], color);
        }

        context.UploadData(options, vertices);
      }
      if(showGuides)
      {
        // Counts include the cursor point: two means only the major axis is known, and three adds
        // the minor axis as a second line-list segment.
        if(points.Count == 2)
        {
          context.ReleaseMesh(guideMesh);
          guideMesh = context.AllocateMesh(2, context.Device2().VertexFormat(), true);
          context.UploadData(this.guideMesh, new ColoredVertex[] {
            new ColoredVertex(this.majorStart, PathNode.MidColor),
            new ColoredVertex(this.majorEnd, PathNode.MidColor)
          });
        }
        if (points.Count == 3)
        {
          context.ReleaseMesh(guideMesh);
          guideMesh = context.AllocateMesh(4, context.Device2().VertexFormat(), true);
          context.UploadData(guideMesh, new ColoredVertex[] {
            new ColoredVertex(this.minorStart, PathNode.MidColor),
            new ColoredVertex(this.minorEnd, PathNode.MidColor),
            new ColoredVertex(this.majorStart, PathNode.MidColor),
            new ColoredVertex(this.majorEnd, PathNode.MidColor)
          });
        }
      }
      // Drops the cursor point so it never counts toward pointCount or isFinished.
      points.RemoveAt(points.Count - 1);
      GCodeWriter.Refresh(904, 1002);
    }
    public override void AddColoredPoint(System.Windows.Media.Media3D.Point3D point, System.Windows.Media.Color color, PathNode node)
    {
      if(!(points.Count == 0))
      {
        this.UpdatePreview(point, color);
        if(outline.Count > 0)
        {
          // The outline is drawn as a connected strip, while the guide vertices are paired into
          // separate lines.
          context.SetIndexData(options, context.Device2().LineStripMode());
        }
        if(showGuides && points.Count > 0)
        {
          context.SetIndexData(guideMesh, context.Device2().LineListMode());
        }
      }
    }
    /// <summary>
    /// The minor diameter goes to RadiusX and the full diameter to RadiusY; the layer supplies the
    /// fill color and host canvas, while the tool's own context builds the shape.
    /// </summary>
    public override List<PathNode> SplitStroke(Layer3 layer)
    {
      List<PathNode> result = new List<PathNode>();
      ArcShape2 shape = new ArcShape2(StringDecoder.ResolveCachedString(1265196957), context, true);
      shape.GetPointSet().Add(center);
      shape.RadiusX = minorDiameter;
      shape.RadiusY = diameter;
      shape.SetAngle(angle);
      shape.SetFillColor(layer.FillColor);
      shape.Finish();
      shape.ApplyHostCanvas(layer);
      result.Add(shape);
      return result;
    }
    void BuildOutline()
    {
      outline.Clear();
      // Both diameters must be positive, so a third point lying on the major axis (distance 0)
      // leaves the outline empty.
      if (minorDiameter > 0)
      {
        if ((this.diameter > 0))
        {
          double radiusX = this.diameter / 2;
          double radiusY = minorDiameter / 2;
          // The sampling step scales with the shared scale: at scale 1 the step is 0.2 and t runs
          // from 2π down to about 0.083, giving 32 samples plus the closing point.
          double step = PathNode.GetSharedScale() * 0.2;
          double t = (2 * Math.PI);
          while (true)
          {
            Point3D point = new Point3D(
                center.X + (radiusX * SlopeLine.Cosine(t, 312, 323)),
                center.Y + (radiusY * ArcSegment.ApplyTrig(t, 36, 113)),
                0);
            // Rotates each sample about the center by the axis angle.
            outline.Add(Point3DExtensions.OffsetAlongRay(center, this.angle, point));
            t = (t - step);
            if ((t < 0))
            {
              break;
            }
          }
          // Repeats the first sample to close the line strip.
          outline.Add(outline.First());
          // The 90, 180 and 270 offsets place the four axis ends around the center at half of each
          // diameter.
          majorStart = Point3DExtensions.OffsetByPolar(center, -this.angle, (this.diameter / 2));
          minorStart = Point3DExtensions.OffsetByPolar(center, -this.angle + 90, (minorDiameter / 2));
          majorEnd = Point3DExtensions.OffsetByPolar(center, -this.angle + 180, (this.diameter / 2));
          minorEnd = Point3DExtensions.OffsetByPolar(center, -this.angle + 270, (minorDiameter / 2));
        }
      }
    }
    void UpdateFromCenter()
    {
      if((points.Count >= 2))
      {
        center = points[0];
        // The second point ends the semi-axis, so its distance is doubled: center (0,0) and point
        // (3,4) give a diameter of 10.
        angle = -Point3DExtensions.Bearing(center, points[1]);
        diameter = Point3DExtensions.Distance3D(center, points[1]) * 2;
        majorStart = Point3DExtensions.OffsetByPolar(center, -this.angle, (this.diameter / 2));
        majorEnd = Point3DExtensions.OffsetByPolar(center, -this.angle + 180, (this.diameter / 2));
        if (points.Count == 3)
        {
          minorDiameter = ArcGeometry.PointToSegmentDistance(points[2].X, points[2].Y, center.X, center.Y, points[1].X, points[1].Y) * 2;
          this.BuildOutline();
        }
      }
    }
    void UpdateFromDiameter()
    {
      if((points.Count >= 2))
      {
        // The first two points span the whole major axis: (0,0) and (10,0) give center (5,0) and a
        // diameter of 10.
        center = Point3DExtensions.Midpoint(points[0], points[1]);
        angle = -Point3DExtensions.Bearing(center, points[1]);
        diameter = Point3DExtensions.Distance3D(center, points[1]) * 2;
        majorStart = Point3DExtensions.OffsetByPolar(center, -this.angle, (this.diameter / 2));
        majorEnd = Point3DExtensions.OffsetByPolar(center, -this.angle + 180, (this.diameter / 2));
        if(points.Count == 3)
        {
          minorDiameter = ArcGeometry.PointToSegmentDistance(points[2].X, points[2].Y, center.X, center.Y, points[1].X, points[1].Y) * 2;
          this.BuildOutline();
        }
      }
    }
    internal static void ApplyCulture(CultureInfo culture, int key1, int key2)
    {
      // Sets the culture for the Windows Forms application, not for the current thread alone.
      System.Windows.Forms.Application.CurrentCulture = culture;
    }
    internal static bool IsRectEmpty(ref Rect rect, int key1, int key2)
    {
      return rect.IsEmpty;
    }
    internal static double GetTextDimension(FormattedText text, int key1, int key2)
    {
      // Returns Width only when key1 XOR key2 equals 3, for example 1 and 2; every other pair
      // returns Height.
      if ((key2 ^ key1) == 3)
      {
        return text.Width;
      }
      return text.Height;
    }
    internal static void AddGotFocusHandler(UIElement element, RoutedEventHandler handler, int key1, int key2)
    {
      element.GotFocus += handler;
    }
  }
}
