/*
 * Turns a polyline into dashed pieces and widens a contour into a triangle list for drawing.
 * BuildPaths chains ToContour and SplitDashes, cutting the line into straight edges and then
 * walking a repeating on/off length pattern along them. BuildOutline offsets each edge by half the
 * width to both sides, emits two triangles per edge, and adds filler triangles at corners where
 * the direction changes. The offset and closed settings affect only BuildOutline, which scales the
 * half width when closed is set. The static helpers pass straight through to file, string and
 * dialog calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Media3D;
using Microsoft.Win32;

namespace Geometry
{
	public class OffsetPathBuilder
	{
		public void SetOffset(double value)
		{
			this.offset = value;
		}

		public void SetClosed(bool value)
		{
			this.closed = value;
		}

		public OffsetPathBuilder()
		{
			this.offset = 1.0;
			this.closed = false;
		}

		/// <summary>
		/// Links each point to the next by a straight edge, so n points give n-1 edges; zero or one
		/// point gives an empty contour.
		/// </summary>
		private Contour ToContour(List<Point3D> points)
		{
			Contour contour = new Contour();
			bool first = true;
			Point3D previous = default(Point3D);
			foreach (Point3D point3D in points)
			{
				if (first)
				{
					previous = point3D;
					first = false;
				}
				else
				{
					contour.Add(new ArcEdge(previous, point3D, null));
					previous = point3D;
				}
			}
			return contour;
		}

		/// <summary>
		/// Gives two points per edge, start then end, so shared vertices appear twice.
		/// </summary>
		private List<Point3D> ToPointList(Contour contour)
		{
			List<Point3D> list = new List<Point3D>();
			foreach (ArcEdge edge in contour)
			{
				list.Add(edge.StartPoint());
				list.Add(edge.EndPoint());
			}
			return list;
		}

		public List<Contour> BuildPaths(List<Point3D> points, double[] pattern, bool startWithDash = true)
		{
			return this.SplitDashes(this.ToContour(points), pattern, startWithDash);
		}

		/// <summary>
		/// Edges that straddle a dash boundary are split, and the remainder replaces that edge in
		/// the passed contour, so the caller's contour is changed. With pattern {3,2} and one edge
		/// of length 4, the first dash is the first 3 units, and the remaining 1 unit starts the
		/// 2-unit gap.
		/// </summary>
		public List<Contour> SplitDashes(Contour contour, double[] pattern, bool startWithDash = true)
		{
			List<Contour> list = new List<Contour>();
			// An empty or single-entry pattern returns the contour unsplit.
			if (pattern.Length <= 1)
			{
				list.Add(contour);
				return list;
			}
			// A pattern with no entry of any length gives no dashes.
			if (Array.TrueForAll(pattern, entry => entry <= 0.0))
			{
				return list;
			}
			int patternIndex = 0;
			int edgeIndex = 0;
			bool draw = startWithDash;
			while (edgeIndex < contour.Count)
			{
				double dashLength = pattern[patternIndex];
				// A zero or negative entry takes up no length but still flips between dash and
				// gap.
				if (dashLength <= 0.0)
				{
					patternIndex++;
					if (patternIndex == pattern.Length)
					{
						patternIndex = 0;
					}
					draw = !draw;
					continue;
				}
				double length = 0.0;
				Contour dash = new Contour();
				while (length < dashLength && edgeIndex < contour.Count)
				{
					if (length + contour[edgeIndex].Length() < dashLength)
					{
						length += contour[edgeIndex].Length();
						dash.Add(contour[edgeIndex]);
						edgeIndex++;
					}
					else
					{
						Contour parts = contour[edgeIndex].DivideByLength(dashLength - length);
						length += parts[0].Length();
						dash.Add(parts[0]);
						patternIndex++;
						if (patternIndex == pattern.Length)
						{
							patternIndex = 0;
						}
						contour[edgeIndex] = parts[1];
						break;
					}
				}
				// A piece of zero length does not flip draw, so the dash/gap alternation stays in
				// step.
				if (dash.TotalLength() > 0.0)
				{
					if (draw)
					{
						list.Add(dash);
					}
					draw = !draw;
				}
			}
			return list;
		}

		public List<Point3D> BuildOutline(Contour contour, double width)
		{
			PointList points = new PointList();
			contour.EnsureOrientation(true);
			// A width of 1 or less returns the centerline edge points rather than triangles.
			if (width <= 1.0)
			{
				return this.ToPointList(contour);
			}
			double halfWidth = width / 2.0;
			if (this.closed)
			{
				halfWidth *= this.offset;
			}
			// Equal to the full width, this bounds how far a corner intersection may lie from the
			// previous side's end before the join is skipped.
			double maxDistance = 2.0 * halfWidth;
			Point3D prevLeftStart = default(Point3D);
			Point3D prevLeftEnd = default(Point3D);
			Point3D prevRightStart = default(Point3D);
			Point3D prevRightEnd = default(Point3D);
			ArcEdge previous = null;
			// When the last edge ends where the first begins, the last edge is seeded as previous
			// so the first edge also gets a corner join.
			if (contour.Count > 1)
			{
				if (PathBuilder2.PointsEqual(contour[contour.Count - 1].EndPoint(), contour[0].StartPoint(), 473, 421))
				{
					previous = contour[contour.Count - 1];
					prevLeftStart = VectorMath.PolarPoint(previous.StartPoint(), previous.SweepAngle + 90.0, halfWidth);
					prevLeftEnd = VectorMath.PolarPoint(previous.EndPoint(), previous.SweepAngle + 90.0, halfWidth);
					prevRightStart = VectorMath.PolarPoint(previous.StartPoint(), previous.SweepAngle - 90.0, halfWidth);
					prevRightEnd = VectorMath.PolarPoint(previous.EndPoint(), previous.SweepAngle - 90.0, halfWidth);
				}
			}
			foreach (ArcEdge edge in contour)
			{
				double angle = edge.SweepAngle;
				Point3D leftStart = VectorMath.PolarPoint(edge.StartPoint(), angle + 90.0, halfWidth);
				Point3D leftEnd = VectorMath.PolarPoint(edge.EndPoint(), angle + 90.0, halfWidth);
				Point3D rightStart = VectorMath.PolarPoint(edge.StartPoint(), angle - 90.0, halfWidth);
				Point3D rightEnd = VectorMath.PolarPoint(edge.EndPoint(), angle - 90.0, halfWidth);
				// Two triangles cover the quad between the left and right offset sides: leftStart,
				// leftEnd, rightStart, then rightStart, rightEnd, leftEnd.
				points.Add(leftStart);
				points.Add(leftEnd);
				points.Add(rightStart);
				points.Add(rightStart);
				points.Add(rightEnd);
				points.Add(leftEnd);
				// A join is added only where the direction changes; a side's intersection not
				// lying on both offset segments means a gap opened at the corner, filled by two
				// triangles through the edge's start point.
				if (previous != null && previous.SweepAngle != edge.SweepAngle)
				{
					ArcEdge previousSide = new ArcEdge(prevLeftStart, prevLeftEnd, null);
					ArcEdge currentSide = new ArcEdge(leftStart, leftEnd, null);
					Point3D[] intersections = previousSide.GetIntersections(currentSide);
					if (intersections.Length > 0)
					{
						if (VectorMath.Distance(prevLeftEnd, intersections[0]) < maxDistance)
						{
							if (!previousSide.ContainsPoint(intersections[0]) || !currentSide.ContainsPoint(intersections[0]))
							{
								points.Add(prevLeftEnd);
								points.Add(intersections[0]);
								points.Add(edge.StartPoint());
								points.Add(leftStart);
								points.Add(intersections[0]);
								points.Add(edge.StartPoint());
							}
						}
					}
					previousSide = new ArcEdge(prevRightStart, prevRightEnd, null);
					currentSide = new ArcEdge(rightStart, rightEnd, null);
					intersections = previousSide.GetIntersections(currentSide);
					if (intersections.Length > 0)
					{
						if (VectorMath.Distance(prevRightEnd, intersections[0]) < maxDistance)
						{
							if (!previousSide.ContainsPoint(intersections[0]) || !currentSide.ContainsPoint(intersections[0]))
							{
								points.Add(prevRightEnd);
								points.Add(intersections[0]);
								points.Add(edge.StartPoint());
								points.Add(rightStart);
								points.Add(intersections[0]);
								points.Add(edge.StartPoint());
							}
						}
					}
				}
				// These offset points become the previous sides for the next edge's join test.
				prevLeftStart = leftStart;
				prevLeftEnd = leftEnd;
				prevRightStart = rightStart;
				prevRightEnd = rightEnd;
				previous = edge;
			}
			return points;
		}

		internal static void WriteTextFile(string path, string contents, Encoding encoding, int key1, int key2)
		{
			// Overwrites any existing file at path.
			File.WriteAllText(path, contents, encoding);
		}

		internal static int IndexOfText(string text, string value, int key1, int key2)
		{
			// Returns -1 when value is not found.
			return text.IndexOf(value);
		}

		internal static string ReplaceChar(string text, char oldChar, char newChar, int key1, int key2)
		{
			return text.Replace(oldChar, newChar);
		}

		internal static void SetFilterIndex(FileDialog dialog, int index, int key1, int key2)
		{
			dialog.FilterIndex = index;
		}

		/// <summary>
		/// Multiplies the half width in BuildOutline only when closed is true; set to 1.0 by the
		/// constructor.
		/// </summary>
		private double offset;

		private bool closed;
	}
}
