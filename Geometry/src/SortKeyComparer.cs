/*
 * Supplies comparers for sorting geometry segments and polygon nodes, an ArcSegment subclass that
 * carries a weight, and small helpers that wrap single platform calls. RectBoundsComparer orders
 * ArcSegments by values read from their bounding rectangles. SortKeyComparer orders Polygon2 nodes
 * by depth, then by how far along their item each node lies. Each static helper takes two integer
 * keys and only reaches its work once key2 XOR key1 equals the constant it expects, so callers
 * must pass a matching pair.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class RectBoundsComparer : IComparer<ArcSegment>
	{
		public int Compare(ArcSegment x, ArcSegment y)
		{
			Rect boundsX = x.GetBounds();
			// Both key pairs XOR to 50 (28^46 and 645^695), so both bounds are read through the
			// same key.
			double left = NodeComparer.GetRectX(ref boundsX, 28, 46);
			Rect boundsY = y.GetBounds();
			if (left < NodeComparer.GetRectX(ref boundsY, 645, 695))
			{
				return -1;
			}
			Rect otherBoundsX = x.GetBounds();
			double otherLeft = NodeComparer.GetRectX(ref otherBoundsX, 449, 499);
			Rect otherBoundsY = y.GetBounds();
			// This test reads X directly; if neither test holds, the segments count as equal.
			if (otherLeft > otherBoundsY.X)
			{
				return 1;
			}
			return 0;
		}
	}

	public class SortKeyComparer : IComparer<Polygon2.Node2>
	{
		public int Compare(Polygon2.Node2 x, Polygon2.Node2 y)
		{
			// Lower Depth sorts first; only nodes at the same depth reach the positional tests.
			if (x.Depth != y.Depth)
			{
				if (x.Depth >= y.Depth)
				{
					return 1;
				}
				return -1;
			}
			// Nodes at the same position compare equal before any item-specific test.
			if (ChartModel.Point3DEquals(x.Position, y.Position, 28, 116))
			{
				return 0;
			}
			// For a line item, the node farther from the item's start point sorts later.
			if (x.Item.IsLine())
			{
				if (Point3DExtensions.Distance3D(x.Item.GetStartPoint(), x.Position) > Point3DExtensions.Distance3D(y.Item.GetStartPoint(), y.Position))
				{
					return 1;
				}
				return -1;
			}
			// Builds an arc from the item's start to the node's position with the item's center
			// and direction, so a larger sweep means the node lies further along the arc.
			ArcSegment arcX = new ArcSegment(x.Item.GetStartPoint(), x.Item.GetCenterPoint(), x.Position, x.Item.Clockwise, null);
			ArcSegment arcY = new ArcSegment(y.Item.GetStartPoint(), y.Item.GetCenterPoint(), y.Position, y.Item.Clockwise, null);
			if (arcX.SweepAngle > arcY.SweepAngle)
			{
				return 1;
			}
			return -1;
		}

		internal static void SetReadOnly(TextBoxBase textBox, bool isReadOnly, int key1, int key2)
		{
			// The loop never changes the keys, so only a pair whose XOR is 8 gets past it.
			while ((key2 ^ key1) != 8)
			{
			}
			textBox.IsReadOnly = isReadOnly;
		}

		internal static double GetRectEdge(ref Rect rect, int key1, int key2)
		{
			while (true)
			{
				// A key XOR of 22 yields the width and 23 the top; no other value returns.
				switch (key2 ^ key1)
				{
				case 22:
					return rect.Width;
				case 23:
					return rect.Top;
				}
			}
		}

		internal static bool IsDateGreater(DateTime first, DateTime second, int key1, int key2)
		{
			while (true)
			{
				// A key XOR of 30 tests strict ordering, while 31 tests only inequality.
				switch (key2 ^ key1)
				{
				case 30:
					return first > second;
				case 31:
					return first != second;
				}
			}
		}

		internal static void CloseWindow(Window window, int key1, int key2)
		{
			while ((key2 ^ key1) != 87)
			{
			}
			window.Close();
		}

		internal static bool IsInDesignMode(DependencyObject element, int key1, int key2)
		{
			while ((key2 ^ key1) != 52)
			{
			}
			return DesignerProperties.GetIsInDesignMode(element);
		}
	}

	public class Edge3D : ArcSegment
	{
		/// <summary>
		/// Stays 0 when built through the two constructors that take no weight.
		/// </summary>
		public int Weight;

		/// <summary>
		/// Straight-edge form; the overloads with a center and a clockwise flag build an arc
		/// instead.
		/// </summary>
		public Edge3D(Point3D start, Point3D end, int weight)
			: base(start, end, null)
		{
			this.Weight = weight;
		}

		public Edge3D(Point3D start, Point3D center, Point3D end, bool clockwise, int weight)
			: base(start, center, end, clockwise, null)
		{
			this.Weight = weight;
		}

		public Edge3D(Point3D start, Point3D end)
			: base(start, end, null)
		{
		}

		public Edge3D(Point3D start, Point3D center, Point3D end, bool clockwise)
			: base(start, center, end, clockwise, null)
		{
		}

		internal static char[] GetInvalidFileChars(int key1, int key2)
		{
			while ((key2 ^ key1) != 85)
			{
			}
			return Path.GetInvalidFileNameChars();
		}

		internal static PririTra.Script.Point RotatePoint(PririTra.Script.Point point, double angle, int key1, int key2)
		{
			while ((key2 ^ key1) != 125)
			{
			}
			return point.rotate(angle);
		}

		internal static SlimDX.Result ApplyLight(SlimDX.Direct3D9.Device device, int index, SlimDX.Direct3D9.Light light, int key1, int key2)
		{
			// Needs a key XOR of 9; passes on the result of setting the light at the given index.
			while ((key2 ^ key1) != 9)
			{
			}
			return device.SetLight(index, light);
		}
	}
}
