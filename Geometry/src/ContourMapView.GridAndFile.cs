/*
 * Builds and maintains the voxel-grid layers of a contour map element, saves and loads the
 * element's properties as keyed records, and turns the grid's point groups into toolpath segments.
 * RebuildLayout clears every grid in Strokes, makes sure a first grid exists, configures it from
 * the element's fields and fills it with Shapes. OnReadExtra and OnWriteExtra move the same
 * fields, plus the grids' own state, through a BinaryReader and BinaryWriter. OnBeforeSave
 * flattens the first grid's point groups into FlatPoints, which Slice then snaps to depth and may
 * outline, so OnBeforeSave must run before Slice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace Geometry
{
    public partial class ContourMapView : SketchElement
    {
        /// <summary>
        /// Maps each record key to its case index in OnReadExtra. It is static, so it is built on
        /// the first call with a non-null key and then shared by every instance.
        /// </summary>
        private static Dictionary<string, int> readKeys;

        /// <summary>
        /// Returns at once when Shapes is null and leaves the grids untouched. Otherwise it
        /// rebuilds the first grid from Shapes and refreshes the host.
        /// </summary>
        private void RebuildLayout()
        {
            if (Shapes == null)
            {
                return;
            }

            Stroke.GetHost().ShowStatus(SyntaxColorizer.JoinFour(StringDecoder.DecodeString5(1122166550), Label, StringDecoder.ResolveString(1296866975), Localizer.ResourceLookup.Get(StringDecoder.ResolveString(1296866974)), 240, 132));
            IsDirty3 = false;
            // Every grid is emptied, not only the first. Because blocks are cleared here before
            // Shapes is added again below, repeated rebuilds do not duplicate blocks.
            foreach (var layer in Strokes)
            {
                layer.ClearFragmentsAndGroups();
                layer.GetBlocks().Clear();
                layer.SetTolerance(Thickness);
            }

            // The layer step falls back in order: Scale4, then MarginTop, then a value derived
            // from the document bounds, then 10.0. For example, Scale4 = 0 and MarginTop = 2.5
            // give a step of 2.5. If all three are 0, the step is 10. The tests are exact
            // comparisons with zero, so a tiny nonzero value is kept.
            var step = Scale4;
            if (step == 0)
            {
                step = MarginTop;
            }

            if (step == 0)
            {
                var boundsRect = Stroke.GetHost().GetDocument().GetBounds();
                step = StateChangedEventArgs.GetDepth(ref boundsRect, 609, 627);
            }

            if (step == 0)
            {
                step = 10.0;
            }

            // Reuses the first grid, or creates one when the list is empty. Any grids after the
            // first stay cleared and are not refilled here.
            VoxelGrid layer2 = null;
            if (Strokes.Count == 0)
            {
                layer2 = new VoxelGrid();
                Strokes.Add(layer2);
            }
            else
            {
                layer2 = Strokes[0];
            }

            layer2.SetScene(Material);
            layer2.SetBaseColor(FillColor);
            layer2.SetHighlightColor(Stroke.GetColor());
            // The origin comes from the origin field, which case 1 of OnReadExtra sets.
            layer2.SetOriginX(CoordinateReader.GetX(ref origin, 34, 69));
            layer2.SetOriginY(MainWindow.ReadPointY(ref origin, 537, 567));
            layer2.SetOriginZ(ArcShape3.ExtractZ(ref origin, 984, 953));
            // The X size comes from Offset, the Y size from MarginLeft and the Z size from the
            // step chosen above.
            layer2.SetSizeX(Offset);
            layer2.SetSizeY(MarginLeft);
            layer2.SetSizeZ(step);
            layer2.GetBlocks().AddRange(Shapes);
            // The explicit RenderBatch type in the foreach casts each block, so a block of any
            // other type throws InvalidCastException. IsSplit is reset on every item of every
            // block before the surfaces are rebuilt.
            foreach (RenderBatch item in layer2.GetBlocks())
            {
                foreach (var item2 in item)
                {
                    item2.IsSplit = false;
                }
            }

            layer2.RebuildSurfaces(true);

            Stroke.GetHost().Refresh();
        }

        /// <summary>
        /// Runs once for each keyed record. IsLoaded is set and Timestamps is made non-null even
        /// when the key is null or unknown. In those cases nothing is read, so the reader does not
        /// advance.
        /// </summary>
        protected override void OnReadExtra(BinaryReader reader, string key, DrillDocument document)
        {
            IsLoaded = true;
            IsDirty3 = false;
            if (Timestamps == null)
            {
                Timestamps = new List<long>();
            }
            if (key == null)
            {
                return;
            }

            if (readKeys == null)
            {
                // The capacity of 22 matches the entries for indexes 0 to 21. Dictionary.Add
                // throws if two keys resolve to the same string.
                Dictionary<string, int> dictionary = new Dictionary<string, int>(22);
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
                dictionary.Add(StringDecoder.ResolveString2(2082973767), 15);
                dictionary.Add(StringDecoder.ResolveString3(1195819583), 16);
                dictionary.Add(StringDecoder.Decode(1825513524), 17);
                dictionary.Add(StringDecoder.DecodeString2(673209401), 18);
                dictionary.Add(StringDecoder.ResolveString(1296866917), 19);
                dictionary.Add(StringDecoder.DecodeString4(877434062), 20);
                dictionary.Add(StringDecoder.DecryptString(65597265), 21);
                readKeys = dictionary;
            }

            if (!readKeys.TryGetValue(key, out var propertyIndex))
            {
                return;
            }

            switch (propertyIndex)
            {
                case 0:
                    IsVisible3 = PririTra.Script.Drill.ReadBoolean(reader, 315, 326);
                    break;
                case 1:
                    origin = PointSerializer.ReadPoint(reader);
                    break;
                case 2:
                    Offset = PageSettings2.ReadDoubleValue(reader, 320, 343);
                    break;
                case 3:
                    MarginLeft = PageSettings2.ReadDoubleValue(reader, 1020, 1003);
                    break;
                case 4:
                    MarginTop = PageSettings2.ReadDoubleValue(reader, 893, 874);
                    break;
                case 5:
                    Width = PageSettings2.ReadDoubleValue(reader, 939, 956);
                    break;
                case 6:
                    Rotation = PageSettings2.ReadDoubleValue(reader, 980, 963);
                    break;
                case 7:
                    Depth5 = PageSettings2.ReadDoubleValue(reader, 219, 204);
                    break;
                case 8:
                    Thickness = PageSettings2.ReadDoubleValue(reader, 564, 547);
                    break;
                case 9:
                    PririTra.Script.Drill.ReadBoolean(reader, 255, 130);
                    break;
                case 10:
                    IsLocked4 = PririTra.Script.Drill.ReadBoolean(reader, 505, 388);
                    break;
                case 11:
                    FillColor3 = PointSerializer.ReadColor(reader);
                    break;
                case 12:
                    // The cast to the enum does no range check, so an integer with no defined
                    // member is stored as it is.
                    Kind2 = (Alignment)SmoothingFilter.ReadInt(reader, 698, 728);
                    break;
                case 13:
                    Height = PageSettings2.ReadDoubleValue(reader, 592, 583);
                    break;
                case 14:
                    PageSettings2.ReadDoubleValue(reader, 928, 951);
                    break;
                case 15:
                    Padding = PageSettings2.ReadDoubleValue(reader, 60, 43);
                    break;
                case 16:
                    Opacity = PageSettings2.ReadDoubleValue(reader, 948, 931);
                    break;
                case 17:
                    Alignment = (AlignMode)SmoothingFilter.ReadInt(reader, 852, 822);
                    break;
                case 18:
                    var value = PageSettings2.ReadDoubleValue(reader, 984, 975);
                    // Scale4 is the first choice for the layer step in RebuildLayout.
                    Scale4 = value;
                    break;
                case 19:
                    // Replaces the list instead of appending to it. A count of 3 reads three
                    // packed longs, and a count of zero or less leaves the list empty.
                    var timestampCount = SmoothingFilter.ReadInt(reader, 714, 680);
                    Timestamps = new List<long>();
                    for (int i = 0; i < timestampCount; i++)
                    {
                        Timestamps.Add(Connector.ReadPackedLong(reader, 990, 998));
                    }

                    break;
                case 20:
                    // Read grids are appended to Strokes, not replacing existing ones. FillColor3
                    // is used as the highlight, so it has its read value only if the colour record
                    // came before this one, which OnWriteExtra ensures by writing it first.
                    // GroupedPaths is overwritten on each pass, so it ends up holding the last
                    // grid's groups.
                    var gridCount = SmoothingFilter.ReadInt(reader, 313, 347);
                    for (int j = 0; j < gridCount; j++)
                    {
                        VoxelGrid layer = new VoxelGrid();
                        layer.SetScene(Material);
                        layer.SetBaseColor(Stroke.GetColor());
                        layer.SetHighlightColor(FillColor3);
                        layer.ReadState(reader);
                        Strokes.Add(layer);
                        layer.RebuildSurfaces(true);
                        GroupedPaths = layer.GetPointGroups();
                    }

                    break;
                case 21:
                    // The count and the ids are raw Int32 values rather than keyed helper reads.
                    // Each id is looked up among the document's groups and added as a child, and
                    // the segments are added once after the whole loop.
                    var shapeCount = reader.ReadInt32();
                    for (int k = 0; k < shapeCount; k++)
                    {
                        var shapeId = reader.ReadInt32();
                        this.AddChild(Stroke.GetHost().GetDocument().GetGroups().FindElementByKey(shapeId));
                    }

                    this.AddAllSegments();
                    break;
            }
        }

        /// <summary>
        /// Writes each property as a keyed record through PointSerializer. FillColor3 goes first so
        /// that the grids read later can use it as their highlight colour.
        /// </summary>
        protected override void OnWriteExtra(BinaryWriter writer)
        {
            PointSerializer.WriteColor(writer, StringDecoder.ResolveString(1296866914), FillColor3);
            PointSerializer.WriteBool(writer, StringDecoder.DecodeString2(673209491), IsVisible3);
            PointSerializer.WritePoint(writer, StringDecoder.Decode(1825513676), origin);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString3(1195819571), Offset);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973769), this.MarginLeft);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString3(1419167295), this.MarginTop);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString(1266591417), Width);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString5(1122166545), this.Rotation);
            PointSerializer.WriteDouble(writer, StringDecoder.DecryptString(65597273), this.Depth5);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString4(877434064), this.Thickness);
            PointSerializer.WriteBool(writer, StringDecoder.ResolveString(1296866916), IsLocked4);
            PointSerializer.WriteInt(writer, StringDecoder.DecodeString2(673209537), (int)this.Kind2);
            PointSerializer.WriteDouble(writer, StringDecoder.Decode(1825513665), this.Height);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString3(1195819582), this.Padding);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973775), this.Scale4);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString3(1419167439), this.Opacity);
            PointSerializer.WriteInt(writer, StringDecoder.DecodeString(1266591311), (int)this.Alignment);
            PointSerializer.WriteInt(writer, StringDecoder.DecodeString5(1122166759), this.Layers.Count);
            // The Shape2 type in the foreach casts each layer. One value per layer follows the
            // count written just above.
            foreach (Shape2 item in this.Layers)
            {
                ItemListView.WriteValue(writer, item.ZIndex(), 453, 436);
            }
            // The grid count comes before the grids' own state blocks, matching the read loop in
            // case 20 of OnReadExtra.
            PointSerializer.WriteInt(writer, StringDecoder.ResolveString(1296866923), this.Strokes.Count);
            foreach (var layer in this.Strokes)
            {
                layer.WriteState(writer);
            }
        }

        //Создает ограничивающие контуры
        public override void OnBeforeSave()
        {
            // Reads Strokes[0], so at least one grid must exist, as RebuildLayout ensures.
            // FlatPoints is replaced on every call, not added to.
            var списокЛиний = new List<List<SegmentPath>>();
            FlatPoints = new List<SegmentPath>();

            foreach (var layers in Strokes[0].GetPointGroups())
            {
                // Gathers the segments of one point group, taking its nested collections in order.
                var СписокСегментов = new List<SegmentPath>();
                foreach (var их in layers)
                {
                    foreach (var item2 in их)
                    {
                        var проекция3D = item2.Clone();
                        СписокСегментов.Add(проекция3D);
                    }
                }

                списокЛиний.Add(СписокСегментов);
            }

            // Joins the per-group lists in order. For example, groups holding 2 and 3 segments
            // give a FlatPoints list of 5 segments, the first group's segments first.
            // base.OnBeforeSave runs only after FlatPoints is filled.
            foreach (var список in списокЛиний)
            {
                foreach (var сегмент in список)
                {
                    FlatPoints.Add(сегмент);
                }
            }

            base.OnBeforeSave();
        }

        //Создает траекторию для эскиза
        public override List<SegmentPath> Slice(double z0, double depth, double stepDown, double tolerance)
        {
            // Works from FlatPoints, which OnBeforeSave fills. Each segment is cloned, given its
            // direction from IsVisible3 and snapped to the given depth.
            List<SegmentPath> списокВхождений = new List<SegmentPath>();

            foreach (var segment in FlatPoints)
            {
                SegmentPath проекция3D = segment.Clone();
                проекция3D.SetClockwise(IsVisible3);
                списокВхождений.Add(SnapNodes(проекция3D, depth));
            }

            var списокТраекторий = new List<SegmentPath>();
            // When UseCache is false, the snapped contours are returned as they are. Otherwise
            // each contour is replaced by the segments Outline produces for it.
            if (!UseCache)
            {
                списокТраекторий.AddRange(списокВхождений);
                return списокТраекторий;
            }

            foreach (var kontur3DGrupa in списокВхождений)
            {
                // Outlines at a height just above z0, raised by a tenth of CurveMath.Epsilon, with
                // an offset of 1.5 times Width. For example, Width = 2 gives an offset of 3.
                var смещённый_контур_затравка = Outline(kontur3DGrupa, z0 + CurveMath.Epsilon * 0.1, Width * 1.5);

                foreach (var элемент in смещённый_контур_затравка)
                {
                    списокТраекторий.Add(элемент);
                }
            }

            return списокТраекторий;
        }

        /// <summary>
        /// Assigns the given orientation to the panel.
        /// </summary>
        internal static void SetOrientation(AvalonDock.ResizingPanel panel, System.Windows.Controls.Orientation orientation, int key, int check)
        {
            panel.Orientation = orientation;
        }
    }

}
