// Stand-in for the value types and the post-process flags of Assimp.ManagedAssimp, the managed
// wrapper of the Open Asset Import Library: only the fields and flags the program's importers use.
namespace Assimp.ManagedAssimp
{
	/// <summary>A position or a normal.</summary>
	public struct aiVector3D
	{
		public float x;
		public float y;
		public float z;
	}

	/// <summary>An RGB material colour, channels 0 to 1.</summary>
	public struct aiColor3D
	{
		public float r;
		public float g;
		public float b;
	}

	/// <summary>An RGBA vertex colour, channels 0 to 1.</summary>
	public struct aiColor4D
	{
		public float r;
		public float g;
		public float b;
		public float a;
	}

	/// <summary>
	/// A 4x4 matrix stored by rows (a = first row, 4 = fourth column), the translation in a4, b4
	/// and c4. A new matrix is all zeros; the callers set the diagonal for an identity.
	/// </summary>
	public struct aiMatrix4x4
	{
		public float a1, a2, a3, a4;
		public float b1, b2, b3, b4;
		public float c1, c2, c3, c4;
		public float d1, d2, d3, d4;

		internal static aiMatrix4x4 Identity
		{
			get { return new aiMatrix4x4 { a1 = 1f, b2 = 1f, c3 = 1f, d4 = 1f }; }
		}
	}

	/// <summary>Steps applied while a file is read. The prefixed names are the same flags.</summary>
	[System.Flags]
	public enum aiPostProcessSteps
	{
		/// <summary>Polygons are split into triangles (a fan from each polygon's first corner).</summary>
		Triangulate = 1,
		/// <summary>Each mesh holds one primitive type.</summary>
		SortByPType = 2,
		aiProcess_Triangulate = Triangulate,
		aiProcess_SortByPType = SortByPType
	}
}
