/*
 * Builds laser-offset toolpaths for a drawing shape and turns them into rendered geometry. Rebuild
 * gathers mesh section outlines as paths, optionally offsets outlines and holes by Stroke3, then
 * hands them to Outer's asynchronous partition and pumps events until it finishes. ApplyStyle
 * orders and orients the resulting curves for the corner option, and BuildSegments stacks copies
 * of them at each step-down depth. UpdateGeometry separately refills the first voxel layer from
 * Outline2.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;


#endregion

namespace Geometry
{
	public partial class DrawingShape : SketchElement
	{
		/// <summary>
		/// Needs at least one point, since points[0] is read unconditionally. The output starts and
		/// ends with the first point, so the loop is closed. Any edge longer than maxLength gets
		/// Subdivide's points inserted before its end vertex. Example: points (0,0,0),(3,0,0) with
		/// maxLength 1 gives the start point, subdivision points, (3,0,0), further subdivision
		/// points for the 3-unit closing gap, and (0,0,0) again.
		/// </summary>
		List<Point3D> FlattenCurve(List<Point3D> points, double maxLength)
		{
			var result = new List<Point3D>();
			
			var previous = points[0];
			result.Add (previous);
			
			int index = 1;
			while (index < points.Count)
			{
				var current = points[index];

				double distance = PointMath.Distance (previous, current);
				if (distance > maxLength)
				{
					// Subdivide works on plain arrays, so both endpoints are copied into x, y, z
					// order.
					var from = new double[3];
					from [0] = previous.X;
					from [1] = previous.Y;
					from [2] = previous.Z;
					
					var to = new double[3];
					to [0] = current.X;
					to [1] = current.Y;
					to [2] = current.Z;
					
					var steps = CurveMath.Subdivide(from, to, maxLength);
					foreach(double[] step in steps)
						result.Add(new Point3D(step[0], step[1], step[2]));
				}
				
				// Original vertices are kept whether or not their edge was subdivided.
				result.Add(current);
				previous = current;
				
				index++;
			}

			// Final
			previous = points[points.Count - 1];
			var first = points[0];
			
			double closing = PointMath.Distance(previous, first);
			// When the closing gap is short, the first point is appended directly without
			// subdivision, so the output still returns to the start.
			if (closing > maxLength)
			{
				var from = new double[3];
				from [0] = previous.X;
				from [1] = previous.Y;
				from [2] = previous.Z;

				var to = new double[3];
				to [0] = first.X;
				to [1] = first.Y;
				to [2] = first.Z;
				
				var steps = CurveMath.Subdivide(from, to, maxLength);
				foreach(double[] step in steps)
					result.Add(new Point3D(step[0], step[1], step[2]));

				result.Add(first);
			}
			else
				result.Add(first);
			
			return result;
		}

		void Rebuild()
		{
			// IsBusy2 stays set through the whole rebuild, including the wait loop, and is cleared
			// on both exits.
			IsBusy2 = true;
			
			Options.BuildProfile(Options.Diameter);
			// A zero diameter after BuildProfile aborts the rebuild before any paths are touched;
			// IsBusy2 is cleared on this path.
			if (Options.Diameter == 0)
			{
				Arc2.ShowMessage("Laser Offset Failed! (NO POINT)", 608, 547);
				IsBusy2 = false;
				return;
			}

			var paths = new List<SegmentPath>();

			foreach (Shape2 shape in Sections)
			{
				if (shape.Layout() == ShapeKind.Mesh)
					paths.AddRange(PanelExtensions.CopyPanels(((MeshBody)shape).Points2()));
			}
			// Each copied path is scaled with 0 before offsetting, while BuildSegments later
			// scales clones with each cut depth.
			foreach(SegmentPath path in paths)
				path.ScaleSegments(0);

			if (Stroke3 != 0)
			{
				PanelExtensions.SetFlipped(paths, IsClosed3);

				// WrapAll nests paths. Only top-level nodes become outlines, and only their direct
				// children are read as holes.
				var nodes = PolygonClipper.WrapAll (paths);
				
				var holes = new List<SegmentPath>();
				var outlines = new List<SegmentPath>();
				
				foreach (var node in nodes)
				{
					outlines.Add(node.GetPath());
					
					foreach (var child in node.Children)
						holes.Add(child.GetPath());
				}
				
				paths.Clear();
				
				// Outlines and holes take opposite builders for the same Stroke3 sign, so they are
				// offset in opposite senses. Example: Stroke3 = -2 sends outlines to
				// RebuildFromCurve(outline, 2) and holes to BuildAltSegments(hole, 2).
				foreach (var outline in outlines)
				{
					if (Stroke3 < 0)
					{
						Inner.RebuildFromCurve(outline, -Stroke3);
						paths.AddRange(Inner.GetMainCurves());
					}
					else
					{
						Inner.BuildAltSegments(outline, Stroke3);
						paths.AddRange(Inner.GetAltCurves());
					}
				}
				
				foreach (var hole in holes)
				{
					if (Stroke3 > 0)
					{
						Inner.RebuildFromCurve(hole, Stroke3);
						paths.AddRange(Inner.GetMainCurves());
					}
					else
					{
						Inner.BuildAltSegments(hole, -Stroke3);
						paths.AddRange(Inner.GetAltCurves());
					}
				}

			}

			PanelExtensions.SetFlipped(paths, IsClosed3);
			// The sign of Stroke3 was already used above, so only its magnitude is passed here.
			Outer.PartitionAsync(paths, Math.Abs(Stroke3), Depth4, true);

			// Loops while Outer reports unlocked, processing events so the asynchronous partition
			// can progress. Outer is refreshed only once SketchElement is initialized.
			while (Outer.IsUnlocked())
			{
				BoundsMath.ProcessEvents();
				if (SketchElement.IsInitialized)
					Outer.Refresh();
			}

			OutputPaths = ApplyStyle(Outer.GetAltCurves());
			BuildSegments();

			IsBusy2 = false;
		}
		
		void BuildSegments()
		{
			double top, bottom, step, depth;
			bool reachedBottom;

			OnCreated();
			top = Stroke.GetTopZ();
			bottom = Stroke.GetBottomZ();
			step = Stroke.GetStepDown();

			// The first pass sits one step below the top, not at the top itself.
			depth = top - step;

			reachedBottom = false;

			if (OutputPaths == null)
				return;

			// A positive step is required, otherwise depth would never decrease. Example: with top
			// 0 and bottom -3, step 1 cuts at -1, -2 and -3 and ends exactly at bottom. Step 2
			// cuts only at -2, leaving reachedBottom false.
			while (step > 0 && depth >= bottom)
			{
				foreach (SegmentPath path in OutputPaths)
				{
					SegmentPath pass = path.Clone();
					pass.ScaleSegments(depth);
					
					Segments.Add(Material.CreateSlot(pass.ToPoints(), FillColor));

					if (depth == bottom)
						reachedBottom = true;
				}

				depth -= step;
			}

			// When no pass landed exactly on bottom, one extra pass is added at the bottom depth.
			if(!reachedBottom)
			foreach (SegmentPath path in OutputPaths)
			{
				SegmentPath pass = path.Clone();
				pass.ScaleSegments(bottom);
				
				Segments.Add(Material.CreateSlot(pass.ToPoints(), FillColor));
			}
		}

		List<SegmentPath> ApplyStyle(List<SegmentPath> paths)
		{
			var result = new List<SegmentPath> ();

			// With no corner style, the paths are only sorted, with no reversal or winding change.
			if ((CornerKind)Options.Corner == CornerKind.None)
			{	result = SortPaths (paths); return result; }

			var reverse = false;
			var nodes = PolygonClipper.WrapAll(paths);

			// Example: Climb with IsClosed3 true sets reverse to true, and an unmirrored stroke
			// then flips it to false.
			if ((CornerKind)Options.Corner == CornerKind.Climb)
			{
				reverse = IsClosed3;
			}
			else if ((CornerKind)Options.Corner == CornerKind.Conventional)
			{
				reverse = !IsClosed3;
			}

			if(!Stroke.IsMirrored())
				reverse = !reverse;

			result = PolygonClipper.UnwrapAll(nodes, true);

			if (reverse)
			{
				result.Reverse();
			}

			// The list order is reversed first; then panels are chained and each path's winding is
			// set from IsClosed3.
			PanelExtensions.OrderPanelsChain(result);
			foreach(SegmentPath path in result)
				path.SetClockwise(IsClosed3);

			return result;
		}
		
		void UpdateGeometry()
		{
			if (Outline2 == null)
				return;

			Stroke.GetView().ShowStatus(string.Concat("Model contains no Laser Jet segments!", Label, StringDecoder.ResolveString(1296866975), Localizer.ResourceLookup.ToText("Machinal")));

			HasChanged = false;
			// Every layer is emptied and given the current Thickness, but only the first layer is
			// refilled below.
			foreach(VoxelGrid layer in Layers)
			{
				layer.ClearFragmentsAndGroups();
				layer.GetBlocks().Clear();
				layer.SetTolerance(Thickness);
			}

			double depth;
			
			// A zero Offset is first replaced by Bounds3.SizeZ and stored back. Depth then falls
			// back to OffsetY, then the model's Z size, and finally 10.
			if (Offset == 0)
				Offset = Bounds3.SizeZ;

			depth = Offset;

			if (depth == 0)
				depth = OffsetY;

			if (depth == 0)
			{
				var bounds = Stroke.GetView().GetModel().GetBounds ();
				depth = bounds.SizeZ;
			}

			if (depth == 0)
			{
				depth = 10;
			}

			VoxelGrid grid = null;
			
			if (Layers.Count > 0)
				grid = Layers[0];
			else
			{
				grid = new VoxelGrid();
				Layers.Add(grid);
			}

			grid.SetScene(Material);
			grid.SetBaseColor(FillColor);
			grid.SetHighlightColor(Stroke.GetHighlightColor());
			grid.SetOriginX(origin.X);
			grid.SetOriginY(origin.Y);
			grid.SetOriginZ(origin.Z);
			grid.SetSizeX(Width);
			grid.SetSizeY(Height);
			grid.SetSizeZ(depth);
			grid.GetBlocks().AddRange(Outline2);

			// Every face is marked unsplit before surfaces are rebuilt.
			foreach(RenderBatch batch in grid.GetBlocks())
			{
				foreach (MeshFace face in batch)
					face.IsSplit = false;
			}
			
			grid.RebuildSurfaces(true);
			
			Stroke.GetView().Refresh();
		}
	}
}
