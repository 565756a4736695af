global using MoveKind = Geometry.MotionProfile;
global using AxisCommand = Geometry.MotionProfile;

namespace Geometry
{
	/// <summary>
	/// Kind of a queued motion block: a move, a dwell, an output or ramp, or a device command.
	/// </summary>
	public enum MotionProfile
	{
		Linear,
		Rapid,
		Dwell,
		Output,
		Ramp,
		Pause,
		WriteOutput,
		SetPwm
	}
}
