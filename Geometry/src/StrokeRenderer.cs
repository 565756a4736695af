/*
 * Builds a chain of 3D mesh segments from the points fed to ProcessPoint and renders them on each
 * flush. A drawn point either stretches the last segment in place or appends a new segment from
 * the previous point. Every change to the segments list, the buffer rebuild of a segment already
 * in it, and every render pass are done under lock(this).
 */
using System.Collections.Generic;

namespace Geometry
{
    public class StrokeRenderer : ContentGrid
    {
        private GeometryManager geometryManager;
        private BufferPool bufferPool;

        /// <summary>
        /// Every entry is a SegmentTransform made by AddSegment, which is what lets ProcessPoint
        /// cast the last one.
        /// </summary>
        private List<MeshBuilder> segments;

        /// <summary>
        /// lastPoint is the latest point passed to ProcessPoint, drawn or not, and starts as the
        /// Point3D default (0,0,0).
        /// </summary>
        private System.Windows.Media.Media3D.Point3D lastPoint, previousPoint;

        public StrokeRenderer(D3DViewportBase viewport) : base(viewport) 
        {
            segments = new List<MeshBuilder>();
            this.geometryManager = viewport.CreateState();
            bufferPool = viewport.CreateTexture();
        }

        public override void Dispose()
        {
            foreach(MeshBuilder segment in segments)
            {
                segment.Dispose();
            }


            // Both fields are nulled once released so that a repeated Dispose skips them;
            // base.Dispose runs only after this class's resources are gone.
            if (geometryManager != null)
            {
                geometryManager.Dispose();
                geometryManager = null;
            }
            if (bufferPool != null)
            {
                bufferPool.DisposeAll();
                bufferPool = null;
            }

            base.Dispose();
        }

        public override void Arrange(double x, double y, double width, double height)
        {
            base.Arrange(x, y, width, height);
        }

        protected override void FlushSegments()
        {
            // The lock keeps AddSegment from growing the list and ProcessPoint from rebuilding the
            // last segment's buffers while they are rendered.
            lock (this)
            {
                for (int index = 0; index < segments.Count; index++)
                {
                    segments[index].Render();
                }
            }
            base.FlushSegments();
        }

        protected override void ProcessPoint(System.Windows.Media.Media3D.Point3D point, bool moveOnly)
        {
            base.ProcessPoint(point, moveOnly);
            // A move-only point creates or changes no segment but still becomes lastPoint below,
            // so the next drawn point starts from it.
            if (!moveOnly)
            {
                if (segments.Count > 0)
                {
                    SegmentTransform lastSegment = (SegmentTransform)segments[segments.Count - 1];
                    // When this check on the last segment fails, the point adds nothing, though
                    // lastPoint still advances.
                    if (ScriptEditorControl.ArePointsEqual(lastSegment.GetFaces(), point, 133, 232))
                    {
                        double startAngle = PointMath.GetAngle(lastSegment.GetFaces(), PointMath.ToPoint(lastSegment.GetAxis()));
                        // 360 and 0 are the same direction, so both fold to 0 before the angles
                        // are compared.
                        if (startAngle == 360)
                            startAngle = 0;
                        double endAngle = PointMath.GetAngle(lastSegment.GetFaces(), point);
                        if (endAngle == 360)
                            endAngle = 0;

                        // Same angle and same Z as the previous point: the last segment is
                        // re-aimed at this point and its length reset, instead of a new segment
                        // being added.
                        if (startAngle == endAngle && ArcShape3.ExtractZ(ref lastPoint, 185, 216) == ArcShape3.ExtractZ(ref point, 559, 590))
                        {
                            lastSegment.SetAxis(PointMath.ToVector(point));
                            System.Windows.Media.Media3D.Vector3D axis = lastSegment.GetAxis();
                            VoxelGrid.NormalizeVector(ref axis, 464, 463);

                            lastSegment.Configure(1, 1, PointMath.Distance(lastSegment.GetFaces(), point), false);
                            lastSegment.Initialize();
                            lock (this)
                            {
                                lastSegment.RebuildBuffers();
                            }
                        }
                        else if (CoordinateReader.ReadPointX(ref lastPoint, 793, 894) != CoordinateReader.ReadPointX(ref point, 325, 290)
                            || MainWindow.ReadPointY(ref lastPoint, 990, 1008) != MainWindow.ReadPointY(ref point, 436, 410))
                        {
                            AddSegment(lastPoint, point);
                        }
                    }
                }
                else if (lastPoint.X != point.X || lastPoint.Y != point.Y)
                {
                    AddSegment(lastPoint, point);
                }
            }

            previousPoint = lastPoint;
            lastPoint = point;
        }

        private void AddSegment(System.Windows.Media.Media3D.Point3D start, System.Windows.Media.Media3D.Point3D end)
        {

            // The segment is fully configured and its buffers built before it joins the list, so
            // FlushSegments never renders it half-built; only the insertion needs the lock.
            SegmentTransform segment = new SegmentTransform(this.geometryManager);
            segment.SetOrigin(start);
            segment.SetAxis(PointMath.ToVector(end));
            System.Windows.Media.Media3D.Vector3D axis = segment.GetAxis();
            VoxelGrid.NormalizeVector(ref axis, 189, 162);
            segment.SetColor(PlotSeries.PickColor(261, 274));
            segment.SetOffset(1);
            segment.SetSegments(16);
            segment.Configure(1, 1, PointMath.Distance(start, end), false);
            segment.Initialize();
            segment.RebuildBuffers();

            lock (this)
            {
                segments.Add(segment);
            }

        }


        [System.Security.SecuritySafeCritical]
        static StrokeRenderer()
        {
            Bootstrap.Initialize();
        }
        internal static System.Drawing.Pen GetStrokePen(int key, int check)
        {
            return System.Drawing.Pens.Green;
        }

        internal static System.Windows.Threading.Dispatcher GetCurrentDispatcher(int key1, int key2)
        {
            return System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        internal static double GetTextWidth(System.Windows.Media.FormattedText text, int key1, int key2)
        {
            return text.Width;
        }

        /// <summary>
        /// Matrix3D is a struct, so the ref lets the rotation change the caller's matrix rather
        /// than a copy.
        /// </summary>
        internal static void RotateMatrixAt(ref System.Windows.Media.Media3D.Matrix3D matrix, System.Windows.Media.Media3D.Quaternion rotation, System.Windows.Media.Media3D.Point3D center, int key1, int key2)
        {
            matrix.RotateAt(rotation, center);
        }

        /// <summary>
        /// key1 XOR key2 of 59 gives blue; any other (51, 52) black, the colour of plain text and the
        /// default fill.
        /// </summary>
        internal static System.Windows.Media.Color SelectNamedColor(int key1, int key2)
        {
            // XOR ignores argument order: 40 ^ 19 = 59, so (40, 19) and (19, 40) both give blue.
            switch (key2 ^ key1)
            {
                case 59:
                    return System.Windows.Media.Colors.Blue;
                default:
                    return System.Windows.Media.Colors.Black;
            }
        }
    }
}
