/*
 * Previews a circle while the user picks points and then turns the result into a single ball node.
 * Picks build up in the base class's points list. On each cursor move, AddColoredPoint briefly
 * appends the cursor position, recomputes center, radius and outline for the current mode, uploads
 * the outline (and, in three-point mode, guide lines) to GPU meshes, draws a distance label, and
 * then removes the cursor point again. Once pointCount picks exist, AddPoint marks the stroke
 * finished, and SplitStroke builds the ball from the center and radius left by the last update. In
 * center-only mode the Radius setter supplies the radius, so it must be set before the outline is
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using SlimDX;


namespace Geometry
{
    public class TrajectoryView : PathRendererBase
    {
        /// <summary>
        /// Assigning through State also sets pointCount and showGuide; the constructor sets the
        /// field directly.
        /// </summary>
        private CircleInputMode mode;
        private Polyline3D outline; // Outline of the circle being previewed.
        /// <summary>
        /// Recomputed on every preview in center-and-rim and three-point modes; in center-only mode
        /// only the Radius setter changes it.
        /// </summary>
        private double radius;
        private BufferSlice guideBuffer; // Lines between the picked points in three-point mode.
        private bool showGuide;
        /// <summary>
        /// Holds the center from the most recent update, which SplitStroke reads.
        /// </summary>
        private Point3D center;
        private TextRendererBase textRenderer; // Font for displaying the radius label.

        /// <summary>
        /// pointCount is the number of picks that completes the circle. Only three-point mode shows
        /// guide lines. Any other enum value leaves pointCount and showGuide as they were.
        /// </summary>
        public CircleInputMode State
        {
            get { return this.mode; }
            set
            {
                this.mode = value;
                if (this.mode == CircleInputMode.CenterAndRim)
                {
                    this.pointCount = 2;
                    this.showGuide = false;
                }
                else if (this.mode == CircleInputMode.CenterOnly)
                {
                    this.pointCount = 1;
                    this.showGuide = false;
                }
                else if (this.mode == CircleInputMode.ThreePoints)
                {
                    this.pointCount = 3;
                    this.showGuide = true;
                }
            }
        }

        public double Radius
        {
            set { this.radius = value; }
        }

        /// <summary>
        /// Both meshes start as placeholders with every vertex at the origin, so they exist before
        /// any preview replaces them. Default mode is center-and-rim with 2 points, and showGuide
        /// keeps its default of false.
        /// </summary>
        public TrajectoryView(BufferManager manager) : base(manager)
        {
            outline = new Polyline3D();
            this.options = manager.AllocateMesh(2, manager.Device2().GetVertexFormat(), true);
            manager.UploadData(this.options, new ColoredVertex[] {
                new ColoredVertex(new Point3D(0, 0, 0), System.Windows.Media.Colors.Black),
                new ColoredVertex(new Point3D(0, 0, 0), System.Windows.Media.Colors.Black) });
            this.guideBuffer = manager.AllocateMesh(3, manager.Device2().GetVertexFormat(), true);
            manager.UploadData(this.guideBuffer, new ColoredVertex[] {
                new ColoredVertex(new Point3D(0, 0, 0), System.Windows.Media.Colors.Black),
                new ColoredVertex(new Point3D(0, 0, 0), System.Windows.Media.Colors.Black),
                new ColoredVertex(new Point3D(0, 0, 0), System.Windows.Media.Colors.Black) });
            isSealed = false;
            mode = CircleInputMode.CenterAndRim;
            pointCount = 2;
            // The font name and size are read from the property bag, with the size falling back to
            // 8.
            textRenderer = manager.Device2().CreateTextRenderer(new System.Drawing.Font(
                PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeString4(978986537), StringDecoder.DecryptString(428063013)),
                PropertyBag2.Instance.GetFloat(StringDecoder.DecodeString4(978986536), 8f)));
        }

        public override void Dispose()
        {
            // The text renderer is released before the base class disposes its own resources.
            textRenderer.Dispose();
            base.Dispose();
        }

        public override void AddPoint(Point3D point, PathNode node)
        {
            // The base call stores the pick first, so the count checks below include it.
            base.AddPoint(point, node);
            // In center-only mode the single pick is the center.
            if (this.mode == CircleInputMode.CenterOnly)
            {
                this.UpdateFromCenter();
            }
            // Reaching the target count marks the stroke finished; for example, the third pick in
            // three-point mode.
            if (pointCount == points.Count)
            {
                isFinished = true;
            }
        }

        /// <summary>
        /// Releases the current meshes and replaces them with the same origin-filled placeholders
        /// the constructor makes, discarding any previewed outline or guide.
        /// </summary>
        protected override void ResetPointCount()
        {
            this.context.ReleaseMesh(this.options);
            this.options = this.context.AllocateMesh(2, this.context.Device2().GetVertexFormat(), true);
            this.context.UploadData(this.options, new ColoredVertex[] {
                new ColoredVertex(new Point3D(0, 0, 0), System.Windows.Media.Colors.Black),
                new ColoredVertex(new Point3D(0, 0, 0), System.Windows.Media.Colors.Black) });

            this.context.ReleaseMesh(this.guideBuffer);
            this.guideBuffer = this.context.AllocateMesh(3, this.context.Device2().GetVertexFormat(), true);
            this.context.UploadData(this.guideBuffer, new ColoredVertex[] {
                new ColoredVertex(new Point3D(0, 0, 0), System.Windows.Media.Colors.Black),
                new ColoredVertex(new Point3D(0, 0, 0), System.Windows.Media.Colors.Black),
                new ColoredVertex(new Point3D(0, 0, 0), System.Windows.Media.Colors.Black) });
        }

        /// <summary>
        /// Appending the cursor point lets the mode handlers see the would-be full set. For
        /// example, in center-and-rim mode with one pick, points becomes [center, cursor] and the
        /// radius becomes their distance. The point is removed at the end, so the real picks are
        /// unchanged.
        /// </summary>
        private void UpdatePreview(Point3D point, Color color)
        {
            if (points.Count > 0)
            {
                // Cleared first, so if the handler's conditions fail the outline stays empty and
                // no mesh is uploaded.
                this.outline.Clear();
                points.Add(point);
                switch (this.mode)
                {
                    case CircleInputMode.CenterAndRim:
                        this.UpdateFromCenterAndRim();
                        break;
                    case CircleInputMode.ThreePoints:
                        this.UpdateFromThreePoints();
                        break;
                    case CircleInputMode.CenterOnly:
                        this.UpdateFromCenter();
                        break;
                }

                if (outline.Count > 1)
                {
                    // The mesh is reallocated at the outline's exact vertex count, because that
                    // count changes with radius and scale.
                    this.context.ReleaseMesh(this.options);
                    this.options = this.context.AllocateMesh(this.outline.Count, this.context.Device2().GetVertexFormat(), true);
                    ColoredVertex[] vertices = new ColoredVertex[outline.Count];
                    for (int index = 0; index < this.outline.Count; index++)
                    {
                        vertices[index] = new ColoredVertex(this.outline[index], color);
                    }
                    this.context.UploadData(this.options, vertices);
                }

                if (this.showGuide)
                {
                    // One pick plus the cursor gives a single segment; two picks plus the cursor
                    // give a closed triangle, whose fourth vertex repeats points[0].
                    if (this.points.Count == 2)
                    {
                        this.context.ReleaseMesh(this.guideBuffer);
                        this.guideBuffer = this.context.AllocateMesh(2, this.context.Device2().GetVertexFormat(), true);
                        this.context.UploadData(this.guideBuffer, new ColoredVertex[] {
                            new ColoredVertex(this.points[0], PathNode.MidColor),
                            new ColoredVertex(this.points[1], PathNode.MidColor) });
                    }
                    else if (this.points.Count == 3)
                    {
                        this.context.ReleaseMesh(this.guideBuffer);
                        this.guideBuffer = this.context.AllocateMesh(4, this.context.Device2().GetVertexFormat(), true);
                        this.context.UploadData(this.guideBuffer, new ColoredVertex[] {
                            new ColoredVertex(this.points[0], PathNode.MidColor),
                            new ColoredVertex(this.points[1], PathNode.MidColor),
                            new ColoredVertex(this.points[2], PathNode.MidColor),
                            new ColoredVertex(this.points[0], PathNode.MidColor) });
                    }
                }
                // Removes the temporary cursor point added above.
                this.points.RemoveAt(this.points.Count - 1);
            }
        }

        public override void AddColoredPoint(Point3D point, Color color, PathNode node)
        {
            // Nothing is previewed until the first real pick exists.
            if (points.Count == 0)
            {
                return;
            }

            this.UpdatePreview(point, color);

            if (this.outline.Count > 0)
            {
                // The label sits 5 pixels right and below the cursor's screen projection. It shows
                // the distance from the first pick to the cursor, rounded to 2 decimals, which
                // equals the radius in center-and-rim mode.
                Vector2 screen = this.context.Device2().GetCamera().ToScreen(point.X, point.Y);
                Point3D labelPosition = new Point3D(screen.X + 5f, screen.Y + 5f, 0);
                double value = Math.Round(Point3DExtensions.Distance3D(this.points.First(), point), 2);
                this.textRenderer.DrawText(value.ToString(), PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecryptString(428063067), System.Windows.Media.Colors.Black), labelPosition);
                // Submits the outline mesh for drawing with the device's primitive type.
                this.context.SetIndexData(this.options, this.context.Device2().GetPrimitiveType());
            }

            // The guide mesh is submitted even when it still holds placeholder vertices.
            if (this.showGuide && this.points.Count > 0)
            {
                this.context.SetIndexData(this.guideBuffer, this.context.Device2().GetPrimitiveType());
            }
        }

        /// <summary>
        /// Always returns a one-element list: a ball with the stored center, the stored radius and
        /// the layer's fill color, finished and attached to the layer.
        /// </summary>
        public override List<PathNode> SplitStroke(Layer3 layer)
        {
            List<PathNode> result = new List<PathNode>();
            BallNode ball = new BallNode(StringDecoder.DecryptString2(920046895), this.context, true);
            ball.GetPointSet().Add(this.center);
            ball.SetRadius(this.radius);
            ball.SetFillColor(layer.FillColor);
            ball.Finish();
            ball.ApplyHostCanvas(layer);
            result.Add(ball);
            return result;
        }

        /// <summary>
        /// Returns a hit with size 0 only in center-and-rim mode with exactly one pick; otherwise
        /// it returns null.
        /// </summary>
        public override Hit FinishSegment()
        {
            if (this.State == CircleInputMode.CenterAndRim)
            {
                if (this.points.Count == 1)
                {
                    Hit hit = new Hit();
                    hit.Resource = DocumentManager.Catalog.Lookup(StringDecoder.DecodeString4(978986540));
                    hit.Visible = true;
                    hit.Size = 0;
                    return hit;
                }
            }
            return null;
        }

        public override Hit BeginSegment(Point3D point, PathNode node)
        {
            if (this.State == CircleInputMode.CenterAndRim)
            {
                if (this.points.Count == 1)
                {
                    Hit hit = new Hit();
                    hit.Resource = DocumentManager.Catalog.Lookup(StringDecoder.DecryptString2(920046746));
                    hit.Visible = true;
                    // Size is the diameter. A center at (0,0,0) and a point at (3,4,0) are 5
                    // apart, giving 10.
                    hit.Size = Point3DExtensions.Distance3D(this.points[0], point) * 2;
                    return hit;
                }
            }
            return null;
        }

        private void BuildOutline()
        {
            // Derives a starting edge point from the center, the value 0 and the radius, then
            // samples an arc from it around the center's X and Y using the shared scale.
            Point3D edge = Point3DExtensions.OffsetByPolar(this.center, 0, this.radius);
            List<double[]> samples = CurveGeometry.SampleArcByStep(edge.X, edge.Y, edge.Z, this.center.X, this.center.Y, PathNode.GetSharedScale());
            outline.Clear();
            foreach (double[] sample in samples)
            {
                // Samples are flattened to Z = 0 whatever the center's Z is.
                outline.Add(new Point3D(sample[0], sample[1], 0));
            }
        }

        private void UpdateFromCenterAndRim()
        {
            // Needs exactly a center and a rim point; the first is the center and the distance to
            // the last is the radius.
            if (points.Count == 2)
            {
                this.center = points.First();
                this.radius = Point3DExtensions.Distance3D(points.First(), points.Last());
                this.BuildOutline();
            }
        }

        private void UpdateFromCenter()
        {
            // Keeps the existing radius and only moves the center.
            if (points.Count == 1)
            {
                this.center = points.First();
                this.BuildOutline();
            }
        }

        private void UpdateFromThreePoints()
        {
            // All three points must differ; if any two match, center, radius and outline are left
            // as they were, and the cleared outline stays empty.
            if ((points.Count == 3) && (points[0] != points[1]) && (points[0] != points[2]) && (points[1] != points[2]))
            {
                this.center = CurveGeometry.InterpolateSpline(points[0], points[1], points[2]);
                // The radius is the distance from the first pick to the computed center.
                this.radius = Point3DExtensions.Distance3D(points.First(), this.center);
                this.BuildOutline();
            }
        }

        /// <summary>
        /// Returns the character at index; key1 and key2 do not affect the result.
        /// </summary>
        internal static char DecodeChar(string text, int index, int key1, int key2)
        {
            return text[index];
        }
    }
}
