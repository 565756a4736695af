using System;
using System.IO;

namespace Geometry
{
    public partial class SphereMeshBuilder
    {
        internal static string FormatValue(ref double value, string format, int key1, int key2)
        {
            return value.ToString(format);
        }

        internal static int Larger(int first, int second, int key1, int key2)
        {
            return Math.Max(first, second);
        }

        internal static void WriteDouble(BinaryWriter writer, double value, int key1, int key2)
        {
            writer.Write(value);
        }
    }
}
