using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	internal static class ReferenceHelper
	{
		internal static object GetTag(FrameworkElement element, int key1, int key2)
		{
			return element.Tag;
		}

		internal static double GetX(ref Vector3D vector, int key1, int key2)
		{
			return vector.X;
		}

		internal static string ReadLine(TextReader reader)
		{
			return reader.ReadLine();
		}
	}
}
