/*
 * Static helpers that return the executing assembly, write an object to a text writer, and create
 * fresh GUIDs.
 */
namespace Geometry
{
	public partial class ChartSeries3D : Shape3D
	{
		internal static System.Reflection.Assembly GetOwnAssembly(int a, int b)
		{
			// This is the assembly that holds this code, not the caller's assembly.
			return System.Reflection.Assembly.GetExecutingAssembly();
		}

		internal static void WriteValue(System.IO.TextWriter a, object b, int c, int d)
		{
			a.Write(b);
		}

		internal static System.Guid NewIdentifier(int a, int b)
		{
			return System.Guid.NewGuid();
		}
	}
}
