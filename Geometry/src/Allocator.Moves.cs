/*
 * Turns requested moves into stage and solver calls and keeps each entry's cached position in step
 * with its device. Linear, snap and arc moves start from each entry's Margin, split the path with
 * CurveMath.Subdivide or CurveMath.Arc and pass each piece, scaled by ScaleValues, to Solve, or to
 * OnForcesChanged while isCancelled is set. Those solver loops stop early once isIdle turns true
 * or PendingEnd turns false. RefreshSamples writes fresh device readings back into Margin and
 * Steps, which the move methods then read as their start point. ResetMotion and ClearPending empty
 * pendingQueue and zero the frame counters.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public partial class Allocator
    {
		/// <summary>
		/// Starts the start-side stage when hasPendingA is set and the end-side stage otherwise,
		/// then blocks. isBusy is restored to its earlier value rather than cleared, so an outer
		/// caller that had set it keeps it set.
		/// </summary>
		public void Update()
		{
			bool wasBusy = isBusy;
			isBusy = true;

			if (hasPendingA)
			{
				SeekStart(-1, false);

				// The loop ends once hasPendingA flips, PendingEnd goes false or a stop is
				// requested; BoundsMath.DoEvents keeps the UI pumping meanwhile, and no timeout is
				// applied.
				while (hasPendingA && PendingEnd && !AppPaths.IsStopRequested())
				{
					BoundsMath.DoEvents();
				}
			}
			else
			{
				SeekEnd(-1, false);

				// Mirrors the wait above but ends when hasPendingA becomes true.
				while (!hasPendingA && PendingEnd && !AppPaths.IsStopRequested())
				{
					BoundsMath.DoEvents();
				}
			}

			isBusy = wasBusy;
		}

		private void SeekEnd(int target, bool force = false)
		{
			if (!isCancelled)
			{
				// Passes holdCount as the third ApplyStage argument, where SeekStart passes 0 or 1
				// instead.
				ApplyStage(pendingCount, anchorIndexA, holdCount, target);
			}
		}

		private void SeekStart(int target, bool force = false)
		{
			if (!isCancelled)
			{
				// Level 1 selects 0 for the third ApplyStage argument; any other level selects 1.
				if (level == 1)
				{
					ApplyStage(pendingCount, anchorIndexA, 0, target);
				}
				else
				{
					ApplyStage(pendingCount, anchorIndexA, 1, target);
				}
			}
		}

		private void ClearPending()
		{
			int start = TerrainRenderer.ReadTickCount(93, 15);

			// While isClosed or isLooping stays set, keeps clearing for up to 2000 ReadTickCount
			// units after start. The clear that follows always runs, so the queue is empty on exit
			// even when neither flag was set.
			while ((isClosed || isLooping) && TerrainRenderer.ReadTickCount(665, 715) - start < 2000)
			{
				pendingQueue.Clear();

				lastIndex2 = 0;
				currentFrame = 0;
			}

			pendingQueue.Clear();

			lastIndex2 = 0;
			currentFrame = 0;
		}

		private void RefreshSamples()
		{
			int index;

			foreach (MotionDeviceBase device in Commands)
			{
				// Devices whose GetPoolAxes is zero or less are skipped; otherwise that value is
				// also the minimum gap between ReadTickCount and GetErrorCode before a new reading
				// is taken.
				if (device.GetPoolAxes() > 0)
				{
					if ((TerrainRenderer.ReadTickCount(892, 814) - device.GetErrorCode()) > device.GetPoolAxes())
					{
						int[] values;

						values = device.ReadAxes();

						// A reading whose length differs from GetAxisCount is dropped whole, so
						// every entry of that device keeps its previous Margin and Steps.
						if (values.Length == device.GetAxisCount())
						{
							index = 0;
							while (index < ValueCount)
							{
								// Only entries owned by this device change; Order picks that
								// entry's value out of the device reading.
								if (Entries[index].Context == device)
								{
									offsets[index] = device.ComputeRatio(Entries[index].Order, values[Entries[index].Order]);

									// Entries matching one of three keys also copy their value
									// into a component of position; others only update Margin and
									// Steps.
									if (MeshBuilder.StringEquals(Entries[index].SourceKey, StringDecoder.Decode(1825513795), 1, 42))
									{
										ElementGroup.SetPointX(ref position, offsets[index], 519, 574);
									}
									else
									{
										if (MeshBuilder.StringEquals(Entries[index].SourceKey, StringDecoder.Decode(1825513796), 460, 487))
										{
											StateTracker.SetY(ref position, offsets[index], 985, 907);
										}
										else
										{
											if (MeshBuilder.StringEquals(Entries[index].SourceKey, StringDecoder.Decode(1825513797), 568, 531))
											{
												ItemListView.SetDepth(ref position, offsets[index], 870, 854);
											}
										}
									}

									Entries[index].Margin = offsets[index];
									Entries[index].Steps = values[Entries[index].Order];
								}
								index++;
							}
						}
					}
				}
			}
		}

		private void ResetMotion()
		{
			Source = null;

			lastIndex2 = 0;
			currentFrame = 0;

			pendingQueue.Clear();

			// EntryIndex is decremented, not reset, so repeated calls keep stepping it back.
			EntryIndex--;

			energy = 0.0;
			bendEnergy = 0.0;
			tolerance = 0.0;
			pendingCount2 = 0;
		}

		private void SnapToNearest(double[] target, int line)
		{
			double speed;
			int i;

			speed = double.MaxValue;

			// Folds Atan2OrMin over the BaseZoom of each axis whose target differs from its
			// Margin; if none differ, speed stays double.MaxValue.
			for (i = 0; i < ValueCount; i++)
			{
				if (target[i] != Entries[i].Margin)
				{
					speed = PanelExtensions.Atan2OrMin(speed, Entries[i].BaseZoom, 184, 180);
				}
			}
			currentValue = speed;
			if (isCancelled)
			{
				OnForcesChanged(ScaleValues(target), true, false, line);
			}
			else if (isEnabled)
			{
				double[] startPoint;

				startPoint = new double[ValueCount];
				int i2;
				for (i2 = 0; i2 < ValueCount; i2++)
				{
					startPoint[i2] = Entries[i2].Margin;
				}

				double step;
				// The step comes from currentValue divided by 600 passed through
				// ScaleToMillimetres, then combined with 0.5 by Atan2OrMin.
				step = PanelExtensions.Atan2OrMin(ScaleToMillimetres(currentValue / 600.0), 0.5, 354, 366);

				List<Double[]> segments = CurveMath.Subdivide(startPoint, target, step);

				// isIdle and PendingEnd are checked before each segment, so a stop takes effect
				// between segments and the rest are dropped.
				foreach (var segment in segments)
				{
					if (isIdle)
					{
						break;
					}
					if (!PendingEnd)
					{
						break;
					}
					Solve(ScaleValues(segment), AxisProfile.Rapid, line);
				}
			}
			else
			{
				// With isEnabled false the whole move goes to Solve in one step, with no
				// subdivision.
				Solve(ScaleValues(target), AxisProfile.Rapid, line);
			}
		}

		/// <summary>
		/// Same flow as SnapToNearest but with the Feed profile and false as OnForcesChanged's
		/// second argument; currentValue is not recomputed, so the step uses whatever value an
		/// earlier move left.
		/// </summary>
		private void ApplyLinear(double[] target, int line)
		{
			double step;

			if (isCancelled)
			{
				OnForcesChanged(ScaleValues(target), false, false, line);
			}
			else if (isEnabled)
			{
				double[] startPoint;

				startPoint = new double[ValueCount];
				for (int index = 0; index < ValueCount; index++)
				{
					startPoint[index] = Entries[index].Margin;
				}

				step = PanelExtensions.Atan2OrMin(ScaleToMillimetres(currentValue / 600.0), 0.5, 718, 706);
				var segments = CurveMath.Subdivide(startPoint, target, step);

				foreach (var segment in segments)
				{
					if (isIdle)
					{
						break;
					}
					if (!PendingEnd)
					{
						break;
					}
					Solve(ScaleValues(segment), AxisProfile.Feed, line);
				}
			}
			else
			{
				Solve(ScaleValues(target), AxisProfile.Feed, line);
			}
		}

		private void ApplyOffsetPath(double[] target, double[] offset, int line)
		{
			double[] point;
			double[] step;
			List<Double[]> segments;

			if (isCancelled)
			{
				// The arc starts from the first three Margins, receives the first two Margins
				// shifted by offset, and ends at target.
				segments = CurveMath.Arc(Entries[0].Margin, Entries[1].Margin, Entries[2].Margin, Entries[0].Margin + offset[0], Entries[1].Margin + offset[1], target[0], target[1], target[2], true, stepDelay);
				foreach (double[] segment in segments)
				{
					// Each arc point goes into a new four-slot array whose fourth slot stays 0.
					point = new double[4];
					point[0] = segment[0];
					point[1] = segment[1];
					point[2] = segment[2];

					OnForcesChanged(ScaleValues(point), false, true, line);
				}
			}
			else
			{
				segments = CurveMath.Arc(Entries[0].Margin, Entries[1].Margin, Entries[2].Margin, Entries[0].Margin + offset[0], Entries[1].Margin + offset[1], target[0], target[1], target[2], true, stepDelay);

				foreach (Double[] segment in segments)
				{
					if (isIdle)
					{
						break;
					}
					if (!PendingEnd)
					{
						break;
					}
					step = new double[4];
					step[0] = segment[0];
					step[1] = segment[1];
					step[2] = segment[2];

					Solve(ScaleValues(step), AxisProfile.Feed, line);
				}
			}
		}

		/// <summary>
		/// Identical to ApplyOffsetPath except that CurveMath.Arc receives false instead of true.
		/// </summary>
		private void ApplyPath(double[] target, double[] offset, int line)
		{
			double[] point;
			double[] step;
			List<Double[]> segments;

			if (isCancelled)
			{
				segments = CurveMath.Arc(Entries[0].Margin, Entries[1].Margin, Entries[2].Margin, Entries[0].Margin + offset[0], Entries[1].Margin + offset[1], target[0], target[1], target[2], false, stepDelay);
				foreach (double[] segment in segments)
				{
					point = new double[4];
					point[0] = segment[0];
					point[1] = segment[1];
					point[2] = segment[2];

					OnForcesChanged(ScaleValues(point), false, true, line);
				}
			}
			else
			{
				segments = CurveMath.Arc(Entries[0].Margin, Entries[1].Margin, Entries[2].Margin, Entries[0].Margin + offset[0], Entries[1].Margin + offset[1], target[0], target[1], target[2], false, stepDelay);

				foreach (Double[] segment in segments)
				{
					if (isIdle)
					{
						break;
					}
					if (!PendingEnd)
					{
						break;
					}
					step = new double[4];
					step[0] = segment[0];
					step[1] = segment[1];
					step[2] = segment[2];

					Solve(ScaleValues(step), AxisProfile.Feed, line);
				}
			}
		}

		private void SetDuration(double seconds, int line)
		{
			if (!isCancelled)
			{
				// Converts seconds to milliseconds, for example 1.5 becomes 1500.0.
				SelectStage(seconds * 1000.0, line);
			}
		}

		/// <summary>
		/// Issues four WriteResult moves in order on one reused targets array, so each move keeps
		/// the previous move's values. First only the two key-matched axes go to target, then one
		/// named axis rises to safeHeight, then that axis feeds to the target value of another
		/// named axis, and last a third named axis goes to safeHeight.
		/// </summary>
		private void ProjectOntoPath(double[] target, double safeHeight, int line)
		{
			double[] targets;
			double speed;
			int i;

			targets = new double[ValueCount];
			speed = double.MaxValue;

			for (i = 0; i < ValueCount; i++)
			{
				if (target[i] != Entries[i].Margin)
				{
					speed = PanelExtensions.Atan2OrMin(speed, Entries[i].BaseZoom, 435, 447);
				}

				if (MeshBuilder.StringEquals(Entries[i].SourceKey, StringDecoder.DecodeString3(1419167371), 922, 945)
					|| MeshBuilder.StringEquals(Entries[i].SourceKey, StringDecoder.Decode(1825513796), 466, 505))
				{
					targets[i] = target[i];
				}
				else
				{
					targets[i] = Entries[i].Margin;
				}
			}
			currentValue = speed;
			WriteResult(targets, AxisProfile.Rapid, line);
			targets[FindEntryByName(StringDecoder.ResolveString2(2082974014)).Id] = safeHeight;
			WriteResult(targets, AxisProfile.Rapid, line);

			// MinX replaces the rapid speed only for the Feed step; speed is restored before the
			// final move.
			currentValue = MinX;
			targets[FindEntryByName(StringDecoder.ResolveString2(2082974014)).Id] = target[FindEntryByName(StringDecoder.DecodeString3(1419167413)).Id];
			WriteResult(targets, AxisProfile.Feed, line);

			currentValue = speed;
			targets[FindEntryByName(StringDecoder.ResolveString3(1195819859)).Id] = safeHeight;
			WriteResult(targets, AxisProfile.Rapid, line);
		}
	}
}
