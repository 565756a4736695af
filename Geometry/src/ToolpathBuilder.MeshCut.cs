/*
 * Builds cut toolpaths into each voxel grid in Layers2 from the panels of the mesh layers. For
 * each grid it resets the grid's data, sets its tolerance and takes a speed from ComputeLayout. It
 * then gathers the mesh panels, optionally splits them into outlines and holes and reworks each by
 * Tolerance, and lets a DockLayout produce the segments. Those segments are resampled into
 * polylines, and every point is passed to TraceCutPath, which fills the grid's groups and current
 * path while progress text is posted to the workspace. After all grids, isBusy and isDirty are
 * cleared and a silent refresh is requested.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class ToolpathBuilder : SketchElement
	{
		private void BuildMesh(bool locked)
		{
			// lastTick is the tick count of the last progress refresh. It is passed by ref to
			// TraceCutPath, which may also move it.
			int lastTick = TerrainRenderer.ReadTickCount(620, 574);
			int interval = 100;
			isBusy = true;
			currentTool.BuildProfile(Repeat);
			
			// A zero tool diameter stops the build before any grid is touched, because the
			// diameter drives both ComputeLayout and BuildLayout.
			if (currentTool.Diameter == 0d)
			{
				Arc2.ShowMessage(StringDecoder.ResolveString2(2082973882), 965, 902);
				return;
			}
			Margin = double.MaxValue;
			
			double toolDepth = currentTool.Diameter;
			
			foreach (VoxelGrid grid in Layers2)
			{
				Stroke.GetWorkspace().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.DecryptString(65597359), Label, StringDecoder.DecodeString2(673209407), Localizer.ResourceLookup.GetTranslation(StringDecoder.DecodeString2(673209583)), 3, 119));
				
				grid.SetDrawOutline(false);
				DelayHelper.Delay(250);
				grid.ClearFragmentsAndGroups();
				
				double speed = Speed;
				
				grid.SetTolerance(ArcShape3.ExtractZ(ref origin, 252, 157));
				grid.GetBlocks().Clear();
				grid.GetSections().Clear();
				grid.GetSections().AddRange(Layers);
				// speed is replaced by the value ComputeLayout returns for this grid. That value
				// is later used both for resampling and for tracing.
				speed = grid.ComputeLayout(toolDepth, speed, Corner);
				
				bounds2 = grid.GetBounds2D();
				// The local bounds is the grid's 2D bounds adjusted by Tolerance on both axes.
				// bounds2 keeps the unadjusted rectangle and supplies the start X and Y.
				Rect bounds = grid.GetBounds2D();
				TableParser.ScaleOrInflateRect(ref bounds, Tolerance, Tolerance, 549, 633);
				
				Rect3D bounds3D = grid.GetBounds3D();
				cellSize = grid.GetCellSize();
				columns = grid.GetColumnCount();
				minRow = grid.GetRowCount();
				cellSegments = grid.GetCellLists();
				Edges = grid.GetPointGroups();
				
				grid.SetBaseColor(FillColor);
				grid.ClearFragmentsAndGroups();
				
				Stroke.GetWorkspace().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.DecodeString2(673209540), Label, StringDecoder.ResolveString2(2082973780), Localizer.ResourceLookup.GetTranslation(StringDecoder.ResolveString2(2082973770)), 476, 424));
				
				BoundsMath.Ⴈ();
				
				SegmentPath path = null;
				// The start Z is two values read from bounds3D added together plus 1.
				var position = new Point3D(ViewItem.ReadRectEdge(ref bounds2, 774, 895), ViewItem.ReadRectEdge(ref bounds2, 500, 398), MeshBuilder.GetDepth(ref bounds3D, 159, 233) + StateChangedEventArgs.GetDepth(ref bounds3D, 512, 530) + 1d);
				
				var layout = new DockLayout();
				var panels = new List<SegmentPath>();
				
				// Only layers whose Layout() is ShapeKind.Mesh contribute panels. They are copied,
				// so the changes below do not touch the layer's own points.
				foreach (Shape2 shape in Layers)
					if (shape.Layout() == ShapeKind.Mesh)
						panels.AddRange(PanelExtensions.CopyPanels(((MeshBody)shape).Points2()));
				
				foreach (SegmentPath panel in panels)
					panel.ScaleSegments(0d);
				
				// With a zero Tolerance the copied panels go to the layout unchanged. Otherwise
				// they are nested into outlines and holes first.
				if (Tolerance != 0d)
				{
					var clipper = new PolygonClipper();
					PanelExtensions.SetFlipped(panels, IsClosed2);
					
					// Each top-level node becomes an outline, and each of its direct children
					// becomes a hole. Deeper descendants are not collected.
					List<SceneNode> nodes = PolygonClipper.WrapAll(panels);
					
					var holes = new List<SegmentPath>();
					var outlines = new List<SegmentPath>();
					foreach (SceneNode node in nodes)
					{
						outlines.Add(node.AsSegmentPath());
						foreach (SceneNode child in node.Children)
							holes.Add(child.AsSegmentPath());
					}
					
					// For the same sign of Tolerance, holes get the opposite operation from
					// outlines. For example, a Tolerance of -2 sends outlines to RebuildFromCurve
					// with 2 and holes to BuildAltSegments with 2. The distance passed is always
					// positive.
					foreach (SegmentPath outline in outlines)
					{
						if (Tolerance < 0d)
						{
							clipper.RebuildFromCurve(outline, -Tolerance);
							layout.GetMainCurves().AddRange(clipper.GetMainCurves());
						}
						else
						{
							clipper.BuildAltSegments(outline, Tolerance);
							layout.GetMainCurves().AddRange(clipper.GetAltCurves());
						}
					}
					
					foreach (SegmentPath hole in holes)
					{
						if (Tolerance > 0d)
						{
							clipper.RebuildFromCurve(hole, Tolerance);
							layout.GetMainCurves().AddRange(clipper.GetMainCurves());
						}
						else
						{
							clipper.BuildAltSegments(hole, -Tolerance);
							layout.GetMainCurves().AddRange(clipper.GetAltCurves());
						}
					}
				}
				else
				{
					layout.GetMainCurves().AddRange(panels);
				}
				
				layout.SetCollapsed(true);
				layout.SetLocked(locked);
				layout.SetFloating(HasBorder);
				layout.SetEnabled(IsTwoSided);
				layout.SetSpacing(Overlap);
				layout.SetVisible(IsFilled2);
				layout.SetDirty(IsHatched);
				layout.SetMerged(IsClosed2);
				layout.BuildLayout(0d, currentTool.Diameter, Depth3);
				
				// Other segments are always cut. Pending segments and alt curves are added only
				// when IsHatched is set, which is the same flag given to SetDirty.
				var segments = new List<SegmentPath>();
				segments.AddRange(layout.GetOtherSegments());
				if (IsHatched)
				{
					segments.AddRange(layout.GetPendingSegments());
					segments.AddRange(layout.GetAltCurves());
				}
				
				// totalPoints is the sum of all resampled point counts. It is the denominator of
				// the progress percentage, so 250 done out of 1000 shows 25.
				double totalPoints = 0d, donePoints = 0d;
				
				PageManager pages = Stroke.GetWorkspace();
				pages.RequestNamedRefresh(PathHelper.JoinParts(new string[] { StringDecoder.DecodeString5(1122166550), Label, StringDecoder.ResolveString2(2082973780), Localizer.ResourceLookup.GetTranslation(StringDecoder.DecodeString(1266591307)), StringDecoder.DecryptString(65597352) }, 614, 530));
				
				var polylines = new List<List<Point3D>>();
				foreach (SegmentPath segment in segments)
				{
					List<Point3D> points = segment.AsPointList();
					points = ResamplePolyline(points, speed);
					// Empty results are dropped, because the tracing loop reads polyline[0] for
					// its start position.
					if (points.Count > 0)
						polylines.Add(points);
					totalPoints += points.Count;
				}
				
				if (segments.Count > 0)
				{
					// segmentBounds is the union of every segment's bounds. Left and top take the
					// larger of the two rectangles' edges, right and bottom are combined by the
					// helper, and width and height are measured back from left and top.
					Rect segmentBounds = segments[0].GetBounds();
					for (int index = 1; index < segments.Count; index++)
						GeometryBuffer2.UnionRect(ref segmentBounds, segments[index].GetBounds(), 899, 930);
					
					double left = Interpolator.GreaterOf(FolderNode.ReadRectEdge(ref bounds, 787, 849), FolderNode.ReadRectEdge(ref segmentBounds, 594, 528), 606, 592);
					double top = Interpolator.GreaterOf(ScriptHost2.GetRectY(ref bounds, 389, 434), ScriptHost2.GetRectY(ref segmentBounds, 941, 922), 907, 901);
					double width = PanelExtensions.Atan2OrMin(RenderBatch.GetRightEdge(ref bounds, 487, 424), RenderBatch.GetRightEdge(ref segmentBounds, 100, 43), 989, 977) - left;
					double height = PanelExtensions.Atan2OrMin(ViewItem.ReadRectEdge(ref bounds, 158, 228), ViewItem.ReadRectEdge(ref segmentBounds, 993, 923), 704, 716) - top;
					bounds = new Rect(left, top, width, height);
				}
				
				BoundsMath.Ⴈ();
				
				foreach (List<Point3D> polyline in polylines)
				{
					// SketchElement.IsInitialized acts as a stop flag. Once it is set, no further
					// polylines are started.
					if (SketchElement.IsInitialized)
						break;
					
					List<List<SegmentPath>> groups = grid.AddGroupList();
					// The current path is handed to the grid, and the path it returns is the one
					// the tracer extends.
					path = grid.AddPoint(path);
					position = polyline[0];
					
					foreach (Point3D current in polyline)
					{
						Point3D point = current;
						donePoints++;
						// Breaking here leaves the rest of this polyline untraced. Its groups and
						// path are still offset, merged and stored below.
						if (SketchElement.IsInitialized)
							break;
						
						TraceCutPath(CoordinateReader.GetXCoordinate(ref point, 987, 956), MainWindow.ReadPointY(ref point, 282, 308), bounds, grid, ref position, ArcShape3.ExtractZ(ref position, 158, 255), ref path, speed, ref lastTick, donePoints, totalPoints, interval, true);
						
						// Progress text is posted only when more than interval ticks have passed
						// since lastTick. This keeps refreshes to at most one per 100 ticks.
						if (TerrainRenderer.ReadTickCount(211, 129) - lastTick > interval)
						{
							PageManager progressPages = Stroke.GetWorkspace();
							progressPages.RequestNamedRefresh(ShapeChain.JoinParts(new object[] { StringDecoder.ResolveString2(2082973739), Label, StringDecoder.DecodeString2(673209407), Localizer.ResourceLookup.GetTranslation(StringDecoder.ResolveString3(1195819580)), StringDecoder.DecodeString3(1419167434), (int)(donePoints / totalPoints * 100d), StringDecoder.DecodeString5(1122166754) }, 300, 325));
							BoundsMath.Ⴈ();
							lastTick = TerrainRenderer.ReadTickCount(534, 580);
						}
					}
					
					// A positive Angle raises the Z of every arc's start and end in this
					// polyline's groups by that amount. Curved arcs also have their center raised.
					if (Angle > 0d)
					{
						foreach (List<SegmentPath> group in groups)
						{
							foreach (SegmentPath groupPath in group)
							{
								foreach (Arc2 arc in groupPath)
								{
									Point3D arcPoint = arc.StartPoint;
									arc.SetStartCoordinate(ArcShape3.ExtractZ(ref arcPoint, 402, 499) + Angle);
									arcPoint = arc.EndPoint;
									arc.SetEndCoordinate(ArcShape3.ExtractZ(ref arcPoint, 1018, 923) + Angle);
									if (!arc.IsStraight)
									{
										arcPoint = arc.CenterPoint;
										arc.SetCenterCoordinate(ArcShape3.ExtractZ(ref arcPoint, 1003, 906) + Angle);
									}
								}
							}
						}
					}
					
					// Only non-empty paths are merged.
					foreach (List<SegmentPath> group in groups)
						foreach (SegmentPath groupPath in group)
							if (groupPath.Count > 0)
								groupPath.MergeDegenerate();
					
					grid.AddGroups(groups);
					// The trailing path is stored only if the tracer put something into it.
					if (path.Count > 0)
						grid.AddPoint(path);
					Initializer.Ⴈ();
				}
				
				grid.ClearCellData();
				
				foreach (List<List<SegmentPath>> cell in Edges)
				{
					for (int listIndex = 0; listIndex < cell.Count; listIndex++)
					{
						List<SegmentPath> list = cell[listIndex];
						for (int pathIndex = 0; pathIndex < list.Count; pathIndex++)
						{
							// Decrementing pathIndex after RemoveAt rechecks the same index. For
							// [A, empty, empty, B], both empties are removed instead of the second
							// one being skipped.
							if (list[pathIndex].Count == 0)
								list.RemoveAt(pathIndex--);
						}
					}
				}
			}
			
			// These flags are reset only after every grid has been processed.
			isBusy = false;
			isDirty = false;
			Stroke.GetWorkspace().RequestSilentRefresh();
		}
	}
}
