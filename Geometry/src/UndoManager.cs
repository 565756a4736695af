/*
 * Keeps undo and redo history as two stacks of entries grouped into batches. A caller builds an
 * entry with Record or RecordWithContext, then commits it with PushSnapshot. PushSnapshot pushes
 * it onto whichever stack Enable or Disable last selected. BeginBatch and EndBatch wrap such
 * pushes between an opening entry 555555555 and a closing entry 555555556 that carries the count.
 * Undo and Redo pop one group and hand each entry to the Undoing or Redoing event, newest first,
 * while anything the handlers push goes to the opposite stack.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public class UndoManager
    {
        private Stack<PlacementInfo> undoStack;

        private Stack<PlacementInfo> redoStack;

        /// <summary>
        /// Gates Record, PushSnapshot, batching, Undo and Redo. It starts false, so nothing happens
        /// until IsRecording is set to true.
        /// </summary>
        private bool recording;

        private bool isRestoring;

        /// <summary>
        /// Entry built by the last Record or RecordWithContext call, waiting for PushSnapshot to
        /// attach a payload and push it.
        /// </summary>
        private PlacementInfo pending;

        /// <summary>
        /// Nesting level of BeginBatch calls; only the outermost begin and end push the group's
        /// opening and closing entries.
        /// </summary>
        private int batchDepth;

        /// <summary>
        /// Selects the stack that PushSnapshot and the batch markers go to: true for undo, false
        /// for redo. Undo clears it through Disable.
        /// </summary>
        private bool pushToUndo;

        /// <summary>
        /// True while Redo runs, so its EndBatch keeps the redo stack instead of clearing it as a
        /// new edit would.
        /// </summary>
        private bool redoing;

        /// <summary>
        /// Counts PushSnapshot calls since the last outermost EndBatch; zero there means the batch
        /// is empty and its opener is removed.
        /// </summary>
        private int snapshotCount;

        public event UndoEntryHandler Undoing;

        public event UndoEntryHandler Redoing;

        public event EventHandler StateChanged;

        public event EventHandler Reset;

        public bool IsRecording
        {
            set
            {
                this.recording = value;
            }
        }

        public bool CanUndo
        {
            get
            {
                return this.undoStack.Count > 0;
            }
        }

        public bool CanRedo
        {
            get
            {
                return this.redoStack.Count > 0;
            }
        }

        public bool IsBatching
        {
            get
            {
                return this.batchDepth > 0;
            }
        }

        public UndoManager()
        {
            this.undoStack = new Stack<PlacementInfo>();
            this.redoStack = new Stack<PlacementInfo>();
            this.recording = false;
            this.pushToUndo = true;
        }

        /// <summary>
        /// Empties both stacks, disposing each entry's Target and Payload when they implement
        /// IDisposable.
        /// </summary>
        public void DisposeAll()
        {
            while (this.undoStack.Count > 0)
            {
                PlacementInfo entry = this.undoStack.Pop();
                if (entry.Target != null && entry.Target is IDisposable)
                {
                    ((IDisposable)entry.Target).Dispose();
                }
                if (entry.Payload != null && entry.Payload is IDisposable)
                {
                    ((IDisposable)entry.Payload).Dispose();
                }
            }
            while (this.redoStack.Count > 0)
            {
                PlacementInfo entry2 = this.redoStack.Pop();
                if (entry2.Target != null && entry2.Target is IDisposable)
                {
                    ((IDisposable)entry2.Target).Dispose();
                }
                if (entry2.Payload != null && entry2.Payload is IDisposable)
                {
                    ((IDisposable)entry2.Payload).Dispose();
                }
            }
        }

        private PlacementInfo PopUndo()
        {
            return this.undoStack.Pop();
        }

        private PlacementInfo PopRedo()
        {
            return this.redoStack.Pop();
        }

        /// <summary>
        /// Undoes the newest group on the undo stack. For example, after a batch with two snapshots
        /// the stack reads opener, e1, e2, closer(2), and Undoing fires for closer, e2, e1 and
        /// opener in that order.
        /// </summary>
        public void Undo()
        {
            PlacementInfo entry;
            if (!this.recording)
            {
                return;
            }
            if (this.undoStack.Count == 0)
            {
                return;
            }
            // The top entry is normally the closer EndBatch pushed, and it reaches the handlers
            // before the entries it closes.
            entry = this.PopUndo();
            if (this.Undoing != null)
            {
                this.Undoing(entry);
            }
            entry = this.PopUndo();
            // An opener directly under the closer ends the call with nothing further replayed.
            if (entry.RowIndex == 555555555)
            {
                this.isRestoring = false;
                this.recording = true;
                return;
            }
            this.isRestoring = true;
            // Disable routes every PushSnapshot a handler makes to the redo stack, and BeginBatch
            // opens a matching group there, so the undone edits become one redoable batch.
            this.Disable();
            this.BeginBatch();
            // Walks down to this group's opener, firing Undoing for each entry before popping the
            // next. The opener ends the loop and is reported once after it.
            while (true)
            {
                if (this.Undoing != null)
                {
                    this.Undoing(entry);
                }
                if (this.undoStack.Count > 0)
                {
                    entry = this.PopUndo();
                }
                if (entry == null || entry.RowIndex == 555555555)
                {
                    break;
                }
            }
            if (entry != null && entry.RowIndex == 555555555 && this.Undoing != null)
            {
                this.Undoing(entry);
            }
            // Closes the redo group, or removes its opener if no handler pushed anything, then
            // sends pushes to the undo stack again.
            this.EndBatch();
            this.Enable();
            this.recording = true;
            this.isRestoring = false;
        }

        /// <summary>
        /// Mirrors Undo on the redo stack, firing Redoing from the closer down to the opener.
        /// </summary>
        public void Redo()
        {
            PlacementInfo entry;
            if (!this.recording)
            {
                return;
            }
            if (this.redoStack.Count == 0)
            {
                return;
            }
            // Set so EndBatch does not clear the remaining redo history while this group is
            // replayed onto the undo stack.
            this.redoing = true;
            entry = this.PopRedo();
            if (this.Redoing != null)
            {
                this.Redoing(entry);
            }
            entry = this.PopRedo();
            if (entry.RowIndex == 555555556)
            {
                this.isRestoring = false;
                this.recording = true;
                return;
            }
            this.isRestoring = true;
            // Enable sends handler pushes back to the undo stack. The redo stack is only popped
            // here, so later groups on it stay available for further Redo calls.
            this.Enable();
            this.BeginBatch();
            while (true)
            {
                if (this.Redoing != null)
                {
                    this.Redoing(entry);
                }
                if (this.redoStack.Count > 0)
                {
                    entry = this.PopRedo();
                }
                if (entry == null || entry.RowIndex == 555555555)
                {
                    break;
                }
            }
            if (entry != null && entry.RowIndex == 555555555 && this.Redoing != null)
            {
                this.Redoing(entry);
            }
            this.EndBatch();
            this.recording = true;
            this.isRestoring = false;
            this.redoing = false;
        }

        private void NotifyChanged()
        {
        }

        public void Enable()
        {
            this.pushToUndo = true;
        }

        public void Disable()
        {
            this.pushToUndo = false;
        }

        /// <summary>
        /// Stores the result of source.Clone() with the code as the pending entry. A null source
        /// throws here, unlike RecordWithContext.
        /// </summary>
        public void Record(int code, ICloneable source)
        {
            if (this.recording)
            {
                this.pending = new PlacementInfo(source.Clone(), code);
            }
        }

        /// <summary>
        /// PathNode sources are stored through Clone2 instead of Clone. A null source still
        /// produces a pending entry whose stored object is null.
        /// </summary>
        public void RecordWithContext(int code, ICloneable source, object context, int index)
        {
            if (this.recording && source != null)
            {
                if (source is PathNode)
                {
                    this.pending = new PlacementInfo(((PathNode)source).Clone2(), code, context, index);
                }
                else
                {
                    this.pending = new PlacementInfo(source.Clone(), code, context, index);
                }
            }
            else if (this.recording)
            {
                this.pending = new PlacementInfo(null, code, context, index);
            }
        }

        /// <summary>
        /// Attaches snapshot.Clone(), or null, as the pending entry's payload and commits it to the
        /// selected stack. It needs a prior Record or RecordWithContext, because pending is used
        /// without a null check.
        /// </summary>
        public void PushSnapshot(ICloneable snapshot)
        {
            if (this.recording)
            {
                this.pending.Payload = null;
                if (snapshot != null)
                {
                    this.pending.Payload = snapshot.Clone();
                }
                this.NotifyChanged();
                if (this.pushToUndo)
                {
                    this.undoStack.Push(this.pending);
                }
                else
                {
                    this.redoStack.Push(this.pending);
                }
                this.snapshotCount++;
            }
        }

        /// <summary>
        /// Drops all entries from both stacks without disposing them, unlike DisposeAll.
        /// </summary>
        public void ClearHistory()
        {
            if (this.undoStack != null)
            {
                this.undoStack.Clear();
            }
            if (this.redoStack != null)
            {
                this.redoStack.Clear();
            }
        }

        /// <summary>
        /// Only the outermost call raises StateChanged and pushes the opener onto the stack
        /// pushToUndo selects; nested calls just deepen the count.
        /// </summary>
        public void BeginBatch()
        {
            if (!this.recording)
            {
                return;
            }
            if (this.batchDepth == 0)
            {
                if (this.StateChanged != null)
                {
                    this.StateChanged(this, EventArgs.Empty);
                }
                if (this.pushToUndo)
                {
                    this.undoStack.Push(new PlacementInfo(null, 555555555));
                }
                else
                {
                    this.redoStack.Push(new PlacementInfo(null, 555555555));
                }
            }
            this.batchDepth++;
        }

        public void EndBatch()
        {
            if (!this.recording)
            {
                return;
            }
            // Inner EndBatch calls only unwind the depth; the group is closed when it returns to
            // zero.
            this.batchDepth--;
            if (this.batchDepth != 0)
            {
                return;
            }
            // With snapshots, a closer carrying the count goes on top, and a fresh edit on the
            // undo stack also discards the redo history.
            if (this.snapshotCount > 0)
            {
                if (this.pushToUndo)
                {
                    this.undoStack.Push(new PlacementInfo(null, 555555556, this.snapshotCount));
                    if (!this.redoing)
                    {
                        this.redoStack.Clear();
                    }
                }
                else
                {
                    this.redoStack.Push(new PlacementInfo(null, 555555556, this.snapshotCount));
                }
            }
            else if (this.pushToUndo)
            {
                this.undoStack.Pop();
            }
            else
            {
                this.redoStack.Pop();
            }
            // Reset fires after every outermost EndBatch, whether or not the group was kept.
            this.snapshotCount = 0;
            if (this.Reset != null)
            {
                this.Reset(this, EventArgs.Empty);
            }
        }
    }
}
