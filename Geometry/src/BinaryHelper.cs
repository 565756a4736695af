global using PointSerializer = Geometry.BinaryHelper;
global using StreamWriterHelper = Geometry.BinaryHelper;

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry {
	
	/// <summary>
	/// Named-value writers for the shape files (the name as a length-prefixed string, then the
	/// value, as the readers expect) and Point3D reads and writes; PointSerializer and
	/// StreamWriterHelper are this class under other names. The 2D point, colour and rect forms
	/// are those of BinaryExtensions. Helpers called with two trailing ints ignore those ints.
	/// </summary>
	public static class BinaryHelper{
		
		public static void WriteDouble (BinaryWriter writer, string name, double value) {
			writer.WriteNamedDouble(name, value );
		}
		
		public static void WriteNamedDouble (BinaryWriter writer, string name, double value) {
			writer.WriteNamedDouble(name, value );
		}
		
		public static void Write (BinaryWriter writer, string name, double value) {
			writer.WriteNamedDouble(name, value );
		}
		
		public static void WriteFloat (BinaryWriter writer, string name, float value) {
			writer.WriteNamedFloat(name, value );
		}
		
		public static void WriteNamedFloat (BinaryWriter writer, string name, float value) {
			writer.WriteNamedFloat(name, value );
		}
		
		public static void WriteBool (BinaryWriter writer, string name, bool value) {
			writer.WriteNamedBool(name, value );
		}
		
		public static void WriteBoolean (BinaryWriter writer, string name, bool value) {
			writer.WriteNamedBool(name, value );
		}
		
		public static void WriteNamedBool (BinaryWriter writer, string name, bool value) {
			writer.WriteNamedBool(name, value );
		}
		
		public static void Write (BinaryWriter writer, string name, bool value) {
			writer.WriteNamedBool(name, value );
		}
		
		public static void WriteProperty (BinaryWriter writer, string name, bool value) {
			writer.WriteNamedBool(name, value );
		}
		
		public static void WriteInt (BinaryWriter writer, string name, int value) {
			writer.WriteNamedInt(name, value );
		}
		
		public static void WriteInt32 (BinaryWriter writer, string name, int value) {
			writer.WriteNamedInt(name, value );
		}
		
		public static void WriteInteger (BinaryWriter writer, string name, int value) {
			writer.WriteNamedInt(name, value );
		}
		
		public static void WriteId (BinaryWriter writer, string name, int value) {
			writer.WriteNamedInt(name, value );
		}
		
		public static void WriteTagged (BinaryWriter writer, string name, int value) {
			writer.WriteNamedInt(name, value );
		}
		
		public static void WriteValue (BinaryWriter writer, string name, int value) {
			writer.WriteNamedInt(name, value );
		}
		
		public static void WriteStringFix (BinaryWriter writer, string name, int value) {
			writer.WriteNamedInt(name, value );
		}
		
		public static void WriteProperty (BinaryWriter writer, string name, int value) {
			writer.WriteNamedInt(name, value );
		}
		
		public static void WriteNamedInt (BinaryWriter writer, string name, int value) {
			writer.WriteNamedInt(name, value );
		}
		
		public static void WriteNamedInt32 (BinaryWriter writer, string name, int value) {
			writer.WriteNamedInt(name, value );
		}
		
		public static void WriteLong (BinaryWriter writer, string name, long value) {
			writer.WriteNamedLong(name, value );
		}
		
		public static void WriteString (BinaryWriter writer, string name, string value) {
			writer.WriteNamedString(name, value );
		}
		
		public static void WriteProperty (BinaryWriter writer, string name, string value) {
			writer.WriteNamedString(name, value );
		}
		
		public static void WriteEntry (BinaryWriter writer, string name, string value) {
			writer.WriteNamedString(name, value );
		}
		
		public static void WriteNamedString (BinaryWriter writer, string name, string value) {
			writer.WriteNamedString(name, value );
		}
		
		public static void WriteColor (BinaryWriter writer, string name, Color value) {
			writer.WriteNamedColor(name, value );
		}
		
		public static void WriteNamedColor (BinaryWriter writer, string name, Color value) {
			writer.WriteNamedColor(name, value );
		}
		
		public static void WriteRect (BinaryWriter writer, string name, Rect value) {
			writer.WriteNamedRect(name, value );
		}
		
		public static void WritePoint (BinaryWriter writer, string name, Point3D value) {
			writer.WriteNamedPoint3D(name, value );
		}
		
		public static void WritePoint3D (BinaryWriter writer, string name, Point3D value) {
			writer.WriteNamedPoint3D(name, value );
		}
		
		public static void WriteNamedPoint3D (BinaryWriter writer, string name, Point3D value) {
			writer.WriteNamedPoint3D(name, value );
		}
		
		
		/// <summary>
		/// Unnamed values: the bytes of the point alone, read back by ReadPoint.
		/// </summary>
		public static void WritePoint (BinaryWriter writer, Point3D point) {
			writer.WritePoint3D(point );
		}
		
		public static void WritePoint (BinaryWriter writer, Point point) {
			writer.WritePoint(point );
		}
		
		public static void Write (BinaryWriter writer, Point3D point) {
			writer.WritePoint3D(point );
		}
		
		public static void WritePoint3D (BinaryWriter writer, Point3D point) {
			writer.WritePoint3D(point );
		}
		
		public static Point3D ReadPoint (BinaryReader reader) {
			return reader.ReadPoint3D();
		}
		
		public static Point3D ReadPoint3D (BinaryReader reader) {
			return reader.ReadPoint3D();
		}
		
		public static Point3D Read (BinaryReader reader) {
			return reader.ReadPoint3D();
		}
		
		public static Point3D ReadPointValue (BinaryReader reader) {
			return reader.ReadPoint3D();
		}
		
		public static Point3D ReadPoint3DValue (BinaryReader reader) {
			return reader.ReadPoint3D();
		}
		
		public static Color ReadColor (BinaryReader reader) {
			return reader.ReadColor();
		}
		
		public static Color ReadColorValue (BinaryReader reader) {
			return reader.ReadColor();
		}
		
		public static Rect ReadRect (BinaryReader reader) {
			return reader.ReadRect();
		}
		
		
		internal static void SetColumnWidth (ColumnDefinition column, GridLength width, int key1, int key2) {
			column.Width = width;
		}
		
		internal static void ApplyColumnWidth (ColumnDefinition column, GridLength width, int key1, int key2) {
			column.Width = width;
		}
		
		internal static double GetHeight (FrameworkElement element, int key1, int key2) {
			return element.Height;
		}
		
		internal static double GetScrollBarHeight (ScrollBar bar, int key1, int key2) {
			return bar.ActualHeight;
		}
		
		internal static int NextRandom (Random random, int key1, int key2) {
			return random.Next();
		}
	}
}
