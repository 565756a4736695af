/*
 * Gives a sort order for contours by the X coordinate of the start point of each contour's element
 * at index 0. It also carries small static wrappers around Convert.ToBoolean, string.Concat,
 * CollectionView.IndexOf and setting a HeaderedItemsControl's Header.
 */
namespace Geometry
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Media;
	using System.Windows.Media.Media3D;
	using System.Linq;
	
	/// <summary>
	/// Orders contours by the X coordinate of their first point.
	/// </summary>
	public class ContourXComparer : IComparer<Contour>
	{
		#region IComparer<Contour> Members
		
		/// <summary>
		/// Both contours need an element at index 0; for example, start X values of 2 and 5 give
		/// -1, and 5 and 2 give 1.
		/// </summary>
		public int Compare(Contour first, Contour second)
		{
			Point3D firstStart = first[0].GetFirst();
			if (firstStart.X < second[0].GetFirst().X)
			{
				return -1;
			}
			else
			{
				Point3D firstStartAgain = first[0].GetFirst();
				if (firstStartAgain.X > second[0].GetFirst().X)
				{
					return 1;
				}
				else
				{
					// Equal X gives 0 whatever the Y values are, and a NaN X also lands here
					// because both comparisons are false.
					return 0;
				}
			}
		}
		
		#endregion

		internal static bool ConvertToBool(object value, int unused1, int unused2)
		{
			// A null value yields false.
			return Convert.ToBoolean(value);
		}

		internal static string ConcatToString(object first, object second, int unused1, int unused2)
		{
			return string.Concat(first, second);
		}

		internal static int IndexOfItem(CollectionView view, object item, int unused1, int unused2)
		{
			return view.IndexOf(item);
		}

		internal static void SetHeader(HeaderedItemsControl control, object header, int unused1, int unused2)
		{
			control.Header = header;
		}
	}
}
