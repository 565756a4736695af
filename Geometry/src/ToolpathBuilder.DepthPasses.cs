/*
 * Turns mesh layers into depth-stepped slot annotations. BuildPaths2 collects flattened contours,
 * optionally offsets them by Tolerance, runs them through a DockLayout configured from the
 * builder's flags and tool diameter, and stores the result in PathPoints. EmitStepPasses then
 * reads PathPoints, so it must run after that field is filled.
 */
using System.Collections.Generic;

#pragma warning disable 1591
namespace Geometry {
	public partial class ToolpathBuilder:SketchElement {

		private void BuildPaths2()
		{
			isBusy = true;
			currentTool.BuildProfile(Repeat);
			// A zero diameter ends the build before any paths are collected, leaving PathPoints as
			// it was.
			if (currentTool.Diameter == 0)
			{
				Arc2.ShowMessage(StringDecoder.DecodeString3(1419167293), 660, 727);
				return;
			}

			DockLayout layout = new DockLayout();
			List<SegmentPath> paths = new List<SegmentPath>();
			foreach (Shape2 shape in Layers)
			{
				if (shape.Layout() != ShapeKind.Mesh) { continue; }
				paths.AddRange(PanelExtensions.CopyPanels(((MeshBody)shape).Points2()));
			}
			foreach (SegmentPath path in paths)
			{
				// Paths are brought to height 0 so offsetting and layout work in one plane; each
				// pass sets its own depth later.
				path.ScaleSegments(0);
			}
			if (Tolerance != 0)
			{
				// Top-level wrapped nodes are treated as outer contours and their direct children
				// as inner ones.
				List<SceneNode> nodes = PolygonClipper.WrapAll(paths);
				List<SegmentPath> inners = new List<SegmentPath>();
				List<SegmentPath> outers = new List<SegmentPath>();
				foreach (SceneNode node in nodes)
				{
					outers.Add(node.ToPath());
					foreach (SceneNode child in node.Children)
					{
						inners.Add(child.ToPath());
					}
				}

				foreach (SegmentPath contour in outers)
				{
					// For the same Tolerance sign, outers and inners are offset in opposite
					// directions, and the offsetter is always given a positive magnitude.
					if (Tolerance < 0)
					{
						offsetter.RebuildFromCurve(contour, -Tolerance);
						layout.GetMainCurves().AddRange(offsetter.GetMainCurves());
					}
					else
					{
						offsetter.BuildAltSegments(contour, Tolerance);
						layout.GetMainCurves().AddRange(offsetter.GetAltCurves());
					}
				}
				foreach (SegmentPath contour in inners)
				{
					if (Tolerance > 0)
					{
						offsetter.RebuildFromCurve(contour, Tolerance);
						layout.GetMainCurves().AddRange(offsetter.GetMainCurves());
					}
					else
					{
						offsetter.BuildAltSegments(contour, -Tolerance);
						layout.GetMainCurves().AddRange(offsetter.GetAltCurves());
					}
				}
			}
			else
			{
				layout.GetMainCurves().AddRange(paths);
			}

			layout.SetCollapsed(true);
			layout.SetLocked(engraveMethod == TORVITRO.Cam.Engrave3DMethod.Vertical);
			layout.SetFloating(HasBorder);
			layout.SetEnabled(IsTwoSided);

			layout.SetSpacing(Overlap);
			layout.SetVisible(IsFilled2);
			layout.SetDirty(IsHatched);
			layout.SetMerged(IsClosed2);

			layout.BuildLayout(0, currentTool.Diameter, Depth3);
			PathPoints = new List<SegmentPath>();
			PathPoints.AddRange(layout.GetOtherSegments());
			// Pending and alternate segments are cut only when hatching is on.
			if (IsHatched)
			{
				PathPoints.AddRange(layout.GetPendingSegments());
				PathPoints.AddRange(layout.GetAltCurves());
			}
			EmitStepPasses();
			isBusy = false;
		}

		private void EmitStepPasses()
		{
			OnCreated();
			double from = Stroke.Style;
			double to = Stroke.Height;
			double step = Stroke.Feed;
			// The first pass is one step below the start. With Style 0, Height -3 and Feed 2,
			// passes run at -2, then -4 fails the loop test, so the block below adds the final -3
			// pass.
			double loc = from - step;
			bool reachedFinalDepth = false;

			while (loc >= to)
			{
				foreach (SegmentPath bezier in PathPoints)
				{
					SegmentPath pass = bezier.Clone();
					pass.ScaleSegments(loc);
					Annotations.Add(Material.CreateSlot(pass.ToPoints(), FillColor));
					// The flag is set only when a pass lands exactly on the final depth, which
					// suppresses the extra pass.
					if (loc == to)
					{
						reachedFinalDepth = true;
					}
				}
				loc -= step;
			}
			if (!reachedFinalDepth && PathPoints != null)
			{
				foreach (SegmentPath bezier in PathPoints)
				{
					SegmentPath pass = bezier.Clone();
					pass.ScaleSegments(to);
					Annotations.Add(Material.CreateSlot(pass.ToPoints(), FillColor));
				}
			}
		}
	}
	#pragma warning restore 1591
}
