/*
 * Builds tool paths over each voxel layer. Curves from the mesh sections are gathered, optionally
 * offset, partitioned by Outer into passes and flattened to points. Each point is then dropped
 * onto the mesh by casting vertical rays through the tool footprint into the grid's cells. Results
 * go back into the grid through AddPoint, AddGroupList and AddGroups. Before sampling, the grid's
 * cell size, column and row counts, cell lists and point groups are cached in opacity, hoverIndex,
 * selectedIndex, pendingSegments and nestedElements. IsBusy2 is set for the whole run, and
 * sampling stops early whenever SketchElement.IsInitialized is true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
	{
	public partial class DrawingShape : SketchElement
		{
		private void GenerateContours()
			{
			// lastTick and interval throttle the progress messages so they go out at most about
			// once per 100 ticks.
			int lastTick = TerrainRenderer.ReadTickCount(451, 401);
			int interval = 100;

			IsBusy2 = true;
			// The profile is built before the zero check, so BuildProfile also runs with a zero
			// diameter; the method then reports a message and returns without touching any layer.
			Options.BuildProfile(Options.Diameter);
			if (Options.Diameter == 0d)
				{
				Arc2.ShowMessage(StringDecoder.ResolveString3(1195819566), 351, 284);
				IsBusy2 = false;
				return;
				}

			double toolSize = Options.Diameter;
			// Height jumps larger than twice the tool diameter become two-segment dog-legs instead
			// of one slanted segment; with a diameter of 3, any change in Z above 6 counts as a
			// jump.
			double maxStep = toolSize * 2d;

			foreach (VoxelGrid grid in Layers)
				{
				Stroke.GetPageManager().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.DecodeString2(673209540), Label, StringDecoder.ResolveString2(2082973780), Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973771)), 71, 51));
				// Pauses 250 ms after posting the status text, before the layer is rebuilt.
				DelayHelper.Wait(250);
				grid.ClearFragmentsAndGroups();
				double resolution = this.lightIntensity;
				grid.SetTolerance(Interpolator.Combine(this.Thickness, ArcShape3.ExtractZ(ref origin, 486, 391), 1013, 1019));
				grid.GetBlocks().Clear();
				grid.GetSections().Clear();
				grid.GetSections().AddRange(Sections);
				// ComputeLayout returns the point spacing that FlattenCurve uses later for this
				// layer, replacing the lightIntensity value passed in.
				resolution = grid.ComputeLayout(toolSize, resolution, anchor);

				Rect bounds = grid.GetBounds2D();

				grid.GetBounds3D();
				// These cached grid values are read by the ray loop below; opacity is the cell
				// size used to turn X and Y into column and row indexes.
				opacity = grid.GetCellSize();
				hoverIndex = grid.GetColumnCount();
				selectedIndex = grid.GetRowCount();
				pendingSegments = grid.GetCellLists();
				nestedElements = grid.GetPointGroups();
				grid.SetBaseColor(FillColor);
				grid.ClearFragmentsAndGroups();
				Stroke.GetPageManager().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.DecodeString3(1419167264), Label, StringDecoder.DecryptString(65597276), Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597277)), 158, 234));

				SegmentPath currentPath = null;
				Point3D previous = default(Point3D);
				List<SegmentPath> curves = new List<SegmentPath>();
				// Only sections of kind Mesh contribute curves; other shapes in Sections are
				// ignored here.
				foreach (Shape2 shape in Sections)
					{
					if (shape.Layout() == ShapeKind.Mesh)
						{
						curves.AddRange(PanelExtensions.CopyPanels(((MeshBody)shape).Points2()));
						}
					}
				foreach (SegmentPath curve in curves)
					{
					curve.ScaleSegments(0d);
					}

				// A nonzero Stroke3 offsets the curves. PolygonClipper nests them so that
				// top-level nodes are outlines and their children are holes. The sign of Stroke3
				// picks which Inner operation each kind gets, and outlines and holes always get
				// opposite operations. The magnitude passed in is always positive: when Stroke3 is
				// -2, outlines use RebuildFromCurve with 2 and holes use BuildAltSegments with 2.
				if (Stroke3 != 0d)
					{
					PanelExtensions.SetFlipped(curves, IsClosed3);
					List<SceneNode> nodes = PolygonClipper.WrapAll(curves);
					List<SegmentPath> holes = new List<SegmentPath>();
					List<SegmentPath> outlines = new List<SegmentPath>();
					foreach (SceneNode node in nodes)
						{
						outlines.Add(node.ToSegmentPath());
						foreach (SceneNode child in node.Children)
							{
							holes.Add(child.ToSegmentPath());
							}
						}
					curves.Clear();
					foreach (SegmentPath outline in outlines)
						{
						if (Stroke3 < 0d)
							{
							Inner.RebuildFromCurve(outline, -Stroke3);
							curves.AddRange(Inner.GetMainCurves());
							}
						else
							{
							Inner.BuildAltSegments(outline, Stroke3);
							curves.AddRange(Inner.GetAltCurves());
							}
						}
					foreach (SegmentPath hole in holes)
						{
						if (Stroke3 > 0d)
							{
							Inner.RebuildFromCurve(hole, Stroke3);
							curves.AddRange(Inner.GetMainCurves());
							}
						else
							{
							Inner.BuildAltSegments(hole, -Stroke3);
							curves.AddRange(Inner.GetAltCurves());
							}
						}
					}

				PanelExtensions.SetFlipped(curves, IsClosed3);
				// PartitionAsync runs in the background, and the loop below keeps pumping messages
				// while Outer reports it is unlocked. If the stop flag is set, Outer.Refresh is
				// called on each pass.
				Outer.PartitionAsync(curves, 0d, Depth4, true);
				while (Outer.IsUnlocked())
					{
					BoundsMath.Pump();
					if (SketchElement.IsInitialized)
						{
						Outer.Refresh();
						}
					}

				// Only the alternate curves from Outer, after ApplyStyle, are sampled; empty
				// flattened paths are dropped but still add zero to totalPoints.
				List<SegmentPath> paths = ApplyStyle(Outer.GetAltCurves());
				double totalPoints = 0d;
				double donePoints = 0d;
				Stroke.GetPageManager().RequestNamedRefresh(PathHelper.Concat(new string[]
					{
					StringDecoder.DecodeString4(877434076),
					Label,
					StringDecoder.DecodeString(1266591422),
					Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597277)),
					StringDecoder.ResolveString(1296866968)
					}, 874, 798));

				List<List<Point3D>> polylines = new List<List<Point3D>>();
				foreach (SegmentPath path in paths)
					{
					List<Point3D> flattened = path.ToPointList();
					flattened = FlattenCurve(flattened, resolution);
					if (flattened.Count > 0)
						{
						polylines.Add(flattened);
						}
					totalPoints += flattened.Count;
					}

				// hits is reused for every sample point and holds pairs of [footprint probe,
				// highest mesh hit below it].
				List<Point3D[]> hits = new List<Point3D[]>(1000);
				foreach (List<Point3D> polyline in polylines)
					{
					// The stop flag only ends the polyline loop for this layer; the following
					// cleanup and the next layers still run.
					if (SketchElement.IsInitialized)
						{
						break;
						}
					List<List<SegmentPath>> groups = grid.AddGroupList();
					// Each polyline starts from the path returned by grid.AddPoint, and a new one
					// is requested whenever the tool loses the surface.
					currentPath = grid.AddPoint(currentPath);

					foreach (Point3D item in polyline)
						{
						Point3D sample = item;
						donePoints++;
						if (SketchElement.IsInitialized)
							{
							break;
							}
						double sampleX = CoordinateReader.ReadX(ref sample, 680, 719);
						double sampleY = MainWindow.ReadPointY(ref sample, 974, 992);
						// The footprint is built from the sample at Z 0, and each footprint point
						// becomes a separate vertical probe.
						List<Point3D> footprint = Options.TransformPoints(new Point3D(sampleX, sampleY, 0d));
						hits.Clear();
						// hitPoint starts at the previous target's height and is overwritten by
						// IntersectRay through its ref argument.
						Point3D hitPoint = new Point3D(sampleX, sampleY, ArcShape3.ExtractZ(ref previous, 931, 962));

						foreach (Point3D footprintPoint in footprint)
							{
							Point3D probe = footprintPoint;
							// The ray spans from 10 units above the grid top to 10 units below its
							// origin, so any face inside the grid's Z range can be hit.
							Point3D rayStart = new Point3D(CoordinateReader.ReadX(ref probe, 284, 379), MainWindow.ReadPointY(ref probe, 412, 434), grid.GetOriginZ() + grid.GetSizeZ() + 10d);
							Point3D rayEnd = new Point3D(CoordinateReader.ReadX(ref probe, 645, 738), MainWindow.ReadPointY(ref probe, 19, 61), grid.GetOriginZ() - 10d);
							// Column and row come from the probe's offset to the bounds edge
							// divided by the cell size, floored at 0. The last index is capped at
							// one past the first and at the grid count, so at most one cell is
							// examined per probe. For example, X 7.5, edge 2, cell size 1 gives
							// column 5, scanned alone.
							int firstColumn = ElementEventArgs.Maximum(0, (int)((CoordinateReader.ReadX(ref probe, 829, 858) - ViewItem.ReadRectEdge(ref bounds, 824, 833)) / opacity), 399, 433);
							int firstRow = ElementEventArgs.Maximum(0, (int)((MainWindow.ReadPointY(ref probe, 564, 538) - FolderNode.ReadRectEdge(ref bounds, 346, 281)) / opacity), 774, 824);
							int lastColumn = RecordListParser.Smallest(hoverIndex, firstColumn + 1, 370, 276);
							int lastRow = RecordListParser.Smallest(selectedIndex, firstRow + 1, 171, 205);

							// allCellsSet is true only when every scanned cell is set in the cell
							// mask; together with a hit it ends the cell scan early.
							bool allCellsSet = true;
							for (int column = firstColumn; column < lastColumn; column++)
								{
								for (int row = firstRow; row < lastRow; row++)
									{
									if (!grid.GetCellMask()[column][row])
										{
										allCellsSet = false;
										break;
										}
									}
								}

							for (int column = firstColumn; column < lastColumn; column++)
								{
								for (int row = firstRow; row < lastRow; row++)
									{
									if (pendingSegments[column] != null && pendingSegments[column][row] != null)
										{
										Point3D highest = default(Point3D);
										bool found = false;
										foreach (MeshFace face in pendingSegments[column][row])
											{
											Rect faceBounds = face.Bounds2D;
											// Probes lying exactly on a face's bounding-box edge
											// are skipped before the containment and ray tests.
											if (CoordinateReader.ReadX(ref probe, 535, 624) == FolderNode.ReadRectEdge(ref faceBounds, 169, 235))
												{
												continue;
												}
											if (CoordinateReader.ReadX(ref probe, 520, 623) == RenderBatch.GetRightEdge(ref faceBounds, 740, 683))
												{
												continue;
												}
											if (MainWindow.ReadPointY(ref probe, 406, 440) == ScriptHost2.GetRectEdge(ref faceBounds, 935, 912))
												{
												continue;
												}
											if (MainWindow.ReadPointY(ref probe, 93, 115) == ViewItem.ReadRectEdge(ref faceBounds, 287, 357))
												{
												continue;
												}
											Rect containBounds = face.Bounds2D;
											if (!SelectionWindow.RectContains(ref containBounds, CoordinateReader.ReadX(ref probe, 732, 699), MainWindow.ReadPointY(ref probe, 629, 603), 635, 595))
												{
												continue;
												}
											if (!face.IntersectRay(rayStart, rayEnd, ref hitPoint))
												{
												continue;
												}

											// A hit lying on any of the triangle's three edges is
											// discarded, so only interior hits count.
											bool onEdge = false;
											Arc2 edge = new Arc2(face.VertexA, face.VertexB, null);
											if (edge.ContainsPoint(hitPoint))
												{
												onEdge = true;
												}
											if (!onEdge)
												{
												edge = new Arc2(face.VertexB, face.VertexC, null);
												if (edge.ContainsPoint(hitPoint))
													{
													onEdge = true;
													}
												}
											if (!onEdge)
												{
												edge = new Arc2(face.VertexA, face.VertexC, null);
												if (edge.ContainsPoint(hitPoint))
													{
													onEdge = true;
													}
												}
											if (onEdge)
												{
												continue;
												}

											// Keeps the highest hit among the faces in the cell.
											// In a masked cell the first accepted face ends the
											// search.
											if (!found || ArcShape3.ExtractZ(ref highest, 613, 516) < ArcShape3.ExtractZ(ref hitPoint, 174, 207))
												{
												highest = hitPoint;
												}
											found = true;
											if (grid.GetCellMask()[column][row])
												{
												break;
												}
											}
										if (found)
											{
											hits.Add(new Point3D[] { probe, highest });
											}
										}

									// Progress is the share of sample points visited so far, sent
									// with a message pump. totalPoints is positive whenever this
									// runs, because a point is being processed.
									if (TerrainRenderer.ReadTickCount(238, 188) - lastTick > interval)
										{
										Stroke.GetPageManager().RequestNamedRefresh(ShapeChain.JoinParts(new object[]
											{
											StringDecoder.Decode(1825513678),
											Label,
											StringDecoder.DecodeString4(877434067),
											Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209543)),
											StringDecoder.ResolveString3(1195819629),
											(int)(donePoints / totalPoints * 100d),
											StringDecoder.DecodeString3(1419167267)
											}, 500, 413));
										BoundsMath.Pump();
										lastTick = TerrainRenderer.ReadTickCount(886, 804);
										}

									if (allCellsSet && hits.Count > 0)
										{
										break;
										}
									}
								if (allCellsSet && hits.Count > 0)
									{
									break;
									}
								}
							}

						// The first probe's hit is the starting target. A later hit with a higher
						// surface replaces it if its probe is not higher than the current probe,
						// or if its probe rises no more than its surface does. The target always
						// keeps the sample's X and Y and takes only Z from the hit.
						if (hits.Count > 0)
							{
							Point3D top = hits[0][0];
							Point3D target = new Point3D(sampleX, sampleY, ArcShape3.ExtractZ(ref hits[0][1], 860, 829));
							for (int index = 1; index < hits.Count; index++)
								{
								if (ArcShape3.ExtractZ(ref hits[index][1], 261, 356) > ArcShape3.ExtractZ(ref target, 432, 465))
									{
									if (!(ArcShape3.ExtractZ(ref hits[index][0], 448, 417) > ArcShape3.ExtractZ(ref top, 861, 828))
										|| ArcShape3.ExtractZ(ref hits[index][0], 143, 238) - ArcShape3.ExtractZ(ref top, 810, 843) <= ArcShape3.ExtractZ(ref hits[index][1], 749, 652) - ArcShape3.ExtractZ(ref target, 736, 641))
										{
										target = new Point3D(sampleX, sampleY, ArcShape3.ExtractZ(ref hits[index][1], 144, 241));
										top = hits[index][0];
										}
									}
								}

							// The first point of a path is stored as a zero-length segment so the
							// path has a start position.
							if (currentPath.Count == 0)
								{
								currentPath.Add(new Arc2(target, target, null));
								}
							else if (MeshBuilder.AbsoluteValue(ArcShape3.ExtractZ(ref previous, 3, 98) - ArcShape3.ExtractZ(ref target, 55, 86), 213, 207) > maxStep)
								{
								// A large drop first moves across at the old height and then down;
								// a large rise first goes straight up and then across. For
								// example, previous Z 10 and target Z 2 with maxStep 6 gives a
								// level move to the target's X and Y at Z 10, then a drop to Z 2.
								if (ArcShape3.ExtractZ(ref previous, 450, 419) > ArcShape3.ExtractZ(ref target, 1013, 916))
									{
									Point3D corner = new Point3D(CoordinateReader.ReadX(ref target, 353, 262), MainWindow.ReadPointY(ref target, 672, 654), ArcShape3.ExtractZ(ref previous, 692, 725));
									currentPath.Add(new Arc2(previous, corner, null));
									currentPath.Add(new Arc2(corner, target, null));
									}
								else if (ArcShape3.ExtractZ(ref previous, 295, 326) < ArcShape3.ExtractZ(ref target, 568, 601))
									{
									Point3D corner = new Point3D(CoordinateReader.ReadX(ref previous, 6, 97), MainWindow.ReadPointY(ref previous, 733, 755), ArcShape3.ExtractZ(ref target, 950, 983));
									currentPath.Add(new Arc2(previous, corner, null));
									currentPath.Add(new Arc2(corner, target, null));
									}
								}
							else
								{
								currentPath.Add(new Arc2(previous, target, null));
								}
							previous = target;
							}
						else if (currentPath.Count > 0)
							{
							currentPath = grid.AddPoint(currentPath);
							}
						}

					// A positive thickness raises every start, end and, for arcs, center point of
					// the grouped segments by that amount.
					if (thickness > 0d)
						{
						foreach (List<SegmentPath> group in groups)
							{
							foreach (SegmentPath run in group)
								{
								foreach (Arc2 segment in run)
									{
									Point3D corner = segment.StartPoint;
									segment.SetStartCoordinate(ArcShape3.ExtractZ(ref corner, 959, 990) + thickness);
									corner = segment.EndPoint;
									segment.SetEndCoordinate(ArcShape3.ExtractZ(ref corner, 735, 702) + thickness);
									if (!segment.IsStraight)
										{
										corner = segment.CenterPoint;
										segment.SetCenterCoordinate(ArcShape3.ExtractZ(ref corner, 161, 192) + thickness);
										}
									}
								}
							}
						}

					foreach (List<SegmentPath> group in groups)
						{
						foreach (SegmentPath run in group)
							{
							for (int index = 0; index < run.Count - 1; index++)
								{
								Point3D start = run[index].StartPoint;
								Point3D end = run[index].EndPoint;
								Point3D nextEnd = run[index + 1].EndPoint;
								// Two consecutive segments at the same height that share X, or
								// share Y, along the whole stretch are merged into one. The first
								// segment's end is extended and the index stepped back so the
								// merged segment is compared again.
								if (ArcShape3.ExtractZ(ref start, 694, 727) != ArcShape3.ExtractZ(ref end, 747, 650))
									{
									continue;
									}
								if (ArcShape3.ExtractZ(ref end, 315, 346) != ArcShape3.ExtractZ(ref nextEnd, 508, 413))
									{
									continue;
									}
								bool alignedX = CoordinateReader.ReadX(ref start, 335, 296) == CoordinateReader.ReadX(ref end, 274, 373)
									&& CoordinateReader.ReadX(ref start, 761, 670) == CoordinateReader.ReadX(ref nextEnd, 72, 47);
								bool alignedY = MainWindow.ReadPointY(ref start, 169, 135) == MainWindow.ReadPointY(ref end, 139, 165)
									&& MainWindow.ReadPointY(ref start, 849, 895) == MainWindow.ReadPointY(ref nextEnd, 1014, 984);
								if (alignedX || alignedY)
									{
									run[index].EndPoint = run[index + 1].EndPoint;
									run.RemoveAt(index + 1);
									index--;
									}
								}
							}

						// With IsLocked3 set, level stretches shorter than the tool diameter are
						// pressed to the height of the last stretch that was long enough. For
						// example, with diameter 3, a segment of length 4 at Z 5, then one of
						// length 1 at Z 7, then one at Z 5: the short Z 7 segment is set to 5. The
						// loop stops three segments before the end, so the last three are never
						// examined.
						if (IsLocked3)
							{
							foreach (SegmentPath run in group)
								{
								if (run.Count <= 0)
									{
									continue;
									}
								int runStart = 0;
								double runLength = run[0].Extent;
								Point3D level = run[0].EndPoint;
								double runZ = ArcShape3.ExtractZ(ref level, 694, 727);
								level = run[0].EndPoint;
								double previousZ = ArcShape3.ExtractZ(ref level, 791, 886);
								for (int index = 1; index < run.Count - 3; index++)
									{
									level = run[index].EndPoint;
									if (ArcShape3.ExtractZ(ref level, 640, 737) == runZ)
										{
										runLength += run[index].Extent;
										continue;
										}
									if (runLength < toolSize)
										{
										for (int flatten = runStart; flatten < index; flatten++)
											{
											run[flatten].SetStartCoordinate(previousZ);
											run[flatten].SetEndCoordinate(previousZ);
											}
										}
									else
										{
										previousZ = runZ;
										}
									runLength = run[index].Extent;
									runStart = index;
									level = run[index].EndPoint;
									runZ = ArcShape3.ExtractZ(ref level, 337, 304);
									}
								}
							}
						}

					foreach (List<SegmentPath> group in groups)
						{
						foreach (SegmentPath run in group)
							{
							if (run.Count <= 0)
								{
								continue;
								}
							run.MergeDegenerate();
							foreach (Arc2 segment in run)
								{
								// No segment end may lie below origin.Z; lower points are raised
								// to it.
								if (segment.StartPoint.Z < origin.Z)
									{
									segment.SetStartCoordinate(origin.Z);
									}
								if (segment.EndPoint.Z < origin.Z)
									{
									segment.SetEndCoordinate(origin.Z);
									}
								}
							}
						}

					for (int groupIndex = 0; groupIndex < groups.Count; groupIndex++)
						{
						for (int pathIndex = 0; pathIndex < groups[groupIndex].Count; pathIndex++)
							{
							SegmentPath candidate = groups[groupIndex][pathIndex];
							// Paths with fewer than two segments, or whose first start and last
							// end are farther apart than CurveMath.Tolerance, are removed. Only
							// closed loops stay in the groups.
							if (candidate.Count < 2)
								{
								groups[groupIndex].RemoveAt(pathIndex--);
								}
							else if (PointMath.Distance(candidate.GetFirst().StartPoint, candidate.GetLast().EndPoint) > CurveMath.Tolerance)
								{
								groups[groupIndex].RemoveAt(pathIndex--);
								}
							}
						}

					// After the groups are stored, a path still open at the end of the polyline is
					// added to the grid if it holds any segments.
					grid.AddGroups(groups);
					if (currentPath.Count > 0)
						{
						grid.AddPoint(currentPath);
						}
					}

				// Empty paths are removed from every group in the point groups cached from the
				// grid, walking back one index after each removal.
				foreach (List<List<SegmentPath>> groupSet in nestedElements)
					{
					for (int groupIndex = 0; groupIndex < groupSet.Count; groupIndex++)
						{
						List<SegmentPath> group = groupSet[groupIndex];
						for (int pathIndex = 0; pathIndex < group.Count; pathIndex++)
							{
							if (group[pathIndex].Count == 0)
								{
								group.RemoveAt(pathIndex--);
								}
							}
						}
					}

				// Cell data is cleared only after every polyline of the layer has been sampled.
				grid.ClearCellData();
				}

			IsBusy2 = false;
			// Once all layers are done, the busy and changed flags are cleared and the page is
			// refreshed without a status message.
			HasChanged = false;
			Stroke.GetPageManager().RequestSilentRefresh();
			}
		}
	}
