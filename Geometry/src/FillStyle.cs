namespace Geometry
{
	/// <summary>
	/// How a body or chart is drawn. Point, Wireframe and Solid carry the Direct3D 9 fill mode values; Wire is the same as Wireframe.
	/// </summary>
	public enum FillStyle
	{
		None = 0,
		Point = 1,
		Wireframe = 2,
		Wire = Wireframe,
		Solid = 3,
		Outline,
		Hatch,
		Hidden,
		Layers,
		Contour,
		Surface
	}
}
