/*
 * Turns a drawing item's point strokes into linked segment items, merges the strokes of several
 * items or a list of edges into point paths, and draws the item onto a PDFsharp XGraphics page.
 * Rendering stores the graphics in Canvas, converts inch or millimeter coordinates into points and
 * flips Y against the page height divided by scale. It then either draws hatch outlines itself or
 * hands off to the overridable RenderFallback. Point edits and SetOffset run through notification
 * hooks that subclasses can override.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Shapes;

using Microsoft.Win32;
using System.Windows.Resources;

// 3D
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;

// TORVITRO
using PririTra.Script;

// PDFsharp
using PdfSharp;
using PdfSharp.Drawing;

namespace Geometry
{
	public partial class DrawingItem : IDisposable, ICloneable, IPathElement
	{

		// Verbindung zweier Punkte
		public virtual List<DrawingItem> LinkSegments()
		{
			List<DrawingItem> segments = new List<DrawingItem>();

			// Each stroke becomes one segment: a single point gives a LineItem, and two or more
			// points give a PolylineItem.
			List<PointList> strokes = GetStrokes();

			DrawingItem previous = null;
			foreach (PointList stroke in strokes)
			{

				DrawingItem segment = null;

				if (stroke.Count == 1)
				{
					// Punkt wurde übergeben (Radius = 0)
					segment = new LineItem(StringDecoder.Decrypt(957506102), Context, true);
				}
				else if(stroke.Count >= 2)
				{
					// Polyline wurde übergeben
					segment = new PolylineItem(StringDecoder.Decrypt(957506102), Context, true);
				}
				segment.Points.AddRange(stroke);

				segments.Add(segment);

				// Verbindung herstellen zum letzten
				if (previous != null)
				{
					// The earlier segment's Anchor points forward and the later segment's Parent
					// points back, which chains the segments in stroke order.
					previous.Anchor = segment;
					segment.Parent = previous;
				}

				previous =  segment;
			}

			// geschlossenen Linienzug verbinden
			if (segments.Count > 1)
			{
				// If the first segment starts where the last one ends, the chain is closed into a
				// ring; a single segment is never linked to itself.
				if (segments[0].Points.StartPoint() == previous.Points.EndPoint())
				{
					previous.Anchor = segments[0];
					segments[0].Parent = previous;
				}
			}

			// Finish runs only after all links, including the closing link, are in place.
			foreach (DrawingItem item in segments)
			{
				item.Finish();
			}

			return segments;
		}


		public virtual List<DrawingItem> AsList()
		{
			List<DrawingItem> items = new List<DrawingItem>();
			items.Add(this);
			return items;
		}



		public static List<PointList> ExtractPointPaths(List<DrawingItem> items)
		{
			List<PointList> paths;

			// A single item keeps each of its strokes as a separate path.
			if (items.Count == 1)
			{
				paths = items[0].GetStrokes();
			}
			else
			{
				// With several items the result is one combined path.
				paths = new List<PointList>();

				PointList combined = new PointList();
				PointList lastStroke = null;
				foreach (DrawingItem item in items)
				{
					List<PointList> strokes = item.GetStrokes();
					// Items that have no strokes or more than one stroke are skipped.
					if (strokes.Count == 1)
					{
						lastStroke = strokes[0];
						combined.AddRange(lastStroke.GetRange(0, lastStroke.Count - 1));
					}
				}
				if (lastStroke != null)
				{
					combined.Add(lastStroke[lastStroke.Count - 1]);
				}

				paths.Add(combined);
			}

			return paths;
		}

		// in Punktfolge umwandeln
		public static PointList FlattenShapes(List<Edge> edges)
		{
			PointList points = new PointList();

			if (edges.Count > 0)
			{
				points.Add(new Point3D(edges[0].StartPoint().X, edges[0].StartPoint().Y, 0));
				// Only the first edge adds its start point; every edge adds its end point or its
				// sampled arc points, all with Z set to 0.
				foreach (object edge in edges)
				{
					if (edge is EdgeArc)
					{
						EdgeArc arc = (EdgeArc)edge;

						// The arc is sampled with a tolerance of 0.1, and the first two entries of
						// each returned array are used as x and y.
						List<double[]> arcPoints = Tolerances.ArcToPoints(
							arc.StartPoint().X,
							arc.StartPoint().Y,
							0,
							arc.Center().X,
							arc.Center().Y,
							arc.EndPoint().X,
							arc.EndPoint().Y,
							0,
							arc.IsClockwise(),
							0.1);
						foreach (double[] coordinates in arcPoints)
						{
							points.Add(new Point3D(coordinates[0], coordinates[1], 0));
						}
					}
					else
					{
						points.Add(new Point3D(((Edge)edge).EndPoint().X, ((Edge)edge).EndPoint().Y, 0));
					}
				}
			}

			return points;
		}


		public virtual void InitializeGeometry()
		{
			// The bounds are reset to Empty before ComputeBounds so that no earlier extents carry
			// over.
			Bounds3D = System.Windows.Media.Media3D.Rect3D.Empty;
			Bounds = System.Windows.Rect.Empty;

			ComputeBounds();
		}

		#region Punkt einfügen
		/// <summary>
		/// Both edit methods keep the same order: invalidate, call the overridable hook, then raise
		/// Changed.
		/// </summary>
		public void AddPoint2(Point3D point)
		{
			OnInvalidated();

			OnPointAdded(point);

			OnChanged(System.EventArgs.Empty);
		}
		public void MovePoint(Point3D point)
		{
			OnInvalidated();

			OnPointMoved(point);

			OnChanged(System.EventArgs.Empty);
		}

		/// <summary>
		/// These hooks do nothing unless a subclass overrides them.
		/// </summary>
		protected virtual void OnPointAdded(Point3D point)
		{
		}
		protected virtual void OnPointMoved(Point3D point)
		{
		}
		protected virtual void OnPointRemoved(Point3D point)
		{
		}
		#endregion Punkt einfügen

		public virtual bool TryIntersect(Point3D start, Point3D end, ref double parameter)
		{
			// Base items report no intersection and leave parameter unchanged.
			return false;
		}
		protected double ToPoints(double value, TORVITRO.GraphicsUnit unit)
		{
			double result = 0;

			// Only Inch and Millimeter are converted; any other unit yields 0.
			switch (unit)
			{
				case TORVITRO.GraphicsUnit.Inch:
					// PDF points are 1/72 inch, so 1 inch gives 72 points and 1 mm gives about
					// 2.835 points.
					result = (double)PdfSharp.Drawing.XUnit.FromInch(value);
					break;
				case TORVITRO.GraphicsUnit.Millimeter:
					result = (double)PdfSharp.Drawing.XUnit.FromMillimeter(value);
					break;
			} // switch
			return result;
		}
		protected double FromPoints(double value, TORVITRO.GraphicsUnit unit)
		{
			// Divides by the size of one unit in points; 144 points in Inch gives 2.
			return value / ToPoints(1, unit);
		}



		// XPoint aus einem Point3D erstellen
		protected PdfSharp.Drawing.XPoint ToXPoint(Point3D point)
		{
			return new XPoint(point.X, point.Y);
		}

		// Umrechnungsfunktionen für PDFsharp, ergibt einen anderen Nullpunkt

		// 3D-Point
		// x zunächst in Bildschirm-Einheiten umwandeln
		protected PdfSharp.Drawing.XPoint ToPagePoint(Point3D point, TORVITRO.GraphicsUnit unit, double scale)
		{
			// Y is flipped against the page height divided by scale: with a height of 842, scale 1
			// and y = 10 mm, the result is 842 − 28.35 = 813.65.
			return new XPoint(ToPoints(point.X, unit), Canvas.PageSize.Height / scale - ToPoints(point.Y, unit));
		}

		// 2D-XPoint
		protected PdfSharp.Drawing.XPoint ToPageOffset(PdfSharp.Drawing.XPoint point, TORVITRO.GraphicsUnit unit, double scale)
		{
			return new XPoint(ToPoints(point.X, unit), Canvas.PageSize.Height / scale - ToPoints(point.Y, unit));
		}

		// 2D-XPoint
		protected PdfSharp.Drawing.XPoint ToPageCoords(double x, double y, TORVITRO.GraphicsUnit unit, double scale)
		{
			return new XPoint(ToPoints(x, unit), Canvas.PageSize.Height / scale - ToPoints(y, unit));
		}

		// zeichnen
		public virtual void Render(PdfSharp.Drawing.XGraphics graphics, TORVITRO.GraphicsUnit unit, double scale, System.Windows.Rect visibleArea)		// XGraphics (für PDFsharp)
		{
			// Canvas is assigned before the visibility test, so it holds this graphics even when
			// nothing is drawn.
			Canvas = graphics;
			if (visibleArea.IntersectsWith(Bounds))
			{
				// ScaleY is taken as millimeters for the pen width; 0.5 gives about 1.42 points.
				double penWidth = (double)PdfSharp.Drawing.XUnit.FromMillimeter(ScaleY);

				// The item draws its own hatch only when Annotations and Hatch are set and the
				// pattern has at least one entry; otherwise RenderFallback draws it.
				if (Annotations != null)
				{
					if (Hatch != null)
					{
						if (Hatch.GetPattern().Length >= 1)
						{
							// Below a ScaleY of 0.7, the stored Polylines are drawn directly; from
							// 0.7 upward, contours are built from each stroke with the hatch
							// pattern.
							if (ScaleY < 0.7)
							{
								XPen pen = new XPen(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B), penWidth);

								// gefüllter Bereich

								foreach (List<System.Windows.Media.Media3D.Point3D> polyline in Polylines)
								{
									XPoint[] pagePoints = new XPoint[polyline.Count];
									int index = 0;
									foreach (System.Windows.Media.Media3D.Point3D point in polyline)
									{
										pagePoints[index++] = ToPageCoords(point.X, point.Y, unit, scale);
									}
									// A polyline whose first and last page points are equal is
									// drawn as a polygon; otherwise it is drawn as open lines.
									if (pagePoints[0].Equals(pagePoints[pagePoints.Length - 1]))
									{
										Canvas.DrawPolygon(pen, pagePoints);
									}
									else
									{
										Canvas.DrawLines(pen, pagePoints);
									}
								}
							}
							else
							{
								// schraffieren
								XPen pen = new XPen(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B), penWidth);

								List<PointList> strokes = GetStrokes();
								foreach (PointList stroke in strokes)
								{
									OffsetPathBuilder builder = new OffsetPathBuilder();
									// The closed flag passed to BuildPaths is the negation of
									// Hatch.IsOpen().
									List<Contour> contours = builder.BuildPaths(stroke, Hatch.GetPattern(), !Hatch.IsOpen());
									foreach (Contour contour in contours)
									{
										List<System.Windows.Media.Media3D.Point3D> contourPoints = contour.ToPoints();
										XPoint[] pagePoints = new XPoint[contourPoints.Count];
										int index = 0;
										foreach (System.Windows.Media.Media3D.Point3D point in contourPoints)
										{
											pagePoints[index++] = ToPageCoords(point.X, point.Y, unit, scale);
										}
										if (pagePoints[0].Equals(pagePoints[pagePoints.Length - 1]))
										{
											Canvas.DrawPolygon(pen, pagePoints);
										}
										else
										{
											Canvas.DrawLines(pen, pagePoints);
										}
									}
								}
							}
							// Decorations are drawn over the hatch, and the return skips the
							// fallback.
							RenderDecorations(Canvas, penWidth, unit, scale, visibleArea);
							return;
						}
					}
				}
				RenderFallback(Canvas, penWidth, unit, scale, visibleArea);
			}
		}

		/// <summary>
		/// Both render hooks are empty by default.
		/// </summary>
		protected virtual void RenderFallback(PdfSharp.Drawing.XGraphics graphics, double penWidth, TORVITRO.GraphicsUnit unit, double scale, System.Windows.Rect visibleArea)
		{
		}
		protected virtual void RenderDecorations(PdfSharp.Drawing.XGraphics graphics, double penWidth, TORVITRO.GraphicsUnit unit, double scale, System.Windows.Rect visibleArea)
		{
		}

		#region Zoom
		// alle Werte übergeben
		public virtual void SetOffset(double scaleX, double scaleY)
		{
			// ScaleY also sets the pen width in Render; UpdateLayout runs after both values are
			// stored.
			Scale = scaleX;
			ScaleY = scaleY;

			UpdateLayout();
		}
		#endregion Zoom
	}
}
