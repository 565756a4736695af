/*
 * Drives interactive drawing of a 3D spline. Committed points collect in the base class's points
 * list. Each hover position passed to AddColoredPoint is appended temporarily to build two
 * previews, a polyline through the points and a curve computed by CurveGeometry, and is then
 * removed again. The preview vertices go into two meshes, tempSplineLine and options, which are
 * released and reallocated on every update. CurveKind selects the curve helper and how many points
 * must exist before the curve preview appears, and SplitStroke turns the committed points into a
 * single SplineCurve on the given layer.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PririTra;

namespace Geometry
{
    public class SplineTool : PathRendererBase
    {
        /// <summary>
        /// Set by CurveKind and read both by AddSpline, to pick the preview helper, and by
        /// SplitStroke, to set the finished curve's kind.
        /// </summary>
        private SplineType preType; // 类型
        /// <summary>
        /// Cleared and refilled on each curve preview, so it holds only the latest helper output.
        /// </summary>
        private Polyline3D tempSplineController;//临时样条曲线的点
        private BufferSlice tempSplineLine; // 要画的临时线段
        /// <summary>
        /// The curve preview is drawn only when there are more committed points than this value;
        /// for example, 2 means three clicks plus the hover point, so four points reach the helper.
        /// </summary>
        private int tempSplinePointIndex;//临时样的条曲线的点的下表

        /// <summary>
        /// Write-only, and setting it does not rebuild the previews; the new kind takes effect on
        /// the next hover update.
        /// </summary>
        public SplineType CurveKind
        {
            set
            {
                preType = value;
                switch (preType)
                {
                    case SplineType.Bezier:
                        // Bezier also caps the stroke at four points, which AddPoint uses to mark
                        // the stroke finished.
                        tempSplinePointIndex = 2;
                        pointCount = 4;
                        break;
                    case SplineType.BSpline:
                        tempSplinePointIndex = 2;
                        // -1 means there is no point limit, so AddPoint never sets isFinished for
                        // these kinds.
                        pointCount = -1;
                        break;
                    case SplineType.CatmullRom:
                    case SplineType.Lagrange:
                    case SplineType.NaturalCubic:
                        tempSplinePointIndex = 1;
                        pointCount = -1;
                        break;
                }
            }
        }
        public SplineTool(BufferManager context)
            : base(context)
        {
            // tempSplinePointIndex keeps its default of zero until CurveKind is set, so the curve
            // preview can start after the first click.
            preType = SplineType.NaturalCubic;
            tempSplineController = new Polyline3D();
            // Both meshes start as two-vertex placeholders at the origin, so they already exist
            // when the first hover update releases them.
            options = context.AllocateMesh(2, context.Device2().GetVertexFormat(), false);
            context.UploadData<ColoredVertex>(options, new ColoredVertex[]
            {
                new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(842, 889)),
                new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(178, 129))
            });
            tempSplineLine = context.AllocateMesh(2, context.Device2().GetVertexFormat(), true);
            context.UploadData<ColoredVertex>(tempSplineLine, new ColoredVertex[]
            {
                new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(23, 36)),
                new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(696, 651))
            });
            isSealed = false;
            pointCount = -1;
        }
        public override Hit FinishSegment()
        {
            Hit paramBase = new Hit();
            // needKeyboard asks for keyboard coordinate input as well as clicks.
            paramBase.help = DocumentManager.Catalog.GetString("点击绘制直线，右击结束绘制。\n也可像CAD一样，直接输入坐标值");
            paramBase.needKeyboard = true;
            return paramBase;
        }
        public override void AddPoint(Point3D item, PathNode eventp)
        {
            base.AddPoint(item, eventp);
            // Checked after base.AddPoint, so the count includes the new point; with Bezier, the
            // fourth point sets isFinished.
            if (pointCount != -1)
                if (pointCount == points.Count)
                    isFinished = true;
        }
        protected override void ResetPointCount()
        {
            // Each mesh is released before its replacement placeholder is allocated, which is the
            // same pattern every preview update follows.
            context.ReleaseMesh(options);
            options = context.AllocateMesh(2, context.Device2().GetVertexFormat(), false);
            context.UploadData<ColoredVertex>(options, new ColoredVertex[]
            {
                new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(926, 941)),
                new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(375, 324))
            });
            context.ReleaseMesh(tempSplineLine);
            tempSplineLine = context.AllocateMesh(2, context.Device2().GetVertexFormat(), true);
            context.UploadData<ColoredVertex>(tempSplineLine, new ColoredVertex[]
            {
                new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(25, 42)),
                new ColoredVertex(new Point3D(0, 0, 0), Colors.Black)
            });
        }
        /// <summary>
        /// Gives every point PathNode.MidColor. AddToSpline calls it while the hover point is still
        /// appended, so the result has one vertex more than the committed points.
        /// </summary>
        private ColoredVertex[] ToPointColors()
        {
            ColoredVertex[] point = new ColoredVertex[points.Count];
            for (int i = 0; i < points.Count; i++)
                point[i] = new ColoredVertex(points[i], PathNode.MidColor);
            return point;
        }
        private void AddSpline(Point3D point, Color color)
        {
            // This is the same threshold that AddColoredPoint checks, so a direct call with too
            // few points leaves the old mesh in place.
            if (points.Count <= tempSplinePointIndex)
                return;
            context.ReleaseMesh(options);
            tempSplineController.Clear();
            // The hover point is appended only for the helper call and is removed right after, so
            // the committed points stay unchanged.
            points.Add(point);
            switch (preType)
            {
                case SplineType.NaturalCubic:
                    NaturalCubicInterpolation();
                    break;
                case SplineType.CatmullRom:
                    CatmullRomChick();
                    break;
                case SplineType.Bezier:
                    BezierChick();
                    break;
                case SplineType.BSpline:
                    BSplineChick();
                    break;
                case SplineType.Lagrange:
                    LagrangeInterpolation();
                    break;
                default:
                    break;
            }
            points.RemoveAt(points.Count - 1);
            // The mesh size follows the helper's output rather than the number of input points.
            options = context.AllocateMesh(tempSplineController.Count, context.Device2().GetVertexFormat(), false);

            ColoredVertex[] pointColors = new ColoredVertex[tempSplineController.Count];
            for (int i = 0; i < tempSplineController.Count; ++i)
                pointColors[i] = new ColoredVertex(tempSplineController[i], color);
            context.UploadData<ColoredVertex>(options, pointColors);
        }
        private void AddToSpline(Point3D point)
        {
            if (points.Count <= 0)
            {
                return;
            }
            points.Add(point);
            context.ReleaseMesh(tempSplineLine);
            // Sized for the committed points plus the hover point.
            tempSplineLine = context.AllocateMesh(points.Count, context.Device2().GetVertexFormat(), true);
            context.UploadData<ColoredVertex>(tempSplineLine, ToPointColors());
            points.RemoveAt(points.Count - 1);
        }
        public override void AddColoredPoint(Point3D item, Color color, PathNode eventp)
        {
            // The polyline preview needs only one committed point; for example, a first click plus
            // the hover point gives one segment. The curve preview waits for the higher threshold.
            if (points.Count > 0)
            {
                AddToSpline(item);
                // Index data is set after the upload, using the draw mode the device reports.
                context.SetIndexData(tempSplineLine, context.Device2().GetDrawMode());
            }
            if (points.Count > tempSplinePointIndex)
            {
                AddSpline(item, color);
                context.SetIndexData(options, context.Device2().GetDrawMode());
            }
        }
        public override List<PathNode> SplitStroke(Layer3 layer)
        {
            List<PathNode> events = new List<PathNode>();
            // The first argument is produced at run time by StringDecoder. The points, fill color
            // and kind are all applied before Finish is called.
            SplineCurve pe = new SplineCurve(StringDecoder.DecryptString2(920046895), context, true);
            pe.GetPointSet().AddRange(points);
            pe.SetFillColor(layer.FillColor);
            pe.SplineKind = preType;
            pe.Finish();
            pe.ApplyHostCanvas(layer);
            events.Add(pe);
            return events;
        }
        /// <summary>
        /// Each of the five helpers appends to tempSplineController whatever its CurveGeometry call
        /// returns for points, which at that moment still includes the hover point.
        /// </summary>
        private void BezierChick()
        {
            tempSplineController.AddRange(CurveGeometry.RemoveDuplicatePoints(points));
        }
        private void BSplineChick()
        {
            tempSplineController.AddRange(CurveGeometry.SmoothPolyline(points));
        }
        /// <summary>
        /// Catmull-Rom插值函数
        /// </summary>
        private void CatmullRomChick()
        {
            tempSplineController.AddRange(CurveGeometry.DistributePoints(points));
        }
        /// <summary>
        /// 拉格朗日插值函数
        /// </summary>
        private void LagrangeInterpolation()
        {
            tempSplineController.AddRange(CurveGeometry.ComputeSplinePoints(points));
        }
        private void NaturalCubicInterpolation()
        {
            tempSplineController.AddRange(CurveGeometry.ComputeCubicSpline(points));
        }
    }
}
