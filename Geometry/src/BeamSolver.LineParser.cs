/*
 * Interprets one program line at a time as letter-addressed words (G, M, F, S, T, P, Q, R, I, J, K
 * and axis letters) and turns them into calls on the rest of BeamSolver. ParseBlock scans the line
 * with ReadInt and ReadDouble and gathers a target per axis, starting from each axis's stored
 * Tolerance. It then runs any M action before dispatching the motion code held in currentCode.
 * Modal state lives in fields shared across calls: currentCode and capacity carry the motion code
 * from line to line, and arcMode, ready and CoolantOn are switched by ApplyModalCode or by the
 * final dispatch. LoadProgram splits a whole text into entries and resets the run, and
 * SetAxisValue writes one axis value back together with its pixel position.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class BeamSolver
    {
        /// <summary>
        /// Parses one line and performs what it asks for, passing line on to the handlers; it
        /// returns false on every path. Words are read left to right, and each reader returns the
        /// index of the last character it consumed so the loop's increment lands on the next word:
        /// for "G1X5", G reads "1" and returns index 1, then pos 2 reaches 'X'.
        /// </summary>
        private bool ParseBlock(string prog, int line)
        {
            // Null and the one decoded string are rejected before flagM or any other state is
            // touched.
            if (prog == null)
            {
                return false;
            }
            if (prog == StringDecoder.ResolveString(1017064632))
            {
                return false;
            }

            // flagM is set only while the line is being parsed and cleared after dispatch.
            this.flagM = true;
            // Axis targets start at each axis's stored value, so an axis missing from the line
            // keeps its position; posd collects the I, J and K offsets and stays zero when they
            // are absent.
            double[] posabs = new double[this.axisCount];
            double[] posd = new double[3];
            double pParam = 0.0;
            double rParam = 0.0;
            double qParam = 0.0;
            int mCode = -1;
            int tCode = -1;
            int param = 0;
            bool hasparam = false;

            for (int i = 0; i < this.axisCount; i++)
            {
                posabs[i] = this.axes[i].Tolerance;
            }

            int pos = 0;
            while (pos < prog.Length)
            {
                char c = prog[pos];
                switch (c)
                {
                    case 'F':
                        // F and S go straight into fields, so their values persist after this line
                        // even when no motion follows.
                        pos = this.ReadDouble(prog, pos, ref this.baseRate);
                        break;
                    case 'G':
                        {
                            pos = this.ReadInt(prog, pos, ref param);
                            int[] array = new int[]
                            {
                                0,
                                1,
                                2,
                                3,
                                4,
                                81,
                                82,
                                83,
                                84,
                                85
                            };
                            // Codes in this list are motion codes: they become currentCode and set
                            // hasparam, so a bare "G0" with no axis words still dispatches a move
                            // to the unchanged positions. Every other G number goes to
                            // ApplyModalCode and leaves currentCode alone.
                            if (Array.IndexOf(array, param) >= 0)
                            {
                                hasparam = true;
                                this.currentCode = param;
                            }
                            else
                            {
                                this.ApplyModalCode(param);
                            }
                            break;
                        }
                    case 'I':
                        pos = this.ReadDouble(prog, pos, ref posd[0]);
                        break;
                    case 'J':
                        pos = this.ReadDouble(prog, pos, ref posd[1]);
                        break;
                    case 'K':
                        pos = this.ReadDouble(prog, pos, ref posd[2]);
                        break;
                    case 'M':
                        pos = this.ReadInt(prog, pos, ref mCode);
                        break;
                    case 'P':
                        pos = this.ReadDouble(prog, pos, ref pParam);
                        break;
                    case 'Q':
                        pos = this.ReadDouble(prog, pos, ref qParam);
                        break;
                    case 'R':
                        pos = this.ReadDouble(prog, pos, ref rParam);
                        // In arcMode, if the stored value of the first looked-up axis exceeds R
                        // converted by ToMillimetres, R is replaced with the stored value of the
                        // axis named in the second lookup.
                        if (this.arcMode)
                        {
                            if (this.FindAxis(StringDecoder.DecryptString(1890623935)).Tolerance > this.ToMillimetres(rParam))
                            {
                                rParam = this.FindAxis(StringDecoder.DecryptString2(687115264)).Tolerance;
                            }
                        }
                        break;
                    case 'S':
                        pos = this.ReadDouble(prog, pos, ref this.elapsedTime);
                        break;
                    case 'T':
                        pos = this.ReadInt(prog, pos, ref tCode);
                        break;
                    default:
                        {
                            // Any other letter must name an axis; a character FindAxis does not
                            // resolve moves pos to the end, so the rest of the line is ignored.
                            ViewportSettings axis = this.FindAxis(c.ToString());
                            if (axis == null)
                            {
                                pos = prog.Length;
                                break;
                            }
                            hasparam = true;
                            // An axis word keeps a motion code already chosen on this line or an
                            // earlier one; otherwise, for example with currentCode -1 after an M
                            // word or 4 after a delay, it falls back to capacity, the last motion
                            // code executed, so "X10" alone repeats the previous move type.
                            switch (this.currentCode)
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
                                    this.currentCode = this.capacity;
                                    break;
                            }
                            // DisplayIndex selects the slot in posabs, so it must be below
                            // axisCount.
                            pos = this.ReadDouble(prog, pos, ref posabs[axis.DisplayIndex]);
                            break;
                        }
                }
                pos = pos + 1;
            }

            // An M word clears currentCode to -1 before the dispatch below, so a line carrying
            // both M and motion words runs only the M action; the -1 also carries over, and the
            // next axis word then falls back to capacity.
            if (mCode > -1)
            {
                this.currentCode = -1;
                switch (mCode)
                {
                    case 2:
                        this.OnStarted();
                        break;
                    case 3:
                        this.ResetSegment(line);
                        break;
                    case 4:
                        this.PauseSegments(line);
                        break;
                    case 5:
                        this.FlushSegment(line);
                        break;
                    case 6:
                        // T is read anywhere on the line, so "T3M6" and "M6T3" both pass 3;
                        // without a T word tCode stays -1.
                        this.SelectEntryById(tCode);
                        break;
                    case 7:
                        this.ReleaseSegment(line);
                        break;
                    case 8:
                        this.CommitSegment(line);
                        break;
                    case 9:
                        this.ScheduleSegment(line);
                        break;
                }
            }

            // hasparam is set by a listed G code or by any axis word.
            if (hasparam)
            {
                // Motion cases record their code in capacity so later lines without a G word reuse
                // it; the delay case 4 does not, so an axis word after it returns to the previous
                // move type.
                switch (this.currentCode)
                {
                    case 0:
                        this.capacity = this.currentCode;
                        this.PlotClosedPath(posabs, line);
                        break;
                    case 1:
                        this.capacity = this.currentCode;
                        this.PlotOpenPath(posabs, line);
                        break;
                    case 2:
                        this.capacity = this.currentCode;
                        this.SampleCurves(posabs, posd, line);
                        break;
                    case 3:
                        this.capacity = this.currentCode;
                        this.SampleCurvesAlt(posabs, posd, line);
                        break;
                    case 4:
                        this.ScheduleDelay(pParam, line);
                        break;
                    case 20:
                        this.SetEnabledState(false);
                        break;
                    case 21:
                        this.SetEnabledState(true);
                        break;
                    case 81:
                        this.capacity = this.currentCode;
                        this.FindClosestPoint(posabs, rParam, line);
                        break;
                    case 82:
                        this.capacity = this.currentCode;
                        this.ComputeBestMatch(posabs, rParam, pParam, line);
                        break;
                    case 83:
                        this.capacity = this.currentCode;
                        this.ComputeDecayedResponse(posabs, rParam, qParam, line);
                        break;
                    case 84:
                        this.capacity = this.currentCode;
                        this.ComputeNearestMatch(posabs, rParam, line);
                        break;
                    case 85:
                        this.capacity = this.currentCode;
                        this.ComputeLimitedMatch(posabs, rParam, pParam, line);
                        break;
                    case 90:
                        this.ready = true;
                        break;
                    case 91:
                        this.ready = false;
                        break;
                    case 93:
                        this.CoolantOn = true;
                        break;
                    case 94:
                        this.CoolantOn = false;
                        break;
                }
            }

            this.flagM = false;
            return false;
        }

        /// <summary>
        /// Applies G numbers that are not motion codes by flipping state flags; numbers not listed
        /// here are ignored without error.
        /// </summary>
        private void ApplyModalCode(int i)
        {
            int param = i;
            switch (param)
            {
                case 20:
                    this.SetEnabledState(false);
                    break;
                case 21:
                    this.SetEnabledState(true);
                    break;
                case 90:
                    this.ready = true;
                    break;
                case 91:
                    this.ready = false;
                    break;
                case 93:
                    this.CoolantOn = true;
                    break;
                case 94:
                    this.CoolantOn = false;
                    break;
                case 98:
                    this.arcMode = true;
                    break;
                case 99:
                    this.arcMode = false;
                    break;
            }
        }

        /// <summary>
        /// Reads the integer after the letter at pos: characters are appended while they are digits
        /// or signs, and Value is assigned only if the accumulated text is not empty, otherwise the
        /// caller's previous value stays. Text that int.Parse cannot read throws FormatException
        /// out of ParseBlock. Returns the index of the last consumed character.
        /// </summary>
        private int ReadInt(string code, int pos, ref int Value)
        {
            string text = StringDecoder.DecryptString2(687115555);
            pos = pos + 1;
            while (pos < code.Length)
            {
                char c = code[pos];
                if (!((c >= '0' && c <= '9') || c == '+' || c == '-'))
                {
                    break;
                }
                text += c;
                pos = pos + 1;
            }
            if (text.Length > 0)
            {
                Value = int.Parse(text);
            }
            return pos - 1;
        }

        /// <summary>
        /// Scans like ReadInt but also accepts '.' and 'E', so "1.5E-3" is collected whole, while a
        /// lowercase 'e' ends the number. Parsing uses a culture fixed by identifier rather than
        /// the current culture, so the result does not depend on the machine's regional settings.
        /// </summary>
        private int ReadDouble(string code, int pos, ref double Value)
        {
            string text = StringDecoder.DecodeString4(1467998781);
            pos = pos + 1;
            while (pos < code.Length)
            {
                char c = code[pos];
                if (!((c >= '0' && c <= '9') || c == '.' || c == '+' || c == '-' || c == 'E'))
                {
                    break;
                }
                text += c;
                pos = pos + 1;
            }
            if (text.Length > 0)
            {
                Value = double.Parse(text, CultureInfo.GetCultureInfo(9));
            }
            return pos - 1;
        }

        /// <summary>
        /// Returns a converted copy; Clone leaves the caller's array untouched. When enabled is
        /// false each axis value is multiplied by 25.4, and when ready is false the stored axis
        /// value is then added: with both false, 2 on an axis stored at 10 becomes 2 × 25.4 + 10 =
        /// 60.8. Only the first axisCount entries change.
        /// </summary>
        private double[] ConvertToMetric(double[] values)
        {
            double[] array = (double[])values.Clone();
            if (!this.enabled)
            {
                for (int i = 0; i < this.axisCount; i++)
                {
                    array[i] *= 25.4;
                }
            }
            if (!this.ready)
            {
                for (int i = 0; i < this.axisCount; i++)
                {
                    array[i] += this.axes[i].Tolerance;
                }
            }
            return array;
        }

        /// <summary>
        /// Scales by 25.4 only when enabled is false, like the first step of ConvertToMetric; for
        /// example 0.5 becomes 12.7.
        /// </summary>
        private double ToMillimetres(double value)
        {
            if (this.enabled)
            {
                return value;
            }
            return value * 25.4;
        }

        /// <summary>
        /// Splits text on the decoded separator into one entry per piece, titled with that piece
        /// and made visible when IsDriveAvailable accepts it; text must not be null. activeSlot
        /// then stops at the first visible entry, or equals drives.Length when none is visible.
        /// Commands and route are cleared before OnCompleted runs.
        /// </summary>
        public void LoadProgram(string text)
        {
            string[] parts = text.Split(new string[] { StringDecoder.DecodeString2(1906432626) }, StringSplitOptions.None);
            this.drives = new ToggleLabel[parts.Length];
            int index = 0;
            foreach (string part in parts)
            {
                this.drives[index].Title = part;
                this.drives[index].IsVisible = this.IsDriveAvailable(part);
                index++;
            }
            this.activeSlot = 0;
            while (this.activeSlot < this.drives.Length && !this.drives[this.activeSlot].IsVisible)
            {
                this.activeSlot++;
            }
            this.ClearCommands();
            this.ResetRoute();
            this.OnCompleted();
        }

        /// <summary>
        /// Stores value as the axis's Tolerance and its ScaleToPixels result in Ticks; index must
        /// lie within axes. When the axis name matches one of three decoded names, position is also
        /// updated through ChartSeries3D or GradientSeries with the fixed arguments shown, while
        /// other names and null leave it alone. Ticks is forwarded to the host only while
        /// allowForward is set.
        /// </summary>
        public void SetAxisValue(int index, double value)
        {
            this.axes[index].Tolerance = value;
            this.axes[index].Ticks = this.axes[index].ScaleToPixels(value);
            string name = this.axes[index].LookupName;
            if (name != null)
            {
                if (name == StringDecoder.DecodeString4(1467998723))
                {
                    ChartSeries3D.SetAxis(ref this.position, value, 371, 331);
                }
                else if (name == StringDecoder.DecryptString(1890623932))
                {
                    ChartSeries3D.SetAxis(ref this.position, value, 262, 319);
                }
                else if (name == StringDecoder.DecodeString3(1540053192))
                {
                    GradientSeries.SetPointZ(ref this.position, value, 745, 663);
                }
            }
            if (this.allowForward)
            {
                this.axes[index].Host.SetAxisPosition(index, this.axes[index].Ticks);
            }
        }
    }
}
