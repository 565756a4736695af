using System.Security;

namespace Geometry
{
    public class ObjectEventArgs : System.EventArgs
	{
		public object Payload;

		public Shape3D Info;

		public ObjectEventArgs()
		{
		}

		[SecuritySafeCritical]
		static ObjectEventArgs()
		{
			StringDecoder.InstallResourceResolver();
		}

		internal static System.Reflection.Assembly GetAssemblyOf(System.Type type, int key, int check)
		{
			// Returns only when check XOR key equals 19; any other pair spins here forever without
			// returning.
			while ((check ^ key) != 19)
			{
			}
			return type.Assembly;
		}

		internal static double GetMatrixComponent(ref System.Windows.Media.Media3D.Matrix3D matrix, int key, int check)
		{
			while (true)
			{
				// Only XOR results 34 (M23) and 35 (M34) return; other values loop forever.
				switch (check ^ key)
				{
				case 34:
					return matrix.M23;
				case 35:
					return matrix.M34;
				}
			}
		}
	}
}
