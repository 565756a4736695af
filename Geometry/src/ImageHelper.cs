/*
 * Supplies two eight-byte arrays, each built by calling single-byte accessors in a fixed order:
 * ImageByte01 through ImageByte08 fill block A, and ImageByte09 through ImageByte16 fill block B.
 * Every call allocates a fresh array, so a caller may modify the result without affecting later
 * calls. SetImageUri assigns a URI to a BitmapImage and does not read its two integer arguments.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Windows.Controls;

namespace Geometry
{
	public static class ImageHelper
	{
		public static byte ImageByte01()
		{
			return 0x00;
		}
		
		public static byte ImageByte02()
		{
			return 0x00;
		}
		
		public static byte ImageByte03()
		{
			return 0x00;
		}
		
		public static byte ImageByte04()
		{
			return 0x00;
		}
		
		public static byte ImageByte05()
		{
			return 0x00;
		}
		
		public static byte ImageByte06()
		{
			return 0x00;
		}
		
		public static byte ImageByte07()
		{
			return 0x00;
		}
		
		public static byte ImageByte08()
		{
			return 0x00;
		}
		
		public static byte ImageByte09()
		{
			return 0x00;
		}
		
		public static byte ImageByte10()
		{
			return 0x00;
		}
		
		public static byte ImageByte11()
		{
			return 0x00;
		}
		
		public static byte ImageByte12()
		{
			return 0x00;
		}
		
		public static byte ImageByte13()
		{
			return 0x00;
		}
		
		public static byte ImageByte14()
		{
			return 0x00;
		}
		
		public static byte ImageByte15()
		{
			return 0x00;
		}
		
		public static byte ImageByte16()
		{
			return 0x00;
		}
		
		public static byte[] BuildImageBlockA()
		{
			// Position i receives the accessor numbered i + 1, so reordering these assignments
			// changes the block's content.
			byte[] a = new byte[8];
			
			a[0] = ImageByte01();
			a[1] = ImageByte02();
			a[2] = ImageByte03();
			a[3] = ImageByte04();
			a[4] = ImageByte05();
			a[5] = ImageByte06();
			a[6] = ImageByte07();
			a[7] = ImageByte08();
			
			return a;
		}
		
		public static byte[] BuildImageBlockB()
		{
			// Block B continues the numbering, with index 0 taking ImageByte09 and index 7 taking
			// ImageByte16.
			byte[] a = new byte[8];
			
			a[0] = ImageByte09();
			a[1] = ImageByte10();
			a[2] = ImageByte11();
			a[3] = ImageByte12();
			a[4] = ImageByte13();
			a[5] = ImageByte14();
			a[6] = ImageByte15();
			a[7] = ImageByte16();
			
			return a;
		}
		
		internal static void SetImageUri(BitmapImage image, Uri uri, int key1, int key2)
		{
			image.UriSource = uri;
		}
	}
}
