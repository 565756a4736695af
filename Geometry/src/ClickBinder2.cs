global using PathMath = Geometry.ClickBinder2;

using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// Outline helpers, called in the static form of PointListExtensions, and a few control
	/// helpers. PathMath is the same class under another name.
	/// </summary>
	public static class ClickBinder2
	{
		public static void ReadPoints(List<Point3D> points, BinaryReader reader)
		{
			points.ReadPoints(reader);
		}

		public static void LoadPoints(List<Point3D> points, BinaryReader reader)
		{
			points.ReadPoints(reader);
		}

		public static void WritePoints(List<Point3D> points, BinaryWriter writer)
		{
			points.WritePoints(writer);
		}

		public static void SavePoints(List<Point3D> points, BinaryWriter writer)
		{
			points.WritePoints(writer);
		}

		/// <summary>
		/// True when every point of inner lies inside outline.
		/// </summary>
		public static bool Contains(List<Point3D> outline, List<Point3D> inner)
		{
			return outline.ContainsAll(inner);
		}

		public static bool Encloses(List<Point3D> outline, List<Point3D> inner)
		{
			return outline.ContainsAll(inner);
		}

		public static bool ContainsAll(List<Point3D> outline, List<Point3D> inner)
		{
			return outline.ContainsAll(inner);
		}

		public static bool ContainsPoint(List<Point3D> outline, Point3D point)
		{
			return outline.ContainsPoint(point);
		}

		public static bool IsPointInPolygon(List<Point3D> outline, Point3D point)
		{
			return outline.ContainsPoint(point);
		}

		public static void OrientClockwise(List<Point3D> points)
		{
			points.EnsureClockwise();
		}

		public static void MakeClockwise(List<Point3D> points)
		{
			points.EnsureClockwise();
		}

		public static void OrderClockwise(List<Point3D> points)
		{
			points.EnsureClockwise();
		}

		public static void EnsureClockwise(List<Point3D> points)
		{
			points.EnsureClockwise();
		}

		public static void OrientCounterClockwise(List<Point3D> points)
		{
			points.EnsureCounterClockwise();
		}

		public static void MakeCounterClockwise(List<Point3D> points)
		{
			points.EnsureCounterClockwise();
		}

		public static void OrderCounterClockwise(List<Point3D> points)
		{
			points.EnsureCounterClockwise();
		}

		public static void EnsureCounterClockwise(List<Point3D> points)
		{
			points.EnsureCounterClockwise();
		}

		/// <summary>
		/// Drops each point that lies closer than tolerance to the one before it.
		/// </summary>
		public static void Simplify(List<Point3D> points, double tolerance)
		{
			points.RemoveClosePoints(tolerance);
		}

		internal static bool HasVertexColors(Assimp.ManagedAssimp.Mesh mesh, int set, int key1, int key2)
		{
			return mesh.HasVertexColors(set);
		}

		internal static void AttachClick(ButtonBase button, RoutedEventHandler handler, int key1, int key2)
		{
			button.Click += handler;
		}

		internal static void AddClick(ButtonBase button, RoutedEventHandler handler, int key1, int key2)
		{
			button.Click += handler;
		}

		internal static void AddClickHandler(ButtonBase button, RoutedEventHandler handler, int key1, int key2)
		{
			button.Click += handler;
		}

		internal static void SubscribeClick(ButtonBase button, RoutedEventHandler handler, int key1, int key2)
		{
			button.Click += handler;
		}

		internal static void ApplyBorderThickness(Control control, Thickness thickness, int key1, int key2)
		{
			control.BorderThickness = thickness;
		}

		internal static void SetBorderThickness(Control control, Thickness thickness, int key1, int key2)
		{
			control.BorderThickness = thickness;
		}

		internal static void SetPointX(ref Point point, double x, int key1, int key2)
		{
			point.X = x;
		}

		internal static void SetX(ref Point point, double x, int key1, int key2)
		{
			point.X = x;
		}
	}
}
