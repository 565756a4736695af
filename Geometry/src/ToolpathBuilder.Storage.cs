/*
 * Saves and restores a toolpath builder's settings and geometry as named binary entries, and
 * rebuilds its path list just before a save. OnWriteExtra writes each scalar setting under a tag
 * string from StringDecoder. It then writes the shape id list, followed by either the voxel grids
 * or the segment paths. OnReadExtra is called once per named entry, matches the name against the
 * same kind of tag strings and restores one value per call. OnBeforeSave flattens the current path
 * groups into PathPoints, reversing them for certain fill settings, before the base save runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PririTra;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using TORVITRO.Cam;
using System.IO;
namespace Geometry
{
    public partial class ToolpathBuilder : SketchElement
    {
        /// <summary>
        /// Runs once per stored entry, so each call restores at most one setting or collection. The
        /// builder is locked and marked clean on every call, before the name is checked, so loading
        /// never leaves it dirty.
        /// </summary>
        protected override void OnReadExtra(BinaryReader reader, string name, DrillDocument document)
        {
            this.IsLocked2 = true;
            this.isDirty = false;
            // Offsets is guaranteed non-null after any call, even when the name is null or unknown
            // and the method returns without reading anything.
            if (this.Offsets == null)
            {
                this.Offsets = new List<long>();
            }
            if (name == null)
            {
                return;
            }
            // Each branch compares the entry name with a tag string and reads exactly one value
            // with the matching typed reader. A name that matches no branch reads nothing from the
            // stream.
            if (name == StringDecoder.DecodeString5(1122166755))
            {
                HasBorder = PririTra.Script.Drill.ReadBoolValue(reader, 200, 181);
            }
            else if (name == StringDecoder.ResolveString3(1195819720))
            {
                this.IsHatched = PririTra.Script.Drill.ReadBoolValue(reader, 648, 757);
            }
            else if (name == StringDecoder.DecodeString4(877434048))
            {
                IsTwoSided = PririTra.Script.Drill.ReadBoolValue(reader, 109, 16);
            }
            else if (name == StringDecoder.DecodeString3(1419167429))
            {
                Overlap = PageSettings2.ReadDoubleValue(reader, 620, 635);
            }
            else if (name == StringDecoder.DecodeString2(673209491))
            {
                IsClosed2 = PririTra.Script.Drill.ReadBoolValue(reader, 920, 997);
            }
            else if (name == StringDecoder.DecodeString5(1122166764))
            {
                this.origin = PointSerializer.ReadPointValue(reader);
            }
            else if (name == StringDecoder.ResolveString3(1195819571))
            {
                Width = PageSettings2.ReadDoubleValue(reader, 395, 412);
            }
            else if (name == StringDecoder.DecodeString4(877434055))
            {
                Height = PageSettings2.ReadDoubleValue(reader, 716, 731);
            }
            else if (name == StringDecoder.DecodeString3(1419167295))
            {
                Pitch = PageSettings2.ReadDoubleValue(reader, 75, 92);
            }
            else if (name == StringDecoder.DecodeString2(673209393))
            {
                Depth3 = PageSettings2.ReadDoubleValue(reader, 347, 332);
            }
            else if (name == StringDecoder.ResolveString(1296866925))
            {
                Angle = PageSettings2.ReadDoubleValue(reader, 796, 779);
            }
            else if (name == StringDecoder.DecodeString4(877434054))
            {
                Margin = PageSettings2.ReadDoubleValue(reader, 995, 1012);
            }
            else if (name == StringDecoder.DecryptString(65597353))
            {
                mode = (EngraveMode)SmoothingFilter.ReadInt(reader, 210, 176);
            }
            else if (name == StringDecoder.DecodeString5(1122166765))
            {
                engraveMethod = (Engrave3DMethod)SmoothingFilter.ReadInt(reader, 256, 354);
            }
            else if (name == StringDecoder.DecodeString(1266591306))
            {
                IsFilled2 = PririTra.Script.Drill.ReadBoolValue(reader, 150, 235);
            }
            else if (name == StringDecoder.DecodeString3(1419167294))
            {
                IsMirrored = PririTra.Script.Drill.ReadBoolValue(reader, 439, 458);
            }
            else if (name == StringDecoder.ResolveString2(2082973881))
            {
                Tint = PointSerializer.ReadColorValue(reader);
            }
            else if (name == StringDecoder.ResolveString3(1195819723))
            {
                Alignment = (Alignment)SmoothingFilter.ReadInt(reader, 929, 963);
            }
            else if (name == StringDecoder.Decode(1825513665))
            {
                Tolerance = PageSettings2.ReadDoubleValue(reader, 845, 858);
            }
            else if (name == StringDecoder.DecodeString2(673209392))
            {
                Feed = PageSettings2.ReadDoubleValue(reader, 805, 818);
            }
            else if (name == StringDecoder.ResolveString(1296866924))
            {
                IsEnabled = PririTra.Script.Drill.ReadBoolValue(reader, 999, 922);
            }
            else if (name == StringDecoder.DecodeString4(877434064))
            {
                Repeat = SmoothingFilter.ReadInt(reader, 461, 431);
            }
            else if (name == StringDecoder.DecryptString(65597366))
            {
                Speed = PageSettings2.ReadDoubleValue(reader, 513, 534);
            }
            else if (name == StringDecoder.DecodeString5(1122166546))
            {
                Corner = (AlignMode)SmoothingFilter.ReadInt(reader, 423, 453);
            }
            else if (name == StringDecoder.DecodeString(1266591305))
            {
                Scale2 = PageSettings2.ReadDoubleValue(reader, 929, 950);
            }
            else if (name == StringDecoder.DecodeString3(1419167428))
            {
                int count = SmoothingFilter.ReadInt(reader, 809, 843);
                // Replaces the list rather than appending to it, so a second offsets entry
                // discards the values from the first. A count of zero leaves an empty list.
                this.Offsets = new List<long>();
                for (int index = 0; index < count; index++)
                {
                    this.Offsets.Add(Connector.ReadPackedLong(reader, 365, 341));
                }
            }
            else if (name == StringDecoder.ResolveString2(2082973880))
            {
                // Each grid is given the material, the stroke's base color and Tint before
                // ReadState. A Tint entry must therefore be read before this one for the grids to
                // get the stored highlight color; otherwise they take whatever Tint holds at that
                // moment.
                int count = SmoothingFilter.ReadInt(reader, 925, 1023);
                for (int index = 0; index < count; index++)
                {
                    VoxelGrid grid = new VoxelGrid();
                    grid.SetScene(this.Material);
                    grid.SetBaseColor(this.Stroke.GetBaseColor());
                    grid.SetHighlightColor(this.Tint);
                    grid.ReadState(reader);
                    Layers2.Add(grid);
                    // Surfaces are rebuilt right after each grid is read. Edges is reassigned on
                    // every pass, so after the loop it holds only the last grid's point groups.
                    grid.RebuildSurfaces(true);
                    this.Edges = grid.GetPointGroups();
                }
            }
            else if (name == StringDecoder.ResolveString3(1195819722))
            {
                // Replaces any earlier paths and creates one annotation segment per path in
                // FillColor. Annotations is appended to and not cleared, so segments from an
                // earlier load stay in it.
                this.PathPoints = new List<SegmentPath>();
                PanelExtensions.ReadPanels(this.PathPoints, reader);
                foreach (SegmentPath path in this.PathPoints)
                {
                    this.Annotations.Add(this.Material.CreateSegment(path.AsPointList(), this.FillColor));
                }
            }
            else if (name == StringDecoder.Decode(1825513523))
            {
                // Reads a plain Int32 count, then one Int32 id per shape. Each id is looked up in
                // the workspace's group list and its shape tree is added.
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    AddShapeTree(Stroke.GetWorkspace().GetLayoutCatalog().GetGroupList().FindShapeById(reader.ReadInt32()));
                }
                // Handles are rebuilt once, after all the shapes are added, not once per shape.
                RebuildHandles();
            }
        }

        /// <summary>
        /// Writes every scalar setting on each save, in a fixed order, as name/value pairs that
        /// OnReadExtra can match by name.
        /// </summary>
        protected override void OnWriteExtra(BinaryWriter writer)
        {
            PointSerializer.WriteNamedBool(writer, StringDecoder.DecodeString2(673209395), HasBorder);
            PointSerializer.WriteNamedBool(writer, StringDecoder.Decode(1825513691), IsHatched);
            PointSerializer.WriteNamedBool(writer, StringDecoder.ResolveString3(1195819725), IsTwoSided);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.ResolveString2(2082973887), Overlap);
            PointSerializer.WriteNamedColor(writer, StringDecoder.DecodeString3(1419167431), Tint);
            PointSerializer.WriteNamedBool(writer, StringDecoder.DecodeString(1266591418), IsClosed2);
            PointSerializer.WriteNamedPoint3D(writer, StringDecoder.DecodeString5(1122166764), origin);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.DecryptString(65597272), Width);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.DecodeString4(877434055), Height);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.ResolveString(1296866973), Pitch);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.DecodeString2(673209393), Depth3);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.Decode(1825513675), Angle);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.ResolveString3(1195819724), Margin);
            PointSerializer.WriteNamedInt(writer, StringDecoder.ResolveString2(2082973772), (int)mode);
            PointSerializer.WriteNamedInt(writer, StringDecoder.DecodeString3(1419167430), (int)engraveMethod);
            PointSerializer.WriteNamedBool(writer, StringDecoder.DecodeString(1266591306), IsFilled2);
            PointSerializer.WriteNamedBool(writer, StringDecoder.DecodeString5(1122166766), IsMirrored);
            PointSerializer.WriteNamedInt(writer, StringDecoder.DecryptString(65597367), (int)Alignment);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.DecodeString4(877434053), Tolerance);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.ResolveString(1296866931), Feed);
            PointSerializer.WriteNamedBool(writer, StringDecoder.DecodeString2(673209394), IsEnabled);
            PointSerializer.WriteNamedInt(writer, StringDecoder.Decode(1825513690), Repeat);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.ResolveString3(1195819583), Speed);
            PointSerializer.WriteNamedInt(writer, StringDecoder.ResolveString2(2082973805), (int)Corner);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.DecodeString3(1419167425), Scale2);
            // Writes the shape count, then each shape's ZIndex value, in the order of Layers.
            PointSerializer.WriteNamedInt(writer, StringDecoder.DecodeString(1266591303), Layers.Count);
            foreach (Shape2 shape in Layers)
            {
                ItemListView.WriteValue(writer, shape.ZIndex(), 343, 294);
            }
            // Voxel grids and segment paths are written as alternatives. When any grid exists,
            // PathPoints is not written at all. With no grids and a null PathPoints, neither is
            // written.
            if (Layers2.Count > 0)
            {
                PointSerializer.WriteNamedInt(writer, StringDecoder.DecodeString2(673209389), Layers2.Count);
                foreach (VoxelGrid grid in Layers2)
                {
                    grid.WriteState(writer);
                }
            }
            else if (PathPoints != null)
            {
                // Only the tag name is written here, with no count; WritePanels writes the path
                // data that follows it.
                PageSettings2.WriteString(writer, StringDecoder.ResolveString3(1195819722), 440, 500);
                PanelExtensions.WritePanels(PathPoints, writer);
            }
        }

        /// <summary>
        /// Collects paths as a list of groups, optionally reverses them, then flattens the groups
        /// back into PathPoints. The base save runs last, so it sees the rebuilt list.
        /// </summary>
        public override void OnBeforeSave()
        {
            List<List<SegmentPath>> list = new List<List<SegmentPath>>();
            // In Stepover mode the current PathPoints become a single group. The new list copies
            // the references, not the paths, so any segment reversal below changes the same path
            // objects.
            if (this.mode == EngraveMode.Stepover)
            {
                list.Add(new List<SegmentPath>(this.PathPoints));
            }
            else
            {
                // In any other mode, Layers2 must contain at least one grid. Each top-level point
                // group of the first grid becomes one group of paths, built by flattening its
                // nested sequences in order.
                foreach (IEnumerable<IEnumerable<SegmentPath>> list2 in this.Layers2[0].GetPointGroups())
                {
                    List<SegmentPath> pathGroup = new List<SegmentPath>();
                    foreach (IEnumerable<SegmentPath> list4 in list2)
                    {
                        foreach (SegmentPath item in list4)
                        {
                            pathGroup.Add(item);
                        }
                    }
                    list.Add(pathGroup);
                }
            }
            // Paths are reversed only when IsFilled2 is set and the method fits the shape. A
            // closed shape needs the Horizontal method; an open shape needs the enum's default
            // value.
            if (this.IsFilled2 && (this.IsClosed2 ? this.engraveMethod == Engrave3DMethod.Horizontal : this.engraveMethod == default(Engrave3DMethod)))
            {
                foreach (List<SegmentPath> list5 in list)
                {
                    // Reverses the path order inside each group while the order of the groups
                    // stays the same. For example, groups [[a,b],[c]] become [[b,a],[c]], and each
                    // path's segments are then reversed as well.
                    list5.Reverse();
                    foreach (SegmentPath path in list5)
                    {
                        path.ReverseSegments(true);
                    }
                }
            }
            // Rebuilt by concatenating the groups in order; with the example above, PathPoints
            // becomes [b,a,c].
            this.PathPoints = new List<SegmentPath>();
            foreach (List<SegmentPath> list6 in list)
            {
                foreach (SegmentPath path2 in list6)
                {
                    this.PathPoints.Add(path2);
                }
            }
            // Clears the dirty flag before the base save runs.
            this.IsDirty2 = false;
            base.OnBeforeSave();
        }
    }
}
