/*
 * Plans queued motion, dwell, output and ramp blocks in a ring of AxisBuffer slots. FrameIndex is
 * the next slot to fill and PendingIndex marks the ring's other end, so the ring is full when
 * advancing FrameIndex would reach PendingIndex. Each enqueue method pumps UI events until a slot
 * frees, fills it and then advances FrameIndex. Advance also turns a target into per-axis steps,
 * limits the block's entry speed at the corner with the previous move, and calls RefreshAll to
 * recompute entry speeds across the queue. ComputeRoot supplies the speed-over-distance formula
 * used by these passes.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public partial class Allocator
    {
        /// <summary>
        /// Any exception is logged and swallowed, so a failed block is simply not queued. A move
        /// with zero steps on every axis returns before FrameIndex or the per-axis position state
        /// changes.
        /// </summary>
        public void Advance(double[] target, MoveKind kind, int cycles)
        {
            int[] steps;
            AxisBuffer block;
            try
            {
                steps = new int[this.activeCount];
                for (int axis = 0; axis < this.activeCount; axis++)
                {
                    // Converts the target from user units to integer steps using each axis Scale.
                    steps[axis] = (int)Waypoint.RoundValue((double)target[axis] * this.columns[axis].Scale, 565, 633);
                }
                int nextIndex = this.AdvanceIndex(this.FrameIndex);
                // Waits while the ring is full, keeping the UI responsive. The loop also ends if
                // forward motion stops, the planner goes idle or AppPaths.ႤႭ() returns true.
                while (nextIndex == this.PendingIndex && this.isForward && !this.isIdle && !AppPaths.ႤႭ())
                {
                    DispatcherPump.DoEvents();
                }
                // Rechecked after the wait because the loop can end without a free slot; in that
                // case nothing is queued.
                if (!this.isForward || this.isIdle || nextIndex == this.PendingIndex)
                {
                    return;
                }
                block = this.segments2[this.FrameIndex];
                block.ResetState();
                block.Profile = kind;
                block.Cycles = cycles;
                int[] delta = new int[this.activeCount];
                for (int axis = 0; axis < this.activeCount; axis++)
                {
                    block.Accelerations[axis] = this.columns[axis].Threshold;
                    block.Durations[axis] = target[axis];
                    block.Directions[axis] = steps[axis];
                    // columns[axis].Min holds the current position in steps, so delta is the
                    // signed step count of this move.
                    delta[axis] = steps[axis] - this.columns[axis].Min;
                    block.Positions[axis] = CurveEditor.SignOf(delta[axis], 793, 886);
                    block.Targets[axis] = GeometryBuilder.ComputeAbsolute(delta[axis], 294, 272);
                    // LastIndex ends as the largest absolute step count over all axes, which is
                    // the dominant axis.
                    block.LastIndex = ItemPickerView.MaxOf(block.LastIndex, block.Targets[axis], 64, 73);
                }
                if (block.LastIndex == 0)
                {
                    return;
                }
                block.ElapsedTime = 0.0;
                double[] unit = new double[this.activeCount];
                for (int i = 0; i < this.activeCount; i++)
                {
                    unit[i] = (double)delta[i] / this.columns[i].Scale;
                    // ElapsedTime first gathers the squared length in user units; after the square
                    // root it is the Euclidean move length.
                    block.ElapsedTime += unit[i] * unit[i];
                }
                block.ElapsedTime = PathGeometry.SquareRoot(block.ElapsedTime, 662, 661);
                double inverseLength = 1.0 / block.ElapsedTime;
                if (kind == MoveKind.Rapid)
                {
                    this.PathTime = double.MaxValue;
                }
                else
                {
                    // Rapid moves start unlimited and are capped only by the per-axis limits
                    // below.
                    this.PathTime = this.baseValue + this.baseValue * this.damping;
                }
                for (int j = 0; j < this.activeCount; j++)
                {
                    if (block.Targets[j] != 0)
                    {
                        double share = (double)block.Targets[j] / (double)block.LastIndex;
                        double scaled = share * this.PathTime;
                        // Caps PathTime so no axis exceeds its InitialRatio. Example: share 0.5,
                        // PathTime 100, InitialRatio 40 gives scaled 50 > 40, so PathTime becomes
                        // Min(100, 40 / 0.5) = 80.
                        if (this.PathTime == double.MaxValue || scaled > this.columns[j].InitialRatio)
                        {
                            this.PathTime = Polyline3D.Min(this.PathTime, this.columns[j].InitialRatio * 1.0 / share, 481, 427);
                        }
                    }
                }
                double rate;
                if (this.isAbsolute)
                {
                    rate = 1.0 / this.PathTime;
                }
                else
                {
                    rate = this.PathTime * inverseLength;
                }
                // Stores 1 / length, the factor used below to turn per-axis distances into
                // direction components.
                block.StartPosition = inverseLength;
                block.PeakSpeed = block.ElapsedTime * rate;
                block.RemainingFrames = (int)ShapeBody.ComputeAngle(block.LastIndex * rate, 206, 174);
                // Progress becomes the smallest UpperBound among axes that move, used below as the
                // block's acceleration.
                block.Progress = double.MaxValue;
                for (int k = 0; k < this.activeCount; k++)
                {
                    if (block.Targets[k] > 0)
                    {
                        block.Progress = Polyline3D.Min(block.Progress, this.columns[k].UpperBound, 450, 392);
                    }
                }
                block.DecelFrames = (int)ShapeBody.ComputeAngle((double)block.LastIndex * inverseLength * block.Progress / (double)(60 * this.ratio), 944, 976);
                for (int l = 0; l < this.activeCount; l++)
                {
                    // Velocities holds the unit direction vector of the move.
                    block.Velocities[l] = unit[l] * inverseLength;
                }
                double junctionSpeed = (double)this.setpoint;
                // A corner limit only applies when the queue already holds a block and the
                // previous move's speed is positive. Dwell, output and ramp blocks set Velocity to
                // 0, so the next move starts from setpoint.
                if (this.FrameIndex != this.PendingIndex && this.Velocity > 0.0)
                {
                    double cosTheta = 0.0;
                    for (int m = 0; m < this.activeCount; m++)
                    {
                        // Weight still holds the previous move's direction here, so cosTheta is
                        // minus their dot product. A straight continuation gives -1 and a full
                        // reversal gives +1.
                        cosTheta -= this.columns[m].Weight * block.Velocities[m];
                    }
                    // Near-reversals (cosTheta >= 0.95) keep junctionSpeed at setpoint.
                    // Near-straight joins (below -0.95) are limited only by the previous speed and
                    // this block's PeakSpeed.
                    if (cosTheta < 0.95)
                    {
                        junctionSpeed = Polyline3D.Min(this.Velocity, block.PeakSpeed, 446, 500);
                        if (cosTheta > -0.95)
                        {
                            double halfSine = PathGeometry.SquareRoot(0.5 * (1.0 - cosTheta), 143, 140);
                            // Sharper corners are further capped using the half-angle sine, gain
                            // and the block's acceleration.
                            junctionSpeed = Polyline3D.Min(junctionSpeed, PathGeometry.SquareRoot(block.Progress * this.gain * halfSine / (1.0 - halfSine), 672, 675), 630, 572);
                        }
                    }
                }
                block.MinSpeed = junctionSpeed;
                // allowable is the highest speed reachable from setpoint over this block at
                // acceleration Progress, i.e. sqrt(setpoint² + 2·Progress·length).
                double allowable = this.ComputeRoot(-block.Progress, (double)this.setpoint, block.ElapsedTime);
                block.MeanSpeed = Polyline3D.Min(junctionSpeed, allowable, 257, 331);
                // IsAborted marks a block whose PeakSpeed can be reached from setpoint within its
                // own length. RelaxNode then sets its MeanSpeed straight to MinSpeed.
                if (block.PeakSpeed <= allowable)
                {
                    block.IsAborted = true;
                }
                else
                {
                    block.IsAborted = false;
                }
                // Flags the block as changed for the planning passes.
                block.IsComplete = true;
                for (int n = 0; n < this.activeCount; n++)
                {
                    // Saved only after the corner test, which needs the previous direction.
                    this.columns[n].Weight = block.Velocities[n];
                }
                this.Velocity = block.PeakSpeed;
                this.FrameIndex = nextIndex;
                for (int axis = 0; axis < this.activeCount; axis++)
                {
                    this.columns[axis].Threshold = target[axis];
                    // Advances the tracked step position by exactly the queued delta, so rounding
                    // error does not accumulate.
                    this.columns[axis].Min = this.columns[axis].Min + delta[axis];
                    this.columns[axis].Mode = block.Positions[axis];
                }
                this.RefreshAll();
                this.pendingCount++;
            }
            catch (Exception ex)
            {
                FileLogger.Write(new object[]
                {
                    ex.Message
                });
                FileLogger.Acknowledge(ex.StackTrace);
            }
        }

        /// <summary>
        /// Callers pass a negative acceleration, giving sqrt(v² + 2·a·d). Example: v = 10,
        /// acceleration 100, distance 0.5 gives sqrt(100 + 100) ≈ 14.14.
        /// </summary>
        private double ComputeRoot(double acceleration, double targetVelocity, double distance)
        {
            return PathGeometry.SquareRoot(targetVelocity * targetVelocity - 2.0 * acceleration * distance, 824, 827);
        }

        private void ApplyNode(double target, int cycles)
        {
            // Unlike Advance, the pending count is raised before waiting for a slot.
            this.pendingCount++;
            int nextIndex = this.AdvanceIndex(this.FrameIndex);
            while (nextIndex == this.PendingIndex && this.isForward && !this.isIdle && !AppPaths.ႤႭ())
            {
                DispatcherPump.DoEvents();
            }
            if (!this.isForward || this.isIdle || nextIndex == this.PendingIndex)
            {
                return;
            }
            AxisBuffer block = this.segments2[this.FrameIndex];
            block.ResetState();
            block.Profile = MoveKind.Dwell;
            block.Cycles = cycles;
            block.TargetPosition = target;
            // Zero speed stops the next move from getting a corner speed from the move before this
            // block.
            this.Velocity = 0.0;
            this.FrameIndex = nextIndex;
        }

        private void Propagate(int mode, int sampleCount, int bufferSize, int cycles)
        {
            this.pendingCount++;
            int nextIndex = this.AdvanceIndex(this.FrameIndex);
            while (nextIndex == this.PendingIndex && this.isForward && !this.isIdle && !AppPaths.ႤႭ())
            {
                DispatcherPump.DoEvents();
            }
            if (!this.isForward || this.isIdle || nextIndex == this.PendingIndex)
            {
                return;
            }
            AxisBuffer block = this.segments2[this.FrameIndex];
            block.ResetState();
            block.Profile = MoveKind.Output;
            block.Cycles = cycles;
            block.SampleCount = sampleCount;
            block.BufferSize = bufferSize;
            block.Mode = mode;
            this.Velocity = 0.0;
            this.FrameIndex = nextIndex;
        }

        /// <summary>
        /// Splits a change from baseline to target into steps of 10% of the range. Each step queues
        /// a Ramp block followed by a dwell block via ApplyNode. Equal minimum and maximum queue
        /// nothing.
        /// </summary>
        private void BuildSamples(int mode, int sampleCount, double minimum, double maximum, double target, int cycles)
        {
            if (minimum == maximum)
            {
                return;
            }
            List<double> list = new List<double>();
            if (this.baseline < target)
            {
                double step = 0.1 * (maximum - minimum);
                double value = AngleMath.ႷႭ(this.baseline + step, minimum, 1013, 919);
                // Example: start 30, step 10, target 55 queues 30, 40 and 50, then 55 itself.
                while (value < target)
                {
                    list.Add(value);
                    value += step;
                }
                list.Add(target);
            }
            else
            {
                double step = 0.1 * (maximum - minimum);
                double value = this.baseline - step;
                // Going down, the last value is target or minimum, whichever is higher. Example:
                // baseline 60, minimum 0, step 10, target 25 gives 50, 40, 30, then 25.
                while (value > Math.Max(target, minimum))
                {
                    list.Add(value);
                    value -= step;
                }
                list.Add(Math.Max(target, minimum));
            }
            foreach (double sample in list)
            {
                // The block stores the sample truncated to an integer, while baseline keeps the
                // untruncated last value.
                int sampleValue = (int)sample;
                this.pendingCount++;
                int nextIndex = this.AdvanceIndex(this.FrameIndex);
                while (nextIndex == this.PendingIndex && this.isForward && !this.isIdle && !AppPaths.ႤႭ())
                {
                    DispatcherPump.DoEvents();
                }
                if (!this.isForward || this.isIdle || nextIndex == this.PendingIndex)
                {
                    // A stop or full ring ends the ramp early and leaves baseline unchanged.
                    return;
                }
                AxisBuffer block = this.segments2[this.FrameIndex];
                block.ResetState();
                block.Profile = MoveKind.Ramp;
                block.Cycles = cycles;
                block.SampleCount = sampleCount;
                block.Offset = minimum;
                block.Scale = maximum;
                block.Ratio = sampleValue;
                block.Mode = mode;
                this.Velocity = 0.0;
                this.FrameIndex = nextIndex;
                this.ApplyNode(100.0, cycles);
            }
            // The list always has at least its final entry here.
            this.baseline = list[list.Count - 1];
        }

        private void RefreshAll()
        {
            this.ShiftHistory();
            this.ProcessWindow();
            this.ProcessSegments();
        }

        /// <summary>
        /// Walks the slots from FrameIndex to PendingIndex using ResolveIndex, including the slot
        /// at PendingIndex. A three-entry window keeps the newest visited block in history[0]. Each
        /// step relaxes the middle entry against the block visited just before it, so the first two
        /// steps return early on null entries.
        /// </summary>
        private void ShiftHistory()
        {
            int index = this.FrameIndex;
            AxisBuffer[] history = new AxisBuffer[3];
            while (index != this.PendingIndex)
            {
                index = this.ResolveIndex(index);
                history[2] = history[1];
                history[1] = history[0];
                history[0] = this.segments2[index];
                this.RelaxNode(history[0], history[1], history[2]);
            }
        }

        private void RelaxNode(AxisBuffer previous, AxisBuffer current, AxisBuffer next)
        {
            if (current == null)
            {
                return;
            }
            if (next == null)
            {
                return;
            }
            if (current.MeanSpeed == current.MinSpeed)
            {
                return;
            }
            // Lowers MeanSpeed so the block can still slow to the next block's MeanSpeed over its
            // own length at its acceleration. Otherwise MeanSpeed is restored to the MinSpeed
            // limit.
            if (!current.IsAborted && current.MinSpeed > next.MeanSpeed)
            {
                current.MeanSpeed = Polyline3D.Min(current.MinSpeed, this.ComputeRoot(-current.Progress, next.MeanSpeed, current.ElapsedTime), 634, 560);
            }
            else
            {
                current.MeanSpeed = current.MinSpeed;
            }
            current.IsComplete = true;
        }

        private void ClampNode(AxisBuffer previous, AxisBuffer current, AxisBuffer next)
        {
            if (previous == null)
            {
                return;
            }
            // Only raises a limit when the previous block starts slower than this one and can
            // actually speed up across its length.
            if (previous.IsAborted || previous.MeanSpeed >= current.MeanSpeed)
            {
                return;
            }
            double speed = Polyline3D.Min(current.MeanSpeed, this.ComputeRoot(-current.Progress, previous.MeanSpeed, previous.ElapsedTime), 523, 577);
            // IsComplete is set only when the clamp actually lowers the speed.
            if (current.MeanSpeed != speed)
            {
                current.MeanSpeed = speed;
                current.IsComplete = true;
            }
        }
    }
}
