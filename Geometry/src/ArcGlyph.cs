/*
 * Builds an ellipse interactively from picked points and previews it while the cursor moves. In
 * Center mode the first pick is the centre; in Diameter mode the first two picks are the ends of
 * one axis. Either way the second pick sets the full axis length (height) and rotation, and a
 * third pick sets the width from its perpendicular distance to that axis. PaintPoint adds the
 * cursor point to PointBuffer for one redraw, rebuilds the outline and axis meshes, then removes
 * it again. AddPoint sets Completed once StepCounter picks are held, and QuerySegments turns the
 * result into a single shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using SlimDX;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Controls;

namespace Geometry
{
    public class ArcGlyph : ToolPathBuilder
    {
        private TrimMode mode = TrimMode.Center;
        private PointList outline;
        /// <summary>
        /// Full width across the axis set by the second pick, taken from the third pick; it stays 0
        /// until then.
        /// </summary>
        private double width = 0.0;
        /// <summary>
        /// Full length of the axis through the second pick.
        /// </summary>
        private double height = 0.0;
        private double rotation = 0.0;
        private ResourceHandle axisHandle;
        /// <summary>
        /// Only SetArcState turns this on, so the constructor alone draws no axis lines.
        /// </summary>
        private bool showAxes = false;

        private Point3D center = new Point3D();
        private Point3D minorStart = new Point3D();
        private Point3D minorEnd = new Point3D();
        private Point3D majorStart = new Point3D();
        private Point3D majorEnd = new Point3D();

        /// <summary>
        /// Only Center and Diameter need three picks and show axes; any other mode returns early
        /// and keeps the current StepCounter.
        /// </summary>
        public void SetArcState(TrimMode mode)
        {
            this.mode = mode;
            if (this.mode != TrimMode.Center && this.mode != TrimMode.Diameter)
                return;
            this.StepCounter = 3;
            this.showAxes = true;
        }

        public ArcGlyph(VertexBufferManager manager)
          : base(manager)
        {
            this.outline = new PointList();
            this.Options = manager.CreatePointMesh(2, manager.Context.VertexFormat, true);
            manager.SetVertexData(this.Options, new ColoredVertex[] { new ColoredVertex(new Point3D(0.0, 0.0, 0.0), Colors.Red), new ColoredVertex(new Point3D(0.0, 0.0, 0.0), Colors.Red) });
            this.axisHandle = manager.CreatePointMesh(3, manager.Context.VertexFormat, true);
            manager.SetVertexData(this.axisHandle, new ColoredVertex[] { new ColoredVertex(new Point3D(0.0, 0.0, 0.0), Colors.Red), new ColoredVertex(new Point3D(0.0, 0.0, 0.0), Colors.Red), new ColoredVertex(new Point3D(0.0, 0.0, 0.0), Colors.Red) });
            this.Aborted = false;
            this.mode = TrimMode.Center;
            this.StepCounter = 2;
        }

        public override void AddPoint(Point3D point, DrawingItem item)
        {
            base.AddPoint(point, item);
            // Completion is judged after the base class has stored the point, so with StepCounter
            // 3 the third pick finishes the shape.
            if (this.StepCounter == this.PointBuffer.Count)
                this.Completed = true;
        }

        /// <summary>
        /// Swaps both meshes for two-vertex placeholders at the origin, so the next preview starts
        /// with nothing visible.
        /// </summary>
        protected override void ResetStepCounter()
        {
            this.Context.RemoveMesh(this.Options);
            this.Options = this.Context.CreatePointMesh(2, this.Context.Context.VertexFormat, true);
            VertexBufferManager manager1 = this.Context;
            ResourceHandle handle = this.Options;
            ColoredVertex[] vertices = new ColoredVertex[2];
            vertices[0] = new ColoredVertex(new Point3D(0.0, 0.0, 0.0), Colors.Red);
            vertices[1] = new ColoredVertex(new Point3D(0.0, 0.0, 0.0), Colors.Red);
            manager1.SetVertexData(handle, vertices);
            this.Context.RemoveMesh(this.axisHandle);
            this.axisHandle = this.Context.CreatePointMesh(2, this.Context.Context.VertexFormat, true);
            VertexBufferManager manager2 = this.Context;
            ResourceHandle handle1 = this.axisHandle;
            ColoredVertex[] vertices1 = new ColoredVertex[2];
            vertices1[0] = new ColoredVertex(new Point3D(0.0, 0.0, 0.0), Colors.Red);
            vertices1[1] = new ColoredVertex(new Point3D(0.0, 0.0, 0.0), Colors.Black);
            manager2.SetVertexData(handle1, vertices1);
        }

        private void UpdatePreview(Point3D point, System.Windows.Media.Color color)
        {
            // Nothing can be previewed before a first point is fixed.
            if (this.PointBuffer.Count <= 0)
                return;
            this.outline.Clear();
            // The cursor point is added for this redraw only; the last line removes it, so
            // PointBuffer again holds only the committed picks.
            this.PointBuffer.Add(point);
            switch (this.mode)
            {
                case TrimMode.Center:
                    this.UpdateFromCenter();
                    break;
                case TrimMode.Diameter:
                    this.UpdateFromDiameter();
                    break;
            }
            // Until three points are known the outline stays empty, so the previous outline mesh
            // is left as it was.
            if (this.outline.Count >= 2)
            {
                this.Context.RemoveMesh(this.Options);
                this.Options = this.Context.CreatePointMesh(this.outline.Count, this.Context.Context.VertexFormat, true);
                ColoredVertex[] vertices = new ColoredVertex[this.outline.Count];
                for (int index = 0; index < this.outline.Count; ++index)
                    vertices[index] = new ColoredVertex(this.outline[index], color);
                this.Context.SetVertexData(this.Options, vertices);
            }
            if (this.showAxes)
            {
                // With two points only the major axis is known, so two vertices are drawn; with
                // three, both axes use four vertices.
                if (this.PointBuffer.Count == 2)
                {
                    this.Context.RemoveMesh(this.axisHandle);
                    this.axisHandle = this.Context.CreatePointMesh(2, this.Context.Context.VertexFormat, true);
                    VertexBufferManager manager = this.Context;
                    ResourceHandle handle = this.axisHandle;
                    ColoredVertex[] vertices1 = new ColoredVertex[2];
                    vertices1[0] = new ColoredVertex(this.majorStart, DrawingItem.AccentColor);
                    vertices1[1] = new ColoredVertex(this.majorEnd, DrawingItem.AccentColor);
                    manager.SetVertexData(handle, vertices1);
                }
                else if (this.PointBuffer.Count == 3)
                {
                    this.Context.RemoveMesh(this.axisHandle);
                    this.axisHandle = this.Context.CreatePointMesh(4, this.Context.Context.VertexFormat, true);
                    VertexBufferManager manager = this.Context;
                    ResourceHandle handle = this.axisHandle;
                    ColoredVertex[] vertices1 = new ColoredVertex[4];
                    vertices1[0] = new ColoredVertex(this.minorStart, DrawingItem.AccentColor);
                    vertices1[1] = new ColoredVertex(this.minorEnd, DrawingItem.AccentColor);
                    vertices1[2] = new ColoredVertex(this.majorStart, DrawingItem.AccentColor);
                    vertices1[3] = new ColoredVertex(this.majorEnd, DrawingItem.AccentColor);
                    manager.SetVertexData(handle, vertices1);
                }
            }
            this.PointBuffer.RemoveAt(this.PointBuffer.Count - 1);
            GC.Collect();
        }

        /// <summary>
        /// Drawn as a line strip, the outline shows as one closed curve. As a line list, the axis
        /// vertices pair up into separate segments: 0–1 and 2–3.
        /// </summary>
        public override void PaintPoint(Point3D point, System.Windows.Media.Color color, DrawingItem item)
        {
            if (this.PointBuffer.Count == 0)
                return;
            this.UpdatePreview(point, color);
            if (this.outline.Count > 0)
                this.Context.SetIndexRange(this.Options, this.Context.Context.GetLineStrip());
            if (!this.showAxes || this.PointBuffer.Count <= 0)
                return;
            this.Context.SetIndexRange(this.axisHandle, this.Context.Context.LineListMode());
        }

        public override List<DrawingItem> QuerySegments(ShapeGroup2 group)
        {
            List<DrawingItem> itemList = new List<DrawingItem>();
            // The ellipse is described by its centre, sizes and rotation rather than by the
            // preview outline points.
            ArcShape4 shape = new ArcShape4(StringDecoder.DecodeString6(224054228), this.Context, true);
            shape.Points.Add(this.center);
            shape.SetWidth(this.width);
            shape.SetHeight(this.height);
            shape.Width = this.rotation;
            shape.Color = group.GetTint();
            shape.Finish();
            shape.Layer = group;
            itemList.Add(shape);
            return itemList;
        }

        private void BuildOutline()
        {
            this.outline.Clear();
            // Needs both sizes positive; a zero width before the third pick produces no outline.
            if (this.width > 0.0 && this.height > 0.0)
            {
                double halfHeight = this.height / 2.0;
                double halfWidth = this.width / 2.0;
                // The step must be positive for the loop to end. With a step of 0.2, angles run
                // from 2π down to about 0.08, which gives 32 points plus one closing point.
                double angleStep = DrawingItem.DefaultScale * 0.2;
                for (double Degree = 6.283185307179586; Degree >= 0.0; Degree -= angleStep)
                {
                    // Height pairs with the cosine and width with the sine, so before rotation the
                    // height lies along X. RotatePoint then turns each point about the centre.
                    Point3D point = new Point3D(this.center.X + halfHeight * Math.Cos(Degree), this.center.Y + halfWidth * Math.Sin(Degree), 0.0);
                    this.outline.Add(VectorMath.RotatePoint(this.center, this.rotation, point));
                }
                // Repeating the first point closes the strip so the last segment meets the start.
                this.outline.Add(this.outline.FirstPoint());
                // The four axis ends sit at offsets of 0, 90, 180 and 270 from the direction
                // -rotation, each at half of the matching size.
                this.majorStart = VectorMath.PointAtAngle(this.center, -this.rotation + 0.0, this.height / 2.0);
                this.minorStart = VectorMath.PointAtAngle(this.center, -this.rotation + 90.0, this.width / 2.0);
                this.majorEnd = VectorMath.PointAtAngle(this.center, -this.rotation + 180.0, this.height / 2.0);
                this.minorEnd = VectorMath.PointAtAngle(this.center, -this.rotation + 270.0, this.width / 2.0);
            }
        }

        private void UpdateFromCenter()
        {
            if (this.PointBuffer.Count < 2)
                return;
            this.center = this.PointBuffer[0];
            // Negating the angle makes -rotation point back at the second pick, so majorStart
            // lands on that pick.
            this.rotation = -VectorMath.AngleBetween(this.center, this.PointBuffer[1]);
            this.height = VectorMath.Distance(this.center, this.PointBuffer[1]) * 2.0;
            this.majorStart = VectorMath.PointAtAngle(this.center, -this.rotation + 0.0, this.height / 2.0);
            this.majorEnd = VectorMath.PointAtAngle(this.center, -this.rotation + 180.0, this.height / 2.0);
            if (this.PointBuffer.Count != 3)
                return;
            // The width is twice the distance from the third point to the line through the
            // center and the axis end. For (-8,6) that distance is 10, so the width is 20.
            this.width = DistanceToAxisLine(this.PointBuffer[2], this.center, this.PointBuffer[1]) * 2.0;
            this.BuildOutline();
        }

        private void UpdateFromDiameter()
        {
            if (this.PointBuffer.Count < 2)
                return;
            // Picks (0,0) and (10,0) give centre (5,0) and height 2 × 5 = 10, which is the full
            // distance between the two picks.
            this.center = VectorMath.Midpoint(this.PointBuffer[0], this.PointBuffer[1]);
            this.rotation = -VectorMath.AngleBetween(this.center, this.PointBuffer[1]);
            this.height = VectorMath.Distance(this.center, this.PointBuffer[1]) * 2.0;
            this.majorStart = VectorMath.PointAtAngle(this.center, -this.rotation + 0.0, this.height / 2.0);
            this.majorEnd = VectorMath.PointAtAngle(this.center, -this.rotation + 180.0, this.height / 2.0);
            if (this.PointBuffer.Count != 3)
                return;
            this.width = DistanceToAxisLine(this.PointBuffer[2], this.center, this.PointBuffer[1]) * 2.0;
            this.BuildOutline();
        }

        private static double DistanceToAxisLine(Point3D point, Point3D lineStart, Point3D lineEnd)
        {
            double dx = lineEnd.X - lineStart.X;
            double dy = lineEnd.Y - lineStart.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            // If the two line points coincide there is no direction, so the plain distance to
            // lineStart is returned instead.
            if (length == 0.0)
                return Math.Sqrt((point.X - lineStart.X) * (point.X - lineStart.X) + (point.Y - lineStart.Y) * (point.Y - lineStart.Y));
            // The cross product of the line direction and the offset, divided by the line length,
            // gives the perpendicular distance. For point (2,5) and line (0,0)–(4,0), |4·5 − 0·2|
            // / 4 = 5.
            return Math.Abs(dx * (point.Y - lineStart.Y) - dy * (point.X - lineStart.X)) / length;
        }
    }
}
