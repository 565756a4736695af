namespace Geometry
{
	/// <summary>
	/// Cutter shape and milling direction of a tool.
	/// </summary>
	public enum ToolType2
	{
		Any,
		EndMill,
		VBit,
		Pocket,
		Climb,
		Conventional
	}
}
