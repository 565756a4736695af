/*
 * Holds three unsigned numbers, a byte array and a label, which ToString writes as one
 * pipe-separated line. Static helpers each wrap a single WPF or collection call.
 */
using System.Collections;
using System.Windows;
using System.Windows.Media.Media3D;


namespace Geometry
{
	internal sealed class Utilities
	{
		public uint First;

		public uint Second;

		public byte[] Data;

		public string Label = "";

		public uint Third;

		public override string ToString()
		{
			// The byte array appears as its type name rather than its contents.
			return string.Format("PolygonPoint | {0} | {1} | {2} | {3} | {4}", new object[] { this.First, this.Second, this.Data, this.Label, this.Third });
		}

		internal static int CountItems(CollectionBase collection, int key1, int key2)
		{
			return collection.Count;
		}

		internal static double GetY(ref Point point, int key1, int key2)
		{
			return point.Y;
		}

		internal static double ComputeDotProduct(Vector3D first, Vector3D second, int key1, int key2)
		{
			return Vector3D.DotProduct(first, second);
		}

		internal static Point3D SubtractVector(Point3D point, Vector3D vector, int key1, int key2)
		{
			return point - vector;
		}
	}
}
