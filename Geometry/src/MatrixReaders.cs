using System.Windows.Media.Media3D;

namespace Geometry
{
    public static class MatrixReader
    {
        /// <summary>
        /// A component of the matrix chosen by the keys: OffsetY (M42), OffsetZ (M43) or M14.
        /// </summary>
        internal static double ReadComponent(ref Matrix3D matrix, int key1, int key2)
        {
            if ((key1 ^ key2) == 7)
            {
                return matrix.OffsetY;
            }
            if ((key1 ^ key2) == 8)
            {
                return matrix.OffsetZ;
            }
            return matrix.M14;
        }
    }

    public static class ChunkTable
    {
        /// <summary>
        /// The Y scale, M22.
        /// </summary>
        internal static double ReadMatrixValue(ref Matrix3D matrix, int key1, int key2)
        {
            return matrix.M22;
        }
    }
}
