/*
 * Imports an SVG-style XML drawing into the layout as line, circle, ellipse, polyline and Bézier
 * spline shapes. Import reads the file text and walks its nodes with an XmlTextReader, handing
 * each recognised element name to a Read method. That method gathers the element's attributes,
 * builds shapes through the Add helpers or ParsePathData, and applies any transform list in place.
 * Every built shape passes through Register, which renders it into the layout's active group,
 * colours it from the shared currentColor and appends it to the shapes list. Once parsing ends,
 * Import mirrors every collected shape in Y and commits it inside an
 * AppPaths.BeginUpdate/EndUpdate bracket. The arc fields are scratch state that AddArc sets up and
 * NextArcSegment advances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml;

namespace Geometry
{
	public class SvgReader
	{
		/// <summary>
		/// Characters ParseLength counts as part of a number, also used to test whether a path
		/// token starts with a number. 'e' and 'E' are left out so ParseLength can accept an
		/// exponent letter only when a number character follows it.
		/// </summary>
		private static readonly object[] NumberChars = new object[] { '-', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

		/// <summary>
		/// Characters ReadSvgRoot accepts after the first character of a size value. The set holds
		/// '.', digits and exponent letters but no '-', so a sign is only taken as the first
		/// character.
		/// </summary>
		private static readonly object[] ExponentChars = new object[] { 'e', 'E', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.' };

		/// <summary>
		/// TokenizePath's number alphabet, the union of the two sets above. Any character outside
		/// it that follows a number is taken as a path command letter.
		/// </summary>
		private static readonly object[] PathNumberChars = new object[] { 'e', 'E', '-', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

		/// <summary>
		/// Node types the dispatch loops in Import and ReadGroup never hand to a Read method.
		/// </summary>
		private static readonly object[] SkippedNodeTypes = new object[] { XmlNodeType.EndEntity, XmlNodeType.EndElement, XmlNodeType.Whitespace, XmlNodeType.XmlDeclaration };

		private ItemCollection2 items;

		/// <summary>
		/// Every shape passed to Register, in registration order. Import mirrors and commits
		/// exactly this list, so transforms applied in place after registration are already
		/// included when the flip happens.
		/// </summary>
		private List<Shape2> shapes;

		private GeometryManager geometryManager;

		/// <summary>
		/// Supplies the active group that Register renders each shape into.
		/// </summary>
		private LayoutState layout;

		/// <summary>
		/// Holds the whole file text and then, when the marker is found, only the cut slice.
		/// Whatever it holds is what the XmlTextReader parses.
		/// </summary>
		private string header;

		/// <summary>
		/// Written by SetUnit from the unit suffix that ReadSvgRoot finds on the root's size
		/// attributes.
		/// </summary>
		private double unitScale;

		/// <summary>
		/// Colour given to each shape in Register. Group and element colour attributes overwrite it
		/// and nothing resets it between elements, so an element without a colour attribute takes
		/// the last colour seen.
		/// </summary>
		private Color currentColor;

		/// <summary>
		/// Set by ReadSvgRoot from a four-part or two-part attribute value. Any other part count
		/// leaves the constructor's empty rect.
		/// </summary>
		private Rect viewBox;

		/// <summary>
		/// Number of cubic segments the current arc is split into. All arc fields are valid only
		/// while one AddArc call runs its NextArcSegment loop.
		/// </summary>
		private int arcSegmentCount;

		/// <summary>
		/// Segments already emitted. NextArcSegment returns false once this reaches
		/// arcSegmentCount.
		/// </summary>
		private int arcSegmentIndex;

		/// <summary>
		/// Parametric angle where the next segment starts, measured on the unit circle before
		/// scaling by the radii and rotating.
		/// </summary>
		private double arcAngle;

		/// <summary>
		/// Signed angle per segment. It is negative when the sweep flag is 0, so segments then run
		/// clockwise in parameter space.
		/// </summary>
		private double arcAngleStep;

		/// <summary>
		/// Scale applied to each endpoint's tangent vector to place the two control points of a
		/// segment.
		/// </summary>
		private double arcControlFactor;

		/// <summary>
		/// Sine of the arc's axis rotation. It is paired with arcCos to rotate between the ellipse
		/// frame and drawing coordinates.
		/// </summary>
		private double arcSin;

		private double arcCos;

		/// <summary>
		/// End of the previous segment and start of the next one. AddArc seeds it with the arc's
		/// start point.
		/// </summary>
		private double arcLastX;

		private double arcLastY;

		/// <summary>
		/// Radii after taking absolute values. They are enlarged when they are too small to span
		/// the two endpoints.
		/// </summary>
		private double arcRadiusX;

		private double arcRadiusY;

		/// <summary>
		/// Ellipse centre in drawing coordinates, before the final Y flip in Import.
		/// </summary>
		private double arcCenterX;

		private double arcCenterY;

		/// <summary>
		/// Read from a preference in the constructor. GetUnitFactor only compares it with
		/// Millimeter.
		/// </summary>
		private TORVITRO.GraphicsUnit unit;

		/// <summary>
		/// Last shape with at least one point that Register has processed.
		/// </summary>
		private Shape2 lastShape;

		private Rect bounds;

		/// <summary>
		/// Smallest Y of any point in shapes returned by ReadGroup. Each Import resets it to
		/// double.MaxValue so one import does not inherit another's minimum.
		/// </summary>
		private double minY;

		/// <summary>
		/// Captures the layout and geometry manager, starts with a default colour from
		/// TerrainRenderer.PickNamedColor, reads the unit preference, and begins with unitScale 1,
		/// an empty view box and no shapes.
		/// </summary>
		public SvgReader(LayoutState layout, GeometryManager geometryManager)
		{
			this.items = layout.GetGroups();
			this.geometryManager = geometryManager;
			this.layout = layout;
			this.currentColor = TerrainRenderer.PickNamedColor(502, 420);
			// The stored preference integer is cast straight to TORVITRO.GraphicsUnit. The 1 is
			// the fallback handed to GetPreference.
			this.unit = (TORVITRO.GraphicsUnit)FontFactory.Api.GetPreference(StringDecoder.DecryptString(65596939), 1);
			this.unitScale = 1d;
			this.viewBox = PointCloudReader.CreateEmptyRect(581, 536);
			this.shapes = new List<Shape2>();
		}

		/// <summary>
		/// Silently does nothing when the file does not exist. Otherwise it parses the text into
		/// shapes and then flips and commits all of them. Shapes are collected through Register's
		/// side effect rather than the Read methods' return values, which this top-level loop
		/// discards.
		/// </summary>
		public void Import(string path)
		{
			if (!ScriptEditorWindow.FileExists(path, 479, 496))
			{
				return;
			}
			// Per-import reset of the running minimum and the bounds rect.
			this.minY = double.MaxValue;
			this.bounds = PointCloudReader.CreateEmptyRect(424, 501);
			// Paired with AppPaths.EndUpdate after the flip and commit loop.
			AppPaths.BeginUpdate(false);
			this.header = SplashWindow.ReadFileText(path, 396, 419);
			// When the marker text occurs after position 0, the parsed text is cut to start at the
			// marker and end at the first '>' after it. The length end - start + 1 keeps that '>'.
			// A match at index 0 or no match leaves the full text.
			int start = DirectoryHelper.IndexOfText(this.header, StringDecoder.DecodeString5(1122166286), 456, 432);
			if (start > 0)
			{
				int end = this.header.IndexOf('>', start);
				this.header = PathOutline.SliceText(this.header, start, end - start + 1, 423, 401);
			}
			StringReader stringReader = null;
			XmlTextReader xmlTextReader = null;
			try
			{
				stringReader = new StringReader(this.header);
				xmlTextReader = new XmlTextReader(stringReader);
				// Document type declarations are ignored, and null is passed as the resolver, so
				// the reader is not asked to fetch external resources.
				xmlTextReader.DtdProcessing = DtdProcessing.Ignore;
				ErrorReporter.SetXmlResolver(xmlTextReader, null, 242, 254);
				// WhitespaceHandling.None keeps whitespace-only text out of the node stream, so
				// the loop sees only elements and other significant nodes.
				NamedValue.SetWhitespaceHandling(xmlTextReader, WhitespaceHandling.None, 969, 916);
				while (SectionModel.ReadNext(xmlTextReader, 74, 116))
				{
					// A node is dispatched only when its type is not in SkippedNodeTypes and it
					// has a non-empty name. Unrecognised names fall through every branch and are
					// ignored.
					if (!Normalizer.IsAnyOf(ReaderState.GetNodeType(xmlTextReader, 484, 452), SkippedNodeTypes)
						&& Normalizer.HasValue(ControlFocusHelper.GetName(xmlTextReader, 86, 71))
						&& ReaderState.GetNodeType(xmlTextReader, 984, 1016) != XmlNodeType.EndElement)
					{
						string name = ControlFocusHelper.GetName(xmlTextReader, 843, 858);
						if (name != null)
						{
							if (name == StringDecoder.DecryptString(65597004))
							{
								this.ReadSvgRoot(xmlTextReader);
							}
							else if (name == StringDecoder.ResolveString2(2082974027))
							{
								this.ReadGroup(xmlTextReader);
							}
							else if (name == StringDecoder.ResolveString(1296867223))
							{
								this.ReadPath(xmlTextReader);
							}
							else if (name == StringDecoder.DecodeString(1266591659))
							{
								this.ReadRect(xmlTextReader);
							}
							else if (name == StringDecoder.Decode(1825513786))
							{
								this.ReadCircle(xmlTextReader);
							}
							else if (name == StringDecoder.DecryptString(65597005))
							{
								this.ReadEllipse(xmlTextReader);
							}
							else if (name == StringDecoder.ResolveString2(2082974026))
							{
								this.ReadLine(xmlTextReader);
							}
							else if (name == StringDecoder.ResolveString(1296867222))
							{
								this.ReadPolyline(xmlTextReader);
							}
							else if (name == StringDecoder.DecodeString(1266591658))
							{
								this.ReadPolygon(xmlTextReader);
							}
						}
					}
					BoundsMath.Poll();
				}
			}
			catch (XmlException ex)
			{
				Normalizer.WriteLine(ex.ToString());
			}
			finally
			{
				if (xmlTextReader != null)
				{
					xmlTextReader.Close();
				}
			}
			// Scaling Y by -1 reverses the vertical axis: a point (3, 4) becomes (3, -4) while X
			// and Z stay the same.
			Matrix3D flip = Matrix3D.Identity;
			flip.Scale(new Vector3D(1d, -1d, 1d));
			foreach (Shape2 shape in this.shapes)
			{
				// The flip comes after all element and group transforms, because those were
				// applied in place while parsing. Each shape is committed right after it is
				// flipped.
				shape.ApplyTransform(flip);
				shape.Commit();
			}
			AppPaths.EndUpdate(false);
		}

		/// <summary>
		/// Stores the factor for the root's unit suffix. The other Read methods still scale lengths
		/// through ParseLength and GetUnitFactor.
		/// </summary>
		private void SetUnit(string unitName)
		{
			this.unitScale = this.GetUnitFactor(unitName);
		}

		/// <summary>
		/// Maps a unit name to a multiplier whose value depends on whether `unit` is Millimeter.
		/// Null and unrecognised names give 1. In millimetre mode the four names give 25.4/72,
		/// twelve times that, 10 and 1. In any other mode they give 72, 864 (twelve times 72),
		/// about 2.54 and about 25.4.
		/// </summary>
		private double GetUnitFactor(string unitName)
		{
			if (unitName == null)
			{
				return 1d;
			}
			if (unitName == StringDecoder.ResolveString3(1195819743))
			{
				if (this.unit == TORVITRO.GraphicsUnit.Millimeter)
				{
					return 0.3527777777777778;
				}
				return 72d;
			}
			if (unitName == StringDecoder.DecodeString4(877434243))
			{
				if (this.unit == TORVITRO.GraphicsUnit.Millimeter)
				{
					return 4.233333333333333;
				}
				return 864d;
			}
			if (unitName == StringDecoder.DecodeString3(1419167511))
			{
				if (this.unit == TORVITRO.GraphicsUnit.Millimeter)
				{
					return 10d;
				}
				return 2.5399999618530273;
			}
			if (unitName == StringDecoder.DecodeString2(673209823))
			{
				if (this.unit == TORVITRO.GraphicsUnit.Millimeter)
				{
					return 1d;
				}
				return 25.399999618530273;
			}
			return 1d;
		}

		/// <summary>
		/// Splits the text into a numeric part and a unit suffix by scanning every character. It
		/// parses the number and scales it by GetUnitFactor for the suffix. Characters are sorted
		/// one by one rather than as one leading run, so digits appearing after letters still join
		/// the number.
		/// </summary>
		private double ParseLength(string text)
		{
			string number = StringDecoder.ResolveString3(1195819591);
			string unitName = StringDecoder.DecodeString2(673209530);
			for (int i = 0; i < text.Length; i++)
			{
				if (Normalizer.IsAnyOf(CircularArc.CharAt(text, i, 118, 71), NumberChars))
				{
					char digit = CircularArc.CharAt(text, i, 928, 913);
					number = CuboidModel.Concat(number, digit.ToString(), 719, 676);
				}
				else if (i < RouteConnector2.GetTextLength(text, 1023, 946) - 1
					&& (CircularArc.CharAt(text, i, 524, 573) == 'e' || CircularArc.CharAt(text, i, 834, 883) == 'E')
					&& Normalizer.IsAnyOf(CircularArc.CharAt(text, i + 1, 623, 606), NumberChars))
				{
					char exponent = CircularArc.CharAt(text, i, 885, 836);
					number = CuboidModel.Concat(number, exponent.ToString(), 959, 980);
				}
				else
				{
					char unitChar = CircularArc.CharAt(text, i, 143, 190);
					unitName = string.Concat(unitName, unitChar.ToString());
				}
			}
			// A number that fails to parse falls back to 0, which stays 0 after any unit scaling.
			double value = ValueConverter2.ParseDouble(number, 0d);
			// Scaling is skipped only when the collected unit name equals the marker string. An
			// unrecognised name still passes through GetUnitFactor, which returns 1 for it.
			if (unitName != StringDecoder.ResolveString(1296867048))
			{
				value *= this.GetUnitFactor(unitName);
			}
			return value;
		}

		/// <summary>
		/// Walks the root element's attributes. Two of them are scanned for a trailing unit suffix
		/// that becomes the reader's unit, and a third sets the view box.
		/// </summary>
		private void ReadSvgRoot(XmlTextReader reader)
		{
			while (reader.MoveToNextAttribute())
			{
				// The index restarts at 0 for every attribute, so each value is scanned from its
				// first character.
				int index = 0;
				string name = ControlFocusHelper.GetName(reader, 398, 415);
				if (name == null)
				{
					continue;
				}
				if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString3(1419167510), 486, 461))
				{
					string number = StringDecoder.DecryptString(65597238);
					// The first character is always taken, even a '-' or a letter. Later
					// characters are taken only while they are in ExponentChars; for "210mm" the
					// scan stops at the first 'm'.
					do
					{
						char c = CircularArc.CharAt(GridRenderer.ReadXmlValue(reader, 875, 816), index++, 776, 825);
						number = CuboidModel.Concat(number, c.ToString(), 149, 254);
					}
					while (index < RouteConnector2.GetTextLength(GridRenderer.ReadXmlValue(reader, 1018, 929), 288, 365)
						&& Normalizer.IsAnyOf(CircularArc.CharAt(GridRenderer.ReadXmlValue(reader, 756, 687), index, 682, 667), ExponentChars));
					// When characters remain after the collected prefix, the text from the
					// prefix's length onward is passed to SetUnit as the unit name.
					if (RouteConnector2.GetTextLength(number, 157, 208) < RouteConnector2.GetTextLength(GridRenderer.ReadXmlValue(reader, 205, 150), 402, 479))
					{
						this.SetUnit(StringExtensions.Skip(GridRenderer.ReadXmlValue(reader, 339, 264), RouteConnector2.GetTextLength(number, 304, 381)));
					}
				}
				else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString5(1122166281), 808, 771))
				{
					string number = StringDecoder.DecryptString(65597238);
					do
					{
						char c = CircularArc.CharAt(GridRenderer.ReadXmlValue(reader, 2, 89), index++, 829, 780);
						number = CuboidModel.Concat(number, c.ToString(), 704, 683);
					}
					while (index < RouteConnector2.GetTextLength(GridRenderer.ReadXmlValue(reader, 915, 968), 310, 379)
						&& Normalizer.IsAnyOf(CircularArc.CharAt(GridRenderer.ReadXmlValue(reader, 495, 436), index, 365, 348), ExponentChars));
					if (RouteConnector2.GetTextLength(number, 585, 516) < reader.Value.Length)
					{
						this.SetUnit(StringExtensions.Skip(reader.Value, number.Length));
					}
				}
				else if (MeshBuilder.StringEquals(name, StringDecoder.DecryptString(65597002), 693, 670))
				{
					// Values are split on the separator. Four parts give x, y, width and height.
					// Two parts give width and height at origin 0,0. Each part goes through
					// ParseLength, so unit suffixes scale them.
					string[] parts = StringExtensions.SplitOn(reader.Value, StringDecoder.DecodeString5(1122166634));
					if (parts.Length == 4)
					{
						this.viewBox = new Rect(this.ParseLength(parts[0]), this.ParseLength(parts[1]), this.ParseLength(parts[2]), this.ParseLength(parts[3]));
					}
					else if (parts.Length == 2)
					{
						this.viewBox = new Rect(0d, 0d, this.ParseLength(parts[0]), this.ParseLength(parts[1]));
					}
				}
			}
		}

		/// <summary>
		/// Reads a group's colour and transform attributes, then its child elements, recursing into
		/// nested groups. It returns every shape built below the group with the group's transform
		/// applied, and lowers minY to the smallest Y among them.
		/// </summary>
		private List<Shape2> ReadGroup(XmlTextReader reader)
		{
			NaNHelper transforms = null;
			while (SectionModel.ReadNext(reader, 1011, 972))
			{
				// The name is normalised first. When it contains the marker, only the text after
				// the marker's first occurrence is compared.
				string name = Encoder.Normalize(ControlFocusHelper.GetName(reader, 731, 714), 922, 966);
				if (ConfigCheck.Contains(name, StringDecoder.ResolveString(1296867004), 828, 836))
				{
					name = StringExtensions.AfterFirst(name, StringDecoder.DecodeString4(877434108));
				}
				if (name == null)
				{
					continue;
				}
				// Either of two attribute names sets the shared colour. The colour then also
				// applies to sibling and later elements until something overwrites it.
				if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString(1266591657), 423, 396)
					|| MeshBuilder.StringEquals(name, StringDecoder.DecryptString(65597003), 746, 705))
				{
					this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 21, 78));
				}
				else if (MeshBuilder.StringEquals(name, StringDecoder.ResolveString(1296867221), 724, 767))
				{
					transforms = this.ParseTransform(GridRenderer.ReadXmlValue(reader, 413, 454));
				}
			}
			List<Shape2> list = new List<Shape2>();
			// Children are read until the first EndElement node. Each nested group consumes its
			// own end tag in its recursive call, so the EndElement seen here closes this group.
			while (SectionModel.ReadNext(reader, 192, 254))
			{
				if (ReaderState.GetNodeType(reader, 725, 757) == XmlNodeType.EndElement)
				{
					break;
				}
				if (!Normalizer.IsAnyOf(ReaderState.GetNodeType(reader, 780, 812), SkippedNodeTypes)
					&& Normalizer.HasValue(ControlFocusHelper.GetName(reader, 389, 404))
					&& ReaderState.GetNodeType(reader, 752, 720) != XmlNodeType.EndElement)
				{
					BoundsMath.Poll();
					string element = ControlFocusHelper.GetName(reader, 893, 876);
					if (element != null)
					{
						if (element == StringDecoder.DecodeString2(673209822))
						{
							list.AddRange(this.ReadGroup(reader));
						}
						else if (element == StringDecoder.DecodeString5(1122166282))
						{
							list.AddRange(this.ReadPath(reader));
						}
						else if (element == StringDecoder.ResolveString3(1195819839))
						{
							list.AddRange(this.ReadRect(reader));
						}
						else if (element == StringDecoder.DecodeString4(877434242))
						{
							list.AddRange(this.ReadCircle(reader));
						}
						else if (element == StringDecoder.DecodeString3(1419167505))
						{
							list.AddRange(this.ReadEllipse(reader));
						}
						else if (element == StringDecoder.DecodeString2(673209817))
						{
							list.AddRange(this.ReadLine(reader));
						}
						else if (element == StringDecoder.DecodeString5(1122166283))
						{
							list.AddRange(this.ReadPolyline(reader));
						}
						else if (element == StringDecoder.ResolveString3(1195819838))
						{
							list.AddRange(this.ReadPolygon(reader));
						}
					}
				}
				BoundsMath.Poll();
			}
			// Children have already applied their own transforms inside their Read methods, so the
			// group's list acts after them. This gives nested transforms outer-after-inner order.
			if (transforms != null)
			{
				this.ApplyTransforms(transforms, list);
			}
			// Runs after the transforms, so minY reflects transformed coordinates but not yet the
			// Y flip in Import.
			foreach (Shape2 shape in list)
			{
				foreach (Point3D point in shape.Points2())
				{
					if (point.Y < this.minY)
					{
						this.minY = point.Y;
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Splits a transform attribute into an ordered list of name/argument pairs. Each name is
		/// the trimmed text before the opening marker. Its arguments are the trimmed text up to the
		/// closing marker, with one marker string replaced by another. Parsing repeats on the
		/// remainder until nothing is left.
		/// </summary>
		private NaNHelper ParseTransform(string text)
		{
			NaNHelper transforms = new NaNHelper();
			text = PririTra.Script.CadScriptInterface.TrimText(text, 335, 266);
			while (text.Length > 0)
			{
				string name = PririTra.Script.CadScriptInterface.TrimText(StringExtensions.BeforeFirst(text, StringDecoder.ResolveString3(1195819549)), 91, 30);
				text = StringExtensions.AfterSeparator(text, StringDecoder.ResolveString2(2082974025));
				string arguments = TextFormatter.Replace(PririTra.Script.CadScriptInterface.TrimText(StringExtensions.BeforeFirst(text, StringDecoder.ResolveString3(1195819969)), 696, 765), StringDecoder.DecryptString(65597236), StringDecoder.ResolveString3(1195819684), 87, 63);
				transforms.Add(name, arguments);
				text = StringExtensions.AfterSeparator(text, StringDecoder.ResolveString3(1195819969)).Trim();
			}
			return transforms;
		}

		private void ApplyTransforms(NaNHelper transforms, List<Shape2> list)
		{
			foreach (Shape2 shape in list)
			{
				this.ApplyTransforms(transforms, shape);
			}
		}

		/// <summary>
		/// Applies a parsed transform list to one shape's points in place. The list is walked from
		/// last entry to first, so the rightmost transform in the attribute acts on the points
		/// first. Each entry builds its own matrix; the x, y and angle values carry nothing from
		/// one entry to the next.
		/// </summary>
		private void ApplyTransforms(NaNHelper transforms, Shape2 shape)
		{
			double x = 0d;
			double y = 0d;
			double angle = 0d;
			Matrix3D matrix = ArcShape3.GetIdentityMatrix(416, 451);
			for (int i = transforms.Count - 1; i >= 0; i--)
			{
				string arguments = (string)transforms.GetValues()[i];
				string name = (string)transforms.GetKeys()[i];
				if (name != null)
				{
					if (MeshBuilder.StringEquals(name, StringDecoder.ResolveString3(1195819968), 985, 1010))
					{
						// The six-value form maps each point directly without a matrix: x' = a·x +
						// c·y + e and y' = b·x + d·y + f, with Z set to 0. For example, values 1 0
						// 0 1 5 7 move (2, 3) to (7, 10). At least six values are required.
						string[] values = StringExtensions.SplitOn(arguments, StringDecoder.DecodeString3(1419167493));
						for (int j = 0; j < shape.Points2().Count; j++)
						{
							Point3D point = shape.Points2()[j];
							double newX = CoordinateReader.ReadX(ref point, 817, 854) * this.ParseLength(values[0]) + MainWindow.ReadPointY(ref point, 181, 155) * this.ParseLength(values[2]) + this.ParseLength(values[4]);
							double newY = CoordinateReader.ReadX(ref point, 43, 76) * this.ParseLength(values[1]) + MainWindow.ReadPointY(ref point, 857, 887) * this.ParseLength(values[3]) + this.ParseLength(values[5]);
							shape.Points2()[j] = new Point3D(newX, newY, 0d);
						}
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString3(1419167504), 722, 761))
					{
						// With two values the first is the X offset and the second the Y offset. A
						// single value moves only in X, with Y offset 0.
						if (ConfigCheck.Contains(arguments, StringDecoder.DecodeString(1266591279), 926, 998))
						{
							x = this.ParseLength(StringExtensions.BeforeFirst(arguments, StringDecoder.DecodeString2(673209816)));
							y = this.ParseLength(StringExtensions.AfterFirst(arguments, StringDecoder.DecryptString(65597234)));
						}
						else
						{
							x = this.ParseLength(arguments);
							y = 0d;
						}
						matrix = Matrix3D.Identity;
						matrix.OffsetX = x;
						matrix.OffsetY = y;
						shape.ApplyTransform(matrix);
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString(1266591656), 317, 278))
					{
						// With one value the scale is uniform, because y is set equal to x. With
						// two values, x goes to SetMatrixElement and y goes to M22.
						if (ConfigCheck.Contains(arguments, StringDecoder.DecodeString2(673209816), 120, 0))
						{
							x = this.ParseLength(StringExtensions.BeforeFirst(arguments, StringDecoder.DecodeString(1266591279)));
							y = this.ParseLength(StringExtensions.AfterFirst(arguments, StringDecoder.ResolveString3(1195819684)));
						}
						else
						{
							x = this.ParseLength(arguments);
							y = x;
						}
						matrix = ArcShape3.GetIdentityMatrix(223, 188);
						GalleryWindow.SetMatrixElement(ref matrix, x, 985, 1010);
						matrix.M22 = y;
						matrix.M33 = 1d;
						shape.ApplyTransform(matrix);
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString5(1122166292), 684, 647))
					{
						// The angle goes through ParseLength, so a unit suffix would scale it, and
						// then through Normalizer.ToRadians. M12 receives minus the sine and M22
						// the cosine, and the other two rotation entries are set through
						// SetMatrixElement.
						angle = this.ParseLength(arguments);
						matrix = ArcShape3.GetIdentityMatrix(271, 364);
						GalleryWindow.SetMatrixElement(ref matrix, ScriptPlotter.CosOrSqrt(Normalizer.ToRadians(angle), 587, 551), 734, 757);
						matrix.M12 = (double)(-CurveMath.Sine(Normalizer.ToRadians(angle)));
						GalleryWindow.SetMatrixElement(ref matrix, PririTra.Script.Layer.SineOf(Normalizer.ToRadians(angle), 479, 476), 218, 247);
						matrix.M22 = Math.Cos(Normalizer.ToRadians(angle));
						matrix.M33 = 1d;
						shape.ApplyTransform(matrix);
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecryptString(65597000), 219, 240))
					{
						// A shear: tan(angle) goes into M12 and the diagonal stays 1. With
						// Matrix3D's row-vector convention this adds x·tan(angle) to Y. The next
						// branch puts the tangent in M21 instead, which shears X by Y.
						angle = this.ParseLength(arguments);
						matrix = Matrix3D.Identity;
						matrix.M11 = 1d;
						matrix.M12 = Math.Tan(Normalizer.ToRadians(angle));
						matrix.M22 = 1d;
						matrix.M33 = 1d;
						shape.ApplyTransform(matrix);
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString4(877434241), 832, 875))
					{
						angle = this.ParseLength(arguments);
						matrix = Matrix3D.Identity;
						matrix.M11 = 1d;
						matrix.M21 = Math.Tan(Normalizer.ToRadians(angle));
						matrix.M22 = 1d;
						matrix.M33 = 1d;
						shape.ApplyTransform(matrix);
					}
				}
				BoundsMath.Poll();
			}
		}

		/// <summary>
		/// Collects a path element's data, transform and colour attributes, turns the data into
		/// shapes with ParsePathData, and then applies the transform list to those
		/// already-registered shapes in place.
		/// </summary>
		private List<Shape2> ReadPath(XmlTextReader reader)
		{
			NaNHelper transforms = null;
			string data = StringDecoder.DecodeString5(1122166639);
			List<Shape2> list = new List<Shape2>();
			while (SectionModel.ReadNext(reader, 168, 151))
			{
				string name = ControlFocusHelper.GetName(reader, 700, 685);
				if (name != null)
				{
					if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString2(673209491), 582, 621))
					{
						data = GridRenderer.ReadXmlValue(reader, 580, 543);
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.ResolveString(1296867221), 938, 897))
					{
						transforms = this.ParseTransform(GridRenderer.ReadXmlValue(reader, 218, 129));
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString4(877434240), 273, 314))
					{
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecryptString(65597003), 959, 916))
					{
						this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 823, 876));
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString5(1122166293), 511, 468))
					{
						this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 278, 333));
					}
				}
				BoundsMath.Poll();
			}
			// A colour with all four channels at zero is replaced by black before any shape of
			// this path is registered.
			if (this.currentColor.A == 0 && this.currentColor.R == 0 && this.currentColor.B == 0 && this.currentColor.G == 0)
			{
				this.currentColor = Colors.Black;
			}
			list.AddRange(this.ParsePathData(data));
			if (transforms != null)
			{
				this.ApplyTransforms(transforms, list);
			}
			return list;
		}

		/// <summary>
		/// Splits path data into tokens: single command letters and number strings. The data is
		/// first normalised by three string replacements and trimmed. Its first character is always
		/// emitted as a command, so the data must not be empty.
		/// </summary>
		private List<string> TokenizePath(string data)
		{
			string rest = PririTra.Script.CadScriptInterface.TrimText(
				TextFormatter.Replace(
					TextFormatter.Replace(
						TextFormatter.Replace(data, StringDecoder.DecodeString5(1122166294), StringDecoder.Decode(1825513527), 770, 874),
						StringDecoder.Decode(1825513639), StringDecoder.DecodeString5(1122166634), 199, 175),
					StringDecoder.DecodeString5(1122166295), StringDecoder.Decode(1825513527), 510, 406),
				762, 703);
			List<string> tokens = new List<string>();
			char first = CircularArc.CharAt(rest, 0, 526, 575);
			tokens.Add(first.ToString());
			rest = StringExtensions.StripFirst(rest);
			do
			{
				string number = StringDecoder.DecodeString3(1419167300);
				int index = 0;
				// Collects a run of number characters. A '-' after at least one collected
				// character starts a new number unless it follows an exponent letter, so "10-5"
				// yields "10" and "-5" while "1e-5" stays whole.
				while (index < RouteConnector2.GetTextLength(rest, 844, 769) && Normalizer.IsAnyOf(CircularArc.CharAt(rest, index, 108, 93), PathNumberChars))
				{
					if (CircularArc.CharAt(rest, index, 916, 933) == '-'
						&& !MeshBuilder.StringEquals(number, StringDecoder.DecodeString3(1419167300), 657, 698)
						&& CircularArc.CharAt(number, RouteConnector2.GetTextLength(number, 659, 734) - 1, 166, 151) != 'e'
						&& CircularArc.CharAt(number, RouteConnector2.GetTextLength(number, 790, 859) - 1, 940, 925) != 'E')
					{
						break;
					}
					number = BrushFactory.Append(number, CircularArc.CharAt(rest, index++, 227, 210), 232, 180);
				}
				if (RouteConnector2.GetTextLength(PririTra.Script.CadScriptInterface.TrimText(number, 376, 317), 147, 222) > 0)
				{
					tokens.Add(PririTra.Script.CadScriptInterface.TrimText(number, 505, 444));
				}
				// When no characters remain past the number just read, the token list is complete.
				if (RouteConnector2.GetTextLength(rest, 503, 442) <= RouteConnector2.GetTextLength(number, 641, 716))
				{
					return tokens;
				}
				rest = PririTra.Script.CadScriptInterface.TrimText(StringExtensions.Skip(rest, RouteConnector2.GetTextLength(number, 102, 43)), 304, 373);
				// After skipping the number and trimming, a leading character outside
				// PathNumberChars is a command letter and becomes its own token.
				if (RouteConnector2.GetTextLength(rest, 558, 611) > 0 && !Normalizer.IsAnyOf(CircularArc.CharAt(rest, 0, 881, 832), PathNumberChars))
				{
					char command = rest[0];
					tokens.Add(command.ToString());
					rest = StringExtensions.StripFirst(rest);
				}
			}
			while (rest.Length > 0);
			return tokens;
		}

		/// <summary>
		/// Runs the path tokens through a state machine that keeps the current point, the start of
		/// the current subpath (for closing), the shape being built, and the kind of curve in
		/// progress. Command cases consume their letter and usually the first coordinate pair.
		/// Later pairs reach the default case, which finishes cubic segments at four points and
		/// quadratic ones at three. Finished pieces are registered and collected into the result.
		/// </summary>
		private List<Shape2> ParsePathData(string data)
		{
			List<string> tokens = this.TokenizePath(data);
			double closeX = 0d;
			double closeY = 0d;
			double currentX = 0d;
			double currentY = 0d;
			double x = 0d;
			double y = 0d;
			Shape2 shape = null;
			// Always one more than the number of points added to the current shape, so 2 means
			// only the start point is stored.
			int pointCount = 1;
			// Whether bare coordinate pairs in the default case are absolute or must be offset by
			// the current point.
			bool absolute = true;
			bool cubic = false;
			bool quadratic = false;
			// Control point kept from the last completed curve, used by the smooth commands to
			// reflect.
			Point3D lastControl = default(Point3D);
			List<Shape2> result = new List<Shape2>();
			int index = 0;
			while (index < tokens.Count)
			{
				bool close = false;
				char command = CircularArc.CharAt(tokens[index], 0, 693, 644);
				switch (command)
				{
				case ' ':
					break;
				// Starts a new polyline at the absolute point and records it as the point a later
				// close command returns to. The previous shape is replaced, not registered, here.
				case 'M':
					index++;
					currentX = this.ParseLength(tokens[index]);
					currentY = this.ParseLength(tokens[index + 1]);
					closeX = currentX;
					closeY = currentY;
					shape = new PolylineShape(StringDecoder.DecodeString5(1122166639), this.geometryManager, true);
					shape.AddCoordinate(currentX, currentY, 0d);
					pointCount = 2;
					absolute = true;
					cubic = false;
					quadratic = false;
					break;
				case 'm':
					index++;
					currentX = this.ParseLength(tokens[index]) + currentX;
					currentY = this.ParseLength(tokens[index + 1]) + currentY;
					closeX = currentX;
					closeY = currentY;
					shape = new PolylineShape(StringDecoder.DecryptString(65597238), this.geometryManager, true);
					shape.AddCoordinate(closeX, closeY, 0d);
					pointCount = 2;
					absolute = false;
					cubic = false;
					quadratic = false;
					break;
				// When the current shape already has more than one point, it is registered and a
				// fresh polyline is started at the current point. The arc then begins at that
				// shape's first point.
				case 'A':
					index++;
					if (pointCount > 1)
					{
						if (!result.Contains(shape))
						{
							result.Add(this.Register(shape, pointCount - 1));
						}
						pointCount = 1;
						shape = new PolylineShape(StringDecoder.DecodeString3(1419167300), this.geometryManager, true);
						shape.AddCoordinate(currentX, currentY, 0d);
						pointCount++;
					}
					// The seven arguments are the two radii, axis rotation, large-arc flag, sweep
					// flag, and end X and Y. The flags are cast to int after ParseLength.
					result.Add(this.AddArc(shape, this.ParseLength(tokens[index]), this.ParseLength(tokens[index + 1]), this.ParseLength(tokens[index + 2]), (int)this.ParseLength(tokens[index + 3]), (int)this.ParseLength(tokens[index + 4]), this.ParseLength(tokens[index + 5]), this.ParseLength(tokens[index + 6])));
					currentX = this.ParseLength(tokens[index + 5]);
					currentY = this.ParseLength(tokens[index + 6]);
					// A fresh polyline starts at the arc's end point, so the following commands
					// continue from there.
					shape = new PolylineShape(StringDecoder.DecodeString4(877434034), this.geometryManager, true);
					shape.AddCoordinate(currentX, currentY, 0d);
					pointCount = 2;
					absolute = true;
					cubic = false;
					quadratic = false;
					// Together with the index++ above and the += 2 after the switch, this moves
					// index from the letter to just past its seven arguments.
					index += 5;
					break;
				case 'a':
					index++;
					if (pointCount > 1)
					{
						if (!result.Contains(shape))
						{
							result.Add(this.Register(shape, pointCount - 1));
						}
						shape = new PolylineShape(StringDecoder.DecryptString(65597238), this.geometryManager, true);
						shape.AddCoordinate(currentX, currentY, 0d);
						pointCount++;
					}
					// Same as the absolute arc, but the end point is offset by the current point
					// before both AddArc and the new start point use it.
					result.Add(this.AddArc(shape, this.ParseLength(tokens[index]), this.ParseLength(tokens[index + 1]), this.ParseLength(tokens[index + 2]), (int)this.ParseLength(tokens[index + 3]), (int)this.ParseLength(tokens[index + 4]), currentX + this.ParseLength(tokens[index + 5]), currentY + this.ParseLength(tokens[index + 6])));
					x = currentX + this.ParseLength(tokens[index + 5]);
					y = currentY + this.ParseLength(tokens[index + 6]);
					shape = new PolylineShape(StringDecoder.DecryptString(65597238), this.geometryManager, true);
					shape.AddCoordinate(x, y, 0d);
					pointCount = 2;
					currentX = x;
					currentY = y;
					absolute = true;
					cubic = false;
					quadratic = false;
					index += 5;
					break;
				// Only the first control point is read here. The second control point and the end
				// point, or the quadratic end point, arrive as bare pairs in the default case,
				// which completes the segment.
				case 'C':
				case 'Q':
					index++;
					// A shape with two or more points already is registered, and the curve
					// restarts as a new spline at the current point.
					if (pointCount > 2)
					{
						if (!result.Contains(shape))
						{
							result.Add(this.Register(shape, pointCount - 1));
						}
						shape = new SplineCurve(StringDecoder.DecodeString2(673209530), this.geometryManager, true);
						shape.AddCoordinate(currentX, currentY, 0d);
						pointCount = 2;
					}
					// A polyline holding only the start point is converted into a Bézier spline
					// with copies of its points, so the curve keeps the same start.
					if (shape is PolylineShape)
					{
						SplineCurve spline = new SplineCurve(StringDecoder.ResolveString2(2082973737), this.geometryManager, true);
						spline.SetSplineKind(PririTra.SplineType.Bezier);
						spline.Points2().AddRange(shape.Points2().ClonePoints());
						shape = spline;
					}
					x = this.ParseLength(tokens[index]);
					y = this.ParseLength(tokens[index + 1]);
					shape.AddCoordinate(x, y, 0d);
					pointCount++;
					currentX = x;
					currentY = y;
					absolute = true;
					cubic = command == 'C';
					quadratic = command == 'Q';
					break;
				case 'S':
				case 'T':
				{
					index++;
					// The clone keeps the shape as it was before this command. Its third point is
					// the reflection reference when the previous segment was cubic.
					Shape2 previous = (Shape2)shape.Clone();
					if (pointCount > 1)
					{
						shape = new SplineCurve(StringDecoder.ResolveString(1296867048), this.geometryManager, true);
						shape.AddCoordinate(currentX, currentY, 0d);
						pointCount = 2;
					}
					Point3D control;
					if (cubic || quadratic)
					{
						Point3D current = new Point3D(currentX, currentY, 0d);
						// For a cubic the reference is point 2 of the shape as it was before this
						// command, or the control point saved when the last cubic was registered.
						// For a quadratic it is the control point saved when the last quadratic
						// was converted.
						Point3D reference = cubic ? (previous.Points2().Count > 2 ? previous.Points2()[2] : lastControl) : lastControl;
						// Adding the negated distance along the direction from the current point
						// to the reference places the control point on the far side of the current
						// point. For current (10, 0) and reference (7, 0) this gives (13, 0).
						control = PointMath.MoveAlong(current, PointMath.Direction(current, reference), -PointMath.Distance(current, reference));
					}
					else
					{
						// With no preceding curve, the first control point coincides with the
						// current point.
						control = new Point3D(currentX, currentY, 0d);
					}
					shape.AddCoordinate(CoordinateReader.ReadX(ref control, 487, 384), MainWindow.ReadPointY(ref control, 638, 592), 0d);
					pointCount++;
					// For a cubic these coordinates are the second control point and the default
					// case supplies the end point. For a quadratic they are the end point.
					x = this.ParseLength(tokens[index]);
					y = this.ParseLength(tokens[index + 1]);
					shape.AddCoordinate(x, y, 0d);
					pointCount++;
					absolute = true;
					cubic = command == 'S';
					quadratic = command == 'T';
					break;
				}
				// Non-polyline shapes are converted into polylines carrying copies of their points
				// before the absolute point is appended.
				case 'L':
					index++;
					if (!(shape is PolylineShape))
					{
						PolylineShape polyline = new PolylineShape(StringDecoder.Decode(1825513560), this.geometryManager, true);
						polyline.Points2().AddRange(shape.Points2().ClonePoints());
						shape = polyline;
					}
					x = this.ParseLength(tokens[index]);
					y = this.ParseLength(tokens[index + 1]);
					shape.AddCoordinate(x, y, 0d);
					pointCount++;
					currentX = x;
					currentY = y;
					absolute = true;
					cubic = false;
					quadratic = false;
					break;
				case 'H':
				case 'V':
					index++;
					if (!(shape is PolylineShape))
					{
						PolylineShape polyline = new PolylineShape(StringDecoder.ResolveString2(2082973737), this.geometryManager, true);
						polyline.Points2().AddRange(shape.Points2().ClonePoints());
						shape = polyline;
					}
					// Only one coordinate is read. The other axis keeps the current point's value.
					if (command != 'H')
					{
						x = currentX;
						y = this.ParseLength(tokens[index]);
					}
					else
					{
						x = this.ParseLength(tokens[index]);
						y = currentY;
					}
					shape.AddCoordinate(x, y, 0d);
					pointCount++;
					currentX = x;
					currentY = y;
					absolute = false;
					cubic = false;
					quadratic = false;
					// Undoes the earlier increment, so the += 2 after the switch steps past the
					// letter and its single argument only.
					index--;
					break;
				// Relative form of the curve start: the control point is offset by the current
				// point. The current point itself is not moved here, so the remaining pairs in the
				// default case are offset from the segment's start as well.
				case 'c':
				case 'q':
					index++;
					if (pointCount > 2)
					{
						if (!result.Contains(shape))
						{
							result.Add(this.Register(shape, 0));
						}
						shape = new SplineCurve(StringDecoder.DecodeString2(673209530), this.geometryManager, true);
						shape.AddCoordinate(currentX, currentY, 0d);
						pointCount = 2;
					}
					if (!(shape is SplineCurve))
					{
						SplineCurve spline = new SplineCurve(StringDecoder.ResolveString2(2082973737), this.geometryManager, true);
						spline.SetSplineKind(PririTra.SplineType.Bezier);
						spline.Points2().AddRange(shape.Points2().ClonePoints());
						shape = spline;
					}
					x = this.ParseLength(tokens[index]) + currentX;
					y = this.ParseLength(tokens[index + 1]) + currentY;
					shape.AddCoordinate(x, y, 0d);
					pointCount++;
					absolute = false;
					cubic = command == 'c';
					quadratic = command == 'q';
					break;
				// Relative smooth curve. A shape with more than one point is turned into a spline,
				// or stays one, and the current point is appended before the reflected control.
				case 's':
				case 't':
				{
					index++;
					Shape2 previous = (Shape2)shape.Clone();
					if (pointCount > 1)
					{
						if (!(shape is SplineCurve))
						{
							SplineCurve spline = new SplineCurve(StringDecoder.DecodeString3(1419167300), this.geometryManager, true);
							spline.SetSplineKind(PririTra.SplineType.Bezier);
							spline.Points2().AddRange(shape.Points2().ClonePoints());
							shape = spline;
						}
						shape.AddCoordinate(currentX, currentY, 0d);
						pointCount = 2;
					}
					Point3D control;
					if (cubic || quadratic)
					{
						Point3D current = new Point3D(currentX, currentY, 0d);
						Point3D reference = cubic ? (previous.Points2().Count > 2 ? previous.Points2()[2] : lastControl) : lastControl;
						control = PointMath.MoveAlong(current, PointMath.Direction(current, reference), -PointMath.Distance(current, reference));
					}
					else
					{
						control = new Point3D(currentX, currentY, 0d);
					}
					shape.AddCoordinate(CoordinateReader.ReadX(ref control, 103, 0), MainWindow.ReadPointY(ref control, 866, 844), 0d);
					pointCount++;
					// The explicit pair is offset from the current point, which is the end of the
					// previous segment.
					x = this.ParseLength(tokens[index]) + currentX;
					y = this.ParseLength(tokens[index + 1]) + currentY;
					shape.AddCoordinate(x, y, 0d);
					pointCount++;
					absolute = false;
					cubic = command == 's';
					quadratic = command == 't';
					break;
				}
				case 'l':
					index++;
					if (!(shape is PolylineShape))
					{
						PolylineShape polyline = new PolylineShape(StringDecoder.DecryptString(65597238), this.geometryManager, true);
						polyline.Points2().AddRange(shape.Points2().ClonePoints());
						shape = polyline;
					}
					x = this.ParseLength(tokens[index]) + currentX;
					y = this.ParseLength(tokens[index + 1]) + currentY;
					shape.AddCoordinate(x, y, 0d);
					pointCount++;
					currentX = x;
					currentY = y;
					absolute = false;
					cubic = false;
					quadratic = false;
					break;
				case 'h':
				case 'v':
					index++;
					if (!(shape is PolylineShape))
					{
						PolylineShape polyline = new PolylineShape(StringDecoder.Decode(1825513560), this.geometryManager, true);
						polyline.Points2().AddRange(shape.Points2().ClonePoints());
						shape = polyline;
					}
					// Only one offset is read. The other axis offset is 0 before both are added to
					// the current point.
					if (command != 'h')
					{
						x = 0d;
						y = this.ParseLength(tokens[index]);
					}
					else
					{
						x = this.ParseLength(tokens[index]);
						y = 0d;
					}
					x += currentX;
					y += currentY;
					shape.AddCoordinate(x, y, 0d);
					pointCount++;
					currentX = x;
					currentY = y;
					absolute = false;
					cubic = false;
					quadratic = false;
					index--;
					break;
				// Only flags the close; the shared block after the switch appends the subpath
				// start and registers the shape.
				case 'Z':
				case 'z':
					index++;
					close = true;
					break;
				// Bare coordinate pairs after a command. They are offset by the current point in
				// relative mode, and each completes a curve or extends a line.
				default:
					x = this.ParseLength(tokens[index]);
					y = this.ParseLength(tokens[index + 1]);
					if (!absolute)
					{
						x += currentX;
						y += currentY;
					}
					shape.AddCoordinate(x, y, 0d);
					pointCount++;
					// Bare pairs after something other than a polyline or spline turn the shape
					// into a polyline.
					if (!(shape is PolylineShape) && !(shape is SplineCurve))
					{
						PolylineShape polyline = new PolylineShape(StringDecoder.Decode(1825513560), this.geometryManager, true);
						polyline.Points2().AddRange(shape.Points2().ClonePoints());
						shape = polyline;
					}
					// Four points (start, two controls, end) complete one cubic. The second
					// control is kept for reflection, the shape is registered, and the end becomes
					// the current point.
					if (cubic && pointCount == 5)
					{
						currentX = x;
						currentY = y;
						lastControl = PointMath.Copy(shape.Points2()[2]);
						shape = this.Register(shape, pointCount - 1);
						if (shape != null)
						{
							result.Add(shape);
						}
						// When the token after this pair does not start with either marker string,
						// a new curve opens at the end point. It stays a spline when another
						// number follows and becomes a polyline otherwise.
						if (index + 2 < tokens.Count
							&& !EventRaiser.StartsWithText(tokens[index + 2], StringDecoder.DecryptString(65597001), 54, 82)
							&& !EventRaiser.StartsWithText(tokens[index + 2], StringDecoder.ResolveString3(1195819600), 215, 179))
						{
							shape = new SplineCurve(StringDecoder.DecryptString(65597238), this.geometryManager, true);
							shape.AddCoordinate(currentX, currentY, 0d);
							if (index < tokens.Count - 2 && Normalizer.IsAnyOf(CircularArc.CharAt(tokens[index + 2], 0, 777, 824), NumberChars))
							{
								if (!(shape is SplineCurve))
								{
									SplineCurve spline = new SplineCurve(StringDecoder.DecodeString4(877434034), this.geometryManager, true);
									spline.Points2().AddRange(shape.Points2().ClonePoints());
									shape = spline;
								}
							}
							else if (!(shape is PolylineShape))
							{
								PolylineShape polyline = new PolylineShape(StringDecoder.ResolveString3(1195819591), this.geometryManager, true);
								polyline.Points2().AddRange(shape.Points2().ClonePoints());
								shape = polyline;
							}
							pointCount = 2;
						}
					}
					else if (quadratic && pointCount == 4)
					{
						currentX = x;
						currentY = y;
						lastControl = PointMath.Copy(shape.Points2()[1]);
						this.ConvertQuadratic(shape);
						shape = this.Register(shape, pointCount - 1);
						if (shape != null)
						{
							result.Add(shape);
						}
						if (index + 2 < tokens.Count
							&& !EventRaiser.StartsWithText(tokens[index + 2], StringDecoder.DecodeString5(1122166288), 461, 425)
							&& !EventRaiser.StartsWithText(tokens[index + 2], StringDecoder.Decode(1825513483), 1011, 919))
						{
							// The new shape holds only the current point, and the increment below
							// brings pointCount back to 2.
							pointCount = 1;
							shape = new PolylineShape(StringDecoder.DecodeString(1266591437), this.geometryManager, true);
							shape.AddCoordinate(currentX, currentY, 0d);
							if (index < tokens.Count - 2 && Normalizer.IsAnyOf(CircularArc.CharAt(tokens[index + 2], 0, 768, 817), NumberChars))
							{
								if (!(shape is SplineCurve))
								{
									SplineCurve spline = new SplineCurve(StringDecoder.DecodeString5(1122166639), this.geometryManager, true);
									spline.Points2().AddRange(shape.Points2().ClonePoints());
									shape = spline;
								}
							}
							else if (!(shape is PolylineShape))
							{
								PolylineShape polyline = new PolylineShape(StringDecoder.DecodeString2(673209530), this.geometryManager, true);
								polyline.Points2().AddRange(shape.Points2().ClonePoints());
								shape = polyline;
							}
							pointCount++;
						}
					}
					else if (!cubic && !quadratic)
					{
						currentX = x;
						currentY = y;
					}
					break;
				}
				// Closing appends the subpath start and makes it the current point. The shape is
				// then registered with all its points and cleared, and the index is stepped back
				// so the loop resumes right after the close letter.
				if (close && pointCount > 1)
				{
					shape.AddCoordinate(closeX, closeY, 0d);
					currentX = closeX;
					currentY = closeY;
					result.Add(this.Register(shape, pointCount));
					shape = null;
					pointCount = 1;
					index -= 2;
				}
				index += 2;
			}
			// Leftover geometry with at least two points is registered at the end, converting a
			// pending quadratic first. The Contains check stops a shape already in the result from
			// being added twice.
			if (shape != null && pointCount > 2)
			{
				if (quadratic && shape is SplineCurve)
				{
					this.ConvertQuadratic(shape);
				}
				if (!result.Contains(shape))
				{
					result.Add(this.Register(shape, pointCount - 1));
				}
			}
			return result;
		}

		/// <summary>
		/// Rewrites a three-point quadratic as the equivalent cubic in place. The first control is
		/// start + 2/3·(control − start), the second is control + 1/3·(end − control), and the end
		/// moves to index 3. For start (0,0), control (3,3) and end (6,0) this gives (2,2), (4,2)
		/// and (6,0).
		/// </summary>
		private void ConvertQuadratic(Shape2 shape)
		{
			Point3D start = shape.Points2()[0];
			Point3D control = shape.Points2()[1];
			Point3D end = shape.Points2()[2];
			shape.Points2()[1] = new Point3D(CoordinateReader.ReadX(ref start, 695, 720) + 2d * (CoordinateReader.ReadX(ref control, 507, 412) - CoordinateReader.ReadX(ref start, 36, 67)) / 3d, MainWindow.ReadPointY(ref start, 846, 864) + 2d * (MainWindow.ReadPointY(ref control, 64, 110) - MainWindow.ReadPointY(ref start, 901, 939)) / 3d, 0d);
			shape.Points2()[2] = new Point3D(CoordinateReader.ReadX(ref control, 946, 981) + 1d * (CoordinateReader.ReadX(ref end, 772, 867) - CoordinateReader.ReadX(ref control, 507, 412)) / 3d, control.Y + 1d * (end.Y - control.Y) / 3d, 0d);
			// A fourth point, when present, is overwritten instead of appended, so the cubic never
			// has more than four points from this step.
			if (shape.Points2().Count > 3)
			{
				shape.Points2()[3] = end;
			}
			else
			{
				shape.Points2().Add(end);
			}
		}

		/// <summary>
		/// Reads a rect element's position, size, corner-radius, transform and colour attributes.
		/// It builds four separate lines only for a rect without a corner-radius attribute. The
		/// corner-radius values are parsed but their results are not kept.
		/// </summary>
		private List<Shape2> ReadRect(XmlTextReader reader)
		{
			NaNHelper transforms = null;
			double x = 0d;
			double y = 0d;
			double width = 0d;
			double height = 0d;
			bool rounded = false;
			while (SectionModel.ReadNext(reader, 660, 683))
			{
				string name = ControlFocusHelper.GetName(reader, 19, 2);
				if (name != null)
				{
					if (name == StringDecoder.DecodeString4(877434247))
					{
						x = this.ParseLength(GridRenderer.ReadXmlValue(reader, 267, 336));
					}
					else if (name == StringDecoder.DecodeString3(1419167357))
					{
						y = this.ParseLength(GridRenderer.ReadXmlValue(reader, 995, 952));
					}
					else if (name == StringDecoder.DecodeString2(673209497))
					{
						width = this.ParseLength(GridRenderer.ReadXmlValue(reader, 398, 469));
					}
					else if (name == StringDecoder.DecodeString5(1122166281))
					{
						height = this.ParseLength(GridRenderer.ReadXmlValue(reader, 715, 656));
					}
					else if (name == StringDecoder.ResolveString3(1195819971))
					{
						rounded = true;
						this.ParseLength(GridRenderer.ReadXmlValue(reader, 926, 965));
					}
					else if (name == StringDecoder.DecodeString4(877434246))
					{
						this.ParseLength(GridRenderer.ReadXmlValue(reader, 21, 78));
					}
					else if (name == StringDecoder.DecodeString3(1419167507))
					{
						transforms = this.ParseTransform(GridRenderer.ReadXmlValue(reader, 265, 338));
					}
					else if (name == StringDecoder.DecodeString2(673209819))
					{
						this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 719, 660));
					}
					else if (name == StringDecoder.DecodeString5(1122166293))
					{
						this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 892, 807));
					}
				}
				BoundsMath.Poll();
			}
			if (ActionPanel.ColorsEqual(this.currentColor, ValueChangedEventArgs.MapColor(222, 188), 358, 311))
			{
				this.currentColor = TerrainRenderer.PickNamedColor(369, 291);
			}
			List<Shape2> list = new List<Shape2>();
			if (!rounded)
			{
				// Edges run top, right, bottom, left. With x 0, y 0, width 10 and height 5 the
				// corners visited are (0,0), (10,0), (10,5), (0,5) and back to (0,0).
				list.Add(this.AddLine(x, y, x + width, y));
				list.Add(this.AddLine(x + width, y, x + width, y + height));
				list.Add(this.AddLine(x + width, y + height, x, y + height));
				list.Add(this.AddLine(x, y + height, x, y));
			}
			if (transforms != null)
			{
				this.ApplyTransforms(transforms, list);
			}
			return list;
		}

		/// <summary>
		/// Reads centre, radius, transform and colour by stepping through the element's attributes.
		/// It builds a single circle shape and replaces a transparent colour with black.
		/// </summary>
		private List<Shape2> ReadCircle(XmlTextReader reader)
		{
			NaNHelper transforms = null;
			double centerX = 0d;
			double centerY = 0d;
			double radius = 0d;
			while (reader.MoveToNextAttribute())
			{
				string name = ControlFocusHelper.GetName(reader, 563, 546);
				if (name != null)
				{
					if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString3(1419167506), 169, 130))
					{
						centerX = this.ParseLength(GridRenderer.ReadXmlValue(reader, 162, 249));
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString5(1122166289), 539, 560))
					{
						centerY = this.ParseLength(GridRenderer.ReadXmlValue(reader, 806, 893));
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString4(877433986), 719, 740))
					{
						radius = this.ParseLength(GridRenderer.ReadXmlValue(reader, 620, 567));
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString2(673209818), 817, 794))
					{
						transforms = this.ParseTransform(GridRenderer.ReadXmlValue(reader, 75, 16));
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.ResolveString3(1195819970), 111, 68))
					{
						this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 437, 494));
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString3(1419167533), 575, 532))
					{
						this.currentColor = DelegateRemover.ParseColor(reader.Value);
					}
				}
				BoundsMath.Poll();
			}
			if (this.currentColor == Colors.Transparent)
			{
				this.currentColor = Colors.Black;
			}
			List<Shape2> list = new List<Shape2>();
			list.Add(this.AddCircle(centerX, centerY, radius));
			if (transforms != null)
			{
				this.ApplyTransforms(transforms, list);
			}
			return list;
		}

		/// <summary>
		/// Reads both endpoints, transform and colour. Missing coordinates stay 0, and a single
		/// line is built between the two endpoints.
		/// </summary>
		private List<Shape2> ReadLine(XmlTextReader reader)
		{
			NaNHelper transforms = null;
			double x1 = 0d;
			double y1 = 0d;
			double x2 = 0d;
			double y2 = 0d;
			while (SectionModel.ReadNext(reader, 862, 865))
			{
				string name = ControlFocusHelper.GetName(reader, 892, 877);
				if (name != null)
				{
					if (name == StringDecoder.ResolveString3(1195819973))
					{
						x1 = this.ParseLength(GridRenderer.ReadXmlValue(reader, 110, 53));
					}
					else if (name == StringDecoder.DecodeString4(877434245))
					{
						y1 = this.ParseLength(GridRenderer.ReadXmlValue(reader, 682, 753));
					}
					else if (name == StringDecoder.DecodeString3(1419167532))
					{
						x2 = this.ParseLength(GridRenderer.ReadXmlValue(reader, 438, 493));
					}
					else if (name == StringDecoder.DecodeString2(673209813))
					{
						y2 = this.ParseLength(GridRenderer.ReadXmlValue(reader, 764, 679));
					}
					else if (name == StringDecoder.DecodeString5(1122166290))
					{
						transforms = this.ParseTransform(GridRenderer.ReadXmlValue(reader, 179, 232));
					}
					else if (name == StringDecoder.ResolveString3(1195819970))
					{
						this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 556, 631));
					}
					else if (name == StringDecoder.DecodeString4(877434244))
					{
						this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 51, 104));
					}
				}
				BoundsMath.Poll();
			}
			if (this.currentColor == Colors.Transparent)
			{
				this.currentColor = Colors.Black;
			}
			List<Shape2> list = new List<Shape2>();
			list.Add(this.AddLine(x1, y1, x2, y2));
			if (transforms != null)
			{
				this.ApplyTransforms(transforms, list);
			}
			return list;
		}

		/// <summary>
		/// Reads centre, both radii, transform and colour, and builds one ellipse shape. A
		/// transparent shared colour is replaced by black first.
		/// </summary>
		private List<Shape2> ReadEllipse(XmlTextReader reader)
		{
			NaNHelper transforms = null;
			double centerX = 0d;
			double centerY = 0d;
			double radiusX = 0d;
			double radiusY = 0d;
			while (SectionModel.ReadNext(reader, 592, 623))
			{
				string name = ControlFocusHelper.GetName(reader, 426, 443);
				if (name != null)
				{
					if (name == StringDecoder.DecodeString(1266591296))
					{
						centerX = this.ParseLength(GridRenderer.ReadXmlValue(reader, 516, 607));
					}
					else if (name == StringDecoder.Decode(1825513785))
					{
						centerY = this.ParseLength(GridRenderer.ReadXmlValue(reader, 240, 171));
					}
					else if (name == StringDecoder.DecryptString(65597014))
					{
						radiusX = this.ParseLength(GridRenderer.ReadXmlValue(reader, 412, 455));
					}
					else if (name == StringDecoder.ResolveString2(2082974024))
					{
						radiusY = this.ParseLength(GridRenderer.ReadXmlValue(reader, 964, 927));
					}
					else if (name == StringDecoder.ResolveString(1296867221))
					{
						transforms = this.ParseTransform(GridRenderer.ReadXmlValue(reader, 33, 122));
					}
					else if (name == StringDecoder.DecodeString(1266591671))
					{
						this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 973, 918));
					}
					else if (name == StringDecoder.Decode(1825513784))
					{
						this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 58, 97));
					}
				}
				BoundsMath.Poll();
			}
			if (this.currentColor == Colors.Transparent)
			{
				this.currentColor = Colors.Black;
			}
			List<Shape2> list = new List<Shape2>();
			list.Add(this.AddEllipse(centerX, centerY, radiusY, radiusX));
			if (transforms != null)
			{
				this.ApplyTransforms(transforms, list);
			}
			return list;
		}

		/// <summary>
		/// Builds one open polyline from the points attribute. The value is split into pairs on one
		/// separator, and each pair into x and y around its first occurrence of another.
		/// </summary>
		private List<Shape2> ReadPolyline(XmlTextReader reader)
		{
			NaNHelper transforms = null;
			List<Point3D> points = new List<Point3D>();
			while (reader.MoveToNextAttribute())
			{
				string name = ControlFocusHelper.GetName(reader, 351, 334);
				if (name != null)
				{
					if (MeshBuilder.StringEquals(name, StringDecoder.Decode(1825513499), 546, 521))
					{
						string[] pairs = StringExtensions.SplitOn(GridRenderer.ReadXmlValue(reader, 676, 767), StringDecoder.ResolveString2(2082973810));
						foreach (string pair in pairs)
						{
							points.Add(new Point3D(this.ParseLength(StringExtensions.BeforeFirst(pair, StringDecoder.DecryptString(65597234))), this.ParseLength(StringExtensions.AfterFirst(pair, StringDecoder.DecodeString4(877433970))), 0d));
						}
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.ResolveString2(2082974031), 337, 378))
					{
						transforms = this.ParseTransform(GridRenderer.ReadXmlValue(reader, 549, 638));
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString3(1419167535), 137, 162))
					{
						this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 181, 238));
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString(1266591657), 497, 474))
					{
						this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 129, 218));
					}
				}
				BoundsMath.Poll();
			}
			if (this.currentColor == Colors.Transparent)
			{
				this.currentColor = Colors.Black;
			}
			List<Shape2> list = new List<Shape2>();
			list.Add(this.AddPolyline(points));
			if (transforms != null)
			{
				this.ApplyTransforms(transforms, list);
			}
			return list;
		}

		/// <summary>
		/// Builds one closed polyline from the points attribute, parsed by ParsePoints. The cast to
		/// PolylineShape holds because AddPolyline always creates that type.
		/// </summary>
		private List<Shape2> ReadPolygon(XmlTextReader reader)
		{
			NaNHelper transforms = null;
			List<Point3D> points = new List<Point3D>();
			while (SectionModel.ReadNext(reader, 606, 609))
			{
				string name = ControlFocusHelper.GetName(reader, 660, 645);
				if (name != null)
				{
					if (MeshBuilder.StringEquals(name, StringDecoder.ResolveString(1296866981), 955, 912))
					{
						points.AddRange(this.ParsePoints(GridRenderer.ReadXmlValue(reader, 322, 281)));
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString4(877434363), 880, 859))
					{
						transforms = this.ParseTransform(GridRenderer.ReadXmlValue(reader, 277, 334));
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecryptString(65597003), 484, 463))
					{
						this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 33, 122));
					}
					else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString5(1122166293), 374, 349))
					{
						this.currentColor = DelegateRemover.ParseColor(GridRenderer.ReadXmlValue(reader, 934, 1021));
					}
				}
				BoundsMath.Poll();
			}
			if (this.currentColor == Colors.Transparent)
			{
				this.currentColor = Colors.Black;
			}
			List<Shape2> list = new List<Shape2>();
			list.Add(this.AddPolyline(points));
			((PolylineShape)list[0]).SetClosed(true);
			if (transforms != null)
			{
				this.ApplyTransforms(transforms, list);
			}
			return list;
		}

		/// <summary>
		/// Renders a shape into the layout's active group, colours it with currentColor and records
		/// it in shapes. The input shape is returned in every branch, and the pointCount argument
		/// is not read. A shape with no points is still recorded, but is neither rendered nor
		/// coloured.
		/// </summary>
		private Shape2 Register(Shape2 shape, int pointCount)
		{
			ElementGroup group = this.layout.GetActiveGroup();
			BoundsMath.Poll();
			if (shape.Points2().Count < 4)
			{
				Logger.Mark();
			}
			if (shape.Points2().Count > 0)
			{
				if (shape.Points2().Count == 1)
				{
					// A one-point shape is rendered only for these four types. A one-point
					// polyline or spline is coloured and recorded but not rendered.
					if (shape is Connector2 || shape is RoundHandle || shape is ArcShape2 || shape is TextShape)
					{
						shape.Renderer(group);
					}
				}
				else if (shape is AngledLine)
				{
					// An AngledLine with a rotation of 0 or less is not rendered itself. A
					// Connector2 at its first point with its name and colour is rendered instead,
					// while the line is still the shape coloured, recorded and returned.
					if (shape.Rotation() > 0d)
					{
						shape.Renderer(group);
					}
					else
					{
						Connector2 connector = new Connector2(shape.Name(), this.geometryManager, true);
						connector.Color(shape.Color());
						connector.AddPoint(shape.Points2().FirstPoint());
						connector.Renderer(group);
					}
				}
				else
				{
					shape.Renderer(group);
				}
				// When the shared colour matches the group's colour, the shape is marked not ready
				// before it receives that colour.
				if (Validator.Matches(this.currentColor, group.GetColor(), 280, 263))
				{
					shape.IsReady(false);
				}
				shape.Color(this.currentColor);
				this.lastShape = shape;
			}
			this.shapes.Add(shape);
			return shape;
		}

		/// <summary>
		/// Builds a two-point AngledLine and registers it right away, so it is already rendered
		/// when the caller transforms it.
		/// </summary>
		private Shape2 AddLine(double x1, double y1, double x2, double y2)
		{
			Shape2 line = new AngledLine(StringDecoder.ResolveString2(2082973737), this.geometryManager, true);
			line.AddCoordinate(x1, y1, 0d);
			line.AddCoordinate(x2, y2, 0d);
			return this.Register(line, 2);
		}

		private Shape2 AddCircle(double centerX, double centerY, double radius)
		{
			RoundHandle circle = new RoundHandle(StringDecoder.DecodeString5(1122166639), this.geometryManager, true);
			circle.AddCoordinate(centerX, centerY, 0d);
			circle.Radius = radius;
			return this.Register(circle, 1);
		}

		/// <summary>
		/// Builds an ellipse from its centre and two sizes with opacity 0, and registers it as a
		/// one-point shape.
		/// </summary>
		private Shape2 AddEllipse(double centerX, double centerY, double sizeX, double sizeY)
		{
			ArcShape2 ellipse = new ArcShape2(StringDecoder.ResolveString(1296867048), this.geometryManager, true);
			ellipse.AddCoordinate(centerX, centerY, 0d);
			ellipse.SetSizeX(sizeX);
			ellipse.SetSizeY(sizeY);
			ellipse.Opacity(0d);
			return this.Register(ellipse, 1);
		}

		private Shape2 AddPolyline(List<Point3D> points)
		{
			PolylineShape polyline = new PolylineShape(StringDecoder.ResolveString3(1195819591), this.geometryManager, true);
			polyline.Points2().AddRange(points);
			return this.Register(polyline, points.Count);
		}

		/// <summary>
		/// Appends an elliptical arc to a spline as cubic Bézier segments and registers the spline.
		/// It follows the endpoint-to-centre conversion: undo the axis rotation, solve for the
		/// centre, then find the start angle and signed sweep. A start equal to the end returns the
		/// curve unchanged and unregistered. A zero radius gives a registered straight line
		/// instead.
		/// </summary>
		private Shape2 AddArc(Shape2 shape, double radiusX, double radiusY, double rotation, int largeArc, int sweep, double endX, double endY)
		{
			Shape2 curve = shape;
			if (!(curve is SplineCurve))
			{
				curve = new SplineCurve(StringDecoder.DecodeString(1266591437), this.geometryManager, true);
				// A non-spline input is copied into a new Bézier spline. The arc's start is always
				// the first point of the resulting curve.
				curve.Points2().AddRange(shape.Points2());
				((SplineCurve)curve).SetSplineKind(PririTra.SplineType.Bezier);
			}
			Point3D start = curve.Points2()[0];
			double startX = CoordinateReader.ReadX(ref start, 128, 231);
			Point3D startCopy = curve.Points2()[0];
			double startY = MainWindow.ReadPointY(ref startCopy, 480, 462);
			if (startX == endX && startY == endY)
			{
				return curve;
			}
			if (radiusX == 0d || radiusY == 0d)
			{
				return this.AddLine(startX, startY, endX, endY);
			}
			double toRadians = 0.017453292519943295;
			this.arcRadiusX = MeshBuilder.AbsoluteValue(radiusX, 689, 683);
			this.arcRadiusY = MeshBuilder.AbsoluteValue(radiusY, 306, 296);
			this.arcSin = PririTra.Script.Layer.SineOf(rotation * toRadians, 530, 529);
			this.arcCos = ScriptPlotter.CosOrSqrt(rotation * toRadians, 137, 229);
			// Half of start minus end, rotated into the ellipse's own axes. With rotation 0, start
			// (0,0) and end (10,0), dx is -5 and dy is 0.
			double dx = this.arcCos * (startX - endX) / 2d + this.arcSin * (startY - endY) / 2d;
			double dy = -this.arcSin * (startX - endX) / 2d + this.arcCos * (startY - endY) / 2d;
			// A negative radicand means the radii are too small to reach both endpoints. For radii
			// 5 and 5 and the example above it is 625 − 0 − 625 = 0, so the centre factor is 0.
			double radicand = this.arcRadiusX * this.arcRadiusX * this.arcRadiusY * this.arcRadiusY - this.arcRadiusX * this.arcRadiusX * dy * dy - this.arcRadiusY * this.arcRadiusY * dx * dx;
			double factor;
			if (radicand < 0d)
			{
				// The argument equals dx²/rx² + dy²/ry². Both radii are multiplied by CosOrSqrt of
				// it, and a factor of 0 puts the centre on the chord's midpoint.
				double scale = (double)ScriptPlotter.CosOrSqrt(1d - radicand / (this.arcRadiusX * this.arcRadiusX * this.arcRadiusY * this.arcRadiusY), 677, 712);
				this.arcRadiusX *= scale;
				this.arcRadiusY *= scale;
				factor = 0d;
			}
			else
			{
				// The sign picks which of the two possible centres is used. It is negative when
				// the large-arc flag equals the sweep flag.
				double sign = largeArc == sweep ? -1d : 1d;
				factor = sign * (double)ScriptPlotter.CosOrSqrt(radicand / (this.arcRadiusX * this.arcRadiusX * dy * dy + this.arcRadiusY * this.arcRadiusY * dx * dx), 299, 326);
			}
			double centerX = factor * this.arcRadiusX * dy / this.arcRadiusY;
			double centerY = -factor * this.arcRadiusY * dx / this.arcRadiusX;
			// The centre is rotated back into drawing coordinates and shifted by the chord
			// midpoint. In the example it is (5, 0).
			this.arcCenterX = this.arcCos * centerX - this.arcSin * centerY + (startX + endX) / 2d;
			this.arcCenterY = this.arcSin * centerX + this.arcCos * centerY + (startY + endY) / 2d;
			// Start angle from (1,0) to the start point's position on the unit circle. In the
			// example the start vector is (-1,0), giving π.
			this.arcAngle = this.AngleBetween(1d, 0d, (dx - centerX) / this.arcRadiusX, (dy - centerY) / this.arcRadiusY);
			// The end point lies at (−dx, −dy) in the rotated frame. AngleBetween gives a value in
			// [0, 2π), and the sweep flag then forces the sign: in the example π stays π for flag
			// 1 and becomes −π for flag 0.
			double sweepAngle = this.AngleBetween((dx - centerX) / this.arcRadiusX, (dy - centerY) / this.arcRadiusY, (-dx - centerX) / this.arcRadiusX, (-dy - centerY) / this.arcRadiusY);
			if (sweep == 0 && sweepAngle > 0d)
			{
				sweepAngle -= 6.283185307179586;
			}
			else if (sweep != 0 && sweepAngle < 0d)
			{
				sweepAngle += 6.283185307179586;
			}
			// The segment count comes from |sweep| measured in quarter turns (π/2). A half turn
			// gives 2 before ApplyMathFunction.
			this.arcSegmentCount = (int)AlternateItemSet.ApplyMathFunction(CurveMath.Absolute(sweepAngle / 1.5707963267948966), 307, 365);
			this.arcAngleStep = sweepAngle / this.arcSegmentCount;
			// 8/3·sin²(step/4)/sin(step/2) equals 4/3·tan(step/4). For a quarter-turn step this is
			// about 0.5523.
			this.arcControlFactor = 2.6666666666666665 * PririTra.Script.Layer.SineOf(this.arcAngleStep / 4d, 876, 879) * PririTra.Script.Layer.SineOf(this.arcAngleStep / 4d, 78, 77) / PririTra.Script.Layer.SineOf(this.arcAngleStep / 2d, 625, 626);
			// Resets the iterator state NextArcSegment reads, so it starts at the arc's start
			// point with no segments emitted.
			this.arcLastX = startX;
			this.arcLastY = startY;
			this.arcSegmentIndex = 0;
			double control1X = 0d;
			double control1Y = 0d;
			double control2X = 0d;
			double control2Y = 0d;
			double segmentEndX = 0d;
			double segmentEndY = 0d;
			// Each segment appends two control points and its end, so the spline grows by three
			// points per segment.
			while (this.NextArcSegment(ref control1X, ref control1Y, ref control2X, ref control2Y, ref segmentEndX, ref segmentEndY))
			{
				curve.AddCoordinate(control1X, control1Y, 0d);
				curve.AddCoordinate(control2X, control2Y, 0d);
				curve.AddCoordinate(segmentEndX, segmentEndY, 0d);
			}
			// The requested end point is appended after the generated segments.
			curve.AddCoordinate(endX, endY, 0d);
			this.Register(curve, 0);
			return curve;
		}

		/// <summary>
		/// Counter-clockwise angle from vector u to vector v, in [0, 2π). For u (1,0) and v (0,−1)
		/// the atan2 values are 0 and −π/2, so the result is 2π − π/2 = 3π/2.
		/// </summary>
		private double AngleBetween(double ux, double uy, double vx, double vy)
		{
			double first = CurveMath.Atan2(uy, ux);
			double second = CurveMath.Atan2(vy, vx);
			if (second >= first)
			{
				return second - first;
			}
			return 6.283185307179586 - (first - second);
		}

		/// <summary>
		/// Emits the next cubic segment of the arc set up by AddArc and advances the shared arc
		/// state, returning false once all segments are emitted. The end is the rotated, scaled and
		/// centred point at the next angle. The control points sit along the ellipse's tangent at
		/// each end, scaled by arcControlFactor.
		/// </summary>
		private bool NextArcSegment(ref double control1X, ref double control1Y, ref double control2X, ref double control2Y, ref double endX, ref double endY)
		{
			if (this.arcSegmentIndex == this.arcSegmentCount)
			{
				return false;
			}
			double cos1 = ScriptPlotter.CosOrSqrt(this.arcAngle, 104, 4);
			double sin1 = PririTra.Script.Layer.SineOf(this.arcAngle, 213, 214);
			double nextAngle = this.arcAngle + this.arcAngleStep;
			double cos2 = ScriptPlotter.CosOrSqrt(nextAngle, 269, 353);
			double sin2 = PririTra.Script.Layer.SineOf(nextAngle, 553, 554);
			// In the half-circle example the first segment runs from angle π to 3π/2, giving the
			// end (5·0 + 5, 5·(−1)) = (5, −5).
			endX = this.arcCos * this.arcRadiusX * cos2 - this.arcSin * this.arcRadiusY * sin2 + this.arcCenterX;
			endY = this.arcSin * this.arcRadiusX * cos2 + this.arcCos * this.arcRadiusY * sin2 + this.arcCenterY;
			// The first control is the previous end plus factor times the tangent at the start
			// angle. In the example the tangent is (0, −5), so the control is about 2.76 below
			// (0,0).
			control1X = this.arcLastX + this.arcControlFactor * (-this.arcCos * this.arcRadiusX * sin1 - this.arcSin * this.arcRadiusY * cos1);
			control1Y = this.arcLastY + this.arcControlFactor * (-this.arcSin * this.arcRadiusX * sin1 + this.arcCos * this.arcRadiusY * cos1);
			// The second control is the end minus factor times the tangent at the next angle,
			// which is why the signs are the reverse of the first control's.
			control2X = endX + this.arcControlFactor * (this.arcCos * this.arcRadiusX * sin2 + this.arcSin * this.arcRadiusY * cos2);
			control2Y = endY + this.arcControlFactor * (this.arcSin * this.arcRadiusX * sin2 - this.arcCos * this.arcRadiusY * cos2);
			this.arcAngle = nextAngle;
			this.arcLastX = endX;
			this.arcLastY = endY;
			this.arcSegmentIndex++;
			return true;
		}

		/// <summary>
		/// Parses point text character by character. Digits, '.' and '-' go to x until a comma
		/// switches to y. A space while reading y, once y differs from the marker string, emits a
		/// point and starts over. Any other character is ignored, and one final point is always
		/// appended from whatever x and y hold when the text ends.
		/// </summary>
		private List<Point3D> ParsePoints(string text)
		{
			string x = StringDecoder.DecodeString3(1419167300);
			string y = StringDecoder.ResolveString3(1195819591);
			bool readingY = false;
			List<Point3D> points = new List<Point3D>();
			for (int i = 0; i < text.Length; i++)
			{
				if (CircularArc.CharAt(text, i, 99, 82) == '0'
					|| CircularArc.CharAt(text, i, 755, 706) == '1'
					|| CircularArc.CharAt(text, i, 637, 588) == '2'
					|| CircularArc.CharAt(text, i, 6, 55) == '3'
					|| CircularArc.CharAt(text, i, 913, 928) == '4'
					|| CircularArc.CharAt(text, i, 582, 631) == '5'
					|| CircularArc.CharAt(text, i, 49, 0) == '6'
					|| CircularArc.CharAt(text, i, 919, 934) == '7'
					|| CircularArc.CharAt(text, i, 119, 70) == '8'
					|| CircularArc.CharAt(text, i, 1006, 991) == '9'
					|| CircularArc.CharAt(text, i, 965, 1012) == '.'
					|| CircularArc.CharAt(text, i, 141, 188) == '-')
				{
					if (readingY)
					{
						y = BrushFactory.Append(y, CircularArc.CharAt(text, i, 931, 914), 122, 38);
					}
					else
					{
						x = BrushFactory.Append(x, CircularArc.CharAt(text, i, 941, 924), 134, 218);
					}
				}
				else if (CircularArc.CharAt(text, i, 367, 350) == ',')
				{
					readingY = true;
				}
				else if (text[i] == ' ' && readingY && y != StringDecoder.DecodeString(1266591437))
				{
					points.Add(new Point3D(ValueConverter2.ParseDouble(x, 0d), ValueConverter2.ParseDouble(y, 0d), 0d));
					readingY = false;
					x = StringDecoder.DecryptString(65597238);
					y = StringDecoder.DecodeString(1266591437);
				}
			}
			// This final append runs even when the text produced no digits, and unparsable parts
			// fall back to 0.
			points.Add(new Point3D(ValueConverter2.ParseDouble(x, 0d), ValueConverter2.ParseDouble(y, 0d), 0d));
			return points;
		}
	}
}
