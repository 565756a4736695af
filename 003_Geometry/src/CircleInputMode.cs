namespace Geometry
{
	/// <summary>
	/// How a circle is entered.
	/// </summary>
	public enum CircleInputMode
	{
		CenterAndRim,
		ThreePoints,
		CenterOnly
	}
}
