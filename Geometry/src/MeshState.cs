namespace Geometry
{
	/// <summary>
	/// State of a mesh transform. MeshTransform only compares and hashes it; no caller names a
	/// value.
	/// </summary>
	public enum MeshState
	{
	}
}
