/*
 * Allocate splits a total count (LastError) into per-axis step counts in proportion to
 * state.Speeds and sends them to the motion devices in up to four stages. The stages are a ramp up
 * that raises speed by pause each step, one constant block up to Retries, a ramp down that lowers
 * speed toward a limit, and a final step that fills whatever each axis still lacks. The current
 * and delta arrays carry progress through all stages. Each stage hands them to Dispatch, which
 * walks Commands and uses BuildTargets to turn consecutive entries into device targets.
 * UpdateEnergy keeps the accumulator and energy fields, which persist between calls and lower the
 * next call's starting speed; devices are flushed only after every stage has run.
 */
using System;

namespace Geometry
{
    /// <summary>
    /// Distributes axis motion over the motion devices.
    /// </summary>
    public partial class Allocator
    {
        /// <summary>
        /// Allocates the axis motion described by the state and sends it to the motion devices.
        /// </summary>
        /// <param name="state">Contains the input data of the allocation.</param>
        /// <returns>Returns false if the state holds no total count, true otherwise.</returns>
        public bool Allocate(AxisState state)
        {
            // setup
            this.EntryIndex = state.Mode;
            // Returning here keeps the ratio loop from dividing by a zero LastError; EntryIndex
            // has already been set from Mode even on this early return.
            if (state.LastError == 0)
            {
                return false;
            }

            // The anchor axis is the one whose speed equals the total; its current count measures
            // progress against Cycles, Retries and LastError, and it stays 0 if no axis matches.
            int anchorIndex = 0;
            bool moved = false;
            // current holds the cumulative steps of each axis across all stages, and delta holds
            // the increment of the latest step; both follow the index order of state.Speeds.
            int[] current = new int[ValueCount];

            int[] delta = new int[ValueCount];
            double[] ratios = new double[ValueCount];

            // convert values to seconds
            double timeout = state.Timeout / 60d;
            double start = state.StartTime / 60d;
            double stop = state.StopTime / 60d;
            double pause = state.PauseTime / 60d;

            // ratio of every value to the total count
            for (int i = 0; i < ValueCount; i++)
            {
                // For example, Speeds {200, 50} with LastError 200 give ratios 1.0 and 0.25, so
                // axis 0 becomes the anchor; if several axes equal the total, the last one wins.
                ratios[i] = state.Speeds[i] / (double)state.LastError;
                if (ratios[i] == 1d)
                {
                    anchorIndex = i;
                }
            }

            // initial speed guess
            double limit = timeout;
            double speed = start;
            energy = state.Timeout / (state.LastError * state.Gain);
            if (speed == 0d)
            {
                speed = pause;
            }
            if (accumulator > 0d && accumulator < speed)
            {
                speed = accumulator;
            }
            if (state.Cycles == state.LastError)
            {
                limit = stop;
            }

            // span is the helper's result for limit - speed divided by pause; factor then spreads
            // Cycles over those speed steps, so a span of 3 with Cycles 90 gives 30 anchor steps
            // per increment.
            double span = MeshBuilder.AbsoluteValue(limit - speed, 655, 661) / pause;
            double factor = 0d;
            if (span > 0d)
            {
                factor = state.Cycles / span;
            }
            if (factor < 1d)
            {
                factor = MeshBuilder.AbsoluteValue(limit - speed, 620, 630) / pause;
            }

            double load = 0d;
            int peak = 0;

            // ramp up
            if (state.Cycles > 0 && factor < state.Cycles)
            {
                int[] caps = new int[ValueCount];
                for (int i = 0; i < ValueCount; i++)
                {
                    if (state.Speeds[i] > 0)
                    {
                        // Axes without speed get a zero delta, so they never move during the ramp.
                        delta[i] = (int)ControlFocusHelper.Quantize(factor * ratios[i], 143, 171);
                    }
                    else
                    {
                        delta[i] = 0;
                    }
                    caps[i] = RecordListParser.Smallest(state.Speeds[i], state.Cycles, 658, 756);
                }

                // Each pass adds one delta, dispatches at the present speed and only then raises
                // speed by pause; the loop ends past the limit or when no axis can take more
                // steps.
                while (speed <= limit)
                {
                    bool exceeded = false;
                    for (int i = 0; i < ValueCount; i++)
                    {
                        // The cap test happens before adding, so no axis passes its cap.
                        if (state.Speeds[i] > 0 && current[i] + delta[i] > caps[i])
                        {
                            exceeded = true;
                            break;
                        }
                    }

                    if (exceeded)
                    {
                        // On a cap hit, the anchor steps still missing up to Cycles are spread by
                        // ratio; fewer than one means the ramp target is reached.
                        double rest = state.Cycles - current[anchorIndex];
                        if (rest < 1d)
                        {
                            break;
                        }
                        for (int i = 0; i < ValueCount; i++)
                        {
                            if (state.Speeds[i] <= 0)
                            {
                                continue;
                            }
                            delta[i] = (int)PanelExtensions.Atan2OrMin(ControlFocusHelper.Quantize(rest * ratios[i], 607, 635), state.Speeds[i] - current[i], 692, 696);
                            if (delta[i] > 0)
                            {
                                current[i] += delta[i];
                                // exceeded is cleared as soon as any axis takes a positive step;
                                // if none does, the loop ends without dispatching.
                                exceeded = false;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < ValueCount; i++)
                        {
                            if (state.Speeds[i] > 0)
                            {
                                current[i] += delta[i];
                            }
                        }
                    }

                    if (exceeded)
                    {
                        break;
                    }

                    moved = this.Dispatch(state, anchorIndex, current, delta, speed, true, out load, out peak);
                    this.UpdateEnergy(moved, speed, load, peak);
                    speed += pause;
                }
            }

            // constant part
            if (state.Cycles < state.LastError && state.Cycles < state.Retries)
            {
                double rest = state.Retries - current[anchorIndex];
                for (int i = 0; i < ValueCount; i++)
                {
                    if (state.Speeds[i] <= 0)
                    {
                        continue;
                    }
                    delta[i] = (int)ControlFocusHelper.Quantize(rest * ratios[i], 373, 337);
                    // The clamp keeps current at or below each axis total.
                    if (current[i] + delta[i] > state.Speeds[i])
                    {
                        delta[i] = state.Speeds[i] - current[i];
                    }
                    current[i] += delta[i];
                }

                moved = this.Dispatch(state, anchorIndex, current, delta, speed, false, out load, out peak);
                this.UpdateEnergy(moved, speed, load, peak);
            }

            // ramp down
            if (state.Retries < state.LastError)
            {
                bool overflow = false;
                // With nothing sent yet and no stored speed, the ramp down starts from timeout.
                if (state.Retries == 0 && accumulator == 0d)
                {
                    speed = timeout;
                }

                limit = Interpolator.Combine(stop, pause, 514, 524);
                span = MeshBuilder.AbsoluteValue(speed - limit, 97, 123) / pause;
                factor = 0d;
                if (span > 0d)
                {
                    // The ramp down spreads the anchor steps still missing from the total,
                    // mirroring the ramp-up calculation.
                    factor = (state.LastError - current[anchorIndex]) / span;
                }
                if (factor < 1d)
                {
                    factor = MeshBuilder.AbsoluteValue(speed - limit, 266, 272) / pause;
                }

                // When no whole step fits per increment, the ramp is skipped and speed falls back
                // to the stored accumulator.
                if (factor >= 1d)
                {
                    for (int i = 0; i < ValueCount; i++)
                    {
                        delta[i] = (int)ControlFocusHelper.Quantize(factor * ratios[i], 183, 147);
                    }

                    while (speed >= limit)
                    {
                        for (int i = 0; i < ValueCount; i++)
                        {
                            // An overflow means the next delta would pass an axis total; each axis
                            // then takes exactly its remainder, and the loop stops once nothing
                            // remains.
                            if (state.Speeds[i] > 0 && current[i] + delta[i] > state.Speeds[i])
                            {
                                overflow = true;
                                break;
                            }
                        }

                        if (overflow)
                        {
                            for (int i = 0; i < ValueCount; i++)
                            {
                                if (state.Speeds[i] <= 0)
                                {
                                    continue;
                                }
                                delta[i] = state.Speeds[i] - current[i];
                                if (delta[i] > 0)
                                {
                                    current[i] += delta[i];
                                    overflow = false;
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < ValueCount; i++)
                            {
                                if (state.Speeds[i] > 0)
                                {
                                    current[i] += delta[i];
                                }
                            }
                        }

                        if (overflow)
                        {
                            break;
                        }

                        moved = this.Dispatch(state, anchorIndex, current, delta, speed, false, out load, out peak);
                        this.UpdateEnergy(moved, speed, load, peak);

                        // This lands the last step exactly on the limit: with limit 5, pause 2 and
                        // speed 6, speed becomes 7 and then 5.
                        if (speed > limit && speed - pause < limit)
                        {
                            speed = limit + pause;
                        }
                        speed -= pause;
                    }

                    if (speed < limit)
                    {
                        speed = limit;
                    }
                }
                else
                {
                    speed = accumulator;
                }
            }

            // remaining part
            bool unfinished = false;
            // Axes with zero or negative speed never count as unfinished, because their current
            // stays at 0.
            for (int i = 0; i < ValueCount; i++)
            {
                if (current[i] < state.Speeds[i])
                {
                    unfinished = true;
                    break;
                }
            }

            if (unfinished)
            {
                // The final step is sent one pause slower if that stays at or above stop.
                if (speed - pause >= stop)
                {
                    speed -= pause;
                }

                for (int i = 0; i < ValueCount; i++)
                {
                    if (state.Speeds[i] <= 0)
                    {
                        continue;
                    }
                    // After this loop every axis with positive speed has current equal to its
                    // total.
                    delta[i] = state.Speeds[i] - current[i];
                    current[i] += delta[i];
                }

                int index = 0;
                load = 0d;
                peak = 0;
                moved = false;
                // This matches Dispatch without the per-device reset: peak carries over from
                // device to device, so after the first device with steps every later device is
                // also sent a move.
                foreach (MotionDeviceBase device in Commands)
                {
                    int[] targets = this.BuildTargets(device, state, current, delta, ref index, ref load, ref peak);
                    if (peak > 0)
                    {
                        moved |= device.MoveAxes(anchorIndex, targets, (int)speed);
                    }
                }
                // A move is only sent when peak is positive, so moved being true keeps the
                // division by peak safe; the rule matches UpdateEnergy except that load is reduced
                // with Math.Sqrt.
                if (moved && (int)speed != accumulator && (int)speed > 0)
                {
                    accumulator = (int)speed;
                    load = Math.Sqrt(load);
                    energy = accumulator * 60d * load / peak;
                }
            }

            // flush devices
            foreach (MotionDeviceBase device in Commands)
            {
                device.FlushDevice();
            }
            return true;
        }

        /// <summary>
        /// Sends the current step to every motion device.
        /// </summary>
        private bool Dispatch(AxisState state, int anchorIndex, int[] current, int[] delta, double speed, bool resetPerDevice, out double load, out int peak)
        {
            bool moved = false;
            // index runs through all devices in the order of Commands, so each device reads the
            // next run of entries in the per-axis arrays, and the device order must match that
            // entry order.
            int index = 0;
            load = 0d;
            peak = 0;
            foreach (MotionDeviceBase device in Commands)
            {
                // During ramp up each device's own peak starts from zero, so only a device whose
                // axes take steps is sent a move; in the other stages it starts from the peak so
                // far. For the energy estimate, load is summed over all devices and peak is the
                // largest step of any device.
                int devicePeak = peak;
                if (resetPerDevice)
                {
                    devicePeak = 0;
                }
                int[] targets = this.BuildTargets(device, state, current, delta, ref index, ref load, ref devicePeak);
                // peak is returned as the largest device peak, whether or not it was reset for
                // each device.
                peak = Math.Max(peak, devicePeak);
                if (devicePeak > 0)
                {
                    moved |= device.MoveAxes(anchorIndex, targets, (int)speed);
                }
            }
            return moved;
        }

        /// <summary>
        /// Builds the axis targets of a device and sums up load and peak.
        /// </summary>
        private int[] BuildTargets(MotionDeviceBase device, AxisState state, int[] current, int[] delta, ref int index, ref double load, ref int peak)
        {
            // The array is sized by the device's axis count, and the loop runs over the device's
            // own axes.
            int[] targets = new int[device.GetAxisCount()];
            // A skipped axis still advances index, because the loop increment runs on continue,
            // which keeps device axes aligned with their entries.
            for (int axis = 0; axis < device.GetAxisCount(); axis++, index++)
            {
                if (state.Speeds[index] <= 0)
                {
                    continue;
                }
                if (device.UsesAbsolutePositioning())
                {
                    // For example, an absolute device with sortedIndices 10, current 30 and Steps
                    // 4 gets 160, while a relative device with delta 5 gets 20.
                    targets[axis] = (sortedIndices[index] + current[index]) * state.Steps[index];
                }
                else
                {
                    targets[axis] = delta[index] * state.Steps[index];
                }
                // Load sums the squared step of every moving axis divided by its entry's squared scale;
                // UpdateEnergy reduces it before dividing by peak.
                load += delta[index] * delta[index] / Entries[index].ScaleSquared;
                peak = ElementEventArgs.Maximum(peak, delta[index], 751, 721);
            }
            return targets;
        }

        /// <summary>
        /// Stores the speed and energy of the last move when the speed changed.
        /// </summary>
        private void UpdateEnergy(bool moved, double speed, double load, int peak)
        {
            // Nothing is stored unless a move was sent, the truncated speed differs from the
            // stored one and is positive; moved being true also means peak is positive.
            if (!moved || (int)speed == accumulator || (int)speed <= 0)
            {
                return;
            }
            accumulator = (int)speed;
            load = ScriptPlotter.CosOrSqrt(load, 363, 262);
            // Multiplying by 60 undoes the division by 60 in Allocate; for example, speed 12.7
            // stores 12, and a reduced load of 4 with peak 2 gives 12 * 60 * 4 / 2 = 1440.
            energy = accumulator * 60d * load / peak;
        }
    }
}
