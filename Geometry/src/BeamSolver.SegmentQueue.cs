/*
 * Queues motion, dwell, output and spindle entries into the ring buffer Segments, where each is
 * written at TargetIndex and StartIndex bounds the queued range; every producer blocks while the
 * buffer is full. Solve converts target positions to steps and derives length, feed, tick count,
 * acceleration and an entry-speed cap from the previous motion, then advances TargetIndex and
 * calls RefreshState. Shared fields carry state between calls: axes keep the last position, step
 * count and unit direction, and damping keeps the previous motion's Feed, which non-motion entries
 * clear to zero. ShiftNodeHistory walks the queue backward and recomputes each entry's speed from
 * the entry after it.
 */
namespace Geometry
{	using PririTra.Script;
	using System;
	using System.Collections.Generic;
	
	
	public partial class BeamSolver
	{
		public void Solve(double[] positions, AxisSettings kind, int lineNumber)
		{
			try
			{
				int[] targetSteps = new int[axisCount];
				for (int i = 0; i < axisCount; ++i)
				{
					targetSteps[i] = (int)DrawingEntry.Transform(positions[i] * axes[i].Scale, 494, 464);
				}
				
				// The buffer is full when the slot after TargetIndex is StartIndex; the loop waits
				// until a slot frees, queuing is switched off, reverse is set or the application
				// closes.
				int nextIndex = WrapNext(TargetIndex);
				
				while (nextIndex == StartIndex && allowForward && !allowReverse && !AppInfo.IsClosing())
				{
					ThreadHelper.Wait();
				}
				
				// Rechecked after the wait, so a closing or disabled queue returns without writing
				// a slot.
				if (!allowForward || allowReverse || nextIndex == StartIndex) return;
				
				AxisState segment = Segments[TargetIndex];
				segment.Reset();
				segment.Kind = kind;
				segment.LineNumber = lineNumber;
				
				int[] deltas = new int[axisCount];
				for (int i = 0; i < axisCount; ++i)
				{
					segment.StartPositions[i] = axes[i].Tolerance;
					segment.EndPositions[i] = positions[i];
					segment.TargetSteps[i] = targetSteps[i];
					// Deltas are relative to axes[i].Ticks, the step count left by the previous
					// queued motion, not the machine's live position.
					deltas[i] = targetSteps[i] - axes[i].Ticks;
					segment.Directions[i] = ImageAsset.SignOf(deltas[i], 515, 547);
					segment.StepCounts[i] = LineBundle.AbsoluteValueByMask(deltas[i], 97, 51);
					segment.MaxSteps = SphereMeshBuilder.Larger(segment.MaxSteps, segment.StepCounts[i], 142, 143);
				}
				
				// A zero-step move returns before any slot is claimed, so TargetIndex is unchanged
				// and the later divisions by MaxSteps and Length are never reached.
				if (segment.MaxSteps == 0) return;
				
				segment.Length = 0d;
				double[] unit = new double[axisCount];
				for (int i = 0; i < axisCount; ++i)
				{
					// Each delta is divided back by the axis Scale, so Length is measured in
					// position units rather than steps.
					unit[i] = deltas[i] / axes[i].Scale;
					segment.Length += unit[i] * unit[i];
				}
				segment.Length = Numeric.Sqrt(segment.Length, 800, 849);
				
				double inverseLength = 1d / segment.Length;
				if (kind == AxisSettings.Rapid)
				{
					// Starting a rapid at MaxValue forces every moving axis through the limit
					// below, so the slowest axis limit sets the rate.
					currentValue = double.MaxValue;
				}
				else
				{
					currentValue = baseRate + baseRate * bias;
				}
				
				for (int i = 0; i < axisCount; ++i)
				{
					if (segment.StepCounts[i] != 0)
					{
						// Example: an axis with 50 of 200 steps gives ratio 0.25, so it runs at a
						// quarter of currentValue and its candidate limit is 4 times its
						// ResetScale.
						double ratio = ((double)segment.StepCounts[i]) / ((double)segment.MaxSteps);
						double axisRate = ratio * currentValue;
						
						if (currentValue == double.MaxValue || axisRate > axes[i].ResetScale)
						{
							currentValue = PolygonShape.ComputeAngleOrMin(currentValue, axes[i].ResetScale * 1d / ratio, 396, 407);
						}
					}
				}
				
				double rate = 0d;
				if (CoolantOn)
				{
					rate = 1d / currentValue;
				}
				else
				{
					rate = currentValue * inverseLength;
				}
				
				segment.InverseLength = inverseLength;
				// Feed and TickCount both scale from rate, and rate comes from one of two formulas
				// depending on CoolantOn.
				segment.Feed = segment.Length * rate;
				segment.TickCount = (int)Polygon3D.Ceiling(segment.MaxSteps * rate, 380, 330);
				
				segment.Acceleration = double.MaxValue;
				for (int i = 0; i < axisCount; ++i)
				{
					// Only axes that move contribute their MaxScale, so a stationary axis cannot
					// lower the acceleration.
					if (segment.StepCounts[i] > 0) segment.Acceleration = PolygonShape.ComputeAngleOrMin(segment.Acceleration, axes[i].MaxScale, 981, 974);
				}
				
				segment.AccelerationSteps = (int)Polygon3D.Ceiling(segment.MaxSteps * inverseLength * segment.Acceleration / (60 * Scale), 879, 857);
				
				for (int i = 0; i < axisCount; ++i)
				{
					segment.UnitVector[i] = unit[i] * inverseLength;
				}
				
				double maxEntry = Limit;
				// The junction cap applies only when the queue holds an entry and the last queued
				// entry was a motion; dwell, output and spindle entries set damping to zero, which
				// leaves maxEntry at Limit.
				if (TargetIndex != StartIndex && damping > 0d)
				{
					double cosine = 0d;
					// axes[i].Weight still holds the previous motion's unit vector, so this sums
					// the negated dot product of the old and new directions.
					for (int i = 0; i < axisCount; ++i) cosine -= axes[i].Weight * segment.UnitVector[i];
					
					if (cosine < 0.95)
					{
						maxEntry = PolygonShape.ComputeAngleOrMin(damping, segment.Feed, 667, 640);
						
						if (cosine > -0.95)
						{
							double sinHalf = Numeric.Sqrt(0.5 * (1d - cosine), 549, 596);
							maxEntry = PolygonShape.ComputeAngleOrMin(maxEntry, Numeric.Sqrt(segment.Acceleration * scale3 * sinHalf / (1d - sinHalf), 589, 572), 143, 148);
						}
					}
				}
				
				segment.MaxEntrySpeed = maxEntry;
				
				// With the acceleration negated this computes Limit² + 2·Acceleration·Length
				// before the root; for example Limit 10, Acceleration 2, Length 5 gives 120.
				double allowable = QuadraticRoot(-segment.Acceleration, Limit, segment.Length);
				segment.EntrySpeed = PolygonShape.ComputeAngleOrMin(maxEntry, allowable, 41, 50);
				
				// NominalReachable is true when Feed is no more than the speed computed by
				// QuadraticRoot over this segment's Length.
				if (segment.Feed <= allowable)
				{
					segment.NominalReachable = true;
				}
				else
				{
					segment.NominalReachable = false;
				}
				
				segment.Recalculate = true;
				
				for (int i = 0; i < axisCount; ++i)
				{
					// Storing this direction, Feed and end position here is what the next Solve
					// call reads as the previous motion.
					axes[i].Weight = segment.UnitVector[i];
				}
				
				damping = segment.Feed;
				// TargetIndex moves only after every field is set, so the slot joins the queued
				// range fully written.
				TargetIndex = nextIndex;
				
				for (int i = 0; i < axisCount; ++i)
				{
					axes[i].Tolerance = positions[i];
					axes[i].Ticks += deltas[i];
					axes[i].Phase = segment.Directions[i];
				}
				
				RefreshState();
				
				// Solve counts the entry only after it is queued, while the other producers count
				// before the wait.
				activeCount++;
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed, so the caller is not told that the move was
				// dropped.
				Logger2.Error(new object[] { ex.Message });
				Logger2.Trace(ex.StackTrace);
			}
		}
		
		private double QuadraticRoot(double acceleration, double speed, double distance)
		{
		    return Numeric.Sqrt(speed * speed - 2d * acceleration * distance, 569, 584);
		}
		
		/// <summary>
		/// Queues a Dwell entry; clearing damping stops the next motion from taking a junction cap
		/// from the motion before this dwell.
		/// </summary>
		private void AdvanceNode(double dwellTime, int lineNumber)
		{
			activeCount++;
			int nextIndex = WrapNext(TargetIndex);
			
			while (nextIndex == StartIndex && allowForward && !allowReverse && !AppInfo.IsClosing())
			{
				ThreadHelper.Wait();
			}
			
			if (!allowForward || allowReverse || nextIndex == StartIndex) return;
			
			AxisState segment = Segments[TargetIndex];
			segment.Reset();
			
			segment.Kind = AxisSettings.Dwell;
			segment.LineNumber = lineNumber;
			segment.DwellTime = dwellTime;

			damping = 0d;
			TargetIndex = nextIndex;
		}
		
		/// <summary>
		/// Queues an Output entry carrying code, channel and value, and also clears damping.
		/// </summary>
		private void SetNodeState(int code, int channel, int value, int lineNumber)
		{
			activeCount++;
			int nextIndex = WrapNext(TargetIndex);
			
			while (nextIndex == StartIndex && allowForward && !allowReverse && !AppInfo.IsClosing())
			{
				ThreadHelper.Wait();
			}
			
			if (!allowForward || allowReverse || nextIndex == StartIndex) return;
			
			AxisState segment = Segments[TargetIndex];
			segment.Reset();
			
			segment.Kind = AxisSettings.Output;
			segment.LineNumber = lineNumber;
			segment.Channel = channel;
			segment.Value = value;
			segment.Code = code;
			
			damping = 0d;

			TargetIndex = nextIndex;
		}
		
		private void BuildSamples(int code, int channel, double minimum, double maximum, double target, int lineNumber)
		{
			// Equal bounds give a zero step, which would keep value fixed and never end the upward
			// loop.
			if (minimum == maximum) return;
			
			List<double> samples = new List<double>();
			
			if (currentOffset < target)
			{
				// Ramp steps are one tenth of the full range. Upward steps stop at the target, and
				// downward steps stop at the target, or at the minimum when the target is below it.
				double step = 0.1 * (maximum - minimum);
				double value = Interpolator.Max(currentOffset + step, minimum, 350, 272);
				
				while (value < target)
				{
					samples.Add(value);
					value += step;
				}
				
				samples.Add(target);
			}
			else
			{
				double step = 0.1 * (maximum - minimum);
				double value = currentOffset - step;
				
				// Example: offset 800, range 0 to 1000, target 500 gives step 100 and samples 700,
				// 600 and then 500.
				while (value > Math.Max(target, minimum))
				{
					samples.Add(value);
					value -= step;
				}
				
				samples.Add(Math.Max(target, minimum));
			}
			
			foreach (double sample in samples)
			{
				// The cast truncates toward zero, so a sample of 512.7 is sent as level 512.
				int level = (int)sample;
				
				activeCount++;
				
				int nextIndex = WrapNext(TargetIndex);
				
				while (nextIndex == StartIndex && allowForward && !allowReverse && !AppInfo.IsClosing())
				{
					ThreadHelper.Wait();
				}
				
				if (!allowForward || allowReverse || nextIndex == StartIndex) return;
				
				AxisState segment = Segments[TargetIndex];
				segment.Reset();
				
				segment.Kind = AxisSettings.Spindle;
				segment.LineNumber = lineNumber;
				segment.Channel = channel;
				segment.RangeStart = minimum;
				segment.RangeEnd = maximum;
				segment.Level = level;
				segment.Code = code;
				
				damping = 0d;
				
				TargetIndex = nextIndex;
				
				// Each spindle level is followed by a dwell of 100 from AdvanceNode, so one sample
				// takes two slots.
				AdvanceNode(100d, lineNumber);
			}
			
			// Reached only when every sample was queued; an early return leaves currentOffset
			// unchanged.
			currentOffset = samples[samples.Count - 1];
		}
		
		private void RefreshState()
		{
			ShiftNodeHistory();
			ProcessBatch();
			RunPass();
		}
		
		private void ShiftNodeHistory()
		{
			int index = TargetIndex;
			
			AxisState[] nodes = new AxisState[3];
			
			// Walks from the newest entry back to StartIndex and shifts a three-entry window, so
			// the first two steps have null neighbours and the newest entry is never changed.
			while (index != StartIndex)
			{
				index = WrapPrevious(index);
				nodes[2] = nodes[1];
				nodes[1] = nodes[0];
				nodes[0] = Segments[index];
				LinkNodes(nodes[0], nodes[1], nodes[2]);
			}
		}
		
		private void LinkNodes(AxisState previous, AxisState current, AxisState next)
		{
			if (current == null) return;
			if (next == null) return;
			// An entry already at its cap is skipped and keeps its Recalculate flag as it was.
			if (current.EntrySpeed == current.MaxEntrySpeed) return;
			
			if (!current.NominalReachable && current.MaxEntrySpeed > next.EntrySpeed)
			{
				// Limits the entry speed to one from which the segment can slow to the next
				// entry's speed over its Length.
				current.EntrySpeed = PolygonShape.ComputeAngleOrMin(current.MaxEntrySpeed, QuadraticRoot(-current.Acceleration, next.EntrySpeed, current.Length), 150, 141);
			}
			else
			{
				current.EntrySpeed = current.MaxEntrySpeed;
			}
			
			current.Recalculate = true;
		}
		
		private void ClipNodes(AxisState previous, AxisState current, AxisState next)
		{
			if (previous == null) return;
			if (previous.NominalReachable) return;
			// Acts only when the earlier entry cannot reach its nominal speed and enters slower
			// than this one.
			if (!(previous.EntrySpeed < current.EntrySpeed)) return;
			
			double entrySpeed = PolygonShape.ComputeAngleOrMin(current.EntrySpeed, QuadraticRoot(-current.Acceleration, previous.EntrySpeed, previous.Length), 947, 936);
			
			// Returning when nothing changed keeps Recalculate from being set without need.
			if (current.EntrySpeed == entrySpeed) return;
			
			current.EntrySpeed = entrySpeed;
			current.Recalculate = true;
		}
	}
}
