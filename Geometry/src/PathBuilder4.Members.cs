using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The helper other classes call on PathBuilder4, moved out of PathBuilder4.cs: the Gerber shape
    /// itself belongs to the other version and stays out of the build (not-built.txt).
    /// </summary>
    public partial class PathBuilder4
    {
        internal static double GetM33(ref Matrix3D matrix, int b, int c)
        {
            return matrix.M33;
        }
    }
}
