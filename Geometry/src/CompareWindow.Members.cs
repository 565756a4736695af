using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CompareWindow
    {
        /// <summary>
        /// A matrix reader the obfuscator moved into this class. The callers read three different
        /// cells through it, told apart by the XOR of the two keys: 69 gives M11, 70 gives M12 and
        /// 71 gives M21 (the order in which the scale-only checks walk the matrix).
        /// </summary>
        internal static double GetMatrixElement(ref Matrix3D matrix, int key1, int key2)
        {
            switch (key1 ^ key2)
            {
                case 70:
                    return matrix.M12;
                case 71:
                    return matrix.M21;
                default:
                    return matrix.M11;
            }
        }
    }
}
