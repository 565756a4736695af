using Assimp.ManagedAssimp;

namespace Geometry
{
	internal static class MeshReader
	{
		internal static Face[] GetFaces(Mesh mesh, int key1, int key2)
		{
			return mesh.getFaces();
		}
	}
}
