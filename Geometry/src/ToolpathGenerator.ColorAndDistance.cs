/*
 * Pushes a display colour onto the toolpath's stroke meshers and fragments before running the base
 * animation, and scans the first stroke's contours for the smallest value that GetPointZ returns,
 * storing it in Gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry {
	public partial class ToolpathGenerator : Shape3D {
		//
		// 摘要:
		//     繪製
		protected override void StartAnimation() {
			if (lights != null && lights.Count > 0)
				color = lights[0].Color;

			foreach (GridMesher mesher in this.Strokes) {
				// Meshers for which this comparison returns false are left alone; only the others
				// are refilled with displayColor.
				if (!ColorPickerControl2.ColorsDiffer(mesher.FillColor(), displayColor, 547, 582))
					continue;

				mesher.FillColor(displayColor);
			}

			foreach (ResourceHandle fragment in this.Fragments) {
				scene.Draw(fragment, displayColor);
			}
			// The base call runs only after every mesher and fragment has been coloured.
			base.StartAnimation();
		}

		//
		// 摘要:
		//     重新計算並更新
		private void Refresh() {
			this.ComputeOffsets();
			this.scene.GetView().Invalidate();
		}

		//
		// 摘要:
		//     更新最近距離
		private void ComputeNearestDistance() {
			// Starting at double.MaxValue lets the first measured point replace it; with no
			// strokes, Gap stays at MaxValue.
			this.Gap = double.MaxValue;
			if (Strokes.Count <= 0)
				return;
			foreach (List<List<Contour>> group in this.Strokes[0].SegmentGroups()) {
				foreach (List<Contour> contours in group) {
					foreach (Contour contour in contours) {
						foreach (ArcEdge edge in contour) {
							Point3D start = edge.StartPoint();
							if (!(PrintSettings.GetPointZ(ref start, 657, 674) < this.Gap))
								continue;

							Point3D nearest = edge.StartPoint();
							this.Gap = PrintSettings.GetPointZ(ref nearest, 355, 336);
						}
						// Only start points are checked inside the loop, so the last edge's end
						// point is tested separately; empty contours skip it.
						if (contour.Count <= 0)
							continue;

						Point3D end = contour[contour.Count - 1].EndPoint();
						if (!(PrintSettings.GetPointZ(ref end, 968, 1019) < this.Gap))
							continue;

						Point3D last = contour[contour.Count - 1].EndPoint();
						this.Gap = PrintSettings.GetPointZ(ref last, 49, 2);
					}
				}
			}
		}
	}
}
