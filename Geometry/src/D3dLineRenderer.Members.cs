namespace Geometry
{
    /// <summary>
    /// The helper ExtrudedSolid calls on D3dLineRenderer, copied from D3dLineRenderer.cs, which stays
    /// out of the build with the other version's ItemArranger (not-built.txt).
    /// </summary>
    public partial class D3dLineRenderer
    {
        internal static double Tangent(double angle, int key1, int key2)
        {
            return System.Math.Tan(angle);
        }
    }
}
