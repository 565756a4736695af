/*
 * Smooths a chain of arc segments by passing each consecutive pair to BuildSegments, which appends
 * into a new polygon. It then chains start points so the output is continuous, and closes it when
 * the path loops.
 */
namespace Geometry {
	using System;

	public partial class MeshSlicer {
		/// <summary>
		/// Any adjacent feature forces false; otherwise the result is true only without conflicts.
		/// </summary>
		private bool IsPointVisible(ArcSegment segment) {
			bool adjacent = this.HasAdjacentFeature(segment);
			bool conflicts = ScanForConflicts(segment);
			if (adjacent) {
				return false;
			}
			return !conflicts;
		}

		private Polygon2 BuildSmoothPath(Polygon2 polygon, double offset) {
			FileLogger.Acknowledge(StringDecoder.DecryptString2(920046653));
			// Fewer than two segments give no pair, so the input returns unchanged.
			if (polygon.Count < 2) {
				return polygon;
			}
			bool keepDirection = offset >= 0;
			// Just under a right angle.
			double angleTolerance = 1.5707963267948966 - CurveGeometry.Tolerance;
			if (this.hasLoop) {
				if (ItemEditorWindow.PointsDiffer(polygon.Last().GetStartPoint(), polygon.First().GetStartPoint(), 30, 0x6a)
					|| ItemEditorWindow.PointsDiffer(polygon.Last().GetEndPoint(), polygon.First().GetEndPoint(), 0x182, 0x1f6)) {
					// The extra first segment makes the final pair cover the wraparound join.
					polygon.Add(polygon.First().Clone());
				}
			}
			Polygon2 item = new Polygon2();
			int segmentIndex = 1;
			while (segmentIndex < polygon.Count) {
				ArcSegment previous = polygon[segmentIndex - 1];
				ArcSegment current = polygon[segmentIndex];
				this.BuildSegments(previous, current, this.contour[previous.GetOrdinal()].GetEndPoint(), angleTolerance, keepDirection, item);
				this.ThrottleUpdate();
				segmentIndex++;
			}
			if (!this.hasLoop) {
				// Open paths end with a copy of the last input segment.
				item.Add(polygon.Last().Clone());
			}
			int joinedIndex = 1;
			while (joinedIndex < item.Count) {
				item[joinedIndex].InitStartPoint(item[joinedIndex - 1].GetEndPoint());
				joinedIndex++;
			}
			if (this.hasLoop) {
				// Closes the loop onto the last segment's end.
				item[0].InitStartPoint(item.Last().GetEndPoint());
			}
			return item;
		}
	}
}
