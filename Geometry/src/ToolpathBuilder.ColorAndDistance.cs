/*
 * Syncs a toolpath's display color and finds the smallest ExtractZ value over the first layer's
 * path points. UpdateTransform takes the tint from the first cut, pushes LastColor to grids and
 * annotation slots, then calls the base.
 */
#pragma warning disable 1591

using System.Windows.Media.Media3D;
using System.Collections.Generic;
using System.Windows.Media;

namespace Geometry
{
	public partial class ToolpathBuilder : SketchElement
	{
		protected override void UpdateTransform()
		{
			if(Cuts2 != null && Cuts2.Count > 0)
			{
				Tint = Cuts2[0].Color();
			}
			foreach(VoxelGrid grid in Layers2)
			{
				// Only grids that Validator reports as differing are reset.
				if(Validator.Differs(grid.GetBaseColor(), LastColor, 23, 8))
				{
					grid.SetBaseColor(LastColor);
				}
			}
			foreach(BufferSlot slot in Annotations)
			{
				Material.ApplyColor(slot, LastColor);
			}
			base.UpdateTransform();
		}

		private void Rebuild()
		{
			this.ComputeOffsets();
			// Invalidating after the offsets are computed lets the next redraw use them.
			Material.GetRenderer().Invalidate();
		}

		private void ComputeMinDistance()
		{
			Point3D point;

			// Starting at MaxValue lets the first point replace it; with no layers it stays there.
			this.Margin = double.MaxValue;
			if(Layers2.Count > 0)
			{
				foreach(List<List<SegmentPath>> group in Layers2[0].GetPointGroups())
				{
					foreach(List<SegmentPath> paths in group)
					{
						foreach(SegmentPath path in paths)
						{
							foreach(Arc2 arc in path)
							{
								point = arc.StartPoint;
								if(ArcShape3.ExtractZ(ref point, 126, 31) < this.Margin)
								{
									Point3D start = arc.StartPoint;
									this.Margin = ArcShape3.ExtractZ(ref start, 847, 814);
								}
							}
							// Only each arc's start was checked above, so the last arc's end is
							// added here; empty paths are skipped, which avoids index -1.
							if(path.Count > 0)
							{
								point = path[path.Count - 1].EndPoint;
								if(ArcShape3.ExtractZ(ref point, 411, 506) < this.Margin)
								{
									Point3D end = path[path.Count - 1].EndPoint;
									this.Margin = ArcShape3.ExtractZ(ref end, 411, 506);
								}
							}
						}
					}
				}
			}
		}
	}
}
