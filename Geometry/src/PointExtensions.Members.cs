using System.Windows.Media.Media3D;

namespace Geometry
{
    public static partial class PointExtensions
    {
        /// <summary>
        /// A helper the obfuscator moved into this class; the two trailing ints are ignored.
        /// </summary>
        internal static void TranslateMatrix(ref Matrix3D matrix, Vector3D offset, int key1, int key2)
        {
            matrix.Translate(offset);
        }
    }
}
