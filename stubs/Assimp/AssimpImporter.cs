// Stand-in for Assimp.AssimpImporter of the managed wrapper of the Open Asset Import Library.
// readFile reads Wavefront OBJ files (with their MTL colours); any other format throws, which the
// callers catch and log as a failed import.
using System;
using System.IO;
using Assimp.ManagedAssimp;

namespace Assimp
{
	public static class AssimpImporter
	{
		public static Scene readFile(string path, aiPostProcessSteps steps)
		{
			if (string.Equals(Path.GetExtension(path), ".obj", StringComparison.OrdinalIgnoreCase))
			{
				return ObjReader.Read(path, steps);
			}
			throw new NotSupportedException("Only Wavefront OBJ files can be imported: " + path);
		}
	}
}
