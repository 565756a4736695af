/*
 * Base class for drawable primitives. Draw builds a matrix from the renderer and hands it to the
 * virtual DrawVertices. In this class DrawVertices and Dispose do nothing, and Scale always reads
 * 1.0 and ignores writes.
 */
using System;
using SlimDX;

namespace Geometry
{
    public class RenderPrimitive : IDisposable
    {
        private SceneRenderer renderer;

        public virtual double Scale
        {
            get
            {
                return 1.0;
            }
            set
            {
            }
        }

        public RenderPrimitive(SceneRenderer renderer)
        {
            this.renderer = renderer;
        }

        public virtual void Dispose()
        {
        }

        public virtual void DrawVertices(Vector3[] vertices, SlimDX.Matrix transform, SlimDX.Color4 color)
        {
        }

        public void Draw(SlimDX.Vector3[] vertices, SlimDX.Color4 color)
        {
            // SlimDX uses row vectors, so this product applies the projection matrix first and the
            // texture matrix second.
            Matrix m4 = this.renderer.GetProjectionMatrix() * this.renderer.GetTextureMatrix();
            DrawVertices(vertices, m4, color);
        }
    }
}
