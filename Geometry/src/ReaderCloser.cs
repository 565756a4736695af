using System.IO;

namespace Geometry
{
	internal static class ReaderCloser
	{
		internal static void Close(BinaryReader reader, int key1, int key2)
		{
			reader.Close();
		}
	}
}
