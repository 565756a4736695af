using System;
using System.Collections.Generic;
using System.IO;
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
	public class PropertyBag4
	{
		private Dictionary<string, object> values;
		public Dictionary<string, object> GetValues()
		{
			return values;
		}
		public PropertyBag4()
		{
			values = new Dictionary<string, object>();
			// Every new bag starts with this one entry set to zero.
			values[StringDecoder.DecodeString4(978986605)] = 0.0;
		}
		/// <summary>
		/// Copies each entry into a new bag; values themselves are not duplicated, so reference
		/// values stay shared.
		/// </summary>
		public PropertyBag4 Clone()
		{
			// The new bag already holds the default entry, and the loop then overwrites it with
			// this bag's value.
			PropertyBag4 copy = new PropertyBag4();
			foreach (string key in values.Keys)
			{
				copy.GetValues()[key] = values[key];
			}
			return copy;
		}

		internal static void DisposeReader(BinaryReader reader, int key1, int key2)
		{
			reader.Dispose();
		}

		internal static DateTime FromBinaryTime(long value, int key1, int key2)
		{
			return DateTime.FromBinary(value);
		}

		internal static void OffsetRect(ref System.Windows.Rect rect, double offsetX, double offsetY, int key1, int key2)
		{
			rect.Offset(offsetX, offsetY);
		}

		internal static Type[] GetInterfaceTypes(Type type, int key1, int key2)
		{
			return type.GetInterfaces();
		}

		internal static string[] GetCommandLineArguments(int key1, int key2)
		{
			return Environment.GetCommandLineArgs();
		}

		internal static Result ScaleMatrix(MatrixStack stack, float x, float y, float z, int key1, int key2)
		{
			// The two integers pick the scale form: XOR equal to 33, as with 40 and 9, scales
			// locally; any other pair uses Scale.
			if ((key2 ^ key1) == 33)
			{
				return stack.ScaleLocal(x, y, z);
			}
			return stack.Scale(x, y, z);
		}
	}
}
