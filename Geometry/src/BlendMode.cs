namespace Geometry
{
	/// <summary>
	/// Cull and blend setting of the renderer. None, Clockwise and CounterClockwise carry the Direct3D 9 cull mode values.
	/// </summary>
	public enum BlendMode
	{
		None = 1,
		Clockwise = 2,
		CounterClockwise = 3,
		Standard,
		One,
		Subtract,
		VertexBuffer,
		IndexBuffer
	}
}
