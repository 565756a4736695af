/*
 * Keeps the solver's list of motion devices and the flat list of axes they contribute, and turns
 * text lines into commands. Adding a device attaches it, appends one axis entry per device axis,
 * then recreates the per-axis target, accumulator and velocity arrays at the new axis count.
 * Removing a device renumbers the later axes and drops its own. Command text has its spaces
 * removed, and any text in parentheses goes into currentLabel. SendCommand then either parses the
 * text at once or queues it with a priority taken from the next visible drive.
 */
using System;

namespace Geometry
{
    public partial class BeamSolver
    {
        public void AddDevice(MotionDevice device)
        {
            segments.Add(device);
            device.Attach(this);

            int i;
            for (i = 0; i < device.GetAxisCount(); ++i)
            {
                // DisplayIndex is the axis's position in the flat list and DisplayCount its
                // position within the device; adding a 3-axis device after 2 existing axes gives
                // DisplayIndex 2, 3, 4 and DisplayCount 0, 1, 2.
                var srClipPos = new ViewportSettings(device) { DisplayIndex = axes.Count, DisplayCount = i };
                axes.Add(srClipPos);
            }

            axisCount = axes.Count;
            // The arrays are recreated rather than resized, so earlier values in them are
            // discarded on every add.
            targetAngles = new double[axisCount];
            accumulator = new double[axisCount];
            velocities = new double[axisCount];
        }

        public ViewportSettings GetAxis(int index)
        {
            return axes[index];
        }

        public ViewportSettings FindAxis(string name)
        {
            foreach (var srClipPos in axes)
            {
                // Returns the first axis whose LookupName matches, or null once the loop ends
                // without a match.
                if (srClipPos.LookupName == name) return srClipPos;
            }

            return null;
        }

        public MotionDevice GetDevice(int index)
        {
            return segments[index];
        }

        public void RemoveDevice(int index)
        {
            var bRemoved = false;
            var iSameCount = segments[index].GetAxisCount();
            // Axes after the first axis of the removed device are shifted down by its axis count
            // so DisplayIndex stays contiguous; the device's own axes are skipped and then removed
            // from the axes list.
            for (var i = 0; i < axisCount; ++i)
            {
                var srClipPos = GetAxis(i);
                if (srClipPos.Host == segments[index])
                    bRemoved = true;
                if (bRemoved)
                {
                    if (srClipPos.Host == segments[index])
                    {
                        continue;
                    }
                    srClipPos.DisplayIndex -= iSameCount;
                }
            }

            var removedHost = segments[index];
            // Walking backwards keeps the remaining indices valid while RemoveAt shifts later
            // entries down.
            for (var j = axes.Count - 1; j >= 0; --j)
            {
                if (axes[j].Host == removedHost) axes.RemoveAt(j);
            }

            // axisCount shrinks to match the axes left in the list; the per-axis arrays are not
            // resized here.
            axisCount -= iSameCount;
            segments.RemoveAt(index);
        }

        public void Reinitialize()
        {
            int i;
            currentCode = -1;

            // Each axis Tolerance is saved first because the replayed commands may change it; the
            // last loop copies the saved values back.
            amplitudes = new double[axisCount];
            for (i = 0; i < axisCount; ++i)
            {
                amplitudes[i] = axes[i].Tolerance;
            }

            var targets = new double[axisCount];
            for (i = 0; i < axisCount; ++i)
            {
                targets[i] = axes[i].Tolerance;
            }

            ApplyTargets(targets, true, false, -1);

            if (drives != null)
            {
                for (var driveIndex = 0; driveIndex < drives.Length; ++driveIndex)
                {
                    // Each drive's Title is sent with immediate set, so it is parsed at once
                    // rather than queued.
                    SendCommand(drives[driveIndex].Title, driveIndex, true);
                }
            }

            for (i = 0; i < axisCount; ++i)
            {
                axes[i].Tolerance = amplitudes[i];
            }
        }

        public bool IsExecutableLine(string line)
        {
            var text = StringDecoder.DecodeString3(1540053451);
            // Null, empty and '%'-prefixed lines are never executable.
            if (line == null) return false;

            if (line.Length == 0) return false;

            if (line[0] == '%') return false;

            for (var i = 0; i < line.Length; ++i)
            {
                var ch = line[i];
                if (ch == ' ')
                {
                    continue;
                }

                // Text between '(' and ')' goes to currentLabel, not text; an unclosed '(' takes
                // the rest of the line.
                if (ch == '(')
                {
                    currentLabel = StringDecoder.Decrypt(957506102);
                    i += 1;
                    while (i < line.Length && line[i] != ')')
                    {
                        currentLabel += line[i];
                        ++i;
                    }
                }
                else
                {
                    text += ch;
                }
            }

            // Scanning also updates currentLabel as a side effect, even when the result is false.
            return text != StringDecoder.DecodeString(540082149);
        }

        public bool SendCommand(string line, int index, bool immediate = false)
        {
            var text = StringDecoder.DecodeString(540082149);
            for (var i = 0; i < line.Length; ++i)
            {
                var ch = line[i];
                if (ch == ' ')
                {
                    continue;
                }

                if (ch == '(')
                {
                    currentLabel = StringDecoder.DecodeString3(1540053451);
                    i += 1;
                    while (i < line.Length && line[i] != ')')
                    {
                        currentLabel += line[i];
                        ++i;
                    }
                }
                else
                {
                    text += ch;
                }
            }

            // Text of length 0 or 1 returns false without being parsed or queued.
            if (text.Length <= 1)
            {
                return false;
            }

            text = TextFormatter.FormatCommand(text, 413, 459);

            if (immediate)
            {
                // flagK is set only while ParseBlock runs.
                flagK = true;

                ParseBlock(text, index);

                flagK = false;
                // This path returns false even after parsing, so a true result only ever comes
                // from the queueing branch.
                return false;
            }

            var fifo = new LocalizedLabel();
            fifo.Text = text;
            fifo.Tooltip = currentLabel;
            if (index > -1)
            {
                // Priority becomes the first drive after index whose IsVisible is true, or
                // drives.Length if none is; with index 1, drive 2 hidden and drive 3 visible,
                // Priority is 3.
                var next = index + 1;
                while (next < drives.Length && !drives[next].IsVisible)
                {
                    ++next;
                }
                fifo.Priority = next;
            }
            else
            {
                fifo.Priority = -1;
            }

            try
            {
                // Waits while more than 100 commands are queued and allowForward holds without
                // allowReverse.
                while (commandQueue.Count > 100 && allowForward && !allowReverse)
                {
                    Diagnostics2.Wait();
                }

                // If that mode does not hold, the command is not queued but true is still
                // returned.
                if (allowForward && !allowReverse)
                {
                    commandQueue.Enqueue(fifo);
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception in the wait or enqueue is logged by its message and reported as
                // false.
                Logger2.Write(new object[] { e.Message });
                return false;
            }
        }
    }
}
