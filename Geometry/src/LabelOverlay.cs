/*
 * Builds an interactive label that points at a drawing item. The first picked point chooses the
 * item and sets the label text and number format, and it snaps that point onto the item. Each
 * repaint then rebuilds three meshes: a polyline through the picked points and the cursor, an
 * arrowhead at the first point, and an underline under the text. The text itself is drawn at the
 * cursor in screen space. QuerySegments turns the buffered points and text into one
 * LabeledDimension. It relies on AddPoint having run first, because PaintPoint does nothing while
 * the point buffer is empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;
using SlimDX;

namespace Geometry
{
    public class LabelOverlay : ToolPathBuilder
    {
        /// <summary>
        /// Arrowhead triangle mesh, filled from GetText.
        /// </summary>
        ResourceHandle Lines;
        /// <summary>
        /// Underline mesh under the label text, filled from GetLine.
        /// </summary>
        ResourceHandle RadiusLines;

        TextLayer measureFont;
        string MeasureText;
        System.Windows.Rect MeasureRect;
        /// <summary>
        /// Em size the current measureFont was built for. It starts at 0, so the first PaintPoint
        /// rebuilds the font in world units unless the view reports an em size of 0.
        /// </summary>
        double lastEmScale;

        DrawingItem selectedItem;
        string formatString;
        ClusterBuilder cluster;

        /// <summary>
        /// Points and Appearance read and write the same cluster field.
        /// </summary>
        public ClusterBuilder Points
        {
            get { return cluster; }
        }
        public ClusterBuilder Appearance
        {
            set { cluster = value; }
        }

        /// <summary>
        /// Starts with a two-vertex placeholder polyline at the origin, and StepCounter at -1.
        /// </summary>
        public LabelOverlay(VertexBufferManager doc)
            : base(doc)
        {
            Options = doc.CreatePointMesh(2, doc.Context.GetDefaultFlags(), false);
            doc.SetVertexData<ColoredVertex>(Options, new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(327, 309)), new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(315, 329)) });
            Aborted = false;
            StepCounter = -1;
            measureFont = doc.Context.CreateFont(new Font(StringDecoder.Decrypt(957506160), 3.5f, GraphicsUnit.Millimeter));
        }
        public override void Dispose()
        {
            Context.RemoveMesh(Options);
            Context.RemoveMesh(Lines);
            Context.RemoveMesh(RadiusLines);
            measureFont.Dispose();
        }
        public override EditRequestArgs GetResult()
        {
            EditRequestArgs res = new EditRequestArgs();
            res.Text = Localizer.Creator.GetString(StringDecoder.ResolveString(1017064584));
            res.IsRequested = true;
            return res;
        }
        /// <summary>
        /// Drops the picked item, format and points, then swaps the polyline for a fresh two-vertex
        /// placeholder. This gives the next label the same blank start as the constructor.
        /// </summary>
        protected override void ResetStepCounter()
        {
            selectedItem = null;
            formatString = null;
            PointBuffer.Clear();
            Context.RemoveMesh(Options);
            Context.RemoveMesh(RadiusLines);

            Options = Context.CreatePointMesh(2, Context.Context.GetDefaultFlags(), false);
            Context.SetVertexData<ColoredVertex>(Options, new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(19, 97)), new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(74, 56)) });
        }
        /// <summary>
        /// Only the first point in the buffer picks the item and sets the text. Later points are
        /// passed to the base unchanged.
        /// </summary>
        public override void AddPoint(Point3D point, DrawingItem obj)
        {
            if (PointBuffer.Count == 0)
            {
                if (obj != null)
                {
                    selectedItem = obj;

                    if (obj.Transform == ElementKind.Circle)
                    {
                        CircleShape circle = (CircleShape)obj;

                        formatString = StringDecoder.DecodeString2(1906432716);
                        double diameter = circle.Radius * 2;
                        MeasureText = diameter.ToString(formatString);

                        // Casts a ray from the centre through the click and keeps whichever of the
                        // two circle hits is nearer. For example, with centre (0,0), radius 5 and
                        // a click at (8,0), the hits are (5,0) at distance 3 and (-5,0) at
                        // distance 13, so (5,0) is used. The code reads indices 0 and 1, so the
                        // call must return at least two points.
                        Point3D[] a = new Line2(circle.Center, point).IntersectCircle(circle.Center, circle.Radius);

                        if (VectorMath.Distance(point, a[0]) < VectorMath.Distance(point, a[1]))
                        {
                            point = a[0];
                        }
                        else
                        {
                            point = a[1];
                        }
                    }
                    else if (obj.Transform == ElementKind.Arc)
                    {
                        ArcItem arc = (ArcItem)obj;

                        formatString = StringDecoder.DecodeString2(1906432719);
                        double radius = arc.Angle;
                        MeasureText = radius.ToString(formatString);

                        Point3D[] arcHits = new Line2(arc.Center, point).IntersectCircle(arc.Center, arc.Angle);

                        if (VectorMath.Distance(point, arcHits[0]) < VectorMath.Distance(point, arcHits[1]))
                        {
                            point = arcHits[0];
                        }
                        else
                        {
                            point = arcHits[1];
                        }
                    }
                    else if (obj.Transform == ElementKind.Line)
                    {
                        formatString = StringDecoder.DecodeString6(224054169);
                        double totalLength = ((LineItem)obj).Rotation;
                        MeasureText = totalLength.ToString(formatString);

                        // Moves the click onto the line through the item's first two points.
                        point = new Line2(obj.Points[0], obj.Points[1]).ProjectPoint(point);
                    }
                    else
                    {
                        MeasureText = StringDecoder.DecodeString4(1467998836);
                    }
                }
                else
                {
                    MeasureText = StringDecoder.DecryptString(1890623698);
                }
            }

            // Any path that left the format unset still gets a default before the point is stored.
            if (formatString == null)
            {
                formatString = StringDecoder.ResolveString(1017064632);
            }

            base.AddPoint(point, obj);
        }
        /// <summary>
        /// Returns three vertices: the tip at Start, and two base corners placed 3 * Size toward
        /// End and offset ±90° by 1.5 * Size. The result is an arrowhead 3 * Size deep and 3 * Size
        /// wide.
        /// </summary>
        private ColoredVertex[] GetText(Point3D Start, Point3D End, System.Windows.Media.Color color)
        {
            double length;
            double mid;
            Point3D midPoint;

            length = 3 * Tolerances.Size;
            mid = VectorMath.GetAngle(Start, End);
            midPoint = VectorMath.PointTowards(Start, End, length);

            ColoredVertex[] res = new ColoredVertex[3];

            res[0] = new ColoredVertex(Start, color);
            res[1] = new ColoredVertex(VectorMath.PointFromAngle(midPoint, mid + 90, 1.5 * Tolerances.Size), color);
            res[2] = new ColoredVertex(VectorMath.PointFromAngle(midPoint, mid - 90, 1.5 * Tolerances.Size), color);

            return res;
        }
        /// <summary>
        /// Rebuilds the polyline as every buffered point followed by Start, so its vertex count is
        /// PointBuffer.Count + 1. It also rebuilds the underline at Start. Once two points exist,
        /// the arrowhead aims from the first point toward the second rather than toward the cursor.
        /// </summary>
        private void UpdateLines(Point3D Start, System.Windows.Media.Color color)
        {
            Context.RemoveMesh(Options);
            Options = Context.CreatePointMesh(PointBuffer.Count + 1, Context.Context.GetDefaultFlags(), false);

            ColoredVertex[] lines = new ColoredVertex[PointBuffer.Count + 1];

            for (int i = 0; i < PointBuffer.Count; i++)
            {
                lines[i] = new ColoredVertex(PointBuffer[i], color);
            }

            lines[lines.Length - 1] = new ColoredVertex(Start, color);

            Context.SetVertexData<ColoredVertex>(Options, lines);

            Context.RemoveMesh(RadiusLines);
            RadiusLines = Context.CreatePointMesh(2, Context.Context.GetDefaultFlags(), false);
            Context.SetVertexData<ColoredVertex>(RadiusLines, GetLine(Start, color));

            if (PointBuffer.Count > 1)
            {
                Context.RemoveMesh(Lines);
                Lines = Context.CreatePointMesh(6, Context.Context.GetDefaultFlags(), false);
                Context.SetVertexData<ColoredVertex>(Lines, GetText(PointBuffer[0], PointBuffer[1], color));
            }
        }
        private ColoredVertex[] GetLine(Point3D Start, System.Windows.Media.Color color)
        {
            Point3D textPosition = new Point3D(Start.X, Start.Y + Tolerances.Size, 0);
            System.Windows.Media.Matrix textMatrix = System.Windows.Media.Matrix.Identity;

            MeasureRect = measureFont.MeasureText(MeasureText);
            // Divides out the em-size factor that PaintPoint builds into the font size, so the
            // measured text is expressed in drawing units.
            MeasureRect.Scale(1 / Context.Context.ActiveView().GetEmSize(), 1 / Context.Context.ActiveView().GetEmSize());
            // Shifts the rectangle left by half its width and up or down by its height, then moves
            // it to one Size above Start. The text is therefore centred on Start.
            textMatrix.Translate(-MeasureRect.Width / 2, -MeasureRect.Height);
            textMatrix.Translate(textPosition.X, textPosition.Y);
            MeasureRect.Transform(textMatrix);

            Point3D Left = PointMath.ToPoint3D(MeasureRect.BottomLeft);
            Point3D Right = PointMath.ToPoint3D(MeasureRect.BottomRight);

            // Subtracting Size cancels the offset added to textPosition. For a rectangle measured
            // at the origin, the underline's y then equals Start.Y. It spans the text width and is
            // widened to reach Start.X if Start lies outside it.
            Left = new Point3D(Math.Min(Left.X, Start.X), Left.Y - Tolerances.Size, 0);
            Right = new Point3D(Math.Max(Right.X, Start.X), Right.Y - Tolerances.Size, 0);

            ColoredVertex[] t = new ColoredVertex[2];

            t[0] = new ColoredVertex(Left, color);
            t[1] = new ColoredVertex(Right, color);

            return t;
        }
        public override void PaintPoint(Point3D point, System.Windows.Media.Color color, DrawingItem previewItem)
        {
            Vector2 convertToScreen;
            Point3D textMove;
            Matrix3D moveMatrix;

            if (PointBuffer.Count == 0)
            {
                return;
            }

            // A font built for an older em size would draw and measure at the wrong scale, so it
            // is replaced whenever the view's em size changes.
            if (lastEmScale != Context.Context.ActiveView().GetEmSize())
            {
                lastEmScale = Context.Context.ActiveView().GetEmSize();
                measureFont.Dispose();
                measureFont = Context.Context.CreateFont(new Font(StringDecoder.Decrypt(957506160), (float)(lastEmScale * 3.5), GraphicsUnit.World));
            }

            measureFont.SetIsVisible(false);
            UpdateLines(point, color);
            Context.SetIndexRange(Options, Context.Context.GetStripMode());

            // With only one buffered point, UpdateLines leaves the arrowhead alone. Here it is
            // aimed from that point toward the live cursor instead.
            if (PointBuffer.Count == 1)
            {
                Context.RemoveMesh(Lines);
                Lines = Context.CreatePointMesh(6, Context.Context.GetDefaultFlags(), false);
                Context.SetVertexData<ColoredVertex>(Lines, GetText(PointBuffer[0], point, color));
            }

            Context.WriteIndexPair(Lines, Context.Context.GetArrowMode(), 0, 1);
            Context.WriteIndexPair(RadiusLines, Context.Context.GetUnderlineMode(), 0, 1);

            textMove = new Point3D(point.X, point.Y + Tolerances.Size, 0);
            // Converts the text anchor to screen coordinates, because the font is placed with a
            // screen-space transform.
            convertToScreen = Context.Context.ActiveView().Project(textMove.X, textMove.Y);

            moveMatrix = Matrix3D.Identity;
            moveMatrix.Translate(new Vector3D(convertToScreen.X, convertToScreen.Y, 0));

            MeasureRect = measureFont.MeasureText(MeasureText);
            measureFont.SetTransform(moveMatrix);
            // The offsets centre the text horizontally on the anchor, matching the rectangle that
            // GetLine measures for the underline.
            measureFont.DrawTextCore(MeasureText, color, -MeasureRect.Width / 2, -MeasureRect.Height);
        }
        /// <summary>
        /// Produces a single LabeledDimension. It carries the picked item as Tag, the number format
        /// as Name, the label text as script and a copy of the buffered points. Its
        /// circle-dimension flag is set whenever any item was picked, not only for circles. Finish
        /// is called before Layer is assigned.
        /// </summary>
        public override List<DrawingItem> QuerySegments(ShapeGroup2 layer)
        {
            List<DrawingItem> props = new List<DrawingItem>();
            LabeledDimension last = new LabeledDimension(StringDecoder.DecryptString(1890623625), Context, true);
            last.Tag = selectedItem;
            last.Name = formatString;
            last.AddScript(MeasureText);
            last.SetIsCircleDimension(selectedItem != null);
            last.Points.AddRange(PointBuffer);
            last.Color = layer.GetTint();
            last.Finish();
            last.Layer = layer;
            props.Add(last);
            return props;
        }
    }
}
