namespace Geometry
{
	/// <summary>
	/// Kind of a queued motion block. G0 is the rapid move, G1 the feed move.
	/// </summary>
	public enum AxisProfile
	{
		Rapid = 0,
		G0 = Rapid,
		Feed = 1,
		G1 = Feed,
		Dwell,
		Output,
		Ramp,
		Start,
		Restart,
		PauseAll,
		SetOutput,
		StartPwm
	}
}
