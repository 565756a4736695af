/*
 * Keeps the allocator's device list alongside a flat list of per-axis state entries, with value
 * arrays sized to the axis total. AttachRow appends a device's axes at the end, and RemoveRow
 * drops them and shifts the slots of later entries down. Refresh saves every axis threshold, runs
 * TransformValues on them, replays each filter label through ParseAndQueue in immediate mode, then
 * restores the saved thresholds. Both line scanners skip spaces, collect parenthesised text into
 * the shared currentToken field, and gather the remaining characters.
 */
using System;

namespace Geometry
{
	public partial class Allocator
	{
		//-------------------------------------------------------------------
		// add the device to the model collection and create one state entry
		// for each of its axes
		public void AttachRow(MotionDevice device) {
			cells.Add(device);
			device.SetProfiles(this);
			for (int i = 0; i < device.GetAxisCount(); i++)
			{
				AxisSetup state = new AxisSetup(device);
				// Slot is the entry's position in columns, so one device's slots are consecutive;
				// with 3 axes present, a 2-axis device gets slots 3 and 4.
				state.Slot = columns.Count;
				state.Rank = i;
				columns.Add(state);
			}
			activeCount = columns.Count;
			// The three arrays are reallocated at the new total size, so their earlier contents
			// are discarded.
			workingValues = new double[activeCount];
			accumulated = new double[activeCount];
			savedValues = new double[activeCount];
		}
		//-------------------------------------------------------------------
		public AxisSetup GetColumn(int index)
		{
			return columns[index];
		}
		public AxisSetup FindColumn(string name)
		{
			foreach (AxisSetup state in columns)
			{
				if (state.Name == name) return state;
			}
			return null;
		}
		public MotionDevice GetRow(int index)
		{
			return cells[index];
		}
		public void RemoveRow(int index)
		{
			bool found = false;
			int count = cells[index].GetAxisCount();
			// Once the device's first entry is seen, every later entry's Slot drops by its axis
			// count; removing a 2-axis device at slots 3 and 4 moves slot 5 to 3.
			for (int i = 0; i < activeCount; i++)
			{
				AxisSetup state = GetColumn(i);
				if (state.Config == cells[index])
				{
					found = true;
				}
				else if (found)
				{
					state.Slot -= count;
				}
			}
			// Walks backward so RemoveAt does not shift entries that have not been checked yet.
			for (int i = activeCount - 1; i >= 0; i--)
			{
				if (columns[i].Config == cells[index]) columns.RemoveAt(i);
			}
			activeCount -= count;
			cells.RemoveAt(index);

		}
		//-------------------------------------------------------------------
		public void Refresh()
		{
			activeRow = -1;
			// The snapshot lets the end of Refresh undo any threshold changes made by the
			// transform and the filter replay.
			snapshot = new double[activeCount];
			for (int i = 0; i < activeCount; i++)
				snapshot[i] = columns[i].Threshold;
			double[] values = new double[activeCount];
			for (int i = 0; i < activeCount; i++)
				values[i] = columns[i].Threshold;
			TransformValues(values, true, false, -1);
			if (filters != null)
			{
				for (int i = 0; i < filters.Length; i++)
				{
					// Immediate mode parses the label straight away through ParseBlock instead of
					// queueing it.
					ParseAndQueue(filters[i].Label, i, true);
				}
			}
			for (int i = 0; i < activeCount; i++)
			{
				columns[i].Threshold = snapshot[i];
			}
		}
		//-------------------------------------------------------------------
		public bool IsWellFormed(string line)
		{
			string text = StringDecoder.DecryptString4(1188681552);
			if (line == null)
			{
				return false;
			}
			if (line.Length == 0)
			{
				return false;
			}
			if (line[0] == '%')
			{
				return false;
			}
			int i = 0;
			char c;
			while (i < line.Length)
			{
				c = line[i];
				if (c == ' ')
				{
					i++;
					continue;							// discard white space
				}
				if (c == '(')
				{
					currentToken = StringDecoder.DecodeString(1390533207);
					i++;
					// An unclosed parenthesis collects up to the end of the line.
					while (i < line.Length && line[i] != ')')
					{
						currentToken += line[i];
						i++;
					}
					i++;
					continue;
				}
				text += c;
				i++;
			}
			return text != StringDecoder.DecodeText(1401822842);
		}

		public bool ParseAndQueue(string line, int filterIndex, bool immediate = false)
		{
			string text = StringDecoder.DecodeText(1401822842);
			int i = 0;
			while (i < line.Length)
			{
				char c = line[i];
				if (c == ' ')
				{
					i++;
					continue;
				}
				if (c == '(')
				{
					currentToken = StringDecoder.DecryptString4(1188681552);
					i++;
					while (i < line.Length && line[i] != ')')
					{
						currentToken += line[i];
						i++;
					}
					i++;
					continue;
				}
				text += c;
				i++;
			}
			// Text of one character or fewer is rejected before it is upper-cased.
			if (text.Length <= 1)
			{
				return false;
			}
			text = text.ToUpper();
			if (immediate)
			{
				isBatching = true;
				this.ParseBlock(text, filterIndex);
				isBatching = false;
				return false;
			}
			TextEntry entry = new TextEntry();
			entry.Title = text;
			entry.Description = currentToken;
			// Length holds the index of the next active filter after filterIndex, or
			// filters.Length if there is none.
			if (filterIndex > -1)
			{
				int next = filterIndex + 1;
				while (next < filters.Length && !filters[next].IsActive)
				{
					next++;
				}
				entry.Length = next;
			}
			else
			{
				entry.Length = -1;
			}
			try
			{
				// Waits, calling ControlHelpers.Initialize repeatedly, while more than 100 entries
				// are queued and the state is forward and not idle.
				while (commandQueue.Count > 100 && isForward && !isIdle)
				{
					ControlHelpers.Initialize();
				}
				if (isForward && !isIdle)
				{
					commandQueue.Enqueue(entry);
				}
				// Returns true even when the entry was not enqueued.
				return true;
			}
			catch (Exception e)
			{
				FileLogger.Write(new object[] { e.Message });
				return false;
			}
		}
	}
}
