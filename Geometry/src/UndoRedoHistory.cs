/*
 * Records undo and redo history as stacks of RenderStateEntry snapshots bracketed by marker
 * entries, and replays one group at a time through caller-supplied handlers. A change is recorded
 * by BeginGroup, then PrepareEntry before and CommitEntry after each edit, then EndGroup; nested
 * groups share one start marker (index 555555555) and one end marker (index 555555556) carrying
 * the entry count. recordToUndo picks the stack that receives entries and markers, so Undo turns
 * it off and the handler's commits land on the redo stack, and Redo turns it on so they land back
 * on undo.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using ICSharpCode.AvalonEdit.Highlighting;
using SlimDX;
using SlimDX.Direct3D9;


namespace Geometry
{
    public class UndoRedoHistory
    {
        /// <summary>
        /// Each stack interleaves markers and snapshots; a finished group has its end marker on top
        /// and its start marker at the bottom.
        /// </summary>
        Stack<RenderStateEntry> undoStack;
        Stack<RenderStateEntry> redoStack;
        bool isEnabled;
        bool isReplaying;
        RenderStateEntry pendingEntry;
        /// <summary>
        /// Nesting level of BeginGroup calls; only the outermost BeginGroup and its matching
        /// EndGroup push markers.
        /// </summary>
        int groupDepth;
        bool recordToUndo;
        /// <summary>
        /// Set during Redo so that the EndGroup it triggers does not clear the redo history still
        /// waiting to be replayed.
        /// </summary>
        bool isRedoing;
        /// <summary>
        /// Entries committed since the last outermost EndGroup, shared by nested groups; written
        /// into the end marker, then reset to 0.
        /// </summary>
        int entryCount;
        HistoryHandler undoHandler;
        HistoryHandler redoHandler;
        EventHandler changed;
        EventHandler reset;
        public void SetRecording(bool enabled)
        {
            this.isEnabled = enabled;
        }

        public bool HasUndo()
        {
            return undoStack.Count > 0;
        }

        public bool HasRedo()
        {
            return redoStack.Count > 0;
        }

        public bool IsGrouping()
        {
            return this.groupDepth > 0;
        }

        /// <summary>
        /// Retries a compare-exchange until no other thread replaced the delegate between the read
        /// and the write, so concurrent subscriptions are not lost; the next three Add methods use
        /// the same loop.
        /// </summary>
        public void AddUndoHandler(HistoryHandler handler)
        {
            HistoryHandler current = undoHandler;
            HistoryHandler previous;

            do
            {
                previous = current;
                HistoryHandler combined = ((HistoryHandler)(Delegate.Combine(previous, handler)));
                current = Interlocked.CompareExchange(ref undoHandler, combined, previous);
            } while (current != previous);
        }

        public void AddRedoHandler(HistoryHandler handler)
        {
            HistoryHandler current = redoHandler;
            HistoryHandler previous;

            do
            {
                previous = current;
                HistoryHandler combined = ((HistoryHandler)(Delegate.Combine(previous, handler)));
                current = Interlocked.CompareExchange(ref redoHandler, combined, previous);
            } while (current != previous);
        }

        public void AddChanged(EventHandler handler)
        {
            EventHandler current = changed;
            EventHandler previous;

            do
            {
                previous = current;
                EventHandler combined = ((EventHandler)(Delegate.Combine(previous, handler)));
                current = Interlocked.CompareExchange(ref changed, combined, previous);
            } while (current != previous);
        }

        public void AddReset(EventHandler handler)
        {
            EventHandler current = reset;
            EventHandler previous;

            do
            {
                previous = current;
                EventHandler combined = ((EventHandler)(Delegate.Combine(previous, handler)));
                current = Interlocked.CompareExchange(ref reset, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Recording starts off, so the group, prepare and commit calls do nothing until
        /// SetRecording(true).
        /// </summary>
        public UndoRedoHistory()
        {
            this.undoStack = new Stack<RenderStateEntry>();
            this.redoStack = new Stack<RenderStateEntry>();
            isEnabled = false;
            this.recordToUndo = true;
        }

        /// <summary>
        /// Empties both stacks, disposing each entry's value and tag that implement IDisposable;
        /// Clear, by contrast, drops entries without disposing them.
        /// </summary>
        public void DisposeEntries()
        {
            RenderStateEntry entry;
            while (this.undoStack.Count > 0)
            {
                entry = this.undoStack.Pop();
                if (entry.GetValue() != null)
                {
                    IDisposable disposable = entry.GetValue() as IDisposable;

                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }

                if (entry.GetTag() != null)
                {
                    IDisposable disposable = entry.GetTag() as IDisposable;

                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }

            while (this.redoStack.Count > 0)
            {
                entry = this.redoStack.Pop();
                if (entry.GetValue() != null)
                {
                    IDisposable disposable = entry.GetValue() as IDisposable;

                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }

                if (entry.GetTag() != null)
                {
                    IDisposable disposable = entry.GetTag() as IDisposable;

                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
        }

        RenderStateEntry PopUndo()
        {
            RenderStateEntry entry = this.undoStack.Pop();
            return entry;
        }

        RenderStateEntry PopRedo()
        {
            RenderStateEntry entry = this.redoStack.Pop();
            return entry;
        }

        public void Undo()
        {
            RenderStateEntry entry;

            if (isEnabled == false || this.undoStack.Count == 0)
            {
                return;
            }

            // The top entry is a group's end marker and is handed to the handler like any other
            // entry.
            entry = this.PopUndo();
            if (undoHandler != null)
            {
                undoHandler(entry);
            }
            // A start marker directly beneath means the group holds no snapshots, so Undo stops
            // here.
            entry = this.PopUndo();
            if (entry.GetIndex() == 555555555)
            {
                this.isReplaying = false;
                this.isEnabled = true;
                return;
            }

            this.isReplaying = true;
            // With recording aimed at the redo stack, BeginGroup pushes its start marker there, so
            // whatever the handler commits while undoing forms one redo group.
            this.DisableRecording();
            this.BeginGroup();
            // Hands each snapshot to the handler, newest first, until the start marker, which is
            // passed after the loop. Example: a stack reading start, A, B, end from bottom to top
            // calls the handler with end, B, A, start.
            do
            {
                if (undoHandler != null)
                {
                    undoHandler(entry);
                }

                if (this.undoStack.Count > 0)
                {
                    entry = this.PopUndo();
                }
            } while (entry != null && entry.GetIndex() != 555555555);

            if (entry != null && undoHandler != null)
            {
                undoHandler(entry);
            }

            // Closes the redo group (an end marker if the handler committed anything, otherwise
            // its start marker is popped again), then points recording back at the undo stack.
            this.EndGroup();
            this.EnableRecording();
            this.isEnabled = true;
            this.isReplaying = false;
        }

        public void Redo()
        {
            RenderStateEntry entry;

            if (isEnabled == false || this.redoStack.Count == 0)
            {
                return;
            }

            // Keeps the EndGroup below from clearing the redo stack, which may still hold older
            // undone groups.
            this.isRedoing = true;
            entry = this.PopRedo();
            if (redoHandler != null)
            {
                redoHandler(entry);
            }
            entry = this.PopRedo();
            if (entry.GetIndex() == 555555556)
            {
                this.isReplaying = false;
                this.isEnabled = true;
                return;
            }

            this.isReplaying = true;
            // Recording goes to the undo stack, so the handler's commits during this replay form a
            // new undo group between this BeginGroup and the EndGroup below.
            this.EnableRecording();
            this.BeginGroup();
            // Same walk as in Undo: newest first until the start marker, which is passed last.
            do
            {
                if (redoHandler != null)
                {
                    redoHandler(entry);
                }

                if (this.redoStack.Count > 0)
                {
                    entry = this.PopRedo();
                }
            } while (entry != null && entry.GetIndex() != 555555555);

            if (entry != null && redoHandler != null)
            {
                redoHandler(entry);
            }

            this.EndGroup();
            this.isEnabled = true;
            this.isReplaying = false;
            this.isRedoing = false;
        }

        void BeforeCommit()
        {
        }

        public void EnableRecording()
        {
            this.recordToUndo = true;
        }

        public void DisableRecording()
        {
            this.recordToUndo = false;
        }

        /// <summary>
        /// Snapshots a clone of the value before an edit; CommitEntry completes and stores this
        /// pending entry. Clone is called unconditionally, so a null value throws.
        /// </summary>
        public void PrepareEntry(int index, ICloneable value)
        {
            if (this.isEnabled == true)
            {
                this.pendingEntry = new RenderStateEntry(value.Clone(), index);
            }
        }

        /// <summary>
        /// Accepts a null value and also stores a tag and flags; a DrawingItem is copied through
        /// Clone2 instead of Clone.
        /// </summary>
        public void PrepareEntry(int index, ICloneable value, object tag, int flags)
        {
            if (this.isEnabled == true)
            {
                if (value != null)
                {
                    if (value is DrawingItem)
                    {
                        this.pendingEntry = new RenderStateEntry(((DrawingItem)value).Clone2(), index, tag, flags);
                        return;
                    }

                    this.pendingEntry = new RenderStateEntry(value.Clone(), index, tag, flags);
                } else
                {
                    this.pendingEntry = new RenderStateEntry(null, index, tag, flags);
                }
            }
        }

        /// <summary>
        /// Sets the pending entry's tag to a clone of the post-edit value, or null, and pushes it
        /// onto the stack recordToUndo selects. Must follow PrepareEntry: a second commit without a
        /// new PrepareEntry pushes the same object again.
        /// </summary>
        public void CommitEntry(ICloneable value)
        {
            if (this.isEnabled == true)
            {
                this.pendingEntry.SetTag(null);
                if (value != null)
                {
                    this.pendingEntry.SetTag(value.Clone());
                }

                this.BeforeCommit();
                if (this.recordToUndo == true)
                {
                    this.undoStack.Push(this.pendingEntry);
                } else
                {
                    this.redoStack.Push(this.pendingEntry);
                }

                this.entryCount++;
            }
        }

        public void Clear()
        {
            this.undoStack.Clear();
            this.redoStack.Clear();
        }

        /// <summary>
        /// Only the outermost call raises changed and pushes a start marker; inner calls only
        /// deepen the nesting. Example: two nested calls leave groupDepth at 2 with one start
        /// marker.
        /// </summary>
        public void BeginGroup()
        {
            if (this.isEnabled == true)
            {
                if (this.groupDepth == 0)
                {
                    if (this.changed != null)
                    {
                        this.changed(this, EventArgs.Empty);
                    }

                    if (this.recordToUndo)
                    {
                        this.undoStack.Push(new RenderStateEntry(null, 555555555));
                    } else
                    {
                        this.redoStack.Push(new RenderStateEntry(null, 555555555));
                    }
                }

                this.groupDepth++;
            }
        }

        /// <summary>
        /// Inner calls only decrement; the call that returns groupDepth to 0 closes the group.
        /// </summary>
        public void EndGroup()
        {
            if (this.isEnabled == true)
            {
                this.groupDepth--;
                if (this.groupDepth != 0)
                {
                    return;
                }

                // A group with commits is sealed with an end marker holding the count; a new undo
                // group recorded outside Redo also discards the redo history.
                if (this.entryCount > 0)
                {
                    if (this.recordToUndo)
                    {
                        this.undoStack.Push(new RenderStateEntry(null, 555555556, this.entryCount));
                        if (this.isRedoing == false)
                        {
                            this.redoStack.Clear();
                        }
                    } else
                    {
                        this.redoStack.Push(new RenderStateEntry(null, 555555556, this.entryCount));
                    }
                } else
                {
                    // A group with no commits is removed by popping its start marker off the top
                    // of the stack.
                    if (this.recordToUndo == false)
                    {
                        this.redoStack.Pop();
                    } else
                    {
                        this.undoStack.Pop();
                    }
                }

                this.entryCount = 0;

                // Raised after every outermost EndGroup, whether or not the group recorded
                // anything.
                if (this.reset != null)
                {
                    this.reset(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// This and the following static helpers each forward one call to the given object or the
        /// HighlightingManager singleton and return its result.
        /// </summary>
        internal static string ReadValue(XmlReader reader, int key1, int key2)
        {
            return reader.Value;
        }

        internal static void SetInterval(DispatcherTimer timer, TimeSpan interval, int key1, int key2)
        {
            timer.Interval = interval;
        }

        internal static Result ScaleStack(MatrixStack stack, float x, float y, float z, int key1, int key2)
        {
            return stack.ScaleLocal(x, y, z);
        }

        internal static HighlightingManager GetHighlightingManager(int key1, int key2)
        {
            return HighlightingManager.Instance;
        }
    }
}
