/*
 * Lets the user place points for a spline and previews the curve as the cursor moves. The points
 * that have been placed are kept in the base class's PointBuffer. On each paint, the cursor
 * position is briefly appended to that buffer so that the control-polygon mesh and the curve mesh
 * both include it, and it is then removed again. The curve type decides how many points are needed
 * before a curve preview appears, and whether placing a fixed number of points finishes the tool.
 * QuerySegments turns the placed points into a single SplineShape.
 */
using TORVITRO;
using PririTra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class SplineDrawTool : ToolPathBuilder
    {
        /// <summary>
        /// Chosen spline kind. It picks which Tolerances routine UpdateCurve calls, and it is
        /// copied to the shape that QuerySegments returns.
        /// </summary>
        private SplineType curveType;

        /// <summary>
        /// Scratch list of sampled curve points. It is cleared and refilled on every curve preview.
        /// </summary>
        private PointList curvePoints;

        /// <summary>
        /// Mesh that draws the placed points plus the cursor as the control polygon. It is
        /// recreated whenever its vertex count changes.
        /// </summary>
        private ResourceHandle controlMesh;

        /// <summary>
        /// The buffered point count must be greater than this value before a curve preview is
        /// drawn. It stays 0 until CurveType is assigned, because the constructor sets curveType
        /// directly.
        /// </summary>
        private int minPoints;

        public SplineType CurveType
        {
            set
            {
                this.curveType = value;
                // A StepCounter of -1 means AddPoint never completes the tool on its own. For
                // Bezier, the tool completes when the fourth point is added.
                switch (this.curveType)
                {
                    case SplineType.Bezier:
                        this.minPoints = 2;
                        base.StepCounter = 4;
                        break;
                    case SplineType.BSpline:
                        this.minPoints = 2;
                        base.StepCounter = -1;
                        break;
                    case SplineType.CatmullRom:
                    case SplineType.Lagrange:
                    case SplineType.NaturalCubic:
                        this.minPoints = 1;
                        base.StepCounter = -1;
                        break;
                }
            }
        }

        public SplineDrawTool(VertexBufferManager manager)
            : base(manager)
        {
            this.curveType = SplineType.NaturalCubic;
            this.curvePoints = new PointList();
            base.Options = manager.CreatePointMesh(2, manager.Context.GetVertexFormat(), false);
            // Placeholder two-vertex curve mesh at the origin, so base.Options exists before any
            // preview is drawn.
            manager.SetVertexData(base.Options, new ColoredVertex[] { new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(50, 64)), new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(802, 848)) });
            this.controlMesh = manager.CreatePointMesh(2, manager.Context.GetVertexFormat(), true);
            manager.SetVertexData(this.controlMesh, new ColoredVertex[] { new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(294, 340)), new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(125, 15)) });
            base.Aborted = false;
            // A value of -1 turns off completion by point count until CurveType sets it.
            base.StepCounter = -1;
        }

        public override EditRequestArgs GetResult()
        {
            EditRequestArgs args = new EditRequestArgs();
            // Builds the prompt text through the localizer and marks it as requested.
            args.Text = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998831));
            args.IsRequested = true;
            return args;
        }

        public override void AddPoint(Point3D point, DrawingItem item)
        {
            base.AddPoint(point, item);
            // The -1 guard keeps open-ended spline types from ever completing here. For example,
            // with Bezier (4), the tool completes when PointBuffer reaches 4 points.
            if (base.StepCounter != -1 && base.StepCounter == base.PointBuffer.Count)
            {
                base.Completed = true;
            }
        }

        /// <summary>
        /// Removes both preview meshes and puts two-vertex placeholders at the origin back in their
        /// place, which clears any drawn preview.
        /// </summary>
        protected override void ResetStepCounter()
        {
            base.Context.RemoveMesh(base.Options);
            base.Options = base.Context.CreatePointMesh(2, base.Context.Context.GetVertexFormat(), false);
            base.Context.SetVertexData(base.Options, new ColoredVertex[] { new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(281, 363)), new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(544, 594)) });
            base.Context.RemoveMesh(this.controlMesh);
            this.controlMesh = base.Context.CreatePointMesh(2, base.Context.Context.GetVertexFormat(), true);
            base.Context.SetVertexData(this.controlMesh, new ColoredVertex[] { new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(49, 67)), new ColoredVertex(new Point3D(0.0, 0.0, 0.0), Colors.Black) });
        }

        private ColoredVertex[] BuildControlVertices()
        {
            ColoredVertex[] vertices = new ColoredVertex[base.PointBuffer.Count];
            for (int i = 0; i < base.PointBuffer.Count; i++)
            {
                // Every control vertex uses the accent colour, regardless of the colour passed to
                // PaintPoint.
                vertices[i] = new ColoredVertex(base.PointBuffer[i], DrawingItem.AccentColor);
            }
            return vertices;
        }

        private void UpdateCurve(Point3D point, Color color)
        {
            // Bezier with minPoints 2 needs 3 placed points. Together with the cursor, that gives
            // 4 points to evaluate.
            if (base.PointBuffer.Count <= this.minPoints)
            {
                return;
            }
            base.Context.RemoveMesh(base.Options);
            this.curvePoints.Clear();
            // The cursor is appended so the preview ends at the cursor. It has to be removed after
            // the curve is computed, otherwise it would be kept as a placed point.
            base.PointBuffer.Add(point);
            switch (this.curveType)
            {
                case SplineType.Bezier:
                    this.AddBezierPoints();
                    break;
                case SplineType.BSpline:
                    this.AddBSplinePoints();
                    break;
                case SplineType.CatmullRom:
                    this.AddCatmullRomPoints();
                    break;
                case SplineType.Lagrange:
                    this.AddLagrangePoints();
                    break;
                case SplineType.NaturalCubic:
                    this.AddNaturalCubicPoints();
                    break;
            }
            base.PointBuffer.RemoveAt(base.PointBuffer.Count - 1);
            // The mesh is sized to the sampled point count, which changes with each computation.
            // This is why the old mesh was removed and a new one is created.
            base.Options = base.Context.CreatePointMesh(this.curvePoints.Count, base.Context.Context.GetVertexFormat(), false);
            ColoredVertex[] vertices = new ColoredVertex[this.curvePoints.Count];
            for (int i = 0; i < this.curvePoints.Count; i++)
            {
                vertices[i] = new ColoredVertex(this.curvePoints[i], color);
            }
            base.Context.SetVertexData(base.Options, vertices);
        }

        private void UpdateControlPolygon(Point3D point)
        {
            if (base.PointBuffer.Count <= 0)
            {
                return;
            }
            // The appended cursor is read by BuildControlVertices, so RemoveAt must come after
            // SetVertexData.
            base.PointBuffer.Add(point);
            base.Context.RemoveMesh(this.controlMesh);
            this.controlMesh = base.Context.CreatePointMesh(base.PointBuffer.Count, base.Context.Context.GetVertexFormat(), true);
            base.Context.SetVertexData(this.controlMesh, this.BuildControlVertices());
            base.PointBuffer.RemoveAt(base.PointBuffer.Count - 1);
        }

        public override void PaintPoint(Point3D point, Color color, DrawingItem item)
        {
            // The control polygon needs at least one placed point to connect to the cursor. The
            // curve needs more than minPoints placed points.
            if (base.PointBuffer.Count > 0)
            {
                this.UpdateControlPolygon(point);
                // The index range is reapplied after each rebuild because the mesh object was
                // replaced.
                base.Context.SetIndexRange(this.controlMesh, base.Context.Context.GetIndexRange());
            }
            if (base.PointBuffer.Count > this.minPoints)
            {
                this.UpdateCurve(point, color);
                base.Context.SetIndexRange(base.Options, base.Context.Context.GetIndexRange());
            }
        }

        public override List<DrawingItem> QuerySegments(ShapeGroup2 group)
        {
            List<DrawingItem> list = new List<DrawingItem>();
            // Creates one shape from the placed points only; the cursor is not included. It takes
            // the group's tint and the current curve type, and is finished before being assigned
            // to the layer.
            SplineShape shape = new SplineShape(StringDecoder.DecryptString2(687115555), base.Context, true);
            shape.Points.AddRange(base.PointBuffer);
            shape.Color = group.GetTint();
            shape.Kind = this.curveType;
            shape.Finish();
            shape.Layer = group;
            list.Add(shape);
            return list;
        }

        /// <summary>
        /// Each Add*Points method appends the samples of one spline kind, computed by Tolerances
        /// from the whole buffer, which includes the appended cursor at that moment.
        /// </summary>
        private void AddBezierPoints()
        {
            this.curvePoints.AddRange(Tolerances.ComputeBezier(base.PointBuffer));
        }

        private void AddBSplinePoints()
        {
            this.curvePoints.AddRange(Tolerances.ComputeBSpline(base.PointBuffer));
        }

        private void AddCatmullRomPoints()
        {
            this.curvePoints.AddRange(Tolerances.ComputeCatmullRom(base.PointBuffer));
        }

        private void AddLagrangePoints()
        {
            this.curvePoints.AddRange(Tolerances.ComputeLagrange(base.PointBuffer));
        }

        private void AddNaturalCubicPoints()
        {
            this.curvePoints.AddRange(Tolerances.ComputeNaturalCubic(base.PointBuffer));
        }
    }
}
