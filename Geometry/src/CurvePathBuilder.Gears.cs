/*
 * Builds gear-style outlines around the origin and registers documents. BuildSegments makes one
 * cell of two arcs and two flanks and then repeats it count − 1 times, each copy rotated a further
 * stepAngle degrees. BuildCurve builds one rack tooth as a list of points and repeats it at the
 * pitch π·module. It can lift and close the outline, then wraps it in a PathShape placed on
 * ActiveChild. The activation overrides finish and invalidate activeNodes, and RegisterNode titles
 * a document before adding it to FileTree.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Media;    
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class CurvePathBuilder : CadObject
	{
		public List<PathNode> BuildSegments(double width, double count, double innerRadius)
		{
			// RequestRender is called on entry, and each of the three return paths calls
			// RequestMeasure first, so the two calls always pair up.
			RequestRender();
			var segments = new List<PathNode>();
			var center = new Point3D();
			// The negated test returns an empty list for count ≤ 1 and also for NaN, since every
			// comparison with NaN is false.
			if (!(count > 1))
			{
				RequestMeasure();
				return segments;
			}
			var toothWidth = width;
			// Example: width 10 gives toothWidth 10 and outerRadius 5 + 10 = 15; with count 4,
			// stepAngle is 90.
			var outerRadius = width / 2 + toothWidth;
			var rootRadius = innerRadius;
			var stepAngle = 360 / count;
			var upperLine = new SlopeLine(new Point3D(0, toothWidth / 2, 0), new Point3D(10, toothWidth / 2, 0));
			var upperOuter = upperLine.IntersectCircle(center, outerRadius);
			var upperInner = upperLine.IntersectCircle(center, rootRadius);
			var lowerLine = new SlopeLine(new Point3D(0, -toothWidth / 2, 0), new Point3D(10, -toothWidth / 2, 0));
			var lowerOuter = lowerLine.IntersectCircle(center, outerRadius);
			var lowerInner = lowerLine.IntersectCircle(center, rootRadius);
			Point3D outerStart;
			Point3D innerStart;
			// Both flank intersection pairs must have exactly two points; otherwise the list comes
			// back empty.
			if (upperOuter.Length == 2 && upperInner.Length == 2)
			{
				// Of the two intersections, the one whose ReadPointX value is positive is taken,
				// else the second one.
				outerStart = ScriptPanel2.ReadPointX(ref upperOuter[0], 441, 412) > 0 ? upperOuter[0] : upperOuter[1];
				innerStart = ScriptPanel2.ReadPointX(ref upperInner[0], 257, 292) > 0 ? upperInner[0] : upperInner[1];
			}
			else
			{
				RequestMeasure();
				return segments;
			}
			// The lower flank points are rotated one full step, so the cell spans from this
			// tooth's upper edge to the next tooth's lower edge.
			var outerEnd = Point3DExtensions.OffsetAlongRay(center, stepAngle, ScriptPanel2.ReadPointX(ref lowerOuter[0], 304, 277) > 0 ? lowerOuter[0] : lowerOuter[1]);
			var innerEnd = Point3DExtensions.OffsetAlongRay(center, stepAngle, ScriptPanel2.ReadPointX(ref lowerInner[0], 629, 592) > 0 ? lowerInner[0] : lowerInner[1]);
			var outerArc = ႤႠ(outerStart, outerEnd, center, false);
			var innerArc = ႤႠ(innerStart, innerEnd, center, false);
			var startFlank = ႣႠ(outerStart, innerStart);
			var endFlank = ႣႠ(outerEnd, innerEnd);
			segments.Add(outerArc);     
			segments.Add(innerArc);      
			segments.Add(startFlank);
			segments.Add(endFlank);
			// Copies are rotated by (index + 1)·stepAngle. With count 4 that is 90, 180 and 270,
			// giving 16 segments in total. A fractional count such as 4.5 gives stepAngle 80 and
			// four copies.
			for (int index = 0; index < count - 1; index++)
			{
				var rotatedOuterArc = ႤႠ(Point3DExtensions.OffsetAlongRay(center, stepAngle + index * stepAngle, outerStart), Point3DExtensions.OffsetAlongRay(center, stepAngle + index * stepAngle, outerEnd), Point3DExtensions.OffsetAlongRay(center, stepAngle + index * stepAngle, center), false);
				var rotatedInnerArc = ႤႠ(Point3DExtensions.OffsetAlongRay(center, stepAngle + index * stepAngle, innerStart), Point3DExtensions.OffsetAlongRay(center, stepAngle + index * stepAngle, innerEnd), Point3DExtensions.OffsetAlongRay(center, stepAngle + index * stepAngle, center), false);
				var rotatedStartFlank = ႣႠ(Point3DExtensions.OffsetAlongRay(center, stepAngle + index * stepAngle, outerStart), Point3DExtensions.OffsetAlongRay(center, stepAngle + index * stepAngle, innerStart));
				var rotatedEndFlank = ႣႠ(Point3DExtensions.OffsetAlongRay(center, stepAngle + index * stepAngle, outerEnd), Point3DExtensions.OffsetAlongRay(center, stepAngle + index * stepAngle, innerEnd));
				segments.Add(rotatedOuterArc);
				segments.Add(rotatedInnerArc);
				segments.Add(rotatedStartFlank);
				segments.Add(rotatedEndFlank);
			}
			RequestMeasure();
			return segments;
		}
		public PathNode BuildCurve(double module, int toothCount, double pressureAngle, double depthFactor, double baseOffset)
		{
			var step = 0.01;
			var size = module;
			// depthFactor 1 adds no depth; 1.25 with module 2 raises the tip guide from y = 4 to
			// 4.5.
			var extraDepth = depthFactor - 1;
			var origin = new Point3D();
			var flankPoint = Point3DExtensions.OffsetByPolar(origin, pressureAngle - 90, 2 * size);
			var guideLine = new SlopeLine(new Point3D(0, 2 * size, 0), new Point3D(10, 2 * size, 0));
			var flankLine = new SlopeLine(origin, flankPoint);
			// The flank runs from the origin at pressureAngle − 90 degrees and is cut at height
			// 2·module.
			flankPoint = guideLine.IntersectWith(flankLine);
			// The mirror axis sits a quarter pitch (π·module/4) from the flank midpoint. Its
			// second point is 10 higher in the second coordinate.
			var axisPoint = Point3DExtensions.OffsetByPolar(Point3DExtensions.Midpoint(origin, flankPoint), 0, Math.PI * size / 4);
			var axisEnd = new Point3D(ScriptPanel2.ReadPointX(ref axisPoint, 748, 713), PropertyEditorWindow.ReadPointY(ref axisPoint, 454, 502) + 10, 0);
			var mirrorLine = new SlopeLine(axisPoint, axisEnd);
			guideLine = new SlopeLine(new Point3D(0, 2 * size + extraDepth * size, 0), new Point3D(10, 2 * size + extraDepth * size, 0));
			flankPoint = guideLine.IntersectWith(flankLine);
			// Reflecting the tip and the origin across the axis gives the opposite flank of the
			// same tooth.
			var mirroredTop = mirrorLine.ReflectPoint(flankPoint);
			var mirroredBase = mirrorLine.ReflectPoint(origin);
			var pitchLine = new SlopeLine(new Point3D(0, size, 0), new Point3D(10, size, 0));
			pitchLine.IntersectWith(flankLine);
			var pitchPoint = pitchLine.IntersectWith(new SlopeLine(mirroredTop, mirroredBase));
			var shiftedPitch = Point3DExtensions.OffsetByPolar(pitchPoint, 0, Math.PI * size / 4);
			// toothEnd lies on y = 0. Its first coordinate comes from the ReadPointX values of
			// shiftedPitch and mirroredBase.
			var toothEnd = new Point3D(ScriptPanel2.ReadPointX(ref shiftedPitch, 436, 401) + ScriptPanel2.ReadPointX(ref shiftedPitch, 573, 536) - ScriptPanel2.ReadPointX(ref mirroredBase, 854, 883), 0, 0);
			var points = new List<Point3D>();
			points.Add(origin);
			points.Add(flankPoint);
			points.Add(mirroredTop);
			points.Add(mirroredBase);
			var arcStart = mirroredBase;
			var arcEnd = toothEnd;
			var arcCenter = Point3DExtensions.Midpoint(arcStart, arcEnd);
			// The arc centre lies on the normal to the mirrored flank at mirroredBase, so the root
			// arc leaves that flank tangentially.
			var perpendicular = new SlopeLine(mirroredTop, mirroredBase).ToPerpendicularLine(mirroredBase);
			arcCenter = perpendicular.IntersectWith(new SlopeLine(arcCenter, new Point3D(ScriptPanel2.ReadPointX(ref arcCenter, 915, 950), PropertyEditorWindow.ReadPointY(ref arcCenter, 872, 856) + 10, 0)));
			var angle = CurveGeometry.ToRadians(360 - Point3DExtensions.Bearing(arcCenter, arcStart));
			var endAngle = CurveGeometry.ToRadians(360 - Point3DExtensions.Bearing(arcCenter, arcEnd));
			// The arc is sampled in 0.2-radian steps (step·20). The do-while adds at least one
			// sample even when angle already exceeds endAngle.
			do
			{
				var x = Point3DExtensions.Distance3D(arcCenter, arcStart) * SlopeLine.Cosine(angle, 376, 259) + ScriptPanel2.ReadPointX(ref arcCenter, 313, 284);
				var y = Point3DExtensions.Distance3D(arcCenter, arcStart) * ArcSegment.ApplyTrig(angle, 141, 216) + PropertyEditorWindow.ReadPointY(ref arcCenter, 704, 752);
				points.Add(new Point3D(x, y, 0));
				angle += step * 20;
			}
			while (angle < endAngle);
			points.Add(toothEnd);
			var pitch = Math.PI * size;
			var repeated = new List<Point3D>();
			// For toothCount 3, two copies are added, shifted by pitch and 2·pitch; toothCount 1
			// or less adds none.
			for (var tooth = 1; tooth < toothCount; tooth++)
			{
				foreach (var point in points)
				{
					var current = point;
					repeated.Add(new Point3D(ScriptPanel2.ReadPointX(ref current, 281, 316) + tooth * pitch,
						PropertyEditorWindow.ReadPointY(ref current, 339, 355),
						0));
				}
			}
			points.AddRange(repeated);
			// The lift applies only when baseOffset is positive. The outline is then closed down
			// to y = 0, back to the origin, and to a copy of its first point.
			if (baseOffset > 0)
			{
				for (var index = 0; index < points.Count; index++)
				{
					var current = points[index];
					points[index] = new Point3D(ScriptPanel2.ReadPointX(ref current, 45, 8),
						PropertyEditorWindow.ReadPointY(ref current, 243, 195) + baseOffset,
						0);
				}
				points.Add(new Point3D(points[points.Count - 1].X, 0, 0));
				points.Add(new Point3D(0, 0, 0));
				points.Add(Point3DExtensions.Copy(points[0]));
			}
			var shape = new PathShape(StringDecoder.DecodeString3(1596659218), Style, true);
			shape.GetPointSet().AddRange(points);
			shape.Finish();
			shape.ApplyHostCanvas(ActiveChild);
			return shape;
		}
		public override void OnActivated()
		{
			foreach (var node in activeNodes)
			{
				// Spline, Bezier and Curve anchors are finished; every node is invalidated
				// whatever its anchor.
				if (node.GetAnchor() == ShapeKind.Spline)
				{
					node.Finish();
				}
				if (node.GetAnchor() == ShapeKind.Bezier)
				{
					node.Finish();
				}
				if (node.GetAnchor() == ShapeKind.Curve)
				{
					node.Finish();
				}
				node.Invalidate();
			}
		}
		public override void OnDeactivated()
		{
			// This mirrors OnActivated.
			foreach (var node in activeNodes)
			{
				if (node.GetAnchor() == ShapeKind.Spline)
				{
					node.Finish();
				}
				if (node.GetAnchor() == ShapeKind.Bezier)
				{
					node.Finish();
				}
				if (node.GetAnchor() == ShapeKind.Curve)
				{
					node.Finish();
				}
				node.Invalidate();
			}
		}
		public DiagramDocument RegisterNode(DiagramDocument document)
		{
			// Title fallback order: the metadata match for the current file path, then the first
			// metadata entry's ႤႠႠ, then a decoded default string.
			string title = document.Metadata.ႣႰ(DocumentManager.Instance.FilePath());
			if (title == null)
			{
				if (document.Metadata.Count > 0)
				{
					title = document.Metadata[0].ႤႠႠ();
				}
				else
				{
					title = StringDecoder.DecryptString(428063009);
				}
			}
			document.Title = ItemListEventArgs.LowerCaseText(StringExtensions2.Sanitize(title), 774, 860);
			document.IsDirty = true;
			// The selection is cleared and the document marked dirty before it is added to
			// FileTree.
			ClearSelection();
			FileTree.Instance.AddItem(document);
			return document;
		}
		/// <summary>
		/// These static helpers ignore key1 and key2 and only forward to the framework call.
		/// </summary>
		internal static void SetScrollMaximum(ScrollBar scrollBar, int maximum, int key1, int key2)
		{
			scrollBar.Maximum = maximum;
		}
		internal static void CloseStream(System.IO.Stream stream, int key1, int key2)
		{
			stream.Dispose();
		}
		internal static void AttachKeyUp(System.Windows.UIElement element, System.Windows.Input.KeyEventHandler handler, int key1, int key2)
		{
			element.KeyUp += handler;
		}
		internal static SlimDX.Matrix CreateOrthoMatrix(float width, float height, float nearPlane, float farPlane, int key1, int key2)
		{
			return SlimDX.Matrix.OrthoLH(width, height, nearPlane, farPlane);
		}
		internal static void SetLargeChange(System.Windows.Controls.Primitives.RangeBase rangeBase, double largeChange, int key1, int key2)
		{
			rangeBase.LargeChange = largeChange;
		}

		/// <summary>
		/// Forwards to the CreateElement overload that takes a centre and a direction flag;
		/// BuildSegments always passes false.
		/// </summary>
		private ArcShape ႤႠ(Point3D start, Point3D end, Point3D center, bool clockwise)
		{
			return CreateElement(start, end, center, clockwise);
		}

		/// <summary>
		/// Forwards to the two-point CreateElement overload, used for the straight flanks.
		/// </summary>
		private SweepShape ႣႠ(Point3D start, Point3D end)
		{
			return CreateElement(start, end);
		}
	}
}
