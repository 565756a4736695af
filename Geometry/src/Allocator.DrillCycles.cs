/*
 * Builds short sequences of target vectors from a position vector and passes each one to
 * WriteResult. The same file also has small handlers that hold isBusy2 around a dispatch call, and
 * index helpers that walk pool as a ring. Each Run method first fills target with values from
 * position for entries whose SourceKey matches either of two keys, and with Entries[i].Margin for
 * the rest. It writes that vector, then changes one entry and writes again for each step.
 * currentValue is set to best before G0 writes and to MinX before G1 writes.
 */
using System.Windows.Forms;
using System.Drawing.Design;
namespace Geometry
{
	public partial class Allocator
	{
		#region Optimierungs Routines

		/// <summary>
		/// Writes four targets in order: the built vector, one entry set to start, one entry copied
		/// from position under MinX as G1, and then, after SetDuration, one entry set back to
		/// start.
		/// </summary>
		private void RunAscending(double[] position, double start, double duration, int side)
		{
			// Neuen Vektor als Zielvektor
			double[] target = new double[ValueCount];
			// best starts at double.MaxValue and is folded only with BaseZoom of entries whose
			// position differs from Margin; if none differ, it stays MaxValue and still becomes
			// currentValue.
			double best = double.MaxValue;
			for (int i = 0; i < ValueCount; i++)
			{
				if (position[i] != Entries[i].Margin)
				{
					best = PanelExtensions.Atan2OrMin(best, Entries[i].BaseZoom, 423, 427);
				}
				// Entries matching either key keep their value from position; all others begin at
				// their Margin.
				if (MeshBuilder.StringEquals(Entries[i].SourceKey, StringDecoder.DecryptString(65596975), 636, 599)
					|| MeshBuilder.StringEquals(Entries[i].SourceKey, StringDecoder.DecodeString3(1419167412), 42, 1))
					target[i] = position[i];
				else
					target[i] = Entries[i].Margin;
			}
			currentValue = best;
			// The target array is reused, so every later write still carries each value set before
			// it.
			this.WriteResult(target, AxisProfile.G0, side);
			target[FindEntryByName(StringDecoder.ResolveString(1296867320)).Id] = start;
			this.WriteResult(target, AxisProfile.G0, side);
			currentValue = this.MinX;
			target[FindEntryByName(StringDecoder.ResolveString3(1195819859)).Id] = position[FindEntryByName(StringDecoder.ResolveString2(2082974014)).Id];
			this.WriteResult(target, AxisProfile.G1, side);
			// SetDuration runs between the G1 write and the return write, for the same side.
			this.SetDuration(duration, side);
			currentValue = best;
			target[FindEntryByName(StringDecoder.Decode(1825513797)).Id] = start;
			this.WriteResult(target, AxisProfile.G0, side);
		}
		/// <summary>
		/// Repeats a descend-and-return pass down to limit. For example, with start 0, limit -5 and
		/// step 2, passes reach 0, -2 and -4. At -4 the next depth of -6 falls below limit, so last
		/// is true, the loop ends and a closing pass goes to -5.
		/// </summary>
		private void RunWithRestart(double[] position, double start, double step, int side)
		{
			// Neuen Vektor als Zielvektor
			double[] target = new double[ValueCount];
			double best = double.MaxValue;
			for (int i = 0; i < ValueCount; i++)
			{
				if (position[i] != Entries[i].Margin)
				{
					best = PanelExtensions.Atan2OrMin(best, Entries[i].BaseZoom, 139, 135);
				}
				if (MeshBuilder.StringEquals(Entries[i].SourceKey, StringDecoder.DecodeString2(673209418), 301, 262)
					|| MeshBuilder.StringEquals(Entries[i].SourceKey, StringDecoder.DecryptString(65596972), 282, 305))
					target[i] = position[i];
				else
					target[i] = Entries[i].Margin;
			}
			currentValue = best;
			this.WriteResult(target, AxisProfile.G0, side);
			// If start is below limit, the loop runs no pass, last stays false and only the first
			// write happens.
			double depth = start;
			double limit = position[FindEntryByName(StringDecoder.DecodeString4(877433939)).Id];
			// A non-positive step is replaced with MeshBuilder.AbsoluteValue of limit; if that is
			// still not positive, the break below ends the loop after one pass.
			if (step <= 0)
				step = MeshBuilder.AbsoluteValue(limit, 923, 897);
			double previous = start;
			bool last = false;
			while (depth >= limit)
			{
				// Each pass writes G0 at previous (start on the first pass), then G1 at depth
				// under MinX, then G0 back at start.
				currentValue = best;
				target[FindEntryByName(StringDecoder.Decode(1825513797)).Id] = previous;
				this.WriteResult(target, AxisProfile.G0, side);
				currentValue = MinX;
				target[FindEntryByName(StringDecoder.DecryptString(65596973)).Id] = depth;
				this.WriteResult(target, AxisProfile.G1, side);
				currentValue = best;
				target[FindEntryByName(StringDecoder.DecodeString4(877433939)).Id] = start;
				this.WriteResult(target, AxisProfile.G0, side);
				// last records whether the next step would go past limit; only then does the
				// closing pass below run.
				last = depth - step < limit || (step <= 0 && depth > limit);
				previous = depth;
				depth -= step;
				if (step <= 0)
					break;
			}
			// The closing pass goes from previous to limit itself and back to start.
			if (!last)
				return;
			currentValue = best;
			target[FindEntryByName(StringDecoder.DecodeString2(673209785)).Id] = previous;
			this.WriteResult(target, AxisProfile.G0, side);
			currentValue = MinX;
			target[FindEntryByName(StringDecoder.DecodeString5(1122166697)).Id] = limit;
			this.WriteResult(target, AxisProfile.G1, side);
			currentValue = best;
			target[FindEntryByName(StringDecoder.DecodeString2(673209785)).Id] = start;
			this.WriteResult(target, AxisProfile.G0, side);
		}
		/// <summary>
		/// Follows RunAscending's four writes without a SetDuration call; the start value and the
		/// G1 value go to the entry found by one lookup key.
		/// </summary>
		private void RunBounded(double[] position, double start, int side)
		{
			// Neuen Vektor als Zielvektor
			double[] target = new double[ValueCount];
			double best = double.MaxValue;
			for (int i = 0; i < ValueCount; i++)
			{
				if (position[i] != Entries[i].Margin)
				{
					best = PanelExtensions.Atan2OrMin(best, Entries[i].BaseZoom, 9, 5);
				}
				if (MeshBuilder.StringEquals(Entries[i].SourceKey, StringDecoder.ResolveString2(2082974013), 271, 292)
					|| MeshBuilder.StringEquals(Entries[i].SourceKey, StringDecoder.DecodeString2(673209484), 882, 857))
					target[i] = position[i];
				else
					target[i] = Entries[i].Margin;
			}

			currentValue = best;
			this.WriteResult(target, AxisProfile.G0, side);
			target[FindEntryByName(StringDecoder.ResolveString3(1195819859)).Id] = start;
			this.WriteResult(target, AxisProfile.G0, side);
			currentValue = this.MinX;
			target[FindEntryByName(StringDecoder.ResolveString3(1195819859)).Id] = position[FindEntryByName(StringDecoder.ResolveString2(2082974014)).Id];
			this.WriteResult(target, AxisProfile.G1, side);
			currentValue = best;
			target[FindEntryByName(StringDecoder.Decode(1825513797)).Id] = start;
			this.WriteResult(target, AxisProfile.G0, side);
		}
		/// <summary>
		/// Four writes like RunAscending, with SetDuration after the G1 write.
		/// </summary>
		private void RunAdaptive(double[] position, double start, double duration, int side)
		{
			// Neuen Vektor als Zielvektor
			double[] target = new double[ValueCount];
			double best = double.MaxValue;
			for (int i = 0; i < ValueCount; i++)
			{
				if (position[i] != Entries[i].Margin)
				{
					best = PanelExtensions.Atan2OrMin(best, Entries[i].BaseZoom, 885, 889);
				}
				if (MeshBuilder.StringEquals(Entries[i].SourceKey, StringDecoder.DecodeString5(1122166682), 877, 838)
					|| MeshBuilder.StringEquals(Entries[i].SourceKey, StringDecoder.ResolveString2(2082974012), 293, 270))
					target[i] = position[i];
				else
					target[i] = Entries[i].Margin;
			}
			currentValue = best;
			this.WriteResult(target, AxisProfile.G0, side);
			target[FindEntryByName(StringDecoder.DecodeString4(877433939)).Id] = start;
			this.WriteResult(target, AxisProfile.G0, side);
			currentValue = this.MinX;
			target[FindEntryByName(StringDecoder.Decode(1825513797)).Id] = position[FindEntryByName(StringDecoder.ResolveString3(1195819859)).Id];
			this.WriteResult(target, AxisProfile.G1, side);
			this.SetDuration(duration, side);
			currentValue = best;
			target[FindEntryByName(StringDecoder.DecodeString2(673209785)).Id] = start;
			this.WriteResult(target, AxisProfile.G0, side);
		}

		#endregion

		/// <summary>
		/// Both branches receive ScaleValues(values); the cancelled branch passes whether the
		/// profile is G0 plus true, the other hands the profile to Solve.
		/// </summary>
		private void WriteResult(double[] values, AxisProfile profile, int side)
		{
			if (isCancelled)
				this.OnForcesChanged(this.ScaleValues(values), profile == AxisProfile.G0, true, side);
			else
				this.Solve(this.ScaleValues(values), profile, side);
		}

		protected void OnIdle()
		{
		}
		/// <summary>
		/// isBusy2 stays true only while the dispatch runs; isCollided is cleared after it returns.
		/// </summary>
		protected void StartSampling(int index)
		{
			isBusy2 = true;
			this.DispatchPrimary(index, true);
			isCollided = false;
			isBusy2 = false;
		}
		protected void ResetFlags(int index)
		{
			isBusy2 = true;
			isDirty = true;
			isCollided = true;
			isBusy2 = false;
		}
		protected void ProcessBatch(int index)
		{
			isBusy2 = true;
			this.DispatchSecondary(index, true);
			isBusy2 = false;
		}
		/// <summary>
		/// activeState starts as the library entry found by name and is replaced by the first
		/// operation whose Width equals index; with no match, the default stays.
		/// </summary>
		protected void SelectActive(int index)
		{
			isBusy2 = true;
			activeState = ToolLibrary.Instance.FindByName(StringDecoder.DecryptString(65596970));
			foreach (CamOperation operation in ToolLibrary.Instance)
			{
				if (operation.Width != index)
					continue;
				activeState = operation;
				break;
			}
			isBusy2 = false;
		}
		protected void ProcessSingle(int index)
		{
			isBusy2 = true;
			this.SeekEnd(index, true);
			isBusy2 = false;
		}
		protected void ProcessRange(int index)
		{
			isBusy2 = true;
			this.DispatchTertiary(index, true);
			isBusy2 = false;
		}
		/// <summary>
		/// The two checks are independent, so SeekStart and DispatchQuaternary can both run, in
		/// that order.
		/// </summary>
		protected void ProcessPending(int index)
		{
			isBusy2 = true;
			if (hasPendingA)
				this.SeekStart(index, true);
			if (isLocked)
				this.DispatchQuaternary(index, true);
			isBusy2 = false;
		}
		/// <summary>
		/// Adds active[i] times Entries[i].Layer into Scratch[i] for each of ValueCount entries;
		/// Scratch is added to, not reset.
		/// </summary>
		protected virtual void Accumulate(double[] position, double[] start, double[] end, double[] offset, double[] angle, int[] active, AxisProfile profile)
		{
			for (int i = 0; i < ValueCount; i++)
			{
				Scratch[i] = Scratch[i] + active[i] * Entries[i].Layer;
			}
		}
		
		/// <summary>
		/// When lastIndex2 equals currentFrame there is no slot to read, so null is returned.
		/// </summary>
		private AxisState PeekSlot()
		{
			if (currentFrame == lastIndex2)
				return null;
			return pool[lastIndex2];
		}
		/// <summary>
		/// pendingCount2 drops on every call, but lastIndex2 advances only while it differs from
		/// currentFrame.
		/// </summary>
		private void ReleaseSlot()
		{
			pendingCount2--;
			if (currentFrame != lastIndex2)
				lastIndex2 = NextIndex(lastIndex2);
		}
		/// <summary>
		/// Wraps forward: with pool.Length 4, index 3 gives 0.
		/// </summary>
		private int NextIndex(int index)
		{
			return (index = index + 1) == pool.Length ? 0 : index;
		}

		/// <summary>
		/// Wraps backward: index 0 gives pool.Length - 1, so 3 for a length of 4.
		/// </summary>
		private int PreviousIndex(int index)
		{
			return (index == 0 ? pool.Length : index) - 1;
		}
	}
}
