/*
 * Draws an interactive dimension annotation: a leader line through the clicked points, an
 * arrowhead at the first point, and a text label with an underline at the live cursor point.
 * AddPoint snaps the first point onto the picked circle, arc or line and fixes the label text and
 * its number format. AddColoredPoint then runs on each preview update, rebuilding the line, arrow
 * and underline meshes through UpdateBuffers and drawing the label in screen space. SplitStroke
 * turns the collected points, label text and format into one finished FolderNode linked to the
 * picked node.
 */
namespace Geometry
{
    public class DimensionAnnotation : PathRendererBase
    {
        /// <summary>
        /// Triangle mesh for the arrowhead; it is allocated with six vertices but filled with the
        /// three from BuildArrowHead.
        /// </summary>
        private BufferSlice arrowBuffer;

        /// <summary>
        /// Two-vertex line mesh drawn under the label, rebuilt by UpdateBuffers for each preview
        /// point.
        /// </summary>
        private BufferSlice underlineBuffer;

        private TextRendererBase textRenderer;

        private string labelText;

        /// <summary>
        /// Label rectangle, first set in world units by BuildLabel and then overwritten with the
        /// screen-unit measurement in AddColoredPoint.
        /// </summary>
        private System.Windows.Rect labelBounds;

        /// <summary>
        /// Zoom used to build the current text renderer; it starts at zero, so the first preview
        /// with any non-zero zoom rebuilds the renderer.
        /// </summary>
        private double lastZoom;

        /// <summary>
        /// Node picked with the first point; SplitStroke stores it as the result's tag and marks
        /// the result linked when it is set.
        /// </summary>
        private PathNode referenceNode;

        private string labelFormat;

        private CurvePathBuilder lineStyle;

        /// <summary>
        /// Returns the stored lineStyle builder, not the annotation's point list.
        /// </summary>
        public CurvePathBuilder GetPoints()
        {
            return lineStyle;
        }

        public void SetLineStyle(CurvePathBuilder style)
        {
            lineStyle = style;
        }

        public DimensionAnnotation(BufferManager manager)
            : base(manager)
        {
            // Starts the line mesh with two placeholder vertices at the origin; UpdateBuffers
            // replaces it once preview points exist.
            options = manager.AllocateMesh(2, manager.Device2().VertexFormat(), false);
            ColoredVertex[] vertices = new ColoredVertex[2]
            {
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0), StrokeRenderer.SelectNamedColor(329, 378)),
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0), StrokeRenderer.SelectNamedColor(653, 702))
            };
            manager.UploadData(options, vertices);
            isSealed = false;
            pointCount = -1;
            // The initial font is sized in millimetres; AddColoredPoint replaces this renderer
            // with a world-unit font that scales with zoom.
            textRenderer = manager.Device2().CreateTextRenderer(new System.Drawing.Font(StringDecoder.DecodeString(1390533218), 3.5f, System.Drawing.GraphicsUnit.Millimeter));
        }

        public override void Dispose()
        {
            // Releases all three meshes and the text renderer; after this the annotation must not
            // be drawn again.
            context.ReleaseMesh(options);
            context.ReleaseMesh(arrowBuffer);
            context.ReleaseMesh(underlineBuffer);
            textRenderer.Dispose();
        }

        public override Hit FinishSegment()
        {
            return new Hit
            {
                Message = DocumentManager.Instance.GetString(StringDecoder.DecodeString2(417595539)),
                Success = true
            };
        }

        /// <summary>
        /// Returns the tool to its empty state, so the next AddPoint again takes the first-point
        /// branch and picks a new reference node and format.
        /// </summary>
        protected override void ResetPointCount()
        {
            referenceNode = null;
            labelFormat = null;
            points.Clear();
            context.ReleaseMesh(options);
            context.ReleaseMesh(underlineBuffer);
            // Rebuilds the line mesh with the same two placeholder vertices the constructor
            // uploads.
            options = context.AllocateMesh(2, context.Device2().VertexFormat(), false);
            ColoredVertex[] vertices = new ColoredVertex[2]
            {
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0), StrokeRenderer.SelectNamedColor(842, 889)),
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0), StrokeRenderer.SelectNamedColor(145, 162))
            };
            context.UploadData(options, vertices);
        }

        public override void AddPoint(System.Windows.Media.Media3D.Point3D point, PathNode node)
        {
            // Only the first point sets the label and is snapped; later points are passed on
            // unchanged.
            if (points.Count == 0)
            {
                if (node != null)
                {
                    referenceNode = node;
                    // Circle case: the label is the diameter, and the point is moved onto the
                    // circle along the ray from the centre. Example: centre (0,0), radius 5, click
                    // (10,0) gives intersections (5,0) and (-5,0) at distances 5 and 15, so the
                    // point becomes (5,0) and the label is 10.
                    if (node.GetAnchor() == ShapeKind.Circle)
                    {
                        BallNode ball = (BallNode)node;
                        labelFormat = StringDecoder.DecodeString3(1596659239);
                        labelText = (ball.GetRadius() * 2.0).ToString(labelFormat);
                        System.Windows.Media.Media3D.Point3D[] intersections = new SlopeLine(ball.GetCenter(), point).IntersectCircle(ball.GetCenter(), ball.GetRadius());
                        point = (Point3DExtensions.Distance3D(point, intersections[0]) < Point3DExtensions.Distance3D(point, intersections[1])) ? intersections[0] : intersections[1];
                    }
                    else if (node.GetAnchor() == ShapeKind.Arc)
                    {
                        // Arc case: the value from Rotation() is both the label number and the
                        // radius used for the intersection, and the nearer intersection is kept as
                        // in the circle case.
                        ArcShape arc = (ArcShape)node;
                        labelFormat = StringDecoder.DecodeString3(1596659288);
                        labelText = arc.Rotation().ToString(labelFormat);
                        System.Windows.Media.Media3D.Point3D[] intersections = new SlopeLine(arc.Center(), point).IntersectCircle(arc.Center(), arc.Rotation());
                        point = (Point3DExtensions.Distance3D(point, intersections[0]) < Point3DExtensions.Distance3D(point, intersections[1])) ? intersections[0] : intersections[1];
                    }
                    else if (node.GetAnchor() == ShapeKind.Line)
                    {
                        labelFormat = StringDecoder.ResolveCachedString(1265197017);
                        labelText = ((SweepShape)node).GetOpacity().ToString(labelFormat);
                        // Line case: the point is projected onto the line through the node's first
                        // two points.
                        point = new SlopeLine(node.GetPointSet()[0], node.GetPointSet()[1]).ProjectPoint(point);
                    }
                    else
                    {
                        labelText = StringDecoder.DecodeString4(978986974);
                    }
                }
                else
                {
                    labelText = StringDecoder.DecryptString3(871140295);
                }
            }
            // Cases that set no format fall back to a default here, so SplitStroke always gets a
            // non-null name.
            if (labelFormat == null)
            {
                labelFormat = StringDecoder.DecodeString2(417595552);
            }
            base.AddPoint(point, node);
        }

        private ColoredVertex[] BuildArrowHead(System.Windows.Media.Media3D.Point3D tip, System.Windows.Media.Media3D.Point3D toward, System.Windows.Media.Color color)
        {
            // The arrowhead is three units long and three units wide at its base: the base centre
            // lies three units from the tip toward the other point, and the two corners sit 1.5
            // units either side, at the bearing plus and minus 90.
            double length = 3.0 * CurveGeometry.UnitScale;
            double bearing = Point3DExtensions.Bearing(tip, toward);
            System.Windows.Media.Media3D.Point3D point = Point3DExtensions.OffsetTowards(tip, toward, length);
            return new ColoredVertex[3]
            {
                new ColoredVertex(tip, color),
                new ColoredVertex(Point3DExtensions.OffsetByPolar(point, bearing + 90.0, 1.5 * CurveGeometry.UnitScale), color),
                new ColoredVertex(Point3DExtensions.OffsetByPolar(point, bearing - 90.0, 1.5 * CurveGeometry.UnitScale), color)
            };
        }

        private void UpdateBuffers(System.Windows.Media.Media3D.Point3D point, System.Windows.Media.Color color)
        {
            context.ReleaseMesh(options);
            // The strip holds every stored point plus the live point as its last vertex, so the
            // preview segment follows the cursor.
            options = context.AllocateMesh(points.Count + 1, context.Device2().VertexFormat(), false);
            ColoredVertex[] array = new ColoredVertex[points.Count + 1];
            for (int i = 0; i < points.Count; i++)
            {
                array[i] = new ColoredVertex(points[i], color);
            }
            array[array.Length - 1] = new ColoredVertex(point, color);
            context.UploadData(options, array);
            context.ReleaseMesh(underlineBuffer);
            underlineBuffer = context.AllocateMesh(2, context.Device2().VertexFormat(), false);
            context.UploadData(underlineBuffer, BuildLabel(point, color));
            // With two or more stored points the arrow points from the first toward the second;
            // with one, AddColoredPoint aims it at the live point.
            if (points.Count > 1)
            {
                context.ReleaseMesh(arrowBuffer);
                arrowBuffer = context.AllocateMesh(6, context.Device2().VertexFormat(), false);
                context.UploadData(arrowBuffer, BuildArrowHead(points[0], points[1], color));
            }
        }

        private ColoredVertex[] BuildLabel(System.Windows.Media.Media3D.Point3D point, System.Windows.Media.Color color)
        {
            // The label anchor sits one unit above the point.
            System.Windows.Media.Media3D.Point3D point3D = new System.Windows.Media.Media3D.Point3D(point.X, point.Y + CurveGeometry.UnitScale, 0.0);
            System.Windows.Media.Matrix matrix = System.Windows.Media.Matrix.Identity;
            labelBounds = textRenderer.MeasureText(labelText);
            // MeasureText gives screen units; dividing by zoom gives world units. Example: 20
            // pixels wide at zoom 2 is 10 world units.
            labelBounds.Scale(1.0 / (double)context.Device2().Camera.Zoom(), 1.0 / (double)context.Device2().Camera.Zoom());
            // Centres the rectangle horizontally and places its bottom on the anchor when the
            // measured rectangle starts at the origin. With width 10 and anchor x 100 it spans 95
            // to 105.
            matrix.Translate(0.0 - labelBounds.Width / 2.0, 0.0 - labelBounds.Height);
            matrix.Translate(point3D.X, point3D.Y);
            labelBounds.Transform(matrix);
            System.Windows.Media.Media3D.Point3D start = PointExtensions.ToPoint3D(labelBounds.BottomLeft);
            System.Windows.Media.Media3D.Point3D end = PointExtensions.ToPoint3D(labelBounds.BottomRight);
            // The underline is lowered one unit, which cancels the anchor's one-unit lift, and is
            // widened so it always reaches the point's x even when the point lies outside the
            // label width.
            start = new System.Windows.Media.Media3D.Point3D(System.Math.Min(start.X, point.X), start.Y - CurveGeometry.UnitScale, 0.0);
            end = new System.Windows.Media.Media3D.Point3D(System.Math.Max(end.X, point.X), end.Y - CurveGeometry.UnitScale, 0.0);
            return new ColoredVertex[2]
            {
                new ColoredVertex(start, color),
                new ColoredVertex(end, color)
            };
        }

        public override void AddColoredPoint(System.Windows.Media.Media3D.Point3D point, System.Windows.Media.Color color, PathNode node)
        {
            // Nothing is drawn until AddPoint has stored a first point.
            if (points.Count == 0)
            {
                return;
            }
            // The font is recreated at 3.5 world units times the zoom whenever the zoom changes,
            // so text keeps a steady on-screen size.
            if (lastZoom != (double)context.Device2().Camera.Zoom())
            {
                lastZoom = context.Device2().Camera.Zoom();
                textRenderer.Dispose();
                textRenderer = context.Device2().CreateTextRenderer(new System.Drawing.Font(StringDecoder.DecodeString(1390533218), (float)(lastZoom * 3.5), System.Drawing.GraphicsUnit.World));
            }
            textRenderer.IsEnabled = false;
            UpdateBuffers(point, color);
            // Line-strip indices are set after UpdateBuffers because that call replaces the mesh.
            context.SetIndexData(options, context.Device2().LineStrip());
            if (points.Count == 1)
            {
                context.ReleaseMesh(arrowBuffer);
                arrowBuffer = context.AllocateMesh(6, context.Device2().VertexFormat(), false);
                context.UploadData(arrowBuffer, BuildArrowHead(points[0], point, color));
            }
            context.SetVertexRange(arrowBuffer, context.Device2().TriangleList(), 0, 1);
            context.SetVertexRange(underlineBuffer, context.Device2().LineList(), 0, 1);
            // Uses the same one-unit lift as BuildLabel, then converts to screen coordinates,
            // because the text is drawn in screen space.
            System.Windows.Media.Media3D.Point3D anchor = new System.Windows.Media.Media3D.Point3D(point.X, point.Y + CurveGeometry.UnitScale, 0.0);
            SlimDX.Vector2 vector = context.Device2().Camera.WorldToScreen(anchor.X, anchor.Y);
            System.Windows.Media.Media3D.Matrix3D transform = System.Windows.Media.Media3D.Matrix3D.Identity;
            transform.Translate(new System.Windows.Media.Media3D.Vector3D(vector.X, vector.Y, 0.0));
            labelBounds = textRenderer.MeasureText(labelText);
            textRenderer.Transform = transform;
            // Offsets by half the width and the full height so the text is centred above the
            // anchor, matching the underline that BuildLabel places.
            textRenderer.DrawText(labelText, color, (0.0 - labelBounds.Width) / 2.0, 0.0 - labelBounds.Height);
        }

        public override System.Collections.Generic.List<PathNode> SplitStroke(Layer3 layer)
        {
            System.Collections.Generic.List<PathNode> list = new System.Collections.Generic.List<PathNode>();
            // Produces exactly one node; the label format becomes its name and the label string
            // its text.
            FolderNode obj = new FolderNode(StringDecoder.DecryptString3(871140242), context, true);
            obj.SetTag(referenceNode);
            obj.SetName(labelFormat);
            obj.SetText(labelText);
            obj.SetLinked(referenceNode != null);
            obj.GetPointSet().AddRange(points);
            obj.SetFillColor(layer.FillColor);
            // Finish runs after the points and colour are copied, and before the node is attached
            // to the layer's canvas.
            obj.Finish();
            obj.ApplyHostCanvas(layer);
            list.Add(obj);
            return list;
        }

        /// <summary>
        /// Forwards to Graphics.MeasureCharacterRanges; the two trailing ints are not read.
        /// </summary>
        internal static System.Drawing.Region[] MeasureCharacterRegions(System.Drawing.Graphics a, string b, System.Drawing.Font c, System.Drawing.RectangleF d, System.Drawing.StringFormat e, int g, int h) { return a.MeasureCharacterRanges(b, c, d, e); }
        internal static System.Windows.WindowState GetWindowState(System.Windows.Window a, int b, int c) { return a.WindowState; }
        /// <summary>
        /// Compares the two XPoint values with the == operator.
        /// </summary>
        internal static bool ArePointsEqual(PdfSharp.Drawing.XPoint a, PdfSharp.Drawing.XPoint b, int c, int d) { return a == b; }
        /// <summary>
        /// Reads one 16-bit unsigned value, which BinaryReader takes in little-endian order.
        /// </summary>
        internal static ushort ReadUShort(System.IO.BinaryReader a, int b, int c) { return a.ReadUInt16(); }
        /// <summary>
        /// Returns the desktop work area from SystemParameters.
        /// </summary>
        internal static System.Windows.Rect GetPixelFormat(int a, int b) { return System.Windows.SystemParameters.WorkArea; }
    }
}
