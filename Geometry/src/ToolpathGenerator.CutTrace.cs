/*
 * Traces a cutter over a grid of stored edges and builds toolpath geometry. BuildCutMoves tests a
 * tool box at (x, y) against the edges in the grid cells around that point. It then extends the
 * contour from lastPoint to the resulting position, or hands the contour to the mesher when
 * nothing is hit and IsFlipped is false. While it scans, it posts a progress percentage at
 * intervals. RebuildLayers clears every stroke, picks a size through a chain of fallbacks,
 * configures the first GridMesher from this object's fields and rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TORVITRO;
namespace Geometry {
	public partial class ToolpathGenerator : Shape3D {

		bool BuildCutMoves(double x, double y, Rect region, GridMesher mesher, ref Point3D lastPoint, double depth, ref Contour contour, double stepOver, ref int lastTick, double done, double total, int interval, bool useCells = true) {
			bool hit = false;
			Point3D center = new Point3D(x, y, origin.Z);
			Box3D tool = new Box3D(center.X, center.Y, origin.Z);

			// Cell range is center ± cutter.GetEstimatedTime() relative to bounds2, divided by
			// cellSize and padded by one cell, clamped to [0, columnCount] and [0, currentPass];
			// e.g. X 12, value 2, Left 0, cellSize 4 gives columns 1 to 4.
			int minX = Math.Max(0, (int)((center.X - cutter.GetEstimatedTime() - bounds2.Left) / cellSize) - 1);
			int minY = Math.Max(0, (int)((center.Y - cutter.GetEstimatedTime() - bounds2.Top) / cellSize) - 1);
			int maxX = Math.Min(columnCount, (int)((center.X + cutter.GetEstimatedTime() - bounds2.Left) / cellSize) + 1);
			int maxY = Math.Min(currentPass, (int)((center.Y + cutter.GetEstimatedTime() - bounds2.Top) / cellSize) + 1);
			if (minX == columnCount) {
				minX--;
			}
			if (minY == currentPass) {
				minY--;
			}
			// Guarantees at least one column and row get scanned.
			if (maxX <= minX) {
				maxX++;
			}
			if (maxY <= minY) {
				maxY++;
			}
			// The flat shortcut survives only for a flat cutter whose cells in range are all
			// reported filled by the mesher.
			bool flat = cutter.GetShapeType() == TORVITRO.Cam.MillType.Flat;
			for (int col = minX; col < maxX; col++) {
				for (int row = minY; row < maxY; row++) {
					// This first pass clears marks so the second pass tests an edge listed in
					// several cells only once.
					if (!mesher.CellFilled()[col][row])
						flat = false;
					if (gridCells[col] == null)
						continue;
					if (gridCells[col][row] == null)
						continue;
					foreach (var edge in gridCells[col][row]) {
						edge.SetMarked(false);
					}
				}
			}
			for (int col = minX; col < maxX; col++) {
				for (int row = minY; row < maxY; row++) {
					if (gridCells[col] != null && gridCells[col][row] != null) {
						foreach (var edge in gridCells[col][row]) {
							if (edge.IsMarked())
								continue;
							// On a flat cutter the first touching edge sets the tool via WriteX
							// from vertex A's Z, and the breaks at 75 and 78 end both loops.
							if (cutter.GetShape().TouchesFace(ref tool, edge)) {
								hit = true;
								if (flat) {
									tool.WriteX(edge.GetVertexA().Z);
									break;
								}
							}
							edge.SetMarked(true);
						}
					}
					// Progress fires only when total is positive; e.g. done 30, total 120 posts
					// 25, and lastTick resets.
					if (Win32Api.Gdi.CurrentTickCount(67, 95) - lastTick > interval && total > 0) {
						object[] parts = new object[7];
						parts[0] = StringDecoder.DecodeString3(1540053436);
						parts[1] = name;
						parts[2] = StringDecoder.DecodeString5(1434660363);
						parts[3] = global::Geometry.Localizer.Creator.LocalizeText(StringDecoder.Decrypt(957506231));
						parts[4] = StringDecoder.DecryptString(1890623622);
						parts[5] = (int)(done / total * 100d);
						parts[6] = StringDecoder.DecodeString(540082038);
						canvas.GetProjectDocument().NotifyNamedChange(PririTra.Script.Dot.JoinParts(parts, 535, 556));
						Diagnostics2.PumpMessages();
						lastTick = Win32Api.Gdi.CurrentTickCount(812, 816);
					}
					if (hit && flat)
						break;
				}
				if (hit && flat)
					break;
			}
			// An empty contour starts with a zero-length edge at the target; lastPoint carries the
			// end into the next call.
			if (hit) {
				Point3D target = global::Geometry.VectorMath.AsPoint3D(tool.GetVector());
				if (contour.Count != 0) {
					contour.Add(new ArcEdge(lastPoint, target, null));
				}
				else {
					contour.Add(new ArcEdge(target, target, null));
				}
				lastPoint = target;
			}
			else if (IsFlipped) {
				if (contour.Count != 0) {
					contour.Add(new ArcEdge(lastPoint, new Point3D(x, y, origin.Z), null));
				}
				else {
					contour.Add(new ArcEdge(new Point3D(x, y, origin.Z), new Point3D(x, y, origin.Z), null));
				}
				lastPoint = new Point3D(x, y, origin.Z);
			}
			else if (contour.Count > 0) {
				// The contour reference is replaced by the mesher's result; the method returns
				// true in every case.
				contour = mesher.AppendSegment(contour);
			}
			return true;
		}
		void RebuildLayers() {
			if (lights == null) {
				return;
			}
			canvas.GetProjectDocument().NotifyNamedChange(PathBuilder.JoinFour(StringDecoder.DecodeString3(1540053436), name, StringDecoder.DecodeString(540082051), global::Geometry.Localizer.Creator.LocalizeText(StringDecoder.DecodeString(540082050)), 747, 693));
			IsEnabled = false;
			// Clears the patches and solids of every stroke before rebuilding.
			foreach (var w in Strokes) {
				w.ClearPatches();
				w.Solids().Clear();
			}
			// Size falls back from Height (computed from bounds when zero) to Density, then the
			// document's bounding box, then 10.
			if (Height == 0) {
				Height = Win32Api.Gdi.Ⴃ(ref bounds, 915, 1023);
			}
			double size = Height;
			if (size == 0) {
				size = Density;
			}
			if (size == 0) {
				Rect3D extent = canvas.GetProjectDocument().GetDocument().GetBoundingBox3D();
				size = Win32Api.Gdi.Ⴃ(ref extent, 960, 940);
			}
			if (size == 0) {
				size = 10;
			}
			GridMesher mesher = null;
			// Reuses the first stroke, adding a new GridMesher only when the list is empty.
			if (Strokes.Count == 0) {
				mesher = new GridMesher();
				Strokes.Add(mesher);
			}
			else {
				mesher = Strokes[0];
			}
			mesher.Tessellator(scene);
			mesher.FillColor(base.color);
			mesher.EdgeColor(canvas.GetPathColor());
			mesher.OriginX(origin.X);
			mesher.OriginY(origin.Y);
			mesher.OriginZ(origin.Z);
			mesher.SizeX(Margin);
			mesher.SizeY(Offset);
			mesher.SizeZ(size);
			mesher.Solids().AddRange(lights);
			mesher.Rebuild(true);
			canvas.GetProjectDocument().NotifyChange();
		}
	}
}
