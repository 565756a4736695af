/*
 * Turns drilling-style cycles into chains of rapid and feed segments, and holds the event handlers
 * and queue helpers of the same class. Each cycle method fills one positions array, sets
 * currentValue before each WriteSegment call and reuses the array, so each move changes only the
 * entries it assigns. WriteSegment sends each converted position to Solve or to ApplyTargets,
 * chosen by flagK. The protected handlers keep flagL true only while their work runs. A ring over
 * Segments, bounded by StartIndex and TargetIndex, gives the dequeue and wrap helpers.
 */
namespace Geometry
{
	public partial class BeamSolver
	{
		private void ComputeBestMatch(double[] target, double clearance, double dwell, int lineIndex)
		{
			double[] positions = new double[this.axisCount];
			// Starts at double.MaxValue so the first ComputeAngleOrMin result can replace it; if
			// no axis differs from its Tolerance, no call is made and the rapid rate stays at
			// double.MaxValue.
			double minRate = 1.7976931348623157E+308;
			for (int i = 0; i < this.axisCount; i++)
			{
				if (target[i] != this.axes[i].Tolerance)
				{
					minRate = PolygonShape.ComputeAngleOrMin(minRate, this.axes[i].ResetScale, 124, 103);
				}
				// Only the two matched axes take their target; every other axis is held at its
				// Tolerance, so the first rapid moves just those two.
				if (ArcSegment.StringsEqual(this.axes[i].LookupName, StringDecoder.DecodeString5(1434660710), 248, 138) || ArcSegment.StringsEqual(this.axes[i].LookupName, StringDecoder.DecodeString2(1906432908), 623, 541))
				{
					positions[i] = target[i];
				}
				else
				{
					positions[i] = this.axes[i].Tolerance;
				}
			}
			this.currentValue = minRate;
			// The first rapid reaches the target in the two matched axes; the second then puts one
			// looked-up axis at clearance.
			this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
			positions[this.FindAxis(StringDecoder.Decrypt(957506320)).DisplayIndex] = clearance;
			this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
			this.currentValue = this.baseRate;
			positions[this.FindAxis(StringDecoder.DecodeString4(1467999016)).DisplayIndex] = target[this.FindAxis(StringDecoder.DecodeString(540081902)).DisplayIndex];
			this.WriteSegment(positions, AxisSettings.Feed, lineIndex);
			// The dwell is scheduled after the feed and before the retract, so the pause happens
			// at the bottom of the move.
			this.ScheduleDelay(dwell, lineIndex);
			this.currentValue = minRate;
			positions[this.FindAxis(StringDecoder.DecryptString(1890623935)).DisplayIndex] = clearance;
			this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
		}

		/// <summary>
		/// Plunges in steps of peck from clearance toward the target depth, retracting to clearance
		/// after each step. If clearance is below finalDepth the loop never runs and lastPass stays
		/// false, so only the opening rapid is written.
		/// </summary>
		private void ComputeDecayedResponse(double[] target, double clearance, double peck, int lineIndex)
		{
			double[] positions = new double[this.axisCount];
			double minRate = 1.7976931348623157E+308;
			for (int i = 0; i < this.axisCount; i++)
			{
				if (target[i] != this.axes[i].Tolerance)
				{
					minRate = PolygonShape.ComputeAngleOrMin(minRate, this.axes[i].ResetScale, 447, 420);
				}
				if (ArcSegment.StringsEqual(this.axes[i].LookupName, StringDecoder.DecodeString3(1540053304), 452, 438) || ArcSegment.StringsEqual(this.axes[i].LookupName, StringDecoder.DecodeString5(1434660711), 784, 866))
				{
					positions[i] = target[i];
				}
				else
				{
					positions[i] = this.axes[i].Tolerance;
				}
			}
			this.currentValue = minRate;
			this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
			double finalDepth = target[this.FindAxis(StringDecoder.ResolveString(1017064521)).DisplayIndex];
			// A zero or negative peck is replaced from finalDepth by GetMagnitude.
			if (peck <= 0.0)
			{
				peck = DrillToolpath2.GetMagnitude(finalDepth, 719, 722);
			}
			double previous = clearance;
			bool lastPass = false;
			double depth = clearance;
			// Example: clearance 2, finalDepth -5, peck 3 feeds to 2, -1 and -4; at -4 the check
			// -7 < -5 sets lastPass and depth becomes -7, ending the loop.
			while (depth >= finalDepth)
			{
				this.currentValue = minRate;
				// Each pass first rapids back down to the depth of the previous pass before
				// feeding deeper.
				positions[this.FindAxis(StringDecoder.DecryptString(1890623935)).DisplayIndex] = previous;
				this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
				this.currentValue = this.baseRate;
				positions[this.FindAxis(StringDecoder.DecodeString5(1434660704)).DisplayIndex] = depth;
				this.WriteSegment(positions, AxisSettings.Feed, lineIndex);
				this.currentValue = minRate;
				positions[this.FindAxis(StringDecoder.ResolveString(1017064521)).DisplayIndex] = clearance;
				this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
				lastPass = depth - peck < finalDepth;
				previous = depth;
				depth -= peck;
			}
			// Finishes the remaining stretch: in the example it rapids to -4, feeds to -5 and
			// retracts to clearance.
			if (lastPass)
			{
				this.currentValue = minRate;
				positions[this.FindAxis(StringDecoder.DecodeString3(1540053192)).DisplayIndex] = previous;
				this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
				this.currentValue = this.baseRate;
				positions[this.FindAxis(StringDecoder.DecodeString6(224054031)).DisplayIndex] = finalDepth;
				this.WriteSegment(positions, AxisSettings.Feed, lineIndex);
				this.currentValue = minRate;
				positions[this.FindAxis(StringDecoder.DecodeString3(1540053192)).DisplayIndex] = clearance;
				this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
			}
		}

		/// <summary>
		/// Same moves as ComputeBestMatch, without a dwell between the feed and the retract.
		/// </summary>
		private void ComputeNearestMatch(double[] target, double clearance, int lineIndex)
		{
			double[] positions = new double[this.axisCount];
			double minRate = 1.7976931348623157E+308;
			for (int i = 0; i < this.axisCount; i++)
			{
				if (target[i] != this.axes[i].Tolerance)
				{
					minRate = PolygonShape.ComputeAngleOrMin(minRate, this.axes[i].ResetScale, 86, 77);
				}
				if (ArcSegment.StringsEqual(this.axes[i].LookupName, StringDecoder.DecodeString(540081901), 87, 37) || ArcSegment.StringsEqual(this.axes[i].LookupName, StringDecoder.DecodeString3(1540053475), 340, 294))
				{
					positions[i] = target[i];
				}
				else
				{
					positions[i] = this.axes[i].Tolerance;
				}
			}
			this.currentValue = minRate;
			this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
			positions[this.FindAxis(StringDecoder.DecodeString4(1467999016)).DisplayIndex] = clearance;
			this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
			this.currentValue = this.baseRate;
			positions[this.FindAxis(StringDecoder.DecodeString4(1467999016)).DisplayIndex] = target[this.FindAxis(StringDecoder.DecodeString(540081902)).DisplayIndex];
			this.WriteSegment(positions, AxisSettings.Feed, lineIndex);
			this.currentValue = minRate;
			positions[this.FindAxis(StringDecoder.DecryptString(1890623935)).DisplayIndex] = clearance;
			this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
		}

		private void ComputeLimitedMatch(double[] target, double clearance, double dwell, int lineIndex)
		{
			double[] positions = new double[this.axisCount];
			double minRate = 1.7976931348623157E+308;
			for (int i = 0; i < this.axisCount; i++)
			{
				if (target[i] != this.axes[i].Tolerance)
				{
					minRate = PolygonShape.ComputeAngleOrMin(minRate, this.axes[i].ResetScale, 859, 832);
				}
				if (ArcSegment.StringsEqual(this.axes[i].LookupName, StringDecoder.DecodeString6(224053970), 134, 244) || ArcSegment.StringsEqual(this.axes[i].LookupName, StringDecoder.DecodeString(540081900), 288, 338))
				{
					positions[i] = target[i];
				}
				else
				{
					positions[i] = this.axes[i].Tolerance;
				}
			}
			this.currentValue = minRate;
			this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
			positions[this.FindAxis(StringDecoder.ResolveString(1017064521)).DisplayIndex] = clearance;
			this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
			this.currentValue = this.baseRate;
			positions[this.FindAxis(StringDecoder.DecryptString(1890623935)).DisplayIndex] = target[this.FindAxis(StringDecoder.DecodeString4(1467999016)).DisplayIndex];
			this.WriteSegment(positions, AxisSettings.Feed, lineIndex);
			this.ScheduleDelay(dwell, lineIndex);
			this.currentValue = minRate;
			positions[this.FindAxis(StringDecoder.DecodeString3(1540053192)).DisplayIndex] = clearance;
			this.WriteSegment(positions, AxisSettings.Rapid, lineIndex);
		}

		private void WriteSegment(double[] positions, AxisSettings motion, int lineIndex)
		{
			// Positions go through ConvertToMetric on both paths; ApplyTargets gets a flag that is
			// true only for Rapid moves.
			if (!this.flagK)
			{
				this.Solve(this.ConvertToMetric(positions), motion, lineIndex);
				return;
			}
			this.ApplyTargets(this.ConvertToMetric(positions), motion == AxisSettings.Rapid, true, lineIndex);
		}

		protected void OnStarted()
		{
		}

		protected void ResetSegment(int id)
		{
			// flagL is true only while the move call runs and is cleared last; bar is reset after
			// the move.
			this.flagL = true;
			this.MoveAxisPrimary(id, true);
			this.bar = false;
			this.flagL = false;
		}

		protected void PauseSegments(int id)
		{
			// The id is not read; only the three flags change.
			this.flagL = true;
			this.hasTarget = true;
			this.bar = true;
			this.flagL = false;
		}

		protected void FlushSegment(int id)
		{
			this.flagL = true;
			this.MoveAxisSecondary(id, true);
			this.flagL = false;
		}

		protected void SelectEntryById(int id)
		{
			this.flagL = true;
			// The entry found by label is the fallback; it is kept when no operation has a
			// GetOrder equal to id, and the first match wins.
			this.controller = ItemCollection2.Instance.FindByLabel(StringDecoder.DecodeString5(1434660705));
			foreach (CamOperation operation in ItemCollection2.Instance)
			{
				if (operation.GetOrder() == id)
				{
					this.controller = operation;
					break;
				}
			}
			this.flagL = false;
		}

		protected void ReleaseSegment(int id)
		{
			this.flagL = true;
			this.ProcessSide(id, true);
			this.flagL = false;
		}

		protected void CommitSegment(int id)
		{
			this.flagL = true;
			this.MoveAxisAux(id, true);
			this.flagL = false;
		}

		protected void ScheduleSegment(int id)
		{
			this.flagL = true;
			// The two checks are independent, so both calls can run, ProcessEndpoints first.
			if (this.homing)
			{
				this.ProcessEndpoints(id, true);
			}
			if (this.isDirty)
			{
				this.MoveAxisDirection(id, true);
			}
			this.flagL = false;
		}

		/// <summary>
		/// This version reads only steps: each axis adds steps times its Phase to its accumulator,
		/// e.g. 10 steps with Phase 0.5 adds 5.
		/// </summary>
		protected virtual void ApplyWeights(double[] start, double[] end, double[] center, double[] normal, double[] extra, int[] steps, AxisSettings motion)
		{
			for (int i = 0; i < this.axisCount; i++)
			{
				this.accumulator[i] += steps[i] * this.axes[i].Phase;
			}
		}

		private AxisState DequeueItem()
		{
			// Equal StartIndex and TargetIndex mean an empty ring and return null; otherwise the
			// item at StartIndex is returned without being removed.
			if (this.TargetIndex != this.StartIndex)
			{
				return this.Segments[this.StartIndex];
			}
			return null;
		}

		private void RemoveItem()
		{
			// activeCount drops on every call, but StartIndex advances only when the ring is not
			// empty.
			this.activeCount--;
			if (this.TargetIndex != this.StartIndex)
			{
				this.StartIndex = this.WrapNext(this.StartIndex);
			}
		}

		private int WrapNext(int index)
		{
			index++;
			// Wraps past the last slot: with Segments.Length 8, index 7 becomes 0.
			if (index == this.Segments.Length)
			{
				index = 0;
			}
			return index;
		}

		private int WrapPrevious(int index)
		{
			// Mirrors WrapNext: index 0 becomes Segments.Length - 1, e.g. 7 for a length of 8.
			if (index == 0)
			{
				index = this.Segments.Length;
			}
			index--;
			return index;
		}
	}
}
