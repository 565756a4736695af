/*
 * Builds transformed copies of the scene's selected items when a component-kind item is attached
 * during a pending session. It then draws those copies and hands out clones of them. Each accepted
 * attach disposes the previous copies before building new ones, so at most one set exists at a
 * time.
 */
using System.Collections.Generic;

namespace Geometry
{
    public partial class SelectionTool : Tool
    {
        private List<DrawingItem> items;

        public SelectionTool(ClusterBuilder aSceneMgr, VertexBufferManager aGLViewport)
            : base(aSceneMgr, aGLViewport)
        {
            items = new List<DrawingItem>();
        }

        public override void Attach(DrawingItem GeoData)
        {
            // Without a prior Begin, the attach is ignored entirely and the old copies are kept.
            if (!pending)
            {
                return;
            }

            // Early returns for a null or non-component item leave ready false with an empty list,
            // so IsReady tells whether copies exist.
            ready = false;

            foreach (DrawingItem shape in items)
            {
                shape.Dispose();
            }

            items.Clear();

            if (GeoData == null)
            {
                return;
            }

            if (GeoData.Transform != ElementKind.Component)
            {
                return;
            }

            // The item's min and max corners form the single line that every selected item is
            // transformed against.
            Line2 localCenter = new Line2(GeoData.MinCorner, GeoData.MaxCorner);

            foreach (DrawingItem shape in scene.GetSelectedDrawingItems())
            {
                items.Add(shape.Transformed(localCenter, false));
            }

            ready = true;
        }

        public override List<DrawingItem> CloneShapes()
        {
            List<DrawingItem> localList = new List<DrawingItem>();

            foreach (DrawingItem shape in items)
            {
                // The returned list holds clones, and items itself is left unchanged.
                localList.Add((DrawingItem)shape.Clone());
            }

            return localList;
        }

        public override void Render()
        {
            foreach (DrawingItem shape in items)
            {
                shape.Refresh2();
            }
        }
    }
}
