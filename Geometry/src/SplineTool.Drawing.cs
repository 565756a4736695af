using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;
namespace Geometry
{
    public class SplineTool : ToolBase
    {
        private PririTra.SplineType splineType;

        /// <summary>
        /// Spline type of tool.
        /// </summary>
        public void SetSplineType(PririTra.SplineType value)
        {
            this.splineType = value;
            switch (this.splineType)
            {
                case PririTra.SplineType.Bezier:
                    this.minimumPoints = 2;
                    this.rc = 4;
                    break;
                case PririTra.SplineType.BSpline:
                    this.minimumPoints = 2;
                    this.rc = -1;
                    break;
                case PririTra.SplineType.CatmullRom:
                case PririTra.SplineType.Lagrange:
                case PririTra.SplineType.NaturalCubic:
                    this.minimumPoints = 1;
                    this.rc = -1;
                    break;
                // Any other type keeps the minimumPoints and rc values already set.
                default:
                    break;
            }
        }

        private PointList splinePoints;
        private BufferSlot controlSegment;
        private int minimumPoints;

        public SplineTool(GeometryManager manager)
            : base(manager)
        {
            // SetSplineType is not called here, so minimumPoints keeps its default of 0 until a
            // type is set.
            this.splineType = PririTra.SplineType.NaturalCubic;
            this.splinePoints = new PointList();

            this.rb = manager.CreateVertexSegment(2, manager.Device().WriteOnlyUsage(), false);
            manager.UploadData(this.rb, new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(549, 631)), new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(230, 180)) });
            this.controlSegment = manager.CreateVertexSegment(2, manager.Device().WriteOnlyUsage(), true);
            manager.UploadData(this.controlSegment, new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(543, 589)), new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(954, 1000)) });
            this.re = false;

            // This starts with no fixed count, the same as every type except Bezier.
            this.rc = -1;
        }

        public override ColorChangedArgs CreateDescriptor()
        {
            ColorChangedArgs tart = new ColorChangedArgs();
            tart.Text = Localizer.ResourceLookup.GetTranslation("Developed to draw any type of spline");
            tart.IsRefresh = true;
            return tart;
        }

        public override void OnMouseMove(Point3D point, Shape2 shape)
        {
            base.OnMouseMove(point, shape);
            // An rc of -1 turns off the count check. Only Bezier sets a fixed value, so rd is set
            // once qz holds exactly 4 entries.
            if (this.rc != -1)
            {
                if (this.rc == this.qz.Count)
                {
                    this.rd = true;
                }
            }
        }

        /// <summary>
        /// Updates drawing
        /// </summary>
        protected override void RefreshGeometry()
        {
            // Each segment is released before being replaced with a two-vertex placeholder, so no
            // segment stays allocated twice.
            this.ra.ReleaseSegment(this.rb);
            this.rb = this.ra.CreateVertexSegment(2, this.ra.Device().WriteOnlyUsage(), false);
            this.ra.UploadData(this.rb, new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(938, 1016)), new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(356, 310)) });
            this.ra.ReleaseSegment(this.controlSegment);
            this.controlSegment = this.ra.CreateVertexSegment(2, this.ra.Device().WriteOnlyUsage(), true);
            this.ra.UploadData(this.controlSegment, new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(932, 1014)), new ColoredVertex(new Point3D(0, 0, 0), System.Windows.Media.Colors.Black) });
        }

        private ColoredVertex[] BuildControlPointVertices()
        {
            // When qz is empty, this returns an empty array.
            ColoredVertex[] kart = new ColoredVertex[this.qz.Count];
            for (int i = 0; i < this.qz.Count; i++)
            {
                kart[i] = new ColoredVertex(this.qz[i], Shape2.DefaultBackground);
            }

            return kart;
        }

        private void DrawSplinePreview(Point3D point, Color color)
        {
            // The preview needs more than minimumPoints entries before the cursor point is added.
            // With minimumPoints = 1, two entries plus the cursor gives a three-point curve.
            if (this.qz.Count > this.minimumPoints)
            {
                // The old segment is released before a new one is created, because the vertex
                // count changes with splinePoints.Count.
                this.ra.ReleaseSegment(this.rb);
                // Cleared so each preview holds only the current curve, not the points of earlier
                // calls.
                this.splinePoints.Clear();
                // The cursor point is appended only for the duration of the curve calculation, so
                // the preview runs through it as if it had been placed.
                this.qz.Add(point);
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

                // This removes the cursor point appended above, leaving qz with the same entries
                // it had on entry. It must come after the Calculate call, which reads qz.
                this.qz.RemoveAt(this.qz.Count-1);
                this.rb = this.ra.CreateVertexSegment(this.splinePoints.Count, this.ra.Device().WriteOnlyUsage(), false);
                ColoredVertex[] kart = new ColoredVertex[this.splinePoints.Count];
                for (int i = 0; i < this.splinePoints.Count; ++i)
                {
                    kart[i] = new ColoredVertex(this.splinePoints[i], color);
                }

                this.ra.UploadData(this.rb, kart);
            }
        }

        private void DrawControlPolygon(Point3D point)
        {
            if (this.qz.Count > 0)
            {
                // As in the spline preview, the cursor point is added only while the vertices are
                // built, then removed again.
                this.qz.Add(point);
                this.ra.ReleaseSegment(this.controlSegment);
                this.controlSegment = this.ra.CreateVertexSegment(this.qz.Count,this.ra.Device().WriteOnlyUsage(), true);
                this.ra.UploadData(this.controlSegment, this.BuildControlPointVertices());
                this.qz.RemoveAt(this.qz.Count - 1);
            }
        }

        public override void OnPointPlaced(Point3D point, Color color, Shape2 shape)
        {
            if (this.qz.Count > 0)
            {
                this.DrawControlPolygon(point);
                this.ra.SetTopology(this.controlSegment, this.ra.Device().LineStripPrimitiveType());
            }

            // This is checked again after drawing the control polygon, since the preview and the
            // topology call both need rb to be rebuilt.
            if (this.qz.Count > this.minimumPoints)
            {
                this.DrawSplinePreview(point, color);
                this.ra.SetTopology(this.rb, this.ra.Device().LineStripPrimitiveType());
            }
        }

        /// <summary>
        /// Called when tool needs to creates entities and draws them.
        /// </summary>
        public override List<Shape2> GetElements(ElementGroup group)
        {
            List<Shape2> victorius = new List<Shape2>();
            // The element takes the qz entries as they are at this call, without the cursor point,
            // and uses the group's colour rather than the preview colour.
            SplineCurve j = new SplineCurve(StringDecoder.DecodeString(1266591437), this.ra, true);
            j.Points2().AddRange(this.qz);
            j.Color(group.GetColor());
            j.SetSplineKind(this.splineType);
            // Commit runs after points, colour and kind are set, so it sees the final values.
            j.Commit();
            j.Renderer(group);
            victorius.Add(j);
            return victorius;
        }

        private void CalculateBezier()
        {
            this.splinePoints.AddRange(CurveMath.EvaluateBezier(this.qz));
        }

        private void CalculateBSpline()
        {
            this.splinePoints.AddRange(CurveMath.EvaluateBSpline(this.qz));
        }

        private void CalculateCatmullRom()
        {
            this.splinePoints.AddRange(CurveMath.EvaluateCatmullRom(this.qz));
        }

        private void CalculateLagrange()
        {
            this.splinePoints.AddRange(CurveMath.EvaluateLagrange(this.qz));
        }

        private void CalculateNaturalCubic()
        {
            this.splinePoints.AddRange(CurveMath.EvaluateNaturalCubic(this.qz));
        }

        internal static void BindSelectionChanged(System.Windows.Forms.ListBox listBox, EventHandler handler, int key1, int key2)
        {
            listBox.SelectedIndexChanged += handler;
        }

        internal static string GetElementName(System.Windows.FrameworkElement element, int key1, int key2)
        {
            return element.Name;
        }

        internal static void NormalizeVector(ref SlimDX.Vector3 vector, int key1, int key2)
        {
            vector.Normalize();
        }

        internal static void SetHeader(System.Windows.Controls.HeaderedContentControl control, object header, int key1, int key2)
        {
            control.Header = header;
        }
    }
}
