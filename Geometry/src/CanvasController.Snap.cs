/*
 * Snaps a cursor position to nearby geometry while shapes are drawn or edited on the canvas, and
 * shows the snap markers and guide lines that go with it. TraceOutline does the work in three
 * passes over one working point: angle and axis snaps measured from a previous point, then
 * alignment with candidate points from the active tool, active handle or collected shapes, then a
 * perpendicular or intersection snap. IsDraggedWhileFocused keeps shapes that are being dragged
 * from snapping to themselves. Each pass reads anchorPoint, collectedItems and the mode fields,
 * and toggles the shared marker meshes and guides as its side effect.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class CanvasController : ColorPickerBase, IViewportHost
	{
		/// <summary>
		/// While the canvas has focus, the dragged shape (unless a connector is being attached) and
		/// the selected shapes give no snap points.
		/// </summary>
		private bool IsDraggedWhileFocused(Shape2 shape)
		{
			// The selected shapes are fetched again for each call, so one call per collected shape
			// in the loops below queries Target each time.
			return isCanvasFocused && ((shape == dragNode && connectorTarget == null) || Target.GetSelectedShapes().Contains(shape));
		}

		/// <summary>
		/// Returns x, y moved to the snapped position, or unchanged if nothing is within tolerance.
		/// Within this method cameraLeft, cameraRight and horizontalGuide are only ever shown,
		/// never hidden.
		/// </summary>
		private Point TraceOutline(double x, double y, bool forceSnap = false)
		{
			Point point = new Point(x, y);
			// The reference point for angle and axis snaps is StartPoint, unless a vertex of the
			// hovered shape is being edited without canvas focus. In that case it is the
			// neighbouring vertex: point 1 when vertex 0 is selected, otherwise the vertex before
			// the selected one.
			Point previous = StartPoint;
			if (!isCanvasFocused && selectedIndex != -1 && hoverNode != null && hoverNode.SegmentCount() > 1)
			{
				if (selectedIndex == 0)
				{
					previous = PointMath.ToPoint(hoverNode.GetPoint(1));
				}
				else
				{
					previous = PointMath.ToPoint(hoverNode.GetPoint(selectedIndex - 1));
				}
			}
			// Tolerance is in model units and shrinks as the scale grows: at scale 2 it is 5
			// units, at scale 0.5 it is 20.
			double tolerance = 10.0 / Model.GetScale();
			bool snapped = false;
			if (forceSnap || (currentMode == EditMode.Edit && cameraController.GetItems().Count > 0) || currentMode == EditMode.DrawLine || currentMode == EditMode.DrawPolyline || activeHandle != null || activeTool != null || isCanvasFocused || hoverNode != null || connectorTarget != null)
			{
				// On the first step of a tool there is no previous point to measure angles from,
				// so only the snaps to the zero axes are tried.
				if (activeTool != null && activeTool.GetStep() == 0)
				{
					if (Math.Abs(anchorPoint.X) < tolerance)
					{
						point = new Point(0.0, point.Y);
						snapped = true;
					}
					if (Math.Abs(anchorPoint.Y) < tolerance)
					{
						point = new Point(point.X, 0.0);
						snapped = true;
					}
				}
				else
				{
					// These checks run in order and each one overwrites point, so later matches
					// win. A 45 degree snap sets both coordinates, but a horizontal match below
					// then replaces Y with previous.Y. The zero-axis snaps come last and override
					// everything before them.
					if (Math.Abs(PointMath2.Angle(previous, anchorPoint) - 45.0) < 5.0)
					{
						Point polar = PointMath2.PolarPoint(previous, 45.0, PointMath2.Distance(previous, anchorPoint));
						point = new Point(polar.X, polar.Y);
						snapped = true;
					}
					if (Math.Abs(PointMath2.Angle(previous, anchorPoint) - 135.0) < 5.0)
					{
						Point polar = PointMath2.PolarPoint(previous, 135.0, PointMath2.Distance(previous, anchorPoint));
						point = new Point(polar.X, polar.Y);
						snapped = true;
					}
					if (Math.Abs(PointMath2.Angle(previous, anchorPoint) - 225.0) < 5.0)
					{
						Point polar = PointMath2.PolarPoint(previous, 225.0, PointMath2.Distance(previous, anchorPoint));
						point = new Point(polar.X, polar.Y);
						snapped = true;
					}
					if (Math.Abs(PointMath2.Angle(previous, anchorPoint) - 315.0) < 5.0)
					{
						Point polar = PointMath2.PolarPoint(previous, 315.0, PointMath2.Distance(previous, anchorPoint));
						point = new Point(polar.X, polar.Y);
						snapped = true;
					}
					// These compare anchorPoint, not the incoming x and y, so the test position
					// and the adjusted position can differ.
					if (Math.Abs(anchorPoint.Y - previous.Y) < tolerance)
					{
						point = new Point(point.X, previous.Y);
						snapped = true;
					}
					if (Math.Abs(anchorPoint.X - previous.X) < tolerance)
					{
						point = new Point(previous.X, point.Y);
						snapped = true;
					}
					if (Math.Abs(anchorPoint.X) < tolerance)
					{
						point = new Point(0.0, point.Y);
						snapped = true;
					}
					if (Math.Abs(anchorPoint.Y) < tolerance)
					{
						point = new Point(point.X, 0.0);
						snapped = true;
					}
				}
			}
			if (snapped)
			{
				// Only exact zero coordinates, as produced by the axis snaps, place a marker here.
				// rightMesh is skipped when leftMesh is already visible, whether it was shown just
				// now or left visible by an earlier call.
				if (point.X == 0.0)
				{
					leftMesh.SetOrigin(PointMath2.ToPoint3D(point));
					leftMesh.SetIsVisible(true);
				}
				if (point.Y == 0.0 && !leftMesh.GetIsVisible())
				{
					rightMesh.SetOrigin(PointMath2.ToPoint3D(point));
					rightMesh.SetIsVisible(true);
				}
			}
			Point3D marker = new Point3D();
			bool foundX = false;
			bool foundY = false;
			bool hasMarker = false;
			if (collectedItems.Count > 0 || activeTool != null)
			{
				// bestDx and bestDy are shared by every candidate loop below, so a later source
				// only replaces a snap when it is closer. For example, with anchor (100, 50) and
				// tolerance 5, candidates (102, 10) and (98, 45) both align in X. Their Y
				// distances are 40 and 5, so snapX ends as 98.
				double snapX = double.MaxValue;
				double snapY = double.MaxValue;
				double bestDx = double.MaxValue;
				double bestDy = double.MaxValue;
				Point3D xSource = new Point3D();
				Point3D ySource = new Point3D();
				// With an active tool, its own snap points replace the collected shapes as
				// alignment sources for this pass.
				if (activeTool != null)
				{
					foreach (Point3D candidate in activeTool.GetSnapPoints())
					{
						if (Math.Abs(candidate.X - anchorPoint.X) < tolerance && Math.Abs(candidate.Y - anchorPoint.Y) < bestDy)
						{
							bestDy = Math.Abs(candidate.Y - anchorPoint.Y);
							snapX = candidate.X;
							xSource = candidate;
							foundX = true;
						}
						if (Math.Abs(candidate.Y - anchorPoint.Y) < tolerance && Math.Abs(candidate.X - anchorPoint.X) < bestDx)
						{
							bestDx = Math.Abs(candidate.X - anchorPoint.X);
							snapY = candidate.Y;
							ySource = candidate;
							foundY = true;
						}
					}
				}
				else
				{
					foreach (Shape2 shape in collectedItems)
					{
						// The hovered shape is skipped here so that a shape does not snap to
						// itself, and so are the shapes being dragged while the canvas has focus.
						if (shape == hoverNode || this.IsDraggedWhileFocused(shape))
						{
							continue;
						}
						foreach (Point3D candidate in shape.GetPoints(-1))
						{
							if (Math.Abs(candidate.X - anchorPoint.X) < tolerance && Math.Abs(candidate.Y - anchorPoint.Y) < bestDy)
							{
								bestDy = Math.Abs(candidate.Y - anchorPoint.Y);
								snapX = candidate.X;
								xSource = candidate;
								foundX = true;
							}
							if (Math.Abs(candidate.Y - anchorPoint.Y) < tolerance && Math.Abs(candidate.X - anchorPoint.X) < bestDx)
							{
								bestDx = Math.Abs(candidate.X - anchorPoint.X);
								snapY = candidate.Y;
								ySource = candidate;
								foundY = true;
							}
						}
					}
				}
				if (activeHandle != null)
				{
					// The points of an active handle are tried in addition to the sources above,
					// and they take the place of the second pass over the collected shapes.
					foreach (Point3D candidate in activeHandle.CreatePoints())
					{
						if (Math.Abs(candidate.X - anchorPoint.X) < tolerance && Math.Abs(candidate.Y - anchorPoint.Y) < bestDy)
						{
							bestDy = Math.Abs(candidate.Y - anchorPoint.Y);
							snapX = candidate.X;
							xSource = candidate;
							foundX = true;
						}
						if (Math.Abs(candidate.Y - anchorPoint.Y) < tolerance && Math.Abs(candidate.X - anchorPoint.X) < bestDx)
						{
							bestDx = Math.Abs(candidate.X - anchorPoint.X);
							snapY = candidate.Y;
							ySource = candidate;
							foundY = true;
						}
					}
				}
				else if (forceSnap || (currentMode == EditMode.Edit && cameraController.GetItems().Count > 0) || currentMode == EditMode.DrawLine || currentMode == EditMode.DrawPolyline || activeTool != null || connectorTarget != null || isCanvasFocused || hoverNode != null)
				{
					foreach (Shape2 shape in collectedItems)
					{
						if (this.IsDraggedWhileFocused(shape))
						{
							continue;
						}
						// Unlike the first loop, the hovered shape is not skipped here; it is
						// queried with selectedIndex while every other shape is queried with -1.
						int pointIndex = (shape == hoverNode) ? selectedIndex : -1;
						foreach (Point3D candidate in shape.GetPoints(pointIndex))
						{
							if (Math.Abs(candidate.X - anchorPoint.X) < tolerance && Math.Abs(candidate.Y - anchorPoint.Y) < bestDy)
							{
								bestDy = Math.Abs(candidate.Y - anchorPoint.Y);
								snapX = candidate.X;
								xSource = candidate;
								foundX = true;
							}
							if (Math.Abs(candidate.Y - anchorPoint.Y) < tolerance && Math.Abs(candidate.X - anchorPoint.X) < bestDx)
							{
								bestDx = Math.Abs(candidate.X - anchorPoint.X);
								snapY = candidate.Y;
								ySource = candidate;
								foundY = true;
							}
						}
					}
				}
				// The perpendicular snap is tried only when nothing aligned, the active tool is
				// the anchor shape with at least one placed point, and the focused node is an
				// AngledLine whose Opacity() value is none of the listed values.
				if (!foundX && !foundY && activeTool != null && activeTool == anchorShape && focusNode != null && focusNode is AngledLine && activeTool.GetPlacedPoints().Count > 0
					&& focusNode.Opacity() != 0.0 && focusNode.Opacity() != 45.0 && focusNode.Opacity() != 90.0 && focusNode.Opacity() != 135.0
					&& focusNode.Opacity() != 225.0 && focusNode.Opacity() != 270.0 && focusNode.Opacity() != 315.0 && focusNode.Opacity() != 360.0)
				{
					Point3D start = activeTool.GetPlacedPoints()[0];
					// The cursor is projected onto the line through the tool's first placed point
					// that is perpendicular to the focused line; the projection is accepted only
					// within tolerance.
					Line2 line = new Line2(focusNode.MinPoint(), focusNode.MaxPoint());
					Line2 perpendicular = line.PerpendicularThrough(start);
					Point3D cursor = new Point3D(point.X, point.Y, 0.0);
					marker = perpendicular.ProjectPoint(cursor);
					if (PointMath.Distance(cursor, marker) < tolerance)
					{
						point = new Point(marker.X, marker.Y);
						hasMarker = true;
					}
				}
				// Intersections are searched only while at least one axis is still unsnapped and
				// no perpendicular snap was made.
				if (!hasMarker && (!foundX || !foundY))
				{
					// Every ordered pair of distinct shapes is queried, so each pair is asked both
					// ways. Splines, text, Drill2, arcs and polylines with more than 50 points are
					// left out of the search.
					for (int first = 0; first < collectedItems.Count; first++)
					{
						if (collectedItems[first] is SplineCurve || collectedItems[first] is TextShape || collectedItems[first] is Drill2 || collectedItems[first] is ArcShape2)
						{
							continue;
						}
						if (collectedItems[first] is PolylineShape && collectedItems[first].Points2().Count > 50)
						{
							continue;
						}
						for (int second = 0; second < collectedItems.Count; second++)
						{
							if (collectedItems[second] is SplineCurve || collectedItems[second] is TextShape || collectedItems[second] is Drill2 || collectedItems[second] is ArcShape2)
							{
								continue;
							}
							if (collectedItems[second] is PolylineShape && collectedItems[second].Points2().Count > 50)
							{
								continue;
							}
							if (first == second)
							{
								continue;
							}
							List<Point3D> intersections = collectedItems[first].GetSnapPoints(collectedItems[second]);
							foreach (Point3D candidate in intersections)
							{
								if (Math.Abs(candidate.X - anchorPoint.X) < tolerance && Math.Abs(candidate.Y - anchorPoint.Y) < bestDy)
								{
									bestDy = Math.Abs(candidate.Y - anchorPoint.Y);
									snapX = candidate.X;
									xSource = candidate;
									foundX = true;
								}
								if (Math.Abs(candidate.Y - anchorPoint.Y) < tolerance && Math.Abs(candidate.X - anchorPoint.X) < bestDx)
								{
									bestDx = Math.Abs(candidate.X - anchorPoint.X);
									snapY = candidate.Y;
									ySource = candidate;
									foundY = true;
								}
							}
						}
					}
					// A marker is set only if both X and Y were found, which marks a point-to-point
					// or intersection hit.
					hasMarker = foundX && foundY;
					if (hasMarker)
					{
						// snapX and snapY may come from two different candidates, so the marker
						// combines the best X alignment with the best Y alignment.
						marker = new Point3D(snapX, snapY, 0.0);
					}
				}
				// With a marker, point moves to the marker. Only the marker is shown and no
				// alignment lines are drawn.
				if (hasMarker)
				{
					point = new Point(marker.X, marker.Y);
					leftMesh.SetOrigin(marker);
					leftMesh.SetIsVisible(true);
				}
				else
				{
					// Each found axis draws a guide from the point it aligned with to the snapped
					// cursor, and places a mesh marker at that source point.
					if (foundX)
					{
						point = new Point(snapX, point.Y);
						cameraLeft.SetEndpoints(xSource, PointMath2.ToPoint3D(point));
						cameraLeft.SetIsVisible(true);
						leftMesh.SetOrigin(xSource);
						leftMesh.SetIsVisible(true);
					}
					if (foundY)
					{
						point = new Point(point.X, snapY);
						cameraRight.SetEndpoints(ySource, PointMath2.ToPoint3D(point));
						cameraRight.SetIsVisible(true);
						rightMesh.SetOrigin(ySource);
						rightMesh.SetIsVisible(true);
					}
				}
				if (foundX || foundY || hasMarker)
				{
					// The horizontal guide follows the final snapped point whenever any snap from
					// this pass applied.
					horizontalGuide.SetPosition(PointMath2.ToPoint3D(point));
					horizontalGuide.SetIsVisible(true);
				}
			}
			if (currentMode == EditMode.None)
			{
				// With no edit mode, both mesh markers are hidden whatever the passes above
				// decided. The guides are left as they were set.
				rightMesh.SetIsVisible(false);
				leftMesh.SetIsVisible(false);
			}
			return point;
		}
	}
}
