/*
 * Imports an SVG drawing into the document's active layer as PathNode shapes. ParseDocument loads
 * the file text, removes one declaration block and streams the XML. Each recognised element goes
 * to a Read method, which collects its attributes (lengths through ParseLength, transform lists
 * through ParseTransform, colours into the shared currentColor) and builds shapes through the
 * Create helpers or, for path data, through TokenizePathData and BuildPath. Finished shapes pass
 * through AddShape, which attaches them to the layer, colours them and records them in
 * importedShapes; once reading ends, ParseDocument mirrors and finishes each recorded shape. The
 * arc fields are written by AppendArc and read by NextArcSegment, so one importer handles one arc
 * and one document at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml;

namespace Geometry
{
    /// <summary>
    /// Per-import state lives in instance fields, so calls on one instance must not overlap or
    /// interleave.
    /// </summary>
    public class SvgImporter
    {
        /// <summary>
        /// Node types the read loops step over; MatchesAny compares the reader's node type against
        /// these boxed enum values.
        /// </summary>
        private static readonly object[] IgnoredNodeTypes = new object[]
        {
            XmlNodeType.EndEntity, XmlNodeType.EndElement, XmlNodeType.Whitespace, XmlNodeType.XmlDeclaration
        };

        /// <summary>
        /// Characters ParseLength counts as part of a number: a minus sign, the decimal point and
        /// digits. Exponent letters are handled separately there, and '+' is not included, so a
        /// plus sign lands in the unit text.
        /// </summary>
        private static readonly object[] NumberChars = new object[]
        {
            '-', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'
        };

        /// <summary>
        /// Characters that extend the numeric prefix of the root size values. There is no minus
        /// sign, but 'e' and 'E' are included, so a unit suffix beginning with either letter is
        /// absorbed into the prefix and never reaches SetUnitScale.
        /// </summary>
        private static readonly object[] UnsignedNumberChars = new object[]
        {
            'e', 'E', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.'
        };

        /// <summary>
        /// Characters TokenizePathData keeps inside one number token; the first other character
        /// after a token is taken as a command letter and becomes its own token.
        /// </summary>
        private static readonly object[] PathNumberChars = new object[]
        {
            'e', 'E', '-', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'
        };

        private ElementList parts;
        /// <summary>
        /// Every shape that went through AddShape, in creation order, including shapes with no
        /// points; ParseDocument mirrors and finishes exactly these at the end.
        /// </summary>
        private List<PathNode> importedShapes;
        private BufferManager style;
        /// <summary>
        /// Owner of the layers; AddShape attaches shapes to its ActiveChild.
        /// </summary>
        private CurvePathBuilder document;
        private string svgText;
        /// <summary>
        /// Set through SetUnitScale from the unit suffix of the root size attributes.
        /// </summary>
        private double unitScale;
        /// <summary>
        /// Colour carried from element to element: a Read method overwrites it only when the
        /// element has a matching colour attribute, so otherwise the previous element's colour
        /// stays in effect. AddShape applies it to each shape it receives that has points.
        /// </summary>
        private Color currentColor;
        /// <summary>
        /// Rect.Empty until the root element supplies a two- or four-part value parsed in
        /// ReadRootAttributes.
        /// </summary>
        private Rect viewBox;
        /// <summary>
        /// The fields from here to centerY describe one elliptical arc: AppendArc computes them,
        /// and NextArcSegment advances arcSegmentIndex, arcAngle, arcX and arcY once per emitted
        /// Bezier segment.
        /// </summary>
        private int arcSegmentCount;
        private int arcSegmentIndex;
        private double arcAngle;
        private double arcAngleStep;
        private double arcHandleFactor;
        /// <summary>
        /// Sine and cosine of the arc's x-axis rotation, shared by the center computation and by
        /// every segment NextArcSegment emits.
        /// </summary>
        private double sinRotation;
        private double cosRotation;
        private double arcX;
        private double arcY;
        private double radiusX;
        private double radiusY;
        private double centerX;
        private double centerY;
        /// <summary>
        /// Read once in the constructor; it decides which of the two factors GetUnitFactor returns
        /// for each listed suffix.
        /// </summary>
        private TORVITRO.GraphicsUnit unit;
        /// <summary>
        /// Last shape with points that AddShape coloured.
        /// </summary>
        private PathNode lastShape;
        private Rect bounds;
        /// <summary>
        /// Smallest Y among group members after their transforms. ParseDocument resets it to
        /// double.MaxValue, so the first point compared always replaces it.
        /// </summary>
        private double minY;

        /// <summary>
        /// Keeps the document, its parts and the style that every new shape is built with. The unit
        /// setting comes from PropertyBag2 with 1 passed as the default, is cast to
        /// TORVITRO.GraphicsUnit and stays fixed for the importer's lifetime.
        /// </summary>
        public SvgImporter(CurvePathBuilder document, BufferManager style)
        {
            parts = document.Parts;
            this.style = style;
            this.document = document;
            // Black is the starting colour, so shapes read before any colour attribute come out
            // black.
            currentColor = Colors.Black;
            unit = (TORVITRO.GraphicsUnit)PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecryptString(428063196), 1);
            unitScale = 1d;
            viewBox = Rect.Empty;
            importedShapes = new List<PathNode>();
        }

        /// <summary>
        /// Returns silently when the file does not exist. Otherwise the import runs between
        /// AppPaths.BeginImport and EndImport, and its results are side effects on the active layer
        /// rather than a return value. Use one instance per document: importedShapes is only
        /// appended to, so a second call would mirror the first call's shapes again.
        /// </summary>
        public void ParseDocument(string path)
        {
            if (!File.Exists(path))
                return;

            // Reset before any group is read, so minY reflects only this document.
            minY = double.MaxValue;
            bounds = Layer3.ComputeBounds(929, 913);
            AppPaths.BeginImport(false);
            svgText = ArcGeometry.ReadTextFile(path, 411, 510);

            // When the marker text is found past position 0, everything from doctypeStart through
            // the next '>' inclusive is cut before parsing. For a match at 40 with '>' at 90, 51
            // characters are removed. A match at position 0 is left in place.
            int doctypeStart = svgText.IndexOf(StringDecoder.ResolveCachedString(1265196770));
            if (doctypeStart > 0)
            {
                int doctypeEnd = svgText.IndexOf('>', doctypeStart);
                svgText = svgText.Remove(doctypeStart, doctypeEnd - doctypeStart + 1);
            }

            // Declared outside the try so the finally block can reach the reader.
            StringReader stringReader = null;
            XmlTextReader reader = null;
            try
            {
                try
                {
                    stringReader = new StringReader(svgText);
                    reader = new XmlTextReader(stringReader);
                    // DTD content is ignored, and with XmlResolver null no external resource is
                    // fetched. Whitespace nodes are dropped, so the loops below see only markup
                    // nodes.
                    reader.DtdProcessing = DtdProcessing.Ignore;
                    reader.XmlResolver = null;
                    reader.WhitespaceHandling = WhitespaceHandling.None;

                    // Flat dispatch: each element name is compared against the known container and
                    // shape names, and anything else is stepped over. ReadGroup consumes its own
                    // children, so shapes inside a group are not dispatched here a second time.
                    while (reader.Read())
                    {
                        if (ConversionHelpers.MatchesAny(reader.NodeType, IgnoredNodeTypes))
                            continue;
                        if (!ConversionHelpers.IsStringValue(reader.Name))
                            continue;
                        if (reader.NodeType == XmlNodeType.EndElement)
                            continue;

                        string element = reader.Name;
                        if (element == null)
                            continue;

                        // The lists the Read methods return are dropped at this level, because
                        // AddShape has already recorded each shape in importedShapes.
                        if (element == StringDecoder.DecryptString(428063206))
                            ReadRootAttributes(reader);
                        else if (element == StringDecoder.DecodeText(1401823215))
                            ReadGroup(reader);
                        else if (element == StringDecoder.DecodeString(1390533591))
                            ReadPath(reader);
                        else if (element == StringDecoder.DecryptString2(920046765))
                            ReadRect(reader);
                        else if (element == StringDecoder.DecryptString3(871139860))
                            ReadCircle(reader);
                        else if (element == StringDecoder.DecryptString(428063207))
                            ReadEllipse(reader);
                        else if (element == StringDecoder.DecodeText(1401823200))
                            ReadLine(reader);
                        else if (element == StringDecoder.DecodeString(1390533590))
                            ReadPolyline(reader);
                        else if (element == StringDecoder.DecryptString2(920046764))
                            ReadPolygon(reader);
                    }
                }
                catch (XmlException e)
                {
                    // A malformed document stops reading at the faulting node. The exception is
                    // only traced, and shapes read before it still go through the flip below.
                    ConversionHelpers.WriteTrace(e.ToString());
                }
            }
            finally
            {
                reader.Close();
            }

            // Mirrors y so the document's downward y axis points upward: a point at (5, 20) ends
            // at (5, -20).
            Matrix3D flip = Matrix3D.Identity;
            flip.Scale(new Vector3D(1d, -1d, 1d));
            foreach (PathNode shape in importedShapes)
            {
                // Finish runs after the flip, so it sees final coordinates.
                shape.ApplyTransform(flip);
                shape.Finish();
            }
            AppPaths.EndImport(false);
        }

        private void SetUnitScale(string unitName)
        {
            // The factor replaces any earlier one, so the last root size attribute that carries a
            // suffix wins.
            unitScale = GetUnitFactor(unitName);
        }

        /// <summary>
        /// Maps a unit suffix to a multiplier; null or any unlisted suffix gives 1. Each listed
        /// suffix has one factor under the Millimeter setting and another under any other setting;
        /// for example, under Millimeter the third listed suffix turns 3 into 30.
        /// </summary>
        private double GetUnitFactor(string unitName)
        {
            if (unitName == null)
                return 1d;

            if (unitName == StringDecoder.DecodeString4(978986765))
                return unit == TORVITRO.GraphicsUnit.Millimeter ? 0.3527777777777778 : 72d;
            if (unitName == StringDecoder.DecodeString2(417595842))
                return unit == TORVITRO.GraphicsUnit.Millimeter ? 4.233333333333333 : 864d;
            if (unitName == StringDecoder.DecodeString3(1596659570))
                return unit == TORVITRO.GraphicsUnit.Millimeter ? 10d : 2.5399999618530273;
            if (unitName == StringDecoder.DecryptString4(1188681269))
                return unit == TORVITRO.GraphicsUnit.Millimeter ? 1d : 25.399999618530273;

            return 1d;
        }

        /// <summary>
        /// Splits the text character by character into a number part and a unit part, then scales
        /// the number through GetUnitFactor. Characters need not be contiguous: any NumberChars
        /// character joins the number wherever it appears, so digits after a unit letter are
        /// appended to the number too.
        /// </summary>
        private double ParseLength(string text)
        {
            string number = StringDecoder.DecodeString4(978986909);
            string unitName = StringDecoder.DecryptString4(1188681552);

            for (int i = 0; i < text.Length; i++)
            {
                if (ConversionHelpers.MatchesAny(text[i], NumberChars))
                {
                    number = number + text[i].ToString();
                }
                else if (i < text.Length - 1
                    && (text[i] == 'e' || text[i] == 'E')
                    && ConversionHelpers.MatchesAny(text[i + 1], NumberChars))
                {
                    number = number + text[i].ToString();
                }
                else
                {
                    unitName = unitName + text[i].ToString();
                }
            }

            double value = ValueConverter.ToDouble(number, 0d);
            // Unit text other than the excluded name is scaled; unlisted text gets factor 1 from
            // GetUnitFactor and so leaves the number unchanged.
            if (unitName != StringDecoder.DecodeString(1390533207))
                value *= GetUnitFactor(unitName);
            return value;
        }

        /// <summary>
        /// Walks the root element's attributes. The branches that build the width and height
        /// strings contribute only a unit suffix, through SetUnitScale, and their numeric sizes are
        /// not stored; the box branch sets viewBox.
        /// </summary>
        private void ReadRootAttributes(XmlTextReader reader)
        {
            while (reader.MoveToNextAttribute())
            {
                int index = 0;
                string name = reader.Name;
                if (name == null)
                    continue;

                if (name == StringDecoder.DecodeString3(1596659571))
                {
                    string width = StringDecoder.DecryptString(428062858);
                    // The do-while copies the first character before any test, so the attribute
                    // value must be non-empty, and its first character counts toward the prefix
                    // even if it is not a number character. Copying then continues while
                    // characters are UnsignedNumberChars.
                    do
                    {
                        width = width + reader.Value[index++].ToString();
                    }
                    while (index < reader.Value.Length && ConversionHelpers.MatchesAny(reader.Value[index], UnsignedNumberChars));

                    // Only a value longer than its collected prefix has a suffix; the text after
                    // the prefix becomes the unit name.
                    if (width.Length < reader.Value.Length)
                        SetUnitScale(StringExtensions.Skip(reader.Value, width.Length));
                }
                else if (name == StringDecoder.ResolveCachedString(1265196769))
                {
                    string height = StringDecoder.DecryptString(428062858);
                    do
                    {
                        height = height + reader.Value[index++].ToString();
                    }
                    while (index < reader.Value.Length && ConversionHelpers.MatchesAny(reader.Value[index], UnsignedNumberChars));

                    if (height.Length < reader.Value.Length)
                        SetUnitScale(StringExtensions.Skip(reader.Value, height.Length));
                }
                else if (name == StringDecoder.DecryptString(428063204))
                {
                    // Four parts give origin and size, and two parts give a size at origin 0, 0;
                    // any other count leaves viewBox as it was. Each part goes through
                    // ParseLength, so units inside it are scaled as well.
                    string[] values = StringExtensions.SplitOn(reader.Value, StringDecoder.ResolveCachedString(1265196950));
                    if (values.Length == 4)
                        viewBox = new Rect(ParseLength(values[0]), ParseLength(values[1]), ParseLength(values[2]), ParseLength(values[3]));
                    if (values.Length == 2)
                        viewBox = new Rect(0d, 0d, ParseLength(values[0]), ParseLength(values[1]));
                }
            }
        }

        /// <summary>
        /// Reads a container element: its colour and transform attributes, then its child elements
        /// up to the first end tag, recursing for nested containers. The group transform is applied
        /// after the children's own transforms, so inner transforms act first. The lowest Y of the
        /// transformed points then updates minY, and the shapes are returned so an enclosing group
        /// can transform them as well.
        /// </summary>
        private List<PathNode> ReadGroup(XmlTextReader reader)
        {
            PairedItemCollection transform = null;

            while (reader.MoveToNextAttribute())
            {
                // Names are lower-cased, and a name containing the decoded marker is cut to the
                // text after the first separator, so only that part is compared below.
                string name = reader.Name.ToLower();
                if (name.Contains(StringDecoder.DecodeString(1390533129)))
                    name = StringExtensions.AfterFirst(name, StringDecoder.DecodeString2(417595644));
                if (name == null)
                    continue;

                // A colour set here stays in currentColor after the group ends, so it also applies
                // to later siblings that have no colour of their own.
                if (name == StringDecoder.DecryptString2(920046767) || name == StringDecoder.DecryptString(428063205))
                    currentColor = ObjectConverter.ToColor(reader.Value);
                else if (name == StringDecoder.DecodeString(1390533585))
                    transform = ParseTransform(reader.Value);
            }

            List<PathNode> shapes = new List<PathNode>();
            // The first EndElement ends the group. Nested groups consume their own end tag through
            // recursion, but a child shape written with a separate end tag would end this loop
            // early, so child shapes are expected as empty elements.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                    break;
                if (ConversionHelpers.MatchesAny(reader.NodeType, IgnoredNodeTypes))
                    continue;
                if (!ConversionHelpers.IsStringValue(reader.Name))
                    continue;

                string element = reader.Name;
                if (element == null)
                    continue;

                if (element == StringDecoder.DecryptString4(1188681268))
                    shapes.AddRange(ReadGroup(reader));
                else if (element == StringDecoder.ResolveCachedString(1265196774))
                    shapes.AddRange(ReadPath(reader));
                else if (element == StringDecoder.DecodeString4(978986513))
                    shapes.AddRange(ReadRect(reader));
                else if (element == StringDecoder.DecodeString2(417595845))
                    shapes.AddRange(ReadCircle(reader));
                else if (element == StringDecoder.DecodeString3(1596659572))
                    shapes.AddRange(ReadEllipse(reader));
                else if (element == StringDecoder.DecryptString4(1188681271))
                    shapes.AddRange(ReadLine(reader));
                else if (element == StringDecoder.ResolveCachedString(1265196775))
                    shapes.AddRange(ReadPolyline(reader));
                else if (element == StringDecoder.DecodeString4(978986512))
                    shapes.AddRange(ReadPolygon(reader));
            }

            // The group's shapes are the same objects already in importedShapes, so this transform
            // also reaches the shapes ParseDocument flips later.
            if (transform != null)
                ApplyTransforms(transform, shapes);

            // Scans every point of every member after transformation; a group with no shapes
            // leaves minY unchanged.
            foreach (PathNode shape in shapes)
            {
                foreach (Point3D point in shape.GetPointSet())
                {
                    if (point.Y < minY)
                        minY = point.Y;
                }
            }
            return shapes;
        }

        /// <summary>
        /// Splits a transform list into name/argument pairs in source order. Each pass takes the
        /// trimmed name before the opening separator, then the trimmed arguments before the closing
        /// separator with one decoded substring replaced by another, then continues after the
        /// closing separator until no text remains.
        /// </summary>
        private PairedItemCollection ParseTransform(string text)
        {
            PairedItemCollection transforms = new PairedItemCollection();
            text = text.Trim();
            while (text.Length > 0)
            {
                string name = StringExtensions.BeforeFirst(text, StringDecoder.DecodeString4(978987003)).Trim();
                text = StringExtensions.AfterSeparator(text, StringDecoder.DecodeText(1401823078));
                string arguments = StringExtensions.BeforeFirst(text, StringDecoder.DecodeString4(978986519)).Trim()
                    .Replace(StringDecoder.DecryptString(428062856), StringDecoder.DecodeString4(978986870));
                transforms.Insert(name, arguments);
                text = StringExtensions.AfterSeparator(text, StringDecoder.DecodeString4(978986519)).Trim();
            }
            return transforms;
        }

        /// <summary>
        /// Applies the same parsed list to each shape independently.
        /// </summary>
        private void ApplyTransforms(PairedItemCollection transforms, List<PathNode> shapes)
        {
            foreach (PathNode shape in shapes)
                ApplyTransform(transforms, shape);
        }

        /// <summary>
        /// Walks the list from last to first, so the rightmost entry acts first: with an offset
        /// entry written before a scaling entry, points are scaled and then offset. x, y and angle
        /// are reused from entry to entry, but each branch assigns them before use.
        /// </summary>
        private void ApplyTransform(PairedItemCollection transforms, PathNode shape)
        {
            double x = 0d;
            double y = 0d;
            double angle = 0d;
            Matrix3D matrix = Matrix3D.Identity;

            for (int i = transforms.Count - 1; i >= 0; i--)
            {
                string arguments = (string)transforms.GetValues()[i];
                string name = (string)transforms.GetKeys()[i];
                if (name == null)
                    continue;

                // Six-value branch: rewrites each point in place as x' = a·x + c·y + e and y' =
                // b·x + d·y + f, taking a through f in order and forcing z to 0. Values 2, 0, 0,
                // 2, 10, 0 map (1, 3) to (12, 6). Fewer than six values throw
                // IndexOutOfRangeException.
                if (name == StringDecoder.DecodeString4(978986518))
                {
                    string[] values = StringExtensions.SplitOn(arguments, StringDecoder.DecodeString3(1596659436));
                    for (int j = 0; j < shape.GetPointSet().Count; j++)
                    {
                        Point3D point = shape.GetPointSet()[j];
                        double newX = point.X * ParseLength(values[0]) + point.Y * ParseLength(values[2]) + ParseLength(values[4]);
                        double newY = point.X * ParseLength(values[1]) + point.Y * ParseLength(values[3]) + ParseLength(values[5]);
                        shape.GetPointSet()[j] = new Point3D(newX, newY, 0d);
                    }
                }
                else if (name == StringDecoder.DecodeString3(1596659573))
                {
                    // Offset branch: with a separator present, x is the text before it and y the
                    // text after it; a lone value sets x and leaves y at 0.
                    if (arguments.Contains(StringDecoder.DecryptString2(920047054)))
                    {
                        x = ParseLength(StringExtensions.BeforeFirst(arguments, StringDecoder.DecryptString4(1188681648)));
                        y = ParseLength(StringExtensions.AfterFirst(arguments, StringDecoder.DecryptString(428062862)));
                    }
                    else
                    {
                        x = ParseLength(arguments);
                        y = 0d;
                    }
                    // matrix is reset to identity in every branch, so entries from an earlier item
                    // in the list never leak into this one.
                    matrix = Matrix3D.Identity;
                    matrix.OffsetX = x;
                    matrix.OffsetY = y;
                    shape.ApplyTransform(matrix);
                }
                else if (name == StringDecoder.DecryptString2(920046766))
                {
                    // Scaling branch: one value scales both axes equally, and two values scale x
                    // and y separately; M33 stays 1, so z is untouched.
                    if (arguments.Contains(StringDecoder.DecryptString4(1188681648)))
                    {
                        x = ParseLength(StringExtensions.BeforeFirst(arguments, StringDecoder.DecryptString2(920047054)));
                        y = ParseLength(StringExtensions.AfterFirst(arguments, StringDecoder.DecodeString4(978986870)));
                    }
                    else
                    {
                        x = ParseLength(arguments);
                        y = x;
                    }
                    matrix = Matrix3D.Identity;
                    matrix.M11 = x;
                    matrix.M22 = y;
                    matrix.M33 = 1d;
                    shape.ApplyTransform(matrix);
                }
                else if (name == StringDecoder.ResolveCachedString(1265196772))
                {
                    // The angle is converted by ConversionHelpers.ToRadians before the
                    // trigonometric calls fill the 2×2 block of the matrix.
                    angle = ParseLength(arguments);
                    matrix = Matrix3D.Identity;
                    matrix.M11 = Math.Cos(ConversionHelpers.ToRadians(angle));
                    matrix.M12 = -CurveGeometry.SinDegrees(ConversionHelpers.ToRadians(angle));
                    matrix.M21 = Math.Sin(ConversionHelpers.ToRadians(angle));
                    matrix.M22 = Math.Cos(ConversionHelpers.ToRadians(angle));
                    matrix.M33 = 1d;
                    shape.ApplyTransform(matrix);
                }
                else if (name == StringDecoder.DecryptString(428063002))
                {
                    // The two shear branches differ only in which off-diagonal entry, M12 or M21,
                    // receives the tangent of the angle.
                    angle = ParseLength(arguments);
                    matrix = Matrix3D.Identity;
                    matrix.M11 = 1d;
                    matrix.M12 = Math.Tan(ConversionHelpers.ToRadians(angle));
                    matrix.M22 = 1d;
                    matrix.M33 = 1d;
                    shape.ApplyTransform(matrix);
                }
                else if (name == StringDecoder.DecodeString2(417595844))
                {
                    angle = ParseLength(arguments);
                    matrix = Matrix3D.Identity;
                    matrix.M11 = 1d;
                    matrix.M21 = Math.Tan(ConversionHelpers.ToRadians(angle));
                    matrix.M22 = 1d;
                    matrix.M33 = 1d;
                    shape.ApplyTransform(matrix);
                }
            }
        }

        /// <summary>
        /// Reads the path data, transform and colour attributes, builds shapes from the data
        /// through BuildPath, then applies the element's transform to them. One attribute name is
        /// matched only so that it is skipped.
        /// </summary>
        private List<PathNode> ReadPath(XmlTextReader reader)
        {
            PairedItemCollection transform = null;
            string data = StringDecoder.ResolveCachedString(1265196957);
            List<PathNode> shapes = new List<PathNode>();

            while (reader.MoveToNextAttribute())
            {
                string name = reader.Name;
                if (name == null)
                    continue;

                if (name == StringDecoder.DecryptString4(1188681512))
                    data = reader.Value;
                else if (name == StringDecoder.DecodeString(1390533585))
                    transform = ParseTransform(reader.Value);
                else if (name == StringDecoder.DecodeString2(417595847))
                    continue;
                else if (name == StringDecoder.DecryptString(428063205) || name == StringDecoder.ResolveCachedString(1265196773))
                    currentColor = ObjectConverter.ToColor(reader.Value);
            }

            // A fully zero colour (transparent black, which is also default(Color)) is replaced
            // with black; other transparent colours pass through.
            if (currentColor.A == 0 && currentColor.R == 0 && currentColor.B == 0 && currentColor.G == 0)
                currentColor = Colors.Black;

            shapes.AddRange(BuildPath(data));
            if (transform != null)
                ApplyTransforms(transform, shapes);
            return shapes;
        }

        /// <summary>
        /// Turns path data into a list of command-letter tokens and number tokens. After the
        /// replacements and trim, the first character is taken as the first command, so the data
        /// must be non-empty. Each pass then collects a run of PathNumberChars as one number, and a
        /// single following non-number character becomes its own token.
        /// </summary>
        private List<string> TokenizePathData(string data)
        {
            string rest = data
                .Replace(StringDecoder.ResolveCachedString(1265196570), StringDecoder.DecryptString3(871140317))
                .Replace(StringDecoder.DecryptString3(871140216), StringDecoder.ResolveCachedString(1265196950))
                .Replace(StringDecoder.ResolveCachedString(1265196702), StringDecoder.DecryptString3(871140317))
                .Trim();

            List<string> tokens = new List<string>();
            tokens.Add(rest[0].ToString());
            rest = StringExtensions.StripFirst(rest);

            do
            {
                string token = StringDecoder.DecodeString3(1596659218);
                int index = 0;
                while (index < rest.Length && ConversionHelpers.MatchesAny(rest[index], PathNumberChars))
                {
                    // A minus sign inside a run starts a new number unless nothing has been
                    // appended yet (token still equals its starting text) or the previous
                    // character is an exponent letter. So '10-5' splits before the minus, while
                    // '1e-5' stays whole.
                    if (rest[index] == '-' && token != StringDecoder.DecodeString3(1596659218))
                    {
                        char last = token[token.Length - 1];
                        if (last != 'e' && last != 'E')
                            break;
                    }
                    token = token + rest[index++];
                }

                if (token.Trim().Length > 0)
                    tokens.Add(token.Trim());

                // Ends once the collected token covers what is left of the text.
                if (rest.Length <= token.Length)
                    break;

                rest = StringExtensions.Skip(rest, token.Length).Trim();
                // A non-number character right after a number is split off as one command token.
                if (rest.Length > 0 && !ConversionHelpers.MatchesAny(rest[0], PathNumberChars))
                {
                    tokens.Add(rest[0].ToString());
                    rest = StringExtensions.StripFirst(rest);
                }
            }
            while (rest.Length > 0);

            return tokens;
        }

        /// <summary>
        /// Interprets the token list as a state machine. index points either at a command or at the
        /// first value of an implicit repeat; each case reads its values relative to index, and the
        /// shared index += 2 at the bottom steps over one coordinate pair. currentX/currentY hold
        /// the pen, subpathX/subpathY the point a close returns to, shape the element being built,
        /// and pointCount one more than the points placed in shape. Finished pieces go to result
        /// through AddShape, and a shape still open at the end is flushed after the loop.
        /// </summary>
        private List<PathNode> BuildPath(string data)
        {
            List<string> tokens = TokenizePathData(data);
            double startX = 0d;
            double startY = 0d;
            double subpathX = 0d;
            double subpathY = 0d;
            double currentX = 0d;
            double currentY = 0d;
            double nextX = 0d;
            double nextY = 0d;
            PathNode shape = null;
            int pointCount = 1;
            // absolute affects only bare coordinate pairs in the default case. afterCubic and
            // afterQuadratic record which curve the last command drew, so implicit pairs know when
            // a segment is complete and smooth curves know whether to mirror a control point.
            bool absolute = true;
            bool afterCubic = false;
            bool afterQuadratic = false;
            // Control point kept from the last completed curve for the smooth-curve commands to
            // mirror.
            Point3D savedControl = default(Point3D);
            List<PathNode> result = new List<PathNode>();
            int index = 0;

            while (index < tokens.Count)
            {
                bool close = false;
                char command = tokens[index][0];

                switch (command)
                {
                    case ' ':
                        break;

                    // Absolute move: starts a fresh path at the given point, which also becomes
                    // the close target; pointCount 2 means one point is placed.
                    case 'M':
                        {
                            index++;
                            currentX = startX = ParseLength(tokens[index]);
                            currentY = startY = ParseLength(tokens[index + 1]);
                            subpathX = currentX;
                            subpathY = currentY;
                            shape = new PathShape(StringDecoder.ResolveCachedString(1265196957), style, true);
                            shape.AddCoordinates(startX, startY, 0d);
                            pointCount = 2;
                            absolute = true;
                            afterCubic = false;
                            afterQuadratic = false;
                            break;
                        }

                    // Relative move: the pair is an offset from the pen, so 'm 3 4' from (10, 10)
                    // starts the new path at (13, 14).
                    case 'm':
                        {
                            index++;
                            currentX = ParseLength(tokens[index]) + currentX;
                            currentY = ParseLength(tokens[index + 1]) + currentY;
                            subpathX = currentX;
                            subpathY = currentY;
                            shape = new PathShape(StringDecoder.DecryptString(428062858), style, true);
                            shape.AddCoordinates(subpathX, subpathY, 0d);
                            pointCount = 2;
                            absolute = false;
                            afterCubic = false;
                            afterQuadratic = false;
                            break;
                        }

                    // Arc with seven values: radii, rotation, two flags truncated to int, and the
                    // end point. An open shape (pointCount above 1) is handed to AddShape unless
                    // result already holds it, and a one-point path at the pen replaces it as the
                    // arc's start. index += 5 plus the shared += 2 lands on the token after the
                    // seventh value. A new path then starts at the arc end.
                    case 'A':
                        {
                            index++;
                            if (pointCount > 1)
                            {
                                if (!result.Contains(shape))
                                    result.Add(AddShape(shape, pointCount - 1));
                                pointCount = 1;
                                shape = new PathShape(StringDecoder.DecodeString3(1596659218), style, true);
                                shape.AddCoordinates(currentX, currentY, 0d);
                                pointCount++;
                            }
                            result.Add(AppendArc(shape, ParseLength(tokens[index]), ParseLength(tokens[index + 1]), ParseLength(tokens[index + 2]),
                                (int)ParseLength(tokens[index + 3]), (int)ParseLength(tokens[index + 4]),
                                ParseLength(tokens[index + 5]), ParseLength(tokens[index + 6])));
                            currentX = ParseLength(tokens[index + 5]);
                            currentY = ParseLength(tokens[index + 6]);
                            shape = new PathShape(StringDecoder.DecodeString2(417595552), style, true);
                            shape.AddCoordinates(currentX, currentY, 0d);
                            pointCount = 2;
                            absolute = true;
                            afterCubic = false;
                            afterQuadratic = false;
                            index += 5;
                            break;
                        }

                    // Relative arc: the end values are offsets from the pen, so from (10, 10) the
                    // values 5, -5 end the arc at (15, 5).
                    case 'a':
                        {
                            index++;
                            if (pointCount > 1)
                            {
                                if (!result.Contains(shape))
                                    result.Add(AddShape(shape, pointCount - 1));
                                shape = new PathShape(StringDecoder.DecryptString(428062858), style, true);
                                shape.AddCoordinates(currentX, currentY, 0d);
                                pointCount++;
                            }
                            result.Add(AppendArc(shape, ParseLength(tokens[index]), ParseLength(tokens[index + 1]), ParseLength(tokens[index + 2]),
                                (int)ParseLength(tokens[index + 3]), (int)ParseLength(tokens[index + 4]),
                                currentX + ParseLength(tokens[index + 5]), currentY + ParseLength(tokens[index + 6])));
                            nextX = currentX + ParseLength(tokens[index + 5]);
                            nextY = currentY + ParseLength(tokens[index + 6]);
                            shape = new PathShape(StringDecoder.DecryptString(428062858), style, true);
                            shape.AddCoordinates(nextX, nextY, 0d);
                            pointCount = 2;
                            currentX = nextX;
                            currentY = nextY;
                            absolute = true;
                            afterCubic = false;
                            afterQuadratic = false;
                            index += 5;
                            break;
                        }

                    // Absolute cubic or quadratic: only the first control pair is read here, and
                    // the remaining pairs arrive as bare values handled by the default case. A
                    // shape with two or more points is finished and replaced by a spline that
                    // starts at the pen, and a straight path is copied into a Bezier spline that
                    // keeps its points.
                    case 'C':
                    case 'Q':
                        {
                            index++;
                            if (pointCount > 2)
                            {
                                if (!result.Contains(shape))
                                    result.Add(AddShape(shape, pointCount - 1));
                                shape = new SplineCurve(StringDecoder.DecryptString4(1188681552), style, true);
                                shape.AddCoordinates(currentX, currentY, 0d);
                                pointCount = 2;
                            }
                            if (shape is PathShape)
                            {
                                SplineCurve curve = new SplineCurve(StringDecoder.DecodeText(1401822842), style, true);
                                curve.SplineKind = PririTra.SplineType.Bezier;
                                curve.GetPointSet().AddRange(shape.GetPointSet().ToList());
                                shape = curve;
                            }
                            nextX = ParseLength(tokens[index]);
                            nextY = ParseLength(tokens[index + 1]);
                            shape.AddCoordinates(nextX, nextY, 0d);
                            pointCount++;
                            // The pen temporarily sits on this control pair; the default case
                            // moves it to the real end point when the segment completes.
                            currentX = nextX;
                            currentY = nextY;
                            absolute = true;
                            afterCubic = command == 'C';
                            afterQuadratic = command == 'Q';
                            break;
                        }

                    // Smooth cubic or quadratic: a clone keeps the previous curve's points for the
                    // mirroring below, then a new spline starts at the pen. The mirrored point is
                    // added, followed by the pair read here; for S, the next bare pair completes
                    // the segment at pointCount 5 in the default case.
                    case 'S':
                    case 'T':
                        {
                            index++;
                            PathNode previous = (PathNode)shape.Clone();
                            if (pointCount > 1)
                            {
                                shape = new SplineCurve(StringDecoder.DecodeString(1390533207), style, true);
                                shape.AddCoordinates(currentX, currentY, 0d);
                                pointCount = 2;
                            }
                            Point3D reflected;
                            if (afterCubic || afterQuadratic)
                            {
                                Point3D current = new Point3D(currentX, currentY, 0d);
                                // The control to mirror is the previous curve's third point when a
                                // cubic preceded and the clone has more than two points; otherwise
                                // it is savedControl. Without a preceding curve, the pen itself is
                                // used.
                                Point3D control = afterCubic ? (previous.GetPointSet().Count > 2 ? previous.GetPointSet()[2] : savedControl) : savedControl;
                                // OffsetByPolar receives the bearing from the pen toward the
                                // control and the negated distance between them, so the result
                                // lies on the opposite side of the pen.
                                reflected = Point3DExtensions.OffsetByPolar(current, Point3DExtensions.Bearing(current, control), -Point3DExtensions.Distance3D(current, control));
                            }
                            else
                            {
                                reflected = new Point3D(currentX, currentY, 0d);
                            }
                            shape.AddCoordinates(reflected.X, reflected.Y, 0d);
                            pointCount++;
                            nextX = ParseLength(tokens[index]);
                            nextY = ParseLength(tokens[index + 1]);
                            shape.AddCoordinates(nextX, nextY, 0d);
                            pointCount++;
                            absolute = true;
                            afterCubic = command == 'S';
                            afterQuadratic = command == 'T';
                            break;
                        }

                    // Absolute line: a spline under construction is first copied into a straight
                    // path with the same points, then the end point is appended and becomes the
                    // pen. Further bare pairs continue the line through the default case.
                    case 'L':
                        {
                            index++;
                            if (!(shape is PathShape))
                            {
                                PathShape line = new PathShape(StringDecoder.DecryptString3(871140242), style, true);
                                line.GetPointSet().AddRange(shape.GetPointSet().ToList());
                                shape = line;
                            }
                            nextX = ParseLength(tokens[index]);
                            nextY = ParseLength(tokens[index + 1]);
                            shape.AddCoordinates(nextX, nextY, 0d);
                            pointCount++;
                            currentX = nextX;
                            currentY = nextY;
                            absolute = true;
                            afterCubic = false;
                            afterQuadratic = false;
                            break;
                        }

                    // Horizontal or vertical line: one value only, with the other coordinate taken
                    // from the pen. index-- makes the shared += 2 advance one token net: 'H 20'
                    // from (5, 7) adds (20, 7) and leaves index on the token after 20.
                    case 'H':
                    case 'V':
                        {
                            index++;
                            if (!(shape is PathShape))
                            {
                                PathShape line = new PathShape(StringDecoder.DecodeText(1401822842), style, true);
                                line.GetPointSet().AddRange(shape.GetPointSet().ToList());
                                shape = line;
                            }
                            if (command != 'H')
                            {
                                nextX = currentX;
                                nextY = ParseLength(tokens[index]);
                            }
                            else
                            {
                                nextX = ParseLength(tokens[index]);
                                nextY = currentY;
                            }
                            shape.AddCoordinates(nextX, nextY, 0d);
                            pointCount++;
                            currentX = nextX;
                            currentY = nextY;
                            // absolute becomes false here, so a bare pair after H or V is read as
                            // an offset from the pen by the default case.
                            absolute = false;
                            afterCubic = false;
                            afterQuadratic = false;
                            index--;
                            break;
                        }

                    // Relative cubic or quadratic: as in the absolute case, but the pair is an
                    // offset from the pen. The pen stays put until the segment completes, because
                    // each pair of a relative curve is measured from the same start point. A shape
                    // finished here goes to AddShape with 0 as its count.
                    case 'c':
                    case 'q':
                        {
                            index++;
                            if (pointCount > 2)
                            {
                                if (!result.Contains(shape))
                                    result.Add(AddShape(shape, 0));
                                shape = new SplineCurve(StringDecoder.DecryptString4(1188681552), style, true);
                                shape.AddCoordinates(currentX, currentY, 0d);
                                pointCount = 2;
                            }
                            if (!(shape is SplineCurve))
                            {
                                SplineCurve curve = new SplineCurve(StringDecoder.DecodeText(1401822842), style, true);
                                curve.SplineKind = PririTra.SplineType.Bezier;
                                curve.GetPointSet().AddRange(shape.GetPointSet().ToList());
                                shape = curve;
                            }
                            nextX = ParseLength(tokens[index]) + currentX;
                            nextY = ParseLength(tokens[index + 1]) + currentY;
                            shape.AddCoordinates(nextX, nextY, 0d);
                            pointCount++;
                            absolute = false;
                            afterCubic = command == 'c';
                            afterQuadratic = command == 'q';
                            break;
                        }

                    // Relative line: 'l 3 -2' from (1, 1) appends (4, -1) and moves the pen there.
                    case 'l':
                        {
                            index++;
                            if (!(shape is PathShape))
                            {
                                PathShape line = new PathShape(StringDecoder.DecryptString(428062858), style, true);
                                line.GetPointSet().AddRange(shape.GetPointSet().ToList());
                                shape = line;
                            }
                            nextX = ParseLength(tokens[index]) + currentX;
                            nextY = ParseLength(tokens[index + 1]) + currentY;
                            shape.AddCoordinates(nextX, nextY, 0d);
                            pointCount++;
                            currentX = nextX;
                            currentY = nextY;
                            absolute = false;
                            afterCubic = false;
                            afterQuadratic = false;
                            break;
                        }

                    // Relative horizontal or vertical: 'v 5' from (2, 3) appends (2, 8), and the
                    // same index-- keeps the net step at one token.
                    case 'h':
                    case 'v':
                        {
                            index++;
                            if (!(shape is PathShape))
                            {
                                PathShape line = new PathShape(StringDecoder.DecryptString3(871140242), style, true);
                                line.GetPointSet().AddRange(shape.GetPointSet().ToList());
                                shape = line;
                            }
                            if (command != 'h')
                            {
                                nextX = 0d;
                                nextY = ParseLength(tokens[index]);
                            }
                            else
                            {
                                nextX = ParseLength(tokens[index]);
                                nextY = 0d;
                            }
                            nextX += currentX;
                            nextY += currentY;
                            shape.AddCoordinates(nextX, nextY, 0d);
                            pointCount++;
                            currentX = nextX;
                            currentY = nextY;
                            absolute = false;
                            afterCubic = false;
                            afterQuadratic = false;
                            index--;
                            break;
                        }

                    // Relative smooth curve: uses the same mirroring as the absolute form, but the
                    // existing shape is kept, converted to a Bezier spline if needed and extended.
                    // The pen is appended again as a point, and the pair read is offset from the
                    // pen.
                    case 's':
                    case 't':
                        {
                            index++;
                            PathNode previous = (PathNode)shape.Clone();
                            if (pointCount > 1)
                            {
                                if (!(shape is SplineCurve))
                                {
                                    SplineCurve curve = new SplineCurve(StringDecoder.DecodeString3(1596659218), style, true);
                                    curve.SplineKind = PririTra.SplineType.Bezier;
                                    curve.GetPointSet().AddRange(shape.GetPointSet().ToList());
                                    shape = curve;
                                }
                                shape.AddCoordinates(currentX, currentY, 0d);
                                pointCount = 2;
                            }
                            Point3D reflected;
                            if (afterCubic || afterQuadratic)
                            {
                                Point3D current = new Point3D(currentX, currentY, 0d);
                                Point3D control = afterCubic ? (previous.GetPointSet().Count > 2 ? previous.GetPointSet()[2] : savedControl) : savedControl;
                                reflected = Point3DExtensions.OffsetByPolar(current, Point3DExtensions.Bearing(current, control), -Point3DExtensions.Distance3D(current, control));
                            }
                            else
                            {
                                reflected = new Point3D(currentX, currentY, 0d);
                            }
                            shape.AddCoordinates(reflected.X, reflected.Y, 0d);
                            pointCount++;
                            nextX = ParseLength(tokens[index]) + currentX;
                            nextY = ParseLength(tokens[index + 1]) + currentY;
                            shape.AddCoordinates(nextX, nextY, 0d);
                            pointCount++;
                            absolute = false;
                            afterCubic = command == 's';
                            afterQuadratic = command == 't';
                            break;
                        }

                    // Close only sets a flag; the shared block after the switch joins the shape
                    // back to the subpath start.
                    case 'Z':
                    case 'z':
                        index++;
                        close = true;
                        break;

                    // Bare coordinate pair with no command letter; it continues whatever the
                    // previous command drew. The pair is relative when the last command left
                    // absolute false, and it is appended before a shape that is neither a straight
                    // path nor a spline gets copied into a path.
                    default:
                        {
                            nextX = ParseLength(tokens[index]);
                            nextY = ParseLength(tokens[index + 1]);
                            if (!absolute)
                            {
                                nextX += currentX;
                                nextY += currentY;
                            }
                            shape.AddCoordinates(nextX, nextY, 0d);
                            pointCount++;

                            if (!(shape is PathShape) && !(shape is SplineCurve))
                            {
                                PathShape line = new PathShape(StringDecoder.DecryptString3(871140242), style, true);
                                line.GetPointSet().AddRange(shape.GetPointSet().ToList());
                                shape = line;
                            }

                            // A cubic is complete at pointCount 5 (start, two controls, end). The
                            // pen moves to the end, the second control is saved for a following
                            // smooth curve, and the segment goes to AddShape. When tokens remain
                            // and both MatchesAffix checks on the token after this pair return
                            // false, a new spline starts at the end point so further pairs form
                            // another cubic.
                            if (afterCubic)
                            {
                                if (pointCount == 5)
                                {
                                    currentX = nextX;
                                    currentY = nextY;
                                    savedControl = Point3DExtensions.Copy(shape.GetPointSet()[2]);
                                    shape = AddShape(shape, pointCount - 1);
                                    if (shape != null)
                                        result.Add(shape);

                                    if (index + 2 < tokens.Count
                                        && !ShapeFileImporter.MatchesAffix(tokens[index + 2], StringDecoder.DecryptString(428063003), 893, 839)
                                        && !ShapeFileImporter.MatchesAffix(tokens[index + 2], StringDecoder.DecodeString4(978986881), 939, 913))
                                    {
                                        shape = new SplineCurve(StringDecoder.DecryptString(428062858), style, true);
                                        shape.AddCoordinates(currentX, currentY, 0d);
                                        // When the next token starts with a NumberChars character,
                                        // the new shape stays a SplineCurve; otherwise it is
                                        // copied into a PathShape unless it already is one.
                                        if (index < tokens.Count - 2 && ConversionHelpers.MatchesAny(tokens[index + 2][0], NumberChars))
                                        {
                                            if (!(shape is SplineCurve))
                                            {
                                                SplineCurve curve = new SplineCurve(StringDecoder.DecodeString2(417595552), style, true);
                                                curve.GetPointSet().AddRange(shape.GetPointSet().ToList());
                                                shape = curve;
                                            }
                                        }
                                        else if (!(shape is PathShape))
                                        {
                                            PathShape line = new PathShape(StringDecoder.DecodeString4(978986909), style, true);
                                            line.GetPointSet().AddRange(shape.GetPointSet().ToList());
                                            shape = line;
                                        }
                                        pointCount = 2;
                                    }
                                }
                            }
                            else if (afterQuadratic)
                            {
                                // A quadratic is complete at pointCount 4 (start, control, end).
                                // Its control is copied before ConvertQuadraticToCubic rewrites
                                // the points, so a following smooth quadratic mirrors the original
                                // control. A new shape then starts at the end point, with
                                // pointCount raised from 1 to 2.
                                if (pointCount == 4)
                                {
                                    currentX = nextX;
                                    currentY = nextY;
                                    savedControl = Point3DExtensions.Copy(shape.GetPointSet()[1]);
                                    ConvertQuadraticToCubic(shape);
                                    shape = AddShape(shape, pointCount - 1);
                                    if (shape != null)
                                        result.Add(shape);

                                    if (index + 2 < tokens.Count
                                        && !ShapeFileImporter.MatchesAffix(tokens[index + 2], StringDecoder.ResolveCachedString(1265196571), 555, 529)
                                        && !ShapeFileImporter.MatchesAffix(tokens[index + 2], StringDecoder.DecryptString3(871140297), 772, 830))
                                    {
                                        pointCount = 1;
                                        shape = new PathShape(StringDecoder.DecryptString2(920046895), style, true);
                                        shape.AddCoordinates(currentX, currentY, 0d);
                                        if (index < tokens.Count - 2 && ConversionHelpers.MatchesAny(tokens[index + 2][0], NumberChars))
                                        {
                                            if (!(shape is SplineCurve))
                                            {
                                                SplineCurve curve = new SplineCurve(StringDecoder.ResolveCachedString(1265196957), style, true);
                                                curve.GetPointSet().AddRange(shape.GetPointSet().ToList());
                                                shape = curve;
                                            }
                                        }
                                        else if (!(shape is PathShape))
                                        {
                                            PathShape line = new PathShape(StringDecoder.DecryptString4(1188681552), style, true);
                                            line.GetPointSet().AddRange(shape.GetPointSet().ToList());
                                            shape = line;
                                        }
                                        pointCount++;
                                    }
                                }
                            }
                            else
                            {
                                // For straight lines, each bare pair just moves the pen.
                                currentX = nextX;
                                currentY = nextY;
                            }
                            break;
                        }
                }

                // Closing appends the subpath start, moves the pen there and finishes the shape
                // with the full pointCount. index -= 2 cancels the shared += 2, so the close
                // consumes only its own token: 'Z M 0 0' leaves index on M.
                if (close && pointCount > 1)
                {
                    shape.AddCoordinates(subpathX, subpathY, 0d);
                    currentX = subpathX;
                    currentY = subpathY;
                    result.Add(AddShape(shape, pointCount));
                    shape = null;
                    pointCount = 1;
                    index -= 2;
                }
                index += 2;
            }

            // After the last token, a shape holding at least two points is flushed unless result
            // already has it; a pending quadratic spline is first raised to cubic form.
            if (shape != null && pointCount > 2)
            {
                if (afterQuadratic && shape is SplineCurve)
                    ConvertQuadraticToCubic(shape);
                if (!result.Contains(shape))
                    result.Add(AddShape(shape, pointCount - 1));
            }
            return result;
        }

        /// <summary>
        /// Raises a quadratic Bezier to cubic form describing the same curve. The first cubic
        /// control lies two thirds of the way from the start to the quadratic control, the second
        /// lies one third of the way from that control to the end, and the end moves to slot 3.
        /// Start (0, 0), control (3, 3) and end (6, 0) become (0, 0), (2, 2), (4, 2), (6, 0). Slot
        /// 3 is assigned through the indexer rather than added.
        /// </summary>
        private void ConvertQuadraticToCubic(PathNode shape)
        {
            Point3D start = shape.GetPointSet()[0];
            Point3D control = shape.GetPointSet()[1];
            Point3D end = shape.GetPointSet()[2];
            shape.GetPointSet()[1] = new Point3D(
                start.X + 2d * (control.X - start.X) / 3d,
                start.Y + 2d * (control.Y - start.Y) / 3d,
                0d);
            shape.GetPointSet()[2] = new Point3D(
                control.X + 1d * (end.X - control.X) / 3d,
                control.Y + 1d * (end.Y - control.Y) / 3d,
                0d);
            shape.GetPointSet()[3] = end;
        }

        /// <summary>
        /// Reads position, size, rounding and transform attributes and outlines the rectangle as
        /// four separate line shapes rather than one closed path. With x 0, y 0, width 10 and
        /// height 5, the lines run (0,0)-(10,0), (10,0)-(10,5), (10,5)-(0,5), (0,5)-(0,0). When the
        /// attribute that sets rounded is present, no lines are made and the list comes back empty.
        /// </summary>
        private List<PathNode> ReadRect(XmlTextReader reader)
        {
            PairedItemCollection transform = null;
            double x = 0d;
            double y = 0d;
            double width = 0d;
            double height = 0d;
            bool rounded = false;

            while (reader.MoveToNextAttribute())
            {
                string name = reader.Name;
                if (name == null)
                    continue;

                if (name == StringDecoder.DecodeString2(417595846))
                    x = ParseLength(reader.Value);
                else if (name == StringDecoder.DecodeString3(1596659244))
                    y = ParseLength(reader.Value);
                else if (name == StringDecoder.DecryptString4(1188681599))
                    width = ParseLength(reader.Value);
                else if (name == StringDecoder.ResolveCachedString(1265196769))
                    height = ParseLength(reader.Value);
                else if (name == StringDecoder.DecodeString4(978986517))
                {
                    rounded = true;
                    ParseLength(reader.Value);
                }
                else if (name == StringDecoder.DecodeString2(417595865))
                    ParseLength(reader.Value);
                else if (name == StringDecoder.DecodeString3(1596659574))
                    transform = ParseTransform(reader.Value);
                else if (name == StringDecoder.DecryptString4(1188681270) || name == StringDecoder.ResolveCachedString(1265196773))
                    currentColor = ObjectConverter.ToColor(reader.Value);
            }

            // Only a colour equal to WPF's Colors.Transparent (alpha 0 over white, #00FFFFFF)
            // becomes black here; a zero-alpha black passes through, unlike the test in ReadPath.
            if (currentColor == Colors.Transparent)
                currentColor = Colors.Black;

            List<PathNode> shapes = new List<PathNode>();
            if (!rounded)
            {
                shapes.Add(CreateLine(x, y, x + width, y));
                shapes.Add(CreateLine(x + width, y, x + width, y + height));
                shapes.Add(CreateLine(x + width, y + height, x, y + height));
                shapes.Add(CreateLine(x, y + height, x, y));
            }
            if (transform != null)
                ApplyTransforms(transform, shapes);
            return shapes;
        }

        /// <summary>
        /// Builds one circle from the center and radius attributes. Missing attributes stay 0, so
        /// an element without a radius still produces a circle of radius 0 at its center.
        /// </summary>
        private List<PathNode> ReadCircle(XmlTextReader reader)
        {
            PairedItemCollection transform = null;
            double cx = 0d;
            double cy = 0d;
            double radius = 0d;

            while (reader.MoveToNextAttribute())
            {
                string name = reader.Name;
                if (name == null)
                    continue;

                if (name == StringDecoder.DecodeString3(1596659575))
                    cx = ParseLength(reader.Value);
                else if (name == StringDecoder.ResolveCachedString(1265196568))
                    cy = ParseLength(reader.Value);
                else if (name == StringDecoder.DecodeString2(417595541))
                    radius = ParseLength(reader.Value);
                else if (name == StringDecoder.DecryptString4(1188681257))
                    transform = ParseTransform(reader.Value);
                else if (name == StringDecoder.DecodeString4(978986516) || name == StringDecoder.DecodeString3(1596659560))
                    currentColor = ObjectConverter.ToColor(reader.Value);
            }

            if (currentColor == Colors.Transparent)
                currentColor = Colors.Black;

            List<PathNode> shapes = new List<PathNode>();
            shapes.Add(CreateCircle(cx, cy, radius));
            if (transform != null)
                ApplyTransforms(transform, shapes);
            return shapes;
        }

        /// <summary>
        /// One segment between the two endpoint attribute pairs; any coordinate not given stays 0.
        /// </summary>
        private List<PathNode> ReadLine(XmlTextReader reader)
        {
            PairedItemCollection transform = null;
            double x1 = 0d;
            double y1 = 0d;
            double x2 = 0d;
            double y2 = 0d;

            while (reader.MoveToNextAttribute())
            {
                string name = reader.Name;
                if (name == null)
                    continue;

                if (name == StringDecoder.DecodeString4(978986523))
                    x1 = ParseLength(reader.Value);
                else if (name == StringDecoder.DecodeString2(417595864))
                    y1 = ParseLength(reader.Value);
                else if (name == StringDecoder.DecodeString3(1596659561))
                    x2 = ParseLength(reader.Value);
                else if (name == StringDecoder.DecryptString4(1188681256))
                    y2 = ParseLength(reader.Value);
                else if (name == StringDecoder.ResolveCachedString(1265196569))
                    transform = ParseTransform(reader.Value);
                else if (name == StringDecoder.DecodeString4(978986516) || name == StringDecoder.DecodeString2(417595867))
                    currentColor = ObjectConverter.ToColor(reader.Value);
            }

            if (currentColor == Colors.Transparent)
                currentColor = Colors.Black;

            List<PathNode> shapes = new List<PathNode>();
            shapes.Add(CreateLine(x1, y1, x2, y2));
            if (transform != null)
                ApplyTransforms(transform, shapes);
            return shapes;
        }

        /// <summary>
        /// secondRadius is passed to CreateEllipse as rx and firstRadius as ry, so the attribute
        /// read into secondRadius becomes RadiusX.
        /// </summary>
        private List<PathNode> ReadEllipse(XmlTextReader reader)
        {
            PairedItemCollection transform = null;
            double cx = 0d;
            double cy = 0d;
            double firstRadius = 0d;
            double secondRadius = 0d;

            while (reader.MoveToNextAttribute())
            {
                string name = reader.Name;
                if (name == null)
                    continue;

                if (name == StringDecoder.DecryptString2(920047015))
                    cx = ParseLength(reader.Value);
                else if (name == StringDecoder.DecryptString3(871140139))
                    cy = ParseLength(reader.Value);
                else if (name == StringDecoder.DecryptString(428063000))
                    firstRadius = ParseLength(reader.Value);
                else if (name == StringDecoder.DecodeText(1401823201))
                    secondRadius = ParseLength(reader.Value);
                else if (name == StringDecoder.DecodeString(1390533585))
                    transform = ParseTransform(reader.Value);
                else if (name == StringDecoder.DecryptString2(920046761) || name == StringDecoder.DecryptString3(871139883))
                    currentColor = ObjectConverter.ToColor(reader.Value);
            }

            if (currentColor == Colors.Transparent)
                currentColor = Colors.Black;

            List<PathNode> shapes = new List<PathNode>();
            shapes.Add(CreateEllipse(cx, cy, secondRadius, firstRadius));
            if (transform != null)
                ApplyTransforms(transform, shapes);
            return shapes;
        }

        /// <summary>
        /// Splits the points attribute into pair strings, then each pair at its first separator,
        /// and builds one open path from all the points. Unlike ReadPolygon, it does not use
        /// ParsePointList, so it depends on the separators the decoded strings define.
        /// </summary>
        private List<PathNode> ReadPolyline(XmlTextReader reader)
        {
            PairedItemCollection transform = null;
            List<Point3D> points = new List<Point3D>();

            while (reader.MoveToNextAttribute())
            {
                string name = reader.Name;
                if (name == null)
                    continue;

                if (name == StringDecoder.DecryptString3(871140314))
                {
                    string[] pairs = StringExtensions.SplitOn(reader.Value, StringDecoder.DecodeText(1401822734));
                    foreach (string pair in pairs)
                    {
                        points.Add(new Point3D(
                            ParseLength(StringExtensions.BeforeFirst(pair, StringDecoder.DecryptString(428062862))),
                            ParseLength(StringExtensions.AfterFirst(pair, StringDecoder.DecodeString2(417595511))),
                            0d));
                    }
                }
                else if (name == StringDecoder.DecodeText(1401823202))
                    transform = ParseTransform(reader.Value);
                else if (name == StringDecoder.DecodeString3(1596659562) || name == StringDecoder.DecryptString2(920046767))
                    currentColor = ObjectConverter.ToColor(reader.Value);
            }

            if (currentColor == Colors.Transparent)
                currentColor = Colors.Black;

            List<PathNode> shapes = new List<PathNode>();
            shapes.Add(CreatePolyline(points));
            if (transform != null)
                ApplyTransforms(transform, shapes);
            return shapes;
        }

        /// <summary>
        /// Same as ReadPolyline except that the point text goes through ParsePointList and the path
        /// is marked closed. The cast holds because AddShape returns the PathShape that
        /// CreatePolyline built.
        /// </summary>
        private List<PathNode> ReadPolygon(XmlTextReader reader)
        {
            PairedItemCollection transform = null;
            List<Point3D> points = new List<Point3D>();

            while (reader.MoveToNextAttribute())
            {
                string name = reader.Name;
                if (name == null)
                    continue;

                if (name == StringDecoder.DecodeString(1390533145))
                    points.AddRange(ParsePointList(reader.Value));
                else if (name == StringDecoder.DecodeString2(417595866))
                    transform = ParseTransform(reader.Value);
                else if (name == StringDecoder.DecryptString(428063205) || name == StringDecoder.ResolveCachedString(1265196773))
                    currentColor = ObjectConverter.ToColor(reader.Value);
            }

            if (currentColor == Colors.Transparent)
                currentColor = Colors.Black;

            List<PathNode> shapes = new List<PathNode>();
            shapes.Add(CreatePolyline(points));
            ((PathShape)shapes[0]).SetClosed(true);
            if (transform != null)
                ApplyTransforms(transform, shapes);
            return shapes;
        }

        private PathNode AddShape(PathNode shape, int pointCount)
        {
            Layer3 layer = document.ActiveChild;

            if (shape.GetPointSet().Count > 0)
            {
                // A single-point shape is attached only when it is a ConnectorShape, BallNode,
                // ArcShape2 or TextElement; other single-point shapes are coloured and recorded
                // but not attached.
                if (shape.GetPointSet().Count == 1)
                {
                    if (shape is ConnectorShape || shape is BallNode || shape is ArcShape2 || shape is TextElement)
                        shape.ApplyHostCanvas(layer);
                }
                else if (shape is SweepShape && !((shape as SweepShape).GetOpacity() > 0d))
                {
                    ConnectorShape connector = new ConnectorShape(shape.GetName(), style, true);
                    connector.SetFillColor(shape.GetFillColor());
                    connector.AddPoint2(shape.GetPointSet().First());
                    connector.ApplyHostCanvas(layer);
                }
                else
                {
                    shape.ApplyHostCanvas(layer);
                }

                // A shape whose colour differs from the layer's fill colour is disabled, so only
                // shapes matching the layer colour stay enabled.
                if (currentColor != layer.FillColor)
                    shape.SetEnabled(false);
                shape.SetFillColor(currentColor);
                lastShape = shape;
            }

            // Shapes are recorded even when they have no points, so ParseDocument mirrors and
            // finishes empty shapes too.
            importedShapes.Add(shape);
            return shape;
        }

        /// <summary>
        /// Builds a two-point SweepShape, so AddShape's opacity test decides whether it or a
        /// ConnectorShape is attached.
        /// </summary>
        private PathNode CreateLine(double x1, double y1, double x2, double y2)
        {
            PathNode line = new SweepShape(StringDecoder.DecodeText(1401822842), style, true);
            line.AddCoordinates(x1, y1, 0d);
            line.AddCoordinates(x2, y2, 0d);
            return AddShape(line, 2);
        }

        /// <summary>
        /// A circle is a BallNode holding only its center plus a radius, so AddShape's single-point
        /// branch attaches it.
        /// </summary>
        private PathNode CreateCircle(double cx, double cy, double radius)
        {
            BallNode circle = new BallNode(StringDecoder.ResolveCachedString(1265196957), style, true);
            circle.AddCoordinates(cx, cy, 0d);
            circle.SetRadius(radius);
            return AddShape(circle, 1);
        }

        /// <summary>
        /// An ArcShape2 with a center point, both radii and a zero rotation angle; it also reaches
        /// AddShape as a single-point shape.
        /// </summary>
        private PathNode CreateEllipse(double cx, double cy, double rx, double ry)
        {
            ArcShape2 ellipse = new ArcShape2(StringDecoder.DecodeString(1390533207), style, true);
            ellipse.AddCoordinates(cx, cy, 0d);
            ellipse.RadiusX = rx;
            ellipse.RadiusY = ry;
            ellipse.SetAngle(0d);
            return AddShape(ellipse, 1);
        }

        /// <summary>
        /// Copies all points into one PathShape; an empty list yields a shape that is recorded but
        /// not attached.
        /// </summary>
        private PathNode CreatePolyline(List<Point3D> points)
        {
            PathShape polyline = new PathShape(StringDecoder.DecodeString4(978986909), style, true);
            polyline.GetPointSet().AddRange(points);
            return AddShape(polyline, points.Count);
        }

        /// <summary>
        /// Converts an elliptical arc given by its endpoints into cubic Bezier segments appended to
        /// a spline. It finds the ellipse center and the start and sweep angles, splits the sweep
        /// into segments, and lets NextArcSegment emit three points per segment through the shared
        /// arc fields. The arc starts at the first point of the passed shape, which BuildPath sets
        /// to the pen.
        /// </summary>
        private PathNode AppendArc(PathNode shape, double rx, double ry, double rotation, int largeArc, int sweep, double endX, double endY)
        {
            PathNode curve = shape;
            // A non-spline shape is copied into a new Bezier SplineCurve so that control points
            // can be appended; the passed shape is not changed.
            if (!(curve is SplineCurve))
            {
                curve = new SplineCurve(StringDecoder.DecryptString2(920046895), style, true);
                curve.GetPointSet().AddRange(shape.GetPointSet());
                ((SplineCurve)curve).SplineKind = PririTra.SplineType.Bezier;
            }

            Point3D start = curve.GetPointSet()[0];
            double startX = start.X;
            double startY = start.Y;
            // Coincident endpoints draw nothing: the spline is returned without new points and
            // without going through AddShape.
            if (startX == endX && startY == endY)
                return curve;

            // A zero radius degenerates to a straight SweepShape from start to end, which is
            // returned in place of the spline.
            if (rx == 0d || ry == 0d)
                return CreateLine(startX, startY, endX, endY);

            // π/180, converting the rotation from degrees to radians.
            double degrees = 0.017453292519943295;
            radiusX = Math.Abs(rx);
            radiusY = Math.Abs(ry);
            sinRotation = Math.Sin(rotation * degrees);
            cosRotation = Math.Cos(rotation * degrees);

            // Rotates half the start-minus-end difference into the ellipse's axis frame; (x1, y1)
            // is the start point relative to the chord midpoint.
            double x1 = cosRotation * (startX - endX) / 2d + sinRotation * (startY - endY) / 2d;
            double y1 = -sinRotation * (startX - endX) / 2d + cosRotation * (startY - endY) / 2d;
            // The radicand equals rx²·ry²·(1 − x1²/rx² − y1²/ry²), so it is negative exactly when
            // the radii are too small to span the chord.
            double radicand = radiusX * radiusX * radiusY * radiusY - radiusX * radiusX * y1 * y1 - radiusY * radiusY * x1 * x1;

            double factor;
            if (radicand < 0d)
            {
                // Radii that are too small are scaled by the square root of x1²/rx² + y1²/ry²,
                // which puts the center on the chord midpoint (factor 0). For rx = ry = 1 from (0,
                // 0) to (4, 0): x1 = −2, y1 = 0, radicand = −3 and scale = √4 = 2, so the radii
                // become 2 and the center is (2, 0).
                double scale = Math.Sqrt(1d - radicand / (radiusX * radiusX * radiusY * radiusY));
                radiusX *= scale;
                radiusY *= scale;
                factor = 0d;
            }
            else
            {
                // The flags choose between the two possible centers: equal large-arc and sweep
                // flags take the negative root, and different flags take the positive one.
                double sign = largeArc == sweep ? -1d : 1d;
                factor = sign * Math.Sqrt(radicand / (radiusX * radiusX * y1 * y1 + radiusY * radiusY * x1 * x1));
            }

            double centerPrimeX = factor * radiusX * y1 / radiusY;
            double centerPrimeY = -factor * radiusY * x1 / radiusX;
            // The frame-space center is rotated back and shifted by the chord midpoint to give
            // centerX and centerY.
            centerX = cosRotation * centerPrimeX - sinRotation * centerPrimeY + (startX + endX) / 2d;
            centerY = sinRotation * centerPrimeX + cosRotation * centerPrimeY + (startY + endY) / 2d;

            // arcAngle is the start angle measured from the ellipse's x axis on the unit circle;
            // sweepAngle runs from the start vector to the end vector.
            arcAngle = AngleBetween(1d, 0d, (x1 - centerPrimeX) / radiusX, (y1 - centerPrimeY) / radiusY);
            double sweepAngle = AngleBetween((x1 - centerPrimeX) / radiusX, (y1 - centerPrimeY) / radiusY,
                (-x1 - centerPrimeX) / radiusX, (-y1 - centerPrimeY) / radiusY);

            // A zero sweep flag forces a negative sweep and a nonzero flag a positive one, by
            // removing or adding one full turn of 2π.
            if (sweep == 0 && sweepAngle > 0d)
                sweepAngle -= 6.283185307179586;
            else if (sweep != 0 && sweepAngle < 0d)
                sweepAngle += 6.283185307179586;

            // The segment count comes from the sweep measured in quarter turns (π/2) through
            // ShapeBody.ComputeAngle, and each segment spans sweepAngle divided by that count.
            arcSegmentCount = (int)ShapeBody.ComputeAngle(CurveGeometry.AbsoluteValue(sweepAngle / 1.5707963267948966), 821, 853);
            arcAngleStep = sweepAngle / arcSegmentCount;
            // Handle length per unit radius for one segment, 8/3·sin²(step/4)/sin(step/2), which
            // equals 4/3·tan(step/4). For a quarter-turn step: sin(π/8)² ≈ 0.14645, times 8/3 ≈
            // 0.39052, divided by sin(π/4) ≈ 0.70711 gives about 0.55228.
            arcHandleFactor = 2.6666666666666665 * Math.Sin(arcAngleStep / 4d) * Math.Sin(arcAngleStep / 4d) / Math.Sin(arcAngleStep / 2d);

            // Iteration starts from the actual start point at index 0; these fields must be set
            // before the first NextArcSegment call.
            arcX = startX;
            arcY = startY;
            arcSegmentIndex = 0;
            double control1X = 0d;
            double control1Y = 0d;
            double control2X = 0d;
            double control2Y = 0d;
            double segmentEndX = 0d;
            double segmentEndY = 0d;
            int pointTotal = 1;

            // Each pass appends control 1, control 2 and the segment end, so the spline gains
            // three points per segment after its start point.
            while (NextArcSegment(ref control1X, ref control1Y, ref control2X, ref control2Y, ref segmentEndX, ref segmentEndY))
            {
                curve.AddCoordinates(control1X, control1Y, 0d);
                curve.AddCoordinates(control2X, control2Y, 0d);
                curve.AddCoordinates(segmentEndX, segmentEndY, 0d);
            }

            // The exact end point is appended once more after the last computed segment end, then
            // the spline is registered through AddShape.
            curve.AddCoordinates(endX, endY, 0d);
            AddShape(curve, pointTotal - 1);
            return curve;
        }

        /// <summary>
        /// Difference between the two vectors' ArcTan2Degrees angles, made non-negative by using 2π
        /// minus the gap when the end angle is smaller: start 3 and end 1 give 2π − 2 ≈ 4.2832.
        /// </summary>
        private double AngleBetween(double ux, double uy, double vx, double vy)
        {
            double start = CurveGeometry.ArcTan2Degrees(uy, ux);
            double end = CurveGeometry.ArcTan2Degrees(vy, vx);
            if (end >= start)
                return end - start;
            return 6.283185307179586 - (start - end);
        }

        /// <summary>
        /// Iterates over the arc fields set by AppendArc. It returns false once arcSegmentIndex
        /// reaches arcSegmentCount; otherwise it writes the next segment's two controls and end
        /// through the ref parameters, then advances arcAngle, arcX, arcY and the index.
        /// </summary>
        private bool NextArcSegment(ref double control1X, ref double control1Y, ref double control2X, ref double control2Y, ref double endX, ref double endY)
        {
            if (arcSegmentIndex == arcSegmentCount)
                return false;

            double cosStart = Math.Cos(arcAngle);
            double sinStart = Math.Sin(arcAngle);
            double nextAngle = arcAngle + arcAngleStep;
            double cosEnd = Math.Cos(nextAngle);
            double sinEnd = Math.Sin(nextAngle);

            // Segment end: the ellipse point at nextAngle, scaled by the radii, rotated by the
            // x-axis rotation and moved to the center.
            endX = cosRotation * radiusX * cosEnd - sinRotation * radiusY * sinEnd + centerX;
            endY = sinRotation * radiusX * cosEnd + cosRotation * radiusY * sinEnd + centerY;
            // Control 1 steps from the previous end along the ellipse's tangent at the start
            // angle, scaled by arcHandleFactor. Control 2 steps back from the new end along the
            // tangent at the end angle, so each segment leaves and meets the ellipse tangentially.
            control1X = arcX + arcHandleFactor * (-cosRotation * radiusX * sinStart - sinRotation * radiusY * cosStart);
            control1Y = arcY + arcHandleFactor * (-sinRotation * radiusX * sinStart + cosRotation * radiusY * cosStart);
            control2X = endX + arcHandleFactor * (cosRotation * radiusX * sinEnd + sinRotation * radiusY * cosEnd);
            control2Y = endY + arcHandleFactor * (sinRotation * radiusX * sinEnd - cosRotation * radiusY * cosEnd);

            arcAngle = nextAngle;
            arcX = endX;
            arcY = endY;
            arcSegmentIndex++;
            return true;
        }

        /// <summary>
        /// Scans point text character by character: digits, '.' and '-' build up the x or y text, a
        /// comma switches to y, and a space after some y text emits a point and resets both. For
        /// '0,0 10,5', the space after the first pair emits one point and the add after the loop
        /// emits the second.
        /// </summary>
        private List<Point3D> ParsePointList(string text)
        {
            string xText = StringDecoder.DecodeString3(1596659218);
            string yText = StringDecoder.DecodeString4(978986909);
            bool readingY = false;
            List<Point3D> points = new List<Point3D>();

            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                // Any other character, such as a second comma or an exponent letter, is ignored,
                // so x and y must be separated by a comma; '10 5' runs both numbers together into
                // the x text.
                if ((ch >= '0' && ch <= '9') || ch == '.' || ch == '-')
                {
                    if (readingY)
                        yText = yText + ch;
                    else
                        xText = xText + ch;
                }
                else if (ch == ',')
                {
                    readingY = true;
                }
                else if (ch == ' ' && readingY && yText != StringDecoder.DecryptString2(920046895))
                {
                    points.Add(new Point3D(ValueConverter.ToDouble(xText, 0d), ValueConverter.ToDouble(yText, 0d), 0d));
                    readingY = false;
                    xText = StringDecoder.DecryptString(428062858);
                    yText = StringDecoder.DecryptString2(920046895);
                }
            }

            // The final point is added unconditionally, so text ending with a space after a pair
            // produces one extra point from the reset texts.
            points.Add(new Point3D(ValueConverter.ToDouble(xText, 0d), ValueConverter.ToDouble(yText, 0d), 0d));
            return points;
        }

        internal static bool RectangleContains(ref System.Drawing.Rectangle rectangle, int x, int y, int key1, int key2)
        {
            // Rectangle.Contains counts the left and top edges as inside and the right and bottom
            // edges as outside: with X 0 and Width 10, x = 10 returns false.
            return rectangle.Contains(x, y);
        }

        internal static object ExecuteScript(TORVITRO.Script.Script script, string code, int key1, int key2)
        {
            // Returns whatever Script.Execute produces for the code text; any exception it throws
            // reaches the caller unchanged.
            return script.Execute(code);
        }

        internal static object CallScript(TORVITRO.Script.Script script, string name, int key1, int key2)
        {
            // Returns whatever Script.Call produces for the name; any exception it throws reaches
            // the caller unchanged.
            return script.Call(name);
        }

        internal static void InvalidateElement(UIElement element, int key1, int key2)
        {
            // InvalidateArrange only marks the element's arrange pass as invalid; WPF runs the
            // arrangement on a later layout pass, not during this call.
            element.InvalidateArrange();
        }
    }
}
