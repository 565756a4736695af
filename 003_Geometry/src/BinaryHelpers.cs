using System.IO;
using System.Text;
using System.Windows.Media.Media3D;

namespace Geometry
{
    internal static class BinaryHelpers
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static double ReadBinaryDouble(BinaryReader reader, int key1, int key2)
        {
            return reader.ReadDouble();
        }

        internal static double GetRect3DZ(ref Rect3D rect, int key1, int key2)
        {
            return rect.Z;
        }

        internal static byte[] GetEncodedBytes(Encoding encoding, string text, int key1, int key2)
        {
            return encoding.GetBytes(text);
        }
    }
}
