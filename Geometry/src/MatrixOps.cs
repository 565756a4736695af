namespace Geometry
{
    internal static class MatrixOps
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static void Pop(SlimDX.Direct3D9.MatrixStack stack, int key1, int key2)
        {
            stack.Pop();
        }
    }
}
