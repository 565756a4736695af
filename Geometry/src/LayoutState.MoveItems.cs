/*
 * Rotates, shifts or moves a list of shapes, and finds a route between the first two selected
 * shapes. Each transform method runs between BeginTransform and EndTransform over a copy of the
 * given list, refreshes every selected shape, and then calls MarkChanged. RotateItems and
 * TranslateItems build one matrix from an identity matrix and apply it to each shape, while
 * MoveItems calls Reset on each shape.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class LayoutState : LayoutBase
	{
		public void RotateItems(List<Shape2> items, Point3D center, double angle)
		{
			BeginTransform();
			List<Shape2> list = new List<Shape2>(items);
			Matrix3D matrix = ArcShape3.GetIdentityMatrix(881, 786);
			// The axis (0, 0, 1) rotates in the XY plane about center, and WPF's Quaternion
			// constructor reads angle in degrees.
			CameraList.ApplyRotation(ref matrix, new Quaternion(new Vector3D(0.0, 0.0, 1.0), angle), center, 610, 632);
			foreach (Shape2 item in list)
			{
				item.ApplyTransform(matrix);
			}
			// Every member of SelectedShapes is refreshed, not only the transformed items.
			foreach (Shape2 bo in SelectedShapes)
			{
				bo.Invalidate();
			}
			EndTransform();
			MarkChanged();
		}

		public void TranslateItems(List<Shape2> items, double dx, double dy)
		{
			BeginTransform();
			List<Shape2> list = new List<Shape2>(items);
			Matrix3D matrix = ArcShape3.GetIdentityMatrix(436, 471);
			SplitScrollView.ScaleMatrix3D(ref matrix, new Vector3D(dx, dy, 0.0), 784, 796);
			foreach (Shape2 item in list)
			{
				item.ApplyTransform(matrix);
			}
			foreach (Shape2 bo in SelectedShapes)
			{
				bo.Invalidate();
			}
			EndTransform();
			MarkChanged();
		}

		public void MoveItems(List<Shape2> items, double dx, double dy)
		{
			BeginTransform();
			List<Shape2> list = new List<Shape2>(items);
			foreach (Shape2 item in list)
			{
				// Every item receives the same point (dx, dy, 0), passed with the flag set to
				// true.
				item.Reset(new Point3D(dx, dy, 0.0), true);
			}
			foreach (Shape2 bo in SelectedShapes)
			{
				bo.Invalidate();
			}
			EndTransform();
			MarkChanged();
		}

		public List<Shape2> CreateCombined(double tolerance)
		{
			// With zero or one selected shape, a new empty list is returned.
			if (selectedShapes.Count < 2)
			{
				return new List<Shape2>();
			}
			// Only the first two selected shapes are used, so a third or later selected shape is
			// ignored.
			return FindRoute(selectedShapes[0], selectedShapes[1], tolerance);
		}
	}
}
