/*
 * Assembles two eight-byte arrays from single-byte accessors called in a fixed order: TableByte01
 * to TableByte08 for block A and TableByte09 to TableByte16 for block B. A new array is allocated
 * on each call, so results are independent of one another. The remaining static members forward to
 * string.Format, ItemsControl.Items and Rect.Offset, accepting two integer arguments they do not
 * read.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Controls;

namespace Geometry
{
	public static class TableHelper
	{
		public static byte TableByte01()
		{
			return 0x00;
		}
		
		public static byte TableByte02()
		{
			return 0x00;
		}
		
		public static byte TableByte03()
		{
			return 0x00;
		}
		
		public static byte TableByte04()
		{
			return 0x00;
		}
		
		public static byte TableByte05()
		{
			return 0x00;
		}
		
		public static byte TableByte06()
		{
			return 0x00;
		}
		
		public static byte TableByte07()
		{
			return 0x00;
		}
		
		public static byte TableByte08()
		{
			return 0x00;
		}
		
		public static byte TableByte09()
		{
			return 0x00;
		}
		
		public static byte TableByte10()
		{
			return 0x00;
		}
		
		public static byte TableByte11()
		{
			return 0x00;
		}
		
		public static byte TableByte12()
		{
			return 0x00;
		}
		
		public static byte TableByte13()
		{
			return 0x00;
		}
		
		public static byte TableByte14()
		{
			return 0x00;
		}
		
		public static byte TableByte15()
		{
			return 0x00;
		}
		
		public static byte TableByte16()
		{
			return 0x00;
		}
		
		public static byte[] BuildTableBlockA()
		{
			// Index i is filled from the accessor numbered i + 1, so changing the order changes
			// the block.
			byte[] a = new byte[8];
			
			a[0] = TableByte01();
			a[1] = TableByte02();
			a[2] = TableByte03();
			a[3] = TableByte04();
			a[4] = TableByte05();
			a[5] = TableByte06();
			a[6] = TableByte07();
			a[7] = TableByte08();
			
			return a;
		}
		
		public static byte[] BuildTableBlockB()
		{
			byte[] a = new byte[8];
			
			// Block B continues the numbering, with index 0 taking TableByte09.
			a[0] = TableByte09();
			a[1] = TableByte10();
			a[2] = TableByte11();
			a[3] = TableByte12();
			a[4] = TableByte13();
			a[5] = TableByte14();
			a[6] = TableByte15();
			a[7] = TableByte16();
			
			return a;
		}
		
		internal static string FormatText(string format, object[] args, int key1, int key2)
		{
			// A format item with no matching argument makes string.Format throw a FormatException.
			return string.Format(format, args);
		}
		
		internal static ItemCollection GetItems(ItemsControl control, int key1, int key2)
		{
			return control.Items;
		}
		
		internal static void OffsetRect(ref Rect rect, double offsetX, double offsetY, int key1, int key2)
		{
			// Rect is a struct, so the ref parameter is what carries the shift back to the
			// caller's value; Offset throws on Rect.Empty.
			rect.Offset(offsetX, offsetY);
		}
	}
}
