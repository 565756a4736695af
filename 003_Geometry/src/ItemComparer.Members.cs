using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Geometry
{
	/// <summary>
	/// The helpers other classes call on ItemComparer, copied from ItemComparer.cs: the comparer
	/// itself orders the other version's PolygonShape and stays out of the build (not-built.txt).
	/// </summary>
	public partial class ItemComparer
	{
		internal static void CloseWriter(BinaryWriter writer, int key1, int key2)
		{
			writer.Close();
		}

		internal static Process StartProcess(string fileName, int key1, int key2)
		{
			return Process.Start(fileName);
		}

		/// <summary>
		/// Rect is passed by reference only to avoid copying it; nothing is written back.
		/// </summary>
		internal static double GetRectTop(ref Rect rect, int key1, int key2)
		{
			return rect.Top;
		}

		internal static void SetVisibility(UIElement element, Visibility visibility, int key1, int key2)
		{
			element.Visibility = visibility;
		}
	}
}
