using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The drawing tools that name their steps their own way (RectangleAnnotation,
    /// PlanarSketchTool, SplineTool) are DecoderBase tools, so the canvas drives them like the
    /// others. Each of their step names is one more link in the DecoderBase chain of that step: a
    /// picked point goes through ApplyPoint and OnMouseMove on its way to Render and the point
    /// list; the preview through DrawLabels, ExtendOutline and OnPointPlaced; the rebuild through
    /// GeometryHelpers, RebuildLayers and RefreshGeometry; the built shapes come from
    /// CreateEntities, CreateRenderItems or GetElements; the status from CreateToolItem or
    /// CreateDescriptor, and the pointer hint from CreateHoverItem. The m-names and ShapeComplete are the
    /// DecoderBase fields under the names these tools use.
    /// </summary>
    public class ToolBase : DecoderBase
    {
        public ToolBase(GeometryManager manager)
            : base(manager)
        {
        }

        public new PointList Points
        {
            get { return pickedPoints; }
        }

        protected PointList mPoints
        {
            get { return pickedPoints; }
        }

        protected GeometryManager mManager
        {
            get { return geometryManager; }
        }

        protected BufferSlot mPreview
        {
            get { return previewBuffer; }
            set { previewBuffer = value; }
        }

        protected int mRequiredPoints
        {
            get { return pointsNeeded; }
            set { pointsNeeded = value; }
        }

        protected bool mDone
        {
            get { return IsDone; }
            set { IsDone = value; }
        }

        protected bool ShapeComplete
        {
            get { return IsDone; }
            set { IsDone = value; }
        }

        protected bool mRepeat
        {
            get { return repeating; }
            set { repeating = value; }
        }

        /// <summary>Releases the preview segment.</summary>
        public override void Dispose()
        {
            geometryManager.ReleaseSegment(previewBuffer);
        }

        #region A picked point

        public override void Populate(Point3D point, Shape2 shape)
        {
            this.ApplyPoint(point, shape);
        }

        public virtual void ApplyPoint(Point3D point, Shape2 shape)
        {
            this.OnMouseMove(point, shape);
        }

        public virtual void OnMouseMove(Point3D point, Shape2 shape)
        {
            this.Render(point, shape);
        }

        #endregion

        #region The preview

        public override void Render(Point3D point, Color color, Shape2 shape)
        {
            this.DrawLabels(point, color, shape);
        }

        public virtual void DrawLabels(Point3D point, Color color, Shape2 shape)
        {
            this.ExtendOutline(point, color, shape);
        }

        public virtual void ExtendOutline(Point3D point, Color color, Shape2 shape)
        {
            this.OnPointPlaced(point, color, shape);
        }

        public virtual void OnPointPlaced(Point3D point, Color color, Shape2 shape)
        {
        }

        #endregion

        #region The rebuild

        protected override void BuildLayout()
        {
            this.GeometryHelpers();
        }

        protected virtual void GeometryHelpers()
        {
            this.RebuildLayers();
        }

        protected virtual void RebuildLayers()
        {
            this.RefreshGeometry();
        }

        protected virtual void RefreshGeometry()
        {
        }

        #endregion

        #region The built shapes, the status and the pointer hint

        public override List<Shape2> CreateSegments(ElementGroup group)
        {
            return this.CreateEntities(group);
        }

        public virtual List<Shape2> CreateEntities(ElementGroup group)
        {
            return this.CreateRenderItems(group);
        }

        public virtual List<Shape2> CreateRenderItems(ElementGroup group)
        {
            return this.GetElements(group);
        }

        public virtual List<Shape2> GetElements(ElementGroup group)
        {
            return new List<Shape2>();
        }

        public override ColorChangedArgs CreateLabelInfo()
        {
            return this.CreateToolItem();
        }

        public virtual ColorChangedArgs CreateToolItem()
        {
            return this.CreateDescriptor();
        }

        public virtual ColorChangedArgs CreateDescriptor()
        {
            return null;
        }

        public override ColorChangedArgs Measure(Point3D point, Shape2 shape)
        {
            return this.CreateHoverItem(point, shape);
        }

        public virtual ColorChangedArgs CreateHoverItem(Point3D point, Shape2 shape)
        {
            return null;
        }

        #endregion
    }
}
