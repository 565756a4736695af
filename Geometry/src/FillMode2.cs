namespace Geometry
{
	/// <summary>
	/// Fill mode of the viewport, with the Direct3D 9 fill mode values.
	/// </summary>
	public enum FillMode2
	{
		None = 0,
		Point = 1,
		Wireframe = 2,
		Solid = 3
	}
}
