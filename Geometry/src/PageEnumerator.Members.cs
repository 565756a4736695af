namespace Geometry
{
	/// <summary>
	/// Helpers the obfuscator moved into this class; the two trailing ints of each call are
	/// ignored.
	/// </summary>
	public partial class PageEnumerator
	{
		internal static string JoinText(string first, string second, int key1, int key2)
		{
			return string.Concat(first, second);
		}

		internal static string ConcatValues(object first, object second, int key1, int key2)
		{
			return string.Concat(first, second);
		}

		internal static SlimDX.Vector3 DivideVector(SlimDX.Vector3 vector, float scale, int key1, int key2)
		{
			return vector / scale;
		}
	}
}
