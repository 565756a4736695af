/*
 * Turns the node's point list into a filled triangle mesh: each run of three consecutive points
 * becomes one facet on a single layer, which is then colored, styled and marked ready. Bounds
 * queries and updates both read that layer, so they reflect the facets Finish has added.
 */
using System;
namespace Geometry
{
    public class GridLayoutPanel : PathNode 
    {
        private Layer2 layer;
        public GridLayoutPanel(String name,BufferManager buffers) : base(name,buffers, true) 
        {
                Anchor = ElementKind.Mesh;
                layer = new Layer2();
        }
        public override Boolean Finish()
        {
                Facet facet = default(Facet);
                // Points.Count must be a multiple of three; with 6 points, the facets take indices
                // 0 to 2 and 3 to 5.
                for (Int32 index = 0; index < Points.Count; ) {
                    facet = new Facet();
                    facet.SetVertexA(Points[index]); facet.SetVertexB(Points[index + 1]); facet.SetVertexC(Points[index + 2]);
                    facet.ComputeReference();
                    layer.Add(facet);
                    index += 3;
                }
                layer.SetIsFilled(true);
                layer.SetColor(ActiveColor); layer.Attach(Style, null); layer.RebuildVertices();
                layer.SetIsReady(true);
                return Initialized = true;
        }
        protected override System.Windows.Media.Media3D.Rect3D GetBounds3D2()
        {
                return layer.GetBounds();
        }
        protected override void OnUpdate()
        {
                layer.Render();
        }
    }
}
