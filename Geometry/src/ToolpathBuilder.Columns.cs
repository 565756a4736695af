/*
 * Generates a scanning tool path for each grid in Layers2. A probe steps across the grid in
 * columns along X and rows along Y, the tool is tested against mesh faces stored in nearby grid
 * cells, and the hit points are collected into segment paths. Before scanning, each grid is laid
 * out and its cell size, counts, cell lists and point groups are copied into fields that the scan
 * reads. After each column, the passes are joined with lift, travel and plunge moves, reversed on
 * alternate columns when IsFilled2 is false, raised by Angle and clamped to origin.Z, then handed
 * back to the grid. A layer reporting ShapeKind.Mesh sends the whole call to BuildMesh instead.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry {
	public partial class ToolpathBuilder : SketchElement {
		/// <summary>
		/// Generate the tool paths over every sampled grid.
		/// </summary>
		private void GeneratePaths() {
			// lastUpdate is the tick baseline for throttling progress refreshes inside the scan; a
			// refresh fires only once more than updateInterval ticks have passed since it.
			int lastUpdate = TerrainRenderer.ReadTickCount(328, 282);
			int updateInterval = 100;
			isBusy = true;
			currentTool.BuildProfile(Repeat);

			// A zero diameter gives no usable cutter footprint, so generation stops after the
			// message.
			if (currentTool.Diameter == 0d) {
				Arc2.ShowMessage(StringDecoder.DecodeString2(673209398), 111, 44);
				return;
			}

			// One mesh-type layer is enough to hand the whole job to BuildMesh and skip the grid
			// scan entirely.
			foreach (Shape2 shape in Layers) {
				if (shape.Layout() == ShapeKind.Mesh) {
					BuildMesh(true);
					return;
				}
			}

			double diameter = currentTool.Diameter;
			double radius = currentTool.Diameter / 2d;

			foreach (VoxelGrid grid in Layers2) {
				Stroke.GetPageManager().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.Decode(1825513678), Label, StringDecoder.DecodeString3(1419167283), Localizer.ResourceLookup.Get(StringDecoder.DecodeString3(1419167282)), 593, 549));
				grid.SetDrawOutline(true);
				DelayHelper.Sleep(250);
				// The step starts from Speed, but ComputeLayout returns the value actually used
				// for row spacing, which may differ.
				double step = Speed;
				grid.SetTolerance(ArcShape3.ExtractZ(ref origin, 809, 840));
				grid.GetBlocks().Clear();
				grid.GetSections().Clear();
				grid.GetSections().AddRange(Layers);
				step = grid.ComputeLayout(diameter, step, Corner);

				Rect bounds = grid.GetBounds2D();
				Rect3D bounds3D = grid.GetBounds3D();
				// These fields are read by the cell-window arithmetic and face lookups in the scan
				// below, so they must be refreshed for every grid before scanning it.
				cellSize = grid.GetCellSize();
				columns = grid.GetColumnCount();
				minRow = grid.GetRowCount();
				cellSegments = grid.GetCellLists();
				Edges = grid.GetPointGroups();
				grid.SetBaseColor(FillColor);
				grid.ClearFragmentsAndGroups();

				// The scan area is the Width by Height box widened by Tolerance on both X sides
				// and by Feed on both Y sides; for example, an X of 10 from origin, Tolerance 2
				// and Width 50 give a span of 8 to 62.
				double areaLeft = CoordinateReader.ReadX(ref origin, 31, 120) - Tolerance;
				double areaBottom = MainWindow.ReadPointY(ref origin, 703, 657) - Feed;
				double areaWidth = Width + 2d * Tolerance;
				double areaHeight = Height + 2d * Feed;
				Stroke.GetPageManager().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.DecodeString4(877434076), Label, StringDecoder.Decode(1825513677), Localizer.ResourceLookup.Get(StringDecoder.Decode(1825513670)), 132, 240));

				SegmentPath path = null;
				Point3D lastPoint = new Point3D(ViewItem.ReadRectEdge(ref bounds, 959, 966), ViewItem.ReadRectEdge(ref bounds, 205, 183), MeshBuilder.GetDepth(ref bounds3D, 669, 747) + StateChangedEventArgs.GetDepth(ref bounds3D, 340, 326) + 1d);

				// When mirrored, the whole widened area is scanned; otherwise each limit is
				// combined with the matching edge of the grid bounds.
				double startX = IsMirrored ? areaLeft : Interpolator.Larger(areaLeft, ViewItem.ReadRectEdge(ref bounds, 655, 758), 885, 891);
				double startY = IsMirrored ? areaBottom : Interpolator.Larger(areaBottom, FolderNode.ReadRectEdge(ref bounds, 360, 299), 95, 81);
				double endX = IsMirrored ? areaLeft + areaWidth : PanelExtensions.Atan2OrMin(areaLeft + areaWidth, RenderBatch.GetRightEdge(ref bounds, 968, 903), 173, 161);
				double endY = IsMirrored ? areaBottom + areaHeight : PanelExtensions.Atan2OrMin(areaBottom + areaHeight, ViewItem.ReadRectEdge(ref bounds, 90, 32), 240, 252);

				bool reverse = false;
				// stepY is the row step currently in use; it drops to fineStep (step / 50, so 0.04
				// for a step of 2) while a steep height change is refined.
				double stepY = step;
				double refineCount = 50d;
				double fineStep = step / 50d;
				double refineLeft = refineCount;
				double progress = 0d;
				// total is the X extent used as the denominator of the progress percentage;
				// progress grows by Depth3 per column.
				double total = endX - startX;

				Stroke.GetPageManager().RequestNamedRefresh(PathHelper.Concat(new string[] {
					StringDecoder.DecodeString(1266591420),
					Label,
					StringDecoder.ResolveString3(1195819569),
					Localizer.ResourceLookup.Get(StringDecoder.DecodeString3(1419167266)),
					StringDecoder.DecodeString5(1122166549)
				}, 360, 284));

				double posX = startX;
				// Both scan loops also stop early once SketchElement.IsInitialized is true.
				while (posX <= endX && !SketchElement.IsInitialized) {
					List<List<SegmentPath>> groups = grid.AddGroupList();
					// Each column starts with the path returned by grid.AddPoint, which replaces
					// the current one.
					path = grid.AddPoint(path);
					progress += Depth3;

					double posY = startY;
					while (posY <= endY && !SketchElement.IsInitialized) {
						Point3D center = new Point3D(posX, posY, ArcShape3.ExtractZ(ref origin, 359, 262));
						bool hit = false;
						Box3D probe = new Box3D(posX, posY, ArcShape3.ExtractZ(ref origin, 702, 735));

						int firstColumn = ElementEventArgs.Maximum(0, (int)((CoordinateReader.ReadX(ref center, 860, 827) - radius - ViewItem.ReadRectEdge(ref bounds, 845, 820)) / cellSize) - 1, 331, 373);
						int firstRow = ElementEventArgs.Maximum(0, (int)((MainWindow.ReadPointY(ref center, 897, 943) - radius - FolderNode.ReadRectEdge(ref bounds, 296, 363)) / cellSize) - 1, 657, 687);
						int lastColumn = RecordListParser.Smallest(columns, (int)((CoordinateReader.ReadX(ref center, 487, 384) + radius - ViewItem.ReadRectEdge(ref bounds, 158, 231)) / cellSize) + 1, 272, 374);
						int lastRow = RecordListParser.Smallest(minRow, (int)((MainWindow.ReadPointY(ref center, 902, 936) + radius - FolderNode.ReadRectEdge(ref bounds, 926, 989)) / cellSize) + 1, 266, 364);

						if (firstColumn == columns) firstColumn--;
						if (firstRow == minRow) firstRow--;
						if (lastColumn <= firstColumn) lastColumn++;
						if (lastRow <= firstRow) lastRow++;

						// A flat tool may stop at the first hit only while every cell in the
						// window passes the grid's cell mask; one failing cell turns this off.
						bool flat = currentTool.get_Style() == TORVITRO.Cam.MillType.Flat;

						// A face can be listed in several cells, so this pass first clears
						// IsVisible for every face in the window. The test loop below uses the
						// flag to test each face once per probe; without the reset, flags left
						// from the previous probe position would skip faces.
						for (int column = firstColumn; column < lastColumn; column++) {
							for (int row = firstRow; row < lastRow; row++) {
								if (!grid.GetCellMask()[column][row]) flat = false;

								if (cellSegments[column] != null && cellSegments[column][row] != null) {
									foreach (MeshFace face in cellSegments[column][row]) {
										face.IsVisible = false;
									}
								}
							}
						}

						for (int column = firstColumn; column < lastColumn; column++) {
							for (int row = firstRow; row < lastRow; row++) {
								if (cellSegments[column] != null && cellSegments[column][row] != null) {
									foreach (MeshFace face in cellSegments[column][row]) {
										if (face.IsVisible) continue;

										// StepCandidate receives probe by reference, and hitPoint
										// is later built from probe's vector, so probe carries the
										// result of the face tests.
										if (currentTool.get_Segment().StepCandidate(ref probe, face)) {
											hit = true;
											if (flat) {
												Point3D vertex = face.VertexA;
												probe.WriteX(ArcShape3.ExtractZ(ref vertex, 44, 77));
												break;
											}
										}

										face.IsVisible = true;
									}
								}

								// The total > 0 check keeps the percentage from dividing by zero
								// when the scan range has no width; for example, progress 50 with
								// total 200 reports 25.
								if (TerrainRenderer.ReadTickCount(216, 138) - lastUpdate > updateInterval && total > 0d) {
									Stroke.GetPageManager().RequestNamedRefresh(ShapeChain.JoinParts(new object[] {
										StringDecoder.Decode(1825513678),
										Label,
										StringDecoder.DecodeString4(877434067),
										Localizer.ResourceLookup.Get(StringDecoder.DecodeString2(673209543)),
										StringDecoder.ResolveString3(1195819629),
										(int)(progress / total * 100d),
										StringDecoder.DecodeString3(1419167267)
									}, 391, 494));
									BoundsMath.DoEvents();
									lastUpdate = TerrainRenderer.ReadTickCount(723, 641);
								}

								// For a flat tool, one hit ends the search of the whole window,
								// not just the current row.
								if (hit && flat) break;
							}

							if (hit && flat) break;
						}

						if (hit) {
							Point3D hitPoint = PointMath.ToPoint(probe.GetVector());

							// The first hit of a path is stored as a zero-length segment, so later
							// segments have a start point to chain from.
							if (path.Count == 0) {
								path.Add(new Arc2(hitPoint, hitPoint, null));
								lastPoint = hitPoint;
							} else if (MeshBuilder.AbsoluteValue(ArcShape3.ExtractZ(ref lastPoint, 33, 64) - ArcShape3.ExtractZ(ref hitPoint, 170, 203), 68, 94) > radius) {
								if (stepY == step) {
									stepY = fineStep;
									posY = MainWindow.ReadPointY(ref lastPoint, 54, 81) - stepY;
									refineLeft = refineCount;
								} else {
									path.Add(new Arc2(lastPoint, hitPoint, null));
									lastPoint = hitPoint;
								}
							} else if (ScriptEditorControl.ArePointsEqual(lastPoint, hitPoint, 435, 478)) {
								// After refineCount further distinct points at the fine step, the
								// normal step is restored; the post-decrement means the check sees
								// the value before counting down.
								if (stepY == fineStep && refineLeft-- == 0d) stepY = step;
								path.Add(new Arc2(lastPoint, hitPoint, null));
								lastPoint = hitPoint;
							}
						} else {
							// A miss closes the current path if it has segments and always returns
							// to the normal row step.
							if (path.Count > 0) path = grid.AddPoint(path);
							stepY = step;
						}

						// If the next step would overshoot the top of the area, the position is
						// pulled back so the increment lands exactly on the top; for example, a
						// bottom of 0, a height of 10, posY 9 and stepY 2 give posY 8, then 10.
						if (posY < areaBottom + areaHeight && posY + stepY > areaBottom + areaHeight) {
							posY = areaBottom + areaHeight - stepY;
						}
						posY += stepY;
					}

					if (IsMirrored) {
						// In mirrored mode, a column whose only path stayed empty gets one
						// straight segment spanning the full area height at the level read from
						// origin.
						if (path.Count == 0 && groups.Count == 1 && groups[0].Count > 0 && object.ReferenceEquals(groups[0][0], path)) {
							path.Add(new Arc2(new Point3D(posX, areaBottom, ArcShape3.ExtractZ(ref origin, 313, 344)), new Point3D(posX, areaBottom + areaHeight, ArcShape3.ExtractZ(ref origin, 345, 312)), null));
						} else {
							List<SegmentPath> passes = groups[0];
							for (int i = 0; i < passes.Count; i++) {
								// Empty passes are removed in place; the i-- revisits the index
								// that the next pass has shifted into.
								if (passes[i].Count == 0) passes.RemoveAt(i--);
							}

							if (passes.Count > 0 && passes[0].Count > 0) {
								Point3D firstStart = passes[0][0].StartPoint;
								if (MainWindow.ReadPointY(ref firstStart, 216, 246) > areaBottom) {
									firstStart = passes[0].GetFirst().StartPoint;
									// When the first pass starts above the area bottom, three
									// lead-in segments are prepended: down the column to one step
									// before the start, then to the start's height, then onto the
									// start. Each is inserted at index 0 in reverse, so the final
									// order is down, lower, approach.
									Arc2 down = new Arc2(new Point3D(posX, areaBottom, ArcShape3.ExtractZ(ref origin, 719, 686)), new Point3D(posX, MainWindow.ReadPointY(ref firstStart, 282, 308) - step, ArcShape3.ExtractZ(ref origin, 36, 69)), null);
									Point3D downEnd = down.EndPoint;
									Arc2 lower = new Arc2(down.EndPoint, new Point3D(CoordinateReader.ReadX(ref downEnd, 546, 581), MainWindow.ReadPointY(ref firstStart, 154, 180) - step, ArcShape3.ExtractZ(ref firstStart, 20, 117)), null);
									Arc2 approach = new Arc2(lower.EndPoint, passes[0].GetFirst().StartPoint, null);
									passes[0].Insert(0, approach);
									passes[0].Insert(0, lower);
									passes[0].Insert(0, down);
								}

								// Consecutive passes are linked by moving one step past the end,
								// lifting to the level read from origin, travelling to one step
								// before the next start, plunging to its height and entering it.
								for (int i = 0; i < passes.Count - 1; i++) {
									Point3D end = passes[i].GetLast().EndPoint;
									Point3D next = passes[i + 1].GetFirst().StartPoint;

									Arc2 up = new Arc2(end, new Point3D(posX, MainWindow.ReadPointY(ref end, 352, 334) + step, ArcShape3.ExtractZ(ref end, 449, 416)), null);
									Point3D upEnd = up.EndPoint;
									Arc2 lift = new Arc2(upEnd, new Point3D(CoordinateReader.ReadX(ref upEnd, 516, 611), MainWindow.ReadPointY(ref upEnd, 567, 537), ArcShape3.ExtractZ(ref origin, 57, 88)), null);
									Point3D liftEnd = lift.EndPoint;
									Arc2 travel = new Arc2(liftEnd, new Point3D(CoordinateReader.ReadX(ref liftEnd, 903, 992), MainWindow.ReadPointY(ref next, 109, 67) - step, ArcShape3.ExtractZ(ref origin, 157, 252)), null);
									Point3D travelEnd = travel.EndPoint;
									Arc2 plunge = new Arc2(travelEnd, new Point3D(CoordinateReader.ReadX(ref travelEnd, 406, 497), MainWindow.ReadPointY(ref travelEnd, 498, 476), ArcShape3.ExtractZ(ref next, 472, 441)), null);
									Arc2 enter = new Arc2(plunge.EndPoint, next, null);

									passes[i].Add(up);
									passes[i].Add(lift);
									passes[i].Add(travel);
									passes[i].Add(plunge);
									passes[i].Add(enter);
								}

								Point3D lastEnd = passes[passes.Count - 1].GetLast().EndPoint;
								// A last pass ending below the top is extended with a step up, a
								// lift and an exit at the top of the area.
								if (MainWindow.ReadPointY(ref lastEnd, 46, 0) < areaBottom + areaHeight) {
									Arc2 up = new Arc2(lastEnd, new Point3D(posX, MainWindow.ReadPointY(ref lastEnd, 396, 418) + step, ArcShape3.ExtractZ(ref lastEnd, 461, 428)), null);
									Point3D upEnd = up.EndPoint;
									Arc2 lift = new Arc2(upEnd, new Point3D(CoordinateReader.ReadX(ref upEnd, 753, 662), MainWindow.ReadPointY(ref upEnd, 619, 581), ArcShape3.ExtractZ(ref origin, 316, 349)), null);
									Arc2 exit = new Arc2(lift.EndPoint, new Point3D(posX, areaBottom + areaHeight, ArcShape3.ExtractZ(ref origin, 902, 999)), null);

									passes[passes.Count - 1].Add(up);
									passes[passes.Count - 1].Add(lift);
									passes[passes.Count - 1].Add(exit);
								}
							}

							// All passes are then concatenated, so a mirrored column ends as a
							// single continuous path.
							SegmentPath merged = new SegmentPath();
							foreach (SegmentPath part in passes) {
								merged.AddRange(part);
							}
							passes.Clear();
							passes.Add(merged);
						}
					} else {
						List<SegmentPath> passes = groups[0];
						for (int i = 0; i < passes.Count; i++) {
							if (passes[i].Count == 0) passes.RemoveAt(i--);
						}

						if (passes.Count > 0 && passes[0].Count > 0) {
							for (int i = 0; i < passes.Count; i++) {
								// Passes whose gap is at most 2 * Feed are bridged through the
								// level read from origin and merged; with Feed 2, a gap of 3
								// merges and a gap of 5 does not. The i-- rechecks the grown pass
								// against its new neighbour.
								if (i < passes.Count - 1 && PointMath.Distance(passes[i].GetLast().EndPoint, passes[i + 1].GetFirst().StartPoint) <= Feed * 2d) {
									Point3D end = passes[i].GetLast().EndPoint;
									passes[i].Add(new Arc2(end, new Point3D(CoordinateReader.ReadX(ref end, 576, 551), MainWindow.ReadPointY(ref end, 473, 503), ArcShape3.ExtractZ(ref origin, 57, 88)), null));

									Point3D next = passes[i + 1].GetFirst().StartPoint;
									passes[i].Add(new Arc2(passes[i].GetLast().EndPoint, new Point3D(CoordinateReader.ReadX(ref next, 70, 33), MainWindow.ReadPointY(ref next, 291, 269), ArcShape3.ExtractZ(ref origin, 304, 337)), null));
									passes[i].Add(new Arc2(passes[i].GetLast().EndPoint, passes[i + 1].GetFirst().StartPoint, null));

									passes[i].AddRange(passes[i + 1]);
									passes.RemoveAt(i + 1);
									i--;
								} else {
									// A pass that is not merged, including the last one, gets a
									// lead-in starting Feed before its start in Y and a lead-out
									// ending Feed past its end.
									Point3D start = passes[i].GetFirst().StartPoint;
									passes[i].Insert(0, new Arc2(new Point3D(CoordinateReader.ReadX(ref start, 266, 365), MainWindow.ReadPointY(ref start, 546, 524) - Feed, ArcShape3.ExtractZ(ref start, 500, 405)), start, null));

									Point3D end = passes[i].GetLast().EndPoint;
									passes[i].Add(new Arc2(end, new Point3D(CoordinateReader.ReadX(ref end, 115, 20), MainWindow.ReadPointY(ref end, 178, 156) + Feed, ArcShape3.ExtractZ(ref end, 14, 111)), null));
								}
							}
						}
					}

					// reverse flips after every column, so every other column has each pass and
					// the pass order reversed.
					if (!IsFilled2 && reverse) {
						foreach (List<SegmentPath> group in groups) {
							foreach (SegmentPath part in group) {
								part.ReverseSegments(true);
							}
							group.Reverse();
						}
					}

					if (Angle > 0d) {
						foreach (List<SegmentPath> group in groups) {
							foreach (SegmentPath part in group) {
								foreach (Arc2 segment in part) {
									// The Angle offset is added to the Z of the start, end and,
									// for curved segments, the center.
									segment.SetStartCoordinate(segment.StartPoint.Z + Angle);
									segment.SetEndCoordinate(segment.EndPoint.Z + Angle);
									if (!segment.IsStraight) {
										segment.SetCenterCoordinate(segment.CenterPoint.Z + Angle);
									}
								}
							}
						}
					}

					foreach (List<SegmentPath> group in groups) {
						foreach (SegmentPath part in group) {
							// Degenerate segments are merged before clamping, and no endpoint is
							// left below origin.Z.
							part.MergeDegenerate();
							foreach (Arc2 segment in part) {
								if (segment.StartPoint.Z < origin.Z) segment.SetStartCoordinate(origin.Z);
								if (segment.EndPoint.Z < origin.Z) segment.SetEndCoordinate(origin.Z);
							}
						}
					}

					grid.AddGroups(groups);
					if (path.Count > 0) grid.AddPoint(path);

					// The same overshoot clamp as for rows is applied to X against origin.X +
					// Width; for example, an origin X of 0, Width 100, posX 98 and Depth3 5 give
					// 95, then 100.
					if (posX < origin.X + Width && posX + Depth3 > origin.X + Width) {
						posX = origin.X + Width - Depth3;
					}

					reverse = !reverse;
					posX += Depth3;
				}

				// Empty paths are removed from every edge group, with the same index step-back as
				// above.
				foreach (List<List<SegmentPath>> edgeGroup in Edges) {
					for (int i = 0; i < edgeGroup.Count; i++) {
						List<SegmentPath> edges = edgeGroup[i];
						for (int j = 0; j < edges.Count; j++) {
							if (edges[j].Count == 0) edges.RemoveAt(j--);
						}
					}
				}

				grid.ClearCellData();
			}

			// Both flags are cleared only on this normal exit, after every grid has been
			// processed.
			isBusy = false;
			isDirty = false;
			Stroke.GetPageManager().RequestSilentRefresh();
		}
	}
}
