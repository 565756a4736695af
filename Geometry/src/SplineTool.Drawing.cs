/*
 * Implements an interactive spline drawing tool. Each placed point rebuilds two vertex segments: a
 * control polygon through the picked points and a sampled curve preview, both drawn as line
 * strips. Both draws append the cursor position to pickedPoints, evaluate or upload, and then
 * remove it, so between calls pickedPoints holds only the placed points. SetSplineType chooses the
 * curve evaluator and the point thresholds that gate the preview and completion. GetElements turns
 * the placed points into a SplineCurve in the group's colour. A few static helpers forward to UI
 * and vector calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;
namespace Geometry
{
    public class SplineTool : ToolBase
    {
        /// <summary>
        /// Chooses which CurveMath evaluator DrawSplinePreview calls, and is passed to the
        /// SplineCurve built in GetElements.
        /// </summary>
        private PririTra.SplineType splineType;

        /// <summary>
        /// Spline type of tool.
        /// </summary>
        public void SetSplineType(PririTra.SplineType value)
        {
            this.splineType = value;
            // The preview needs more picked points than minimumPoints. Bezier (2) therefore first
            // previews with 3 picked points plus the cursor, 4 in all. OnMouseMove reads a
            // pointsNeeded of 4 to finish a Bezier at 4 points, while -1 leaves the count open.
            switch (this.splineType)
            {
                case PririTra.SplineType.Bezier:
                    this.minimumPoints = 2;
                    this.pointsNeeded = 4;
                    break;
                case PririTra.SplineType.BSpline:
                    this.minimumPoints = 2;
                    this.pointsNeeded = -1;
                    break;
                case PririTra.SplineType.CatmullRom:
                case PririTra.SplineType.Lagrange:
                case PririTra.SplineType.NaturalCubic:
                    this.minimumPoints = 1;
                    this.pointsNeeded = -1;
                    break;
                // Any other type keeps the minimumPoints and pointsNeeded values already set.
                default:
                    break;
            }
        }

        /// <summary>
        /// Holds the sampled curve points from the last preview. It is cleared and refilled on each
        /// DrawSplinePreview call.
        /// </summary>
        private PointList splinePoints;
        /// <summary>
        /// Vertex segment for the control polygon. It is replaced rather than resized whenever the
        /// vertex count changes.
        /// </summary>
        private BufferSlot controlSegment;
        /// <summary>
        /// Set only by SetSplineType, and compared with pickedPoints.Count in OnPointPlaced and
        /// DrawSplinePreview.
        /// </summary>
        private int minimumPoints;

        public SplineTool(GeometryManager manager)
            : base(manager)
        {
            // Assigning the field directly skips SetSplineType, so minimumPoints keeps its field
            // default of 0 until SetSplineType is called.
            this.splineType = PririTra.SplineType.NaturalCubic;
            this.splinePoints = new PointList();

            // Both segments start as two-vertex placeholders at the origin, so they exist before
            // any point is placed. RefreshGeometry recreates the same shape.
            this.previewBuffer = manager.CreateVertexSegment(2, manager.Device().WriteOnlyUsage(), false);
            manager.UploadData(this.previewBuffer, new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(549, 631)), new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(230, 180)) });
            this.controlSegment = manager.CreateVertexSegment(2, manager.Device().WriteOnlyUsage(), true);
            manager.UploadData(this.controlSegment, new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(543, 589)), new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(954, 1000)) });
            this.repeating = false;

            // -1 turns off the completion check in OnMouseMove until SetSplineType chooses Bezier.
            this.pointsNeeded = -1;
        }

        public override ColorChangedArgs CreateDescriptor()
        {
            ColorChangedArgs tart = new ColorChangedArgs();
            // The description text goes through the translation lookup, so it follows the current
            // language.
            tart.Text = Localizer.ResourceLookup.GetTranslation("Developed to draw any type of spline");
            tart.IsRefresh = true;
            return tart;
        }

        public override void OnMouseMove(Point3D point, Shape2 shape)
        {
            base.OnMouseMove(point, shape);
            // An pointsNeeded of -1 turns off the count check. Only Bezier sets a fixed value, so ShapeComplete is set
            // once pickedPoints holds exactly 4 entries.
            if (this.pointsNeeded != -1)
            {
                if (this.pointsNeeded == this.pickedPoints.Count)
                {
                    this.ShapeComplete = true;
                }
            }
        }

        /// <summary>
        /// Updates drawing
        /// </summary>
        protected override void RefreshGeometry()
        {
            // Each segment is released before its replacement is created, so the field only ever
            // holds the new segment. The result matches the constructor's two-vertex state, with
            // other colours.
            this.geometryManager.ReleaseSegment(this.previewBuffer);
            this.previewBuffer = this.geometryManager.CreateVertexSegment(2, this.geometryManager.Device().WriteOnlyUsage(), false);
            this.geometryManager.UploadData(this.previewBuffer, new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(938, 1016)), new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(356, 310)) });
            this.geometryManager.ReleaseSegment(this.controlSegment);
            this.controlSegment = this.geometryManager.CreateVertexSegment(2, this.geometryManager.Device().WriteOnlyUsage(), true);
            this.geometryManager.UploadData(this.controlSegment, new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(932, 1014)), new ColoredVertex(new Point3D(0, 0, 0), System.Windows.Media.Colors.Black) });
        }

        private ColoredVertex[] BuildControlPointVertices()
        {
            // When pickedPoints is empty, this returns an empty array.
            ColoredVertex[] kart = new ColoredVertex[this.pickedPoints.Count];
            for (int i = 0; i < this.pickedPoints.Count; i++)
            {
                // Every vertex uses Shape2.DefaultBackground, so the control polygon colour does
                // not follow the colour passed to OnPointPlaced.
                kart[i] = new ColoredVertex(this.pickedPoints[i], Shape2.DefaultBackground);
            }

            return kart;
        }

        private void DrawSplinePreview(Point3D point, Color color)
        {
            // With NaturalCubic after SetSplineType (minimum 1), two picked points plus the cursor
            // give a three-point curve.
            if (this.pickedPoints.Count > this.minimumPoints)
            {
                // The old segment is released first because the new one is sized from the
                // splinePoints count, which is only known after the Calculate step.
                this.geometryManager.ReleaseSegment(this.previewBuffer);
                this.splinePoints.Clear();
                this.pickedPoints.Add(point);
                switch (this.splineType)
                {
                    case PririTra.SplineType.Bezier:
                        this.CalculateBezier();
                        break;
                    case PririTra.SplineType.BSpline:
                        this.CalculateBSpline();
                        break;
                    case PririTra.SplineType.CatmullRom:
                        this.CalculateCatmullRom();
                        break;
                    case PririTra.SplineType.Lagrange:
                        this.CalculateLagrange();
                        break;
                    case PririTra.SplineType.NaturalCubic:
                        this.CalculateNaturalCubic();
                        break;
                    default:
                        break;
                }

                // This removes the cursor point appended above, leaving pickedPoints with the same entries
                // it had on entry. It must come after the Calculate call, which reads pickedPoints.
                this.pickedPoints.RemoveAt(this.pickedPoints.Count-1);
                // Sized to exactly the number of sampled points, then every vertex is filled with
                // the caller's colour.
                this.previewBuffer = this.geometryManager.CreateVertexSegment(this.splinePoints.Count, this.geometryManager.Device().WriteOnlyUsage(), false);
                ColoredVertex[] kart = new ColoredVertex[this.splinePoints.Count];
                for (int i = 0; i < this.splinePoints.Count; ++i)
                {
                    kart[i] = new ColoredVertex(this.splinePoints[i], color);
                }

                this.geometryManager.UploadData(this.previewBuffer, kart);
            }
        }

        private void DrawControlPolygon(Point3D point)
        {
            if (this.pickedPoints.Count > 0)
            {
                // The cursor is appended before BuildControlPointVertices runs. With 2 picked
                // points the segment gets 3 vertices, ending at the cursor. The cursor is removed
                // only after the upload.
                this.pickedPoints.Add(point);
                this.geometryManager.ReleaseSegment(this.controlSegment);
                this.controlSegment = this.geometryManager.CreateVertexSegment(this.pickedPoints.Count,this.geometryManager.Device().WriteOnlyUsage(), true);
                this.geometryManager.UploadData(this.controlSegment, this.BuildControlPointVertices());
                this.pickedPoints.RemoveAt(this.pickedPoints.Count - 1);
            }
        }

        public override void OnPointPlaced(Point3D point, Color color, Shape2 shape)
        {
            // At least one picked point is needed, so the polygon has a segment from the last
            // point to the cursor.
            if (this.pickedPoints.Count > 0)
            {
                this.DrawControlPolygon(point);
                // DrawControlPolygon replaces controlSegment, so the line-strip topology has to be
                // set on the new segment after that call.
                this.geometryManager.SetTopology(this.controlSegment, this.geometryManager.Device().LineStripPrimitiveType());
            }

            // This is checked again after drawing the control polygon, since the preview and the
            // topology call both need previewBuffer to be rebuilt.
            if (this.pickedPoints.Count > this.minimumPoints)
            {
                this.DrawSplinePreview(point, color);
                this.geometryManager.SetTopology(this.previewBuffer, this.geometryManager.Device().LineStripPrimitiveType());
            }
        }

        /// <summary>
        /// Called when tool needs to creates entities and draws them.
        /// </summary>
        public override List<Shape2> GetElements(ElementGroup group)
        {
            // Always returns a list holding exactly one SplineCurve.
            List<Shape2> victorius = new List<Shape2>();
            // The element takes the pickedPoints entries as they are at this call, without the cursor point,
            // and uses the group's colour rather than the preview colour.
            SplineCurve j = new SplineCurve(StringDecoder.DecodeString(1266591437), this.geometryManager, true);
            j.Points2().AddRange(this.pickedPoints);
            j.Color(group.GetColor());
            j.SetSplineKind(this.splineType);
            // Points, colour and spline kind are all set before Commit, and Renderer(group) is
            // called after it.
            j.Commit();
            j.Renderer(group);
            victorius.Add(j);
            return victorius;
        }

        /// <summary>
        /// Each Calculate method appends to splinePoints, which DrawSplinePreview has just cleared.
        /// It reads pickedPoints while that list still holds the cursor point.
        /// </summary>
        private void CalculateBezier()
        {
            this.splinePoints.AddRange(CurveMath.EvaluateBezier(this.pickedPoints));
        }

        /// <summary>
        /// Same pattern as CalculateBezier: DrawSplinePreview selects this method for BSpline,
        /// which has a minimum of 2 and no fixed point count.
        /// </summary>
        private void CalculateBSpline()
        {
            this.splinePoints.AddRange(CurveMath.EvaluateBSpline(this.pickedPoints));
        }

        /// <summary>
        /// Same pattern, used for CatmullRom, which has a minimum of 1.
        /// </summary>
        private void CalculateCatmullRom()
        {
            this.splinePoints.AddRange(CurveMath.EvaluateCatmullRom(this.pickedPoints));
        }

        /// <summary>
        /// Same pattern, used for Lagrange, which has a minimum of 1.
        /// </summary>
        private void CalculateLagrange()
        {
            this.splinePoints.AddRange(CurveMath.EvaluateLagrange(this.pickedPoints));
        }

        /// <summary>
        /// Same pattern, used for NaturalCubic, the type set in the constructor.
        /// </summary>
        private void CalculateNaturalCubic()
        {
            this.splinePoints.AddRange(CurveMath.EvaluateNaturalCubic(this.pickedPoints));
        }

        internal static void BindSelectionChanged(System.Windows.Forms.ListBox listBox, EventHandler handler, int key1, int key2)
        {
            // Subscribes handler to the list box's SelectedIndexChanged event. Each call adds
            // another subscription.
            listBox.SelectedIndexChanged += handler;
        }

        internal static string GetElementName(System.Windows.FrameworkElement element, int key1, int key2)
        {
            // Returns the element's Name property unchanged.
            return element.Name;
        }

        internal static void NormalizeVector(ref SlimDX.Vector3 vector, int key1, int key2)
        {
            // Normalizes in place through the ref parameter, so the caller's vector is changed.
            vector.Normalize();
        }

        internal static void SetHeader(System.Windows.Controls.HeaderedContentControl control, object header, int key1, int key2)
        {
            // Assigns header directly to the control's Header property.
            control.Header = header;
        }
    }
}
