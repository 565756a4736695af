/*
 * Keeps a registry of motion devices and a flat list of per-axis entries numbered across all
 * devices, with the Scores, Scratch and Backup arrays sized to that entry count. Removing a device
 * moves the Ids of the entries after it down and deletes its entries. RefreshValues saves every
 * entry's Margin, passes the values to OnForcesChanged, replays each slot's label through
 * EnqueueCommand in immediate mode, then puts the saved Margins back. EnqueueCommand removes
 * spaces, stores any text in parentheses in the label field, and either parses the line at once or
 * queues it as a TextEntry.
 */
namespace Geometry
{
    using TORVITRO.Motion;
    using System;

    public partial class Allocator
    {
        public void AddCommand(MotionDeviceBase device)
        {
            this.Commands.Add(device);
            device.SetCalibration(this);
            for (int i = 0; i < device.GetAxisCount(); i++)
            {
                // One entry per axis. Id is the entry's position in Entries and Order is the axis
                // number within its device, so a 3-axis device followed by a 2-axis one gives Ids
                // 0–4, with Orders 0,1,2 and then 0,1.
                ShapeState item = new ShapeState(device) {
                    Id = this.Entries.Count,
                    Order = i
                };
                this.Entries.Add(item);
            }
            this.ValueCount = this.Entries.Count;
            // These arrays are created again on every add, so whatever they held before is lost.
            this.Scores = new double[this.ValueCount];
            this.Scratch = new double[this.ValueCount];
            this.Backup = new double[this.ValueCount];
        }

        public ShapeState GetEntry(int index)
        {
            return this.Entries[index];
        }

        public ShapeState FindEntryByName(string name)
        {
            foreach (ShapeState entry in this.Entries)
            {
                if (MeshBuilder.StringEquals(entry.SourceKey, name, 1002, 961))
                {
                    return entry;
                }
            }
            // Returns null when no entry matches.
            return null;
        }

        public MotionDeviceBase GetCommand(int index)
        {
            return this.Commands[index];
        }

        public void RemoveCommand(int index)
        {
            // Only entries after the first one owned by the removed device are moved down.
            // Removing the 3-axis device above turns Ids 3 and 4 into 0 and 1.
            bool found = false;
            int count = this.Commands[index].GetAxisCount();
            for (int i = 0; i < this.ValueCount; i++)
            {
                ShapeState entry = this.GetEntry(i);
                if (entry.Context == this.Commands[index])
                {
                    found = true;
                }
                else if (found)
                {
                    entry.Id -= count;
                }
            }
            // The removed device's entries are taken out of Entries, so ValueCount matches its
            // length again.
            for (int i = this.Entries.Count - 1; i >= 0; i--)
            {
                // The loop runs backward so that RemoveAt does not shift entries that have not
                // been checked yet.
                if (this.Entries[i].Context == this.Commands[index])
                {
                    this.Entries.RemoveAt(i);
                }
            }
            this.ValueCount -= count;
            // The device is removed last because both loops above compare against Commands[index].
            this.Commands.RemoveAt(index);
        }

        public void RefreshValues()
        {
            this.commandIndex = -1;
            // The snapshot lets the final loop undo any Margin changes made while OnForcesChanged
            // runs and the slot commands replay.
            this.savedValues = new double[this.ValueCount];
            for (int i = 0; i < this.ValueCount; i++)
            {
                this.savedValues[i] = this.Entries[i].Margin;
            }
            double[] values = new double[this.ValueCount];
            for (int i = 0; i < this.ValueCount; i++)
            {
                values[i] = this.Entries[i].Margin;
            }
            this.OnForcesChanged(values, true, false, -1);
            if (this.slots != null)
            {
                for (int i = 0; i < this.slots.Length; i++)
                {
                    // With immediate set to true, each label is parsed at once with its slot index
                    // instead of being queued.
                    this.EnqueueCommand(this.slots[i].Label, i, true);
                }
            }
            for (int i = 0; i < this.ValueCount; i++)
            {
                this.Entries[i].Margin = this.savedValues[i];
            }
        }

        public bool IsValidExpression(string text)
        {
            string str = StringDecoder.DecodeString2(673209530);
            if ((text == null) || (RouteConnector2.GetTextLength(text, 816, 893) == 0))
            {
                return false;
            }
            if (CircularArc.CharAt(text, 0, 306, 259) == '%')
            {
                return false;
            }
            for (int i = 0; i < text.Length; i++)
            {
                char ch = CircularArc.CharAt(text, i, 531, 546);
                if (ch == ' ')
                {
                    continue;
                }
                if (ch != '(')
                {
                    str = str + ch;
                    continue;
                }
                this.label = StringDecoder.ResolveString(1296867048);
                // The shared index stops on ')', and the outer i++ then steps past it. Without a
                // ')', reading goes on to the end of the text.
                for (i++; i < RouteConnector2.GetTextLength(text, 151, 218); i++)
                {
                    if (CircularArc.CharAt(text, i, 432, 385) == ')')
                    {
                        break;
                    }
                    this.label = BrushFactory.Concat(this.label, CircularArc.CharAt(text, i, 184, 137), 516, 600);
                }
            }
            return (str != StringDecoder.ResolveString2(2082973737));
        }

        public bool EnqueueCommand(string text, int index, bool immediate = false)
        {
            string str = StringDecoder.ResolveString2(2082973737);
            for (int i = 0; i < RouteConnector2.GetTextLength(text, 170, 231); i++)
            {
                char ch = CircularArc.CharAt(text, i, 616, 601);
                if (ch == ' ')
                {
                    continue;
                }
                if (ch != '(')
                {
                    str = BrushFactory.Concat(str, ch, 725, 649);
                    continue;
                }
                this.label = StringDecoder.DecodeString2(673209530);
                for (i++; i < RouteConnector2.GetTextLength(text, 384, 461); i++)
                {
                    if (CircularArc.CharAt(text, i, 264, 313) == ')')
                    {
                        break;
                    }
                    this.label = BrushFactory.Concat(this.label, CircularArc.CharAt(text, i, 496, 449), 581, 537);
                }
            }
            // Returns false when at most one character is left after spaces and the parenthesized
            // part are removed.
            if (RouteConnector2.GetTextLength(str, 276, 345) <= 1)
            {
                return false;
            }
            str = MotionScript.ProcessLine(str, 270, 319);
            if (immediate)
            {
                // isCancelled is true only while ParseLine runs. This branch returns false even
                // after the line has been parsed.
                this.isCancelled = true;
                this.ParseLine(str, index);
                this.isCancelled = false;
                return false;
            }
            TextEntry entry = default(TextEntry);
            entry.Title = str;
            entry.Text = this.label;
            if (index > -1)
            {
                // Finds the next visible slot after index. For index 2 with slot 3 hidden and slot
                // 4 visible, Code is 4. If no later slot is visible, Code equals slots.Length.
                int slot = index + 1;
                while ((slot < this.slots.Length) && !this.slots[slot].IsVisible)
                {
                    slot++;
                }
                entry.Code = slot;
            }
            else
            {
                entry.Code = -1;
            }
            try
            {
                // Waits while more than 100 entries are pending, PendingEnd is set and the queue
                // is not idle.
                while ((this.pendingQueue.Count > 100) && this.PendingEnd && !this.isIdle)
                {
                    BoundsMath.Wait();
                }
                // The entry is queued only when PendingEnd is set and the queue is not idle, but
                // the method returns true either way.
                if (this.PendingEnd && !this.isIdle)
                {
                    this.pendingQueue.Enqueue(entry);
                }
                return true;
            }
            catch (Exception exception)
            {
                // Any exception is logged and the method returns false.
                Logger.Log(new object[] { exception.Message });
                return false;
            }
        }
    }
}
