/*
 * Serializes the current page of a DrillDocument as DXF text made of group-code and value pairs.
 * Save clears four StringBuilders and the handle counter, then fills them in a fixed order: blocks
 * start, entities, header, then layer and line-type tables. The sb field selects which builder the
 * Write helpers append to, so each writer switches it before writing. Dimension shapes write into
 * both the blocks and the body builders during the entity pass. The output joins header, tables,
 * blocks, an end of section, entities, another end of section and an end-of-file marker, with one
 * counter giving each handle in a save a distinct hexadecimal value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
	/// <summary>
	/// Class used to write AutoCAD R14 DXF formated stream
	/// it is kept much simple and limited to the needs
	/// </summary>
	public class CadScriptWriter
	{
		private DrillDocument document;
		/// <summary>
		/// Target of every WriteCode, WriteText and WriteReal call; a helper that runs after the
		/// wrong switch puts its output in another section of the file.
		/// </summary>
		private StringBuilder sb;
		/// <summary>
		/// One buffer per output part, so entities and blocks can be produced before the header and
		/// tables and still be joined in file order at the end.
		/// </summary>
		private StringBuilder dxfHeaderBuilder;
		private StringBuilder dxfLayerBuilder;
		private StringBuilder dxfBlocksBuilder;
		private StringBuilder dxfBodyBuilder;

		/// <summary>
		/// Prefix put before every group code, e.g. code 10 becomes "  10".
		/// </summary>
		private string startToken;
		/// <summary>
		/// Line terminator written after every group code and every value.
		/// </summary>
		private string endToken;

		/// <summary>
		/// Last handle issued; Save resets it to 256 so the first handle of each save is 257.
		/// </summary>
		private int objectCounter;

		/// <summary>
		/// Pre-increments the shared counter and formats it as uppercase hex without padding: after
		/// the reset to 256 the first call returns "101", the next "102".
		/// </summary>
		private string Handle()
		{
			objectCounter++;
			return objectCounter.ToString("X");
		}

		/// <summary>
		/// Only stores the document; nothing is read from it or written until Save.
		/// </summary>
		public CadScriptWriter(DrillDocument document)
		{
			this.document = document;

			dxfHeaderBuilder = new StringBuilder();
			// Only an initial capacity; the builders grow past it as needed.
			dxfHeaderBuilder.Capacity = 10000;
			dxfLayerBuilder = new StringBuilder();
			dxfLayerBuilder.Capacity = 10000;
			dxfBlocksBuilder = new StringBuilder();
			dxfBlocksBuilder.Capacity = 10000;
			dxfBodyBuilder = new StringBuilder();
			dxfBodyBuilder.Capacity = 10000;

			startToken = "  ";
			endToken = "\r\n";
		}

		public void Save(string fileName)
		{
			// Paired with EndOperation on both early returns and in the finally block below.
			AppPaths.BeginOperation(false);
			dxfHeaderBuilder.Clear();
			dxfLayerBuilder.Clear();
			dxfBlocksBuilder.Clear();
			dxfBodyBuilder.Clear();
			// Restarting the counter makes handles begin again at "101" for each saved file.
			objectCounter = 256;

			// Any existing file is removed first; an access-denied or IO failure is shown to the
			// user and ends the save before anything is generated.
			try
			{
				if (File.Exists(fileName))
					File.Delete(fileName);
			}
			catch (UnauthorizedAccessException)
			{
				System.Windows.MessageBox.Show(Localizer.ResourceLookup.GetString("AccesDeniedByOperatingSystem"), Localizer.ResourceLookup.GetString("DXF2"),
					MessageBoxButton.OK, MessageBoxImage.Hand);
				AppPaths.EndOperation(false);
				return;
			}
			catch (IOException)
			{
				System.Windows.MessageBox.Show(Localizer.ResourceLookup.GetString("ErrorWritingDXF"), Localizer.ResourceLookup.GetString("ProblemInDXF"),
					MessageBoxButton.OK, MessageBoxImage.Hand);
				AppPaths.EndOperation(false);
				return;
			}

			// The blocks section must be opened before WriteEntities, because dimension shapes
			// append block definitions to the blocks builder while entities are written.
			WriteBlocksStart();
			WriteEntities();
			WriteHeader();
			WriteLayerSection();

			try
			{
				// The blocks and entities writers never close their own sections, so
				// EndSectionText is inserted after each of them here; a write failure still
				// reaches EndOperation through the finally block.
				File.WriteAllText(fileName,
					dxfHeaderBuilder.ToString() + dxfLayerBuilder.ToString()
					+ dxfBlocksBuilder.ToString() + EndSectionText()
					+ dxfBodyBuilder.ToString() + EndSectionText() + EofText(), AppPaths.GetEncoding());
			}
			finally
			{
				AppPaths.EndOperation(false);
			}
		}

		/// <summary>
		/// Writes the header section: file version, drawing extent minimum and maximum from the
		/// page's layer bounds, and two unit variables.
		/// </summary>
		private void WriteHeader()
		{
			sb = dxfHeaderBuilder;

			//start token
			WriteCode(0);
			WriteText("SECTION");

			//HEADER
			WriteCode(2);
			WriteText("HEADER");

			//ACADVER, AutoCAD file version
			//AutoCAD R14 = "AC1014"
			WriteCode(9);
			WriteText("$ACADVER");
			WriteCode(1);
			WriteText("AC1014");

			//EXTMIN
			WriteCode(9);
			WriteText("$EXTMIN");
			// The extent covers the bounds of every layer on the current page; its X and Y edges
			// are read through the helper calls below.
			Rect extent = document.GetCurrentPage().GetLayers().Bounds();
			WriteCode(10);
			WriteReal(ViewItem.ReadRectEdge(ref extent, 119, 14));
			WriteCode(20);
			WriteReal(FolderNode.ReadRectEdge(ref extent, 676, 743));
			WriteCode(30);
			// Z of both extent corners is written as 0, so the extent is flat.
			WriteReal(0);

			//EXTMAX
			WriteCode(9);
			WriteText("$EXTMAX");
			WriteCode(10);
			WriteReal(RenderBatch.GetRightEdge(ref extent, 629, 570));
			WriteCode(20);
			WriteReal(ViewItem.ReadRectEdge(ref extent, 276, 366));
			WriteCode(30);
			WriteReal(0);

			//units
			WriteCode(9);
			WriteText(StringDecoder.ResolveString(1296867300));
			WriteCode(70);
			// Both unit entries pick their value from GetIsMetric; the non-metric branch of this
			// first one writes "0".
			WriteText(document.GetIsMetric() ? StringDecoder.DecodeString5(1122166678) : "0");
			WriteCode(9);
			WriteText(StringDecoder.ResolveString2(2082973890));
			WriteCode(70);
			WriteText(document.GetIsMetric() ? StringDecoder.DecodeString2(673209415) : StringDecoder.ResolveString(1296867001));

			//last entry to element
			WriteCode(0);
			WriteText("ENDSEC");
		}

		/// <summary>
		/// Writes the tables part: a line-type table built from the layers' anchors, then a layer
		/// table, then the closing ENDSEC.
		/// </summary>
		private void WriteLayerSection()
		{
			sb = dxfLayerBuilder;

			List<Section2> lineTypes = new List<Section2>();

			foreach (ElementGroup layer in document.GetCurrentPage().GetLayers())
			{
				// Skips layers with no anchor, with an empty value list, or whose anchor is
				// already collected by Section2's equality, so layers sharing an anchor give one
				// table entry.
				if (layer.GetAnchor() == null || layer.GetAnchor().Values().Length <= 0 || lineTypes.Contains(layer.GetAnchor()))
					continue;

				lineTypes.Add(layer.GetAnchor());
			}

			WriteCode(0);
			WriteText(StringDecoder.DecodeString3(1419167402));

			//table of line types
			if (lineTypes.Count > 0)
			{
				WriteCode(0);
				WriteText(StringDecoder.DecodeString3(1419167397));
				WriteCode(2);
				WriteText(StringDecoder.DecodeString4(877433959));
				WriteCode(70);
				// Group 70 gives the entry count, which equals the number of entries written by
				// the loop below.
				WriteText(lineTypes.Count.ToString());

				foreach (Section2 lineType in lineTypes)
				{
					WriteCode(0);
					WriteText(StringDecoder.ResolveString3(1195819706));
					WriteCode(2);
					WriteText(lineType.Name());
					WriteCode(70);
					WriteText(StringDecoder.DecodeString5(1122166679));
					WriteCode(3);
					WriteText(lineType.Name());
					WriteCode(72);
					WriteText(StringDecoder.DecodeString2(673209414));
					WriteCode(73);
					WriteText(lineType.Values().Length.ToString());
					WriteCode(40);
					// Group 40 is the total pattern length, the sum of the unsigned values, e.g.
					// {5, 2} gives 7.0000.
					WriteReal(Sum(lineType.Values()));

					// Values are written with alternating signs, starting negative when IsLocked
					// is true: {5, 2} becomes 5, -2, or -5, 2 when locked.
					int sign = lineType.IsLocked() ? -1 : 1;
					for (int i = 0; i < lineType.Values().Length; i++)
					{
						WriteCode(49);
						WriteReal(lineType.Values()[i] * sign);
						sign *= -1;
					}
				}

				//last entry to element
				WriteCode(0);
				WriteText("ENDTAB");
			}

			//table of TABLE type LAYER
			if (document.GetCurrentPage().GetLayers().Count > 0)
			{
				WriteCode(0);
				WriteText("TABLE");
				WriteCode(2);
				WriteText("LAYER");
				WriteCode(70);
				WriteText(document.GetCurrentPage().GetLayers().Count.ToString());

				//table entry layer per loop
				foreach (ElementGroup layer in document.GetCurrentPage().GetLayers())
				{
					WriteCode(0);
					WriteText("LAYER");
					WriteCode(2);
					WriteText(layer.GetName());
					WriteCode(70);
					WriteText(layer.GetIsLocked() ? StringDecoder.DecodeString4(877433958) : "0");
					WriteColor(layer.GetColor());

					// A layer names its line type by group 6 only when it has an anchor.
					if (layer.GetAnchor() != null)
					{
						WriteCode(6);
						WriteText(layer.GetAnchor().Name());
					}
				}

				//last entry to element
				WriteCode(0);
				WriteText("ENDTAB");
			}

			//last entry to element
			WriteCode(0);
			WriteText("ENDSEC");
		}

		/// <summary>
		/// Opens the entities section in the body builder and writes every shape of every layer in
		/// layer order; Save appends the closing ENDSEC.
		/// </summary>
		private void WriteEntities()
		{
			UseBodyBuilder();

			WriteCode(0);
			WriteText("SECTION");

			//ENTITIES
			WriteCode(2);
			WriteText("ENTITIES");

			foreach (ElementGroup layer in document.GetCurrentPage().GetLayers())
			{
				foreach (Shape2 shape in layer)
					WriteShape(shape);
			}
		}

		private void UseBodyBuilder()
		{
			sb = dxfBodyBuilder;
		}

		/// <summary>
		/// Returned as a string and not appended to sb, because Save adds it after all builders are
		/// joined.
		/// </summary>
		private string EofText()
		{
			return startToken + "0" + endToken + "EOF" + endToken;
		}

		/// <summary>
		/// Opens the section that dimension block definitions are appended to during WriteEntities;
		/// Save closes it.
		/// </summary>
		private void WriteBlocksStart()
		{
			UseBlocksBuilder();
			WriteCode(0);
			WriteText(StringDecoder.DecodeString5(1122166674));
			WriteCode(2);
			WriteText(StringDecoder.DecodeString2(673209409));
		}

		private void UseBlocksBuilder()
		{
			sb = dxfBlocksBuilder;
		}

		private string EndSectionText()
		{
			return startToken + "0" + endToken + "ENDSEC" + endToken;
		}

		private void WriteCode(int code)
		{
			// Each code takes a line of its own, e.g. 62 gives "  62\r\n".
			sb.Append(startToken + code.ToString() + endToken);
		}
		private void WriteText(string text)
		{
			sb.Append(text + endToken);
		}
		private void WriteReal(double real)
		{
			// Fixed four decimals, e.g. 1.5 is written as "1.5000" and 0 as "0.0000".
			sb.Append(real.ToString("F4") + endToken);
		}

		/// <summary>
		/// Writes the coordinates of the block base point and the insert point of dimensions.
		/// </summary>
		private void WriteZero()
		{
			WriteText(StringDecoder.DecodeString(1266591683));
		}

		/// <summary>
		/// Group 5; every call uses up one counter value.
		/// </summary>
		private void WriteHandle()
		{
			WriteCode(5);
			WriteText(Handle());
		}

		private void WriteLayer(ElementGroup layer)
		{
			WriteCode(8);
			WriteText(layer.GetName());
		}

		private void WriteLineWidth(ElementGroup layer)
		{
			WriteCode(39);
			WriteReal(layer.GetLineWidth());
		}

		private void WriteX(double value)
		{
			// Group codes 10, 20 and 30 carry the first point; WriteX2, WriteY2 and WriteZ2 use
			// 11, 21 and 31 for the second.
			WriteCode(10);
			WriteReal(value);
		}

		private void WriteY(double value)
		{
			WriteCode(20);
			WriteReal(value);
		}

		private void WriteZ(double value)
		{
			WriteCode(30);
			WriteReal(value);
		}

		private void WriteX2(double value)
		{
			WriteCode(11);
			WriteReal(value);
		}

		private void WriteY2(double value)
		{
			WriteCode(21);
			WriteReal(value);
		}

		private void WriteZ2(double value)
		{
			WriteCode(31);
			WriteReal(value);
		}

		private void WriteEntityStart(string name)
		{
			WriteCode(0);
			WriteText(name);
		}

		/// <summary>
		/// Writes one vertex entity per point, each with its own handle and the given layer.
		/// </summary>
		private void WriteVertex(Point3D point, ElementGroup layer)
		{
			WriteEntityStart(StringDecoder.DecodeString4(877433957));
			WriteHandle();
			WriteLayer(layer);
			WriteX(point.X);
			WriteY(point.Y);
			WriteZ(point.Z);
		}

		/// <summary>
		/// Maps a fixed set of colors to values under group 62; comparisons are exact equality, so
		/// any other color, even a near one, takes the final default value.
		/// </summary>
		private void WriteColor(Color color)
		{
			WriteCode(62);

			if (color == PlotSeries.PickColor(914, 900))
				WriteText(StringDecoder.DecodeString3(1419167399));
			else if (color == ColorConverter.GetColor(952, 977))
				WriteText(StringDecoder.ResolveString(1296866999));
			else if (color == ConvertHelper.CreateColor(669, 727))
				WriteText(StringDecoder.DecodeString3(1419167398));
			else if (color == ValueChangedEventArgs.MapColor(65, 44))
				WriteText(StringDecoder.ResolveString(1296867307));
			else if (color == ConvertHelper.CreateColor(904, 963))
				WriteText(StringDecoder.DecodeString3(1419167393));
			else if (color == TextRenderer.GetNamedColor(1004, 943))
				WriteText(StringDecoder.ResolveString(1296867306));
			else if (color == Colors.Black)
				WriteText(StringDecoder.DecodeString3(1419167392));
			else if (color == Colors.Gray)
				WriteText(StringDecoder.ResolveString(1296867305));
			else if (color == Colors.LightGray)
				WriteText(StringDecoder.DecodeString3(1419167395));
			else
				WriteText(StringDecoder.DecodeString2(673209408));
		}

		/// <summary>
		/// Writes all segments of a shape inside a single polyline: for each one a closed flag, "1"
		/// when its first and last points are equal, followed by its vertices.
		/// </summary>
		private void WriteSegments(Shape2 shape)
		{
			foreach (PointList segment in shape.GetSegments())
			{
				WriteCode(70);
				// Each segment must hold at least one point, or the index throws.
				if (segment[0] == segment[segment.Count - 1])
					WriteText("1");
				else
					WriteText("0");

				foreach (Point3D point in segment)
					WriteVertex(point, shape.Renderer());
			}
		}

		/// <summary>
		/// Same closed-flag test as WriteSegments for one explicit list, which must not be empty.
		/// </summary>
		private void WritePointList(PointList points, ElementGroup layer)
		{
			WriteCode(70);
			if (points[0] == points[points.Count - 1])
				WriteText(StringDecoder.DecodeString(1266591682));
			else
				WriteText("0");

			foreach (Point3D point in points)
				WriteVertex(point, layer);
		}

		private void WriteLineType(Shape2 shape)
		{
			// Group 6 is written only when the shape's layer has an anchor; otherwise the entity
			// keeps the layer's line type.
			if (shape.Renderer().GetAnchor() != null)
			{
				WriteCode(6);
				WriteText(shape.Renderer().GetAnchor().Name());
			}
		}

		/// <summary>
		/// Chooses the writer by the shape's Layout; kinds not listed write nothing.
		/// </summary>
		private void WriteShape(Shape2 shape)
		{
			switch (shape.Layout())
			{
				// Each case switches back to the body builder, because a dimension case moves sb
				// to the blocks builder part of the way through.
				case ShapeKind.Point:
					UseBodyBuilder();
					WritePoint(shape);
					break;
				case ShapeKind.Line:
					UseBodyBuilder();
					WriteLine(shape);
					break;
				case ShapeKind.Circle:
					UseBodyBuilder();
					WriteCircle(shape);
					break;
				case ShapeKind.Arc:
					UseBodyBuilder();
					WriteArc(shape);
					break;
				case ShapeKind.Rectangle:
				// Rectangles, polylines and polygons become one POLYLINE holding every segment,
				// while Path below writes one POLYLINE per segment.
				case ShapeKind.Polyline:
				case ShapeKind.Polygon:
					UseBodyBuilder();
					WritePolyline(shape, null);
					break;
				case ShapeKind.Path:
					UseBodyBuilder();
					foreach (PointList segment in shape.GetSegments())
						WritePolyline(shape, segment);
					break;
				case ShapeKind.Text:
					UseBodyBuilder();
					WriteTextShape(shape);
					break;
				case ShapeKind.Sheet:
					{
						// A sheet writes each path with more than two points as a polyline and any
						// other path as one line from its first two points, so every path needs at
						// least two points.
						SheetPart sheet = shape as SheetPart;
						foreach (SegmentPath path in sheet.Rotation())
						{
							PointList points = path.GetPoints();
							if (points.Count > 2)
								WritePolyline(shape, points);
							else
								WriteLineSegment(shape, points[0], points[1]);
						}
						break;
					}
				case ShapeKind.Dimension:
					{
						AngleDimension dimension = shape as AngleDimension;
						// The handle is taken before any block entity, so it both names the block
						// uniquely and is its own group 5 value.
						string blockHandle = Handle();

						//block holding the dimension drawing
						UseBlocksBuilder();
						WriteEntityStart(StringDecoder.DecodeString(1266591681));
						WriteCode(5);
						WriteText(blockHandle);
						WriteLayer(shape.Renderer());
						WriteCode(2);
						WriteText(shape.Name() + StringDecoder.DecodeString4(877433956) + blockHandle);
						WriteCode(70);
						WriteText(StringDecoder.DecodeString5(1122166679));
						WriteCode(10);
						WriteZero();
						WriteCode(20);
						WriteZero();
						WriteCode(30);
						WriteZero();

						// The two extension lines are written only when NeedsRedraw returns a
						// shape that is not a circle.
						if (dimension.NeedsRedraw() != null && dimension.NeedsRedraw().Layout() != ShapeKind.Circle)
						{
							WriteLineSegment(shape, dimension.PointD(), dimension.Layout());
							WriteLineSegment(shape, dimension.Points2(), dimension.Opacity());
						}

						WriteLineSegment(shape, dimension.Tag(), dimension.Bounds2());
						WriteLineSegment(shape, PointMath.Combine(dimension.Tag(), dimension.Bounds2()), dimension.ClipBounds());

						// Each of the two Rotation rows becomes a closed triangle: three points
						// converted with Z 0 and the first point repeated at the end.
						WritePolyline(shape, new PointList(new Point3D[]
						{
							ToPoint3D(dimension.Rotation()[0][0]),
							ToPoint3D(dimension.Rotation()[0][1]),
							ToPoint3D(dimension.Rotation()[0][2]),
							ToPoint3D(dimension.Rotation()[0][0])
						}));
						WritePolyline(shape, new PointList(new Point3D[]
						{
							ToPoint3D(dimension.Rotation()[1][0]),
							ToPoint3D(dimension.Rotation()[1][1]),
							ToPoint3D(dimension.Rotation()[1][2]),
							ToPoint3D(dimension.Rotation()[1][0])
						}));

						// The text is written with the rotation negated.
						WriteTextLines(shape, dimension.Parent(), dimension.Sibling(), dimension.ParentZIndex(),
							dimension.SiblingZIndex(), dimension.IsHovered(), dimension.MaxPoint(), -dimension.Renderer());

						// Ends the block definition before the insert that refers to it.
						WriteCode(0);
						WriteText(StringDecoder.Decode(1825513652));

						//reference to the block in the entities
						UseBodyBuilder();
						WriteEntityStart(StringDecoder.ResolveString3(1195819708));
						WriteHandle();
						WriteLayer(shape.Renderer());
						WriteColor(shape.Color());
						WriteCode(2);
						// Refers to the block by a name built from the shape name and the same
						// block handle.
						WriteText(shape.Name() + StringDecoder.DecodeString3(1419167394) + blockHandle);
						WriteCode(10);
						WriteZero();
						WriteCode(20);
						WriteZero();
						WriteCode(30);
						WriteZero();
						break;
					}
			}
		}

		/// <summary>
		/// Returns 0 for an empty array.
		/// </summary>
		private double Sum(double[] values)
		{
			double sum = 0d;
			for (int i = 0; i < values.Length; i++)
				sum += values[i];
			return sum;
		}

		private void WritePoint(Shape2 shape)
		{
			WriteEntityStart(StringDecoder.ResolveString(1296867304));
			WriteHandle();
			WriteLayer(shape.Renderer());
			WriteColor(shape.Color());
			WriteLineType(shape);
			// Only the first point is written.
			WriteX(shape.Points2()[0].X);
			WriteY(shape.Points2()[0].Y);
			WriteZ(shape.Points2()[0].Z);
		}

		private void WriteLine(Shape2 shape)
		{
			WriteEntityStart(StringDecoder.ResolveString3(1195819711));
			WriteHandle();
			WriteLayer(shape.Renderer());
			WriteLineWidth(shape.Renderer());
			WriteColor(shape.Color());
			WriteLineType(shape);
			// Start and end come from the first two points.
			WriteX(shape.Points2()[0].X);
			WriteY(shape.Points2()[0].Y);
			WriteZ(shape.Points2()[0].Z);
			WriteX2(shape.Points2()[1].X);
			WriteY2(shape.Points2()[1].Y);
			WriteZ2(shape.Points2()[1].Z);
		}

		/// <summary>
		/// Same layout as WriteLine, but with explicit endpoints, for dimension lines and two-point
		/// sheet paths.
		/// </summary>
		private void WriteLineSegment(Shape2 shape, Point3D start, Point3D end)
		{
			WriteEntityStart(StringDecoder.DecodeString(1266591680));
			WriteHandle();
			WriteLayer(shape.Renderer());
			WriteLineWidth(shape.Renderer());
			WriteColor(shape.Color());
			WriteLineType(shape);
			WriteX(start.X);
			WriteY(start.Y);
			WriteZ(start.Z);
			WriteX2(end.X);
			WriteY2(end.Y);
			WriteZ2(end.Z);
		}

		private void WriteCircle(Shape2 shape)
		{
			WriteEntityStart(StringDecoder.DecodeString4(877433947));
			WriteHandle();
			WriteLayer(shape.Renderer());
			WriteLineWidth(shape.Renderer());
			WriteColor(shape.Color());
			WriteLineType(shape);
			// Center comes from the first point.
			WriteX(shape.Points2()[0].X);
			WriteY(shape.Points2()[0].Y);
			WriteZ(shape.Points2()[0].Z);
			WriteCode(40);
			// The cast throws InvalidCastException if a circle-kind shape is not a RoundHandle.
			WriteReal(((RoundHandle)shape).Radius);
		}

		private void WriteArc(Shape2 shape)
		{
			ArcShape3 arc = shape as ArcShape3;
			// When IsFlipped the first and third points swap roles, so the start and end angles
			// below are taken from the other ends.
			Point3D start = arc.IsFlipped ? arc.Points2()[2] : arc.Points2()[0];
			Point3D end = arc.IsFlipped ? arc.Points2()[0] : arc.Points2()[2];

			WriteEntityStart(StringDecoder.ResolveString3(1195819710));
			WriteHandle();
			WriteLayer(shape.Renderer());
			WriteLineWidth(shape.Renderer());
			WriteColor(shape.Color());
			WriteLineType(shape);
			// The second point is written as the arc center.
			WriteX(shape.Points2()[1].X);
			WriteY(shape.Points2()[1].Y);
			WriteZ(shape.Points2()[1].Z);
			WriteCode(40);
			WriteReal(arc.Radius);
			WriteCode(50);
			// Both angles are measured about Pivot and negated before writing.
			WriteReal(-PointMath.Angle(arc.Pivot, start));
			WriteCode(51);
			WriteReal(-PointMath.Angle(arc.Pivot, end));
		}

		private void WritePolyline(Shape2 shape, PointList points = null)
		{
			WriteEntityStart("POLYLINE");
			WriteHandle();
			WriteLayer(shape.Renderer());
			WriteLineWidth(shape.Renderer());
			WriteColor(shape.Color());
			WriteLineType(shape);
			// Group 66 set to 1 states that vertex entities follow, ended by the SEQEND written
			// below.
			WriteCode(66);
			WriteText("1");

			if (points == null)
				WriteSegments(shape);
			else
				WritePointList(points, shape.Renderer());

			WriteCode(0);
			WriteText("SEQEND");
		}

		private void WriteTextShape(Shape2 shape)
		{
			TextShape textShape = shape as TextShape;
			// Splits the text on a separator and writes one text entity per line, all sharing the
			// first point's X and Z.
			string[] lines = textShape.NeedsRedraw().Split(new string[] { StringDecoder.DecodeString5(1122166637) }, StringSplitOptions.None);
			double y = shape.Points2()[0].Y;

			foreach (string line in lines)
			{
				WriteEntityStart(StringDecoder.Decode(1825513651));
				WriteHandle();
				WriteLayer(shape.Renderer());
				WriteColor(shape.Color());
				WriteX(shape.Points2()[0].X);
				WriteY(y);
				WriteZ(shape.Points2()[0].Z);
				WriteCode(1);
				WriteText(line);
				WriteCode(7);
				WriteText(textShape.Name());
				WriteCode(40);
				WriteReal(textShape.Tag());

				// Rotation is written only when nonzero.
				if (textShape.Opacity() != 0d)
				{
					WriteCode(50);
					WriteReal(textShape.Opacity());
				}

				WriteCode(71);
				WriteText(StringDecoder.Decode(1825513488));
				WriteX2(shape.Points2()[0].X);
				WriteY2(y);
				WriteZ2(shape.Points2()[0].Z);

				WriteCode(72);
				switch (textShape.GetHorizontalAlignment())
				{
					case HorizontalAlignment.Left:
						WriteText(StringDecoder.DecodeString4(877433946));
						break;
					case HorizontalAlignment.Center:
						WriteText(StringDecoder.DecryptString(65597400));
						break;
					case HorizontalAlignment.Right:
						WriteText(StringDecoder.DecodeString5(1122166675));
						break;
				}

				WriteCode(73);
				switch (textShape.Points2())
				{
					case VerticalAlignment.Top:
						WriteText(StringDecoder.ResolveString3(1195819841));
						break;
					case VerticalAlignment.Center:
						WriteText(StringDecoder.Decode(1825513650));
						break;
					case VerticalAlignment.Bottom:
						WriteText(StringDecoder.DecodeString2(673209595));
						break;
					case VerticalAlignment.Stretch:
						WriteText(StringDecoder.ResolveString(1296867001));
						break;
				}

				// Each line moves down by its height plus the line spacing: with height 2.5 and
				// spacing 0.5, lines start at y 10, 7 and 4.
				y -= textShape.Tag() + textShape.Settings().Root().GetLineSpacing(textShape.Name(), textShape.Tag(), textShape.ClipBounds(), textShape.Bounds2());
			}
		}

		/// <summary>
		/// Writes multi-line text for dimensions with the same per-line stepping as WriteTextShape,
		/// but from explicit font, height, style and position, with fixed alignment values.
		/// </summary>
		private void WriteTextLines(Shape2 shape, string text, string font, double height, bool bold, bool italic, Point3D position, double rotation)
		{
			string[] lines = text.Split(new string[] { StringDecoder.DecryptString(65597239) }, StringSplitOptions.None);
			double y = position.Y;

			foreach (string line in lines)
			{
				WriteEntityStart(StringDecoder.DecryptString(65597401));
				WriteHandle();
				WriteLayer(shape.Renderer());
				WriteColor(shape.Color());
				WriteX(position.X);
				WriteY(y);
				WriteZ(position.Z);
				WriteCode(1);
				WriteText(line);
				WriteCode(7);
				WriteText(font);
				WriteCode(40);
				WriteReal(height);

				if (rotation != 0d)
				{
					WriteCode(50);
					WriteReal(rotation);
				}

				WriteCode(71);
				WriteText(StringDecoder.ResolveString3(1195819840));
				WriteX2(position.X);
				WriteY2(y);
				WriteZ2(position.Z);
				WriteCode(72);
				WriteText(StringDecoder.DecodeString4(877433946));
				WriteCode(73);
				WriteText(StringDecoder.DecodeString(1266591682));

				// The spacing is taken for this font, height and style, so bold or italic text can
				// step by a different amount.
				y -= height + shape.Settings().Root().GetLineSpacing(font, height, bold, italic);
			}
		}

		private Point3D ToPoint3D(XPoint point)
		{
			// Z is always 0, since XPoint holds only X and Y.
			return new Point3D(point.X, point.Y, 0d);
		}
	}
}
