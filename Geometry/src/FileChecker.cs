using System.IO;

namespace Geometry
{
	internal static class FileChecker
	{
		internal static bool FileExists(string path, int key1, int key2)
		{
			return File.Exists(path);
		}

		internal static bool FileExists(string path)
		{
			return File.Exists(path);
		}

		internal static bool Exists(string path, int key1, int key2)
		{
			return File.Exists(path);
		}

		internal static bool IsExistingFile(string path, int key1, int key2)
		{
			return File.Exists(path);
		}
	}
}
