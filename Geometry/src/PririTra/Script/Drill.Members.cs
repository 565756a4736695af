using System;
using System.Windows;
using Geometry;

namespace PririTra.Script
{
    /// <summary>
    /// The helpers built code calls on Drill, copied from PririTra/Script/Drill.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class Drill
    {
        internal static bool ReadBool(System.IO.BinaryReader reader, int key1, int key2)
        {
            return reader.ReadBoolean();
        }

        internal static bool ReadBoolean(System.IO.BinaryReader reader, int key1, int key2)
        {
            return reader.ReadBoolean();
        }

        internal static bool ReadFlag(System.IO.BinaryReader reader, int key1, int key2)
        {
            return reader.ReadBoolean();
        }

        internal static bool ReadBoolValue(System.IO.BinaryReader reader, int key1, int key2)
        {
            return reader.ReadBoolean();
        }
    }
}
