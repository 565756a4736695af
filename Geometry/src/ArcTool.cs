/*
 * Builds a straight two-point segment that can be made tangent to circles and arcs, and previews
 * it with an angle and length label while the cursor moves. AddPoint collects clicks into
 * PointBuffer. Holding Control over a circle or arc records that item as firstCurve or
 * secondCurve. UpdateTangent, or TangentBetweenCurves when both ends are curves, then recomputes
 * startPoint and endPoint from the cursor. PaintPoint runs the same math for the preview and
 * writes both ends into the Options mesh, and QuerySegments turns the two buffered points into one
 * LineItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows.Input;
using SlimDX;

namespace Geometry
{
    public class ArcTool : ToolPathBuilder
    {
        /// <summary>
        /// Holds the label for the angle and length readout; Dispose releases it before the base
        /// class.
        /// </summary>
        private TextLayer textLayer;

        private DrawingItem firstCurve = null;
        private DrawingItem secondCurve = null;
        /// <summary>
        /// Set when the first click picked a curve with Control held. It survives completion and is
        /// cleared only by ResetStepCounter, so PaintPoint keeps using the tangent math until then.
        /// </summary>
        private bool startsOnCurve = false;
        private Point3D startPoint;
        private Point3D endPoint;
        /// <summary>
        /// Cursor position at the first curve pick. Where two tangent candidates exist on the first
        /// curve, the one nearer this point is kept. ResetStepCounter leaves it untouched, and the
        /// next first-curve pick overwrites it.
        /// </summary>
        private Point3D anchorPoint;

        public ArcTool(VertexBufferManager manager)
            : base(manager)
        {
            // The preview is a two-vertex mesh, one vertex for each end of the segment, and both
            // vertices start at the origin.
            this.Options = manager.CreatePointMesh(2, manager.Context.LineFormat(), false);
            manager.SetVertexData(Options, new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(763, 649)), new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(109, 31)) });
            Aborted = true;
            // A StepCounter of 2 matches the two points that AddPoint collects before it sets
            // Completed.
            StepCounter = 2;

            // The font family and size are read from the settings store, with 8 passed as the size
            // fallback.
            this.textLayer = manager.Context.CreateTextLayer(new System.Drawing.Font(SettingsStore2.FieldAccessor.GetString(StringDecoder.ResolveString(1017064724), StringDecoder.DecodeString(540081716)), SettingsStore2.FieldAccessor.GetFloat(StringDecoder.ResolveString(1017064727), 8f)));
        }

        public override void Dispose()
        {
            this.textLayer.Dispose();
            base.Dispose();
        }

        protected override void ResetStepCounter()
        {
            // Both preview vertices collapse to the origin, so no stale segment stays on screen.
            Context.SetIndexData(Options, new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(936, 986)), new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(453, 439)) });

            startsOnCurve = false;
            firstCurve = null;
            secondCurve = null;
            Aborted = true;

            startPoint = new Point3D();
            endPoint = new Point3D();
        }

        // The canvas clears the tool's points and curve picks under this name.
        public void ClearPoints()
        {
            Reset();
        }

        public override void AddPoint(Point3D point, DrawingItem item)
        {
            // With Control held over a circle or arc, the click picks the curve instead of placing
            // a free point.
            if ((ZigzagPattern.ReadModifierKeys(859, 857) & ModifierKeys.Control) == ModifierKeys.Control
                && item != null
                && (item.Transform == ElementKind.Circle || item.Transform == ElementKind.Arc))
            {
                // A first curve is picked only while nothing is buffered. UpdateTangent then puts
                // startPoint at a tangent point seen from the click, and the buffer restarts with
                // just that point.
                if (firstCurve == null && PointBuffer.Count == 0)
                {
                    this.firstCurve = item;
                    this.startsOnCurve = true;

                    this.anchorPoint = point;

                    UpdateTangent(point, item);

                    PointBuffer.Clear();

                    PointBuffer.Add(startPoint);
                }
                else if (this.secondCurve == null)
                {
                    this.secondCurve = item;
                    UpdateTangent(point, item);
                    PointBuffer.Clear();
                    PointBuffer.Add(startPoint);

                    PointBuffer.Add(endPoint);
                }
            }
            else if (firstCurve == null)
            {
                // With no first curve picked, the click is a plain point handled by the base
                // builder.
                base.AddPoint(point, item);
            }
            else
            {
                // This is a click after a first-curve pick without a Control curve pick. The item
                // may be null or not a curve, and UpdateTangent then ends the segment at the
                // clicked point.
                if (this.secondCurve == null)
                {
                    this.secondCurve = item;
                }

                UpdateTangent(point, item);
                PointBuffer.Clear();
                PointBuffer.Add(startPoint);
                PointBuffer.Add(endPoint);
            }

            // Two buffered points finish the segment: Completed is set and both curve picks are
            // cleared so the next segment starts fresh.
            if (PointBuffer.Count == 2)
            {
                Completed = true;

                firstCurve = null;
                secondCurve = null;
            }
        }

        public override void PaintPoint(Point3D point, Color color, DrawingItem item)
        {
            // In curve mode the preview follows the live tangent solution, so both ends can move
            // with the cursor.
            if (startsOnCurve || (ZigzagPattern.ReadModifierKeys(301, 303) & ModifierKeys.Control) == ModifierKeys.Control)
            {
                this.UpdateTangent(point, item);

                Context.SetIndexData(Options, new ColoredVertex[] { new ColoredVertex(startPoint, color), new ColoredVertex(endPoint, color) });
            }
            else
            {
                // In free-point mode nothing is drawn until the first point exists.
                if (PointBuffer.Count == 0)
                    return;

                if (PointBuffer.Count == 1)
                {
                    Context.SetIndexData(Options, new ColoredVertex[] { new ColoredVertex(PointBuffer.FirstPoint(), color), new ColoredVertex(point, color) });
                    // The cursor is projected to screen coordinates so the label can sit 5 units
                    // right of it and 5 below.
                    Vector2 screen = this.Context.Context.Camera().Project(CurvePath.ExtractX(ref point, 41, 76), ImageLibrary.GetY(ref point, 113, 38));

                    Point3D labelPosition = new Point3D(screen.X + 5, screen.Y + 5, 0);

                    double angle;
                    // The shown angle is 360 minus VectorMath.Angle, then rounded. A rounded
                    // result of exactly 360 becomes 0, so an Angle of 0 reads 0 and not 360.
                    angle = ConfigRecord.RoundValue(360 - VectorMath.Angle(PointBuffer.FirstPoint(), point), 2, 93, 27);
                    if (angle == 360)
                        angle = 0;

                    string angleText = angle.ToString();
                    string separator = StringDecoder.DecryptString2(687115489);
                    // The label joins the angle text and the formatted distance with a separator.
                    // For example, points (0,0) and (3,4) give a distance of 5.
                    double distance = VectorMath.Distance(PointBuffer.FirstPoint(), point);
                    string str = SplineShape.SelectString(angleText, separator, SphereMeshBuilder.FormatValue(ref distance, Tolerances.NumberFormat, 3, 92), 207, 180);

                    this.textLayer.DrawText(str, SettingsStore2.FieldAccessor.GetColor(StringDecoder.DecodeString(540081715), System.Windows.Media.Colors.Black), labelPosition);
                }
            }

            // Every path except the empty-buffer return reaches this line, so the index range is
            // refreshed after each preview update.
            Context.SetIndexRange(Options, Context.Context.GetIndexCount());
        }

        /// <summary>
        /// Sets startPoint and endPoint from the cursor and the hovered item using the Thales
        /// construction. A circle centered midway between a curve's center C and an outside point
        /// P, with radius |CP|/2, meets the curve where a line from P touches it. For C=(0,0),
        /// radius 1 and P=(2,0), this gives (0.5, 0.866) and (0.5, -0.866). If there is no
        /// candidate, the previous value stays.
        /// </summary>
        private void UpdateTangent(Point3D point, DrawingItem item)
        {
            if (firstCurve != null)
            {
                // Hovering a second, different curve switches to the curve-to-curve solution.
                if (item != null && item != firstCurve &&
                    (item.Transform == ElementKind.Circle || item.Transform == ElementKind.Arc))
                {
                    this.TangentBetweenCurves(point, item);
                    return;
                }

                // With only the first curve fixed, the cursor is the free end and startPoint is
                // the tangent point on that curve seen from it.
                endPoint = point;
                if (firstCurve.Transform == ElementKind.Circle)
                {
                    Point3D center = firstCurve.Points[0];
                    double radius = ((CircleShape)firstCurve).Radius;

                    Point3D middle = VectorMath.Midpoint(center, point);

                    Point3D[] points;
                    points = Tolerances.IntersectCircles(center, radius, middle, VectorMath.Distance(middle, center));
                    if (points.Length > 0)
                    {
                        if (points.Length == 2)
                        {
                            // Of two tangent points on a circle, the one nearer anchorPoint is
                            // used.
                            if (VectorMath.Distance(points[0], anchorPoint) > VectorMath.Distance(points[1], anchorPoint))
                                startPoint = points[1];
                            else
                                startPoint = points[0];
                        }
                        else
                            startPoint = points[0];
                    }
                }
                else if (firstCurve.Transform == ElementKind.Arc)
                {
                    Point3D center = firstCurve.Points[1];
                    // For an arc, Points[1] is taken as the center and its Angle value is passed
                    // as the radius.
                    double radius = ((ArcItem)firstCurve).Angle;

                    Point3D middle = VectorMath.Midpoint(center, point);

                    Point3D[] points;
                    points = Tolerances.IntersectCircles(center, radius, middle, VectorMath.Distance(middle, center));

                    List<Point3D> list = new List<Point3D>();
                    foreach (Point3D candidate in points)
                    {
                        // A candidate is kept only when BinaryIO on the first curve returns true
                        // for it. Of two survivors, the one nearer the cursor is used.
                        if (firstCurve.BinaryIO(candidate))
                            list.Add(candidate);
                    }

                    if (list.Count > 0)
                    {
                        if (list.Count == 2)
                        {
                            if (VectorMath.Distance(list[0], point) > VectorMath.Distance(list[1], point))
                                startPoint = list[1];
                            else
                                startPoint = list[0];
                        }
                        else
                        {
                            startPoint = list[0];
                        }
                    }
                }
                return;
            }

            // Without a first curve the start must be a buffered point, so nothing happens until
            // one exists.
            if (PointBuffer == null || PointBuffer.Count <= 0)
                return;

            // When the segment started on a curve, startPoint is already set and is kept.
            if (!startsOnCurve)
                startPoint = PointBuffer[0];

            // For a circle at the end, startPoint is the outside point, and the candidate nearer
            // the cursor becomes endPoint.
            if (item != null && item.Transform == ElementKind.Circle)
            {
                Point3D center = item.Points[0];
                double radius = ((CircleShape)item).Radius;
                Point3D middle = VectorMath.Midpoint(center, startPoint);

                Point3D[] points;
                points = Tolerances.IntersectCircles(center, radius, middle, VectorMath.Distance(middle, center));
                if (points.Length > 0)
                {
                    if (points.Length == 2)
                    {
                        if (VectorMath.Distance(points[0], point) > VectorMath.Distance(points[1], point))
                            endPoint = points[1];
                        else
                            endPoint = points[0];
                    }
                    else
                        endPoint = points[0];
                }
            }
            else if (item != null && item.Transform == ElementKind.Arc)
            {
                Point3D center = item.Points[1];
                double radius = ((ArcItem)item).Angle;
                Point3D middle = VectorMath.Midpoint(center, startPoint);

                Point3D[] points;
                points = Tolerances.IntersectCircles(center, radius, middle, VectorMath.Distance(middle, center));

                List<Point3D> list = new List<Point3D>();
                foreach (Point3D candidate in points)
                {
                    // The same BinaryIO filter applies to an arc at the end.
                    if (item.BinaryIO(candidate))
                        list.Add(candidate);
                }

                if (list.Count > 0)
                {
                    if (list.Count == 2)
                    {
                        if (VectorMath.Distance(list[0], point) > VectorMath.Distance(list[1], point))
                            endPoint = list[1];
                        else
                            endPoint = list[0];
                    }
                    else
                        endPoint = list[0];
                }
            }
            else
                endPoint = point;
        }

        /// <summary>
        /// Finds a line touching both curves, starting on firstCurve and ending on item. A circle
        /// supplies Points[0] and Radius, and an arc supplies Points[1] and Angle. Any other kind
        /// leaves the center at the origin and the radius at 0.
        /// </summary>
        private void TangentBetweenCurves(Point3D point, DrawingItem item)
        {
            Point3D firstCenter = new Point3D();
            Point3D secondCenter = new Point3D();

            double firstRadius = 0;
            double secondRadius = 0;

            if (firstCurve.Transform == ElementKind.Circle)
            {
                firstCenter = firstCurve.Points[0];
                firstRadius = ((CircleShape)firstCurve).Radius;
            }
            if (firstCurve.Transform == ElementKind.Arc)
            {
                firstCenter = firstCurve.Points[1];
                firstRadius = ((ArcItem)firstCurve).Angle;
            }

            if (item.Transform == ElementKind.Circle)
            {
                secondCenter = item.Points[0];
                secondRadius = ((CircleShape)item).Radius;
            }
            if (item.Transform == ElementKind.Arc)
            {
                secondCenter = item.Points[1];
                secondRadius = ((ArcItem)item).Angle;
            }

            Point3D middle = VectorMath.Midpoint(firstCenter, secondCenter);

            Point3D[] points;
            if (firstRadius == secondRadius)
            {
                // With equal radii, the touching points lie at the center-to-center angle turned
                // by +90 and -90 on the first curve. The one nearer anchorPoint is used, and the
                // end sits at the same angle on the second curve.
                points = new Point3D[] { VectorMath.PolarPoint(firstCenter, VectorMath.Angle(firstCenter, secondCenter) + 90, firstRadius), VectorMath.PolarPoint(firstCenter, VectorMath.Angle(firstCenter, secondCenter) - 90, firstRadius) };
                startPoint = Tolerances.Nearest(points, anchorPoint);
                endPoint = VectorMath.PolarPoint(secondCenter, VectorMath.Angle(firstCenter, startPoint), secondRadius);
            }
            else
            {
                // With unequal radii, a circle of radius difference around the larger center is
                // met with the Thales circle over the centers. The direction found there, taken
                // out to the full radius, gives the near end. For radii 3 and 1 with centers (0,0)
                // and (4,0), the circles meet at (1, ±1.732). With an anchor above the axis, the
                // start is near (1.5, 2.598) and the end near (4.5, 0.866).
                if (firstRadius > secondRadius)
                {
                    points = Tolerances.IntersectCircles(firstCenter, firstRadius - secondRadius, middle, VectorMath.Distance(firstCenter, middle));
                    Point3D nearest = Tolerances.Nearest(points, this.anchorPoint);

                    Point3D[] linePoints = Line2.LineCircleIntersection(firstCenter, nearest, firstCenter, firstRadius);
                    startPoint = Tolerances.Nearest(linePoints, this.anchorPoint);
                    endPoint = VectorMath.PolarPoint(secondCenter, VectorMath.Angle(firstCenter, startPoint), secondRadius);
                }
                else
                {
                    // When the second curve is larger the roles swap, and candidates are chosen by
                    // nearness to the cursor, not anchorPoint.
                    points = Tolerances.IntersectCircles(secondCenter, secondRadius - firstRadius, middle, VectorMath.Distance(secondCenter, middle));
                    Point3D nearest = Tolerances.Nearest(points, point);
                    Point3D[] linePoints = Line2.LineCircleIntersection(secondCenter, nearest, secondCenter, secondRadius);
                    endPoint = Tolerances.Nearest(linePoints, point);
                    startPoint = VectorMath.PolarPoint(firstCenter, VectorMath.Angle(secondCenter, endPoint), firstRadius);
                }
            }
        }

        public override List<DrawingItem> QuerySegments(ShapeGroup2 group)
        {
            // Builds a single LineItem holding every buffered point, with its color and layer
            // taken from the group.
            List<DrawingItem> result = new List<DrawingItem>();

            LineItem arc = new LineItem(StringDecoder.Decrypt(957506102), Context, true);
            arc.Points.AddRange(PointBuffer);

            arc.Color = group.GetTint();
            arc.Finish();
            arc.Layer = group;

            result.Add(arc);

            return result;
        }

        public override EditRequestArgs GetResult()
        {
            // Returns a request with Tag 0 while exactly one point is buffered; otherwise it
            // returns no request.
            if (PointBuffer.Count == 1)
            {
                return new EditRequestArgs() { Text = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467999220)), IsRequested = true, Tag = 0 };
            }
            return null;
        }

        public override EditRequestArgs ProcessPoint(Point3D point, DrawingItem item)
        {
            // Hovering a curve gives a request without a Tag. Otherwise, with one point buffered,
            // Tag carries the live distance from that point to the cursor.
            if (item != null && (item.Transform == ElementKind.Circle || item.Transform == ElementKind.Arc))
            {
                return new EditRequestArgs() { Text = Localizer.Creator.Translate(StringDecoder.DecodeString6(224053870)), IsRequested = true };
            }
            if (PointBuffer.Count == 1)
                return new EditRequestArgs() { Text = Localizer.Creator.Translate(StringDecoder.DecodeString6(224053871)), IsRequested = true, Tag = VectorMath.Distance(PointBuffer[0], point) };
            return null;
        }

        internal static string FormatValue(ref float value, string format, int key, int check)
        {
            // Uses float.ToString with the given format, so the current culture decides the
            // separators.
            return value.ToString(format);
        }

        internal static void SetBackColor(System.Windows.Forms.Control control, System.Drawing.Color color, int key, int check)
        {
            control.BackColor = color;
        }

        internal static double GetWindowPosition(System.Windows.Window window, int key, int check)
        {
            // Returns Top only when check XOR key equals 106; otherwise it returns Left.
            if ((check ^ key) == 106)
                return window.Top;
            return window.Left;
        }

        internal static short ReadShort(System.IO.BinaryReader reader, int key, int check)
        {
            return reader.ReadInt16();
        }

        internal static void SetPixel(System.Drawing.Bitmap bitmap, int x, int y, System.Drawing.Color color, int key, int check)
        {
            bitmap.SetPixel(x, y, color);
        }

        internal static TransformCollection GetChildren(TransformGroup group, int key, int check)
        {
            return group.Children;
        }

        internal static Version GetDriverVersion(SlimDX.Direct3D9.AdapterDetails details, int key, int check)
        {
            return details.DriverVersion;
        }
    }
}
