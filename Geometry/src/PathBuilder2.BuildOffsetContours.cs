/*
 * Builds toolpaths offset from the outlines of contour-set nodes, then emits one polyline command
 * for each contour at each cutting depth. BuildOffsetContours flattens the projected polygons and
 * offsets outer boundaries and holes by Scale in opposite directions. It feeds them to a router
 * configured from the instance flags and stores what the router returns in Entries.
 * AddLayerToolpaths then clears the segments and replays Entries at each stepped depth.
 */
namespace Geometry {
	using System;
	
	
	public partial class PathBuilder2 : ShapeElement {
		
		private void BuildOffsetContours() {
			this.IsHidden2 = true;
			this.Probe.ApplyOffset(this.Version, 1D);
			// A zero safe height after applying the offset ends the build with a message before
			// any contours are gathered.
			if ((this.Probe.GetSafeHeight() == 0D)) {
				Geometry.MultiSelectTreeView.ShowMessage(Geometry.StringDecoder.DecodeString4(978986772), 842, 846);
				return;
			}
			Geometry.OrthogonalRouter router = new Geometry.OrthogonalRouter();
			System.Collections.Generic.List<Geometry.Polygon2> polygons = new System.Collections.Generic.List<Geometry.Polygon2>();
			foreach (Geometry.PathNode node in this.pathSegments) {
				if ((node.GetAnchor() == Geometry.ShapeKind.ContourSet)) {
					polygons.AddRange(Geometry.MeshExtensions.ProjectItems(((Geometry.ContourSet)(node)).GetViewBounds()));
				}
			}
			foreach (Geometry.Polygon2 polygon in polygons) {
				// Flattens each polygon to depth 0 so offsetting and routing work in one plane;
				// clones are moved to cutting depths later.
				polygon.TransformSegments(0D);
			}
			// With Scale zero the polygons go to the router unchanged, with no outer/inner
			// grouping.
			if ((this.Scale == 0D)) {
				router.LeftOutline.AddRange(polygons);
			}
			else {
				// Each group's own outline counts as outer and its direct children as holes;
				// deeper descendants are not collected here.
				System.Collections.Generic.List<Geometry.SceneNode> groups = Geometry.PolygonClipper.WrapGroups(polygons);
				System.Collections.Generic.List<Geometry.Polygon2> innerContours = new System.Collections.Generic.List<Geometry.Polygon2>();
				System.Collections.Generic.List<Geometry.Polygon2> outerContours = new System.Collections.Generic.List<Geometry.Polygon2>();
				foreach (Geometry.SceneNode group in groups) {
					outerContours.Add(group.GetOutline());
					foreach (Geometry.SceneNode child in group.Children) {
						innerContours.Add(child.GetOutline());
					}
				}
				// Outers and holes use opposite sides with a positive magnitude: Scale -2 offsets
				// outers left by 2 and holes right by 2.
				foreach (Geometry.Polygon2 outer in outerContours) {
					if ((this.Scale < 0D)) {
						this.offsetBuilder.AppendLeftOutline(outer, (this.Scale * -1));
						router.LeftOutline.AddRange(this.offsetBuilder.get_LeftOutline());
					}
					else {
						this.offsetBuilder.AppendRightOutline(outer, this.Scale);
						router.LeftOutline.AddRange(this.offsetBuilder.get_RightOutline());
					}
				}
				foreach (Geometry.Polygon2 inner in innerContours) {
					if ((this.Scale > 0D)) {
						this.offsetBuilder.AppendLeftOutline(inner, this.Scale);
						router.LeftOutline.AddRange(this.offsetBuilder.get_LeftOutline());
					}
					else {
						this.offsetBuilder.AppendRightOutline(inner, (this.Scale * -1));
						router.LeftOutline.AddRange(this.offsetBuilder.get_RightOutline());
					}
				}
			}
			router.SetSnapping(true);
			router.SetAvoidOverlap((this.engraveMethod == TORVITRO.Cam.Engrave3DMethod.Vertical));
			router.SetUseAlternate(this.IsRounded);
			router.SetAllowDetour(this.IsInverted);
			router.SetSpacingPercent(this.cornerRadius);
			router.SetSkipCollisions(this.IsHidden);
			router.SetRepeatLayout(this.IsEnabled2);
			router.SetCompact(this.IsVisible);
			// Routing spans depth 0 to the safe height, which the earlier check made nonzero.
			router.LayoutRoutes(0D, this.Probe.GetSafeHeight(), this.Thickness);
			this.Entries = new System.Collections.Generic.List<Geometry.Polygon2>();
			this.Entries.AddRange(router.ScratchOutline);
			// The extra IsEnabled and RightOutline results are kept only when repeat layout was
			// requested.
			if (this.IsEnabled2) {
				this.Entries.AddRange(router.IsEnabled);
				this.Entries.AddRange(router.RightOutline);
			}
			this.AddLayerToolpaths();
			this.IsHidden2 = false;
		}
		
		private void AddLayerToolpaths() {
			this.ResetSegments();
			double startDepth = this.depthSettings.GetStartDepth();
			double finalDepth = this.depthSettings.GetFinalDepth();
			double stepDown = this.depthSettings.GetStepDown();
			// The first pass is one step below the start. With start 0, step 1 and final -3,
			// passes run at -1, -2 and -3. The exact hit at -3 skips the extra final pass; with
			// final -2.5 it runs after -2.
			double depth = (startDepth - stepDown);
			bool reachedFinalDepth = false;
			// If stepDown is zero or negative, the stepped passes are skipped and only the
			// final depth is cut.
			while (((stepDown > 0D) && (depth >= finalDepth))) {
				foreach (Geometry.Polygon2 entry in this.Entries) {
					Geometry.Polygon2 layer = entry.Clone();
					layer.TransformSegments(depth);
					this.Commands.Add(this.commandFactory.CreatePolyline(layer.ToPoints(), this.material));
					// An exact comparison, so any stepping that misses finalDepth falls through to
					// the final pass below.
					if ((depth == finalDepth)) {
						reachedFinalDepth = true;
					}
				}
				depth = (depth - stepDown);
			}
			if (reachedFinalDepth) {
				return;
			}
			if ((this.Entries == null)) {
				return;
			}
			foreach (Geometry.Polygon2 entry in this.Entries) {
				Geometry.Polygon2 layer = entry.Clone();
				layer.TransformSegments(finalDepth);
				this.Commands.Add(this.commandFactory.CreatePolyline(layer.ToPoints(), this.material));
			}
		}
	}
}
