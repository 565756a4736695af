/*
 * Implements an interactive circle-drawing layer. Clicked points gather in Points, and on each
 * Paint the cursor is briefly added as a pending point. The current HandleMode then turns those
 * points into a centre and radius and tessellates them into previewPoints, which are uploaded to a
 * GPU vertex segment beside an optional guide segment and a distance label. Once RequiredPoints
 * are collected, BuildItems turns the last computed centre and radius into a RoundHandle. The
 * static helpers at the end forward directly to StringBuilder, Rect, XGraphics and WMI enumerator
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;
using SlimDX;

namespace Geometry
  {
  public class GraphLayer : DecoderBase
    {
    private HandleMode state;
    /// <summary>
    /// Setting a mode also fixes how many clicks finish the shape and whether the guide lines are
    /// drawn; any other mode value leaves the previous RequiredPoints and showGuide unchanged.
    /// </summary>
    public HandleMode State
      {
      get { return this.state; }
      set
        {
        this.state = value;
        if (this.state == HandleMode.CenterRadius)
          {
          this.RequiredPoints = 2;
          this.showGuide = false;
          }
        else
          if (this.state == HandleMode.FixedRadius)
          {
          this.RequiredPoints = 1;
          this.showGuide = false;
          }
        else
          if (this.state == HandleMode.ThreePoints)
          {
          this.RequiredPoints = 3;
          this.showGuide = true;
          }
        }
      }
    /// <summary>
    /// Write-only. It supplies the radius that FixedRadius mode uses, since that mode only takes a
    /// centre click. The other modes overwrite radius during preview.
    /// </summary>
    public double Length
      {
      set { this.radius = value; }
      }
    /// <summary>
    /// Outline vertices of the current preview circle, cleared and rebuilt on every preview update.
    /// </summary>
    private PointList previewPoints;
    private double radius;
    /// <summary>
    /// Segment holding the guide lines: one line from the first clicked point to the cursor, or the
    /// closed triangle in three-point mode.
    /// </summary>
    private BufferSlot guideSlot;
    private bool showGuide;
    /// <summary>
    /// Set by the update methods and read later by BuildItems, so the committed shape uses whatever
    /// the last preview computed.
    /// </summary>
    private Point3D center;
    private TextRenderer textRenderer;
    /// <summary>
    /// The text renderer is created in the constructor and owned here, so it is released before the
    /// base disposal.
    /// </summary>
    public override void Dispose ()
      {
      this.textRenderer.Dispose();
      base.Dispose();
      }
    /// <summary>
    /// Both segments start as placeholder vertices at the origin, so they exist before any point is
    /// clicked.
    /// </summary>
    public GraphLayer ( GeometryManager manager ) : base(manager)
      {
      this.previewPoints = new PointList();
      this.PreviewSlot = manager.CreateVertexSegment(2, manager.Device().LineListTopology(), true);
      manager.UploadData(this.PreviewSlot, new ColoredVertex[]
            {
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0),
                     TerrainRenderer.PickNamedColor(952, 1002)),
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0),
                     TerrainRenderer.PickNamedColor(891, 809))
            });
      this.guideSlot = manager.CreateVertexSegment(3, manager.Device().LineListTopology(), true);
      manager.UploadData(this.guideSlot, new ColoredVertex[]
            {
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0),
                     TerrainRenderer.PickNamedColor(802, 880)),
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0),
                     TerrainRenderer.PickNamedColor(584, 538)),
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0),
                     TerrainRenderer.PickNamedColor(46, 124))
            });
      this.IsRepeating    = false;
      // Assigns the field directly, bypassing the State setter, which is why RequiredPoints is set
      // by hand; showGuide keeps its default false.
      this.state          = HandleMode.CenterRadius;
      this.RequiredPoints = 2;
      this.textRenderer   = manager.Device().
                  CreateTextRenderer(new System.Drawing.Font(
                    FontFactory.Api.GetString(StringDecoder.ResolveString3(1195820024), StringDecoder.DecryptString(65597057)),
                    FontFactory.Api.GetFloat(StringDecoder.ResolveString3(1195820027), 8)));
      }

    /// <summary>
    /// The layer counts as finished as soon as the number of points equals RequiredPoints, for
    /// example after one click in FixedRadius mode or three in ThreePoints.
    /// </summary>
    public override void Draw ( Point3D point, Shape2 shape )
      {
      base.Draw(point, shape);
      if (this.RequiredPoints == this.Points.Count)
        this.isFinished = true;
      }

    /// <summary>
    /// Replaces both the preview and guide segments with fresh placeholder vertices at the origin,
    /// discarding any outline or guide left from earlier points.
    /// </summary>
    protected override void Math3D ()
      {
      this.Manager.ReleaseSegment(this.PreviewSlot);
      this.PreviewSlot = this.Manager.CreateVertexSegment(2, this.Manager.Device().LineListTopology(), true);
      this.Manager.UploadData(this.PreviewSlot, new ColoredVertex[]
                   {
                   new ColoredVertex(new Point3D(0.0, 0.0, 0.0),
                            TerrainRenderer.PickNamedColor(894, 812)),
                   new ColoredVertex(new Point3D(0.0, 0.0, 0.0),
                            TerrainRenderer.PickNamedColor(917, 967))
                   });
      this.Manager.ReleaseSegment(this.guideSlot);
      this.guideSlot = this.Manager.CreateVertexSegment(3, this.Manager.Device().LineListTopology(), true);
      this.Manager.UploadData(this.guideSlot, new ColoredVertex[]
                   {
                   new ColoredVertex(new Point3D(0.0, 0.0, 0.0),
                            TerrainRenderer.PickNamedColor(880, 802)),
                   new ColoredVertex(new Point3D(0.0, 0.0, 0.0),
                            TerrainRenderer.PickNamedColor(850, 768)),
                   new ColoredVertex(new Point3D(0.0, 0.0, 0.0),
                            System.Windows.Media.Colors.Black)
                   });
      }

    /// <summary>
    /// Pushes the cursor point onto Points so the mode-specific update sees it as the final pending
    /// point, then pops it at the end. For example, with the centre (0,0,0) clicked in CenterRadius
    /// mode and the cursor at (3,4,0), Points briefly holds two entries and the radius becomes 5.
    /// </summary>
    private void UpdatePreview ( Point3D point, Color color )
      {
      if (this.Points.Count > 0)
        {
        this.previewPoints.Clear();
        this.Points.Add(point);
        switch (this.state)
          {
          case HandleMode.CenterRadius:
            this.UpdateCenterRadius();
            break;
          case HandleMode.ThreePoints:
            this.UpdateThreePoint();
            break;
          case HandleMode.FixedRadius:
            this.UpdateFixedRadius();
            break;
          }
        // A line list needs at least two vertices; with fewer, the previous preview segment is
        // kept and no new one is created.
        if (this.previewPoints.Count > 1)
          {
          this.Manager.ReleaseSegment(this.PreviewSlot);
          this.PreviewSlot = this.Manager.CreateVertexSegment(this.previewPoints.Count, this.Manager.Device().LineListTopology(), true);
          ColoredVertex[] vertices = new ColoredVertex[this.previewPoints.Count];
          for (int index = 0; index < this.previewPoints.Count; index++)
            vertices[index] = new ColoredVertex(this.previewPoints[index], color);
          this.Manager.UploadData(this.PreviewSlot, vertices);
          }
        // The guide reads Points[1] and Points[2], which may be the temporary cursor point, so it
        // must be built before that point is removed.
        if (this.showGuide)
          {
          if (this.Points.Count == 2)
            {
            this.Manager.ReleaseSegment(this.guideSlot);
            this.guideSlot = this.Manager.CreateVertexSegment(2, this.Manager.Device().LineListTopology(), true);
            this.Manager.UploadData(this.guideSlot, new ColoredVertex[]
                         {
                         new ColoredVertex(this.Points[0], Shape2.DefaultBackground),
                         new ColoredVertex(this.Points[1], Shape2.DefaultBackground)
                         });
            }
          else
            if (this.Points.Count == 3)
            {
            this.Manager.ReleaseSegment(this.guideSlot);
            // Four vertices, with the first point repeated, close the triangle once Paint switches
            // the segment to a strip.
            this.guideSlot = this.Manager.CreateVertexSegment(4, this.Manager.Device().LineListTopology(), true);
            this.Manager.UploadData(this.guideSlot, new ColoredVertex[]
                         {
                         new ColoredVertex(this.Points[0], Shape2.DefaultBackground),
                         new ColoredVertex(this.Points[1], Shape2.DefaultBackground),
                         new ColoredVertex(this.Points[2], Shape2.DefaultBackground),
                         new ColoredVertex(this.Points[0], Shape2.DefaultBackground)
                         });
            }
          }
        // Removes the cursor point added above, so Points again holds only the clicked points.
        this.Points.RemoveAt(this.Points.Count - 1);
        ScriptRunner.CollectGarbage(972, 984);
        }
      }

    /// <summary>
    /// Nothing is previewed until at least one point has been clicked.
    /// </summary>
    public override void Paint ( Point3D point, Color color, Shape2 shape )
      {
      if (this.Points.Count == 0) return;
      this.UpdatePreview(point, color);
      if (this.previewPoints.Count > 0)
        {
        // The label is placed at the cursor's screen position, offset 5 pixels on each axis.
        Vector2 screenPoint = this.Manager.Device().Camera().ToScreen(CoordinateReader.ReadPointX(ref point, 755, 660), MainWindow.ReadPointY(ref point, 309, 283));
        Point3D labelPosition = new Point3D(screenPoint.X + 5f, screenPoint.Y + 5f, 0);
        // The label shows the distance from the first clicked point to the cursor, passed through
        // AngleMath.Round with an argument of 2.
        double distance = AngleMath.Round(PointMath.Distance(this.Points.First(), point), 2, 477, 466);
        this.textRenderer.DrawText(distance.ToString(), FontFactory.Api.GetColor(StringDecoder.DecryptString(65597068), TerrainRenderer.PickNamedColor(715, 665)), labelPosition);
        // UpdatePreview recreates the segments as line lists. Switching them to strips here joins
        // consecutive tessellated points into one continuous outline instead of separate pairs.
        this.Manager.SetTopology(this.PreviewSlot, this.Manager.Device().LineStripTopology());
        }
      if (this.showGuide && this.Points.Count > 0)
        this.Manager.SetTopology(this.guideSlot, this.Manager.Device().LineStripTopology());
      }

    /// <summary>
    /// Produces exactly one RoundHandle from center and radius. The calls run in order: add the
    /// point, set the radius and colour, commit, then attach the renderer.
    /// </summary>
    public override List<Shape2> BuildItems ( ElementGroup group )
      {
      List<Shape2> items = new List<Shape2>();
      RoundHandle handle = new RoundHandle(StringDecoder.DecodeString(1266591437), this.Manager, true);
      handle.Points2().Add(this.center);
      handle.Radius = this.radius;
      handle.Color(group.GetColor());
      handle.Commit();
      handle.Renderer(group);
      items.Add(handle);
      return items;
      }

    /// <summary>
    /// Returns info only in CenterRadius mode with exactly one point clicked, with Payload 0; every
    /// other case returns null.
    /// </summary>
    public override ColorChangedArgs GetInfo ()
      {
      ColorChangedArgs info = null;
      switch (this.state)
        {
        case HandleMode.CenterRadius:
          if (this.Points.Count == 1)
            {
            info = new ColorChangedArgs();
            info.Text = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195820031));
            info.IsRefresh = true;
            info.Payload = 0;
            }
          break;
        }
      return info;
      }

    /// <summary>
    /// Payload is twice the distance from the centre to the cursor, so a centre at (0,0,0) and a
    /// cursor at (3,4,0) give 10. Outside CenterRadius mode with one point, the result is null.
    /// </summary>
    public override ColorChangedArgs GetInfoAt ( Point3D point, Shape2 shape )
      {
      ColorChangedArgs info = null;
      switch (this.state)
        {
        case HandleMode.CenterRadius:
          if (this.Points.Count == 1)
            {
            info = new ColorChangedArgs();
            info.Text = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591590));
            info.IsRefresh = true;
            info.Payload = PointMath.Distance(this.Points[0], point) * 2.0;
            }
          break;
        }
      return info;
      }

    private void BuildArcPoints ()
      {
      // Tessellation starts from the point on the circle at angle 0.0 around the centre.
      Point3D start = PointMath.PolarPoint(this.center, 0.0, this.radius);
      List<double[]> arcPoints = CurveMath.TessellateCircle(CoordinateReader.ReadPointX(ref start, 304, 343), MainWindow.ReadPointY(ref start, 604, 626), ArcShape3.ExtractZ(ref start, 71, 38), CoordinateReader.ReadPointX(ref this.center, 377, 286), MainWindow.ReadPointY(ref this.center, 909, 931), Shape2.DefaultDepth());
      this.previewPoints.Clear();
      // Only x and y of each tessellated point are kept; z is set to 0.
      foreach (double[] arcPoint in arcPoints)
        this.previewPoints.Add(new Point3D(arcPoint[0], arcPoint[1], 0));
      }

    private void UpdateCenterRadius ()
      {
      // Circle defined by centre and radius
      if (this.Points.Count == 2)
        {
        this.center = this.Points.First();
        // Radius is the distance to the second point
        this.radius = PointMath.Distance(this.Points.First(), this.Points.Last());
        this.BuildArcPoints();
        }
      }

    /// <summary>
    /// The first point is the centre and the radius is whatever Length last set, so the cursor
    /// never changes the circle's size.
    /// </summary>
    private void UpdateFixedRadius ()
      {
      if (this.Points.Count >= 1)
        {
        this.center = this.Points.First();
        this.BuildArcPoints();
        }
      }

    private void UpdateThreePoint ()
      {
      // Circle through three points
      if (this.Points.Count == 3)
        {
        // The centre is computed only when all three pairwise ArePointsEqual checks hold;
        // otherwise center, radius and previewPoints keep their previous values.
        if (ScriptEditorControl.ArePointsEqual(this.Points[0], this.Points[1], 39, 74)
            && ScriptEditorControl.ArePointsEqual(this.Points[0], this.Points[2], 813, 832)
            && ScriptEditorControl.ArePointsEqual(this.Points[1], this.Points[2], 673, 716))
          {
          this.center = CurveMath.CircleCenter(this.Points[0], this.Points[1], this.Points[2]);
          // Radius is the distance from the first point to the computed centre.
          this.radius = PointMath.Distance(this.Points.First(), this.center);
          this.BuildArcPoints();
          }
        }
      }

    /// <summary>
    /// Ends the text with a line break only when the two keys XOR to 89; otherwise it appends
    /// plainly. The builder is returned for chaining.
    /// </summary>
    internal static StringBuilder AppendText ( StringBuilder builder, string text, int firstKey, int secondKey )
      {
      if ((secondKey ^ firstKey) == 89)
        return builder.AppendLine(text);
      return builder.Append(text);
      }

    /// <summary>
    /// The key arguments are ignored; the result comes straight from Rect.Contains.
    /// </summary>
    internal static bool RectContains ( ref Rect rect, Rect other, int firstKey, int secondKey )
      {
      return rect.Contains(other);
      }

    /// <summary>
    /// Draws the points as one connected polyline; the key arguments are unused.
    /// </summary>
    internal static void DrawPolyline ( XGraphics graphics, XPen pen, XPoint[] points, int firstKey, int secondKey )
      {
      graphics.DrawLines(pen, points);
      }

    /// <summary>
    /// Returns the collection's own enumerator; the key arguments are unused.
    /// </summary>
    internal static ManagementObjectCollection.ManagementObjectEnumerator GetItemEnumerator ( ManagementObjectCollection collection, int firstKey, int secondKey )
      {
      return collection.GetEnumerator();
      }
    }
  }
