/*
 * Collects three clicked points, draws a live preview of an ellipse built from them, and turns the
 * result into one ArcShape2. In Center mode the first point is the centre, and in TwoPoints mode
 * the centre is the midpoint of the first two points. In both modes the second point sets the
 * width and rotation, and the third point's distance from that axis sets the height. On each
 * cursor move, ExtendOutline calls UpdatePreview, which appends the cursor as a temporary last
 * point, recomputes the shared geometry fields, rebuilds the vertex segments and removes the point
 * again. CreateEntities later reads the same fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class RectangleAnnotation : ToolBase
    {
        /// <summary>
        /// Chooses which Compute method reads mPoints; SetState sets it and the constructor starts
        /// it at Center.
        /// </summary>
        DisplayKind mMode;
        /// <summary>
        /// Sampled, closed outline points that BuildOutline rebuilds and UpdatePreview uploads as
        /// the preview line strip.
        /// </summary>
        PointList mOutline;
        /// <summary>
        /// Full axis lengths, not half-lengths; BuildOutline and the axis endpoints halve them.
        /// </summary>
        double mHeight;
        double mWidth;
        /// <summary>
        /// Rotation taken from the second point and negated from PointMath.Angle; it rotates the
        /// outline and is passed to Opacity by CreateEntities.
        /// </summary>
        double mAngle;
        BufferSlot mAxes;
        bool mShowAxes;
        Point3D mCenter;
        /// <summary>
        /// Endpoints of the two axes through mCenter, drawn as guide lines while mShowAxes is set.
        /// </summary>
        Point3D mAxisTop;
        Point3D mAxisBottom;
        Point3D mAxisRight;
        Point3D mAxisLeft;
        /// <summary>
        /// Both known modes need three points and show axes. Any other value changes only mMode,
        /// keeps the earlier point count and axis setting, and matches no case in UpdatePreview's
        /// switch.
        /// </summary>
        public void SetState(DisplayKind mode)
        {
            this.mMode = mode;
            if (this.mMode == DisplayKind.Center)
            {
                mRequiredPoints = 3;
                mShowAxes = true;
            }
            else if (this.mMode == DisplayKind.TwoPoints)
            {
                mRequiredPoints = 3;
                mShowAxes = true;
            }
        }
        public RectangleAnnotation(GeometryManager manager)
            : base(manager)
        {
            mOutline = new PointList();
            // These are placeholder segments, so mPreview and mAxes exist before the first
            // preview, which releases and replaces them.
            mPreview = manager.CreateVertexSegment(2, manager.Device().VertexFormat(), true);
            manager.UploadData<ColoredVertex>(mPreview, new ColoredVertex[] {
                new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(695, 741)),
                new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(775, 853)) });
            mAxes = manager.CreateVertexSegment(3, manager.Device().VertexFormat(), true);
            manager.UploadData<ColoredVertex>(mAxes, new ColoredVertex[] {
                new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(312, 362)),
                new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(225, 179)),
                new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(267, 345)) });
            // Starts in Center mode with three points; mShowAxes keeps its default false until
            // SetState is called.
            mRepeat = false;
            this.mMode = DisplayKind.Center;
            mRequiredPoints = 3;
        }
        public override void ApplyPoint(Point3D point, Shape2 shape)
        {
            base.ApplyPoint(point, shape);
            // The check is equality, so the tool is marked done exactly when the stored point
            // count reaches mRequiredPoints.
            if (mRequiredPoints == mPoints.Count)
                mDone = true;
        }
        protected override void GeometryHelpers()
        {
            // Swaps both helper segments for fresh two-vertex placeholders, releasing each old
            // segment before creating its replacement.
            mManager.ReleaseSegment(mPreview);
            mPreview = mManager.CreateVertexSegment(2, mManager.Device().VertexFormat(), true);
            mManager.UploadData<ColoredVertex>(mPreview, new ColoredVertex[] {
                new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(38, 116)),
                new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(865, 819)) });
            mManager.ReleaseSegment(mAxes);
            mAxes = mManager.CreateVertexSegment(2, mManager.Device().VertexFormat(), true);
            mManager.UploadData<ColoredVertex>(mAxes, new ColoredVertex[] {
                new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(1014, 932)),
                new ColoredVertex(new Point3D(0, 0, 0), Colors.Black) });
        }
        void UpdatePreview(Point3D point, Color color)
        {
            // Nothing is drawn until a first point is stored, since both modes need the centre or
            // first endpoint.
            if (mPoints.Count <= 0)
                return;
            mManager.ReleaseSegment(mPreview);
            mOutline.Clear();
            // The cursor is appended as a provisional point so the Compute methods treat it as the
            // next click; it is removed at the end, so afterwards mPoints holds only stored
            // clicks.
            mPoints.Add(point);
            switch (this.mMode)
            {
                case DisplayKind.Center:
                    ComputeFromCenter();
                    break;
                case DisplayKind.TwoPoints:
                    ComputeFromTwoPoints();
                    break;
            }
            // mOutline stays empty with only two points, and BuildOutline leaves it empty when the
            // height or width is not positive, for example when the third point lies on the axis;
            // in those cases no new outline segment is created.
            if (mOutline.Count > 1)
            {
                mPreview = mManager.CreateVertexSegment(mOutline.Count, mManager.Device().VertexFormat(), true);
                ColoredVertex[] vertices = new ColoredVertex[mOutline.Count];
                for (int i = 0; i < mOutline.Count; i++)
                {
                    vertices[i] = new ColoredVertex(mOutline[i], color);
                }
                mManager.UploadData<ColoredVertex>(mPreview, vertices);
            }
            if (mShowAxes)
            {
                // With the cursor as the second point only the width axis is known, so one
                // right-to-left line is drawn; with a third point both axes are drawn as two
                // vertex pairs.
                if (mPoints.Count == 2)
                {
                    mManager.ReleaseSegment(mAxes);
                    mAxes = mManager.CreateVertexSegment(2, mManager.Device().VertexFormat(), true);
                    mManager.UploadData<ColoredVertex>(mAxes, new ColoredVertex[] {
                        new ColoredVertex(mAxisRight, Shape2.DefaultBackground),
                        new ColoredVertex(mAxisLeft, Shape2.DefaultBackground) });
                }
                else if (mPoints.Count == 3)
                {
                    mManager.ReleaseSegment(mAxes);
                    mAxes = mManager.CreateVertexSegment(4, mManager.Device().VertexFormat(), true);
                    mManager.UploadData<ColoredVertex>(mAxes, new ColoredVertex[] {
                        new ColoredVertex(mAxisTop, Shape2.DefaultBackground),
                        new ColoredVertex(mAxisBottom, Shape2.DefaultBackground),
                        new ColoredVertex(mAxisRight, Shape2.DefaultBackground),
                        new ColoredVertex(mAxisLeft, Shape2.DefaultBackground) });
                }
            }
            mPoints.RemoveAt(mPoints.Count - 1);
            GC.Collect();
        }
        public override void ExtendOutline(Point3D point, Color color, Shape2 shape)
        {
            if (mPoints.Count == 0)
                return;
            UpdatePreview(point, color);
            // A line strip joins consecutive outline points into the closed curve, while the axes
            // use a line list, so each vertex pair is a separate segment.
            if (mOutline.Count > 0)
                mManager.SetTopology(mPreview, mManager.Device().LineStripTopology());
            if (!mShowAxes)
                return;
            if (mPoints.Count > 0)
                mManager.SetTopology(mAxes, mManager.Device().LineListTopology());
        }
        public override List<Shape2> CreateEntities(ElementGroup group)
        {
            List<Shape2> list = new List<Shape2>();
            // The single entity is built from the final centre, sizes and angle; SizeX takes
            // mHeight and SizeY takes mWidth.
            ArcShape2 shape = new ArcShape2(StringDecoder.DecodeString5(1122166639), mManager, true);
            shape.Points2().Add(mCenter);
            shape.SetSizeX(mHeight);
            shape.SetSizeY(mWidth);
            shape.Opacity(mAngle);
            shape.Color(group.GetColor());
            // Commit runs before the group is assigned as renderer.
            shape.Commit();
            shape.Renderer(group);
            list.Add(shape);
            return list;
        }
        void BuildOutline()
        {
            mOutline.Clear();
            // A zero or negative axis yields an empty outline and leaves the axis endpoints as the
            // Compute method set them.
            if (mHeight <= 0)
                return;
            if (mWidth <= 0)
                return;
            double halfWidth = mWidth / 2;
            double halfHeight = mHeight / 2;
            // The sampling step scales with Shape2.DefaultDepth(), and the loop runs from 2π down
            // to 0, ending only when the step is positive. A step of 0.5 samples 13 points.
            double step = Shape2.DefaultDepth() * 0.2;
            double angle = 2 * Math.PI;
            while (angle >= 0)
            {
                // Each point on the unrotated ellipse (half-width on X, half-height on Y, Z set to
                // 0) is rotated about the centre by mAngle.
                Point3D p = new Point3D(mCenter.X + halfWidth * Math.Cos(angle), mCenter.Y + halfHeight * Math.Sin(angle), 0);
                mOutline.Add(PointMath.Rotate(mCenter, mAngle, p));
                angle -= step;
            }
            // Repeating the first point closes the strip.
            mOutline.Add(mOutline.First());
            mAxisRight = PointMath.Polar(mCenter, -mAngle + 0, mWidth / 2);
            mAxisTop = PointMath.Polar(mCenter, -mAngle + 90, mHeight / 2);
            mAxisLeft = PointMath.Polar(mCenter, -mAngle + 180, mWidth / 2);
            mAxisBottom = PointMath.Polar(mCenter, -mAngle + 270, mHeight / 2);
        }
        void ComputeFromCenter()
        {
            if (mPoints.Count >= 2)
            {
                // The second point marks the end of the width axis, so a second point 5 from the
                // centre gives a width of 10.
                mCenter = mPoints[0];
                mAngle = -PointMath.Angle(mCenter, mPoints[1]);
                mWidth = PointMath.Distance(mCenter, mPoints[1]) * 2;
                mAxisRight = PointMath.Polar(mCenter, -mAngle + 0, mWidth / 2);
                mAxisLeft = PointMath.Polar(mCenter, -mAngle + 180, mWidth / 2);
            }
            if (mPoints.Count == 3)
            {
                Point3D third = mPoints[2];
                Point3D second = mPoints[1];
                // The other axis is twice the third point's distance from the line
                // through the centre and the second point; a point 3 away gives a height of 6.
                mHeight = PointMath.Distance(new Line2(mCenter, second).ProjectPoint(third), third) * 2;
                BuildOutline();
            }
        }
        void ComputeFromTwoPoints()
        {
            if (mPoints.Count >= 2)
            {
                // The first two points are opposite ends of the width axis: points 10 apart put
                // the centre midway and give a width of 2 × 5 = 10.
                mCenter = PointMath.Midpoint(mPoints[0], mPoints[1]);
                mAngle = -PointMath.Angle(mCenter, mPoints[1]);
                mWidth = PointMath.Distance(mCenter, mPoints[1]) * 2;
                mAxisRight = PointMath.Polar(mCenter, -mAngle + 0, mWidth / 2);
                mAxisLeft = PointMath.Polar(mCenter, -mAngle + 180, mWidth / 2);
            }
            if (mPoints.Count == 3)
            {
                Point3D third = mPoints[2];
                Point3D second = mPoints[1];
                // Same height rule as Center mode, measured from the line through the midpoint and
                // the second point.
                mHeight = PointMath.Distance(new Line2(mCenter, second).ProjectPoint(third), third) * 2;
                BuildOutline();
            }
        }

        /// <summary>
        /// Replaces the element's LayoutTransform with the given one, which WPF applies before
        /// layout rather than only at render time.
        /// </summary>
        internal static void SetLayoutTransform(System.Windows.FrameworkElement element, System.Windows.Media.Transform transform, int key1, int key2)
        {
            element.LayoutTransform = transform;
        }
    }
}
