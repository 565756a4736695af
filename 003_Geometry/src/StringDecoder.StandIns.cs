// Stand-ins for the decoder methods that StringDecoder's callers use and no file holds.
// Each returns the number it is given as text: no table, no key, nothing is decoded.
// The decoders the first commit holds (DecodeString, ResolveCachedString) are not these.
namespace Geometry
{
	public partial class StringDecoder
	{
		internal static string DecodeString2(int id) { return id.ToString(); }

		internal static string DecodeString3(int id) { return id.ToString(); }

		internal static string DecodeString4(int id) { return id.ToString(); }

		internal static string DecodeString5(int id) { return id.ToString(); }

		internal static string DecodeString6(int id) { return id.ToString(); }

		internal static string Decode(int id) { return id.ToString(); }

		internal static string DecodeText(int id) { return id.ToString(); }

		internal static string Decrypt(int id) { return id.ToString(); }

		internal static string DecryptString(int id) { return id.ToString(); }

		internal static string DecryptString2(int id) { return id.ToString(); }

		internal static string DecryptString3(int id) { return id.ToString(); }

		internal static string DecryptString4(int id) { return id.ToString(); }

		internal static string ResolveString(int id) { return id.ToString(); }

		internal static string ResolveString2(int id) { return id.ToString(); }

		internal static string ResolveString3(int id) { return id.ToString(); }
	}
}
