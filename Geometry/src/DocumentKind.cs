namespace Geometry
{
	/// <summary>
	/// Kind of a document.
	/// </summary>
	public enum DocumentKind
	{
		Standard
	}
}
