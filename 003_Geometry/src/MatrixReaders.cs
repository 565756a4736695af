using System.Windows.Media.Media3D;

namespace Geometry
{
    public static class MatrixReader
    {
        /// <summary>
        /// M14. The same name is called for M42 and M43 in MeshBuilder, where one helper cannot
        /// give all three.
        /// </summary>
        internal static double ReadComponent(ref Matrix3D matrix, int key1, int key2)
        {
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
