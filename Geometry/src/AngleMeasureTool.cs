/*
 * Runs a three-mode arc drawing tool that gathers clicked points in PointBuffer, previews the arc
 * and its guide lines under the cursor, and finally emits an ArcItem. Each mode turns the points
 * into the shared startPoint, center, endPoint, radius and mirrored fields. BuildArc then turns
 * those fields into the arcPoints polyline and sweepAngle. UpdatePreview adds the cursor as a
 * temporary last point, runs the mode's compute method, rebuilds the Options and guide meshes and
 * removes the temporary point again. PaintPoint calls it and draws a distance or radius/angle
 * label. QuerySegments reads the same fields to build the result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class AngleMeasureTool : ToolPathBuilder
    {
        private HatchStyle mode;
        /// <summary>
        /// Polyline of the current arc, in XY with Z forced to 0; rebuilt by BuildArc and cleared
        /// at the start of each preview.
        /// </summary>
        private PointList arcPoints;
        /// <summary>
        /// Set from outside through Radius for the StartEndRadius mode; the other modes overwrite
        /// it with the measured center-to-start distance.
        /// </summary>
        private double radius;
        private ResourceHandle guideMesh = default(ResourceHandle);
        private bool showGuides = false;
        /// <summary>
        /// Shared by the compute methods, BuildArc, the guide preview and QuerySegments; they keep
        /// their last values when a compute method exits early.
        /// </summary>
        private Point3D startPoint;
        private Point3D center;
        private Point3D endPoint;
        /// <summary>
        /// Chooses which of the two arcs between start and end is drawn; passed to both
        /// ComputeArcPoints and SignedArcAngle.
        /// </summary>
        private bool mirrored = false;
        private TextLayer textLayer;
        /// <summary>
        /// Signed sweep in the units of SignedArcAngle; a full 360 is stored as 0.
        /// </summary>
        private double sweepAngle = 0;

        /// <summary>
        /// Setting a mode also sets how many clicks finish the arc (StepCounter); a value outside
        /// the three handled modes changes only mode.
        /// </summary>
        public HatchStyle State
        {
            get { return mode; }
            set
            {
                mode = value;
                if (mode == HatchStyle.CenterStartEnd)
                {
                    StepCounter = 3;
                    showGuides = true;
                }
                else if (mode == HatchStyle.StartEndRadius)
                {
                    StepCounter = 2;
                    showGuides = true;
                }
                else if (mode == HatchStyle.ThreePoints)
                {
                    StepCounter = 3;
                    showGuides = true;
                }
            }
        }

        public double Radius
        {
            set { radius = value; }
        }

        /// <summary>
        /// Runs StringDecoder.Initialize once, before any instance exists, so the decode calls in
        /// the constructor and members come after it.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static AngleMeasureTool()
        {
            StringDecoder.Initialize();
        }

        public AngleMeasureTool(VertexBufferManager manager)
            : base(manager)
        {
            // Both meshes start as placeholder vertices at the origin; UpdatePreview replaces them
            // once real points exist.
            arcPoints = new PointList();
            this.Options = manager.CreatePointMesh(2, manager.Context.GetVertexFormat(), true);
            manager.SetVertexData(this.Options, new ColoredVertex[]
            {
                new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(856, 810)),
                new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(76, 62))
            });
            guideMesh = manager.CreatePointMesh(3, manager.Context.GetVertexFormat(), true);
            manager.SetVertexData(this.guideMesh, new ColoredVertex[]
            {
                new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(812, 862)),
                new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(411, 489)),
                new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(544, 594))
            });
            this.Aborted = false;
            // Default is CenterStartEnd, matching what the State setter would set for that mode.
            mode = HatchStyle.CenterStartEnd;
            StepCounter = 3;
            showGuides = true;
            // Font name and size come from settings, with 8 as the fallback size.
            textLayer = manager.Context.CreateTextLayer(new System.Drawing.Font(
                SettingsStore2.FieldAccessor.GetString(StringDecoder.DecodeString4(1467999105), StringDecoder.DecodeString5(1434660792)),
                SettingsStore2.FieldAccessor.GetSingle(StringDecoder.DecodeString4(1467999104), 8f)));
        }

        public override void Dispose()
        {
            // The text layer belongs to this tool, so it is released before the base cleanup.
            textLayer.Dispose();
            base.Dispose();
        }

        public override void AddPoint(Point3D point, DrawingItem item)
        {
            base.AddPoint(point, item);

            // The arc is complete once the buffered points reach the mode's step count, e.g. 2
            // clicks for StartEndRadius, 3 for the others.
            if (this.StepCounter == this.PointBuffer.Count)
                Completed = true;

            if (!Completed) return;

            // Only StartEndRadius recomputes here; the other modes keep the fields left by the
            // last preview.
            if (this.mode == HatchStyle.StartEndRadius) ComputeFromRadius();
        }

        /// <summary>
        /// Rebuilds both meshes as two placeholder vertices each, dropping the preview geometry.
        /// </summary>
        protected override void ResetStepCounter()
        {
            this.Context.RemoveMesh(this.Options);
            this.Options = this.Context.CreatePointMesh(2, Context.Context.GetVertexFormat(), true);
            this.Context.SetVertexData(this.Options, new ColoredVertex[]
            {
                new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(597, 551)),
                new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(20, 102))
            });
            this.Context.RemoveMesh(this.guideMesh);
            this.guideMesh = this.Context.CreatePointMesh(2, Context.Context.GetVertexFormat(), true);
            this.Context.SetVertexData(this.guideMesh, new ColoredVertex[]
            {
                new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(1002, 920)),
                new ColoredVertex(new Point3D(0, 0, 0), Colors.Black)
            });
        }

        /// <summary>
        /// The cursor is pushed onto PointBuffer only for the length of this call, so the compute
        /// methods see one more point than has been clicked; the final RemoveAt restores the
        /// buffer.
        /// </summary>
        private void UpdatePreview(Point3D point, Color color)
        {
            if (PointBuffer.Count > 0)
            {
                this.arcPoints.Clear();
                PointBuffer.Add(point);

                switch (this.mode)
                {
                    case HatchStyle.CenterStartEnd: ComputeFromCenter(); break;
                    case HatchStyle.ThreePoints: ComputeFromThreePoints(); break;
                    case HatchStyle.StartEndRadius: ComputeFromRadius(); break;
                    default: break;
                }

                // A single point cannot form a line strip, so the Options mesh is left as it was
                // until at least two arc points exist.
                if (this.arcPoints.Count > 1)
                {
                    this.Context.RemoveMesh(this.Options);
                    this.Options = this.Context.CreatePointMesh(this.arcPoints.Count, Context.Context.GetVertexFormat(), true);
                    var data = new ColoredVertex[this.arcPoints.Count];
                    for (int i = 0; i < this.arcPoints.Count; i++)
                        data[i] = new ColoredVertex(this.arcPoints[i], color);
                    this.Context.SetVertexData(this.Options, data);
                }
                if (showGuides)
                {
                    // With one clicked point plus the cursor, the guide is the segment between
                    // them; with two clicked points plus the cursor it joins start, center and end
                    // as computed above.
                    if (PointBuffer.Count == 2)
                    {
                        this.Context.RemoveMesh(this.guideMesh);
                        this.guideMesh = this.Context.CreatePointMesh(2, Context.Context.GetVertexFormat(), true);
                        this.Context.SetVertexData(this.guideMesh, new ColoredVertex[]
                        {
                            new ColoredVertex(PointBuffer[0], DrawingItem.AccentColor),
                            new ColoredVertex(PointBuffer[1], DrawingItem.AccentColor)
                        });
                    }
                    else if (PointBuffer.Count == 3)
                    {
                        this.Context.RemoveMesh(this.guideMesh);
                        this.guideMesh = this.Context.CreatePointMesh(3, Context.Context.GetVertexFormat(), true);
                        this.Context.SetVertexData(this.guideMesh, new ColoredVertex[]
                        {
                            new ColoredVertex(this.startPoint, DrawingItem.AccentColor),
                            new ColoredVertex(this.center, DrawingItem.AccentColor),
                            new ColoredVertex(this.endPoint, DrawingItem.AccentColor)
                        });
                    }
                }
                PointBuffer.RemoveAt(this.PointBuffer.Count - 1);
            }
        }

        public override void PaintPoint(Point3D point, Color color, DrawingItem item)
        {
            // Nothing is previewed before the first click.
            if (PointBuffer.Count == 0) return;
            UpdatePreview(point, color);
            if (this.arcPoints.Count > 0)
            {
                // The label is placed in screen space, offset 5 units in X and Y from the
                // projected cursor.
                SlimDX.Vector2 s = this.Context.Context.GetCamera().Project(point.X, point.Y);
                Point3D d = new Point3D(s.X + 5f, s.Y + 5f, 0);
                // With only one fixed point the label is the distance from it to the cursor,
                // rounded to two decimals, e.g. 3.14159 becomes 3.14.
                if (this.PointBuffer.Count == 1)
                {
                    double distance = Math.Round(VectorMath.Distance(PointBuffer.LastPoint(), point), 2);
                    this.textLayer.DrawText(distance.ToString(), SettingsStore2.FieldAccessor.GetColor(StringDecoder.Decrypt(957506537), SubmitEventArgs.GetColor(88, 42)), d);
                }
                else if (!HeightMapRenderer.IsInvalidValue(this.radius, 929, 909))
                {
                    string strRadius = Math.Round(radius, 2).ToString();
                    string strAngle = Math.Round(sweepAngle, 2).ToString();
                    this.textLayer.DrawText(strRadius + StringDecoder.DecryptString2(687115636) + strAngle + StringDecoder.DecodeString(540081742), SettingsStore2.FieldAccessor.GetColor(StringDecoder.ResolveString(1017064748), SubmitEventArgs.GetColor(813, 863)), d);
                }

                // The arc mesh is drawn only when the preview produced arc points.
                this.Context.SetIndexRange(this.Options, this.Context.Context.GetDrawMode());
            }
            if (showGuides)
            {
                if (this.PointBuffer.Count > 0)
                    this.Context.SetIndexRange(this.guideMesh, this.Context.Context.GetDrawMode());
            }
        }

        /// <summary>
        /// Builds one arc from start, center and end, in that order, plus the mirror flag, all as
        /// left by the last computation; tint and layer come from the group.
        /// </summary>
        public override List<DrawingItem> QuerySegments(ShapeGroup2 group)
        {
            List<DrawingItem> list = new List<DrawingItem>();
            ArcItem item = new ArcItem(StringDecoder.DecryptString2(687115555), Context, true);
            item.Points.Add(this.startPoint);
            item.Points.Add(this.center);
            item.Points.Add(this.endPoint);
            item.Mirrored = this.mirrored;
            item.Color = group.GetTint();
            item.Finish();
            item.Layer = group;
            list.Add(item);
            return list;
        }

        public override EditRequestArgs GetResult()
        {
            EditRequestArgs result = null;
            // In ThreePoints mode, after two clicks, an input prompt is requested with Tag 0.
            if (this.mode == HatchStyle.ThreePoints && this.PointBuffer.Count == 2)
            {
                result = new EditRequestArgs();
                result.Text = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115414));
                result.IsRequested = true;
                result.Tag = 0;
                return result;
            }
            else if (this.mode == HatchStyle.CenterStartEnd)
            {
                EditRequestArgs prompt = new EditRequestArgs();
                // CenterStartEnd asks for a different prompt per step; from three points on, the
                // prompt has no text but is still requested.
                if (this.PointBuffer.Count == 0)
                {
                    prompt.Text = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467999231));
                }
                else if (this.PointBuffer.Count == 1)
                {
                    prompt.Text = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660793));
                }
                else if (this.PointBuffer.Count == 2)
                {
                    prompt.Text = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467999230));
                }
                prompt.IsRequested = true;
                return prompt;
            }
            return null;
        }

        public override EditRequestArgs ProcessPoint(Point3D point, DrawingItem item)
        {
            if (this.mode == HatchStyle.ThreePoints)
            {
                if (PointBuffer.Count == 2)
                {
                    var result = new EditRequestArgs();
                    result.Text = Localizer.Creator.Translate(StringDecoder.ResolveString(1017064751));
                    result.IsRequested = true;
                    // Tag carries the distance from the first point to the center as left by the
                    // latest arc computation, so it can serve as a default value.
                    result.Tag = VectorMath.Distance(PointBuffer[0], this.center);
                    return result;
                }
                return null;
            }
            return null;
        }

        private bool IsControlPressed()
        {
            // Tests only the Control bit, so Control combined with other modifiers also counts as
            // pressed.
            return (System.Windows.Input.ModifierKeys.Control & System.Windows.Input.Keyboard.Modifiers) == System.Windows.Input.ModifierKeys.Control;
        }

        private void BuildArc()
        {
            // Only the X and Y of the center go to ComputeArcPoints, and each returned point keeps
            // just its first two values.
            var points = Tolerances.ComputeArcPoints(this.startPoint.X, this.startPoint.Y, this.startPoint.Z,
                this.center.X, this.center.Y, this.endPoint.X, this.endPoint.Y, this.endPoint.Z,
                this.mirrored, DrawingItem.DefaultScale);
            this.arcPoints.Clear();
            foreach (double[] data in points)
                arcPoints.Add(new Point3D(data[0], data[1], 0));
            this.sweepAngle = GeometryUtils.SignedArcAngle(startPoint, center, endPoint, this.mirrored);
            // A full turn and no turn are treated alike.
            if (this.sweepAngle == 360) this.sweepAngle = 0;
        }

        private void ComputeFromCenter()
        {
            if (PointBuffer.Count == 3)
            {
                // Click order is center, start, then a direction. The end point lies on the circle
                // along the direction from center to the third point. E.g. center (0,0) and start
                // (3,4) give radius 5. A third point along the +X axis then puts the end at (5,0).
                center = PointBuffer[0];
                startPoint = PointBuffer[1];
                this.radius = VectorMath.Distance(center, this.startPoint);
                this.endPoint = VectorMath.PolarPoint(this.center, VectorMath.Angle(this.center, PointBuffer[2]), this.radius);
                // Holding Control while previewing flips the arc to the other side.
                this.mirrored = IsControlPressed();
                BuildArc();
            }
        }

        private void ComputeFromRadius()
        {
            if (PointBuffer.Count == 2)
            {
                startPoint = PointBuffer[0];
                this.endPoint = PointBuffer[1];
                // mid and m2 define the perpendicular bisector of start–end; m2 is just a second
                // point on it, 10 units away. Its intersections with the circle of the given
                // radius around start are the centers that are that far from both ends.
                Point3D mid = VectorMath.Midpoint(startPoint, this.endPoint);

                Point3D m2 = VectorMath.PolarPoint(mid, VectorMath.Angle(mid, this.startPoint) + 90, 10);

                Point3D[] cps = new Line2(mid, m2).IntersectCircle(this.startPoint, this.radius);
                // With no intersection (radius shorter than half the chord), center keeps its
                // previous value.
                if (cps.Length > 0)
                {
                    if (cps.Length == 1) this.center = cps[0];
                    else
                    {
                        foreach (Point3D p in cps)
                            if (VectorMath.Distance(this.endPoint, p) - this.radius < Tolerances.Epsilon)
                            {
                                this.center = p; break;
                            }
                    }
                }
                BuildArc();
            }
        }

        private void ComputeFromThreePoints()
        {
            if (this.PointBuffer.Count == 3)
            {
                // If any two points coincide, no circle passes through them, so the method returns
                // and the fields are left unchanged.
                if (!(PointBuffer[0] != PointBuffer[1]) || !(PointBuffer[0] != PointBuffer[2]) || !(PointBuffer[1] != PointBuffer[2]))
                    return;

                startPoint = PointBuffer[0];
                this.endPoint = PointBuffer[1];
                this.center = Tolerances.CircleCenter(PointBuffer[0], PointBuffer[1], PointBuffer[2]);
                radius = VectorMath.Distance(this.center, this.startPoint);
                // a, b and c are the angles of start, end and the through-point seen from the
                // center.
                double a = VectorMath.Angle(center, this.startPoint), b = VectorMath.Angle(center, this.endPoint);
                double c = VectorMath.Angle(this.center, PointBuffer[2]);
                // mirrored is set when c lies between the angles on the side running up from a to
                // b. E.g. a=10, b=100, c=50 gives true; a=100, b=10, c=50 gives false.
                if (a < b)
                {
                    if (c < a || c > b)
                        mirrored = false;
                    else
                        mirrored = true;
                }
                else
                {
                    if (b < c && c < a)
                        mirrored = false;
                    else
                        mirrored = true;
                }
                BuildArc();
            }
        }

        /// <summary>
        /// Returns the left button state of the given event.
        /// </summary>
        internal static System.Windows.Input.MouseButtonState GetLeftButtonState(System.Windows.Input.MouseEventArgs args, int key1, int key2)
        {
            return args.LeftButton;
        }
    }
}
