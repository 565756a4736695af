/*
 * Base class for the script-side toolpath wrappers. Its constructor keeps nothing, and type
 * reports the drill toolpath class's full name.
 */
using SlimDX;
using SlimDX.Direct3D9;
using System.Xml.Serialization;
using Geometry;
namespace PririTra.Script
{
	public class Cam
	{
        public virtual string type { get { return typeof(DrillToolpath).FullName; } }

        public Cam(ShapeElement c)
        {
        }

        internal static double GetVectorX(ref System.Windows.Vector vector, int key1, int key2)
        {
            return vector.X;
        }
    }
}
