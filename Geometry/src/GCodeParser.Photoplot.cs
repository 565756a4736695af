/*
 * Turns line-based photoplot command text into outlines stored in the inherited Segments list.
 * ProcessLine takes one trimmed line at a time and collects multi-line percent-prefixed blocks in
 * buffer. It then either applies extended setup commands (coordinate format, units, parameters,
 * aperture definitions) or walks the ordinary D, G, M, X and Y words of the block. A selected
 * aperture builder receives the previous and the new point on G01 or M02 blocks, and its figures
 * are moved into Segments, joined when the endpoints meet, while region mode adds edges straight
 * to the current outline. OnLoading resets the per-load drawing state, and OnLoadCompleted turns
 * the collected outlines into unioned, merged contours.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class GCodeParser : PlotDocument
    {
        /// <summary>
        /// Aperture builders keyed by the name parsed from an aperture definition; a later
        /// definition with the same name replaces the earlier one, and an unrecognised shape stores
        /// null.
        /// </summary>
        private Dictionary<string, PathBuilder2> apertures;
        private Dictionary<string, string> definitions;
        /// <summary>
        /// Holds the text of the command being parsed; it can span several ProcessLine calls while
        /// a multi-line block is still incomplete, and it is reset at the end of every fully
        /// processed block.
        /// </summary>
        private string buffer;
        private PathBuilder2 currentAperture;
        /// <summary>
        /// Zero-omission mode from the format command; ParseX and ParseY use these flags to decide
        /// which side of a short coordinate gets padding.
        /// </summary>
        private bool omitLeadingZeros;
        private bool omitTrailingZeros;
        private bool inRegion;
        /// <summary>
        /// Digit counts from the format command: the integer count is where ParseX and ParseY split
        /// a coordinate, and the total is the length below which padding is applied.
        /// </summary>
        private int xIntegerDigits;
        private int xDecimalDigits;
        private int xDigits;
        private int yIntegerDigits;
        private int yDecimalDigits;
        private int yDigits;
        /// <summary>
        /// Set by the flash D code so that the next G01 or M02 block builds a figure once at the
        /// stored point and then clears the flag.
        /// </summary>
        private bool flashPending;
        /// <summary>
        /// True after the first pair of D codes and false after any other recognised D code; only
        /// while it is set does a G01 move draw with the aperture or add region edges.
        /// </summary>
        private bool exposureOn;
        /// <summary>
        /// Parameter values read from the A and B words of two extended commands and scaled with
        /// the X and Y coordinate format respectively.
        /// </summary>
        private double paramA1;
        private double paramB1;
        private double paramA2;
        private double paramB2;
        private double paramValue;
        /// <summary>
        /// Set to true by every D code and cleared only by the D codes that turn exposure on; M02
        /// uses it together with exposureOn to choose its closing step.
        /// </summary>
        private bool interrupted;

        public GCodeParser()
        {
            apertures = new Dictionary<string, PathBuilder2>();
            definitions = new Dictionary<string, string>();
            buffer = StringDecoder.DecodeString5(1434660460);
            // Zoom holds the modal interpolation G code (1, 2 or 3); it starts at 1 and is used as
            // the G code for any block that has coordinates but no explicit G word.
            Zoom = 1;
        }

        protected override void OnLoading()
        {
            // Resets the drawing state and current point for a new load. Apertures, format digits,
            // units, inRegion and currentAperture are not touched here, so they keep whatever an
            // earlier load of the same instance left in them.
            flashPending = false;
            exposureOn = false;
            OffsetX = 0d;
            OffsetY = 0d;
            paramA1 = 0d;
            paramB1 = 0d;
            paramA2 = 0d;
            paramB2 = 0d;
            paramValue = 0d;
            // Starts as true so that M02 treats the state before any exposing D code as
            // interrupted.
            interrupted = true;
        }

        protected override void ProcessLine(string line)
        {
            // Leading and trailing whitespace is removed before any prefix or suffix test, so
            // indented lines match the same markers.
            string text = line.Trim();
            // Lines that begin with either of these two markers are skipped entirely and leave
            // buffer unchanged.
            if (text.StartsWith(StringDecoder.DecodeString3(1540053303)) || text.StartsWith(StringDecoder.Decrypt(957506341)))
                return;

            // Text is appended to buffer when the line starts a new block or when a block is
            // already open. A separator is inserted between lines, and one trailing marker
            // character is dropped before joining, so a block split over several lines becomes one
            // string.
            if (text.StartsWith(StringDecoder.DecryptString(1890623489)) || buffer != StringDecoder.DecryptString2(687115555))
            {
                if (buffer.Length > 0)
                    buffer = buffer + StringDecoder.DecodeString(540081906);
                if (text.EndsWith(StringDecoder.DecryptString(1890623901)))
                {
                    buffer = buffer + text.Substring(0, text.Length - 1);
                }
                else
                {
                    if (text == StringDecoder.DecodeString4(1467998905) && buffer.Length > 0 && buffer.EndsWith(StringDecoder.ResolveString(1017064544)))
                        buffer = buffer.Substring(0, buffer.Length - 1);
                    buffer = buffer + text;
                }
            }
            // When nothing was accumulated, the line itself becomes the block to parse.
            if (buffer == StringDecoder.Decrypt(957506102))
                buffer = text;
            // A block that has started but not yet reached its closing marker is kept in buffer,
            // and parsing waits for the next line.
            if (buffer.StartsWith(StringDecoder.DecodeString2(1906432765)) && !buffer.EndsWith(StringDecoder.ResolveString(1017064543)))
                return;

            // x and y start at the current point, so an axis missing from the block keeps its
            // previous value; for example, a block with only X5000 moves horizontally from
            // (OffsetX, OffsetY).
            double x = OffsetX;
            double y = OffsetY;
            // -1 means no G or M word was seen in this block; later steps test for it.
            int mCode = -1;
            int gCode = -1;
            int pos;
            bool extended = false;
            string number;

            // Extended blocks are handled here. Each loop pass drops one leading character, reads
            // a two-letter code, and handles that command. Each branch then rewrites buffer so
            // that the next pass starts on the following command. The loop ends once two or fewer
            // characters remain.
            if (buffer[0] == '%')
            {
                extended = true;
                while (buffer.Length > 2)
                {
                    buffer = buffer.Substring(1);
                    string code = buffer.Substring(0, 2);
                    buffer = buffer.Substring(2);

                    if (code == StringDecoder.DecodeString5(1434660720) || code == StringDecoder.Decrypt(957506342))
                    {
                        buffer = StringDecoder.DecryptString2(687115314) + PathHelper2.TextAfter(buffer, StringDecoder.ResolveString(1017064513));
                    }
                    else if (code == StringDecoder.DecodeString(540081915))
                    {
                        // The format command is read by fixed position: character 0 gives the
                        // zero-omission mode and character 1 the coordinate mode, while characters
                        // 3, 4, 6 and 7 are single digits. Subtracting 48, the code of '0', turns
                        // each into its value; for example, digits '2' and '4' give 2 integer and
                        // 4 decimal places, so xDigits is 6.
                        omitLeadingZeros = buffer[0] == 'L';
                        omitTrailingZeros = buffer[0] == 'T';
                        IsActive = buffer[1] == 'A';
                        IsActive = !(buffer[1] == 'I');
                        xIntegerDigits = buffer[3] - 48;
                        xDecimalDigits = buffer[4] - 48;
                        xDigits = xIntegerDigits + xDecimalDigits;
                        yIntegerDigits = buffer[6] - 48;
                        yDecimalDigits = buffer[7] - 48;
                        yDigits = yIntegerDigits + yDecimalDigits;
                        // The eight fixed-position characters have been used, so they are removed
                        // before the next command is read.
                        buffer = buffer.Substring(8);
                    }
                    else if (code == StringDecoder.Decrypt(957506340) || code == StringDecoder.DecodeString3(1540053296))
                    {
                        buffer = StringDecoder.DecodeString2(1906432634) + PathHelper2.TextAfter(buffer, StringDecoder.DecodeString5(1434660723));
                    }
                    else if (code == StringDecoder.DecryptString2(687115312))
                    {
                        // The first two characters after the code select inches; any other value
                        // selects millimetres. Both the unit and the tolerance set change
                        // together.
                        if (buffer.Substring(0, 2) == StringDecoder.DecryptString(1890623884))
                        {
                            Unit = TORVITRO.GraphicsUnit.Inch;
                            Tolerances.SetInch();
                        }
                        else
                        {
                            Unit = TORVITRO.GraphicsUnit.Millimeter;
                            Tolerances.SetMillimeter();
                        }
                        buffer = buffer.Substring(2);
                    }
                    else if (code == StringDecoder.DecryptString(1890623886))
                    {
                        // Scans up to the next '*' or '%', reading the number after each A or B
                        // letter and skipping every other character. The scan expects one of those
                        // terminators to follow in buffer.
                        pos = 0;
                        while (buffer[pos] != '*' && buffer[pos] != '%')
                        {
                            switch (buffer[pos])
                            {
                                case 'A':
                                    number = StringDecoder.DecodeString4(1467998781);
                                    pos++;
                                    while (pos < buffer.Length && IsNumberChar(buffer[pos]))
                                        number += buffer[pos++];
                                    // A values go through the X coordinate format and B values
                                    // through the Y format, so they are scaled the same way as
                                    // coordinates.
                                    paramA1 = ParseX(number);
                                    break;
                                case 'B':
                                    number = StringDecoder.Decrypt(957506102);
                                    pos++;
                                    while (pos < buffer.Length && IsNumberChar(buffer[pos]))
                                        number += buffer[pos++];
                                    paramB1 = ParseY(number);
                                    break;
                                default:
                                    pos++;
                                    break;
                            }
                        }
                        // Removes the scanned parameters, leaving the terminator at the front for
                        // the next pass to drop.
                        buffer = buffer.Substring(pos);
                    }
                    else if (code == StringDecoder.DecodeString5(1434660721))
                    {
                        pos = 0;
                        while (buffer[pos] != '*' && buffer[pos] != '%')
                        {
                            switch (buffer[pos])
                            {
                                case 'A':
                                    number = StringDecoder.DecodeString4(1467998781);
                                    pos++;
                                    while (pos < buffer.Length && IsNumberChar(buffer[pos]))
                                        number += buffer[pos++];
                                    paramA2 = ParseX(number);
                                    break;
                                case 'B':
                                    number = StringDecoder.Decrypt(957506102);
                                    pos++;
                                    while (pos < buffer.Length && IsNumberChar(buffer[pos]))
                                        number += buffer[pos++];
                                    paramB2 = ParseY(number);
                                    break;
                                default:
                                    pos++;
                                    break;
                            }
                        }
                        buffer = buffer.Substring(pos);
                    }
                    else if (code == StringDecoder.DecodeString(540081914) || code == StringDecoder.ResolveString(1017064542))
                    {
                        buffer = StringDecoder.DecodeString5(1434660723) + PathHelper2.TextAfter(buffer, StringDecoder.DecodeString3(1540053308));
                    }
                    else if (code == StringDecoder.Decrypt(957506343))
                    {
                        // The text before the marker is parsed with double.Parse directly, not
                        // through ParseX or ParseY, so no digit-format scaling is applied.
                        paramValue = double.Parse(PathHelper2.TextBefore(buffer, StringDecoder.DecodeString6(224054058)));
                        buffer = StringDecoder.Decrypt(957506337) + PathHelper2.TextAfter(buffer, StringDecoder.DecodeString4(1467999035));
                    }
                    else if (code == StringDecoder.DecodeString5(1434660722))
                    {
                        buffer = StringDecoder.Decrypt(957506337) + PathHelper2.TextAfter(buffer, StringDecoder.DecodeString4(1467999035));
                    }
                    else if (code == StringDecoder.DecryptString2(687115315))
                    {
                        // The aperture name is a fixed prefix followed by the digits that come
                        // after the code. The shape name is then read up to ',', '*' or '%', and
                        // the text after that separator is passed to the matching builder.
                        string name = StringDecoder.DecodeString5(1434660716);
                        pos = 1;
                        while (pos < buffer.Length && buffer[pos] >= '0' && buffer[pos] <= '9')
                            name += buffer[pos++];
                        PathBuilder2 aperture = null;
                        string shape = StringDecoder.DecryptString2(687115555);
                        while (pos < buffer.Length && buffer[pos] != ',' && buffer[pos] != '*' && buffer[pos] != '%')
                            shape += buffer[pos++];
                        if (shape == StringDecoder.DecodeString4(1467999034))
                            aperture = CreateThickLine(buffer.Substring(pos + 1));
                        else if (shape == StringDecoder.DecodeString2(1906432629))
                            aperture = CreateBeveled(buffer.Substring(pos + 1));
                        else if (shape == StringDecoder.DecodeString6(224053977))
                            aperture = CreateNotched(buffer.Substring(pos + 1));
                        else if (shape == StringDecoder.ResolveString(1017064512))
                            aperture = CreateSurface(buffer.Substring(pos + 1));
                        // Assigning by index replaces any earlier aperture with the same name. An
                        // unrecognised shape stores null, and selecting that name later leaves
                        // currentAperture null, so the null checks on G01 and M02 ignore draw
                        // commands.
                        apertures[name] = aperture;
                        buffer = StringDecoder.DecodeString4(1467999035) + PathHelper2.TextAfter(buffer, StringDecoder.DecryptString2(687115314));
                    }
                    else if (code == StringDecoder.DecryptString(1890623887))
                    {
                        buffer = StringDecoder.DecodeString(540081913) + PathHelper2.TextAfter(buffer, StringDecoder.DecodeString6(224054058));
                    }
                    else if (code == StringDecoder.DecodeString6(224053978))
                    {
                        buffer = StringDecoder.DecryptString(1890623901) + PathHelper2.TextAfter(buffer, StringDecoder.DecodeString2(1906432634));
                    }
                    else
                    {
                        // An unknown extended code discards the whole block and returns, so
                        // nothing after it in the same block is applied.
                        buffer = StringDecoder.DecodeString(540082149);
                        return;
                    }
                }
            }
            else
            {
                // Ordinary blocks are scanned character by character. Each letter reads its number
                // and then steps pos back one place because the for loop adds one again.
                for (pos = 0; pos < buffer.Length; pos++)
                {
                    switch (buffer[pos])
                    {
                        case 'D':
                            // The D word takes everything from its position to the end of the
                            // block, with one marker replaced. Because pos then moves past that
                            // text, the D word ends the scan and anything after it is treated as
                            // part of the D code.
                            string dCode = buffer.Substring(pos).Replace(StringDecoder.DecryptString(1890623901), StringDecoder.DecodeString6(224054228));
                            interrupted = true;
                            if (dCode == StringDecoder.Decrypt(957506336) || dCode == StringDecoder.DecryptString(1890623885))
                            {
                                exposureOn = true;
                                interrupted = false;
                            }
                            else if (dCode == StringDecoder.DecodeString3(1540053297) || dCode == StringDecoder.DecodeString4(1467999033))
                            {
                                exposureOn = false;
                            }
                            else if (dCode == StringDecoder.DecryptString(1890623882) || dCode == StringDecoder.DecodeString(540081912))
                            {
                                // The flash code stores the coordinates already read in this block
                                // as the current point, and the following G handling builds the
                                // figure there.
                                flashPending = true;
                                exposureOn = false;
                                inRegion = false;
                                OffsetX = x;
                                OffsetY = y;
                            }
                            else if (apertures.ContainsKey(dCode))
                            {
                                currentAperture = apertures[dCode];
                                exposureOn = false;
                                flashPending = false;
                            }
                            pos += dCode.Length;
                            break;
                        case 'G':
                            number = StringDecoder.DecodeString5(1434660460);
                            pos++;
                            while (pos < buffer.Length && buffer[pos] >= '0' && buffer[pos] <= '9')
                                number += buffer[pos++];
                            // Only digits are collected, so signs or decimals after G are not part
                            // of the code.
                            gCode = int.Parse(number);
                            pos--;
                            break;
                        case 'I':
                            number = StringDecoder.DecodeString4(1467998781);
                            pos++;
                            while (pos < buffer.Length && IsNumberChar(buffer[pos]))
                                number += buffer[pos++];
                            pos--;
                            ParseX(number);
                            break;
                        case 'J':
                            number = StringDecoder.DecodeString4(1467998781);
                            pos++;
                            while (pos < buffer.Length && IsNumberChar(buffer[pos]))
                                number += buffer[pos++];
                            pos--;
                            ParseY(number);
                            break;
                        case 'M':
                            number = StringDecoder.DecodeString4(1467998781);
                            pos++;
                            while (pos < buffer.Length && buffer[pos] >= '0' && buffer[pos] <= '9')
                                number += buffer[pos++];
                            mCode = int.Parse(number);
                            pos--;
                            break;
                        case 'X':
                            number = StringDecoder.DecryptString2(687115555);
                            pos++;
                            while (pos < buffer.Length && IsNumberChar(buffer[pos]))
                                number += buffer[pos++];
                            x = ParseX(number);
                            pos--;
                            // A coordinate without an explicit G code reuses the modal code in
                            // Zoom. A later G word in the same block still overrides it, because
                            // gCode is simply reassigned.
                            if (gCode == -1)
                                gCode = Zoom;
                            break;
                        case 'Y':
                            number = StringDecoder.DecodeString(540082149);
                            pos++;
                            while (pos < buffer.Length && IsNumberChar(buffer[pos]))
                                number += buffer[pos++];
                            if (gCode == -1)
                                gCode = Zoom;
                            pos--;
                            y = ParseY(number);
                            break;
                    }
                }
            }

            // G codes are applied only to ordinary blocks and only when a G word or a coordinate
            // supplied one.
            if (!extended && gCode != -1)
            {
                switch (gCode)
                {
                    case 1:
                        // Without a selected aperture, a G01 block changes nothing, not even the
                        // current point.
                        if (currentAperture != null)
                        {
                            if (exposureOn)
                            {
                                // In a region, each exposed move adds an edge from the previous
                                // point to (x, y) to the current outline instead of using the
                                // aperture.
                                if (inRegion)
                                {
                                    Outline outline = CurrentOutline();
                                    outline.AddLast(new ArcEdge(new Point3D(OffsetX, OffsetY, 0d), new Point3D(x, y, 0d), null));
                                }
                                else if (currentAperture.HasThickness())
                                {
                                    // Thick builders keep accumulating figures across moves; they
                                    // are collected later, when a move without exposure or an M02
                                    // block calls TakeFigures.
                                    currentAperture.BuildFigures(OffsetX, OffsetY, x, y);
                                }
                                else
                                {
                                    currentAperture.BuildFigures(OffsetX, OffsetY, x, y);
                                    // Other builders hand over their figures at once, and
                                    // AppendFigures joins them to the last outline when the
                                    // endpoints coincide.
                                    AppendFigures(currentAperture.TakeFigures());
                                }
                            }
                            else if (flashPending)
                            {
                                flashPending = false;
                                currentAperture.BuildFigures(OffsetX, OffsetY, x, y);
                                Segments.AddRange(currentAperture.TakeFigures());
                            }
                            else if (currentAperture.HasThickness())
                            {
                                // A move with exposure off ends a run of thick-line figures, so
                                // whatever the builder gathered is moved into Segments as separate
                                // outlines.
                                Segments.AddRange(currentAperture.TakeFigures());
                            }
                            OffsetX = x;
                            OffsetY = y;
                            Zoom = 1;
                        }
                        break;
                    case 2:
                        // Arc codes only move the current point and set the modal code; no
                        // geometry is added for them in this method.
                        OffsetX = x;
                        OffsetY = y;
                        Zoom = 2;
                        break;
                    case 3:
                        OffsetX = x;
                        OffsetY = y;
                        Zoom = 3;
                        break;
                    case 36:
                        inRegion = true;
                        break;
                    case 37:
                        inRegion = false;
                        // Closing a region adds a closing edge when the last end point differs
                        // from the first start point, then appends an empty outline so that later
                        // region edges start a new shape.
                        if (Segments.Count > 0)
                        {
                            Outline outline = CurrentOutline();
                            if (outline.Last.Value.EndPoint() != outline.First.Value.StartPoint())
                                outline.AddLast(new ArcEdge(outline.Last.Value.EndPoint(), outline.First.Value.StartPoint(), null));
                            Segments.Add(new Outline());
                        }
                        break;
                    case 70:
                        Unit = TORVITRO.GraphicsUnit.Inch;
                        Tolerances.SetInch();
                        break;
                    case 71:
                        Unit = TORVITRO.GraphicsUnit.Millimeter;
                        Tolerances.SetMillimeter();
                        break;
                    case 90:
                        // Codes 90 and 91 set IsActive to true and false, the same flag the format
                        // command sets from its second character.
                        IsActive = true;
                        break;
                    case 91:
                        IsActive = false;
                        break;
                }
            }

            // M02 flushes the drawing state once more with the current coordinates, using the same
            // choice of steps as G01 apart from the exposure test, and then resets the modal code
            // to 1.
            if (mCode == 2 && currentAperture != null)
            {
                // This branch runs only when exposure is on and a D code other than the exposing
                // pair came last. For a non-empty thick builder it only collects the figures
                // already gathered rather than building another segment.
                if (exposureOn && interrupted)
                {
                    if (inRegion)
                    {
                        Outline outline = CurrentOutline();
                        outline.AddLast(new ArcEdge(new Point3D(OffsetX, OffsetY, 0d), new Point3D(x, y, 0d), null));
                    }
                    else if (currentAperture.HasThickness() && !currentAperture.IsEmpty())
                    {
                        Segments.AddRange(currentAperture.TakeFigures());
                    }
                    else
                    {
                        currentAperture.BuildFigures(OffsetX, OffsetY, x, y);
                        AppendFigures(currentAperture.TakeFigures());
                    }
                }
                else if (flashPending)
                {
                    flashPending = false;
                    currentAperture.BuildFigures(OffsetX, OffsetY, x, y);
                    Segments.AddRange(currentAperture.TakeFigures());
                }
                else if (currentAperture.HasThickness())
                {
                    Segments.AddRange(currentAperture.TakeFigures());
                }
                OffsetX = x;
                OffsetY = y;
                Zoom = 1;
            }

            // The block has been fully processed, so buffer is cleared before the next line starts
            // a new one.
            buffer = StringDecoder.Decrypt(957506102);
        }

        private static bool IsNumberChar(char c)
        {
            // Accepts digits, signs and the decimal point, so a number ends at the next letter or
            // any other character.
            return (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '+';
        }

        /// <summary>
        /// Joins each figure to the last outline in Segments when that outline is non-empty and its
        /// end point equals the figure's start point exactly. Otherwise the figure is added as a
        /// new outline. A figure added this way becomes the last outline, so later figures in the
        /// same list can chain onto it.
        /// </summary>
        private void AppendFigures(List<Outline> figures)
        {
            // With no outlines yet, the figures are added as they are, without checking whether
            // they chain.
            if (Segments.Count == 0)
            {
                Segments.AddRange(figures);
                return;
            }
            foreach (Outline figure in figures)
            {
                Outline last = Segments[Segments.Count - 1];
                if (last.Count == 0 || last.Last.Value.EndPoint() != figure.First.Value.StartPoint())
                {
                    Segments.Add(figure);
                }
                else
                {
                    for (LinkedListNode<ArcEdge> node = figure.First; node != null; node = node.Next)
                        last.AddLast(node.Value);
                }
            }
        }

        private double ParseX(string value)
        {
            // A value that already contains the separator this method inserts below is treated as
            // a plain decimal and parsed without applying the digit format.
            if (value.Contains(StringDecoder.DecodeString4(1467998759)))
                return double.Parse(value);
            string digits = StringDecoder.Decrypt(957506102);
            int sign = 1;
            // The sign is removed first so that padding and the digit split work on the digits
            // alone; it is applied again to the final result.
            if (value[0] == '-')
            {
                sign = -1;
                value = value.Substring(1);
            }
            if (value[0] == '+')
                value = value.Substring(1);
            // A value with at least xDigits characters is used as is. A longer value still splits
            // after xIntegerDigits, so its extra digits go to the fraction; for example, with 2
            // integer places "1234567" becomes "12" and "34567".
            if (value.Length >= xDigits)
            {
                digits = value;
            }
            else
            {
                // With leading zeros omitted, padding goes in front; for example, "123" with
                // xDigits 6 gets three copies of the padding string and then "123", and the split
                // after 2 characters follows.
                if (omitLeadingZeros)
                {
                    for (int n = value.Length; n < xDigits; n++)
                        digits = digits + StringDecoder.DecryptString2(687115322);
                    digits = digits + value;
                }
                // With trailing zeros omitted, the value comes first and padding fills the
                // remaining positions up to xDigits.
                if (omitTrailingZeros)
                {
                    digits = digits + value;
                    for (int n = value.Length; n < xDigits; n++)
                        digits += StringDecoder.Decrypt(957506350);
                }
            }
            // The separator is inserted after xIntegerDigits characters; for example, with 2
            // integer and 4 decimal places, "123456" is split into "12" and "3456".
            value = digits.Substring(0, xIntegerDigits) + StringDecoder.DecodeString4(1467998759) + digits.Substring(xIntegerDigits);
            return sign * double.Parse(value);
        }

        /// <summary>
        /// Works like ParseX but uses the Y digit counts, so the two axes can have different
        /// formats.
        /// </summary>
        private double ParseY(string value)
        {
            if (value.Contains(StringDecoder.DecryptString2(687115317)))
                return double.Parse(value);
            string digits = StringDecoder.DecodeString4(1467998781);
            int sign = 1;
            if (value[0] == '-')
            {
                sign = -1;
                value = value.Substring(1);
            }
            if (value[0] == '+')
                value = value.Substring(1);
            if (value.Length >= yDigits)
            {
                digits = value;
            }
            else
            {
                if (omitLeadingZeros)
                {
                    for (int n = value.Length; n < yDigits; n++)
                        digits = digits + StringDecoder.ResolveString(1017064540);
                    digits = digits + value;
                }
                if (omitTrailingZeros)
                {
                    digits = digits + value;
                    for (int n = value.Length; n < yDigits; n++)
                        digits += StringDecoder.DecodeString4(1467998826);
                }
            }
            value = digits.Substring(0, yIntegerDigits) + StringDecoder.DecryptString2(687115317) + digits.Substring(yIntegerDigits);
            return sign * double.Parse(value);
        }

        private PathBuilder2 CreateThickLine(string text)
        {
            // Two marker strings are replaced and the remaining text is split on 'X'. The first
            // field is required and the following fields are optional, so "a" alone sets only
            // Thickness. Values are read with double.Parse and are not scaled by the coordinate
            // format.
            text = text.Replace(StringDecoder.ResolveString(1017064513), StringDecoder.DecodeString(540082149)).Replace(StringDecoder.DecodeString(540082038), StringDecoder.ResolveString(1017064632));
            string[] parts = text.Split(new char[] { 'X' });
            ThickLineBuilder builder = new ThickLineBuilder();
            builder.Thickness = double.Parse(parts[0]);
            if (parts.Length > 1)
                builder.Width = double.Parse(parts[1]);
            if (parts.Length > 2)
                builder.Height = double.Parse(parts[2]);
            return builder;
        }

        private PathBuilder2 CreateBeveled(string text)
        {
            // Same field scheme as CreateThickLine: the first value is CellWidth, and CellHeight,
            // CornerSize and NotchDepth are set only when more 'X'-separated fields are present.
            text = text.Replace(StringDecoder.DecryptString(1890623901), StringDecoder.DecodeString6(224054228)).Replace(StringDecoder.DecodeString6(224054104), StringDecoder.DecryptString(1890623625));
            string[] parts = text.Split(new char[] { 'X' });
            BeveledShape shape = new BeveledShape();
            shape.CellWidth = double.Parse(parts[0]);
            if (parts.Length > 1)
                shape.CellHeight = double.Parse(parts[1]);
            if (parts.Length > 2)
                shape.CornerSize = double.Parse(parts[2]);
            if (parts.Length > 3)
                shape.NotchDepth = double.Parse(parts[3]);
            return shape;
        }

        private PathBuilder2 CreateNotched(string text)
        {
            // Reads the same four fields as CreateBeveled but builds a NotchedShape; missing
            // trailing fields keep the shape's own defaults.
            text = text.Replace(StringDecoder.DecodeString2(1906432634), StringDecoder.Decrypt(957506102)).Replace(StringDecoder.Decrypt(957506115), StringDecoder.DecodeString2(1906432652));
            string[] parts = text.Split(new char[] { 'X' });
            NotchedShape shape = new NotchedShape();
            shape.CellWidth = double.Parse(parts[0]);
            if (parts.Length > 1)
                shape.CellHeight = double.Parse(parts[1]);
            if (parts.Length > 2)
                shape.CornerSize = double.Parse(parts[2]);
            if (parts.Length > 3)
                shape.NotchDepth = double.Parse(parts[3]);
            return shape;
        }

        private PathBuilder2 CreateSurface(string text)
        {
            // Up to five 'X'-separated values are assigned in order to the triangulator's fields;
            // only the first is required.
            text = text.Replace(StringDecoder.DecodeString5(1434660723), StringDecoder.DecodeString4(1467998781)).Replace(StringDecoder.DecodeString4(1467998905), StringDecoder.DecodeString5(1434660460));
            string[] parts = text.Split(new char[] { 'X' });
            SurfaceTriangulator surface = new SurfaceTriangulator();
            surface.centerX = double.Parse(parts[0]);
            if (parts.Length > 1)
                surface.rangeY = double.Parse(parts[1]);
            if (parts.Length > 2)
                surface.stepSize = double.Parse(parts[2]);
            if (parts.Length > 3)
                surface.scaleFactor = double.Parse(parts[3]);
            if (parts.Length > 4)
                surface.offset = double.Parse(parts[4]);
            return surface;
        }

        /// <summary>
        /// Returns the outline that region edges should extend. An empty list gets a new outline,
        /// and a new one is also started when the last outline holds exactly one edge flagged
        /// IsLargeArc. Otherwise the last outline is reused, including an empty one left by a
        /// region close.
        /// </summary>
        private Outline CurrentOutline()
        {
            if (Segments.Count == 0)
            {
                Segments.Add(new Outline());
            }
            else
            {
                Outline last = Segments[Segments.Count - 1];
                if (last.Count == 1 && last.Last.Value.IsLargeArc)
                    Segments.Add(new Outline());
            }
            return Segments[Segments.Count - 1];
        }

        /// <summary>
        /// Empty outlines are skipped. The rest are converted to contours, combined with a union
        /// clip, merged, and written back into Segments as chains, so after loading Segments holds
        /// merged contours rather than the raw stroke outlines.
        /// </summary>
        protected override void OnLoadCompleted()
        {
            List<Contour> contours = new List<Contour>();
            foreach (Outline outline in Segments)
            {
                if (outline.Count > 0)
                    contours.Add(outline.ToContour());
            }
            contours = MeshExtensions.ClipToPlane(contours, EdgeMode.Union);
            contours = MeshExtensions.MergePolygons(contours);
            Segments.Clear();
            foreach (Contour contour in contours)
                Segments.Add(contour.ToChain());
        }

        /// <summary>
        /// Adds handler to the worker's DoWork event; each call adds another subscription, so
        /// attaching the same handler twice makes it run twice per start of the worker.
        /// </summary>
        internal static void AttachDoWork(System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventHandler handler, int key1, int key2)
        {
            worker.DoWork += handler;
        }
    }
}
