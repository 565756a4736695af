// Stand-ins for the decoder methods that StringDecoder's callers use and no file holds.
// Each returns one opaque token made from the number it is given, "_" and its digits: a valid WPF
// element name, file or folder name, key and caption. No table, no key, nothing is decoded.
// StringDecoder's own decoders (DecodeString, ResolveCachedString) are not these.
namespace Geometry
{
	public partial class StringDecoder
	{
		internal static string DecodeString2(int id) { return "_" + id; }

		internal static string DecodeString3(int id) { return "_" + id; }

		internal static string DecodeString4(int id) { return "_" + id; }

		internal static string DecodeString5(int id) { return "_" + id; }

		internal static string DecodeString6(int id) { return "_" + id; }

		internal static string Decode(int id) { return "_" + id; }

		internal static string DecodeText(int id) { return "_" + id; }

		internal static string Decrypt(int id) { return "_" + id; }

		internal static string DecryptString(int id) { return "_" + id; }

		internal static string DecryptString2(int id) { return "_" + id; }

		internal static string DecryptString3(int id) { return "_" + id; }

		internal static string DecryptString4(int id) { return "_" + id; }

		internal static string ResolveString(int id) { return "_" + id; }

		internal static string ResolveString2(int id) { return "_" + id; }

		internal static string ResolveString3(int id) { return "_" + id; }
	}
}
