namespace Geometry
{
	/// <summary>
	/// How a mesh is built.
	/// </summary>
	public enum MeshPart
	{
		Default,
		Wireframe,
		Shaded,
		Flat
	}
}
