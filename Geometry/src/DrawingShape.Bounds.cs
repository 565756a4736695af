/*
 * Keeps a drawing shape's derived tool offsets, voxel layer extents, colours and lowest Z in step
 * with its outline and tool. UpdateBounds holds a lock on the shape while it runs ComputeOffset,
 * syncs colours and rebuilds geometry, then invalidates the view. UpdateTransform does the same
 * colour sync without the lock before deferring to the base class. OnRemoved reloads the tool by
 * name and re-derives its depth, and ComputeMinDistance scans the first layer's paths for the
 * lowest Z.
 */
namespace Geometry
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Windows.Media;
    using global::System.Windows.Media.Media3D;
    using global::System.IO;
    using global::System.Xml;
    using global::System.Xml.XPath;
    using global::System.ComponentModel;
    using global::System.Windows.Input;
    using global::System.Threading;

    public partial class DrawingShape : SketchElement
    {
        /// <summary>
        /// Does nothing until Outline2 exists, so callers may run it before an outline is assigned.
        /// </summary>
        private void ComputeOffset()
        {
            if (this.Outline2 == null)
                return;

            this.IsDirty = true;
            this.Offset = this.OffsetY;
            // Stroke3 shifts the path by half the tool diameter: with Diameter 6, Inside gives -3,
            // Center 0 and Outside 3. Any other alignment, or no tool, leaves Stroke3 as it was.
            if (this.Options != null)
            {
                switch (this.alignment)
                {
                    case Alignment.Center:
                        this.Stroke3 = 0.0;
                        break;

                    case Alignment.Inside:
                        this.Stroke3 = -this.Options.Diameter / 2.0;
                        break;

                    case Alignment.Outside:
                        this.Stroke3 = this.Options.Diameter / 2.0;
                        break;
                }
            }

            // Every layer gets the shape's origin and extents, with OffsetY as the Z size.
            foreach (VoxelGrid grid in this.Layers)
            {
                grid.SetOriginX(this.origin.X);
                grid.SetOriginY(this.origin.Y);
                grid.SetOriginZ(this.origin.Z);
                grid.SetSizeX(this.Width);
                grid.SetSizeY(this.Height);
                grid.SetSizeZ(this.OffsetY);
            }
        }

        public override void OnRemoved()
        {
            if (this.Stroke == null)
                return;

            // Stops early when the lookup returns the instance already held, so the flags below
            // change only on a real tool switch.
            CamOperation tool = ToolLibrary.Instance.FindByName(this.Stroke.GetToolName());
            if (ReferenceEquals(this.Options, tool))
                return;

            // The cast throws if a non-null result is not a MillTool, while a null result clears
            // Options.
            this.Options = (MillTool)tool;
            if (this.Options == null)
                return;
            // Depth is a quarter of the diameter, so an 8 mm tool gives 2. hasScaleChanged records
            // whether that differs from the previous value.
            double depth = this.Options.Diameter * 0.25;
            this.hasScaleChanged = depth != this.Depth4;
            this.Depth4 = depth;

            if ((this.Options.Corner == JoinStyle.Round || this.Options.Corner == JoinStyle.Chamfer) &&
                ((CamOperation)this.Options).Thickness)
            {
                this.IsClosed3 = false;
            }
        }

        protected override void UpdateBounds()
        {
            if (this.IsBusy2)
                return;

            // lockTaken lets the finally block release the monitor only if Enter actually acquired
            // it.
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                this.isLocked = true;
                // Offsets and layer extents are refreshed first, so UpdateGeometry below sees
                // current grid sizes.
                this.ComputeOffset();

                if (this.Outline2 != null && this.Outline2.Count > 0)
                {
                    this.backgroundColor = this.Outline2[0].Color();
                }

                foreach (VoxelGrid grid in this.Layers)
                {
                    if (grid.GetBaseColor() != this.LastColor)
                    {
                        grid.SetBaseColor(this.LastColor);
                    }
                }

                if (this.HasChanged)
                {
                    this.UpdateGeometry();
                }

                foreach (BufferSlot slot in this.Segments)
                {
                    this.Material.UpdateSlot(slot, this.LastColor);
                }

                this.isLocked = false;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }

            // The view is invalidated only after the lock is released.
            this.Material.GetView().Invalidate();
        }

        protected override void UpdateTransform()
        {
            // Repeats UpdateBounds' colour sync without taking the lock or recomputing offsets.
            if (this.Outline2 != null && this.Outline2.Count > 0)
            {
                this.backgroundColor = this.Outline2[0].Color();
            }

            foreach (VoxelGrid grid in this.Layers)
            {
                if (grid.GetBaseColor() != this.LastColor)
                {
                    grid.SetBaseColor(this.LastColor);
                }
            }

            foreach (BufferSlot slot in this.Segments)
            {
                this.Material.UpdateSlot(slot, this.LastColor);
            }

            base.UpdateTransform();
        }

        private void Rebuild2()
        {
            this.ComputeOffset();
            this.Material.GetView().Invalidate();
        }

        private void ComputeMinDistance()
        {
            // Stays at double.MaxValue when there are no layers or no arcs.
            this.Scale3 = double.MaxValue;
            if (this.Layers.Count <= 0)
                return;

            // Only the first layer is scanned. For each path it compares every arc's start Z and
            // the last arc's end Z, so starts of 0 and -2 with a final end of -5 give -5.
            foreach (List<List<SegmentPath>> group in this.Layers[0].GetPointGroups())
            {
                foreach (List<SegmentPath> paths in group)
                {
                    foreach (SegmentPath path in paths)
                    {
                        foreach (Arc2 arc in path)
                        {
                            Point3D start = arc.StartPoint;
                            if (start.Z < this.Scale3)
                            {
                                this.Scale3 = start.Z;
                            }
                        }

                        if (path.Count > 0)
                        {
                            Point3D end = path[path.Count - 1].EndPoint;
                            if (end.Z < this.Scale3)
                            {
                                this.Scale3 = end.Z;
                            }
                        }
                    }
                }
            }
        }
    }
}
