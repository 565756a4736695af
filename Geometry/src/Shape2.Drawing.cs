using PririTra.Script;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;
using TORVITRO;

namespace Geometry
{
	/// <summary>
	/// Base class for all drawable objects.
	/// </summary>
	public partial class Shape2 : IDisposable, ICloneable, ItemNode
	{
		#region Public methods
		/// <summary>
		/// Splits the segments of this drawable into separate elements that are linked to each other in order.
		/// </summary>
		/// <returns>
		/// The list containing the linked elements.
		/// </returns>
		public virtual List<Shape2> ChainElements()
		{
			List<Shape2> elements = new List<Shape2>();
			List<PointList> segments = GetSegments();
			Shape2 previous = null;
			foreach (PointList segment in segments)
			{
				Shape2 element = null;
				if (segment.Count <= 2)
					element = new AngledLine(StringDecoder.ResolveString(1296867048), Context, true);
				else
					element = new PolylineShape(StringDecoder.ResolveString(1296867048), Context, true);
				// Segments of one or two points become lines and longer ones polylines, so every
				// segment reaches this line with an element set.
				element.Points2().AddRange(segment);
				elements.Add(element);
				// Each element is linked forward to the next with Sibling and backward to the one
				// before with Parent, so the list order is the chain order.
				if (previous != null)
				{
					previous.Sibling(element);
					element.Parent(previous);
				}
				previous = element;
			}

			// A closed chain links the last element back to the first one.
			if (elements.Count > 1 && ScriptEditorControl.ArePointsEqual(elements[0].Points.StartPoint(), previous.Points.EndPoint(), 569, 597))
			{
				previous.Sibling(elements[0]);
				elements[0].Parent(previous);
			}

			// Commit runs only after all links are set, the closing link included, so every
			// element is committed with its final neighbours.
			foreach (Shape2 element in elements)
				element.Commit();
			return elements;
		}

		/// <summary>
		/// Gets the drawable components.
		/// </summary>
		/// <returns>
		/// The list containing all components.
		/// </returns>
		public virtual List<Shape2> AsList()
		{
			List<Shape2> ComponentList = new List<Shape2>();
			ComponentList.Add(this);
			return ComponentList;
		}
		#endregion

		#region Public static methods
		/// <summary>
		/// Gets the point lists of the given drawables.
		/// </summary>
		/// <remarks>
		/// <para>A single drawable returns its own segments. Otherwise the single segments of all drawables
		/// are joined into one path, leaving out the shared end points.</para>
		/// </remarks>
		public static List<PointList> ExtractPaths(List<Shape2> ConnectedPaths)
		{
			List<PointList> lst = null;
			if (ConnectedPaths.Count == 1)
			{
				// Only one item originally found means no transformations are needed.
				lst = ConnectedPaths[0].GetSegments();
			}
			else
			{
				lst = new List<PointList>();
				PointList ResultsList = new PointList();
				PointList Point = null;
				// Only drawables with exactly one segment go into the joined path; others are
				// skipped without notice.
				foreach (Shape2 Entry in ConnectedPaths)
				{
					List<PointList> pList = Entry.GetSegments();
					if (pList.Count == 1)
					{
						Point = pList[0];
						// Each segment's last point is left out because it repeats the next
						// segment's first point. Segments of 3, 4 and 2 points give 2 + 3 + 1
						// points here.
						ResultsList.AddRange(Point.GetRange(0, Point.Count - 1));
					}
				}
				// The end point of the last joined segment is added once to close the path; if no
				// drawable had a single segment, the result is one empty list.
				if (Point != null)
					ResultsList.Add(Point[Point.Count - 1]);
				lst.Add(ResultsList);
			}
			return lst;
		}

		/// <summary>
		/// Concatenates the points of all path segments, turning arcs into points.
		/// </summary>
		/// <param name="segments">The path segments.</param>
		/// <returns>The points of the path.</returns>
		public static PointList BuildPath(List<PathSegment> segments)
		{
			PointList points = new PointList();
			// An empty segment list gives an empty point list.
			if (segments.Count > 0)
			{
				System.Windows.Point start = segments[0].GetStartPoint();
				// Only the path's first start point is added; after that each segment adds only
				// its end point or arc points, so shared points are not repeated.
				points.Add(new Point3D(Line2.GetPointX(ref start, 15, 12), CoordinateReader.GetPointY(ref start, 649, 764), 0));

				foreach (PathSegment segment in segments)
				{
					if (segment is CircularArc)
					{
						CircularArc arc = (CircularArc)segment;
						System.Windows.Point arcStart = segment.GetStartPoint();
						System.Windows.Point arcCenter = arc.GetCenter();
						System.Windows.Point arcEnd = arc.GetEndPoint();
						// The arc becomes points with the 0.1 value passed as the last argument;
						// its start and end have z fixed at 0.
						List<double[]> vertices = CurveMath.ArcToPoints(
							Line2.GetPointX(ref arcStart, 210, 209), CoordinateReader.GetPointY(ref arcStart, 431, 474),
							0,
							Line2.GetPointX(ref arcCenter, 42, 41), CoordinateReader.GetPointY(ref arcCenter, 793, 876),
							Line2.GetPointX(ref arcEnd, 1, 2), CoordinateReader.GetPointY(ref arcEnd, 225, 148),
							0,
							arc.IsClockwise(),
							0.1);
						foreach (double[] item in vertices)
						{
							points.Add(new Point3D(item[0], item[1], 0));
						}
					}
					else
					{
						System.Windows.Point end = segment.GetEndPoint();
						points.Add(new Point3D(end.X, end.Y, 0));
					}
				}
			}
			return points;
		}
		#endregion

		#region Bounds and movement
		/// <summary>
		/// Resets the bounds and calculates them anew.
		/// </summary>
		public virtual void Initialize()
		{
			// Both bounds are set empty before ComputeBounds so old extents do not stay in the
			// result.
			Bounds3D = PageSelectionWindow.GetEmptyBounds(697, 721);
			Bounds = PointCloudReader.CreateEmptyRect(140, 209);
			ComputeBounds();
		}

		/// <summary>
		/// Moves the drawable to the given point.
		/// </summary>
		/// <param name="Amount">The target point.</param>
		public void MoveTo(Point3D Amount)
		{
			// OnRendered runs before the move and OnChanged after it, so listeners see the
			// finished change.
			OnRendered();
			OnMoveTo(Amount);
			OnChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Draws a line from the current point to the given point.
		/// </summary>
		/// <param name="Amount">The target point.</param>
		public void LineTo(Point3D Amount)
		{
			OnRendered();
			OnLineTo(Amount);
			OnChanged(EventArgs.Empty);
		}

		protected virtual void OnMoveTo(Point3D Amount)
		{
		}

		protected virtual void OnLineTo(Point3D Amount)
		{
		}

		protected virtual void OnPointAdded(Point3D Amount)
		{
		}

		/// <summary>
		/// Checks whether the line between the two points meets the object.
		/// </summary>
		public virtual bool Intersects(Point3D p0, Point3D p1, ref double t)
		{
			return false;
		}
		#endregion

		#region Unit conversion
		/// <summary>
		/// Converts a value in the given unit into PDF points.
		/// </summary>
		/// <returns>The value in points; 0 for units other than inch and millimetre.</returns>
		protected double ToPoints(double Value, GraphicsUnit Unit)
		{
			// Units other than inch and millimetre give 0.
			double result = 0.0;
			switch (Unit)
			{
				case GraphicsUnit.Inch:
					result = XUnit.FromInch(Value);
					break;
				case GraphicsUnit.Millimeter:
					result = DirectoryHelper.ConvertUnit(GridColumnHelper.FromMillimeter(Value, 774, 846), 262, 324);
					break;
				default:
					break;
			}
			return result;
		}

		/// <summary>
		/// Invert the unittransform.
		/// </summary>
		protected double FromPoints(double Value, GraphicsUnit Unit)
		{
			// For units other than inch and millimetre, ToPoints(1, Unit) is 0, so this divides by
			// zero.
			return Value / ToPoints(1, Unit);
		}

		/// <summary>
		/// Gets the XPoint from Point 3D.
		/// </summary>
		/// <returns>The XPoint.</returns>
		protected XPoint ToXPoint(Point3D Point)
		{
			return new XPoint(CoordinateReader.GetPoint3DX(ref Point, 973, 938), Point.Y);
		}

		/// <summary>
		/// Gets the page point for the given point using GraphicsUnit and scale.
		/// </summary>
		/// <returns>The point.</returns>
		protected XPoint ToPagePoint(Point3D Point, GraphicsUnit Unit, double Scale)
		{
			double x = ToPoints(CoordinateReader.GetPoint3DX(ref Point, 21, 114), Unit);
			XSize pageSize = PrinterPropertyAdapter.ComputePageSize(Graphics, 470, 392);
			// Page y runs downward, so y is taken from the page height divided by Scale. With a
			// page height of 800 and Scale 2, y = 10 maps to 400 minus the points for 10.
			return new XPoint(x, GGScriptInterface.GetHeight(ref pageSize, 173, 254) / Scale - ToPoints(Point.Y, Unit));
		}

		/// <summary>
		/// Gets the page point for the given XPoint using GraphicsUnit and scale.
		/// </summary>
		/// <returns>The point.</returns>
		protected XPoint ToPagePoint(XPoint Point, GraphicsUnit Unit, double Scale)
		{
			double x = ToPoints(ItemCollection3.GetPointX(ref Point, 74, 17), Unit);
			XSize pageSize = PrinterPropertyAdapter.ComputePageSize(Graphics, 630, 552);
			return new XPoint(x, GGScriptInterface.GetHeight(ref pageSize, 468, 391) / Scale - ToPoints(Point.Y, Unit));
		}

		/// <summary>
		/// Gets the page point from the given coordinates.
		/// </summary>
		/// <returns>The point as an XPoint.</returns>
		protected XPoint ToPagePoint(double X, double Y, GraphicsUnit Unit, double Scale)
		{
			double x = ToPoints(X, Unit);
			XSize pageSize = PrinterPropertyAdapter.ComputePageSize(Graphics, 348, 258);
			return new XPoint(x, GGScriptInterface.GetHeight(ref pageSize, 759, 676) / Scale - ToPoints(Y, Unit));
		}
		#endregion

		#region Drawing
		/// <summary>
		/// Draws the contents of the object.
		/// </summary>
		/// <param name="graphics"> The XGraphics graphics object to draw with. </param>
		/// <param name="Unit"> The given graphics unit. </param>
		/// <param name="Scale"> The scale. </param>
		/// <param name="boundingrect"> The visible bounding rectangle. </param>
		public virtual void Draw(XGraphics graphics, GraphicsUnit Unit, double Scale, Rect boundingrect)
		{
			// Graphics is stored before the visibility test, since the page point conversions read
			// the page size from it.
			Graphics = graphics;
			// Only drawables whose bounds lie within or cross the visible rectangle are drawn.
			if (!GraphLayer.RectContains(ref boundingrect, Bounds, 30, 35) && !ActionPanel.RectsIntersect(ref boundingrect, Bounds, 534, 538))
				return;

			// The pen width comes from ScaleY read as millimetres.
			double width = DirectoryHelper.ConvertUnit(GridColumnHelper.FromMillimeter(ScaleY, 630, 574), 763, 697);
			// Without segments or a dash style, drawing goes to DrawFallback and DrawAnnotations
			// is not called.
			if (Segments == null || Style == null || Style.Values().Length < 1)
			{
				DrawFallback(graphics, width, Unit, Scale, boundingrect);
				return;
			}

			// Below 0.7 the polylines are drawn solid, ignoring the dash style.
			if (ScaleY < 0.7)
			{
				XPen pen = new XPen(ColorFactory.FromArgb(EditorOptions.GetColorChannel(ref FillColor2, 600, 522), LogViewer.GetRedChannel(ref FillColor2, 347, 341), EditorOptions.GetColorChannel(ref FillColor2, 897, 978), RootFinder.GetBlue(ref FillColor2, 895, 790), 108, 43), width);
				foreach (List<Point3D> All3DPoints in Polylines)
				{
					XPoint[] points = new XPoint[All3DPoints.Count];
					int index = 0;
					foreach (Point3D point in All3DPoints)
					{
						Point3D current = point;
						points[index++] = ToPagePoint(CoordinateReader.GetPoint3DX(ref current, 676, 707), MainWindow.ReadPointY(ref current, 499, 477), Unit, Scale);
					}
					// A polyline whose first and last points match is drawn as a polygon;
					// otherwise it stays open.
					if (NaNHelper.PointsEqual(points[0], points[points.Length - 1], 949, 906))
						global::Geometry.LayoutState.PaintPolygon(graphics, pen, points, 572, 551);
					else
						GraphLayer.DrawPolyline(graphics, pen, points, 756, 736);
				}
			}
			else
			{
				XPen pen = new XPen(ColorFactory.FromArgb(EditorOptions.GetColorChannel(ref FillColor2, 524, 606), LogViewer.GetRedChannel(ref FillColor2, 73, 71), EditorOptions.GetColorChannel(ref FillColor2, 25, 74), RootFinder.GetBlue(ref FillColor2, 886, 799), 341, 274), width);
				foreach (PointList segment in GetSegments())
				{
					OffsetGenerator generator = new OffsetGenerator();
					// The dash pattern comes from the style values, and the third argument is the
					// negation of IsLocked.
					List<SegmentPath> dashes = generator.Dash(segment, Style.Values(), !Style.IsLocked());
					foreach (SegmentPath dash in dashes)
					{
						PointList dashPoints = dash.ToPointList();
						XPoint[] points = new XPoint[dashPoints.Count];
						int index = 0;
						foreach (Point3D point in dashPoints)
							points[index++] = ToPagePoint(point.X, point.Y, Unit, Scale);
						// A dash that ends where it starts is drawn as a closed polygon.
						if (points[0] == points[points.Length - 1])
							graphics.DrawPolygon(pen, points);
						else
							graphics.DrawLines(pen, points);
					}
				}
			}
			// Extra content is drawn after the outline so that it appears above it.
			DrawAnnotations(graphics, width, Unit, Scale, boundingrect);
		}

		/// <summary>
		/// Draws the geometry when no outline style is available.
		/// </summary>
		/// <param name="graphics"> The PDFsharp XGraphics object. </param>
		/// <param name="Width"> The width of the line. </param>
		protected virtual void DrawFallback(XGraphics graphics, double Width, GraphicsUnit Unit, double Scale, Rect boundingrect)
		{
		}

		/// <summary>
		/// Draws additional content after the outline.
		/// </summary>
		/// <param name="graphics"> The PDFsharp XGraphics object. </param>
		/// <param name="Width"> The width of the line. </param>
		protected virtual void DrawAnnotations(XGraphics graphics, double Width, GraphicsUnit Unit, double Scale, Rect boundingrect)
		{
		}

		/// <summary>
		/// Sets the scale and refreshes the object.
		/// </summary>
		public virtual void SetScale(double X, double Y)
		{
			ScaleX = X;
			ScaleY = Y;
			// Both scales are stored before the refresh, so it sees the new values.
			RefreshIfNeeded();
		}
		#endregion
	}
}
