/*
 * Interprets one text line of letter-prefixed words, G and M codes plus axis letters with their
 * numbers, and turns it into calls on the rest of the Allocator. ParseLine scans the line with
 * ReadDouble and ReadInt, collects values into locals, and acts only once the whole line is read:
 * M-word actions first, then the motion or mode chosen by commandIndex. The motion mode persists
 * across lines through commandIndex and revision, and the unit and absolute or relative flags set
 * here are read by ScaleValues and ScaleToMillimetres. LoadRecords splits a whole program into
 * slots, and SetEntryValue stores one axis value and mirrors it into position and, when PendingEnd
 * is set, into the entry's Context.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Globalization;

namespace Geometry
{
    public partial class Allocator
    {
        /// <summary>
        /// Parses one program line left to right and acts on it after every word is read. M-word
        /// commands run before any motion, and a line with an M word moves only when it has an
        /// axis word. A null line returns false without touching any state.
        /// </summary>
        bool ParseLine(string text, int lineIndex)
        {
            if (text == null)
            {
                return false;
            }

            // A line equal to this one decoded string is dropped before IsParsing or any other
            // state changes.
            if (MeshBuilder.StringEquals(text, StringDecoder.DecodeString4(877434034), 313, 274))
            {
                return false;
            }

            IsParsing = true;
            double[] axes = new double[ValueCount];
            double[] centre = new double[3];
            double pValue = 0, rValue = 0, qValue = 0;
            int mCode = -1, tool = -1, gCode = 0;
            bool hasMotion = false;
            bool hasAxisWord = false;

            // Axes start at each entry's current Margin, so an axis the line does not name keeps
            // its present value in the arrays handed to the motion methods.
            for (int p = 0; p < ValueCount; p++)
            {
                axes[p] = Entries[p].Margin;
            }

            // Each Read call returns the index of the last character it consumed, so this loop's
            // increment lands on the next letter; for X12.5Y3 the X read returns 4 and the scan
            // resumes at Y.
            for (int index = 0; index < text.Length; index++)
            {
                char letter = text[index];
                switch (letter)
                {
                    case 'F':
                        // The F and S values go straight into MinX and MaxX, so they persist after
                        // this line whether or not it moves.
                        index = ReadDouble(text, index, ref MinX);
                        break;

                    case 'G':
                        index = ReadInt(text, index, ref gCode);
                        switch (gCode)
                        {
                            case 0:
                            case 1:
                            case 2:
                            case 3:
                            case 4:
                            case 81:
                            case 82:
                            case 83:
                            case 84:
                            case 85:
                                // Motion and drilling modes are remembered in commandIndex
                                // across lines. Other G codes only flip flags and leave the active
                                // mode alone.
                                hasMotion = true;
                                this.commandIndex = gCode;
                                break;

                            default:
                                ApplyModeFlag(gCode);
                                break;
                        }
                        break;

                    case 'I':
                        index = ReadDouble(text, index, ref centre[0]);
                        break;
                    case 'J':
                        index = ReadDouble(text, index, ref centre[1]);
                        break;
                    case 'K':
                        index = ReadDouble(text, index, ref centre[2]);
                        break;

                    case 'M':
                        // The M code is only stored here; its action waits for the end of the
                        // line, so M6 T2 still selects tool 2 because T is read before the M
                        // switch runs.
                        index = ReadInt(text, index, ref mCode);
                        break;

                    case 'P':
                        index = ReadDouble(text, index, ref pValue);
                        break;
                    case 'Q':
                        index = ReadDouble(text, index, ref qValue);
                        break;
                    case 'R':
                        index = ReadDouble(text, index, ref rValue);
                        // FlipOrientation is tested when R is read, so a G98 or G99 only affects
                        // an R that comes after it on the same line.
                        if (FlipOrientation)
                        {
                            // The R value scaled to stored units is compared with one named
                            // entry's Margin; when that Margin is larger, R is replaced by another
                            // named entry's Margin, otherwise the raw R is kept.
                            rValue = FindEntryByName(StringDecoder.Decode(1825513797)).Margin > ScaleToMillimetres(rValue)
                                ? FindEntryByName(StringDecoder.DecodeString(1266591699)).Margin
                                : rValue;
                        }
                        break;
                    case 'S':
                        index = ReadDouble(text, index, ref MaxX);
                        break;
                    case 'T':
                        index = ReadInt(text, index, ref tool);
                        break;

                    default:
                        // Any character with no matching entry, including one that is not a known
                        // letter, ends the scan; words read before it still act, words after it
                        // are dropped.
                        ShapeState entry = FindEntryByName(letter.ToString());
                        if (entry == null)
                        {
                            index = text.Length;
                            break;
                        }

                        hasMotion = true;
                        hasAxisWord = true;
                        switch (this.commandIndex)
                        {
                            case 0:
                            case 1:
                            case 2:
                            case 3:
                            case 81:
                            case 82:
                            case 83:
                            case 84:
                            case 85:
                                break;

                            default:
                                // An axis word under a mode that is not a move, such as dwell 4 or
                                // the -1 left by an M word, resumes revision, the last mode that
                                // actually moved.
                                this.commandIndex = this.revision;
                                break;
                        }

                        // entry.Id indexes axes directly, so every entry's Id must be below
                        // ValueCount.
                        index = ReadDouble(text, index, ref axes[entry.Id]);
                        break;
                }// EoR per char
            }// EoR per char group

            if (mCode > -1)
            {
                // An M word cancels the active mode, so the motion switch below matches no case
                // for this line unless it has an axis word.
                if (!hasAxisWord)
                {
                    this.commandIndex = -1;
                }
                switch (mCode)
                {
                    case 2:
                        this.OnIdle();
                        break;
                    case 3:
                        this.StartSampling(lineIndex);
                        break;
                    case 4:
                        this.ResetFlags(lineIndex);
                        break;
                    case 5:
                        this.ProcessBatch(lineIndex);
                        break;
                    case 6:
                        // tool stays -1 when the line has no T word, and that -1 is what
                        // SelectActive receives.
                        this.SelectActive(tool);
                        break;
                    case 7:
                        this.ProcessSingle(lineIndex);
                        break;
                    case 8:
                        this.ProcessRange(lineIndex);
                        break;
                    case 9:
                        this.ProcessPending(lineIndex);
                        break;
                }
            }

            if (hasMotion)
            {
                switch (this.commandIndex)
                {
                    case 0:
                        // Only the modes that move are copied into revision; dwell 4 is not, so a
                        // later bare axis word returns to the previous move rather than to dwell.
                        this.revision = this.commandIndex;
                        this.SnapToNearest(axes, lineIndex);
                        break;
                    case 1:
                        this.revision = this.commandIndex;
                        this.ApplyLinear(axes, lineIndex);
                        break;
                    case 2:
                        this.revision = this.commandIndex;
                        this.ApplyOffsetPath(axes, centre, lineIndex);
                        break;
                    case 3:
                        this.revision = this.commandIndex;
                        this.ApplyPath(axes, centre, lineIndex);
                        break;
                    case 4:
                        // Dwell takes its length from the P word read on this same line, 0 when P
                        // is absent.
                        this.SetDuration(pValue, lineIndex);
                        break;
                    case 20:
                        this.ApplyRunState(false);
                        break;
                    case 21:
                        this.ApplyRunState(true);
                        break;
                    case 81:
                        this.revision = this.commandIndex;
                        this.ProjectOntoPath(axes, rValue, lineIndex);
                        break;
                    case 82:
                        this.revision = this.commandIndex;
                        this.RunAscending(axes, rValue, pValue, lineIndex);
                        break;
                    case 83:
                        this.revision = this.commandIndex;
                        this.RunWithRestart(axes, rValue, qValue, lineIndex);
                        break;
                    case 84:
                        this.revision = this.commandIndex;
                        this.RunBounded(axes, rValue, lineIndex);
                        break;
                    case 85:
                        this.revision = this.commandIndex;
                        this.RunAdaptive(axes, rValue, pValue, lineIndex);
                        break;
                    case 90:
                        UseAbsolute = true;
                        break;
                    case 91:
                        UseAbsolute = false;
                        break;
                    case 93:
                        SkipSection = true;
                        break;
                    case 94:
                        SkipSection = false;
                        break;
                }
            }

            IsParsing = false;
            // ParseLine returns false on every path, so callers cannot use the result to tell a
            // parsed line from a skipped one.
            return false;
        }// EoM ParseLine

        /// <summary>
        /// Handles G codes that are not motion or drilling modes; each sets a flag that outlasts
        /// the line, and codes outside this list are ignored without error.
        /// </summary>
        void ApplyModeFlag(int code)
        {
            switch (code)
            {
                case 20:
                    this.ApplyRunState(false);
                    break;
                case 21:
                    this.ApplyRunState(true);
                    break;

                case 90:
                    UseAbsolute = true;
                    break;
                case 91:
                    UseAbsolute = false;
                    break;

                case 93:
                    SkipSection = true;
                    break;
                case 94:
                    SkipSection = false;
                    break;

                case 98:
                    FlipOrientation = true;
                    break;
                case 99:
                    FlipOrientation = false;
                    break;
            }

        }// EoM ApplyModeFlag

        /// <summary>
        /// Reads a number that starts right after the letter at index, accepting digits, '.', '+',
        /// '-' and 'E' and stopping at the first other character.
        /// </summary>
        int ReadDouble(string text, int index, ref double value)
        {
            string digits = StringDecoder.ResolveString3(1195819591);

            index++;

            while (index < text.Length)
            {
                char c = text[index];
                if ((c < '0' || c > '9') && c != '.' && c != '+' && c != '-' && c != 'E')
                {
                    break;
                }

                digits = BrushFactory.AppendChar(digits, c, 131, 223);
                index++;
            }

            if (digits.Length > 0)
            {
                // A run that is not a valid number, such as 1-2, makes Parse throw, and the
                // exception leaves ParseLine before any of the line's actions run.
                value = double.Parse(digits, CultureInfo.GetCultureInfo(9));
            }

            // Returning index - 1 points at the last consumed character; with no digits after the
            // letter it returns the letter's own index and value keeps its previous content.
            return index - 1;
        }// EoM ReadDouble

        /// <summary>
        /// Works like ReadDouble but accepts only digits and signs, so in G1.5 the read stops at
        /// the '.', which the main loop then treats as its own character.
        /// </summary>
        int ReadInt(string text, int index, ref int value)
        {
            string digits = StringDecoder.DecodeString(1266591437);

            index++;

            while (index < text.Length)
            {
                char c = text[index];
                if ((c < '0' || c > '9') && c != '+' && c != '-')
                {
                    break;
                }

                digits = BrushFactory.AppendChar(digits, c, 863, 771);
                index++;
            }

            if (digits.Length > 0)
            {
                value = int.Parse(digits);
            }

            return index - 1;
        }// EoM ReadInt

        double[] ScaleValues(double[] values)
        {
            double[] a = (double[])PririTra.Script.Face3D.CopyArray(values, 317, 278);

            // Scaling comes before the relative offset, so the offset is added in stored units.
            // For example, 2 in relative from 10 gives 2 × 25.4 + 10 = 60.8. IsInches holds what
            // ApplyRunState is given, true for G21 (millimetres), so a G20 program is the one scaled.
            if (!IsInches)
            {
                for (int c = 0; c < ValueCount; c++)
                {
                    a[c] *= 25.4;
                }
            }

            if (!UseAbsolute)
            {
                for (int b = 0; b < ValueCount; b++)
                {
                    a[b] += Entries[b].Margin;
                }
            }

            return a;
        }// EoM ScaleValues

        double ScaleToMillimetres(double value)
        {
            // Uses the same test as ScaleValues, so 0.5 becomes 12.7 when IsInches is false;
            // unlike ScaleValues it never adds the relative offset.
            if (!IsInches)
            {
                return value * 25.4; // # Inch 2 Metric
            }
            else
            {
                return value;
            }
        }// EoM ScaleToMillimetres

        // ========================================

        public void LoadRecords(string text)
        {
            // StringSplitOptions.None keeps empty pieces, so slot numbers line up with source line
            // numbers and text with two separators gives three slots even if the last is empty.
            string[] lines = text.Split(new string[] { StringDecoder.DecodeString3(1419167418) }, StringSplitOptions.None);

            slots = new OptionEntry[lines.Length];

            int slot = 0;
            foreach (string line in lines)
            {

                slots[slot].Label = line;
                // A slot's visibility is whatever IsValidExpression says of its raw text, stored
                // once here at load time.
                slots[slot].IsVisible = this.IsValidExpression(line);
                slot++;
            }

            // The scan stops at the first visible slot; when no slot is visible EntryIndex ends
            // equal to slots.Length, one past the last slot.
            for (this.EntryIndex = 0; (this.EntryIndex < slots.Length); this.EntryIndex++)
            {
                if (slots[this.EntryIndex].IsVisible)
                {
                    break;
                }
            }

            // These three calls run only after slots and EntryIndex are set, so the reset state
            // and the change notice both see the newly loaded program.
            this.ClearPending();
            this.ResetMotion();
            this.OnStateChanged();
        }// EoM LoadRecords

        // ---------------------------------

        public void SetEntryValue(int index, double value)
        {
            // Margin holds the value in stored units and Steps its integer form from ScaleToInt;
            // both are updated together so they stay in step, and index must lie within Entries.
            Entries[index].Margin = value;
            Entries[index].Steps = Entries[index].ScaleToInt(value);
            string key = Entries[index].SourceKey;

            // An entry with a null SourceKey, or one matching none of the three keys, updates only
            // its own fields and leaves position alone.
            if (key != null)
            {
                if (MeshBuilder.StringEquals(key, StringDecoder.ResolveString3(1195819643), 453, 494))
                {
                    ElementGroup.SetPointX(ref position, value, 1016, 961);
                }
                else if (MeshBuilder.StringEquals(key, StringDecoder.Decode(1825513796), 831, 788))
                {
                    StateTracker.SetY(ref position, value, 592, 514);
                }
                else if (MeshBuilder.StringEquals(key, StringDecoder.DecodeString2(673209785), 322, 361))
                {
                    ItemListView.SetDepth(ref position, value, 645, 693);
                }
            }

            // Only while PendingEnd is set is the new step count pushed out through the entry's
            // Context; otherwise the change stays local to Entries.
            if (PendingEnd)
            {
                Entries[index].Context.WriteAxisTarget(index, Entries[index].Steps);
            }
        }// EoM SetEntryValue
    }// EoC Allocator
}
