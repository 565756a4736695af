/*
 * Splits one multi-axis move of state.TotalSteps lead-axis steps into phases and sends each chunk
 * to the devices in segments. The phases are an acceleration ramp that raises feed by rampFeed on
 * each pass, a single cruise chunk up to state.DecelStart, a deceleration ramp that lowers feed
 * toward a floor, and a final chunk for any steps still owed. Per-axis progress lives in done and
 * delta, and each axis is scaled from the lead axis by its ratio. After every chunk a device loop
 * builds absolute or relative targets and calls MoveTo, then updates the deltaTime and lastError
 * fields. deltaTime persists between calls and can lower the starting feed of the next move, and
 * every device is flushed at the end.
 */
using System;

namespace Geometry
{
public partial class BeamSolver
{
/// <summary>
/// Returns false only when the move has no steps; otherwise all phases run and every device is
/// flushed before it returns true.
/// </summary>
public bool Evaluate(AxisState state)
        {
            // activeSlot is recorded before the zero-step check, so it changes even when the call
            // returns false.
            activeSlot = state.Slot;
            // The early return also keeps the ratio division below from dividing by zero.
            if (state.TotalSteps == 0)
                return false;

            int leadAxis = 0;
            bool moved = false;
            int[] done = new int[axisCount];
            int[] delta = new int[axisCount];
            double[] ratio = new double[axisCount];

            // All four feeds are divided by 60 here, and lastError multiplies deltaTime by 60.0
            // again, so both sides use the same scale.
            double maxFeed = state.MaxFeed / 60.0;//max cutting feed
            double plungeFeed = state.PlungeFeed / 60.0;//plunge feed
            double rapidFeed = state.RapidFeed / 60.0;//rapid feed

            double rampFeed = state.RampFeed / 60.0;//ramp feed rate
            // Each axis gets its share of the lead axis. For Distances {400, 200} and TotalSteps
            // 400 the ratios are 1.0 and 0.5, so axis 0 leads. If several axes have ratio 1.0 the
            // last one wins, and if none does, axis 0 stays lead.
            for (int axis = 0; axis < axisCount; axis++)
            {
                ratio[axis] = state.Distances[axis] / (double)state.TotalSteps;
                if (ratio[axis] == 1.0)
                    leadAxis = axis;
            }

            double targetFeed = maxFeed;

            // The ramp starts from plungeFeed, or from rampFeed when plungeFeed is zero.
            double feed = plungeFeed;

            lastError = state.MaxFeed / (state.TotalSteps * state.Resolution);

            if (feed == 0)
                feed = rampFeed;

            // deltaTime holds the feed last sent in an earlier chunk or call, so a positive, lower
            // value becomes the starting feed and the new move continues from the slower speed.
            if (deltaTime > 0 && deltaTime < feed)
                feed = deltaTime;

            // When acceleration spans the whole move, the ramp climbs toward rapidFeed instead of
            // maxFeed.
            if (state.AccelSteps == state.TotalSteps)
                targetFeed = rapidFeed;

            // rampSteps counts rampFeed increments between start and target, and stepWidth spreads
            // AccelSteps over them. With a gap of 80, rampFeed 10 and AccelSteps 400, rampSteps is
            // 8 and each pass covers 50 lead-axis steps.
            double rampSteps = DrillToolpath2.Abs(targetFeed - feed, 200, 213) / rampFeed;
            double stepWidth = 0;
            if (rampSteps > 0)
                stepWidth = state.AccelSteps / rampSteps;

            // If the increments are too many for the acceleration steps, the increment count
            // itself is used as the chunk width.
            if (stepWidth < 1)
                stepWidth = DrillToolpath2.Abs(targetFeed - feed, 477, 448) / rampFeed;
            double sumSquares = 0;

            int largest = 0;
            // The ramp runs only when there are acceleration steps and one chunk is smaller than
            // all of them.
            if (state.AccelSteps > 0 && stepWidth < state.AccelSteps)
            {
                int[] limits = new int[axisCount];
                for (int axis = 0; axis < axisCount; axis++)
                {
                    if (state.Distances[axis] > 0)
                        delta[axis] = (int)DrawingEntry.Transform(stepWidth * ratio[axis], 160, 158);
                    else
                        delta[axis] = 0;

                    // limits caps each axis during acceleration, using the axis distance and
                    // AccelSteps.
                    limits[axis] = SegmentList.SmallerOf(state.Distances[axis], state.AccelSteps, 849, 826);
                }

                bool overrun = false;
                // Feed rises by rampFeed after each pass, so the loop ends once feed passes
                // targetFeed or an overrun cannot be resolved.
                for (; feed <= targetFeed; feed += rampFeed)
                {
                    // An overrun means at least one moving axis would pass its limit with another
                    // full delta.
                    for (int axis = 0; axis < axisCount; axis++)
                        if (state.Distances[axis] > 0 && done[axis] + delta[axis] > limits[axis])
                        {
                            overrun = true;
                            break;
                        }

                    if (overrun)
                    {
                        // On overrun the ramp sends only what is left of the acceleration region
                        // on the lead axis, and stops once less than one step remains.
                        double remaining = state.AccelSteps - done[leadAxis];
                        if (remaining < 1)
                            break;

                        for (int axis = 0; axis < axisCount; axis++)
                        {
                            if (state.Distances[axis] <= 0)
                                continue;
                            // The shortened delta is bounded by the steps still left on the axis,
                            // and overrun is cleared if any axis can still advance; if none can,
                            // the break below ends the ramp.
                            delta[axis] = (int)PolygonShape.ComputeAngleOrMin(DrawingEntry.Transform(remaining * ratio[axis], 241, 207)
                                , state.Distances[axis] - done[axis], 249, 226);
                            if (delta[axis] <= 0)
                                continue;
                            done[axis] += delta[axis];
                            overrun = false;
                        }
                    }
                    else
                    {
                        for (int axis = 0; axis < axisCount; axis++)
                            if (state.Distances[axis] > 0)
                                done[axis] += delta[axis];
                    }

                    if (overrun)
                        break;

                    int index = 0;
                    moved = false;
                    sumSquares = 0;
                    largest = 0;
                    // index runs across all devices in sequence, so steps, done and delta are
                    // indexed globally. targets is indexed per device with axis, and each device
                    // consumes as many entries as it has axes.
                    foreach (var device in segments)
                    {
                        // deviceLargest is per device, so a device whose axes have no movement in
                        // this chunk is not sent a MoveTo.
                        int deviceLargest = 0;
                        int[] targets = new int[device.GetAxisCount()];
                        for (int axis = 0; axis < device.GetAxisCount(); axis++, index++)
                        {
                            if (state.Distances[index] <= 0)
                                continue;
                            // Absolute devices get the position reached so far added to steps,
                            // while relative devices get only this chunk's delta, both signed by
                            // the axis direction.
                            if (device.IsAbsolute())
                                targets[axis] = (steps[index] + done[index]) * state.Directions[index];
                            else
                                targets[axis] = delta[index] * state.Directions[index];

                            // sumSquares collects each axis step weighted by the axis Scale and
                            // later feeds the lastError length.
                            sumSquares += delta[index] * delta[index] / axes[index].Scale;
                            deviceLargest = SphereMeshBuilder.Larger(deviceLargest, delta[index], 421, 420);
                        }

                        largest = Math.Max(largest, deviceLargest);
                        if (deviceLargest > 0)
                            moved |= device.MoveTo(leadAxis, targets, (int)feed);
                    }

                    // deltaTime and lastError change only when a device moved and the integer feed
                    // is positive and new. For deltaTime 5, root 50 and largest 40, lastError is 5
                    // * 60 * 50 / 40 = 375.
                    if (moved && (int)feed != deltaTime && (int)feed > 0)
                    {
                        deltaTime = (int)feed;
                        sumSquares = PririTra.Script.Numeric.Sqrt(sumSquares, 911, 1022);
                        lastError = deltaTime * 60.0 * sumSquares / largest;
                    }
                }
            }

            // Cruise runs only when acceleration ends before both the move end and the
            // deceleration start, and it sends the whole stretch as one chunk at the feed the ramp
            // left.
            if (state.AccelSteps < state.TotalSteps && state.AccelSteps < state.DecelStart)
            {
                // With DecelStart 300 and 100 lead steps done, cruise is 200, so an axis with
                // ratio 0.5 gets about 100 steps, clamped so done never passes its distance.
                double cruise = state.DecelStart - done[leadAxis];
                for (int axis = 0; axis < axisCount; axis++)
                {
                    if (state.Distances[axis] <= 0)
                        continue;
                    delta[axis] = (int)DrawingEntry.Transform(cruise * ratio[axis], 348, 354);
                    if (done[axis] + delta[axis] > state.Distances[axis])
                        delta[axis] = state.Distances[axis] - done[axis];
                    done[axis] += delta[axis];
                }

                int index = 0;
                sumSquares = 0;
                largest = 0;
                moved = false;
                // Here largest carries across devices instead of resetting per device, so once an
                // earlier device has a positive step, later devices are also sent MoveTo.
                foreach (var device in segments)
                {
                    int[] targets = new int[device.GetAxisCount()];
                    for (int axis = 0; axis < device.GetAxisCount(); axis++, index++)
                    {
                        if (state.Distances[index] <= 0)
                            continue;
                        if (device.IsAbsolute())
                            targets[axis] = (steps[index] + done[index]) * state.Directions[index];
                        else
                            targets[axis] = delta[index] * state.Directions[index];

                        sumSquares += delta[index] * delta[index] / axes[index].Scale;
                        largest = SphereMeshBuilder.Larger(largest, delta[index], 875, 874);
                    }

                    if (largest > 0)
                        moved |= device.MoveTo(leadAxis, targets, (int)feed);
                }

                if (moved && (int)feed != deltaTime && (int)feed > 0)
                {
                    deltaTime = (int)feed;
                    sumSquares = PririTra.Script.Numeric.Sqrt(sumSquares, 1012, 901);
                    lastError = deltaTime * 60.0 * sumSquares / largest;
                }
            }

            if (state.DecelStart < state.TotalSteps)
            {
                bool overrun = false;
                // A move that decelerates from its first step with no earlier feed starts
                // deceleration at maxFeed.
                if (state.DecelStart == 0 && deltaTime == 0)
                    feed = maxFeed;

                // Deceleration aims at the value from Interpolator.Max of rapidFeed and rampFeed,
                // and spreads the lead steps still owed over the increments between feed and that
                // floor.
                targetFeed = Interpolator.Max(rapidFeed, rampFeed, 833, 783);
                rampSteps = DrillToolpath2.Abs(feed - targetFeed, 16, 13) / rampFeed;//max ramp rate
                stepWidth = 0;

                if (rampSteps > 0)
                    stepWidth = (state.TotalSteps - done[leadAxis]) / rampSteps;
                if (stepWidth < 1)
                    stepWidth = DrillToolpath2.Abs(feed - targetFeed, 404, 393) / rampFeed;

                // When no chunk of at least one step fits, the ramp is skipped and feed falls back
                // to deltaTime.
                if (stepWidth >= 1)
                {
                    // Unlike acceleration, delta is set for every axis, but only axes with a
                    // positive distance add it to done.
                    for (int axis = 0; axis < axisCount; axis++)
                        delta[axis] = (int)DrawingEntry.Transform(stepWidth * ratio[axis], 761, 711);

                    for (; feed >= targetFeed; feed -= rampFeed)
                    {
                        for (int axis = 0; axis < axisCount; axis++)
                            if (state.Distances[axis] > 0 && done[axis] + delta[axis] > state.Distances[axis])
                            {
                                overrun = true;
                                break;
                            }

                        // On overrun each axis is sent exactly what it still owes, which ends the
                        // move unless every axis is already complete.
                        if (overrun)
                        {
                            for (int axis = 0; axis < axisCount; axis++)
                            {
                                if (state.Distances[axis] <= 0)
                                    continue;
                                delta[axis] = state.Distances[axis] - done[axis];
                                if (delta[axis] <= 0)
                                    continue;
                                done[axis] += delta[axis];
                                overrun = false;
                            }
                        }
                        else
                        {
                            for (int axis = 0; axis < axisCount; axis++)
                                if (state.Distances[axis] > 0)
                                    done[axis] += delta[axis];
                        }

                        if (overrun)
                            break;

                        int index = 0;
                        sumSquares = 0;
                        largest = 0;
                        moved = false;
                        foreach (var device in segments)
                        {
                            int[] targets = new int[device.GetAxisCount()];
                            for (int axis = 0; axis < device.GetAxisCount(); axis++, index++)
                            {
                                if (state.Distances[index] <= 0)
                                    continue;
                                if (device.IsAbsolute())
                                    targets[axis] = (steps[index] + done[index]) * state.Directions[index];
                                else
                                    targets[axis] = delta[index] * state.Directions[index];

                                sumSquares += delta[index] * delta[index] / axes[index].Scale;
                                largest = SphereMeshBuilder.Larger(largest, delta[index], 230, 231);
                            }

                            if (largest > 0)
                                moved |= device.MoveTo(leadAxis, targets, (int)feed);
                        }

                        if (moved && (int)feed != deltaTime && (int)feed > 0)
                        {
                            deltaTime = (int)feed;
                            sumSquares = PririTra.Script.Numeric.Sqrt(sumSquares, 444, 461);
                            lastError = deltaTime * 60.0 * sumSquares / largest;
                        }

                        // This keeps the last pass exactly at the floor. With feed 25, rampFeed 10
                        // and target 20, 15 would drop below 20, so feed becomes 30 and the
                        // decrement lands on 20.
                        if (feed > targetFeed && feed - rampFeed < targetFeed)
                            feed = targetFeed + rampFeed;
                    }

                    // The loop leaves feed one increment under the floor, so it is raised back
                    // before the final chunk.
                    if (feed < targetFeed)
                        feed = targetFeed;
                }
                else
                    feed = deltaTime;
            }

            // Rounding in the scaled deltas can leave an axis short of its distance, and this
            // check looks for such axes.
            bool unfinished = false;
            for (int axis = 0; axis < axisCount; axis++)
                if (done[axis] < state.Distances[axis])
                {
                    unfinished = true;
                    break;
                }

            if (unfinished)
            {
                // The final chunk steps feed down one increment only when the result stays at or
                // above rapidFeed.
                if (feed - rampFeed >= rapidFeed)
                    feed -= rampFeed;

                for (int axis = 0; axis < axisCount; axis++)
                {
                    if (state.Distances[axis] <= 0)
                        continue;
                    // Each moving axis is sent exactly its outstanding steps, so done equals
                    // Distances for every moving axis afterwards.
                    delta[axis] = state.Distances[axis] - done[axis];
                    done[axis] += delta[axis];
                }

                int index = 0;
                sumSquares = 0;
                largest = 0;
                moved = false;
                foreach (var device in segments)
                {
                    int[] targets = new int[device.GetAxisCount()];
                    for (int axis = 0; axis < device.GetAxisCount(); axis++, index++)
                    {
                        if (state.Distances[index] <= 0)
                            continue;
                        if (device.IsAbsolute())
                            targets[axis] = (steps[index] + done[index]) * state.Directions[index];
                        else
                            targets[axis] = delta[index] * state.Directions[index];

                        sumSquares += delta[index] * delta[index] / axes[index].Scale;
                        largest = SphereMeshBuilder.Larger(largest, delta[index], 815, 814);
                    }

                    if (largest > 0)
                        moved |= device.MoveTo(leadAxis, targets, (int)feed);
                }

                if (moved && (int)feed != deltaTime && (int)feed > 0)
                {
                    deltaTime = (int)feed;
                    sumSquares = Math.Sqrt(sumSquares);
                    lastError = deltaTime * 60.0 * sumSquares / largest;
                }
            }

            // Every device is flushed once after all phases, including when no MoveTo was issued
            // during this call.
            foreach (var device in segments)
                device.Flush();

            return true;
        }
}
}
