/*
 * Interactive tool that places a measurement-style text label from points the user picks. The
 * first placement may snap to a picked circle, arc or line, which also sets the label text and the
 * format string. Each Draw call rebuilds the preview vertex segments through UpdateBuffers,
 * BuildLabelBox and BuildArrow, then draws the text in screen space. Rebuild clears the picked
 * points and the target shape, and BuildRenderItems turns the collected points, text and shape
 * into one TextLabel. The vertex segments and the text renderer belong to this instance and are
 * released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class RouteConnector : DecoderBase
    {
        /// <summary>
        /// Triangle for the arrow head. It points from the second picked point to the first once
        /// two points exist; before that, Draw aims it at the cursor.
        /// </summary>
        BufferSlot arrowSegment;
        /// <summary>
        /// Two corner vertices of the box around the label, in drawing units.
        /// </summary>
        BufferSlot labelSegment;
        TextRenderer textRenderer;
        string labelText;
        /// <summary>
        /// Shared scratch value that BuildLabelBox and Draw overwrite on every frame. BuildLabelBox
        /// holds it in drawing units, while Draw holds the raw measured size.
        /// </summary>
        Rect labelBounds;
        /// <summary>
        /// Zoom level the current text renderer was built for. It starts at 0, so the first Draw
        /// with a nonzero zoom replaces the renderer made in the constructor.
        /// </summary>
        double viewScale;
        /// <summary>
        /// Shape picked at the first placement, or null when the first point landed on nothing.
        /// </summary>
        Shape2 targetShape;
        string formatText;

        LayoutState style;
        public LayoutState GetStyle()
        {
            return style;
        }
        public void SetStyle(LayoutState value)
        {
            style = value;
        }

        /// <summary>
        /// Starts with a two-vertex preview segment at the origin and a millimetre-sized font. Draw
        /// swaps that font for a zoom-scaled one.
        /// </summary>
        public RouteConnector(GeometryManager manager) : base(manager)
        {
            previewBuffer = manager.CreateVertexSegment(2, manager.Device().WriteOnlyUsage(), false);
            manager.UploadData(previewBuffer, new ColoredVertex[]{
                new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(26, 72)),
                new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(336, 258)),
           });
            repeating = false;
            pointsNeeded = -1;
            textRenderer = manager.Device().GetTextRenderer(new System.Drawing.Font("Arial", 3.5f, System.Drawing.GraphicsUnit.Millimeter));
        }
        public override void Dispose()
        {
            geometryManager.ReleaseSegment(previewBuffer);
            geometryManager.ReleaseSegment(arrowSegment);
            geometryManager.ReleaseSegment(labelSegment);
            textRenderer.Dispose();
        }
        public override ColorChangedArgs CreateOptions()
        {
            ColorChangedArgs options;
            options = new ColorChangedArgs();
            options.Text = Localizer.ResourceLookup.GetTranslation("Synchronize to filled area");
            options.IsRefresh = true;
            return options;
        }
        /// <summary>
        /// Clears the picked points and the target shape, and puts back a fresh two-vertex preview
        /// segment. The labelText and formatText fields keep their values.
        /// </summary>
        protected override void Rebuild()
        {
            targetShape = null;
            pickedPoints.Clear();
            geometryManager.ReleaseSegment(previewBuffer);
            geometryManager.ReleaseSegment(labelSegment);
            previewBuffer = geometryManager.CreateVertexSegment(2, geometryManager.Device().WriteOnlyUsage(), false);
            geometryManager.UploadData(previewBuffer, new ColoredVertex[]{
                new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(597, 519)),
                new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(179, 225)),
            });
        }
        /// <summary>
        /// Snapping and text selection run only for the first point, while pickedPoints is still
        /// empty. Later points pass through unchanged.
        /// </summary>
        public override void PlaceLabel(Point3D point, Shape2 shape)
        {
            if (pickedPoints.Count == 0)
            {
                if (shape != null)
                {
                    targetShape = shape;
                    Point3D[] hits;
                    if (shape.Layout() == ShapeKind.Circle)
                    {
                        RoundHandle circle = (RoundHandle)shape;
                        formatText = "Filled.";
                        this.labelText = (circle.Radius * 2).ToString(formatText);
                        // The point moves to whichever of the two circle crossings is nearer. For
                        // example, centre (0,0), radius 5 and point (10,0) give crossings (5,0)
                        // and (-5,0) at distances 5 and 15, so the point becomes (5,0). The label
                        // formats the diameter, 10.
                        hits = new Line2(circle.Center, point).IntersectCircle(circle.Center, circle.Radius);
                        if (PointMath.DistanceBetween(point, hits[0]) < PointMath.DistanceBetween(point, hits[1]))
                            point = hits[0];
                        else
                            point = hits[1];
                    }
                    else if (shape.Layout() == ShapeKind.Arc)
                    {
                        ArcShape3 arc = (ArcShape3)shape;
                        formatText = "Vertical line.";
                        this.labelText = arc.Radius.ToString(formatText);
                        // Same nearest-crossing snap as the circle case, but around the arc's
                        // pivot. The label formats the radius, not the diameter.
                        hits = new Line2(arc.Pivot, point).IntersectCircle(arc.Pivot, arc.Radius);
                        if (PointMath.DistanceBetween(point, hits[0]) < PointMath.DistanceBetween(point, hits[1]))
                            point = hits[0];
                        else
                            point = hits[1];
                    }
                    else if (shape.Layout() == ShapeKind.Line)
                    {
                        formatText = "Line.";
                        this.labelText = ((AngledLine)shape).Rotation().ToString(formatText);
                        // The point is projected onto the infinite line through the shape's first
                        // two points, and the label shows the line's rotation.
                        point = new Line2(shape.Points2()[0], shape.Points2()[1]).ProjectPoint(point);
                    }
                    else
                    {
                        // Other shape kinds get fixed text and leave formatText as it was.
                        labelText = "Extending towards an edge.";
                    }
                }
                else
                {
                    labelText = "Cut.";
                }
            }
            // Fallback used only when no earlier branch or placement set a format.
            if (formatText == null)
                formatText = "Snap to intersection.";
            base.PlaceLabel(point, shape);
        }
        /// <summary>
        /// Builds a filled triangle with its tip on tip. Its base centre lies 3 mm from tip toward
        /// tail, and its two corners sit 1.5 mm to each side, offset by ±90 from the bearing
        /// between the points.
        /// </summary>
        ColoredVertex[] BuildArrow(Point3D tip, Point3D tail, Color color)
        {
            ColoredVertex[] vertices;
            double angle;
            Point3D basePoint;
            double length;
            vertices = new ColoredVertex[3];
            length = 3.0 * CurveMath.OneMillimeter;
            angle = PointMath.BearingTo(tip, tail);
            basePoint = PointMath.OffsetToward(tip, tail, length);
            vertices[0] = new ColoredVertex(tip, color);
            vertices[1] = new ColoredVertex(PointMath.PolarOffset(basePoint, angle + 90, 1.5 * CurveMath.OneMillimeter), color);
            vertices[2] = new ColoredVertex(PointMath.PolarOffset(basePoint, angle - 90, 1.5 * CurveMath.OneMillimeter), color);
            return vertices;
        }
        /// <summary>
        /// The preview line strip holds every picked point plus the live cursor point, so two
        /// picked points give three vertices. The label box is recomputed for the cursor point on
        /// every call.
        /// </summary>
        void UpdateBuffers(Point3D point, Color color)
        {
            ColoredVertex[] vertices;
            geometryManager.ReleaseSegment(previewBuffer);
            previewBuffer = geometryManager.CreateVertexSegment(pickedPoints.Count + 1, geometryManager.Device().WriteOnlyUsage(), false);
            vertices = new ColoredVertex[pickedPoints.Count + 1];
            for (int i = 0; i < pickedPoints.Count; i++)
                vertices[i] = new ColoredVertex(pickedPoints[i], color);
            vertices[vertices.Length - 1] = new ColoredVertex(point, color);
            geometryManager.UploadData(previewBuffer, vertices);
            geometryManager.ReleaseSegment(labelSegment);
            labelSegment = geometryManager.CreateVertexSegment(2, geometryManager.Device().WriteOnlyUsage(), false);
            geometryManager.UploadData(labelSegment, BuildLabelBox(point, color));

            // With two or more points, the arrow runs from the second picked point to the first.
            // With exactly one, Draw builds it toward the cursor instead.
            if (pickedPoints.Count > 1)
            {
                geometryManager.ReleaseSegment(arrowSegment);
                arrowSegment = geometryManager.CreateVertexSegment(6, geometryManager.Device().WriteOnlyUsage(), false);
                geometryManager.UploadData(arrowSegment, BuildArrow(pickedPoints[0], pickedPoints[1], color));
            }
        }
        /// <summary>
        /// The measured text size is divided by the zoom level to turn it into drawing units. The
        /// box is then centred horizontally on an anchor 1 mm above point and sits above that
        /// anchor. For example, 40×10 measured at zoom 2 gives a 20×5 box.
        /// </summary>
        ColoredVertex[] BuildLabelBox(Point3D point, Color color)
        {
            Point3D anchor;
            Matrix transform;
            Point3D topLeft, bottomRight;
            ColoredVertex[] vertices;
            anchor = new Point3D(point.X, point.Y + CurveMath.OneMillimeter, 0);
            transform = Matrix.Identity;
            labelBounds = textRenderer.MeasureText(labelText);
            labelBounds.Scale(1.0 / geometryManager.Device().CurrentCamera().GetZoomLevel(), 1.0 / geometryManager.Device().CurrentCamera().GetZoomLevel());
            transform.Translate(-labelBounds.Width / 2, -labelBounds.Height);
            transform.Translate(anchor.X, anchor.Y);
            labelBounds.Transform(transform);
            topLeft = PointMath2.AsPoint3D(labelBounds.TopLeft);
            bottomRight = PointMath2.AsPoint3D(labelBounds.BottomRight);
            // The box widens to include point.X, so the cursor never falls outside it
            // horizontally. Both corners then drop by 1 mm.
            topLeft = new Point3D(Math.Min(topLeft.X, point.X), topLeft.Y - CurveMath.OneMillimeter, 0);
            bottomRight = new Point3D(Math.Max(bottomRight.X, point.X), bottomRight.Y - CurveMath.OneMillimeter, 0);
            vertices = new ColoredVertex[]
            {
                new ColoredVertex(topLeft, color),
                new ColoredVertex(bottomRight, color),
            };
            return vertices;
        }
        public override void Draw(Point3D point, Color color, Shape2 shape)
        {
            // Nothing is drawn until the first point has been picked.
            if (pickedPoints.Count == 0)
                return;
            // The font size in world units follows the zoom, so the renderer is rebuilt only when
            // the zoom changes.
            if (viewScale != geometryManager.Device().CurrentCamera().GetZoomLevel())
            {
                viewScale = geometryManager.Device().CurrentCamera().GetZoomLevel();
                textRenderer.Dispose();
                textRenderer = geometryManager.Device().GetTextRenderer(new System.Drawing.Font("Arial", (float)(viewScale * 3.5), System.Drawing.GraphicsUnit.World));
            }

            textRenderer.SetIsEnabled(false);
            this.UpdateBuffers(point, color);
            geometryManager.SetTopology(previewBuffer, geometryManager.Device().LineStripPrimitiveType());
            if (pickedPoints.Count == 1)
            {
                geometryManager.ReleaseSegment(arrowSegment);
                arrowSegment = geometryManager.CreateVertexSegment(6, geometryManager.Device().WriteOnlyUsage(), false);
                geometryManager.UploadData(arrowSegment, BuildArrow(pickedPoints[0], point, color));
            }
            geometryManager.SetOffsetRange(arrowSegment, geometryManager.Device().TriangleListPrimitive(), 0, 1);
            geometryManager.SetOffsetRange(labelSegment, geometryManager.Device().LineStripPrimitive(), 0, 1);

            Point3D anchor;
            SlimDX.Vector2 screenPoint;
            Matrix3D textTransform;
            // The text is placed in screen space: the anchor 1 mm above the cursor is converted to
            // screen coordinates. Offsetting by half the width and the full height centres the
            // text just above that anchor.
            anchor = new Point3D(point.X, point.Y + CurveMath.OneMillimeter, 0);
            screenPoint = geometryManager.Device().CurrentCamera().DrawingToScreen(anchor.X, anchor.Y);
            textTransform = Matrix3D.Identity;
            textTransform.Translate(new Vector3D(screenPoint.X, screenPoint.Y, 0));
            labelBounds = textRenderer.MeasureText(labelText);
            textRenderer.SetWorldMatrix(textTransform);
            textRenderer.DrawTextAt(labelText, color, -labelBounds.Width / 2, -labelBounds.Height);
        }
        /// <summary>
        /// Produces a single TextLabel that carries the target shape, format name, text, every
        /// picked point and the group's colour.
        /// </summary>
        public override List<Shape2> BuildRenderItems(ElementGroup group)
        {
            TextLabel label;
            List<Shape2> items;
            items = new List<Shape2>();
            label = new TextLabel("Fill", geometryManager, true);
            label.SetSource(targetShape);
            label.Name(formatText);
            label.SetText(labelText);
            // The label takes its text from the shape only when a shape was picked at the first
            // placement.
            label.SetAutoText(targetShape != null);
            label.Points2().AddRange(pickedPoints);
            label.Color(group.GetColor());
            label.Commit();
            label.Renderer(group);
            items.Add(label);
            return items;
        }
    }
}
