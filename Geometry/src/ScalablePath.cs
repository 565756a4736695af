/*
 * Draws a background grid of evenly spaced lines across the visible viewport. RaiseChanged reads
 * the viewport corners, moves the stored origin to the viewport's (left, bottom) corner and
 * recomputes width and height. If those are unusable, it falls back to device defaults. It then
 * rebuilds a line-list mesh sized to however many lines the step produces. Refresh and a changed
 * Scale both lead back to RaiseChanged. OnBoundsChanged draws only after a build has run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Сетка
    /// </summary>
    public class ScalablePath : ChartElement
    {
        private double width;
        private double height;

        /// <summary>
        /// Setting this only flags scaleChanged; the grid is rebuilt at the next OnBoundsChanged
        /// while visible and built.
        /// </summary>
        public double Scale
        {
            get
            {
                return step;
            }
            set
            {
                this.step = value;

                scaleChanged = true;
            }
        }

        private double step;

        private bool scaleChanged = false;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="width">Ширина</param>
        /// <param name="height">Высота</param>
        /// <param name="step">Шаг сетки</param>
        public ScalablePath(Point3D origin, double width, double height, double step, BufferManager manager) : base(manager)
        {
            this.width = width;
            this.height = height;

            color = ArcGeometry.ColorFromRgb(0xDC, 0xDC, 0xDC, 902, 997);
            this.step = step;
            this.isSuspended = true;

            AddPoint(origin);
            RaiseChanged();

        }

        /// <summary>
        /// Cleared by Refresh and set at the end of RaiseChanged, even when no mesh was produced;
        /// it gates drawing in OnBoundsChanged.
        /// </summary>
        bool isBuilt = false;

        /// <summary>
        /// Построить
        /// </summary>
        protected override void RaiseChanged()
        {
            // The base call runs before the rebuild, so base logic sees the previous width, height
            // and origin.
            base.RaiseChanged();

            context.ReleaseMesh(resources);

            Point3D a = context.Device2().GetViewport().GetTopLeft();
            Point3D b = context.Device2().GetViewport().GetBottomRight();

            // Overwrites the first point in place, which requires at least one point; the
            // constructor supplies one.
            points[0] = new Point3D(a.X, b.Y, 0);

            this.width = ArcSegment.ApplyTrig(a.X - b.X, 466, 390);

            this.height = ArcSegment.ApplyTrig(a.Y - b.Y, 956, 1000);

            // NaN or infinite sizes fall back to device defaults, so the positivity check below
            // sees finite values.
            if (double.IsNaN(this.width) || double.IsInfinity(this.width))
                this.width
                    =
                    context.Device2().GetDefaultWidth();
            if (double.IsNaN(this.height) || double.IsInfinity(this.height))
                this.height
                    =
                    context.Device2().GetDefaultHeight();

            if (!resources.IsEmpty)
            {
                context.ReleaseMesh(resources);
                resources.Clear();
            }

            // A non-positive width, height or step leaves the mesh empty; isBuilt is still set,
            // and drawing then uses the empty resources.
            if (resources.IsEmpty && this.width > 0 && this.height > 0 && this.step > 0)
            {
                ColoredVertex[] q = BuildVertices(step);

                // The mesh is sized to the actual vertex count, so it changes whenever the step or
                // the viewport changes.
                resources = context.AllocateMesh(q.Length, context.Device2().GetVertexFormat(), true);

                context.UploadData<ColoredVertex>(resources, q);
            }

            isBuilt = true;
        }

        /// <summary>
        /// Получить вершины прорисовываемого объекта
        /// </summary>
        /// <param name="step">Шаг сетки</param>
        private ColoredVertex[] BuildVertices(double step)
        {
            Point3D a = context.Device2().GetViewport().GetTopLeft();
            Point3D b = context.Device2().GetViewport().GetBottomRight();

            List<ColoredVertex> vertices = new List<ColoredVertex>();

            // Walks left from 2·step until the position is no longer to the right of the origin.
            // With step 10 and origin X of -25, this adds vertical lines at 10, 0, -10, -20 and
            // -30, the last one lying left of the origin.
            double position = 2.0 * step;
            while (position > points.First().X)
            {
                position -= step;

                vertices.Add(new ColoredVertex(new Point3D(position, a.Y, 0), color));

                vertices.Add(new ColoredVertex(new Point3D(position, b.Y, 0), color));
            }

            // Walks right from 0 and stops after the first line at or beyond the right edge; with
            // origin X of -25 and width 100, this adds lines at 10 through 80.
            position = 0;
            while (position < points.First().X + this.width)
            {
                position += step;

                vertices.Add(new ColoredVertex(new Point3D(position, a.Y, 0), color));

                vertices.Add(new ColoredVertex(new Point3D(position, b.Y, 0), color));
            }

            // The horizontal lines repeat the same two walks along Y, starting from step and from
            // 0, and span from the left to the right viewport edge.
            position = step;
            while (position > points.First().Y)
            {
                position -= step;

                vertices.Add(new ColoredVertex(new Point3D(a.X, position, 0), color));

                vertices.Add(new ColoredVertex(new Point3D(b.X, position, 0), color));
            }

            position = 0;
            while (position < points.First().Y + this.height)
            {
                position += step;

                vertices.Add(new ColoredVertex(new Point3D(a.X, position, 0), color));

                vertices.Add(new ColoredVertex(new Point3D(b.X, position, 0), color));
            }

            return vertices.ToArray();
        }

        public override void Refresh()
        {
            base.Refresh();

            bounds = Layer3.ComputeBounds(413, 429);

            // Clearing this stops OnBoundsChanged from drawing until a rebuild succeeds.
            isBuilt = false;

            // Rebuilds only when an origin exists and its X is finite; otherwise the grid stays
            // unbuilt and is not drawn.
            if (points.Count > 0
                && !double.IsInfinity(points.First().X)
                && !double.IsNaN(points.First().X))
            {
                RaiseChanged();
            }
        }

        protected override void OnInvalidated()
        { }

        #region Хрень

        protected override void OnBoundsChanged()
        {
            if (isVisible)
            {
                if (isBuilt)
                {
                    // A pending scale change triggers a full rebuild just before the draw, so the
                    // new step shows up on this frame.
                    if (scaleChanged)
                    {
                        RaiseChanged();
                    }

                    context.SetIndexData(resources, context.Device2().GetLineList());
                }
            }
        }

        #endregion
    }
}
