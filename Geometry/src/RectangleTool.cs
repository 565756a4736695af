/*
 * Implements a two-click rectangle tool on top of ToolPathBuilder. AddPoint collects corners and
 * marks the tool complete at two. While one corner is buffered, PaintPoint previews the outline as
 * a five-vertex line strip with width and height labels. ProcessPoint stores the width and height
 * as magnitudes in originX/originY. QuerySegments then builds four LineItems from the first
 * corner, taking each side's sign from currentPoint, the last cursor position PaintPoint recorded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using SlimDX;

namespace Geometry {
    public class RectangleTool : ToolPathBuilder {
        /// <summary>
        /// Draws the dimension labels in the preview; this tool owns it and releases it in Dispose.
        /// </summary>
        TextLayer textLayer;
        /// <summary>
        /// Width and height as magnitudes, set through the setters or by ProcessPoint;
        /// QuerySegments decides their signs.
        /// </summary>
        double originX, originY;
        Point3D currentPoint;
        /// <summary>
        /// Dereferenced without a null check in AddPoint and QuerySegments, so SetTracker must run
        /// before either.
        /// </summary>
        ClusterBuilder tracker;

        public void SetOriginX(double value) {
            originX = value;
        }

        public void SetOriginY(double value) {
            originY = value;
        }

        public void SetTracker(ClusterBuilder value) {
            tracker = value;
        }

        public RectangleTool(VertexBufferManager manager)
            : base(manager) {
            // Five vertices because the closed outline returns to its first corner; all start at
            // the origin until a preview is painted.
            Options = manager.CreatePointMesh(5, manager.Context.VertexFormat, false);
            VertexBufferManager b = manager;
            ResourceHandle c = Options;
            ColoredVertex[] a = new ColoredVertex[5];
            a[0] = new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(596, 550));
            a[1] = new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(519, 629));
            a[2] = new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(408, 490));
            a[3] = new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(659, 737));
            a[4] = new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(626, 512));
            b.SetVertexData<ColoredVertex>(c, a);
            Aborted = false;
            StepCounter = 2;
            textLayer = manager.Context.CreateTextLayer(new System.Drawing.Font(SettingsStore2.FieldAccessor.GetString("Courier Final Cut Pro", "Tahoma"), SettingsStore2.FieldAccessor.GetFloat(StringDecoder.DecodeString(540081713), 8f)));
        }

        /// <summary>
        /// The text layer is released first, before the base class releases its own resources.
        /// </summary>
        public override void Dispose() {
            textLayer.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Resets the five mesh vertices to the origin and empties PointBuffer, so the next
        /// AddPoint begins a new rectangle.
        /// </summary>
        protected override void ResetStepCounter() {
            VertexBufferManager b = Context;
            ResourceHandle c = Options;
            ColoredVertex[] a = new ColoredVertex[5];
            a[0] = new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(412, 494));
            a[1] = new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(780, 894));
            a[2] = new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(651, 761));
            a[3] = new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(970, 952));
            a[4] = new ColoredVertex(new Point3D(0, 0, 0), Colors.Black);
            b.SetIndexData<ColoredVertex>(c, a);

            PointBuffer.Clear();
        }

        public override void AddPoint(Point3D point, DrawingItem item) {
            tracker.Refresh();
            base.AddPoint(point, item);
            // Reaching two corners completes the tool; the first click only starts the preview.
            if (PointBuffer.Count == 2) {
                Completed = true;
            }
        }

        public override void PaintPoint(Point3D point, Color color, DrawingItem item) {
            // With no corner yet there is nothing to preview.
            if (PointBuffer.Count == 0) {
                return;
            }
            if (PointBuffer.Count == 1) {
                VertexBufferManager b = Context;
                ResourceHandle c = Options;
                ColoredVertex[] a = new ColoredVertex[5];
                // Example: first corner (0,0) and cursor (4,3) give (0,0), (4,0), (4,3), (0,3),
                // (0,0).
                a[0] = new ColoredVertex(PointBuffer[0], color);
                a[1] = new ColoredVertex(new Point3D(point.X, PointBuffer[0].Y, 0), color);
                a[2] = new ColoredVertex(point, color);
                a[3] = new ColoredVertex(new Point3D(PointBuffer[0].X, point.Y, 0), color);
                a[4] = new ColoredVertex(PointBuffer[0], color);
                b.SetIndexData<ColoredVertex>(c, a);

                // For that example deltaRect is the horizontal side, 4, and deltaDrawRect is the
                // vertical side, 3.
                double deltaRect = VectorMath.Distance(PointBuffer[0], new Point3D(point.X, PointBuffer[0].Y, 0));
                double deltaDrawRect = VectorMath.Distance(point, new Point3D(point.X, PointBuffer[0].Y, 0));
                // Both labels are placed using the size of the width text.
                Rect szText = textLayer.MeasureText(deltaRect.ToString());
                Point3D pointTextX = VectorMath.Midpoint(PointBuffer[0], new Point3D(point.X, PointBuffer[0].Y, 0));
                Point3D pointTextY = VectorMath.Midpoint(point, new Point3D(point.X, PointBuffer[0].Y, 0));
                Vector2 pointDrawX = Context.Context.Camera().ConvertToScreen(pointTextX.X, pointTextX.Y);
                // The width label is centred over the side's screen-space midpoint and raised by
                // the text height plus 5; the height label sits 5 to the right of its side's
                // midpoint, centred vertically.
                pointTextX = new Point3D(pointDrawX.X - szText.Width / 2, pointDrawX.Y - szText.Height - 5, 0);
                pointDrawX = Context.Context.Camera().ConvertToScreen(pointTextY.X, pointTextY.Y);
                pointTextY = new Point3D(pointDrawX.X + 5f, pointDrawX.Y - szText.Height / 2, 0);
                textLayer.DrawText(deltaRect.ToString(Tolerances.NumberFormat), SettingsStore2.FieldAccessor.GetColor("Courier", Colors.Black), pointTextX);
                textLayer.DrawText(deltaDrawRect.ToString(Tolerances.NumberFormat), SettingsStore2.FieldAccessor.GetColor("Courier Final Cut Pro", Colors.Black), pointTextY);
            }
            Context.SetIndexRange(Options, Context.Context.LineStrip);
            // Kept so QuerySegments can tell which way from the first corner the cursor lies.
            currentPoint = point;
        }

        /// <summary>
        /// Example: first corner (10,10), originX 4, originY 3, currentPoint (6,12). Since 10 &gt;
        /// 6, xx is -4; since 10 &lt; 12, yy is 3. The corners are (10,10), (6,10), (6,13),
        /// (10,13). Needs at least one buffered point.
        /// </summary>
        public override List<DrawingItem> QuerySegments(ShapeGroup2 group) {
            List<DrawingItem> a;
            double xx, yy;
            a = new List<DrawingItem>();
            xx = originX;
            yy = -originY;
            if (PointBuffer[0].X > currentPoint.X) {
                xx = -originX;
            }
            if (PointBuffer[0].Y < currentPoint.Y) {
                yy = originY;
            }
            // The four sides are created between BeginUpdate and EndUpdate on the tracker.
            tracker.BeginUpdate();
            a.Add(GetPolyline(PointBuffer[0], new Point3D(PointBuffer[0].X + xx, PointBuffer[0].Y, 0), group));
            a.Add(GetPolyline(new Point3D(PointBuffer[0].X + xx, PointBuffer[0].Y, 0), new Point3D(PointBuffer[0].X + xx, PointBuffer[0].Y + yy, 0), group));
            a.Add(GetPolyline(new Point3D(PointBuffer[0].X + xx, PointBuffer[0].Y + yy, 0), new Point3D(PointBuffer[0].X, PointBuffer[0].Y + yy, 0), group));
            a.Add(GetPolyline(new Point3D(PointBuffer[0].X, PointBuffer[0].Y + yy, 0), PointBuffer[0], group));
            tracker.EndUpdate();
            return a;
        }

        /// <summary>
        /// Builds a single two-point line in the group's tint; Finish runs before the layer is
        /// assigned.
        /// </summary>
        DrawingItem GetPolyline(Point3D start, Point3D end, ShapeGroup2 group) {
            LineItem line = new LineItem(StringDecoder.DecodeString5(1434660460), Context, true);
            line.AddPoint(start);
            line.AddPoint(end);
            line.Color = group.GetTint();
            line.Finish();
            line.Layer = group;
            return line;
        }

        public override EditRequestArgs GetResult() {
            // A request is offered only while exactly one corner is buffered; its Tag and Source
            // start at zero.
            if (PointBuffer.Count != 1) {
                return null;
            }
            EditRequestArgs a = new EditRequestArgs();
            a.Text = Localizer.Creator.Translate("HP-GL256");
            a.Label = Localizer.Creator.Translate("hpgl");
            a.IsRequested = true;
            a.Tag = 0;
            a.Source = 0;
            return a;
        }

        public override EditRequestArgs ProcessPoint(Point3D point, DrawingItem item) {
            if (PointBuffer.Count != 1) {
                return null;
            }
            EditRequestArgs a = new EditRequestArgs();
            a.Text = Localizer.Creator.Translate("DXF");
            a.Label = Localizer.Creator.Translate("dxf");
            a.IsRequested = true;
            // Tag is the horizontal distance and Source the vertical one, both non-negative. For
            // example, a first corner of (0,0) and a point of (4,-3) give 4 and 3.
            a.Tag = VectorMath.Distance(PointBuffer[0], new Point3D(point.X, PointBuffer[0].Y, 0));
            a.Source = VectorMath.Distance(PointBuffer[0], new Point3D(PointBuffer[0].X, point.Y, 0));
            // Storing these here feeds QuerySegments directly, without going through the setters.
            originX = (double)a.Tag;
            originY = (double)a.Source;
            return a;
        }
    }
}
