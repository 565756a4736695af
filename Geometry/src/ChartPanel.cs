/*
 * Draws a rectangle from two clicked corners. While the second corner is being dragged, it
 * previews the rectangle as a five-vertex closed outline and labels its width and height on
 * screen. When finished, it turns the rectangle into line shapes on a layer. BeginSegment stores
 * the dragged extents in offsetX and offsetY, which the setters can override. SplitStroke then
 * builds the rectangle from the first point using those offsets, oriented toward the last
 * previewed point. SetPathWriter must be called before points are added.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry {
public class ChartPanel : PathRendererBase {
   
    /// <summary>
    /// Draws the width and height labels. It is disposed in Dispose before the base class is
    /// disposed.
    /// </summary>
    private TextRendererBase textRenderer;
    private double offsetX;
    private double offsetY;
    /// <summary>
    /// Last cursor position seen by AddColoredPoint. SplitStroke uses it to decide which way the
    /// rectangle extends from the first point.
    /// </summary>
    private Point3D lastPoint;
    /// <summary>
    /// Used without a null check by AddPoint and SplitStroke, so a null value there throws
    /// NullReferenceException.
    /// </summary>
    private CurvePathBuilder pathWriter;

    public void SetOffsetX(double value) { this.offsetX = value; }
    public void SetOffsetY(double value) { this.offsetY = value; }
    public void SetPathWriter(CurvePathBuilder value) { this.pathWriter = value; }
    
    /// <summary>
    /// Reserves the five-vertex preview mesh, sized for a closed outline: four corners plus the
    /// start repeated. All vertices start at the origin.
    /// </summary>
    public ChartPanel(BufferManager buffers) : base(buffers) {
        options = buffers.AllocateMesh(5, buffers.Device2().VertexFormat(), false);
        buffers.UploadData(options, new ColoredVertex[] {
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0), StrokeRenderer.SelectNamedColor(899, 944)),
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0), StrokeRenderer.SelectNamedColor(196, 247)),
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0), StrokeRenderer.SelectNamedColor(853, 870)),
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0), StrokeRenderer.SelectNamedColor(425, 410)),
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0), StrokeRenderer.SelectNamedColor(709, 758))
        });
        isSealed = false;
        // Two points complete the shape: the anchor corner and the opposite corner.
        pointCount = 2;
        // Font family and size come from the property bag, with the size falling back to 8.
        this.textRenderer = buffers.Device2().CreateTextRenderer(new System.Drawing.Font(PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeText(1401823140), StringDecoder.DecodeString2(417595665)), PropertyBag2.Instance.GetFloat(StringDecoder.DecodeText(1401823141), 8.0f)));
    }
    
    public override void Dispose() {
        this.textRenderer.Dispose();
        base.Dispose();
    }
    
    /// <summary>
    /// Collapses the preview back to origin vertices and forgets the anchor, so the next AddPoint
    /// starts a new rectangle.
    /// </summary>
    protected override void ResetPointCount() {
        context.UploadIndexData(options, new ColoredVertex[] {
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0), StrokeRenderer.SelectNamedColor(114, 65)),
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0), StrokeRenderer.SelectNamedColor(191, 140)),
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0), StrokeRenderer.SelectNamedColor(156, 175)),
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0), StrokeRenderer.SelectNamedColor(546, 529)),
            new ColoredVertex(new Point3D(0.0, 0.0, 0.0), Colors.Black)
        });
        points.Clear();
    }
    
    /// <summary>
    /// Clears the path writer's selection before recording the point. The second point marks the
    /// shape finished.
    /// </summary>
    public override void AddPoint(Point3D point, PathNode node) {
        pathWriter.ClearSelection();
        base.AddPoint(point, node);
        if (points.Count == 2) {
            isFinished = true;
        }
    }
    
    /// <summary>
    /// Preview update for the current cursor position. With no anchor yet, nothing is drawn and
    /// lastPoint is left unchanged.
    /// </summary>
    public override void AddColoredPoint(Point3D point, Color color, PathNode node) {
        if (points.Count == 0) {
            return;
        }
        if (points.Count == 1) {
            // Corner order is anchor, (cursor X, anchor Y), cursor, (anchor X, cursor Y), then
            // anchor again to close the loop.
            context.UploadIndexData(options, new ColoredVertex[] {
                new ColoredVertex(points[0], color),
                new ColoredVertex(new Point3D(point.X, points[0].Y, 0.0), color),
                new ColoredVertex(point, color),
                new ColoredVertex(new Point3D(points[0].X, point.Y, 0.0), color),
                new ColoredVertex(points[0], color)
            });
            // Width is measured along the edge that keeps the anchor's Y, and height along the
            // edge that keeps the cursor's X. For an anchor (0,0,0) and cursor (3,4,0), width is 3
            // and height is 4.
            double width = Point3DExtensions.Distance3D(points[0], new Point3D(point.X, points[0].Y, 0.0));
            double height = Point3DExtensions.Distance3D(point, new Point3D(point.X, points[0].Y, 0.0));
            // Both labels are placed using the size measured for the width text in default number
            // format.
            Rect textSize = this.textRenderer.MeasureText(width.ToString());
            Point3D widthPosition = Point3DExtensions.Midpoint(points[0], new Point3D(point.X, points[0].Y, 0.0));
            Point3D heightPosition = Point3DExtensions.Midpoint(point, new Point3D(point.X, points[0].Y, 0.0));
            SlimDX.Vector2 screen = context.Device2().Viewport().WorldToScreen(widthPosition.X, widthPosition.Y);
            // Centres the width label horizontally on the top edge's screen midpoint, 5 pixels
            // above it.
            widthPosition = new Point3D(screen.X - textSize.Width / 2.0, screen.Y - textSize.Height - 5.0, 0.0);
            screen = context.Device2().Viewport().WorldToScreen(heightPosition.X, heightPosition.Y);
            // Places the height label 5 pixels right of the side edge's screen midpoint,
            // vertically centred.
            heightPosition = new Point3D(screen.X + 5f, screen.Y - textSize.Height / 2.0, 0.0);
            this.textRenderer.DrawText(width.ToString(CurveGeometry.DefaultLabel), PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecodeString3(1596659630), Colors.Black), widthPosition);
            this.textRenderer.DrawText(height.ToString(CurveGeometry.DefaultLabel), PropertyBag2.Instance.GetColorOrDefault(StringDecoder.ResolveCachedString(1265196639), Colors.Black), heightPosition);
        }
        // Runs for every point count from one upward, so the mesh is refreshed even after the
        // shape is finished.
        context.SetIndexData(options, context.Device2().IndexCount());
        this.lastPoint = point;
    }
    
    /// <summary>
    /// Builds the final rectangle of size offsetX by offsetY from the anchor.
    /// </summary>
    public override List<PathNode> SplitStroke(Layer3 layer) {
        List<PathNode> result = new List<PathNode>();
        // By default the rectangle extends +X and −Y. Each sign flips when lastPoint lies on the
        // other side of the anchor. For example, anchor (0,0), lastPoint (−3,4) and offsets 3 and
        // 4 give dx = −3 and dy = 4.
        double dx = this.offsetX;
        double dy = -this.offsetY;
        if (points[0].X > this.lastPoint.X) {
            dx = -this.offsetX;
        }
        if (points[0].Y < this.lastPoint.Y) {
            dy = this.offsetY;
        }
        this.pathWriter.RequestRender();
        // A false property value yields four independent edge lines. Otherwise the four edges are
        // grouped into a single composite result.
        if (!PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString2(417595664), true)) {
            result.Add(this.CreateLine(points[0], new Point3D(points[0].X + dx, points[0].Y, 0.0), layer));
            result.Add(this.CreateLine(new Point3D(points[0].X + dx, points[0].Y, 0.0), new Point3D(points[0].X + dx, points[0].Y + dy, 0.0), layer));
            result.Add(this.CreateLine(new Point3D(points[0].X + dx, points[0].Y + dy, 0.0), new Point3D(points[0].X, points[0].Y + dy, 0.0), layer));
            result.Add(this.CreateLine(new Point3D(points[0].X, points[0].Y + dy, 0.0), points[0], layer));
        } else {
            // Each edge is a two-point sweep shape sharing the layer's fill colour. They are
            // chained top, right, bottom, left so each one starts where the previous one ended.
            SweepShape top = new SweepShape(StringDecoder.DecodeText(1401822842), this.context, true);
            top.AddPoint2(points[0]);
            top.AddPoint2(new Point3D(points[0].X + dx, points[0].Y, 0.0));
            top.SetFillColor(layer.FillColor);
            top.Finish();
            SweepShape right = new SweepShape(StringDecoder.DecryptString3(871140242), this.context, true);
            right.AddPoint2(new Point3D(points[0].X + dx, points[0].Y, 0.0));
            right.AddPoint2(new Point3D(points[0].X + dx, points[0].Y + dy, 0.0));
            right.SetFillColor(layer.FillColor);
            right.Finish();
            SweepShape bottom = new SweepShape(StringDecoder.DecryptString2(920046895), this.context, true);
            bottom.AddPoint2(new Point3D(points[0].X + dx, points[0].Y + dy, 0.0));
            bottom.AddPoint2(new Point3D(points[0].X, points[0].Y + dy, 0.0));
            bottom.SetFillColor(layer.FillColor);
            bottom.Finish();
            SweepShape left = new SweepShape(StringDecoder.DecodeString(1390533207), this.context, true);
            left.AddPoint2(new Point3D(points[0].X, points[0].Y + dy, 0.0));
            left.AddPoint2(points[0]);
            left.SetFillColor(layer.FillColor);
            left.Finish();
            CompositeShape outline = new CompositeShape(StringDecoder.DecodeString4(978986909), this.context, true);
            outline.IsInitialized().Add(top);
            outline.IsInitialized().Add(right);
            outline.IsInitialized().Add(bottom);
            outline.IsInitialized().Add(left);
            outline.SetFillColor(layer.FillColor);
            outline.Finish();
            // Only the composite is attached to the layer here. Its four edges are reached through
            // it.
            outline.ApplyHostCanvas(layer);
            result.Add(outline);
        }
        // The render and measure requests on the path writer wrap the shape construction.
        this.pathWriter.RequestMeasure();
        return result;
    }
    
    /// <summary>
    /// Creates one finished edge from start to end, already attached to the layer.
    /// </summary>
    private PathNode CreateLine(Point3D start, Point3D end, Layer3 layer) {
        SweepShape line = new SweepShape(StringDecoder.DecryptString(428062858), this.context, true);
        line.AddPoint2(start);
        line.AddPoint2(end);
        line.SetFillColor(layer.FillColor);
        line.Finish();
        line.ApplyHostCanvas(layer);
        return line;
    }
    
    /// <summary>
    /// Returns an editable two-value prompt with zero values, and only while just the anchor
    /// exists. Otherwise it returns null.
    /// </summary>
    public override Hit FinishSegment() {
        if (points.Count != 1) {
            return null;
        }
        Hit hit = new Hit();
        hit.FirstCaption = DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595526));
        hit.SecondCaption = DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871139951));
        hit.IsEditable = true;
        hit.FirstValue = 0;
        hit.SecondValue = 0;
        return hit;
    }
    
    /// <summary>
    /// Like FinishSegment, but it fills in the current extents and records them as the offsets
    /// SplitStroke will use.
    /// </summary>
    public override Hit BeginSegment(Point3D point, PathNode node) {
        if (points.Count != 1) {
            return null;
        }
        Hit hit = new Hit();
        hit.FirstCaption = DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681443));
        hit.SecondCaption = DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822754));
        hit.IsEditable = true;
        // Same measurements as the preview labels. Anchor (1,1,0) and point (4,−2,0) give 3 and 3.
        hit.FirstValue = Point3DExtensions.Distance3D(points[0], new Point3D(point.X, points[0].Y, 0.0));
        hit.SecondValue = Point3DExtensions.Distance3D(points[0], new Point3D(points[0].X, point.Y, 0.0));
        this.offsetX = ((double)hit.FirstValue);
        this.offsetY = ((double)hit.SecondValue);
        return hit;
    }
}

}
