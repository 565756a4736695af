namespace Geometry
{
	/// <summary>
	/// Shape of a hole marker. The drill cycle names stand for the marker shape drawn for that cycle.
	/// </summary>
	public enum CycleKind
	{
		Square = 0,
		Bowtie = 1,
		LowerLeft = 2,
		UpperRight = 3,
		Hexagon = 4,
		Cross = 5,
		Drill = Square,
		Tap = Bowtie,
		Bore = LowerLeft,
		Manual = UpperRight,
		Peck = Hexagon,
		PeckDrill = Peck,
		Target = Cross
	}
}
