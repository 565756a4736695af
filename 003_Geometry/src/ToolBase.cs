using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Base for the interactive drawing tools that collect picked points (like ToolPathBuilder in
    /// the other copy of the tool code). A pick adds the point to qz; a tool is done (rd) once it
    /// holds rc points, and rc of -1 means no fixed count. rb is the preview segment the tool
    /// draws with on the geometry manager ra; re is the repeat flag. The m-names are the same
    /// fields under the names RectangleAnnotation uses. The hooks do nothing and return no result
    /// until a tool overrides them.
    /// </summary>
    public class ToolBase : IDisposable
    {
        protected PointList qz;
        protected GeometryManager ra;
        protected BufferSlot rb;
        protected int rc;
        protected bool rd;
        protected bool re;

        public ToolBase(GeometryManager manager)
        {
            qz = new PointList();
            ra = manager;
        }

        public PointList Points
        {
            get { return qz; }
        }

        protected PointList mPoints
        {
            get { return qz; }
            set { qz = value; }
        }

        protected GeometryManager mManager
        {
            get { return ra; }
            set { ra = value; }
        }

        protected BufferSlot mPreview
        {
            get { return rb; }
            set { rb = value; }
        }

        protected int mRequiredPoints
        {
            get { return rc; }
            set { rc = value; }
        }

        protected bool mDone
        {
            get { return rd; }
            set { rd = value; }
        }

        protected bool mRepeat
        {
            get { return re; }
            set { re = value; }
        }

        /// <summary>Releases the preview segment.</summary>
        public virtual void Dispose()
        {
            ra.ReleaseSegment(rb);
        }

        #region A picked point

        public virtual void ApplyPoint(Point3D point, Shape2 shape)
        {
            qz.Add(point);
        }

        public virtual void Render(Point3D point, Shape2 shape)
        {
            qz.Add(point);
        }

        public virtual void OnMouseMove(Point3D point, Shape2 shape)
        {
            qz.Add(point);
        }

        #endregion

        #region Hooks

        public virtual void DrawLabels(Point3D point, Color color, Shape2 shape)
        {
        }

        public virtual void ExtendOutline(Point3D point, Color color, Shape2 shape)
        {
        }

        public virtual void OnPointPlaced(Point3D point, Color color, Shape2 shape)
        {
        }

        protected virtual void GeometryHelpers()
        {
        }

        protected virtual void RebuildLayers()
        {
        }

        protected virtual void RefreshGeometry()
        {
        }

        public virtual List<Shape2> CreateEntities(ElementGroup group)
        {
            return new List<Shape2>();
        }

        public virtual List<Shape2> CreateRenderItems(ElementGroup group)
        {
            return new List<Shape2>();
        }

        public virtual List<Shape2> GetElements(ElementGroup group)
        {
            return new List<Shape2>();
        }

        public virtual ColorChangedArgs CreateHoverItem(Point3D point, Shape2 shape)
        {
            return null;
        }

        public virtual ColorChangedArgs CreateToolItem()
        {
            return null;
        }

        public virtual ColorChangedArgs CreateDescriptor()
        {
            return null;
        }

        #endregion
    }
}
