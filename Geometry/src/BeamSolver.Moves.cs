/*
 * Turns path requests into motion output for a multi-axis machine and keeps each axis's position
 * up to date from device counters. UpdateCurves reads counters and writes the result into each
 * axis's Tolerance. The plotting, arc and probe-style methods use Tolerance as the start point of
 * the next move. When flagK is set, moves go through ApplyTargets instead of Solve or
 * WriteSegment, and node and delay scheduling is skipped. Otherwise, segmented moves check
 * allowReverse and allowForward before each point, so clearing allowForward or setting
 * allowReverse stops the rest of a move.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class BeamSolver
    {
        /// <summary>
        /// Starts the node sequence for the current mode and then blocks until that mode ends. The
        /// caller's isBusy value is saved and put back at the end, so nested or repeated calls
        /// leave the flag as they found it.
        /// </summary>
        public void Run()
        {
            bool wasBusy = isBusy;
            isBusy = true;
            if (homing)
            {
                // The -1 index is passed through to SetNodeState unchanged.
                ProcessEndpoints(-1);
                // Blocks until the mode flips, allowForward is cleared or the application closes;
                // Diagnostics2.Wait runs between checks.
                while (homing && allowForward && !AppInfo.IsClosing())
                    Diagnostics2.Wait();
            }
            else
            {
                ProcessSide(-1);
                // Mirrors the homing wait: it returns once homing becomes true, allowForward is
                // cleared or the application is closing.
                while (!homing && allowForward && !AppInfo.IsClosing())
                    Diagnostics2.Wait();
            }
            // Restores the saved flag rather than writing false, so a caller that was already busy
            // stays marked busy.
            isBusy = wasBusy;
        }

        private void ProcessSide(int index, bool force = false)
        {
            // Nothing is queued while flagK is set. Otherwise cycleCount is passed as the third
            // argument.
            if (!flagK) SetNodeState(lastCounter, endIndex, cycleCount, index);
        }

        private void ProcessEndpoints(int index, bool force = false)
        {
            if (!flagK)
            {
                // The third SetNodeState argument is 0 when auxDirection is exactly 1, and 1 for
                // any other value, including 0 or -1.
                if (auxDirection == 1)
                {
                    SetNodeState(lastCounter, endIndex, 0, index);
                }
                else
                {
                    SetNodeState(lastCounter, endIndex, 1, index);
                }
            }
        }

        private void ClearCommands()
        {
            // Keeps clearing the queue and zeroing both indices while flagG or flagH is set,
            // giving up once 2000 tick-count units have passed since this start value.
            int start = Win32Api.Gdi.GetTickCount(397, 401);
            while (flagG || flagH)
            {
                if (Win32Api.Gdi.GetTickCount(211, 207) - start >= 2000)
                    break;
                commandQueue.Clear();
                StartIndex = TargetIndex = 0;
            }
            // Runs once more after the loop, so the queue and indices end cleared even when
            // neither flag was set or the timeout broke the loop.
            commandQueue.Clear();
            StartIndex = TargetIndex = 0;
        }

        private void UpdateCurves()
        {
            foreach (MotionDevice device in segments)
            {
                // Devices with a zero or negative interval are never polled. A device is also
                // skipped until more than its interval has passed since LastUpdate.
                if (device.UpdateInterval() <= 0)
                    continue;
                if (Win32Api.Gdi.GetTickCount(277, 265) - device.LastUpdate() <= device.UpdateInterval())
                    continue;
                int[] counters = device.ReadCounters();
                // A counter array whose length differs from AxisCount is dropped for this pass, so
                // the axes on that device keep their previous values.
                if (counters.Length != device.AxisCount)
                    continue;
                for (int i = 0; i < axisCount; i++)
                {
                    // Only axes hosted by this device are updated. DisplayCount selects which
                    // entry of the counter array belongs to the axis.
                    if (axes[i].Host != device)
                        continue;
                    curve[i] = device.ToPosition(axes[i].DisplayCount, counters[axes[i].DisplayCount]);
                    // Depending on the axis name, the converted value is also written into one
                    // component of the shared position.
                    if (ArcSegment.StringsEqual(axes[i].LookupName, StringDecoder.DecryptString(1890623933), 12, 126))
                        ChartSeries3D.SetAxis(ref position, curve[i], 988, 996);
                    else if (ArcSegment.StringsEqual(axes[i].LookupName, StringDecoder.DecryptString(1890623932), 845, 831))
                        ChartSeries3D.SetAxis(ref position, curve[i], 942, 919);
                    else if (ArcSegment.StringsEqual(axes[i].LookupName, StringDecoder.DecryptString(1890623935), 944, 962))
                        GradientSeries.SetPointZ(ref position, curve[i], 971, 949);
                    // Tolerance holds the axis's current converted position, and the move methods
                    // read it as their start point. Ticks keeps the raw counter.
                    axes[i].Tolerance = curve[i];
                    axes[i].Ticks = counters[axes[i].DisplayCount];
                }
            }
        }

        private void ResetRoute()
        {
            Pivot = null;
            StartIndex = TargetIndex = 0;
            commandQueue.Clear();
            // activeSlot is decremented rather than reset to zero, unlike the other counters here.
            activeSlot--;
            lastError = 0;
            damping = 0;
            sensitivity = 0;
            activeCount = 0;
        }

        private void PlotClosedPath(double[] target, int index)
        {
            // Starts at Double.MaxValue and folds in ResetScale only for axes whose target differs
            // from their current position. If no axis moves, currentValue stays at
            // Double.MaxValue.
            double minRate = Double.MaxValue;
            for (int i = 0; i < axisCount; i++)
            {
                if (target[i] != axes[i].Tolerance)
                    minRate = PolygonShape.ComputeAngleOrMin(minRate, axes[i].ResetScale, 575, 548);
            }
            currentValue = minRate;
            if (flagK)
            {
                this.ApplyTargets(this.ConvertToMetric(target), true, false, index);
                return;
            }
            if (isClosed)
            {
                double[] start = new double[axisCount];
                for (int i = 0; i < axisCount; i++)
                {
                    start[i] = axes[i].Tolerance;
                }
                // The rate is divided by 600 before conversion; for example, a currentValue of
                // 1200 passes 2.0 to ToMillimetres. The result is then combined with 0.5 through
                // ComputeAngleOrMin to give the split step.
                double step = PolygonShape.ComputeAngleOrMin(this.ToMillimetres(currentValue / 600.0), 0.5, 726, 717);
                List<double[]> points = Tolerances.SplitLine(start, target, step);
                foreach (double[] point in points)
                {
                    // Stops sending the remaining points as soon as reverse is requested or
                    // forward permission is withdrawn.
                    if (allowReverse || !allowForward)
                        break;
                    this.Solve(this.ConvertToMetric(point), AxisSettings.Rapid, index);
                }
            }
            else
            {
                this.Solve(this.ConvertToMetric(target), AxisSettings.Rapid, index);
            }
        }

        /// <summary>
        /// Unlike PlotClosedPath, this does not recompute currentValue. The step size comes from
        /// whatever rate an earlier move left behind.
        /// </summary>
        private void PlotOpenPath(double[] target, int index)
        {
            if (flagK)
            {
                this.ApplyTargets(this.ConvertToMetric(target), false, false, index);
                return;
            }
            if (isClosed)
            {
                double[] start = new double[axisCount];
                for (int i = 0; i < axisCount; i++)
                {
                    start[i] = axes[i].Tolerance;
                }
                double step = PolygonShape.ComputeAngleOrMin(this.ToMillimetres(currentValue / 600.0), 0.5, 501, 494);
                List<double[]> points = Tolerances.SplitLine(start, target, step);
                foreach (double[] point in points)
                {
                    if (allowReverse || !allowForward)
                        break;
                    this.Solve(this.ConvertToMetric(point), AxisSettings.Feed, index);
                }
            }
            else
            {
                this.Solve(this.ConvertToMetric(target), AxisSettings.Feed, index);
            }
        }

        private void SampleCurves(double[] target, double[] offset, int index)
        {
            if (flagK)
            {
                // The arc starts at the current positions of axes 0 to 2 and is centred at the
                // current axis 0 and 1 positions plus offset[0] and offset[1]. It ends at
                // target[0..2]. The true argument is the only difference from SampleCurvesAlt,
                // which passes false.
                List<double[]> points = Tolerances.SplitArc(axes[0].Tolerance, axes[1].Tolerance, axes[2].Tolerance, axes[0].Tolerance + offset[0], axes[1].Tolerance + offset[1], target[0], target[1], target[2], true, tension);
                foreach (double[] point in points)
                {
                    // Only three coordinates are copied, so the fourth entry of each four-element
                    // point stays 0.
                    double[] values = new double[4];
                    values[0] = point[0];
                    values[1] = point[1];
                    values[2] = point[2];
                    // This branch has no allowForward or allowReverse check, so every arc point is
                    // applied.
                    this.ApplyTargets(this.ConvertToMetric(values), false, true, index);
                }
            }
            else
            {
                List<double[]> points = Tolerances.SplitArc(axes[0].Tolerance, axes[1].Tolerance, axes[2].Tolerance, axes[0].Tolerance + offset[0], axes[1].Tolerance + offset[1], target[0], target[1], target[2], true, tension);
                foreach (double[] point in points)
                {
                    if (allowReverse || !allowForward)
                        break;
                    double[] values = new double[4];
                    values[0] = point[0];
                    values[1] = point[1];
                    values[2] = point[2];
                    this.Solve(this.ConvertToMetric(values), AxisSettings.Feed, index);
                }
            }
        }

        private void SampleCurvesAlt(double[] target, double[] offset, int index)
        {
            if (flagK)
            {
                List<double[]> points = Tolerances.SplitArc(axes[0].Tolerance, axes[1].Tolerance, axes[2].Tolerance, axes[0].Tolerance + offset[0], axes[1].Tolerance + offset[1], target[0], target[1], target[2], false, tension);
                foreach (double[] point in points)
                {
                    double[] values = new double[4];
                    values[0] = point[0];
                    values[1] = point[1];
                    values[2] = point[2];
                    this.ApplyTargets(this.ConvertToMetric(values), false, true, index);
                }
            }
            else
            {
                List<double[]> points = Tolerances.SplitArc(axes[0].Tolerance, axes[1].Tolerance, axes[2].Tolerance, axes[0].Tolerance + offset[0], axes[1].Tolerance + offset[1], target[0], target[1], target[2], false, tension);
                foreach (double[] point in points)
                {
                    if (allowReverse || !allowForward)
                        break;
                    double[] values = new double[4];
                    values[0] = point[0];
                    values[1] = point[1];
                    values[2] = point[2];
                    this.Solve(this.ConvertToMetric(values), AxisSettings.Feed, index);
                }
            }
        }

        private void ScheduleDelay(double seconds, int index)
        {
            if (!flagK)
            {
                // Converts seconds to thousandths before scheduling; for example, 1.5 becomes
                // 1500.0. Nothing is scheduled while flagK is set.
                this.AdvanceNode(seconds * 1000.0, index);
            }
        }

        private void FindClosestPoint(double[] target, double height, int index)
        {
            double[] values = new double[axisCount];
            double minRate = Double.MaxValue;
            for (int i = 0; i < axisCount; i++)
            {
                if (target[i] != axes[i].Tolerance)
                    minRate = PolygonShape.ComputeAngleOrMin(minRate, axes[i].ResetScale, 764, 743);
                // Axes whose name matches either of these two strings take their target value. All
                // other axes keep their current position for the first segment.
                if (ArcSegment.StringsEqual(axes[i].LookupName, StringDecoder.DecodeString2(1906432589), 518, 628)
                    || ArcSegment.StringsEqual(axes[i].LookupName, StringDecoder.DecryptString(1890623932), 30, 108))
                    values[i] = target[i];
                else
                    values[i] = axes[i].Tolerance;
            }
            // Produces four segments in order: a rapid to the partial target, a rapid after
            // setting one axis to height, a feed after setting that axis from the target, and a
            // final rapid after setting an axis to height again. currentValue is minRate around
            // the rapids and baseRate for the feed.
            currentValue = minRate;
            this.WriteSegment(values, AxisSettings.Rapid, index);
            values[this.GetAxis(StringDecoder.DecodeString(540081902)).DisplayIndex] = height;
            this.WriteSegment(values, AxisSettings.Rapid, index);
            currentValue = baseRate;
            // The axis written and the axis whose target is read are looked up by two different
            // decoded names.
            values[this.GetAxis(StringDecoder.DecodeString(540081902)).DisplayIndex] = target[this.GetAxis(StringDecoder.DecodeString2(1906432909)).DisplayIndex];
            this.WriteSegment(values, AxisSettings.Feed, index);
            currentValue = minRate;
            values[this.GetAxis(StringDecoder.DecodeString4(1467999016)).DisplayIndex] = height;
            this.WriteSegment(values, AxisSettings.Rapid, index);
        }
    }
}
