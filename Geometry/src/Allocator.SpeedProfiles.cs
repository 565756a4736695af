/*
 * Plans speed profiles over a circular buffer of AxisState entries, walking `pool` from
 * `lastIndex2` up to, but not including, `currentFrame`. RecalculateProfiles pairs each entry with
 * the next one, then has ComputeProfile split each entry's `LastError` steps into accelerate,
 * plateau and decelerate phases. RecalculateStages slides a three-entry window over the same range
 * for ResolveStage.
 */
using System;

namespace Geometry
{
    public partial class Allocator
    {
        private void RecalculateStages()
        {
            // The window starts as nulls, so with entries A and B the calls are (null,null,A),
            // (null,A,B), then (A,B,null) after the loop.
            int index = lastIndex2;

            AxisState[] stages = new AxisState[3];

            while (index != currentFrame)
            {
                stages[0] = stages[1];

                stages[1] = stages[2];

                stages[2] = pool[index];

                this.ResolveStage(stages[0], stages[1], stages[2]);

                index = this.NextIndex(index);
            }

            // If the range is empty, both slots are still null here.
            this.ResolveStage(stages[1], stages[2], null);
        }

        private void ComputeProfile(AxisState stage, double entryFactor, double exitFactor)
        {
            try
            {
                stage.StartTime = (int)AlternateItemSet.ApplyMathFunction(stage.Timeout * entryFactor, 30, 64);

                stage.StopTime = (int)AlternateItemSet.ApplyMathFunction(stage.Timeout * exitFactor, 194, 156);

                int acceleration = (int)(stage.PauseTime * maxSteps * 60.0);

                int accelerateSteps = (int)AlternateItemSet.ApplyMathFunction(this.AccelerationDistance(stage.StartTime, stage.Timeout, acceleration), 279, 329);

                int decelerateSteps = (int)ControlFocusHelper.Ceiling(this.AccelerationDistance(stage.Timeout, stage.StopTime, -acceleration), 290, 263);

                // Plateau steps are the steps left after the acceleration and deceleration ramps.
                int plateauSteps = stage.LastError - accelerateSteps - decelerateSteps;

                // A negative plateau means the ramps overlap, so the profile only accelerates up
                // to where the two ramps meet.
                if (plateauSteps < 0)
                {
                    accelerateSteps = (int)AlternateItemSet.ApplyMathFunction(this.IntersectionDistance(stage.StartTime, stage.StopTime, acceleration, stage.LastError), 362, 308);

                    accelerateSteps = ElementEventArgs.Maximum(accelerateSteps, 0, 193, 255);

                    accelerateSteps = Math.Min(accelerateSteps, stage.LastError);

                    plateauSteps = 0;
                }

                // Cycles ends the acceleration phase, and Retries is where deceleration begins.
                stage.Cycles = accelerateSteps;
                stage.Retries = accelerateSteps + plateauSteps;
            }
            catch
            {
                Logger.LogCaller();
            }
        }

        private void RecalculateProfiles()
        {
            int index = lastIndex2;
            AxisState previous = null;
            AxisState current = null;

            while (index != currentFrame)
            {
                previous = current;

                current = pool[index];

                // An entry is recomputed only when it or its successor is flagged. Clearing the
                // flag lets later passes skip it.
                if (previous != null && (previous.IsRunning || current.IsRunning))
                {
                    this.ComputeProfile(previous, previous.MaxValue / previous.MinValue, current.MaxValue / previous.MinValue);

                    previous.IsRunning = false;
                }

                index = this.NextIndex(index);
            }

            // No entries lie between the two indices.
            if (current == null)
            {
                Logger.LogCaller();

                return;
            }

            // The last entry's exit speed comes from `initialLevel` instead of a successor.
            this.ComputeProfile(current, current.MaxValue / current.MinValue, initialLevel / current.MinValue);

            current.IsRunning = false;
        }

        /// <summary>
        /// Distance to change speed, (v²−u²)/(2a). With u=100, v=200 and a=1000: 30000/2000 = 15.
        /// </summary>
        private double AccelerationDistance(double startSpeed, double endSpeed, double acceleration)
        {
            return (endSpeed * endSpeed - startSpeed * startSpeed) / (2.0 * acceleration);
        }

        private double IntersectionDistance(double startSpeed, double endSpeed, double acceleration, double distance)
        {
            // With u=v=100, a=1000 and d=20: 40000/4000 = 10, so the ramps meet halfway.
            return (2.0 * acceleration * distance - startSpeed * startSpeed + endSpeed * endSpeed) / (4.0 * acceleration);
        }

        private void InitializeSampling()
        {
            loopIndex = Source.StartTime;

            // Adds half of PauseTime, so 10 becomes 15.
            sampleCount = Source.PauseTime + (Source.PauseTime >> 1);

            shiftIndex = sampleRate / 2;

            this.ResetIterationCount(loopIndex);
        }

        private void ResetIterationCount(int level)
        {
            iterationCount = 60;
        }
    }
}
