/*
 * Lets scripts read and set a DrillToolpath's drill operation by name. Each static helper reads
 * one boolean from a BinaryReader.
 */
using System;
using System.Windows;
using Geometry;
namespace PririTra.Script
{
	public class Drill : Cam
	{
        public override string type { get { return typeof(DrillToolpath).FullName; } }

        public string operation { 
            get { return drill.ClearConnectors().ToString(); } 
            // Enum.Parse is case-sensitive, and an unknown or null name throws; the empty catch
            // swallows that, so the operation stays unchanged.
            set {
                try
                {
                    var op = (TORVITRO.Cam.DrillOperation)Enum.Parse(typeof(TORVITRO.Cam.DrillOperation), value);
                    drill.SetOperation(op);
                }
                catch { }
            } 
        }

        private DrillToolpath drill;

        public Drill(ShapeElement c)
            : base(c)
        {
            // The cast throws InvalidCastException unless c is a DrillToolpath.
            drill = (DrillToolpath)c;
        }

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

        internal static bool Ⴗ(System.IO.BinaryReader reader, int key1, int key2)
        {
            return reader.ReadBoolean();
        }
    }
}
