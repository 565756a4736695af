/*
 * Lets the user draw an axis-aligned rectangle from two picked points and turns it into four line
 * shapes. The constructor sets up a five-vertex buffer and a text renderer. While one point is
 * held, Draw uploads the outline to the pointer and labels its width and height. Measure reports
 * those two distances and stores them as offsetX and offsetY. Once Update sees two points the tool
 * is finished, and CreateSegments builds the edges from the offsets, using lastPoint from Draw to
 * pick each direction. BuildLayout resets the buffer and the points for the next rectangle.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Media.Media3D;
using System.Security.Permissions;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Drawing.Drawing2D;
using SlimDX;
using PririTra;
using System.Windows;

namespace Geometry
{
    public class ChartPanel : DecoderBase
    {
        private TextRenderer textRenderer;
        /// <summary>
        /// Width as a size with no direction. Measure or the setters write it, and CreateSegments
        /// gives it a sign.
        /// </summary>
        private double offsetX;
        /// <summary>
        /// Height as a size with no direction, signed the same way in CreateSegments.
        /// </summary>
        private double offsetY;
        /// <summary>
        /// Pointer position from the latest Draw call. CreateSegments compares it with the first
        /// point to choose the side the rectangle grows toward.
        /// </summary>
        private Point3D lastPoint;
        /// <summary>
        /// Refreshed on each Update and bracketed around segment creation. SetPointerState and
        /// SetTracker both replace it, so whichever is called last wins.
        /// </summary>
        private LayoutBase layoutState;

        public void SetOffsetX(double value)
        {
            this.offsetX = value;
        }

        public void SetOffsetY(double value)
        {
            this.offsetY = value;
        }

        public void SetPointerState(LayoutState value)
        {
            this.layoutState = value;
        }

        // The names the other canvas sets them by: the two sizes, and the model refreshed as the
        // pointer moves.
        public void SetOriginX(double value)
        {
            // This only forwards, so typed sizes and Measure write the same field, and
            // CreateSegments uses whichever wrote last.
            SetOffsetX(value);
        }

        public void SetOriginY(double value)
        {
            SetOffsetY(value);
        }

        public void SetTracker(ClusterBuilder value)
        {
            this.layoutState = value;
        }

        public ChartPanel(GeometryManager manager)
            : base(manager)
        {
            // Five vertices: four corners plus the first corner again, so a line strip closes the
            // outline.
            this.buffer = manager.CreateVertexSegment(5, manager.Device().GetVertexFormat(), false);
            manager.UploadData(this.buffer, new ColoredVertex[]
            {
                new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(606, 524)),
                new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(248, 170)),
                new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(349, 271)),
                new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(682, 760)),
                new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(721, 643))
            });
            // Two clicks, one for each opposite corner, complete one rectangle, and the tool does
            // not start again on its own.
            this.isRepeating = false;
            base.requiredPoints = 2;
            // Font family and size come from stored settings, with 8 passed as the default size.
            this.textRenderer = manager.Device().CreateTextRenderer(new Font(FontFactory.Api.GetString(StringDecoder.ResolveString2(2082974092), StringDecoder.DecodeString4(877434310)), FontFactory.Api.GetFloat(StringDecoder.ResolveString2(2082974083), 8f)));
        }

        public override void Dispose()
        {
            // The text renderer is created here, so it is released before the base cleanup runs.
            this.textRenderer.Dispose();
            base.Dispose();
        }

        protected override void BuildLayout()
        {
            // All vertices sit at the origin, so nothing visible shows until Draw uploads real
            // corners.
            this.manager.UploadNonEmpty(this.buffer, new ColoredVertex[]
            {
                new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(95, 13)),
                new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(74, 24)),
                new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(611, 561)),
                new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(280, 330)),
                new ColoredVertex(new Point3D(0.0, 0.0, 0.0), System.Windows.Media.Colors.Black)
            });
            // Clearing the points sends the tool back to waiting for a first corner.
            base.points.Clear();
        }

        public override void Update(Point3D point, Shape2 shape)
        {
            // The layout model is refreshed before the point is handled, on every pointer update.
            this.layoutState.Refresh();
            base.Update(point, shape);

            // Only a count of exactly two marks the rectangle finished.
            if (base.points.Count == 2)
            {
                this.isFinished = true;
            }
        }

        public override void Draw(Point3D point, System.Windows.Media.Color color, Shape2 shape)
        {
            // With no corner there is nothing to preview, and lastPoint is left unchanged.
            if (base.points.Count == 0)
            {
                return;
            }
            double width = 0.0;
            double height = 0.0;
            Rect rect = default(Rect);
            Point3D point3D = default(Point3D);
            Point3D point3D2 = default(Point3D);
            // With two points nothing is uploaded again, so the last preview stays in the buffer.
            if (base.points.Count == 1)
            {
                Point3D first = base.points.First();
                Point3D corner = new Point3D(point.X, first.Y, 0.0);
                // The vertex order goes first corner, pointer X at first Y, pointer, first X at
                // pointer Y, then the first corner again, tracing all four edges in one strip.
                this.manager.UploadNonEmpty(this.buffer, new ColoredVertex[]
                {
                    new ColoredVertex(base.points.First(), color),
                    new ColoredVertex(new Point3D(point.X, base.points.First().Y, 0.0), color),
                    new ColoredVertex(point, color),
                    new ColoredVertex(new Point3D(base.points.First().X, point.Y, 0.0), color),
                    new ColoredVertex(base.points.First(), color)
                });
                // The corner shares the first point's Y and the pointer's X. So width is measured along X
                // and height along Y, for example first (0,0) and pointer (3,4) give 3 and 4.
                width = PointMath.Distance(first, corner);
                height = PointMath.Distance(point, corner);
                // The text size decides where both labels are placed.
                rect = this.textRenderer.MeasureText(width.ToString());
                point3D = PointMath.Midpoint(first, corner);
                point3D2 = PointMath.Midpoint(point, corner);
                Vector2 vector = this.manager.Device().GetCamera().Project(point3D.X, point3D.Y);
                // Example: a midpoint projected to (100,50) with a 40 by 12 label puts the width
                // text at (80,33), centered and 5 pixels above the edge.
                point3D = new Point3D(vector.X - rect.Width / 2.0, vector.Y - rect.Height - 5.0, 0.0);
                vector = this.manager.Device().GetCamera().Project(point3D2.X, point3D2.Y);
                // The height label sits 5 pixels right of its edge midpoint and is centered on it
                // vertically. Projected (200,80) with the same label gives (205,74).
                point3D2 = new Point3D((double)(vector.X + 5f), vector.Y - rect.Height / 2.0, 0.0);
                this.textRenderer.DrawText(width.ToString(CurveMath.DecimalFormat), FontFactory.Api.GetColor(StringDecoder.DecodeString3(1419167725), System.Windows.Media.Colors.Black), point3D);
                this.textRenderer.DrawText(height.ToString(CurveMath.DecimalFormat), FontFactory.Api.GetColor(StringDecoder.DecodeString5(1122166481), System.Windows.Media.Colors.Black), point3D2);
            }
            // Line strip topology joins the five vertices into four connected edges.
            this.manager.SetTopology(this.buffer, this.manager.Device().GetLineStripTopology());
            // Saved for CreateSegments, which reads the pointer's side from it.
            this.lastPoint = point;
        }

        /// <summary>
        /// The rectangle grows from the first corner toward the last pointer position that Draw
        /// saw. Width runs right by default and height runs toward smaller Y. Each sign flips when
        /// the pointer lay on the other side. For example, first (10,10), last pointer (4,15),
        /// offsets 6 and 5 give signedWidth = -6 and signedHeight = 5, so the corners are (10,10), (4,10), (4,15),
        /// (10,15).
        /// </summary>
        public override List<Shape2> CreateSegments(ElementGroup group)
        {
            double signedWidth = this.offsetX;
            double signedHeight = -this.offsetY;
            if (base.points.First().X > this.lastPoint.X)
            {
                signedWidth = -this.offsetX;
            }
            if (base.points.First().Y < this.lastPoint.Y)
            {
                signedHeight = this.offsetY;
            }
            // All four edges are built between BeginUpdate and EndUpdate of the layout model.
            this.layoutState.BeginUpdate();
            List<Shape2> list = new List<Shape2>();
            // The edges go along X, then along Y, back along X, and back to the first corner, so
            // neighbouring lines share endpoints and the outline closes.
            list.Add(this.CreateLine(base.points.First(), new Point3D(base.points.First().X + signedWidth, base.points.First().Y, 0.0), group));
            list.Add(this.CreateLine(new Point3D(base.points.First().X + signedWidth, base.points.First().Y, 0.0), new Point3D(base.points.First().X + signedWidth, base.points.First().Y + signedHeight, 0.0), group));
            list.Add(this.CreateLine(new Point3D(base.points.First().X + signedWidth, base.points.First().Y + signedHeight, 0.0), new Point3D(base.points.First().X, base.points.First().Y + signedHeight, 0.0), group));
            list.Add(this.CreateLine(new Point3D(base.points.First().X, base.points.First().Y + signedHeight, 0.0), base.points.First(), group));
            this.layoutState.EndUpdate();
            return list;
        }

        private Shape2 CreateLine(Point3D start, Point3D end, ElementGroup group)
        {
            // Each edge is its own line with exactly two points, colored and rendered by the
            // group.
            AngledLine line = new AngledLine(StringDecoder.DecryptString(65597238), this.manager, true);
            line.AddPoint(start);
            line.AddPoint(end);
            line.Color(group.GetColor());
            // The points and the color are set before Commit, and the renderer is attached after
            // it.
            line.Commit();
            line.Renderer(group);
            return line;
        }

        public override ColorChangedArgs CreateLabelInfo()
        {
            ColorChangedArgs args;
            // A label is offered only while one corner is placed, and null means no label. Both
            // numeric fields start at zero until Measure fills them.
            if (base.points.Count == 1)
            {
                args = new ColorChangedArgs
                {
                    Text = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString4(877434000)),
                    Description = Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513971)),
                    IsRefresh = true,
                    Payload = 0,
                    OldValue = 0
                };
                return args;
            }
            return null;
        }

        public override ColorChangedArgs Measure(Point3D point, Shape2 shape)
        {
            if (base.points.Count == 1)
            {
                // Payload is the horizontal distance, from the first point to the pointer's X at
                // the first point's Y. OldValue is the vertical one. First (2,3) and pointer (7,1)
                // give 5 and 2.
                ColorChangedArgs args = new ColorChangedArgs
                {
                    Text = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString2(673209617)),
                    Description = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082974082)),
                    IsRefresh = true,
                    Payload = PointMath.Distance(base.points.First(), new Point3D(point.X, base.points.First().Y, 0.0)),
                    OldValue = PointMath.Distance(base.points.First(), new Point3D(base.points.First().X, point.Y, 0.0))
                };
                // The measured sizes also become the offsets, so the segments match the last
                // measurement unless a setter overrides it.
                this.offsetX = (double)args.Payload;
                this.offsetY = (double)args.OldValue;
                return args;
            }
            return null;
        }

        internal static string FormatTime(ref DateTime time, int key1, int key2)
        {
            // The keys are not read. The time uses the current culture's short time pattern.
            return time.ToShortTimeString();
        }

        internal static System.Windows.Point GetMousePosition(MouseEventArgs args, IInputElement relativeTo, int key1, int key2)
        {
            // The position is relative to the given element, and the keys are not read.
            return args.GetPosition(relativeTo);
        }

        internal static void DetachLostFocus(UIElement element, RoutedEventHandler handler, int key1, int key2)
        {
            // Removes the handler from the element's LostFocus event. The keys are not read.
            element.LostFocus -= handler;
        }

        internal static int GetLength(string text, int key1, int key2)
        {
            return text.Length;
        }

        /// <summary>
        /// The lower X, Y or Z of the box, chosen by the keys.
        /// </summary>
        internal static double SelectAxis(ref Rect3D bounds, int key1, int key2)
        {
            // Only the XOR of the two keys matters: 60 selects X, 61 selects Y, and any other
            // value falls back to Z.
            switch (key1 ^ key2)
            {
                case 60:
                    return bounds.X;
                case 61:
                    return bounds.Y;
                default:
                    return bounds.Z;
            }
        }

        internal static bool RectContains(ref Rect3D region, Point3D point, int key1, int key2)
        {
            // Containment is left to Rect3D, and the keys are ignored.
            return region.Contains(point);
        }
    }
}
