/*
 * Queues motion stages into a ring of pooled AxisState slots: moves from Solve, dwells, output
 * changes and stepped output ramps. Each path first waits while the slot after currentFrame equals
 * lastIndex2, then fills pool[currentFrame] and advances currentFrame. Solve carries per-axis
 * state in Entries (Steps, Margin, Layer, Threshold) and the previous move's MinValue in
 * bendEnergy, so each move is planned relative to the one queued before it. After a move is
 * queued, UpdateAll re-plans the queued stages. Dwell, output and ramp stages reset bendEnergy to
 * zero, so the next move's junction stays at initialLevel.
 */
using System;
using System.Collections.Generic;
namespace Geometry {
    public partial class Allocator {
        /// <summary>
        /// Queues one move to the given per-axis targets. The move is dropped when the planner is
        /// ending or idle, or when no axis moves a step. Exceptions are logged and
        /// the move is not queued.
        /// </summary>
        public void Solve(double[] targets, AxisProfile profile, int mode) {
            try {
                int[] targetSteps = new int[ValueCount];
                for (int axis = 0; axis < ValueCount; ++axis) {
                    // The targets array must hold at least ValueCount entries; a shorter one
                    // throws IndexOutOfRangeException, which the catch below logs.
                    targetSteps[axis] = (int)ControlFocusHelper.Round(targets[axis] * Entries[axis].Scale, 506, 478);
                }
                int next = NextIndex(currentFrame);
                // Nothing in this loop changes next, so it only ends when lastIndex2, PendingEnd,
                // isIdle or the shutdown state changes elsewhere.
                while ((next == lastIndex2) && PendingEnd && !isIdle && !AppPaths.IsShuttingDown()) {
                    Initializer.Idle();
                }
                // If the wait ended for any reason other than a freed slot, the move is dropped
                // without changing any state.
                if (PendingEnd && !isIdle && next != lastIndex2) {
                    AxisState stage = pool[currentFrame];
                    stage.ResetState();
                    stage.Profile = profile;
                    stage.Mode = mode;
                    int[] deltas = new int[ValueCount];
                    for (int axis = 0; axis < ValueCount; ++axis) {
                        stage.Velocities[axis] = Entries[axis].Margin;
                        stage.Accelerations[axis] = targets[axis];
                        stage.Directions[axis] = targetSteps[axis];
                        // Entries[axis].Steps holds the step position after the last queued move
                        // (updated below), so with Steps 150 and targetSteps 200 the delta is 50.
                        deltas[axis] = targetSteps[axis] - Entries[axis].Steps;
                        stage.Steps[axis] = StateTracker.AbsOrSign(deltas[axis], 367, 332);
                        stage.Speeds[axis] = StateTracker.AbsOrSign(deltas[axis], 736, 706);
                        stage.LastError = ElementEventArgs.Maximum(stage.LastError, stage.Speeds[axis], 945, 911);
                    }
                    // With a zero LastError, currentFrame, Entries and bendEnergy stay unchanged,
                    // so the next call reuses this slot.
                    if (stage.LastError != 0) {
                        stage.Deviation = 0.0;
                        double[] unit = new double[ValueCount];
                        for (int axis = 0; axis < ValueCount; ++axis) {
                            // Deltas are converted back to units per axis: 300 and 400 steps at
                            // Scale 100 give 3 and 4, so Deviation sums to 25 before the helper
                            // call.
                            unit[axis] = deltas[axis] / Entries[axis].Scale;
                            stage.Deviation += unit[axis] * unit[axis];
                        }
                        stage.Deviation = ScriptPlotter.CosOrSqrt(stage.Deviation, 824, 853);
                        double inverse = 1.0 / stage.Deviation;
                        if (profile == AxisProfile.Rapid) {
                            currentValue = double.MaxValue;
                        } else {
                            // For non-rapid moves the starting value is MinX scaled by growthRate,
                            // e.g. MinX 50 and growthRate 0.2 give 60.
                            currentValue = MinX + MinX * growthRate;
                        }
                        for (int axis = 0; axis < ValueCount; ++axis) {
                            if (stage.Speeds[axis] != 0) {
                                // ratio is this axis's share of LastError; a Rapid move always
                                // passes its first moving axis through the helper because
                                // currentValue is still MaxValue.
                                double ratio = stage.Speeds[axis] / (double)stage.LastError;
                                double speed = ratio * currentValue;
                                if (currentValue == double.MaxValue) {
                                    currentValue = PanelExtensions.Atan2OrMin(currentValue, Entries[axis].BaseZoom / ratio, 199, 203);
                                } else if (speed > Entries[axis].BaseZoom) {
                                    currentValue = PanelExtensions.Atan2OrMin(currentValue, Entries[axis].BaseZoom / ratio, 199, 203);
                                }
                            }
                        }
                        double factor = 0.0;
                        // SkipSection selects 1 / currentValue as factor instead of currentValue
                        // divided by Deviation; MinValue and Timeout both depend on this choice.
                        if (SkipSection) {
                            factor = 1.0 / currentValue;
                        } else {
                            factor = currentValue * inverse;
                        }
                        stage.Gain = inverse;
                        stage.MinValue = stage.Deviation * factor;
                        stage.Timeout = (int)AlternateItemSet.ApplyMathFunction(stage.LastError * factor, 570, 612);
                        // Ratio starts at MaxValue and stays there if no axis has a positive
                        // Speeds entry.
                        stage.Ratio = double.MaxValue;
                        for (int axis = 0; axis < ValueCount; ++axis) {
                            if (stage.Speeds[axis] > 0) {
                                stage.Ratio = PanelExtensions.Atan2OrMin(stage.Ratio, Entries[axis].MaxSize, 978, 990);
                            }
                        }
                        stage.PauseTime = (int)AlternateItemSet.ApplyMathFunction(stage.LastError * inverse * stage.Ratio / (60 * maxSteps), 574, 608);
                        for (int axis = 0; axis < ValueCount; ++axis) {
                            stage.Positions[axis] = unit[axis] * inverse;
                        }
                        double junction = initialLevel;
                        // A junction value is derived only when earlier stages are queued and the
                        // previous move left a positive bendEnergy; otherwise initialLevel is
                        // kept.
                        if ((currentFrame != lastIndex2) && (bendEnergy > 0.0)) {
                            double cosine = 0.0;
                            for (int axis = 0; axis < ValueCount; ++axis) {
                                // cosine is the negated dot product of the previous Positions and
                                // the current ones, so identical vectors give a negative sum and
                                // opposite vectors a positive one.
                                cosine -= (Entries[axis].Threshold * stage.Positions[axis]);
                            }
                            // At 0.95 or above initialLevel is kept; at -0.95 or below only
                            // bendEnergy and MinValue feed the helper; in between, the sine term
                            // adds a second limit.
                            if (cosine < 0.95) {
                                junction = PanelExtensions.Atan2OrMin(bendEnergy, stage.MinValue, 169, 165);
                                if (cosine > (-0.95)) {
                                    double sine = ScriptPlotter.CosOrSqrt((0.5 * (1.0 - cosine)), 789, 888);
                                    junction = PanelExtensions.Atan2OrMin(junction, ScriptPlotter.CosOrSqrt(stage.Ratio * scale2 * sine / (1.0 - sine), 750, 643), 387, 399);
                                }
                            }
                        }
                        stage.Average = junction;
                        // Passes initialLevel squared plus 2 · Ratio · Deviation to the helper,
                        // e.g. 0, 100 and 2 give 400.
                        double allowable = SolveQuadratic(-stage.Ratio, initialLevel, stage.Deviation);
                        stage.MaxValue = PanelExtensions.Atan2OrMin(junction, allowable, 782, 770);
                        // IsPaused records whether MinValue is within allowable; MarkStage and
                        // ResolveStage use it when adjusting MaxValue.
                        if (stage.MinValue <= allowable) {
                            stage.IsPaused = true;
                        } else {
                            stage.IsPaused = false;
                        }
                        stage.IsRunning = true;
                        for (int axis = 0; axis < ValueCount; ++axis) {
                            Entries[axis].Threshold = stage.Positions[axis];
                        }
                        // bendEnergy keeps this move's MinValue for the junction step of the next
                        // Solve call.
                        bendEnergy = stage.MinValue;
                        currentFrame = next;
                        for (int axis = 0; axis < ValueCount; ++axis) {
                            Entries[axis].Margin = targets[axis];
                            Entries[axis].Steps += deltas[axis];
                            Entries[axis].Layer = stage.Steps[axis];
                        }
                        // UpdateAll runs after currentFrame has advanced, so ShiftStages starts
                        // its walk from this new stage.
                        UpdateAll();
                        pendingCount2++;
                    }
                }
            } catch (Exception ex) {
                Logger.Error(new object[] { ex.Message });
                Logger.Debug(ex.StackTrace);
            }
        }
        /// <summary>
        /// Passes v² − 2·a·d to the helper; callers pass a negated Ratio, so 10, -5 and 4 give 100
        /// + 40 = 140.
        /// </summary>
        double SolveQuadratic(double acceleration, double targetVelocity, double distance) {
            return (ScriptPlotter.CosOrSqrt((targetVelocity * targetVelocity) - (2d * acceleration * distance), 711, 682));
        }
        /// <summary>
        /// pendingCount2 is incremented before the wait, so it grows even when the dwell is
        /// dropped; the dwell length is stored in Threshold.
        /// </summary>
        void SelectStage(double dwell, int mode) {
            pendingCount2++;
            int next = NextIndex(currentFrame);
            while ((next == lastIndex2) && PendingEnd && !isIdle && !AppPaths.IsShuttingDown()) {
                Initializer.Idle();
            }
            if (PendingEnd && !isIdle && next != lastIndex2) {
                AxisState stage = pool[currentFrame];
                stage.ResetState();
                stage.Profile = AxisProfile.Dwell;
                stage.Mode = mode;
                stage.Threshold = dwell;
                bendEnergy = 0d;
                currentFrame = next;
            }
        }
        /// <summary>
        /// Queues an Output stage that stores priority, sequence and revision; like SelectStage, it
        /// counts the request before waiting.
        /// </summary>
        void ApplyStage(int priority, int sequence, int revision, int mode) {
            pendingCount2++;
            int next = NextIndex(currentFrame);
            while ((next == lastIndex2) && PendingEnd && !isIdle && !AppPaths.IsShuttingDown()) {
                Initializer.Idle();
            }
            if (PendingEnd && !isIdle && next != lastIndex2) {
                AxisState stage = pool[currentFrame];
                stage.ResetState();
                stage.Profile = AxisProfile.Output;
                stage.Mode = mode;
                stage.Sequence = sequence;
                stage.Revision = revision;
                stage.Priority = priority;
                bendEnergy = 0d;
                currentFrame = next;
            }
        }
        /// <summary>
        /// Splits a change of the output level into about ten steps of (maximum − minimum) / 10,
        /// each followed by a dwell of 100. The upward branch ends at target and the downward
        /// branch ends at target, or at minimum when target is below it.
        /// </summary>
        void GenerateSamples(int priority, int sequence, double minimum, double maximum, double target, int mode) {
            // Without this guard the step would be zero and the upward loop would never end while
            // start is below target.
            if (minimum == maximum)
                return;
            List<double> points = new List<double>();
            double step = 0;
            double start = 0;
            double value = 0;
            double downStep = 0;
            double downValue = 0;

            // (forward) add (up to) 10 equidistant points
            if (this.threshold < target) {
                step = 0.1 * (maximum - minimum);
                start = Interpolator.Max(this.threshold + step, minimum, 428, 418);
                for (value = start; value < target; value += step)
                    points.Add(value);
                points.Add(target);
            }
            else {
                downStep = 0.1 * (maximum - minimum);
                downValue = this.threshold - downStep;

                // Example: threshold 80, range 0–100, target 45 give downStep 10 and points 70,
                // 60, 50, then 45.
                for (; downValue > Math.Max(target, minimum); downValue -= downStep) // (backward) add (up to) 10 equidistant points
                    points.Add(downValue);
                points.Add(Math.Max(target, minimum));
            }
            // Each double is converted to int by truncation toward zero, so 45.5 is stored in
            // Tolerance as 45.
            foreach (int level in points) {
                pendingCount2++;
                int next = NextIndex(currentFrame);
                while ((next == lastIndex2) && PendingEnd && !isIdle && !AppPaths.IsShuttingDown()) {
                    Initializer.Idle();
                }
                // Unlike the other paths, a failed wait returns at once, so the remaining points
                // are skipped and threshold keeps its old value.
                if (!PendingEnd || isIdle || next == lastIndex2) {
                    return;
                }
                AxisState stage = pool[currentFrame];
                stage.ResetState();
                stage.Profile = AxisProfile.Ramp;
                stage.Mode = mode;
                stage.Sequence = sequence;
                stage.Scale = minimum;
                stage.Offset = maximum;
                stage.Tolerance = level;
                stage.Priority = priority;
                bendEnergy = 0d;
                currentFrame = next;
                // Each point adds a ramp stage and a dwell of 100, so pendingCount2 grows by two
                // per point.
                SelectStage(100d, mode);
            }
            // The last point becomes the starting level for the next call, so a later ramp steps
            // from where this one ended.
            this.threshold = points[points.Count - 1];
        }
        void UpdateAll() {
            // Reverse pass from the newest stage back to the oldest queued one, then a forward
            // pass, then recalculation of the profiles of stages marked IsRunning.
            ShiftStages();
            RecalculateStages();
            RecalculateProfiles();
        }
        /// <summary>
        /// The three-slot window shifts each step, so MarkStage gets the older stage, the current
        /// one and the newer one. The newest stage only ever acts as next, and the stage at
        /// lastIndex2 only ever acts as previous.
        /// </summary>
        void ShiftStages() {
            int index = currentFrame;
            AxisState[] stages = new AxisState[3];
            while (index != lastIndex2) {
                index = PreviousIndex(index);
                stages[2] = stages[1];
                stages[1] = stages[0];
                stages[0] = pool[index]; MarkStage(stages[0], stages[1], stages[2]);
            }
        }
        void MarkStage(AxisState previous, AxisState current, AxisState next) {
            if (current == null)
                return;
            if (next == null)
                return;
            // A stage already at its junction value Average needs no change and is not flagged.
            if (current.MaxValue == current.Average)
                return;

            // A stage that is not paused and whose Average exceeds next.MaxValue is limited by the
            // value reachable from next.MaxValue over its own Deviation; otherwise it is raised to
            // Average.
            if (current.IsPaused == false && current.Average > next.MaxValue) {
                current.MaxValue = PanelExtensions.Atan2OrMin(current.Average, SolveQuadratic(-current.Ratio, next.MaxValue, current.Deviation), 419, 431);
            } else
                current.MaxValue = current.Average;
            current.IsRunning = true;
            return;
        }
        /// <summary>
        /// Limits current.MaxValue by the value reachable from previous.MaxValue over
        /// previous.Deviation. Nothing changes when previous is missing or paused, or when
        /// previous.MaxValue is already at least current.MaxValue. IsRunning is set only when the
        /// value actually changes.
        /// </summary>
        void ResolveStage(AxisState previous, AxisState current, AxisState next) {
            if (previous == null)
                return;
            if (previous.IsPaused)
                return;
            if (previous.MaxValue >= current.MaxValue)
                return;
            double entry = PanelExtensions.Atan2OrMin(current.MaxValue, SolveQuadratic(-current.Ratio, previous.MaxValue, previous.Deviation), 540, 528);
            if (current.MaxValue == entry)
                return;
            current.MaxValue = entry;
            current.IsRunning = true;
            return;
        }
    }
}
