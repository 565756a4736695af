/*
 * Moves, rotates, reflects and offsets groups of path nodes, and finds the nodes that link the
 * first two selected items. Each transform calls RequestRender, changes every node in a copy of
 * the given list, invalidates each node in the shared activeNodes collection, then calls
 * StartBackgroundLoad and RequestMeasure. During the loops, ControlHelpers.Initialize runs
 * whenever more than 250 ms of Environment.TickCount have passed since the start or the previous
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;


namespace Geometry
{
	public partial class CurvePathBuilder : CadObject
	{

		public void ApplyTransform(List<PathNode> items, Point3D lineStart, Point3D lineEnd)
		{
			var lastYield = Environment.TickCount;


			this.RequestRender();

			// The loop walks a copy, so changes to the caller's list during it cannot break
			// enumeration.
			List<PathNode> nodes = new List<PathNode>(items);

			SlopeLine throughPointToLineFlip = new SlopeLine(lineStart, lineEnd);
	
			foreach (PathNode node in nodes)
			{
				for (int index = 0; index < node.GetPointSet().Count; index++)
				{
					// Each point is overwritten in place with ReflectPoint's result for the line
					// built from lineStart and lineEnd.
					node.GetPointSet()[index] = throughPointToLineFlip.ReflectPoint(node.GetPointSet()[index]);
				}

				node.Invalidate();

				if (Environment.TickCount - lastYield > 250)
				{
					ControlHelpers.Initialize();
					lastYield = Environment.TickCount;
				}
			}

			// Every active node is invalidated, not only the moved ones.
			foreach (PathNode node in activeNodes)
			{
				node.Invalidate();

				if (Environment.TickCount - lastYield > 250)
				{
					ControlHelpers.Initialize();
					lastYield = Environment.TickCount;
				}
			}

			this.StartBackgroundLoad();
			this.RequestMeasure();

		}

		public void RotateItems(List<PathNode> items, Point3D center, double angle)
		{
			var lastYield = Environment.TickCount;

			this.RequestRender();

			List<PathNode> nodes = new List<PathNode>(items);
			// Matrix3D appends each operation in turn, so with center (10,0) and angle 90 degrees
			// the point (11,0) becomes (1,0), then (0,1), then (10,1).
			Matrix3D matrix = new Matrix3D();
			matrix.Translate(new Vector3D(-center.X, -center.Y, 0));
			matrix.Rotate(new Quaternion(new Vector3D(0, 0, 1), angle));
			matrix.Translate(new Vector3D(center.X, center.Y, 0));
			foreach (PathNode node in nodes)
			{
				node.ApplyTransform(matrix);

				if (Environment.TickCount - lastYield > 250)
				{
					ControlHelpers.Initialize();
					lastYield = Environment.TickCount;
				}
			}

			foreach (PathNode node in activeNodes)
			{
				node.Invalidate();

				if (Environment.TickCount - lastYield > 250)
				{
					ControlHelpers.Initialize();
					lastYield = Environment.TickCount;
				}
			}

			this.StartBackgroundLoad();

			this.RequestMeasure();
		}

		public void TranslateItems(List<PathNode> items, double deltaX, double deltaY)
		{
			var lastYield = Environment.TickCount;

			this.RequestRender();

			List<PathNode> nodes = new List<PathNode>(items);

			Matrix3D matrix = new Matrix3D();
			// Only X and Y shift, and Z is unchanged.
			matrix.Translate(new Vector3D(deltaX, deltaY, 0));
			foreach (PathNode node in nodes)
			{
				node.ApplyTransform(matrix);

				if (Environment.TickCount - lastYield > 250)
				{
					ControlHelpers.Initialize();
					lastYield = Environment.TickCount;
				}
			}

			foreach (PathNode node in activeNodes)
			{
				node.Invalidate();

				if (Environment.TickCount - lastYield > 250)
				{
					ControlHelpers.Initialize();
					lastYield = Environment.TickCount;
				}
			}

			this.StartBackgroundLoad();

			this.RequestMeasure();
		}

		public void OffsetItems(List<PathNode> items, double offsetX, double offsetY)
		{
			var lastYield = Environment.TickCount;

			this.RequestRender();

			List<PathNode> nodes = new List<PathNode>(items);

			foreach (PathNode node in nodes)
			{
				node.Rebuild(new Point3D(offsetX, offsetY, 0), true);

				if (Environment.TickCount - lastYield > 250)
				{
					ControlHelpers.Initialize();
					lastYield = Environment.TickCount;
				}
			}

			// This loop has no time check, so ControlHelpers.Initialize is not called while it
			// runs.
			foreach (PathNode node in activeNodes)
				node.Invalidate();

			this.StartBackgroundLoad();

			this.RequestMeasure();
		}

		public List<PathNode> GetConnectingItems(double distance)
		{
			// Fewer than two selected items gives an empty list, and items after the second are
			// never used.
			if (Selected.Count < 2)
				return new List<PathNode>();

			return SplitContour(Selected[0], Selected[1], distance);
		}


	}
}
