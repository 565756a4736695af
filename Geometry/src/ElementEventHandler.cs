namespace Geometry
{
	/// <summary>
	/// Raised by an element collection when a group is added, removed or changed.
	/// </summary>
	public delegate void ElementEventHandler(object sender, ShapeGroup2 group);
}
