/*
 * Reads a settings section of code/value pairs until a blank value line or end of stream, storing
 * the results in the inherited property map. Each recognised key is followed by one or two further
 * pairs whose values are parsed as numbers and stored under their own keys. The unit defaults to
 * millimetres and can be switched to inches.
 */
using System.IO;
using TORVITRO;

namespace Geometry
{
    public class UnitSection : Section
    {
        public UnitSection(ReportDocument document)
            : base(document)
        {
            // Default unit, in effect unless a $NAM entry switches it.
            Properties["$UNIT"] = GraphicsUnit.Millimeter;
        }
        public override void Read(string[] lines)
        {
        }
        public override void Read(StreamReader reader)
        {
            base.ReadCurrentLine(reader);
            // A blank value line ends the section; the pair after it is read by the loader's loop.
            while (CurrentLine != null && CurrentLine != "")
            {
                switch (CurrentLine)
                {
                    case "$NAM":
                        base.ReadCurrentLine(reader);
                        // Only a following pair with code 70 selects units: value 0 sets $UNIT to
                        // inches, and any other value stores millimetres under a separate key,
                        // leaving $UNIT unchanged.
                        if (Kind == 70)
                        {
                            if (AppUtility.ToInt32(CurrentLine, 1) == 0)
                            {
                                Properties["$UNIT"] = GraphicsUnit.Inch;
                            }
                            else
                            {
                                Properties["$UNITINMM"] = GraphicsUnit.Millimeter;
                            }
                        }
                        break;
                    case "$VID":
                        base.ReadCurrentLine(reader);
                        // int.Parse throws on a non-numeric or null value, and the exception
                        // reaches the loader, which stops loading.
                        Properties["$TYP"] = int.Parse(CurrentLine);
                        base.ReadCurrentLine(reader);
                        Properties["$VER"] = int.Parse(CurrentLine);
                        break;
                    case "$VNM":
                        base.ReadCurrentLine(reader);
                        Properties["$TIM"] = int.Parse(CurrentLine);
                        base.ReadCurrentLine(reader);
                        Properties["$CHK"] = int.Parse(CurrentLine);
                        break;
                    case "$LFU":
                        base.ReadCurrentLine(reader);
                        Properties["$ORG"] = int.Parse(CurrentLine);
                        base.ReadCurrentLine(reader);
                        Properties["$ABNR"] = int.Parse(CurrentLine);
                        break;
                    case "$LFA":
                        base.ReadCurrentLine(reader);
                        // Parsed with the current culture, which the loader sets to en-US, so a
                        // value of 2.5 reads as two and a half.
                        Properties["$VORZUG"] = double.Parse(CurrentLine);
                        base.ReadCurrentLine(reader);
                        Properties["$LFA"] = double.Parse(CurrentLine);
                        break;
                    default:
                        break;
                }
                // Moves past the last pair consumed by the case above; an unrecognised pair is
                // skipped by this line alone.
                base.ReadCurrentLine(reader);
            }
        }
    }
}
