/*
 * Computes speed ramps for a ring of AxisState segments from StartIndex up to TargetIndex,
 * stepping indices with WrapNext. RunPass pairs each segment with its successor, whose
 * EntryVelocity sets the exit rate, while the last segment exits at Limit. SolveSegment turns
 * these rates into ramp step counts, switching to ComputeHeight when the ramps overlap.
 */
using System;
using PririTra.Script;

namespace Geometry
{
    public partial class BeamSolver
    {
        private void ProcessBatch()
        {
            int index = StartIndex;
            // The window starts empty, so the first two ClipNodes calls get null in the earlier
            // slots, and the call after the loop passes null as the next segment.
            AxisState[] triple = new AxisState[3];
            while (index != TargetIndex)
            {
                triple[0] = triple[1];
                triple[1] = triple[2];
                triple[2] = Segments[index];
                this.ClipNodes(triple[0], triple[1], triple[2]);
                index = this.WrapNext(index);
            }
            this.ClipNodes(triple[1], triple[2], null);
        }

        private void SolveSegment(AxisState segment, double startRatio, double endRatio)
        {
            try
            {
                segment.StartRate = (int)Polygon3D.Ⴅ(segment.Ⴍ * startRatio, 833, 887);
                segment.EndRate = (int)Polygon3D.Ⴅ(segment.Ⴍ * endRatio, 984, 1006);
                int acceleration = (int)(segment.AccelerationStepCount * Scale * 60d);
                int rampUp = (int)Polygon3D.Ⴅ(this.ComputeOffset(segment.StartRate, segment.Ⴍ, acceleration), 701, 651);
                // Negating acceleration makes ComputeOffset return the positive step count for
                // slowing from Ⴍ to EndRate.
                int rampDown = (int)SequenceCursor.Ⴃ(this.ComputeOffset(segment.Ⴍ, segment.EndRate, -acceleration), 129, 215);
                int plateau = segment.StepEventCount - rampUp - rampDown;
                // Both ramps need more steps than the segment has, so they meet where
                // ComputeHeight says and there is no plateau.
                if (plateau < 0)
                {
                    rampUp = (int)Polygon3D.Ⴅ(this.ComputeHeight((double)segment.StartRate, (double)segment.EndRate, (double)acceleration, (double)segment.StepEventCount), 711, 753);
                    rampUp = SphereMeshBuilder.Larger(rampUp, 0, 654, 655);
                    // Keeps rampUp within [0, StepEventCount] so Ⴃ and Ⴓ stay inside the segment.
                    rampUp = Math.Min(rampUp, segment.StepEventCount);
                    plateau = 0;
                }
                segment.Ⴃ = rampUp;
                segment.Ⴓ = rampUp + plateau;
            }
            catch
            {
                // Fields set before an exception stay set.
                Logger2.Ⴅ();
            }
        }

        private void RunPass()
        {
            int index = StartIndex;
            AxisState previous = null;
            AxisState current = null;
            while (index != TargetIndex)
            {
                previous = current;
                current = Segments[index];
                if (previous != null && (previous.RecalculateFlag || current.RecalculateFlag))
                {
                    // The exit ratio divides the next segment's EntryVelocity by this segment's
                    // NominalSpeed, so both ratios scale the same Ⴍ.
                    this.SolveSegment(previous, previous.EntryVelocity / previous.NominalSpeed, current.EntryVelocity / previous.NominalSpeed);
                    previous.RecalculateFlag = false;
                }
                index = this.WrapNext(index);
            }
            if (current != null)
            {
                this.SolveSegment(current, current.EntryVelocity / current.NominalSpeed, Limit / current.NominalSpeed);
                current.RecalculateFlag = false;
                return;
            }
            Logger2.Ⴅ();
        }

        private double ComputeOffset(double from, double to, double rate)
        {
            // Steps to go from one rate to another at a constant rate: from 100 to 200 at 1000
            // gives (40000 − 10000) / 2000 = 15.
            return (to * to - from * from) / (2d * rate);
        }

        private double ComputeHeight(double start, double end, double rate, double length)
        {
            // With start and end 0, rate 100 and length 10, this gives 2000 / 400 = 5, the
            // midpoint.
            return (2d * rate * length - start * start + end * end) / (4d * rate);
        }

        private void PrepareStep()
        {
            AnchorX = Pivot.StartRate;
            // 1.5 × AccelerationStepCount done with a shift, so 10 gives 15.
            Threshold = Pivot.AccelerationStepCount + (Pivot.AccelerationStepCount >> 1);
            // Integer division, so a TotalLength of 7 gives 3.
            MidIndex = TotalLength / 2;
            this.ClampToLimit(AnchorX);
        }

        private void ClampToLimit(int value)
        {
            FrameCount = 60;
        }
    }
}
