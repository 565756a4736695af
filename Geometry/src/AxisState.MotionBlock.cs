/*
 * Holds one slot of per-axis motion data plus one planned motion block, kept in parallel arrays
 * sized by the axis count passed to the constructor. The constructor allocates every array and
 * then calls ResetState, which puts the status fields and counters back to their start values.
 * Reset does the same before a slot is refilled. The alias properties read and write the same
 * backing fields under a second set of names, so assigning through an alias changes the field
 * itself. ToString joins the per-axis speeds and steps into text and formats them with the
 * counters into one line.
 */
using System;

namespace Geometry
{
	public class AxisState : System.Object
	{
		#region Fields
		/// <summary>
		/// Steps, Speeds, Directions, Positions, Velocities and Accelerations each hold one entry
		/// per axis, so their length is the constructor's count.
		/// </summary>
		public System.Int32[] Steps;
		public System.Int32[] Speeds;
		public System.Int32[] Directions;
		/// <summary>
		/// Limits always has exactly three entries, whatever the axis count, and ResetState clears
		/// exactly those three.
		/// </summary>
		public System.Int32[] Limits;
		public System.Double[] Positions;
		public System.Double[] Velocities;
		public System.Double[] Accelerations;
		/// <summary>
		/// ResetState sets this to Int32.MinValue (-2147483648), so the reset value cannot be
		/// mistaken for zero or a small code.
		/// </summary>
		public System.Int32 LastError;
		public System.Double MinValue;
		public System.Double MaxValue;
		public System.Double Average;
		public System.Double Deviation;
		public System.Boolean IsRunning;
		public System.Boolean IsPaused;
		/// <summary>
		/// ToString divides StartTime, StopTime, PauseTime and Timeout by 60.0 before formatting,
		/// so a stored 150 is shown as 2.5.
		/// </summary>
		public System.Int32 StartTime;
		public System.Int32 StopTime;
		public System.Int32 PauseTime;
		public System.Int32 Cycles;
		public System.Int32 Retries;
		public System.Int32 Timeout;
		public System.Double Ratio;
		public AxisProfile Profile;
		public System.Int32 Mode;
		public System.Double Gain;
		public System.Double Threshold;
		public System.Int32 Sequence;
		public System.Int32 Revision;
		public System.Int32 Priority;
		public System.Double Scale;
		public System.Double Offset;
		public System.Double Tolerance;

		// The planned block the motion planner fills in for each queued move, dwell, output or
		// spindle command.
		public AxisSettings Kind;
		public System.Int32 LineNumber;
		/// <summary>
		/// ResetState does not clear these per-axis block arrays, Positions or any scalar block
		/// field, so they keep the previous block's values until the planner overwrites them.
		/// </summary>
		public System.Int32[] StepCounts;
		public System.Int32[] TargetSteps;
		public System.Double[] StartPositions;
		public System.Double[] EndPositions;
		public System.Double[] UnitVector;
		/// <summary>
		/// MaxSteps is read under two more names, TotalSteps and StepEventCount, so all three
		/// always agree.
		/// </summary>
		public System.Int32 MaxSteps;
		public System.Double Length;
		public System.Double InverseLength;
		public System.Double Feed;
		public System.Int32 TickCount;
		public System.Double Acceleration;
		public System.Int32 AccelerationSteps;
		public System.Double EntrySpeed;
		public System.Double MaxEntrySpeed;
		public System.Boolean NominalReachable;
		public System.Boolean Recalculate;
		public System.Int32 InitialRate;
		public System.Int32 FinalRate;
		public System.Int32 AccelSteps;
		public System.Int32 DecelStart;
		public System.Double DwellTime;
		public System.Int32 Channel;
		public System.Int32 Code;
		public System.Int32 Value;
		public System.Double RangeStart;
		public System.Double RangeEnd;
		public System.Int32 Level;
		public System.Int32 Slot;
		public System.Double Resolution;
		public System.Double X;
		public System.Double Y;
		public System.Double Z;
		#endregion

		// The same block fields under the names the planner's other pieces use.
		public System.Int32[] Distances { get { return this.StepCounts; } }
		public System.Int32 TotalSteps { get { return this.MaxSteps; } }
		public System.Int32 StepEventCount { get { return this.MaxSteps; } }
		public System.Double EntryVelocity { get { return this.EntrySpeed; } }
		public System.Double NominalSpeed { get { return this.Feed; } }
		/// <summary>
		/// An alias with a setter writes straight to its backing field, so setting RecalculateFlag
		/// to true is the same change as setting Recalculate to true.
		/// </summary>
		public System.Boolean RecalculateFlag { get { return this.Recalculate; } set { this.Recalculate = value; } }
		/// <summary>
		/// TickCount, InitialRate, FinalRate and AccelerationSteps each back two alias names. Where
		/// an alias pair has a setter, only one name of the pair has it.
		/// </summary>
		public System.Int32 NominalRate { get { return this.TickCount; } }
		public System.Int32 MaxFeed { get { return this.TickCount; } }
		public System.Int32 StartRate { get { return this.InitialRate; } set { this.InitialRate = value; } }
		public System.Int32 PlungeFeed { get { return this.InitialRate; } }
		public System.Int32 EndRate { get { return this.FinalRate; } set { this.FinalRate = value; } }
		public System.Int32 RapidFeed { get { return this.FinalRate; } }
		public System.Int32 AccelerationStepCount { get { return this.AccelerationSteps; } }
		public System.Int32 RampFeed { get { return this.AccelerationSteps; } }
		public System.Int32 AccelerateUntil { get { return this.AccelSteps; } set { this.AccelSteps = value; } }
		public System.Int32 DecelerateAfter { get { return this.DecelStart; } set { this.DecelStart = value; } }
		public AxisSettings BlockKind { get { return this.Kind; } }
		public AxisSettings Command { get { return this.Kind; } }
		public System.Double[] TargetPositions { get { return this.EndPositions; } }
		public System.Int32[] TargetStepCounts { get { return this.TargetSteps; } }
		public System.Int32 DeviceIndex { get { return this.Channel; } }

		/// <summary>
		/// count is the number of axes. A negative count makes the array allocations throw.
		/// ToString reads element 0 of Speeds and Steps, so it needs a count of at least one.
		/// </summary>
		public AxisState(System.Int32 count)
		{
			this.Steps = new System.Int32[count];
			this.Speeds = new System.Int32[count];
			this.Limits = new System.Int32[3];
			this.Positions = new System.Double[count];
			this.Velocities = new System.Double[count];
			this.Accelerations = new System.Double[count];
			this.Directions = new System.Int32[count];
			this.StepCounts = new System.Int32[count];
			this.TargetSteps = new System.Int32[count];
			this.StartPositions = new System.Double[count];
			this.EndPositions = new System.Double[count];
			this.UnitVector = new System.Double[count];
			// ResetState must run after the allocations above, because it indexes Limits and the
			// per-axis arrays.
			this.ResetState();
			return;
		}
		
		#region Methods_Public
		/// <summary>
		/// Clears status, timing and counter fields and zeroes Limits and five per-axis arrays.
		/// LastError is set to its sentinel, not to zero.
		/// </summary>
		public void ResetState()
		{
			this.LastError = -2147483648;
			this.Deviation = 0;
			this.MinValue = 0;
			this.MaxValue = 0;
			this.Average = 0;
			this.Deviation = 0;
			this.IsRunning = false;
			this.IsPaused = false;
			this.StartTime = 0;
			this.StopTime = 0;
			this.PauseTime = 0;
			this.Cycles = 0;
			this.Retries = 0;
			this.Timeout = 0;
			this.Ratio = 0;
			for (System.Int32 i = 0; i < 3; i++)
			{
				this.Limits[i] = 0;
			}
			// The bound comes from Speeds.Length. Steps, Velocities, Accelerations and Directions
			// were allocated with the same count, so one loop clears all five.
			for (System.Int32 i = 0; i < this.Speeds.Length; i++)
			{
				this.Speeds[i] = 0;
				this.Steps[i] = 0;
				this.Velocities[i] = 0;
				this.Accelerations[i] = 0;
				this.Directions[i] = 0;
			}
			return ;
		}
		/// <summary>
		/// Clears the block before it is filled again.
		/// </summary>
		public void Reset()
		{
			this.ResetState();
		}

		public override System.String ToString()
		{
			System.String speeds = this.Speeds[0].ToString();
			// Element 0 seeds the string, so the loop starts at 1. With three axes, three values
			// are joined with two separators.
			for (System.Int32 i = 1; i < this.Speeds.Length; i++)
			{
				speeds = Line2.JoinStrings(speeds, StringDecoder.DecodeString((System.Int32)(1266591279)), this.Speeds[i], (System.Int32)(142), (System.Int32)(222));
			}
			System.String steps = this.Steps[0].ToString();
			for (System.Int32 i = 1; i < this.Steps.Length; i++)
			{
				steps = Line2.JoinStrings(steps, StringDecoder.Decode((System.Int32)(1825513639)), this.Steps[i], (System.Int32)(798), (System.Int32)(846));
			}
			System.String format = StringDecoder.DecodeString4((System.Int32)(877433941));
			// The order of this array decides which value fills each argument index in the format
			// string, so the format and these indices must change together.
			System.Object[] values = new System.Object[14];
			values[0] = speeds;
			values[1] = this.LastError;
			values[2] = this.MinValue;
			values[3] = this.MaxValue;
			values[4] = this.Average;
			values[5] = this.Deviation;
			values[6] = this.StartTime / 60.0;
			values[7] = this.StopTime / 60.0;
			values[8] = this.PauseTime / 60.0;
			values[9] = this.Cycles;
			values[10] = this.Retries;
			values[11] = this.Timeout / 60.0;
			values[12] = steps;
			values[13] = this.Mode;
			return System.String.Format(format, values);
		}
		#endregion

		/// <summary>
		/// Returns the image's PixelHeight. Neither integer argument affects the result.
		/// </summary>
		internal static int GetPixelHeight(System.Windows.Interop.D3DImage image, int key1, int key2)
		{
			return image.PixelHeight;
		}
	}
}
