/*
 * Makes CreateBuffer return D3DIndexBuffer instances bound to the renderer, which must be a
 * Direct3D9Renderer or the constructor's cast throws.
 */
namespace Geometry
{
    public partial class D3DIndexBufferFactory : BufferFactory
    {
        private Direct3D9Renderer renderer;

        public D3DIndexBufferFactory(SceneRenderer renderer)
            : base(renderer)
        {
            this.renderer = (Direct3D9Renderer)renderer;
        }

        protected override BufferBase CreateBuffer(int indexCount, int startIndex, bool use16BitIndices)
        {
            return new D3DIndexBuffer(this.renderer, indexCount, startIndex, use16BitIndices);
        }
    }
}
