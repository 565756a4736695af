using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The toolpath simulation view as the workspace creates it for the renderer: it is the
    /// ToolpathSimulator. GetVectorY is a helper the obfuscator moved here; its two trailing ints
    /// are ignored.
    /// </summary>
    public class TerrainView : ToolpathSimulator
    {
        public TerrainView(SceneRenderer renderer)
            : base(renderer)
        {
        }

        internal static double GetVectorY(ref Vector3D vector, int key1, int key2)
        {
            return vector.Y;
        }
    }
}
