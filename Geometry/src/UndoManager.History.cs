/*
 * Records edits as before/after state snapshots on an undo stack and a redo stack, grouped by
 * marker entries: action 555555555 opens a group and 555555556 closes it, carrying the number of
 * entries committed inside. Callers open a group, snapshot state with BeginEntry or Capture, call
 * CommitEntry with the new state, then close the group. Undo and Redo restore nothing themselves;
 * they pop one group and pass each entry to the registered handlers, while entries the handlers
 * commit land on the opposite stack. A node record and a comparer ordering nodes by X sit
 * alongside.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media.Media3D;

namespace Geometry
{
	internal sealed partial class ViewportNode
	{
		public Arc2 Anchor;

		public Point3D Position;

		public LinkedListNode<Arc2> Link;

		public Arc2 Target;

		public ShapeChain Mode;

		public bool IsHit;

		public bool IsLocked;

		public bool IsSelected;

		public override string ToString()
		{
			return this.Position.X.ToString() + " " + this.IsHit;
		}
	}

	internal sealed partial class DepthComparer : IComparer<ViewportNode>
	{
		/// <summary>
		/// Sorts ascending by Position.X alone; nodes with equal X compare as 0 whatever their
		/// other fields.
		/// </summary>
		public int Compare(ViewportNode x, ViewportNode y)
		{
			if (x.Position.X < y.Position.X)
			{
				return -1;
			}
			if (x.Position.X > y.Position.X)
			{
				return 1;
			}
			return 0;
		}
	}

	public partial class UndoManager
	{
		private Stack<UndoEntry> undoStack;

		private Stack<UndoEntry> redoStack;

		/// <summary>
		/// Gates recording, undo and redo; it starts false, so nothing is kept until
		/// SetSuspended(true).
		/// </summary>
		private bool enabled;

		private bool replaying;

		private UndoEntry pending;

		/// <summary>
		/// Nesting level of BeginGroup calls; only the outermost level pushes or removes markers.
		/// </summary>
		private int groupDepth;

		/// <summary>
		/// Chooses the stack that commits and markers go to: true for undo, false for redo.
		/// </summary>
		private bool recordToUndo;

		/// <summary>
		/// Set while Redo runs so that closing its group does not empty the redo stack.
		/// </summary>
		private bool redoing;

		/// <summary>
		/// Entries committed since the outermost group opened, stored in the closing marker.
		/// </summary>
		private int groupCount;

		private UndoAction undoRequested;

		private UndoAction redoRequested;

		private EventHandler actionRecorded;

		private EventHandler historyCleared;

		/// <summary>
		/// Writes the value straight into the enabled flag, so passing true turns recording on.
		/// </summary>
		public void SetSuspended(bool value)
		{
			this.enabled = value;
		}

		public bool GetCanUndo()
		{
			return this.undoStack.Count > 0;
		}

		public bool GetCanRedo()
		{
			return this.redoStack.Count > 0;
		}

		public bool GetInGroup()
		{
			return this.groupDepth > 0;
		}

		public void AddUndoRequested(UndoAction value)
		{
			// Lock-free subscribe: retries the combine whenever another thread swapped the
			// delegate between the read and the exchange.
			UndoAction handler = this.undoRequested;
			UndoAction previous;
			do
			{
				previous = handler;
				handler = Interlocked.CompareExchange<UndoAction>(ref this.undoRequested, (UndoAction) Delegate.Combine(previous, value), previous);
			}
			while (handler != (object) previous);
		}

		public void AddRedoRequested(UndoAction value)
		{
			UndoAction handler = this.redoRequested;
			UndoAction previous;
			do
			{
				previous = handler;
				handler = Interlocked.CompareExchange<UndoAction>(ref this.redoRequested, (UndoAction) Delegate.Combine(previous, value), previous);
			}
			while (handler != (object) previous);
		}

		public void AddActionRecorded(EventHandler value)
		{
			EventHandler eventHandler = this.actionRecorded;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.actionRecorded, (EventHandler) Delegate.Combine(eventHandler2, value), eventHandler2);
			}
			while (eventHandler != (object) eventHandler2);
		}

		public void AddHistoryCleared(EventHandler value)
		{
			EventHandler eventHandler = this.historyCleared;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.historyCleared, (EventHandler) Delegate.Combine(eventHandler2, value), eventHandler2);
			}
			while (eventHandler != (object) eventHandler2);
		}

		public UndoManager()
		{
			this.undoStack = new Stack<UndoEntry>();
			this.redoStack = new Stack<UndoEntry>();
			this.enabled = false;
			this.recordToUndo = true;
		}

		/// <summary>
		/// Empties both stacks, disposing any before or after state that is IDisposable, unlike
		/// Clear, which only drops entries.
		/// </summary>
		public void DisposeEntries()
		{
			while (this.undoStack.Count > 0)
			{
				UndoEntry entry = this.undoStack.Pop();
				if (entry.GetBefore() is IDisposable)
				{
					(entry.GetBefore() as IDisposable).Dispose();
				}
				if (entry.GetAfter() is IDisposable)
				{
					(entry.GetAfter() as IDisposable).Dispose();
				}
			}
			while (this.redoStack.Count > 0)
			{
				UndoEntry entry2 = this.redoStack.Pop();
				if (entry2.GetBefore() is IDisposable)
				{
					(entry2.GetBefore() as IDisposable).Dispose();
				}
				if (entry2.GetAfter() is IDisposable)
				{
					(entry2.GetAfter() as IDisposable).Dispose();
				}
			}
		}

		private UndoEntry PopUndo()
		{
			UndoEntry result = this.undoStack.Pop();
			return result;
		}

		private UndoEntry PopRedo()
		{
			UndoEntry result = this.redoStack.Pop();
			return result;
		}

		public void Undo()
		{
			if (!this.enabled)
			{
				return;
			}
			if (this.undoStack.Count == 0)
			{
				return;
			}
			// The top is normally the closing marker; for a group with entries e1 and e2 the stack
			// reads begin, e1, e2, end, so handlers see end, e2, e1, begin.
			UndoEntry entry = this.PopUndo();
			if (this.undoRequested != null)
			{
				this.undoRequested(entry);
			}
			entry = this.PopUndo();
			// The opening marker directly beneath means the group held nothing to replay.
			if (entry.GetAction() == 555555555)
			{
				this.replaying = false;
				this.enabled = true;
				return;
			}
			this.replaying = true;
			// Entries the handlers commit while reverting go to the redo stack, inside a group of
			// their own.
			this.DisableRecording();
			this.BeginGroup();
			do
			{
				if (this.undoRequested != null)
				{
					this.undoRequested(entry);
				}
				if (this.undoStack.Count > 0)
				{
					entry = this.PopUndo();
				}
			}
			while (entry != null && entry.GetAction() != 555555555);
			if (entry != null && this.undoRequested != null)
			{
				this.undoRequested(entry);
			}
			this.EndGroup();
			this.EnableRecording();
			this.enabled = true;
			this.replaying = false;
		}

		public void Redo()
		{
			if (!this.enabled)
			{
				return;
			}
			if (this.redoStack.Count == 0)
			{
				return;
			}
			this.redoing = true;
			UndoEntry entry = this.PopRedo();
			if (this.redoRequested != null)
			{
				this.redoRequested(entry);
			}
			entry = this.PopRedo();
			if (entry.GetAction() == 555555556)
			{
				this.replaying = false;
				this.enabled = true;
				return;
			}
			this.replaying = true;
			// Commits made while replaying go back onto the undo stack.
			this.EnableRecording();
			this.BeginGroup();
			do
			{
				if (this.redoRequested != null)
				{
					this.redoRequested(entry);
				}
				if (this.redoStack.Count > 0)
				{
					entry = this.PopRedo();
				}
			}
			while (entry != null && entry.GetAction() != 555555555);
			if (entry != null && this.redoRequested != null)
			{
				this.redoRequested(entry);
			}
			this.EndGroup();
			this.enabled = true;
			this.replaying = false;
			this.redoing = false;
		}

		private void OnEntryCommitted()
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

		public void BeginEntry(int action, ICloneable state)
		{
			if (!this.enabled)
			{
				return;
			}
			// Keeps a clone so later edits to the live state do not alter the snapshot.
			this.pending = new UndoEntry(state.Clone(), action);
		}

		public void Capture(int action, ICloneable state, object data, int index)
		{
			if (!this.enabled)
			{
				return;
			}
			if (state == null)
			{
				this.pending = new UndoEntry(null, action, data, index);
				return;
			}
			// Shape2 states are copied through Clone2 instead of Clone.
			if (state is Shape2)
			{
				this.pending = new UndoEntry((state as Shape2).Clone2(), action, data, index);
				return;
			}
			this.pending = new UndoEntry(state.Clone(), action, data, index);
		}

		public void CommitEntry(ICloneable state)
		{
			if (!this.enabled)
			{
				return;
			}
			// Needs BeginEntry or Capture to have set pending first; a null state leaves the after
			// snapshot null.
			this.pending.SetAfter(null);
			if (state != null)
			{
				this.pending.SetAfter(state.Clone());
			}
			this.OnEntryCommitted();
			if (this.recordToUndo)
			{
				this.undoStack.Push(this.pending);
			}
			else
			{
				this.redoStack.Push(this.pending);
			}
			this.groupCount++;
		}

		public void Clear()
		{
			this.undoStack.Clear();
			this.redoStack.Clear();
		}

		public void BeginGroup()
		{
			if (!this.enabled)
			{
				return;
			}
			// Only the outermost call raises actionRecorded and pushes the opening marker.
			if (this.groupDepth == 0)
			{
				if (this.actionRecorded != null)
				{
					this.actionRecorded(this, EventArgs.Empty);
				}
				if (this.recordToUndo)
				{
					this.undoStack.Push(new UndoEntry(null, 555555555));
				}
				else
				{
					this.redoStack.Push(new UndoEntry(null, 555555555));
				}
			}
			this.groupDepth++;
		}

		public void EndGroup()
		{
			if (!this.enabled)
			{
				return;
			}
			this.groupDepth--;
			if (this.groupDepth == 0)
			{
				if (this.groupCount > 0)
				{
					if (this.recordToUndo)
					{
						// A new group on the undo stack discards the redo history unless it was
						// produced by Redo.
						this.undoStack.Push(new UndoEntry(null, 555555556, this.groupCount));
						if (!this.redoing)
						{
							this.redoStack.Clear();
						}
					}
					else
					{
						this.redoStack.Push(new UndoEntry(null, 555555556, this.groupCount));
					}
				}
				else if (this.recordToUndo)
				{
					// With no commits inside, the opening marker pushed by BeginGroup is removed
					// so no empty group remains.
					this.undoStack.Pop();
				}
				else
				{
					this.redoStack.Pop();
				}
				this.groupCount = 0;
				if (this.historyCleared != null)
				{
					this.historyCleared(this, EventArgs.Empty);
				}
			}
		}
	}
}
