using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Geometry
{
	/// <summary>
	/// Base for one section of the file; subclasses read pairs until their own end marker.
	/// </summary>
	public class LayoutSection
	{
		protected int intValue;
		protected string rawValue;
		protected Dictionary<string, object> values;
		protected LayoutDocument owner;
		public LayoutSection(LayoutDocument document)
		{
			this.owner = document;
			values = new Dictionary<string, object>();
		}
		public virtual void ReadSection(string[] lines)
		{
		}
		/// <summary>
		/// Reads one code/value pair: intValue gets the code (0 if not numeric), rawValue the raw
		/// text, which is null at end of stream.
		/// </summary>
		protected void ReadValue(StreamReader reader)
		{
			this.intValue = ConversionHelpers.ToIntOrDefault(VectorExtensions.ReadNextLine(reader, 878, 895), 0);
			this.rawValue = reader.ReadLine();
		}
		public virtual void ReadSection(StreamReader reader)
		{
		}
		/// <summary>
		/// Builds a record named by the last value read and also sets a fixed entry in values.
		/// </summary>
		protected Record Clone()
		{
			Record record = new Record();
			record.Name = this.rawValue;
			this.values[StringDecoder.DecodeString3(1596659691)] = StringDecoder.DecodeString(1390533345);
			return record;
		}
		internal static bool ContainsPoint(ref Rectangle rectangle, Point point, int key1, int key2)
		{
			return rectangle.Contains(point);
		}
		internal static int GetLength(string text, int key1, int key2)
		{
			return text.Length;
		}
	}
}
