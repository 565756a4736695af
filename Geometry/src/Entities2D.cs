/*
 * Keeps a base renderer with a point list, a buffer manager and finished/sealed flags, whose
 * virtual hooks for adding points, hit testing and splitting a stroke do nothing or return empty
 * or null results by default. A derived renderer builds an AngularDimension from path nodes. Its
 * AddPoint attaches edges until a shared scale exists, and AddColoredPoint then moves the
 * dimension's second point and redraws. SplitStroke hands out a layer-styled clone and rebuilds
 * the working dimension through ResetPointCount.
 */
using System;
using System.Windows.Media.Media3D;
using System.Collections.Generic;
using System.Windows;
using SlimDX.Direct3D9;
using System.Windows.Media;

namespace Geometry
{
    public class PathRendererBase : IDisposable
    {
        protected Polyline3D points = new Polyline3D();
        protected BufferManager context;
        protected BufferSlice options;
        protected int pointCount = 0;
        protected bool isFinished = false;
        protected bool isSealed = false;

        public Polyline3D GetPoints() { return points; }
        public int GetPointCount() { return pointCount; }
        public bool IsFinished() { return isFinished; }
        public void SetFinished(bool value) { isFinished = value; }
        public bool IsSealed() { return isSealed; }

        /// <summary>
        /// Each call returns a new empty list, so callers never share or mutate renderer state
        /// through it.
        /// </summary>
        public virtual List<Point3D> GetPath()
        {
            return new List<Point3D>();
        }

        public PathRendererBase(BufferManager bufferManager)
        {
            context = bufferManager;
        }

        public virtual void Dispose() { }

        public virtual void AddPoint(Point3D point, PathNode node)
        {
            points.Add(point);
        }

        public virtual void AddColoredPoint(Point3D point, Color color, PathNode node){}

        /// <summary>
        /// The base returns null rather than an empty list, so callers must check for null.
        /// </summary>
        public virtual List<PathNode> SplitStroke(Layer3 layer)
        {
            return null; 
        }

        protected virtual void ResetPointCount()
        {
            pointCount = 0;
        }

        /// <summary>
        /// Clears points and the finished flag but leaves isSealed unchanged; the virtual
        /// ResetPointCount lets subclasses rebuild their own state.
        /// </summary>
        public void Reset()
        {
            points.Clear();
            isFinished = false;
            ResetPointCount();
        }

        public virtual Hit FinishSegment() { return null; }

        public virtual Hit BeginSegment(Point3D point, PathNode node) { return null; }

        /// <summary>
        /// Hit testing is the same call as BeginSegment, so overriding BeginSegment changes hit
        /// results as well.
        /// </summary>
        public Hit HitTest(Point3D point, PathNode node) { return BeginSegment(point, node); }

        public List<Point3D> GetCandidatePoints() { return GetPath(); }

        public Polyline3D GetVertices() { return GetPoints(); }
    }

    public class PathRenderer2 : PathRendererBase
    {
        private AngularDimension dimension;
        private CurvePathBuilder curveBuilder;

        /// <summary>
        /// Hides rather than overrides the base method, so calls through a PathRendererBase
        /// reference, including GetVertices, still return the Polyline3D.
        /// </summary>
        public new CurvePathBuilder GetPoints() { return curveBuilder; }
        public void SetSettings(CurvePathBuilder value) { curveBuilder = value; }

        public PathRenderer2(BufferManager bufferManager) : base(bufferManager)
        { 
            // Built as "Line2D" here, but every reset recreates it as "PolyLine2D".
            this.dimension = new AngularDimension("Line2D", bufferManager, true);
        }

        public override void Dispose()
        {
            dimension.Dispose();
            base.Dispose();
        }

        protected override void ResetPointCount()
        {
            // The old dimension is disposed before replacement, using the buffer manager kept by
            // the base constructor.
            dimension.Dispose();
            this.dimension = new AngularDimension("PolyLine2D", context, true);
            base.ResetPointCount();
        }

        public override void AddPoint(Point3D point, PathNode node)
        {
            // A null node only ends the path when a shared scale already exists; otherwise it is
            // ignored.
            if (node == null)
            {
                if (this.dimension.GetSharedScale() != null)
                    this.isFinished = true;
                return;
            }

            // On a PLANE node, an existing shared scale ends the path; without one, the node
            // becomes an attached edge.
            if (node.GetAnchor() == ShapeKind.PLANE)
            {
                if (this.dimension.GetSharedScale() != null)
                {
                    this.isFinished = true;
                    return;
                }
                this.dimension.AttachEdge(node, point);
                this.dimension.Finish();
                return;
            }

            if (node.GetAnchor() == ShapeKind.LINE)
            {
                // LINE nodes attach only while the scale or outline visibility is still null;
                // other node kinds are ignored.
                if (this.dimension.GetSharedScale() == null || this.dimension.IsOutlineVisible() == null)
                {
                    this.dimension.AttachEdge(node, point);
                    this.dimension.Finish();
                }
            }
        }

        /// <summary>
        /// The color argument is unused; once a shared scale exists, point index 1 follows the
        /// given position and is redrawn.
        /// </summary>
        public override void AddColoredPoint(Point3D point, Color color, PathNode node)
        {
            if (this.dimension.GetSharedScale() != null)
            {
                this.dimension.MovePoint(1, point);
                this.dimension.Invalidate();
                this.dimension.Render();
            }
        }

        public override List<PathNode> SplitStroke(Layer3 layer)
        {
            List<PathNode> list = new List<PathNode>();
            // The clone is taken before ResetPointCount disposes and replaces the working
            // dimension, and it is the only item in the returned list.
            AngularDimension dbObject = (AngularDimension)this.dimension.Clone();
            dbObject.SetFillColor(layer.FillColor);
            dbObject.ApplyHostCanvas(layer);
            ResetPointCount();
            list.Add(dbObject);
            return list;
        }

        /// <summary>
        /// Serializes the element to a XAML string through WPF's XamlWriter.
        /// </summary>
        internal static string SaveXaml(object element, int key1, int key2)
        {
            return System.Windows.Markup.XamlWriter.Save(element);
        }
    }
}
