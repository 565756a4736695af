/*
 * Runs a program of slots against the motion devices in Commands and their per-axis ShapeState
 * entries. Commit sets PendingEnd, opens every device and writes each entry's port and starting
 * margin; Refresh clears PendingEnd, writes the opposite port values and closes the devices, so
 * every loop here that polls on other work ends once Refresh runs. ProcessSlots, Advance and Begin
 * push commands through EnqueueCommand and then poll until the queue and related flags drain.
 * Pause and Halt toggle isDirty or isLocked by dispatching stage commands and waiting for the flag
 * to flip, while isBusy and isIdle report and steer state between these methods.
 */
namespace Geometry
{
    using System;

    public partial class Allocator
    {
        /// <summary>
        /// Zeroes every axis of every device and clears the stored margin and step count, then
        /// moves the tracked position back to the origin.
        /// </summary>
        public void ResetAll()
        {
            foreach (MotionDeviceBase result in this.Commands)
            {
                // Entries is indexed by the axis number within the current device, so the same
                // entries are cleared again for each device in Commands.
                for (int i = 0; i < result.GetAxisCount(); i++)
                {
                    // Axis outputs are written only while a run is open (PendingEnd set by
                    // Commit); otherwise only the stored values are cleared.
                    if (this.PendingEnd)
                    {
                        result.WriteAxis(i, 0);
                    }
                    this.Entries[i].Margin = 0.0;
                    this.Entries[i].Steps = 0;
                }
            }
            this.position = new System.Windows.Media.Media3D.Point3D();
        }

        /// <summary>
        /// Opens a run: PendingEnd must be set first, because the wait loops in the other methods
        /// keep polling only while it stays true.
        /// </summary>
        public void Commit()
        {
            this.PendingEnd = true;
            this.isIdle = false;
            foreach (MotionDeviceBase result in this.Commands)
            {
                result.OpenDevice();
            }
            // Reset runs after the devices are opened and before any port or axis is written.
            this.Reset();
            foreach (ShapeState result2 in this.Entries)
            {
                // A MinIndex of -1 marks an entry with no port, so it is skipped here and in
                // Refresh.
                if (result2.MinIndex != -1)
                {
                    result2.Context.WritePortValue(result2.MinIndex, result2.Direction);
                    // Margin is converted to the device's integer units by the entry's own
                    // ScaleToInt before it is written to axis Order.
                    result2.Context.WriteAxis(result2.Order, result2.ScaleToInt(result2.Margin));
                }
            }
            this.RefreshSamples();
        }

        /// <summary>
        /// Ends a run: clearing PendingEnd and isBusy lets any polling loop in ProcessSlots,
        /// Advance, Begin, Pause, Halt or ApplyValues fall through.
        /// </summary>
        public void Refresh()
        {
            this.PendingEnd = false;
            this.isBusy = false;
            this.isIdle = false;
            foreach (ShapeState result in this.Entries)
            {
                if (result.MinIndex == -1)
                {
                    continue;
                }
                // Writes the inverse of the level Commit wrote, so Direction 0 ends at 1.0 and any
                // other Direction ends at 0.0.
                if (result.Direction == 0)
                {
                    result.Context.WritePortValue(result.MinIndex, 1.0);
                }
                else
                {
                    result.Context.WritePortValue(result.MinIndex, 0.0);
                }
            }
            // Ports are released and patches shut down before the devices are closed.
            this.ShutdownPatches();
            foreach (MotionDeviceBase result2 in this.Commands)
            {
                result2.CloseDevice();
            }
        }

        /// <summary>
        /// isIdle stays true while this waits for isClosed and IsParsing to clear, and the wait is
        /// skipped once no run is open.
        /// </summary>
        public void ApplyValues()
        {
            this.isBusy = false;
            this.isIdle = true;
            while (this.PendingEnd && (this.isClosed || this.IsParsing))
            {
                Initializer.WaitStep();
            }
            this.isIdle = false;
            // Copies the first ValueCount saved offsets and step counts into the entries, then
            // ResetMotion works from them.
            for (int i = 0; i < this.ValueCount; i++)
            {
                this.Entries[i].Margin = this.offsets[i];
                this.Entries[i].Steps = this.connectivity[i];
            }
            this.ResetMotion();
        }

        /// <summary>
        /// Plays the slots from the current position to the end, then waits for all queued work to
        /// finish.
        /// </summary>
        public void ProcessSlots()
        {
            // The isBusy guard makes a second call return at once while one is running; Pause and
            // Halt also set isBusy for their duration.
            if (this.isBusy)
            {
                return;
            }
            this.isBusy = true;
            this.isIdle = false;
            // Start after the current slot, but re-send it if the queue is empty: EntryIndex 5
            // with an empty queue starts at 5, with queued work at 6, and EntryIndex -1 starts at
            // 0.
            int index = this.EntryIndex + 1;
            if (this.pendingQueue.Count == 0 && this.EntryIndex > 0)
            {
                index--;
            }
            if (index < 0)
            {
                index = 0;
            }
            if (this.slots != null)
            {
                // Besides reaching the end, the loop stops when PendingEnd clears, when isBusy is
                // cleared by Refresh or Restart, or when a stop is requested.
                while (this.PendingEnd && this.isBusy && index < this.slots.Length && !AppPaths.IsStopRequested())
                {
                    if (this.slots[index].IsVisible)
                    {
                        this.EnqueueCommand(this.slots[index].Label, index, false);
                    }
                    index++;
                    BoundsMath.WaitStep();
                }
            }
            // After enqueueing, waits until the pending counters, the queue, isClosed, Source and
            // isLooping all report no more work.
            while ((this.pendingCount2 > 0 || this.isBusy2 || this.pendingQueue.Count > 0 || this.isClosed || this.Source != null || this.isLooping) && this.PendingEnd && !AppPaths.IsStopRequested())
            {
                Initializer.WaitStep();
            }
            this.isBusy = false;
        }

        /// <summary>
        /// Clearing isBusy ends a ProcessSlots loop on its next pass; EntryIndex returns to 0 so
        /// the next run starts at the first slot.
        /// </summary>
        public void Restart()
        {
            this.isBusy = false;
            this.isIdle = true;
            this.ClearPending();
            this.EntryIndex = 0;
            this.RefreshSamples();
        }

        /// <summary>
        /// Runs one step: enqueues the next visible slot that EnqueueCommand accepts and leaves
        /// EntryIndex on the following visible slot.
        /// </summary>
        public void Advance()
        {
            this.isBusy = true;
            this.isIdle = false;
            // A negative EntryIndex means no position yet, so it moves to the first visible slot.
            if (this.EntryIndex < 0)
            {
                this.EntryIndex = 0;
                while (this.EntryIndex < this.slots.Length && !this.slots[this.EntryIndex].IsVisible && !AppPaths.IsStopRequested())
                {
                    this.EntryIndex++;
                }
            }
            if (this.EntryIndex < this.slots.Length)
            {
                bool enqueued = false;
                // Slots whose EnqueueCommand returns false are stepped over until one is accepted
                // or the slots run out.
                while (!enqueued && this.EntryIndex < this.slots.Length && !AppPaths.IsStopRequested())
                {
                    if (this.slots[this.EntryIndex].IsVisible)
                    {
                        enqueued = this.EnqueueCommand(this.slots[this.EntryIndex].Label, this.EntryIndex, false);
                    }
                    this.EntryIndex++;
                }
                // Skipping hidden slots here leaves EntryIndex on the next visible slot, or at
                // slots.Length when none remain.
                while (this.EntryIndex < this.slots.Length && !this.slots[this.EntryIndex].IsVisible && !AppPaths.IsStopRequested())
                {
                    this.EntryIndex++;
                }
            }
            // Unlike ProcessSlots, this wait does not include isBusy2.
            while ((this.pendingCount2 > 0 || this.pendingQueue.Count > 0 || this.isClosed || this.Source != null || this.isLooping) && this.PendingEnd && !AppPaths.IsStopRequested())
            {
                Initializer.WaitStep();
            }
            this.isBusy = false;
        }

        /// <summary>
        /// Enqueues two fixed commands with index -1, waits for them to finish, and then restores
        /// EntryIndex to its value from before the call.
        /// </summary>
        public void Begin()
        {
            int entryIndex = this.EntryIndex;
            this.label = StringDecoder.DecodeString(1266591437);
            this.isIdle = false;
            this.isBusy = true;
            this.EnqueueCommand(StringDecoder.DecodeString2(673209784), -1, false);
            this.EnqueueCommand(StringDecoder.ResolveString3(1195819856), -1, false);
            while ((this.pendingCount2 > 0 || this.pendingQueue.Count > 0 || this.isClosed || this.Source != null || this.isLooping) && this.PendingEnd && !AppPaths.IsStopRequested())
            {
                Initializer.WaitStep();
            }
            this.isBusy = false;
            this.EntryIndex = entryIndex;
        }

        /// <summary>
        /// Starts a probe on each entry with MinLevel above -1 and restores EntryIndex afterwards;
        /// it does not wait for the probes to finish.
        /// </summary>
        public void Emit()
        {
            int entryIndex = this.EntryIndex;
            this.label = StringDecoder.DecodeString4(877434034);
            this.isBusy = true;
            this.isIdle = false;
            foreach (ShapeState item in this.Entries)
            {
                if (item.MinLevel > -1)
                {
                    // The sign of Selection picks the probe direction, and zero counts as
                    // positive.
                    if (item.Selection < 0)
                    {
                        // With Scale 1, Progress 600 gives 600 / 60 = 10 and MaxSize 7200 gives
                        // 7200 / 3600 = 2.
                        item.Context.ProbeNegative(item.Order, item.MinLevel, item.MaxLevel, item.Progress * item.Scale / 60.0, item.MaxSize * item.Scale / 3600.0);
                    }
                    else
                    {
                        item.Context.ProbePositive(item.Order, item.MinLevel, item.MaxLevel, item.Progress * item.Scale / 60.0, item.MaxSize * item.Scale / 3600.0);
                    }
                }
            }
            this.RefreshSamples();
            this.isBusy = false;
            this.EntryIndex = entryIndex;
        }

        /// <summary>
        /// Toggles isDirty: dispatches the command that clears or sets it, then polls until the
        /// flag flips, PendingEnd clears or a stop is requested.
        /// </summary>
        public void Pause()
        {
            bool wasBusy = this.isBusy;
            this.isBusy = true;
            if (this.isDirty)
            {
                this.DispatchSecondary(-1, false);
                while (this.isDirty && this.PendingEnd && !AppPaths.IsStopRequested())
                {
                    BoundsMath.WaitStep();
                }
            }
            else
            {
                this.DispatchPrimary(-1, false);
                while (!this.isDirty && this.PendingEnd && !AppPaths.IsStopRequested())
                {
                    BoundsMath.WaitStep();
                }
            }
            // isBusy is restored, not cleared, so a ProcessSlots run that was already in progress
            // keeps its busy state.
            this.isBusy = wasBusy;
        }

        /// <summary>
        /// Sends the stage command with iterations, then samples using MaxX when it is positive,
        /// then a stage selection when duration is positive, with duration 1.5 giving 1500.
        /// </summary>
        private void DispatchPrimary(int index, bool immediate = false)
        {
            if (this.isCancelled)
            {
                return;
            }
            this.ApplyStage(this.channelIndex, this.lastIndex, this.iterations, index);
            if (this.MaxX > 0.0)
            {
                this.GenerateSamples(this.channelIndex, this.hoverIndex, this.speedZ, this.accelerationZ, this.MaxX, index);
            }
            if (this.duration > 0.0)
            {
                this.SelectStage((int)(this.duration * 1000.0), index);
            }
        }

        /// <summary>
        /// Reverses DispatchPrimary: samples with 0.0 in place of MaxX first, then applies the
        /// stage with 0 when iterations is 1 and with 1 for any other value, such as 0 or 2.
        /// </summary>
        private void DispatchSecondary(int index, bool immediate = false)
        {
            if (!this.isCancelled)
            {
                if (this.MaxX > 0.0)
                {
                    this.GenerateSamples(this.channelIndex, this.hoverIndex, this.speedZ, this.accelerationZ, 0.0, index);
                }
                if (this.iterations == 1)
                {
                    this.ApplyStage(this.channelIndex, this.lastIndex, 0, index);
                    return;
                }
                this.ApplyStage(this.channelIndex, this.lastIndex, 1, index);
            }
        }

        /// <summary>
        /// Toggles isLocked in the same way that Pause toggles isDirty, using the tertiary and
        /// quaternary dispatches.
        /// </summary>
        public void Halt()
        {
            bool wasBusy = this.isBusy;
            this.isBusy = true;
            if (this.isLocked)
            {
                this.DispatchQuaternary(-1, false);
                // As in Pause, these waits end when isLocked changes, PendingEnd clears or a stop
                // is requested.
                while (this.isLocked && this.PendingEnd && !AppPaths.IsStopRequested())
                {
                    BoundsMath.WaitStep();
                }
            }
            else
            {
                this.DispatchTertiary(-1, false);
                while (!this.isLocked && this.PendingEnd && !AppPaths.IsStopRequested())
                {
                    BoundsMath.WaitStep();
                }
            }
            this.isBusy = wasBusy;
        }

        /// <summary>
        /// Applies the stage from retryCount and anchorIndexB with level as its third argument.
        /// </summary>
        private void DispatchTertiary(int index, bool immediate = false)
        {
            if (!this.isCancelled)
            {
                this.ApplyStage(this.retryCount, this.anchorIndexB, this.level, index);
            }
        }

        /// <summary>
        /// Applies 0 when level is 1 and 1 for any other level.
        /// </summary>
        private void DispatchQuaternary(int index, bool immediate = false)
        {
            if (!this.isCancelled)
            {
                if (this.level == 1)
                {
                    this.ApplyStage(this.retryCount, this.anchorIndexB, 0, index);
                    return;
                }
                this.ApplyStage(this.retryCount, this.anchorIndexB, 1, index);
            }
        }
    }
}
