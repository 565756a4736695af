/*
 * Parses one line of a program made of letter-and-number words, updates the Allocator's modal
 * state and hands each line to motion, cycle and M-code handlers. ParseBlock scans the line
 * character by character. ParseDouble and ParseInt read each word's digits and return the index of
 * its last character, so the loop's own increment moves on to the next letter. Axis letters are
 * looked up with FindColumn and write into a per-line copy of the current thresholds. M words run
 * before motion, and motion runs only when a motion G word or an axis word was seen. Tokenize
 * splits a whole program into FlagEntry records, then resets and starts playback.
 */
using System;
using System.Globalization;

namespace Geometry
{
	public partial class Allocator
	{
		/// <summary>
		/// Returns false on every path. Null input, or a line equal to the decoded string, returns
		/// before isDirty is touched.
		/// </summary>
		private bool ParseBlock(string line, int lineNumber)
		{
			if (line == null || line == StringDecoder.DecodeString2(417595552))
			{
				return false;
			}

			// isDirty stays true while the line is parsed and is cleared at the end; an exception
			// from a number parse leaves it set.
			isDirty = true;
			double[] axisValues = new double[activeCount];
			double[] arcOffsets = new double[3];
			double pValue = 0d;
			double rValue = 0d;
			double qValue = 0d;
			int mCode = -1;
			int tCode = -1;
			int gCode = 0;
			bool hasMotion = false;
			bool hasAxisWord = false;

			// Axes the line does not name keep their current threshold, so they do not move.
			for (int cnt = 0; cnt < activeCount; cnt++)
			{
				axisValues[cnt] = columns[cnt].Threshold;
			}

			for (int index = 0; index < line.Length; index++)
			{
				char letter = line[index];
				switch (letter)
				{
					case 'F':
						index = ParseDouble(line, index, ref baseValue);
						break;
					case 'G':
						index = ParseInt(line, index, ref gCode);
						// G0–G4 and G81–G85 select the motion for this line; any other G code
						// takes effect at once through ApplyModalCode.
						if (ConversionHelpers.MatchesAny(gCode, new object[] { 0, 1, 2, 3, 4, 81, 82, 83, 84, 85 }))
						{
							hasMotion = true;
							activeRow = gCode;
						}
						else
						{
							ApplyModalCode(gCode);
						}
						break;
					case 'I':
						index = ParseDouble(line, index, ref arcOffsets[0]);
						break;
					case 'J':
						index = ParseDouble(line, index, ref arcOffsets[1]);
						break;
					case 'K':
						index = ParseDouble(line, index, ref arcOffsets[2]);
						break;
					case 'M':
						index = ParseInt(line, index, ref mCode);
						break;
					case 'P':
						index = ParseDouble(line, index, ref pValue);
						break;
					case 'Q':
						index = ParseDouble(line, index, ref qValue);
						break;
					case 'R':
						index = ParseDouble(line, index, ref rValue);
						// Under G98 the R value is compared, after ScaleLength, with one column's
						// threshold; if that threshold is larger, R is replaced by another
						// column's threshold.
						if (isDwelling)
						{
							rValue = FindColumn(StringDecoder.DecryptString3(871140012)).Threshold > ScaleLength(rValue)
								? FindColumn(StringDecoder.DecryptString2(920046604)).Threshold
								: rValue;
						}
						break;
					case 'S':
						index = ParseDouble(line, index, ref delaySeconds);
						break;
					case 'T':
						index = ParseInt(line, index, ref tCode);
						break;
					// A character that is not a known word letter and names no column ends parsing
					// of the rest of the line.
					default:
						AxisSetup column = FindColumn(letter.ToString());
						if (column == null)
						{
							index = line.Length;
							break;
						}
						hasMotion = true;
						hasAxisWord = true;
						// The accepted list omits 4, so for "G4 X1" activeRow first becomes 4 and
						// then falls back to previousCode, and the axis word produces a move.
						if (!(activeRow == 0 || activeRow == 1 || activeRow == 2 || activeRow == 3
							|| activeRow == 81 || activeRow == 82 || activeRow == 83 || activeRow == 84 || activeRow == 85))
						{
							activeRow = previousCode;
						}
						index = ParseDouble(line, index, ref axisValues[column.Slot]);
						break;
				}
			}

			// An M word on a line with no axis word sets activeRow to -1, so "G1 M3" matches no
			// motion case; later axis-only lines then fall back to previousCode.
			if (mCode > -1)
			{
				if (!hasAxisWord)
				{
					activeRow = -1;
				}
				switch (mCode)
				{
					case 2:
						OnStepCompleted();
						break;
					case 3:
						ProcessWithSync(lineNumber);
						break;
					case 4:
						EnableFlags(lineNumber);
						break;
					case 5:
						ProcessRange(lineNumber);
						break;
					case 6:
						MarkUpdate(tCode);
						break;
					case 7:
						ProcessBatch(lineNumber);
						break;
					case 8:
						ProcessSingle(lineNumber);
						break;
					case 9:
						ProcessAll(lineNumber);
						break;
				}
			}

			if (hasMotion)
			{
				switch (activeRow)
				{
					case 0:
						// Only the repeatable motions update previousCode, so a G4 dwell does not
						// become the fallback for later axis-only lines.
						previousCode = activeRow;
						BuildPath(axisValues, lineNumber);
						break;
					case 1:
						previousCode = activeRow;
						BuildSmoothPath(axisValues, lineNumber);
						break;
					case 2:
						previousCode = activeRow;
						InterpolateSegments(axisValues, arcOffsets, lineNumber);
						break;
					case 3:
						previousCode = activeRow;
						InterpolateLinear(axisValues, arcOffsets, lineNumber);
						break;
					case 4:
						SetDuration(pValue, lineNumber);
						break;
					case 20:
						SetMetricUnits(false);
						break;
					case 21:
						SetMetricUnits(true);
						break;
					case 81:
						previousCode = activeRow;
						FillSamples(axisValues, rValue, lineNumber);
						break;
					case 82:
						previousCode = activeRow;
						IntegrateAdaptive(axisValues, rValue, pValue, lineNumber);
						break;
					case 83:
						previousCode = activeRow;
						IntegrateWithError(axisValues, rValue, qValue, lineNumber);
						break;
					case 84:
						previousCode = activeRow;
						IntegrateFixed(axisValues, rValue, lineNumber);
						break;
					case 85:
						previousCode = activeRow;
						IntegrateMidpoint(axisValues, rValue, pValue, lineNumber);
						break;
					case 90:
						isArcClockwise = true;
						break;
					case 91:
						isArcClockwise = false;
						break;
					case 93:
						isAbsolute = true;
						break;
					case 94:
						isAbsolute = false;
						break;
				}
			}

			isDirty = false;
			return false;
		}

		private void ApplyModalCode(int code)
		{
			switch (code)
			{
				case 20:
					SetMetricUnits(false);
					break;
				case 21:
					SetMetricUnits(true);
					break;
				case 90:
					isArcClockwise = true;
					break;
				case 91:
					isArcClockwise = false;
					break;
				case 93:
					isAbsolute = true;
					break;
				case 94:
					isAbsolute = false;
					break;
				case 98:
					isDwelling = true;
					break;
				case 99:
					isDwelling = false;
					break;
			}
		}

		/// <summary>
		/// Reads from the character after the letter. For "X12.5Y" with index 0 it returns 4, which
		/// lands the caller on 'Y'. Culture 9 fixes '.' as the decimal separator.
		/// </summary>
		private int ParseDouble(string text, int index, ref double value)
		{
			string digits = StringDecoder.DecodeString4(978986909);
			index++;
			while (index < text.Length)
			{
				char chr = text[index];
				if ((chr >= '0' && chr <= '9') || chr == '.' || chr == '+' || chr == '-' || chr == 'E')
				{
					digits += chr;
					index++;
				}
				else
				{
					break;
				}
			}
			if (digits.Length > 0)
			{
				value = double.Parse(digits, CultureInfo.GetCultureInfo(9));
			}
			return index - 1;
		}

		/// <summary>
		/// '.' and 'E' are not accepted here, so in "G1.5" the '.' is read as the next letter.
		/// </summary>
		private int ParseInt(string text, int index, ref int value)
		{
			string digits = StringDecoder.DecryptString2(920046895);
			index++;
			while (index < text.Length)
			{
				char chr = text[index];
				if ((chr >= '0' && chr <= '9') || chr == '+' || chr == '-')
				{
					digits += chr;
					index++;
				}
				else
				{
					break;
				}
			}
			if (digits.Length > 0)
			{
				value = int.Parse(digits);
			}
			return index - 1;
		}

		/// <summary>
		/// Returns a copy. Only the first activeCount entries are scaled by 25.4 when useInches is
		/// false, so 2 becomes 50.8; each then gets its column threshold added when isArcClockwise
		/// is false.
		/// </summary>
		private double[] ToMillimetres(double[] values)
		{
			double[] result = (double[])values.Clone();
			if (!useInches)
			{
				for (int cnt = 0; cnt < activeCount; cnt++)
				{
					result[cnt] *= 25.4;
				}
			}
			if (!isArcClockwise)
			{
				for (int cnt = 0; cnt < activeCount; cnt++)
				{
					result[cnt] += columns[cnt].Threshold;
				}
			}
			return result;
		}

		/// <summary>
		/// Uses the same factor as ToMillimetres: with useInches false, 2 becomes 50.8.
		/// </summary>
		private double ScaleLength(double length)
		{
			if (useInches)
			{
				return length;
			}
			return length * 25.4;
		}

		/// <summary>
		/// Each line keeps its text and whether IsWellFormed accepts it. CharReader stops at the
		/// first accepted line, or at filters.Length if there is none, before the resets and Start
		/// run.
		/// </summary>
		public void Tokenize(string program)
		{
			string[] lines = program.Split(new string[] { StringDecoder.DecodeString3(1596659468) }, StringSplitOptions.None);
			filters = new FlagEntry[lines.Length];

			int cnt = 0;
			foreach (string lineStr in lines)
			{
				filters[cnt].Label = lineStr;
				filters[cnt].IsActive = IsWellFormed(lineStr);
				cnt++;
			}

			CharReader = 0;
			while (CharReader < filters.Length && !filters[CharReader].IsActive)
			{
				CharReader++;
			}

			ResetPlayback();
			ResetState();
			Start();
		}

		/// <summary>
		/// index must be a valid column slot. A column whose name matches one of the decoded
		/// strings is also copied into position; the scaled Min is sent on only while isForward is
		/// set.
		/// </summary>
		public void SetItemValue(int index, double value)
		{
			columns[index].Threshold = value;
			columns[index].Min = columns[index].ScaleValue(value);

			string name = columns[index].Name;
			if (name != null)
			{
				if (name == StringDecoder.DecodeString4(978986925))
				{
					position.X = value;
				}
				else if (name == StringDecoder.DecryptString3(871140003))
				{
					position.Y = value;
				}
				else if (name == StringDecoder.DecryptString4(1188681309))
				{
					position.Z = value;
				}
			}

			if (isForward)
			{
				columns[index].Config.SendDistance(index, columns[index].Min);
			}
		}
	}
}
