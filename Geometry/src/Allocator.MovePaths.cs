/*
 * Turns target coordinates into motion commands that are either queued or streamed one step at a
 * time. The path builders pick the route. When isBatching is set, moves go to EnqueueMove.
 * Otherwise, when isClosed is set, the line or arc is resampled from the per-column Threshold
 * values and each step goes to Advance. SampleSegments refreshes those Threshold values from
 * device readings, so every path starts from the last sample. Restart, ResetPlayback and
 * ResetState manage the playback flags, the command queue and the frame counters.
 */
using System;
using System.Linq;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Allocator
    {
        /// <summary>
        /// Forces isActive2 on for the whole wait. Sends a -1 step through RefreshEnd when isDone
        /// is already set, or through UpdateStep when it is not, then waits for isDone to flip.
        /// </summary>
        public void Restart()
        {
            // The previous value is kept so the flag goes back to whatever it was once either wait
            // loop ends.
            bool wasActive = isActive2;
            isActive2 = true;
            if (isDone)
            {
                this.RefreshEnd(-1);
                // Busy-waits with ControlHelpers.Initialize until isDone changes, isForward drops
                // or the run is cancelled, so it returns early once playback is no longer going
                // forward.
                while (isDone && isForward && !RunGuard.IsCancelled())
                {
                    ControlHelpers.Initialize();
                }
            }
            else
            {
                this.UpdateStep(-1);
                // Mirrors the loop above: spins until isDone becomes true, with the same early
                // exits on isForward or cancellation.
                while (!isDone && isForward && !RunGuard.IsCancelled())
                {
                    ControlHelpers.Initialize();
                }
            }
            isActive2 = wasActive;
        }
        /// <summary>
        /// Acts only outside batching mode, where it forwards endIndex, rangeStart, segments and
        /// the index to Propagate. In batching mode nothing happens.
        /// </summary>
        private void UpdateStep(int index, bool force = false)
        {
            if (!isBatching)
            {
                this.Propagate(endIndex, rangeStart, segments, index);
                return;
            }
        }
        /// <summary>
        /// Outside batching mode, the third argument to Propagate is 0 when lastState is 1 and 1
        /// otherwise. For example, lastState 1 gives 0, and lastState 0 or 2 gives 1.
        /// </summary>
        private void RefreshEnd(int index, bool force = false)
        {
            if (!isBatching)
            {
                if (lastState == 1)
                {
                    this.Propagate(endIndex, rangeStart, 0, index);
                    return;
                }
                this.Propagate(endIndex, rangeStart, 1, index);
                return;
            }
        }
        /// <summary>
        /// Repeats the clear of the command queue and both indices while hasOffset or isAligned is
        /// set. The loop ends early once the difference of two GetRandomSeed results reaches 2000.
        /// </summary>
        private void ResetPlayback()
        {
            int start = PathShape.GetRandomSeed(992, 1015);
            while (hasOffset || isAligned)
            {
                if (PathShape.GetRandomSeed(265, 286) - start >= 2000)
                {
                    break;
                }
                commandQueue.Clear();
                FrameIndex = PendingIndex = 0;
            }
            // This clear runs whether the loop ended because the flags cleared or because of the
            // break. Either way, the queue is emptied and both indices are zeroed on the way out.
            commandQueue.Clear();
            FrameIndex = PendingIndex = 0;
        }
        /// <summary>
        /// Polls only devices whose GetPoolAxes is positive. A device is read when the
        /// GetRandomSeed value minus GetStatus exceeds GetPoolAxes, and each active column bound to
        /// it is then updated.
        /// </summary>
        private void SampleSegments()
        {
            foreach (MotionDevice device in cells)
            {
                if (device.GetPoolAxes() > 0)
                {
                    if (PathShape.GetRandomSeed(893, 874) - device.GetStatus() > device.GetPoolAxes())
                    {
                        int[] positions = device.ReadAxisPositions();
                        // A reading whose length differs from GetAxisCount is dropped whole. That
                        // device's columns keep their previous Threshold and Min.
                        if (positions.Length == device.GetAxisCount())
                        {
                            for (int i = 0; i < activeCount; i++)
                            {
                                if (columns[i].Config == device)
                                {
                                    // The bearing comes from the column's Rank and the raw
                                    // position at that Rank, so Rank must be a valid index into
                                    // positions.
                                    bearings[i] = device.ComputeTimeFromDistance(columns[i].Rank, positions[columns[i].Rank]);
                                    // Only columns whose names match one of these three strings
                                    // also write the bearing into position's X, Y or Z coordinate.
                                    // Other columns skip that and only update their own fields.
                                    if (PolylineVisual3D.StringEquals(columns[i].Name, StringDecoder.DecryptString3(871140002), 690, 728))
                                    {
                                        SpinningShape.SetX(ref position, bearings[i], 976, 977);
                                    }
                                    else
                                    {
                                        if (PolylineVisual3D.StringEquals(columns[i].Name, StringDecoder.DecryptString3(871140003), 135, 237))
                                        {
                                            PririTra.Script.Layer.SetPointY(ref position, bearings[i], 673, 691);
                                        }
                                        else
                                        {
                                            if (PolylineVisual3D.StringEquals(columns[i].Name, StringDecoder.DecryptString3(871140012), 476, 438))
                                            {
                                                PendingSplit.SetZ(ref position, bearings[i], 779, 864);
                                            }
                                        }
                                    }
                                    // Threshold keeps the converted value, which the path builders
                                    // read as the current coordinate. Min keeps the raw reading.
                                    columns[i].Threshold = bearings[i];
                                    columns[i].Min = positions[columns[i].Rank];
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears the state, indices, queue and running totals. CharReader is decremented rather
        /// than zeroed, so each call lowers it by one.
        /// </summary>
        private void ResetState()
        {
            CurrentState = null;
            FrameIndex = PendingIndex = 0;
            commandQueue.Clear();
            CharReader--;
            totalLength = Velocity = Progress = 0;
            pendingCount = 0;
        }
        private void BuildPath(double[] target, int index)
        {
            // Starts at double.MaxValue and folds in InitialRatio only for columns whose target
            // differs from Threshold. If no column moves, PathTime stays double.MaxValue.
            double feed = double.MaxValue;
            for (int i = 0; i < activeCount; i++)
            {
                if (target[i] != columns[i].Threshold)
                {
                    feed = Polyline3D.Min(feed, columns[i].InitialRatio, 639, 565);
                }
            }
            PathTime = feed;
            if (isBatching)
            {
                // Batching queues the raw target with no resampling. The second argument is true
                // here and false in BuildSmoothPath.
                this.EnqueueMove(this.ToMillimetres(target), true, false, index);
                return;
            }
            if (isClosed)
            {
                var current = new double[activeCount];
                for (int i = 0; i < activeCount; i++)
                {
                    current[i] = columns[i].Threshold;
                }
                // The step argument is Polyline3D.Min of ScaleLength(PathTime / 600) and 0.5. For
                // example, a PathTime of 600 passes ScaleLength(1).
                var steps = CurveGeometry.ResampleCurve(current, target, Polyline3D.Min(this.ScaleLength(PathTime / 600), 0.5, 982, 924));
                foreach (var step in steps)
                {
                    // Checked before each step, so a stop or a change of direction cuts the path
                    // short and the remaining steps are never sent.
                    if (isIdle || !isForward)
                    {
                        break;
                    }
                    this.Advance(this.ToMillimetres(step), MoveKind.Rapid, index);
                }
            }
            else
            {
                this.Advance(this.ToMillimetres(target), MoveKind.Rapid, index);
            }
        }
        /// <summary>
        /// Same routing as BuildPath, but moves are Linear and the queue flag is false. PathTime is
        /// not recomputed, so the step size comes from whatever feed was set last.
        /// </summary>
        private void BuildSmoothPath(double[] target, int index)
        {
            if (isBatching)
            {
                this.EnqueueMove(this.ToMillimetres(target), false, false, index);
                return;
            }
            if (isClosed)
            {
                var current = new double[activeCount];
                for (int i = 0; i < activeCount; i++)
                {
                    current[i] = columns[i].Threshold;
                }
                var steps = CurveGeometry.ResampleCurve(current, target, Polyline3D.Min(this.ScaleLength(PathTime / 600), 0.5, 591, 517));
                foreach (var step in steps)
                {
                    if (isIdle || !isForward)
                    {
                        break;
                    }
                    this.Advance(this.ToMillimetres(step), MoveKind.Linear, index);
                }
            }
            else
            {
                this.Advance(this.ToMillimetres(target), MoveKind.Linear, index);
            }
        }
        /// <summary>
        /// Uses the first three columns' Threshold as the start and the first two as the base for
        /// the centre offsets. Columns must therefore have at least three entries, end at least
        /// three and center at least two. The true flag passed to InterpolateArc is the only
        /// difference from InterpolateLinear.
        /// </summary>
        private void InterpolateSegments(double[] end, double[] center, int index)
        {
            if (isBatching)
            {
                var arc = CurveGeometry.InterpolateArc(columns[0].Threshold, columns[1].Threshold, columns[2].Threshold, columns[0].Threshold + center[0], columns[1].Threshold + center[1], end[0], end[1], end[2], true, tension);
                foreach (var arcPoint in arc)
                {
                    // Each arc point is copied into a four-element array, whose fourth entry stays
                    // 0.
                    var point = new double[4];
                    point[0] = arcPoint[0];
                    point[1] = arcPoint[1];
                    point[2] = arcPoint[2];
                    var values = point;
                    this.EnqueueMove(this.ToMillimetres(values), false, true, index);
                }
            }
            else
            {
                var arc = CurveGeometry.InterpolateArc(columns[0].Threshold, columns[1].Threshold, columns[2].Threshold, columns[0].Threshold + center[0], columns[1].Threshold + center[1], end[0], end[1], end[2], true, tension);
                foreach (var arcPoint in arc)
                {
                    if (isIdle || !isForward)
                    {
                        break;
                    }
                    var point = new double[4];
                    point[0] = arcPoint[0];
                    point[1] = arcPoint[1];
                    point[2] = arcPoint[2];
                    var values = point;
                    this.Advance(this.ToMillimetres(values), MoveKind.Linear, index);
                }
            }
        }
        private void InterpolateLinear(double[] end, double[] center, int index)
        {
            if (isBatching)
            {
                // Identical to InterpolateSegments except that InterpolateArc receives false
                // instead of true.
                var arc = CurveGeometry.InterpolateArc(columns[0].Threshold, columns[1].Threshold, columns[2].Threshold, columns[0].Threshold + center[0], columns[1].Threshold + center[1], end[0], end[1], end[2], false, tension);
                foreach (var arcPoint in arc)
                {
                    var point = new double[4];
                    point[0] = arcPoint[0];
                    point[1] = arcPoint[1];
                    point[2] = arcPoint[2];
                    var values = point;
                    this.EnqueueMove(this.ToMillimetres(values), false, true, index);
                }
            }
            else
            {
                var arc = CurveGeometry.InterpolateArc(columns[0].Threshold, columns[1].Threshold, columns[2].Threshold, columns[0].Threshold + center[0], columns[1].Threshold + center[1], end[0], end[1], end[2], false, tension);
                foreach (var arcPoint in arc)
                {
                    // As with the other streamed paths, a stop or a change of direction abandons
                    // the rest of the arc.
                    if (isIdle || !isForward)
                    {
                        break;
                    }
                    var point = new double[4];
                    point[0] = arcPoint[0];
                    point[1] = arcPoint[1];
                    point[2] = arcPoint[2];
                    var values = point;
                    this.Advance(this.ToMillimetres(values), MoveKind.Linear, index);
                }
            }
        }
        /// <summary>
        /// Converts seconds to milliseconds for ApplyNode, for example 1.5 becomes 1500. The call
        /// is skipped entirely while batching.
        /// </summary>
        private void SetDuration(double seconds, int index)
        {
            if (!isBatching)
            {
                this.ApplyNode(seconds * 1000, index);
            }
        }
        /// <summary>
        /// Emits four moves in order: a Rapid, a Rapid with one column set to height, a Linear at
        /// baseValue, and a closing Rapid that sets another column to height. In the first move,
        /// only columns matching the two named strings take their target value, and the rest hold
        /// at Threshold.
        /// </summary>
        private void FillSamples(double[] target, double height, int index)
        {
            double[] values = new double[activeCount];
            double feed = double.MaxValue;
            for (int i = 0; i < activeCount; i++)
            {
                // The feed is found the same way as in BuildPath, from columns whose target
                // differs from Threshold.
                if (target[i] != columns[i].Threshold)
                {
                    feed = Polyline3D.Min(feed, columns[i].InitialRatio, 664, 722);
                }
                if (PolylineVisual3D.StringEquals(columns[i].Name, StringDecoder.DecodeString3(1596659400), 413, 503))
                {
                    values[i] = target[i];
                }
                else
                {
                    if (PolylineVisual3D.StringEquals(columns[i].Name, StringDecoder.DecryptString3(871140003), 609, 523))
                    {
                        values[i] = target[i];
                    }
                    else
                    {
                        values[i] = columns[i].Threshold;
                    }
                }
            }
            PathTime = feed;
            this.WriteOutput(values, MoveKind.Rapid, index);
            values[this.FindColumn(StringDecoder.DecodeText(1401823052)).Slot] = height;
            this.WriteOutput(values, MoveKind.Rapid, index);
            // Only the third, Linear move runs at baseValue; PathTime returns to feed for the
            // closing Rapid.
            PathTime = baseValue;
            // Each FindColumn lookup must succeed, and its Slot must fall within the
            // activeCount-sized values array.
            values[this.FindColumn(StringDecoder.DecodeText(1401823052)).Slot] = target[this.FindColumn(StringDecoder.DecodeString3(1596659469)).Slot];
            this.WriteOutput(values, MoveKind.Linear, index);
            PathTime = feed;
            // values carries over between moves, so each output changes only the column written
            // just before it.
            values[this.FindColumn(StringDecoder.DecodeString4(978986673)).Slot] = height;
            this.WriteOutput(values, MoveKind.Rapid, index);
        }
    }
}
