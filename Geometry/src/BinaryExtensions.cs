/*
 * Serializes WPF Color, Point, Point3D and Rect values to a BinaryWriter as fixed sequences of
 * primitives, and reads them back from a BinaryReader. Each Read method consumes fields in exactly
 * the order its matching Write method produced them, so the two sides must change together. The
 * named writers put a string name in front of a value and reuse the plain writers for composite
 * types.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry {
	
	public static class BinaryExtensions{
		
		/// <summary>
		/// Emits four bytes, alpha first; ReadColor depends on this A, R, G, B order.
		/// </summary>
		public static void WriteColor (this BinaryWriter writer, Color color) {
			writer.Write(color.A );
			writer.Write(color.R );
			writer.Write(color.G );
			writer.Write(color.B );
		}
		
		
		/// <summary>
		/// A Point takes 16 bytes: two doubles, X then Y.
		/// </summary>
		public static void WritePoint (this BinaryWriter writer, Point point) {
			writer.Write(point.X );
			writer.Write(point.Y );
		}
		
		
		public static void WritePoint3D (this BinaryWriter writer, Point3D point) {
			writer.Write(point.X );
			writer.Write(point.Y );
			writer.Write(point.Z );
		}
		
		
		public static Color ReadColor (this BinaryReader reader) {
			// Object initializer assignments run top to bottom, so the four ReadByte calls consume
			// A, R, G, B in the order WriteColor wrote them.
			return new Color { 
				A = reader.ReadByte(), 
				R = reader.ReadByte(), 
				G = reader.ReadByte(), 
				B = reader.ReadByte()  
			};
		}
		
		
		public static Point ReadPoint (this BinaryReader reader) {
			// Arguments are evaluated left to right, so the first double read becomes X.
			return new Point(reader.ReadDouble(), reader.ReadDouble() );
		}
		
		
		public static Point3D ReadPoint3D (this BinaryReader reader) {
			return new Point3D(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble() );
		}
		
		
		/// <summary>
		/// BinaryWriter.Write(string) emits a length prefix and the characters, and the value
		/// follows directly with no type marker, so a reader must know which type comes after each
		/// name.
		/// </summary>
		public static void WriteNamedBool (this BinaryWriter writer, string name, bool value) {
			writer.Write(name );
			writer.Write(value );
		}
		
		
		public static void WriteNamedInt (this BinaryWriter writer, string name, int value) {
			writer.Write(name );
			writer.Write(value );
		}
		
		
		public static void WriteNamedLong (this BinaryWriter writer, string name, long value) {
			writer.Write(name );
			writer.Write(value );
		}
		
		
		public static void WriteNamedDouble (this BinaryWriter writer, string name, double value) {
			writer.Write(name );
			writer.Write(value );
		}
		
		
		public static void WriteNamedColor (this BinaryWriter writer, string name, Color value) {
			writer.Write(name );
			writer.WriteColor(value );
		}
		
		
		public static void WriteNamedString (this BinaryWriter writer, string name, string value) {
			writer.Write(name );
			writer.Write(value );
		}
		
		
		public static void WriteNamedFloat (this BinaryWriter writer, string name, float value) {
			writer.Write(name );
			writer.Write(value );
		}
		
		
		public static void WriteNamedPoint (this BinaryWriter writer, string name, Point value) {
			writer.Write(name );
			writer.WritePoint(value );
		}
		
		
		public static void WriteNamedPoint3D (this BinaryWriter writer, string name, Point3D value) {
			writer.Write(name );
			writer.WritePoint3D(value );
		}
		
		
		public static void WriteNamedRect (this BinaryWriter writer, string name, Rect value) {
			writer.Write(name );
			writer.WriteRect(value );
		}
		
		
		/// <summary>
		/// Rect.Empty has a negative infinite Width and Height, and WriteRect writes them
		/// unchanged; ReadRect relies on that width to recognize it.
		/// </summary>
		public static void WriteRect (this BinaryWriter writer, Rect rect) {
			writer.Write(rect.X );
			writer.Write(rect.Y );
			writer.Write(rect.Width );
			writer.Write(rect.Height );
		}
		
		
		/// <summary>
		/// The doubles are read in write order; an empty rectangle comes back as Rect.Empty,
		/// any other negative width or height throws.
		/// </summary>
		public static Rect ReadRect (this BinaryReader reader) {
			double x = reader.ReadDouble(), y = reader.ReadDouble();
			double width = reader.ReadDouble(), height = reader.ReadDouble();
			// Checked before construction because the Rect constructor rejects the negative
			// infinite width that an empty rectangle carries.
			if (double.IsNegativeInfinity(width) ) return Rect.Empty;
			return new Rect(x, y,
			    width, height );
		}
	}
}
