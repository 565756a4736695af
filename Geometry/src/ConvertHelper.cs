using System.Windows.Media;
using System.Windows.Media.Media3D;
using Microsoft.Scripting;

namespace Geometry
{
    /// <summary>
    /// Helpers moved here. Several are called with key pairs that choose what they give: for the
    /// colours key1 XOR key2 of 74 is the green of the Y axis, 75 the blue of the Z axis and any
    /// other value gray; for a script syntax error 11 is its line and 12 its column.
    /// </summary>
    public static class ConvertHelper
    {
        internal static Color CreateColor(int key1, int key2)
        {
            switch (key1 ^ key2)
            {
                case 74:
                    return Colors.Green;
                case 75:
                    return Colors.Blue;
                default:
                    return Colors.Gray;
            }
        }

        internal static int GetErrorPosition(SyntaxErrorException error, int key1, int key2)
        {
            if ((key1 ^ key2) == 12)
            {
                return error.Column;
            }
            return error.Line;
        }

        internal static int GetLineOrColumn(SyntaxErrorException error, int key1, int key2)
        {
            return GetErrorPosition(error, key1, key2);
        }

        internal static string ToText(SyntaxErrorException error, int key1, int key2)
        {
            return GetErrorPosition(error, key1, key2).ToString();
        }

        /// <summary>
        /// key1 and key2 are ignored.
        /// </summary>
        internal static double GetX(ref Vector3D vector, int key1, int key2)
        {
            return vector.X;
        }

        internal static double GetVectorX(ref Vector3D vector, int key1, int key2)
        {
            return vector.X;
        }
    }
}
