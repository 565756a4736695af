/*
 * Builds fixed sequences of moves from a vector of per-column values and sends each move either to
 * a segment queue or straight to Advance. It also keeps the index bookkeeping for a ring of queued
 * segments. Each Integrate method first builds a target vector that keeps the caller's values only
 * in columns whose Name matches one of two strings, and holds every other column at its Threshold.
 * It then overwrites single slots of that same array between WriteOutput calls, so every later
 * move inherits the slots set by earlier ones. PathTime is set to minRatio before each Linear move
 * and to baseValue before each Rapid move. The protected channel handlers raise isLocked around
 * their send calls and lower it afterwards.
 */
namespace Geometry {
    public partial class Allocator {

        /// <summary>
        /// Emits two Linear moves, one Rapid move, a SetDuration call and a final Linear move, in
        /// that order.
        /// </summary>
        private void IntegrateAdaptive(double[] values, double level, double duration, int step) {
            int i;
            double[] target = new double[activeCount];
            double minRatio = double.MaxValue;
            for (i = 0; i < activeCount; i++) {
                // Only columns whose value differs from their Threshold feed minRatio through
                // Polyline3D.Min. If no column differs, minRatio stays double.MaxValue and
                // PathTime receives that value. values must hold at least activeCount entries.
                if (values[i] != columns[i].Threshold)
                    minRatio = Polyline3D.Min(minRatio, columns[i].InitialRatio, 834, 776);
                // A column that matches either name keeps the caller's value. Every other column
                // is parked at its Threshold, so the first move displaces only the matched
                // columns.
                if (PolylineVisual3D.StringEquals(columns[i].Name, StringDecoder.DecryptString(428063104), 90, 48)
                    || PolylineVisual3D.StringEquals(columns[i].Name, StringDecoder.DecodeString3(1596659470), 29, 119))
                    target[i] = values[i];
                else
                    target[i] = columns[i].Threshold;
            }

            PathTime = minRatio;
            // The first move goes at the minRatio rate with only the matched columns taken from
            // values.
            this.WriteOutput(target, MoveKind.Linear, step);
            target[this.FindColumn(StringDecoder.DecodeString(1390533488)).Slot] = level;
            this.WriteOutput(target, MoveKind.Linear, step);
            PathTime = baseValue;
            // The slot takes the caller's value for the column found by the other lookup. It reads
            // from values, not target, so edits made earlier to target do not leak in.
            target[this.FindColumn(StringDecoder.DecodeString4(978986673)).Slot] = values[this.FindColumn(StringDecoder.DecodeText(1401823052)).Slot];
            this.WriteOutput(target, MoveKind.Rapid, step);
            // SetDuration runs after the Rapid move and before the closing Linear move.
            this.SetDuration(duration, step);
            PathTime = minRatio;
            target[this.FindColumn(StringDecoder.DecryptString3(871140012)).Slot] = level;
            this.WriteOutput(target, MoveKind.Linear, step);
        }

        /// <summary>
        /// Repeats a three-move pass (Linear, Rapid, Linear), stepping depth down from level by
        /// pitch while depth stays at or above bottom. It adds one more pass that lands exactly on
        /// bottom when the last step would skip past it.
        /// </summary>
        private void IntegrateWithError(double[] values, double level, double pitch, int step)
        {
            int i;
            double[] target = new double[activeCount];
            double minRatio = double.MaxValue;
            for (i = 0; i < activeCount; i++)
            {
                if (values[i] != columns[i].Threshold)
                    minRatio = Polyline3D.Min(minRatio, columns[i].InitialRatio, 506, 432);
                if (PolylineVisual3D.StringEquals(columns[i].Name, StringDecoder.DecryptString4(1188681643), 1001, 899)
                    || PolylineVisual3D.StringEquals(columns[i].Name, StringDecoder.DecryptString(428063105), 742, 652))
                    target[i] = values[i];
                else
                    target[i] = columns[i].Threshold;
            }

            PathTime = minRatio;
            this.WriteOutput(target, MoveKind.Linear, step);
            double bottom = values[this.FindColumn(StringDecoder.DecodeString2(417595810)).Slot];
            // A non-positive pitch is replaced with ApplyTrig of bottom. The loop still breaks
            // after one pass if pitch remains non-positive, which keeps it from running forever.
            if (pitch <= 0)
                pitch = ArcSegment.ApplyTrig(bottom, 947, 999);
            double previous = level;
            bool overshoot = false;
            double depth = level;
            // Example with level 10, bottom 2 and pitch 3: passes run at depths 10, 7 and 4, and
            // depth then becomes 1, which ends the loop. Because 4 - 3 < 2, overshoot is true and
            // the final block moves to 2. If level < bottom, no pass runs and overshoot stays
            // false.
            while (depth >= bottom)
            {
                PathTime = minRatio;
                // The slot gets the previous depth, so each pass starts from where the last one
                // went. The first pass starts at level.
                target[this.FindColumn(StringDecoder.DecryptString3(871140012)).Slot] = previous;
                this.WriteOutput(target, MoveKind.Linear, step);
                PathTime = baseValue;
                target[this.FindColumn(StringDecoder.DecryptString(428063110)).Slot] = depth;
                this.WriteOutput(target, MoveKind.Rapid, step);
                PathTime = minRatio;
                target[this.FindColumn(StringDecoder.DecodeString2(417595810)).Slot] = level;
                this.WriteOutput(target, MoveKind.Linear, step);
                // Computed before depth is decremented. It records whether the next step would
                // fall below bottom, or whether a non-positive pitch stopped the loop short of
                // bottom.
                overshoot = depth - pitch < bottom || (pitch <= 0 && depth > bottom);
                previous = depth;
                depth -= pitch;
                if (pitch <= 0)
                    break;
            }

            if (overshoot)
            {
                PathTime = minRatio;
                // The extra pass starts from the last depth actually reached and then goes to
                // bottom.
                target[this.FindColumn(StringDecoder.DecryptString4(1188681309)).Slot] = previous;
                this.WriteOutput(target, MoveKind.Linear, step);
                PathTime = baseValue;
                target[this.FindColumn(StringDecoder.ResolveCachedString(1265196873)).Slot] = bottom;
                this.WriteOutput(target, MoveKind.Rapid, step);
                PathTime = minRatio;
                target[this.FindColumn(StringDecoder.DecryptString4(1188681309)).Slot] = level;
                this.WriteOutput(target, MoveKind.Linear, step);
            }
        }

        /// <summary>
        /// Same shape as IntegrateAdaptive but with no SetDuration call: two Linear moves, a Rapid
        /// move and a closing Linear move.
        /// </summary>
        private void IntegrateFixed(double[] values, double level, int step) {
            int i;
            double[] target = new double[activeCount];
            double minRatio = double.MaxValue;
            for (i = 0; i < activeCount; i++) {
                if (values[i] != columns[i].Threshold)
                    minRatio = Polyline3D.Min(minRatio, columns[i].InitialRatio, 680, 738);
                if (PolylineVisual3D.StringEquals(columns[i].Name, StringDecoder.DecodeText(1401823053), 281, 371)
                    || PolylineVisual3D.StringEquals(columns[i].Name, StringDecoder.DecryptString4(1188681577), 263, 365))
                    target[i] = values[i];
                else
                    target[i] = columns[i].Threshold;
            }

            PathTime = minRatio;
            this.WriteOutput(target, MoveKind.Linear, step);
            target[this.FindColumn(StringDecoder.DecodeString4(978986673)).Slot] = level;
            this.WriteOutput(target, MoveKind.Linear, step);
            PathTime = baseValue;
            target[this.FindColumn(StringDecoder.DecodeString4(978986673)).Slot] = values[this.FindColumn(StringDecoder.DecodeText(1401823052)).Slot];
            this.WriteOutput(target, MoveKind.Rapid, step);
            PathTime = minRatio;
            target[this.FindColumn(StringDecoder.DecryptString3(871140012)).Slot] = level;
            this.WriteOutput(target, MoveKind.Linear, step);
        }

        /// <summary>
        /// Same move order as IntegrateAdaptive, including SetDuration between the Rapid move and
        /// the last Linear move, but different columns are edited at each step.
        /// </summary>
        private void IntegrateMidpoint(double[] values, double level, double duration, int step) {
            int i;
            double[] target = new double[activeCount];
            double minRatio = double.MaxValue;
            for (i = 0; i < activeCount; i++) {
                if (values[i] != columns[i].Threshold)
                    minRatio = Polyline3D.Min(minRatio, columns[i].InitialRatio, 985, 915);
                if (PolylineVisual3D.StringEquals(columns[i].Name, StringDecoder.ResolveCachedString(1265196680), 1019, 913)
                    || PolylineVisual3D.StringEquals(columns[i].Name, StringDecoder.DecodeText(1401823054), 212, 190))
                    target[i] = values[i];
                else
                    target[i] = columns[i].Threshold;
            }

            PathTime = minRatio;
            this.WriteOutput(target, MoveKind.Linear, step);
            target[this.FindColumn(StringDecoder.DecodeString2(417595810)).Slot] = level;
            this.WriteOutput(target, MoveKind.Linear, step);
            PathTime = baseValue;
            target[this.FindColumn(StringDecoder.DecryptString3(871140012)).Slot] = values[this.FindColumn(StringDecoder.DecodeString4(978986673)).Slot];
            this.WriteOutput(target, MoveKind.Rapid, step);
            this.SetDuration(duration, step);
            PathTime = minRatio;
            target[this.FindColumn(StringDecoder.DecryptString4(1188681309)).Slot] = level;
            this.WriteOutput(target, MoveKind.Linear, step);
        }
        
        /// <summary>
        /// Both branches convert the vector with ToMillimetres first. When batching, the move kind
        /// becomes a bool that is true only for Linear, so Rapid is queued as false.
        /// </summary>
        private void WriteOutput(double[] values, MoveKind kind, int step)
        {
            if (isBatching)
                this.QueueSegment(this.ToMillimetres(values), kind == MoveKind.Linear, true, step);
            else
                this.Advance(this.ToMillimetres(values), kind, step);
        }

        protected void OnStepCompleted() { }

        /// <summary>
        /// isBusy is cleared after SendDistance returns, while isLocked is still raised.
        /// </summary>
        protected void ProcessWithSync(int channel)
        {
            isLocked = true;
            this.SendDistance(channel, true);
            isBusy = false;
            isLocked = false;
        }

        /// <summary>
        /// Sets isActive and isBusy inside the locked span. No send call is made.
        /// </summary>
        protected void EnableFlags(int channel)
        {
            isLocked = true;
            isActive = true;
            isBusy = true;
            isLocked = false;
        }

        protected void ProcessRange(int channel)
        {
            isLocked = true;
            this.SendRoute(channel, true);
            isLocked = false;
        }

        protected void MarkUpdate(int channel)
        {
            isLocked = true;
            isLocked = false;
        }

        protected void ProcessBatch(int channel)
        {
            isLocked = true;
            this.UpdateStep(channel, true);
            isLocked = false;
        }

        protected void ProcessSingle(int channel)
        {
            isLocked = true;
            this.SendStatus(channel, true);
            isLocked = false;
        }

        /// <summary>
        /// Both conditions are checked independently, so one call can run RefreshEnd and then
        /// SendPosition.
        /// </summary>
        protected void ProcessAll(int channel)
        {
            isLocked = true;

            if (isDone)
                this.RefreshEnd(channel, true);

            if (isHolding)
                this.SendPosition(channel, true);

            isLocked = false;
        }

        /// <summary>
        /// Adds steps[i] times the column's Mode into accumulated[i] for each active column. This
        /// body reads no other parameter, and derived classes may override it.
        /// </summary>
        protected virtual void AccumulateContributions(double[] start, double[] end, double[] velocity, double[] acceleration, double[] jerk, int[] steps, MoveKind kind) {
            for (int i = 0;	i < activeCount; i++)
            {
                accumulated[i] += steps[i] * columns[i].Mode;
            }
        }

        /// <summary>
        /// The ring counts as empty when FrameIndex equals PendingIndex. In that case the method
        /// returns null, otherwise it returns the segment at PendingIndex without removing it.
        /// </summary>
        private AxisBuffer NextSegment() {
            if (FrameIndex != PendingIndex)
                return segments2[PendingIndex];
            return null;
        }

        /// <summary>
        /// pendingCount is always decremented, but PendingIndex advances only while the ring is
        /// non-empty.
        /// </summary>
        private void ReleaseSegment() {
            this.pendingCount--;
            if (FrameIndex != PendingIndex) {
                PendingIndex = this.AdvanceIndex(PendingIndex);
            }
        }

        /// <summary>
        /// Moves forward one slot with wraparound. With segments2.Length 8, index 3 gives 4 and
        /// index 7 gives 0.
        /// </summary>
        private int AdvanceIndex(int index) {
            if ((index = index + 1) != segments2.Length)
                return index;
            return 0;
        }

        /// <summary>
        /// Moves back one slot with wraparound. With segments2.Length 8, index 0 gives 7 and index
        /// 5 gives 4.
        /// </summary>
        private int ResolveIndex(int index) {
            if (index == 0)
                index = segments2.Length;

            index--;
            return index;
        }
    }
}
