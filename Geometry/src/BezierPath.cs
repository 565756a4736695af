/*
 * Stores a glyph outline as figures of cubic Bezier points and flattens them into polylines. The
 * parameterised constructor creates the figure list, and the parameterless one leaves it null.
 * BeginFigure must run before AddPoint or CloseFigure, because both write to the figure it starts.
 * GetSmoothedFigure reads the stored points four at a time and turns each run into either a
 * straight line or sampled curve points. FlipVertically rewrites the stored points in place, so it
 * changes what later flattening returns.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class BezierPath
	{
		/// <summary>
		/// Each inner list is one figure laid out as start, control1, control2, end, and each later
		/// segment reuses the previous end, so segments begin at indexes 0, 3, 6 and so on.
		/// </summary>
		protected List<List<Point>> figures;

		/// <summary>
		/// The figure that AddPoint and CloseFigure write to; it is null until BeginFigure runs.
		/// </summary>
		protected List<Point> currentFigure;

		private int characterCode;

		protected int rowIndex;

		protected int columnIndex;

		private Point origin;

		private int spacing;

		private int depth;

		private Dictionary<int, double> scalars;

		private IntPtr handle;

		public List<List<Point>> GetFigures()
		{
			return this.figures;
		}

		public int GetStepCount()
		{
			return this.characterCode;
		}

		public int GetRowIndex()
		{
			return this.rowIndex;
		}

		public void SetRowIndex(int value)
		{
			this.rowIndex = value;
		}

		public int GetColumnIndex()
		{
			return this.columnIndex;
		}

		public void SetColumnIndex(int value)
		{
			this.columnIndex = value;
		}

		public Point GetOrigin()
		{
			return this.origin;
		}

		public int GetSpacing()
		{
			return this.spacing;
		}

		public int GetDepth()
		{
			return this.depth;
		}

		public BezierPath()
		{
			this.scalars = new Dictionary<int, double>();
		}

		/// <summary>
		/// The character is stored as its integer code, which GetStepCount returns.
		/// </summary>
		public BezierPath(IntPtr handle, char character, int row, int column, Point origin, int spacing, int depth)
		{
			this.figures = new List<List<Point>>();
			this.characterCode = character;
			this.rowIndex = row;
			this.columnIndex = column;
			this.origin.X = origin.X;
			this.origin.Y = origin.Y;
			this.spacing = spacing;
			this.depth = depth;
			this.scalars = new Dictionary<int, double>();
			this.handle = handle;
		}

		public void AddPoint(Point point)
		{
			this.currentFigure.Add(new Point(point.X, point.Y));
		}

		/// <summary>
		/// The new list is added to figures before it has any points, so points added afterwards
		/// appear in figures directly.
		/// </summary>
		public void BeginFigure()
		{
			this.currentFigure = new List<Point>();
			this.figures.Add(this.currentFigure);
		}

		/// <summary>
		/// If the last point differs from the first, a straight segment back to the start is
		/// appended; an empty or already closed figure is left unchanged.
		/// </summary>
		public void CloseFigure()
		{
			if (this.currentFigure.Count > 0)
			{
				Point point = this.currentFigure[this.currentFigure.Count - 1];
				if (point.X != this.currentFigure[0].X || point.Y != this.currentFigure[0].Y)
				{
					this.AddClosingLine(this.currentFigure[this.currentFigure.Count - 1], this.currentFigure[0]);
				}
			}
		}

		public virtual List<Point> GetSmoothedFigure(int index)
		{
			return this.FlattenFigure(this.figures[index]);
		}

		public void SetScalar(int key, double value)
		{
			this.scalars[key] = value;
		}

		/// <summary>
		/// A missing key is stored as 0.0 on first read, so reading also adds to the dictionary.
		/// </summary>
		public double GetScalar(int key)
		{
			if (!this.scalars.ContainsKey(key))
			{
				this.scalars[key] = 0.0;
			}
			return this.scalars[key];
		}

		/// <summary>
		/// Called with the figure's last point as start, so the figure ends with the run start,
		/// end, start, end, which FlattenFigure treats as a straight line.
		/// </summary>
		private void AddClosingLine(Point start, Point end)
		{
			this.currentFigure.Add(new Point(end.X, end.Y));
			this.currentFigure.Add(new Point(start.X, start.Y));
			this.currentFigure.Add(new Point(end.X, end.Y));
		}

		private List<Point> FlattenFigure(List<Point> points)
		{
			List<Point> list = new List<Point>();
			int segmentStart = 0;
			// A segment needs four points, so a figure with fewer than four yields an empty list;
			// for seven points the loop runs at 0 and 3.
			while (segmentStart < points.Count - 3)
			{
				Point point = points[segmentStart];
				Point point2 = points[segmentStart + 1];
				// A run of the form a, b, a, b is a straight line, so only its two endpoints are
				// kept.
				if (point.Equals(points[segmentStart + 2]) && point2.Equals(points[segmentStart + 3]))
				{
					FigureBuilder.AddUnique(list, points[segmentStart]);
					FigureBuilder.AddUnique(list, points[segmentStart + 3]);
				}
				else
				{
					FigureBuilder.AddUniqueRange(list, BezierPath.FlattenBezier(points[segmentStart], points[segmentStart + 1], points[segmentStart + 2], points[segmentStart + 3]));
				}
				segmentStart += 3;
			}
			return list;
		}

		private static List<Point> FlattenBezier(Point start, Point control1, Point control2, Point end)
		{
			List<Point> list = new List<Point>();
			// Samples are taken at t = 0, 0.125, …, 0.875, so t = 1 is not sampled and the end
			// point comes from the next segment's start.
			double sampleCount = 8.0;
			double t = 0.0;
			double step = 1.0 / sampleCount;
			// Power-form coefficients are c = 3(p1 - p0), b = 3(p2 - p1) - c and a = p3 - p0 - c -
			// b, so x(t) = a·t³ + b·t² + c·t + p0; for X values 0, 1, 2, 3 this gives c = 3, b =
			// 0, a = 0 and x(0.5) = 1.5.
			double linearX = 3.0 * (control1.X - start.X);
			double quadraticX = 3.0 * (control2.X - control1.X) - linearX;
			double linearY = 3.0 * (control1.Y - start.Y);
			double quadraticY = 3.0 * (control2.Y - control1.Y) - linearY;
			double cubicX = end.X - start.X - linearX - quadraticX;
			double cubicY = end.Y - start.Y - linearY - quadraticY;
			int sampleIndex = 0;
			while (sampleIndex < sampleCount)
			{
				double tSquared = t * t;
				double tCubed = tSquared * t;
				Point point = new Point(cubicX * tCubed + quadraticX * tSquared + linearX * t + start.X, cubicY * tCubed + quadraticY * tSquared + linearY * t + start.Y);
				// A sample equal to the one before it is skipped.
				if (list.Count == 0 || !list[list.Count - 1].Equals(point))
				{
					list.Add(point);
				}
				t += step;
				sampleIndex++;
			}
			return list;
		}

		/// <summary>
		/// Every Y is negated in place, which mirrors all figures about the X axis.
		/// </summary>
		public void FlipVertically()
		{
			foreach (List<Point> current in this.figures)
			{
				for (int i = 0; i < current.Count; i++)
				{
					current[i] = new Point(current[i].X - 0.0, 0.0 - current[i].Y);
				}
			}
		}

		internal static RowDefinitionCollection GetRowDefinitions(Grid grid, int key1, int key2)
		{
			return grid.RowDefinitions;
		}

		internal static SolidColorBrush GetDarkBlueBrush(int key1, int key2)
		{
			return Brushes.DarkBlue;
		}

		internal static SolidColorBrush GetLightGrayBrush(int key1, int key2)
		{
			return Brushes.LightGray;
		}

		internal static void ApplyWindowStyle(Window window, WindowStyle style, int key1, int key2)
		{
			window.WindowStyle = style;
		}
	}
}
