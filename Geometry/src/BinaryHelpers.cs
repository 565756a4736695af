using System.IO;
using System.Text;
using System.Windows.Media.Media3D;

namespace Geometry
{
    internal static class BinaryHelpers
    {
        // The licence store's DES key and IV are not in the source and none is made here, so
        // encrypting or reading a protected store fails and no licence is proven by it.
        internal static byte[] BuildDataBlockA()
        {
            throw new System.Security.Cryptography.CryptographicException("No licence key material in this build.");
        }

        internal static byte[] BuildDataBlockB()
        {
            throw new System.Security.Cryptography.CryptographicException("No licence key material in this build.");
        }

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
