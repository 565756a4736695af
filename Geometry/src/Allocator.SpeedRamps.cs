/*
 * Plans per-segment speed ramps over a ring of AxisBuffer entries, walked from PendingIndex up to
 * (not including) FrameIndex via AdvanceIndex. ProcessSegments pairs each buffer with its
 * successor and, when either is flagged IsComplete, has UpdateSegment recompute its accelerate,
 * cruise and decelerate split. ProcessWindow slides a three-entry window over the same ring for
 * ClampNode. UpdateSegment relies on the two kinematic helpers below.
 */
using System;
using System.Linq;

namespace Geometry
{
    public partial class Allocator
    {
        void ProcessWindow()
        {
            int index;
            // Sliding window: slot 2 is the newest entry, so the first two ClampNode calls see
            // nulls in the leading slots.
            AxisBuffer[] window = new AxisBuffer[3];

            index = PendingIndex;
            window[0] = null;
            window[1] = null;
            window[2] = null;

            while (index != FrameIndex)
            {
                // 数据入先进先出缓冲器
                window[0] = window[1];
                window[1] = window[2];
                window[2] = segments2[index];
                //计算出速度，给各点付值
                this.ClampNode(window[0], window[1], window[2]);
                //检测下一个
                index = this.AdvanceIndex(index);
            }
            // Shifts once more so the last entry is also handled as the middle one; with an empty
            // range all three arguments are null.
            this.ClampNode(window[1], window[2], null);

        }

        private void UpdateSegment(AxisBuffer segment, double startRatio, double endRatio)
        {
            int acceleration;
            int accelFrames;
            int decelFrames;
            int cruiseFrames;

            try
            {
                segment.AccelFrames = (int)ShapeBody.ComputeAngle((double)(segment.RemainingFrames * startRatio), 0x151, 0x131);

                segment.ConstantFrames = (int)ShapeBody.ComputeAngle((double)(segment.RemainingFrames * endRatio), 0x334, 0x354);

                // Acceleration from DecelFrames scaled by the ratio field and 60; it is negated
                // for the decelerating ramp.
                acceleration = (int)(segment.DecelFrames * ratio * 60d);

                accelFrames = (int)ShapeBody.ComputeAngle((double)this.ComputeAcceleration(segment.AccelFrames, segment.RemainingFrames, acceleration), 0x2d, 0x4d);

                decelFrames = (int)PririTra.Script.Layer.FloorValue(this.ComputeAcceleration(segment.RemainingFrames, segment.ConstantFrames, -acceleration), 0x3f6, 0x3cb);

                // What is left of LastIndex after both ramps is the cruise stretch.
                cruiseFrames = segment.LastIndex - accelFrames - decelFrames;
                if (cruiseFrames < 0)
                {
                    // Ramps overlap, so there is no cruise: accelerate to where the two ramps
                    // meet, then keep the result no greater than LastIndex.
                    accelFrames = (int)ShapeBody.ComputeAngle(this.ComputePeakOffset((double)segment.AccelFrames, (double)segment.ConstantFrames, (double)acceleration, (double)segment.LastIndex), 0x8c, 0xec);
                    accelFrames = ItemPickerView.MaxOf(accelFrames, 0, 0x1cd, 0x1c4);

                    accelFrames = Math.Min(accelFrames, segment.LastIndex);
                    cruiseFrames = 0;
                }
                segment.StepCount = accelFrames;
                segment.CurrentStep = accelFrames + cruiseFrames;
            }
            catch
            {
                // The exception is swallowed; fields assigned before the throw stay changed.
                FileLogger.Flush();
            }
        }

        private void ProcessSegments()
        {
            int index;
            AxisBuffer previous;
            AxisBuffer current;

            index = PendingIndex;
            previous = null;
            current = null;
            while (index != FrameIndex)
            {

                previous = current;
                // 逐个检查缓存器
                current = segments2[index];

                if (previous != null)
                    if (previous.IsComplete || current.IsComplete)
                    {
                        //重新计算线段上的所有速度值
                        this.UpdateSegment(previous, (previous.MeanSpeed / previous.PeakSpeed), (current.MeanSpeed / previous.PeakSpeed));
                        previous.IsComplete = false;
                    }

                // 检查下一个
                index = this.AdvanceIndex(index);
            }
            // Null here means the range was empty.
            if (current == null)
            {
                FileLogger.Flush();
            }
            else
            {
                // The last segment uses setpoint as its exit speed.
                this.UpdateSegment(current, (current.MeanSpeed / current.PeakSpeed), (setpoint / current.PeakSpeed));
                current.IsComplete = false;
            }

        }

        /// <summary>
        /// Distance to change speed at constant acceleration, (v1²−v0²)/2a: from 2 to 4 at a=3
        /// gives (16−4)/6 = 2.
        /// </summary>
        private double ComputeAcceleration(double startSpeed, double endSpeed, double acceleration)
        {
            return (endSpeed * endSpeed - startSpeed * startSpeed) / (2d * acceleration);
        }

        /// <summary>
        /// Position where the accelerating and decelerating ramps meet over the given distance:
        /// start 0, end 0, a=1, d=10 gives 20/4 = 5, the midpoint.
        /// </summary>
        private double ComputePeakOffset(double startSpeed, double endSpeed, double acceleration, double distance)
        {
            return (2d * acceleration * distance - startSpeed * startSpeed + endSpeed * endSpeed) / (4d * acceleration);

        }

        private void InitializeWindow()
        {
            currentPosition = CurrentState.AccelFrames;
            // DecelFrames plus half of it, so 1.5 times DecelFrames: 10 gives 15.
            currentSpeed = CurrentState.DecelFrames + (CurrentState.DecelFrames >> 1);
            halfWidth = totalWidth / 2;
            this.ClampPosition(currentPosition);
        }

        private void ClampPosition(int position)
        {
            if (position < maxValue)
                position = maxValue;
            // maxFrames is set to 60 whatever position is passed.
            maxFrames = 60;
        }
    }

}
