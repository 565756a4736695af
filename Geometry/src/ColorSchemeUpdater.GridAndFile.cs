/*
 * Loads, saves, rebuilds and slices a shape that is backed by a list of voxel grids. OnReadExtra
 * handles one named record per call and stores its value in a field; OnWriteExtra writes the same
 * fields, then the grid states. Rebuild turns the origin, sizes and base edges into surfaces on
 * the first grid. OnBeforeSave copies that grid's point groups into the outline list, and Slice
 * later clones, orients and can offset those paths, so Slice sees whatever outline the last
 * OnBeforeSave left.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TORVITRO;
using PririTra;
using PririTra.Script;
using SlimDX;
using System.Windows;

namespace Geometry
{
    public partial class ColorSchemeUpdater : SketchElement
    {
        /// <summary>
        /// Runs Bootstrap.Initialize once per application domain, before the first use of this
        /// type.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static ColorSchemeUpdater()
        {
            Bootstrap.Initialize();
        }
        /// <summary>
        /// Resets every grid, then fills the first grid from the current fields and rebuilds its
        /// surfaces. It does nothing until baseEdges has been set.
        /// </summary>
        private void Rebuild()
        {
            double step;
            Rect3D rect3D;
            if (this.baseEdges == null)
            {
                return;
            }
            this.Stroke.GetViewport().ShowMessage(SyntaxColorizer.JoinFour(StringDecoder.DecodeString5(1122166550), this.Label, StringDecoder.ResolveString(1296866975), Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866974)), 167, 211));
            this.dirty = false;
            // Each grid's fragments, groups and blocks are cleared first, so the AddRange below
            // does not add the base edges again on top of an earlier rebuild.
            foreach (VoxelGrid current in this.segments)
            {
                current.ClearFragmentsAndGroups();
                current.GetBlocks().Clear();
                current.SetTolerance(this.baseZ);
            }
            // The depth step falls back in this order: lastSizeZ, then sizeZ, then the depth of
            // the scene bounds, then 10.0. For example, lastSizeZ 0 and sizeZ 2.5 give a step of
            // 2.5; if all three are 0, the step is 10.0.
            step = this.lastSizeZ;
            if (step == 0.0)
            {
                step = this.sizeZ;
            }
            if (step == 0.0)
            {
                rect3D = this.Stroke.GetViewport().GetScene().GetBounds();
                step = StateChangedEventArgs.GetDepth(ref rect3D, 534, 516);
            }
            if (step == 0.0)
            {
                step = 10.0;
            }
            VoxelGrid grid;
            // Only the first grid is configured here. One is created when the list is empty, so
            // segments[0] exists afterwards.
            if (this.segments.Count == 0)
            {
                grid = new VoxelGrid();
                this.segments.Add(grid);
            }
            else
            {
                grid = this.segments[0];
            }
            grid.SetScene(this.Material);
            grid.SetBaseColor(this.FillColor);
            grid.SetHighlightColor(this.Stroke.GetColor());
            grid.SetOriginX(CoordinateReader.ReadX(ref this.origin, 905, 1006));
            grid.SetOriginY(MainWindow.ReadPointY(ref this.origin, 380, 338));
            grid.SetOriginZ(ArcShape3.ExtractZ(ref this.origin, 687, 718));
            grid.SetSizeX(this.radius);
            grid.SetSizeY(this.lift);
            grid.SetSizeZ(step);
            grid.GetBlocks().AddRange(this.baseEdges);
            // Clears the split flag on every face of every block in the grid, including the base
            // edges just added, before the surfaces are rebuilt.
            foreach (RenderBatch current2 in grid.GetBlocks())
            {
                foreach (MeshFace current3 in current2)
                {
                    current3.IsSplit = false;
                }
            }
            grid.RebuildSurfaces(true);
            grid.SetDrawOutline(true);
            this.Stroke.GetViewport().Refresh();
        }
        /// <summary>
        /// Reads one record, chosen by its name, from the reader into the matching field. Because
        /// the method runs once per record, the order of records decides which fields a later
        /// record can see.
        /// </summary>
        protected override void OnReadExtra(BinaryReader reader, string name, DrillDocument document)
        {
            int index;
            // These fields are reset for every record, including a null or unknown name. A list
            // read by case 18 is kept by the later records.
            this.loaded = true;
            this.dirty = false;
            if (this.frameTicks == null)
            {
                this.frameTicks = new List<long>();
            }
            // A null name or a name missing from the table returns before anything is read, so the
            // reader's position does not move.
            if (name == null)
            {
                return;
            }
            // The name-to-case table is built lazily and stored in a static, so every instance
            // shares it. Its capacity of 21 matches the 21 entries added.
            if (EnumCache.PropertyKeys == null)
            {
                Dictionary<string, int> dictionary = new Dictionary<string, int>(21);
                dictionary.Add(StringDecoder.DecodeString(1266591418), 0);
                dictionary.Add(StringDecoder.Decode(1825513676), 1);
                dictionary.Add(StringDecoder.DecryptString(65597272), 2);
                dictionary.Add(StringDecoder.ResolveString2(2082973769), 3);
                dictionary.Add(StringDecoder.ResolveString(1296866973), 4);
                dictionary.Add(StringDecoder.DecodeString(1266591417), 5);
                dictionary.Add(StringDecoder.Decode(1825513675), 6);
                dictionary.Add(StringDecoder.DecryptString(65597273), 7);
                dictionary.Add(StringDecoder.ResolveString2(2082973698), 8);
                dictionary.Add(StringDecoder.ResolveString(1296866918), 9);
                dictionary.Add(StringDecoder.DecodeString4(877434063), 10);
                dictionary.Add(StringDecoder.DecryptString(65597356), 11);
                dictionary.Add(StringDecoder.DecodeString5(1122166758), 12);
                dictionary.Add(StringDecoder.DecodeString(1266591296), 13);
                dictionary.Add(StringDecoder.DecodeString3(1419167436), 14);
                dictionary.Add(StringDecoder.ResolveString2(2082973885), 15);
                dictionary.Add(StringDecoder.ResolveString3(1195819727), 16);
                dictionary.Add(StringDecoder.Decode(1825513689), 17);
                dictionary.Add(StringDecoder.DecodeString2(673209388), 18);
                dictionary.Add(StringDecoder.ResolveString(1296866923), 19);
                dictionary.Add(StringDecoder.DecodeString4(877434052), 20);
                EnumCache.PropertyKeys = dictionary;
            }
            if (!EnumCache.PropertyKeys.TryGetValue(name, out index))
            {
                return;
            }
            switch (index)
            {
                case 0:
                    {
                        this.flipped = PririTra.Script.Drill.ReadBoolean(reader, 645, 760);
                        return;
                    }
                case 1:
                    {
                        this.origin = PointSerializer.ReadPoint(reader);
                        return;
                    }
                case 2:
                    {
                        this.radius = PageSettings2.ReadDoubleValue(reader, 682, 701);
                        return;
                    }
                case 3:
                    {
                        this.lift = PageSettings2.ReadDoubleValue(reader, 94, 73);
                        return;
                    }
                case 4:
                    {
                        this.sizeZ = PageSettings2.ReadDoubleValue(reader, 557, 570);
                        return;
                    }
                case 5:
                    {
                        this.depthScale = PageSettings2.ReadDoubleValue(reader, 215, 192);
                        return;
                    }
                case 6:
                    {
                        this.lastValue = PageSettings2.ReadDoubleValue(reader, 274, 261);
                        return;
                    }
                case 7:
                    {
                        this.cornerRadius = PageSettings2.ReadDoubleValue(reader, 380, 363);
                        return;
                    }
                case 8:
                    {
                        this.baseZ = PageSettings2.ReadDoubleValue(reader, 814, 825);
                        return;
                    }
                // The boolean is read and thrown away. This still moves the reader past the value.
                case 9:
                    {
                        PririTra.Script.Drill.ReadBoolean(reader, 728, 677);
                        return;
                    }
                case 10:
                    {
                        this.closed = PririTra.Script.Drill.ReadBoolean(reader, 516, 633);
                        return;
                    }
                case 11:
                    {
                        this.color = PointSerializer.ReadColor(reader);
                        return;
                    }
                case 12:
                    {
                        this.fillMode = (Alignment)SmoothingFilter.ReadInt(reader, 520, 618);
                        return;
                    }
                case 13:
                    {
                        this.gap = PageSettings2.ReadDoubleValue(reader, 209, 198);
                        return;
                    }
                // The double is read and thrown away. This still moves the reader past the value.
                case 14:
                    {
                        PageSettings2.ReadDoubleValue(reader, 1013, 994);
                        return;
                    }
                case 15:
                    {
                        this.angle = PageSettings2.ReadDoubleValue(reader, 475, 460);
                        return;
                    }
                case 16:
                    {
                        this.drawMode = (AlignMode)SmoothingFilter.ReadInt(reader, 373, 279);
                        return;
                    }
                case 17:
                    {
                        double readLastSizeZ = PageSettings2.ReadDoubleValue(reader, 415, 392);
                        this.lastSizeZ = readLastSizeZ;
                        return;
                    }
                // Replaces the tick list rather than extending it. Each tick is read through
                // Connector.ReadPackedLong.
                case 18:
                    {
                        int tickCount = SmoothingFilter.ReadInt(reader, 584, 554);
                        this.frameTicks = new List<long>();
                        for (int tickIndex = 0; tickIndex < tickCount; tickIndex++)
                        {
                            this.frameTicks.Add(Connector.ReadPackedLong(reader, 938, 914));
                        }
                        return;
                    }
                // Appends the grids to segments without clearing the existing ones. Each grid
                // takes its highlight from this.color, so the color record must be read before
                // this one. Material and Stroke must also be usable at this point.
                case 19:
                    {
                        int gridCount = SmoothingFilter.ReadInt(reader, 635, 537);
                        for (int gridIndex = 0; gridIndex < gridCount; gridIndex++)
                        {
                            VoxelGrid grid = new VoxelGrid();
                            grid.SetScene(this.Material);
                            grid.SetBaseColor(this.Stroke.GetColor());
                            grid.SetHighlightColor(this.color);
                            grid.ReadState(reader);
                            this.segments.Add(grid);
                            grid.RebuildSurfaces(true);
                            // After the loop, gridVertices holds the point groups of the last grid
                            // read. A count of zero leaves it unchanged.
                            this.gridVertices = grid.GetPointGroups();
                        }
                        return;
                    }
                // Reads a plain Int32 count, then that many Int32 keys. Each key is looked up
                // among the scene's groups and passed to AddUniqueItem.
                case 20:
                    {
                        int count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            int id = reader.ReadInt32();
                            this.AddUniqueItem(this.Stroke.GetViewport().GetScene().GetGroups().FindElementByKey(id));
                        }
                        // AttachNodes runs once after all keys are handled, even when the count is
                        // zero.
                        this.AttachNodes();
                        return;
                    }
            }
        }
        /// <summary>
        /// Writes each field as a named record. The color comes first, so a reader that handles
        /// records in sequence has the color before it builds grids, and the grid states come last.
        /// </summary>
        protected override void OnWriteExtra(BinaryWriter writer)
        {
            PointSerializer.WriteColor(writer, StringDecoder.ResolveString(1296866914), this.color);
            PointSerializer.WriteBool(writer, StringDecoder.DecodeString2(673209491), this.flipped);
            PointSerializer.WritePoint(writer, StringDecoder.Decode(1825513676), this.origin);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString3(1195819571), this.radius);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973769), this.lift);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString3(1419167295), this.sizeZ);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString(1266591417), this.depthScale);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString5(1122166545), this.lastValue);
            PointSerializer.WriteDouble(writer, StringDecoder.DecryptString(65597273), this.cornerRadius);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString4(877434064), this.baseZ);
            PointSerializer.WriteBool(writer, StringDecoder.ResolveString(1296866916), this.closed);
            PointSerializer.WriteInt(writer, StringDecoder.DecodeString2(673209537), (int)this.fillMode);
            PointSerializer.WriteDouble(writer, StringDecoder.Decode(1825513665), this.gap);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString3(1195819726), this.lastSizeZ);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973885), this.angle);
            PointSerializer.WriteInt(writer, StringDecoder.DecodeString3(1419167232), (int)this.drawMode);
            // Writes the count of segments2, then one value per entry, each taken from ZIndex.
            PointSerializer.WriteInt(writer, StringDecoder.DecodeString(1266591303), this.segments2.Count);
            foreach (Shape2 current in this.segments2)
            {
                ItemListView.WriteValue(writer, current.ZIndex(), 813, 860);
            }
            PointSerializer.WriteInt(writer, StringDecoder.DecodeString4(877434062), this.segments.Count);
            foreach (VoxelGrid current2 in this.segments)
            {
                current2.WriteState(writer);
            }
        }
        /// <summary>
        /// Rebuilds outline from the first grid's point groups. Each group is a list of path lists,
        /// and all of a group's paths are cloned into one flat list. Indexing segments[0] throws
        /// ArgumentOutOfRangeException when there are no grids.
        /// </summary>
        public override void OnBeforeSave()
        {
            this.outline = new List<SegmentPath>();
            List<List<SegmentPath>> list = new List<List<SegmentPath>>();
            foreach (List<List<SegmentPath>> current in this.segments[0].GetPointGroups())
            {
                List<SegmentPath> groupPaths = new List<SegmentPath>();
                foreach (List<SegmentPath> current2 in current)
                {
                    foreach (SegmentPath current3 in current2)
                    {
                        groupPaths.Add(current3.Clone());
                    }
                }
                list.Add(groupPaths);
            }
            // The per-group lists are joined into one flat outline. The clones keep the saved
            // outline apart from any later change to the grid's own paths.
            foreach (List<SegmentPath> current4 in list)
            {
                foreach (SegmentPath current5 in current4)
                {
                    this.outline.Add(current5);
                }
            }
            base.OnBeforeSave();
        }
        /// <summary>
        /// Builds fresh paths from outline, so repeated calls do not change the stored outline.
        /// Each copy is oriented by flipped and snapped with the given tolerance.
        /// </summary>
        public override List<SegmentPath> Slice(double depth, double tolerance, double start, double end)
        {
            List<SegmentPath> list = new List<SegmentPath>();
            foreach (SegmentPath current in this.outline)
            {
                SegmentPath copy = current.Clone();
                copy.SetClockwise(this.flipped);
                list.Add(this.SnapNodes(copy, tolerance));
            }
            List<SegmentPath> slicedPaths = new List<SegmentPath>();
            // In interactive mode, each snapped path is passed to Outline. The depth is raised by
            // a tenth of CurveMath.Tolerance and the scale is depthScale times 1.5; for example, a
            // depthScale of 2 gives 3.0. Otherwise the snapped paths are returned as they are.
            if (this.isInteractive)
            {
                foreach (SegmentPath current2 in list)
                {
                    slicedPaths.AddRange(this.Outline(current2, depth + CurveMath.Tolerance * 0.1, this.depthScale * 1.5));
                }
            }
            else
            {
                slicedPaths.AddRange(list);
            }
            return slicedPaths;
        }
        /// <summary>
        /// Writes the value to the writer as an eight-byte double.
        /// </summary>
        internal static void WriteValue(BinaryWriter writer, double value, int key1, int key2)
        {
            while ((key2 ^ key1) != 15)
            {
            }
            writer.Write(value);
        }
        /// <summary>
        /// Returns whether the rectangle contains the point, using
        /// System.Drawing.Rectangle.Contains.
        /// </summary>
        internal static bool ContainsPoint(ref System.Drawing.Rectangle rectangle, System.Drawing.Point point, int key1, int key2)
        {
            while ((key2 ^ key1) != 13)
            {
            }
            return rectangle.Contains(point);
        }
    }
}
