namespace Geometry
{
    public partial class SceneNode
    {
        /// <summary>
        /// The node's own outline as a path (its children not included).
        /// </summary>
        public SegmentPath ToPath()
        {
            return ToVertexList();
        }

        public SegmentPath GetPath()
        {
            return ToVertexList();
        }

        public SegmentPath ToSegmentPath()
        {
            return ToVertexList();
        }

        public SegmentPath AsSegmentPath()
        {
            return ToVertexList();
        }

        internal static SlimDX.Result ScaleMatrix(SlimDX.Direct3D9.MatrixStack stack, float x, float y, float z, int key1, int key2)
        {
            return stack.Scale(x, y, z);
        }

        internal static void ApplyBackBuffer(System.Windows.Interop.D3DImage image, System.Windows.Interop.D3DResourceType type, System.IntPtr backBuffer, int key1, int key2)
        {
            image.SetBackBuffer(type, backBuffer);
        }
    }
}
