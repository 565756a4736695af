/*
 * Gives a sort order for contours by the Y coordinate of the start point of each contour's element
 * at index 0. It also holds static wrappers that divide a Vector3D, index an ItemCollection and
 * read a System.Drawing font's style.
 */
namespace Geometry
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Media3D;

	/// <summary>
	/// Orders contours by the Y coordinate of their first point.
	/// </summary>
	public class ContourYComparer : IComparer<Contour>
	{
		#region IComparer<Contour> Members
		
		/// <summary>
		/// Works the same way as the X ordering but on Y: start Y values of -1 and 3 give -1.
		/// </summary>
		public int Compare(Contour first, Contour second)
		{
			Point3D firstStart = first[0].GetFirst();
			if (firstStart.Y < second[0].GetFirst().Y)
			{
				return -1;
			}
			else
			{
				Point3D firstStartAgain = first[0].GetFirst();
				if (firstStartAgain.Y > second[0].GetFirst().Y)
				{
					return 1;
				}
				else
				{
					// Ties on Y, or a NaN Y, return 0.
					return 0;
				}
			}
		}
		
		#endregion

		internal static Vector3D DivideVector(Vector3D vector, double divisor, int unused1, int unused2)
		{
			// Each component is divided, so a divisor of 0 gives infinite or NaN components rather
			// than an exception.
			return vector / divisor;
		}

		internal static object GetItemAt(ItemCollection items, int index, int unused1, int unused2)
		{
			return items[index];
		}

		internal static System.Drawing.FontStyle GetFontStyle(System.Drawing.Font font, int unused1, int unused2)
		{
			return font.Style;
		}
	}
}
