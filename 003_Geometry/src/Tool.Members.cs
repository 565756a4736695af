namespace Geometry
{
    public partial class Tool
    {
        internal static SlimDX.Matrix IdentityMatrix(int key1, int key2)
        {
            return SlimDX.Matrix.Identity;
        }
    }
}
