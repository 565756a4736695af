/*
 * Reads and writes the shape's extra saved state, and turns its stored paths into drill paths.
 * OnReadExtra handles one tag per call and sets the matching member. For the compound tags it also
 * rebuilds segments, voxel layers or parts. OnWriteExtra writes named values, then writes either
 * the relief layers or the output paths, depending on currentMode. In relief mode OnBeforeSave
 * refills OutputPaths from the first layer before the base save runs, and Slice later filters,
 * trims or outlines those OutputPaths for a given depth.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Windows.Media.Media3D;
using AvalonDock;

namespace Geometry
{
    public partial class DrawingShape : SketchElement
    {
        /// <summary>
        /// Resets the load state before reading any tag, so a null tag still leaves an initialized,
        /// unchanged shape with a timestamp list; timestamps read by an earlier tag are kept.
        /// </summary>
        protected override void OnReadExtra(BinaryReader br, string ss, DrillDocument ft)
        {
            IsInitialized3 = true;
            HasChanged = false;
            if (frameTimestamps == null)
                frameTimestamps = new List<Int64>();
            if (ss == null)
                return;

            // Each branch compares the tag with one decoded string and reads only that tag's
            // payload. A tag that matches no branch reads nothing and leaves the shape unchanged.
            if (ss == StringDecoder.DecodeString(1266591418)) this.IsClosed3 = PririTra.Script.Drill.ReadBoolValue(br, 305, 332);
            else if (ss == StringDecoder.Decode(1825513676)) this.origin = StreamWriterHelper.ReadPointValue(br);
            else if (ss == StringDecoder.DecryptString(65597272)) this.Width = PageSettings2.ReadDoubleValue(br, 576, 599);
            else if (ss == StringDecoder.ResolveString2(2082973769)) this.Height = PageSettings2.ReadDoubleValue(br, 601, 590);
            else if (ss == StringDecoder.ResolveString(1296866973)) this.OffsetY = PageSettings2.ReadDoubleValue(br, 380, 363);
            else if (ss == StringDecoder.DecodeString(1266591417)) this.Depth4 = PageSettings2.ReadDoubleValue(br, 396, 411);
            else if (ss == StringDecoder.Decode(1825513675)) this.thickness = PageSettings2.ReadDoubleValue(br, 453, 466);
            else if (ss == StringDecoder.DecryptString(65597273)) this.Scale3 = PageSettings2.ReadDoubleValue(br, 1021, 1002);
            else if (ss == StringDecoder.ResolveString2(2082973698)) this.Thickness = PageSettings2.ReadDoubleValue(br, 169, 190);
            else if (ss == StringDecoder.ResolveString(1296866972)) this.currentMode = (EngraveMode)SmoothingFilter.ReadInt(br, 658, 752);
            else if (ss == StringDecoder.DecodeString4(877434066)) PririTra.Script.Drill.ReadBoolValue(br, 888, 773);
            else if (ss == StringDecoder.DecryptString(65597350)) this.IsEnabled = PririTra.Script.Drill.ReadBoolValue(br, 495, 402);
            else if (ss == StringDecoder.DecodeString5(1122166551)) this.backgroundColor = StreamWriterHelper.ReadColorValue(br);
            else if (ss == StringDecoder.DecodeString(1266591416)) this.alignment = (Alignment)SmoothingFilter.ReadInt(br, 600, 570);
            else if (ss == StringDecoder.DecodeString3(1419167292)) this.IsLocked3 = PririTra.Script.Drill.ReadBoolValue(br, 216, 165);
            else if (ss == StringDecoder.ResolveString2(2082973768)) this.Stroke3 = PageSettings2.ReadDoubleValue(br, 649, 670);
            else if (ss == StringDecoder.ResolveString3(1195819568)) PageSettings2.ReadDoubleValue(br, 422, 433);
            else if (ss == StringDecoder.Decode(1825513674)) this.lightIntensity = PageSettings2.ReadDoubleValue(br, 525, 538);
            else if (ss == StringDecoder.DecodeString2(673209542)) this.anchor = (AlignMode)SmoothingFilter.ReadInt(br, 643, 737);
            else if (ss == StringDecoder.ResolveString(1296866915)) this.Offset = PageSettings2.ReadDoubleValue(br, 555, 572);
            else if (ss == StringDecoder.DecodeString4(877434065))
            {
                // A count is followed by that many packed longs. The list is replaced rather than
                // appended to, so a second such tag drops the first one's values; a count of zero
                // leaves an empty list.
                int Length4 = SmoothingFilter.ReadInt(br, 778, 872);
                frameTimestamps = new List<Int64>();
                for (int i = 0; i < Length4; i++)
                {
                    frameTimestamps.Add(Connector.ReadPackedLong(br, 719, 759));
                }
            }
            else if (ss == StringDecoder.DecryptString(65597351))
            {
                // OutputPaths is replaced, but Segments is appended to. Each path adds one segment
                // coloured with whatever FillColor holds when this tag is read.
                OutputPaths = new List<SegmentPath>();
                PanelExtensions.ReadPanels(OutputPaths, br);
                foreach (SegmentPath k in OutputPaths)
                {
                    Segments.Add(Material.CreateSegment(k.AsPointList(), FillColor));
                }
            }
            else if (ss == StringDecoder.DecodeString5(1122166544))
            {
                // Each grid gets the scene, colours and saved state before it is added and
                // rebuilt. The highlight colour is the backgroundColor read so far, so it depends
                // on which tags came earlier in the stream.
                int Length5 = SmoothingFilter.ReadInt(br, 946, 976);

                for (int i = 0; i < Length5; i++)
                {
                    VoxelGrid newGrid = new VoxelGrid();
                    newGrid.SetScene(Material);
                    newGrid.SetBaseColor(Stroke.GetBaseColor());
                    newGrid.SetHighlightColor(backgroundColor);
                    newGrid.ReadState(br);
                    Layers.Add(newGrid);
                    newGrid.RebuildSurfaces(true);
                    // nestedElements is overwritten on every pass, so after the loop it holds the
                    // last grid's point groups. A count of zero leaves it unchanged.
                    this.nestedElements = newGrid.GetPointGroups();
                }
            }
            else if (ss == StringDecoder.DecodeString(1266591303))
            {
                // The count is a raw Int32, not a tagged value. Each following Int32 is a shape id
                // that is resolved through the workspace's group list.
                int rows = br.ReadInt32();
                for (int i = 0; i < rows; i++)
                {
                    this.AddPart(Stroke.GetWorkspace().GetLayoutCatalog().GetGroupList().FindShapeById(br.ReadInt32()));
                }
                // Handlers are attached once, after every part has been added.
                this.AttachPartHandlers();
            }
        }

        protected override void OnWriteExtra(BinaryWriter bw)
        {
            // Each value is written with its own tag name, so the reader picks values by name
            // rather than by position.
            StreamWriterHelper.WriteNamedColor(bw, StringDecoder.ResolveString(1296866914), backgroundColor);
            StreamWriterHelper.WriteNamedBool(bw, StringDecoder.DecodeString2(673209491), IsClosed3);
            StreamWriterHelper.WriteNamedPoint3D(bw, StringDecoder.Decode(1825513676), origin);
            StreamWriterHelper.WriteNamedDouble(bw, StringDecoder.ResolveString3(1195819571), Width);
            StreamWriterHelper.WriteNamedDouble(bw, StringDecoder.ResolveString2(2082973769), Height);
            StreamWriterHelper.WriteNamedDouble(bw, StringDecoder.DecodeString3(1419167295), OffsetY);
            StreamWriterHelper.WriteNamedDouble(bw, StringDecoder.DecodeString(1266591417), Depth4);
            StreamWriterHelper.WriteNamedDouble(bw, StringDecoder.DecodeString5(1122166545), thickness);
            StreamWriterHelper.WriteNamedDouble(bw, StringDecoder.DecryptString(65597273), Scale3);
            StreamWriterHelper.WriteNamedDouble(bw, StringDecoder.DecodeString4(877434064), Thickness);
            StreamWriterHelper.WriteNamedInt(bw, StringDecoder.ResolveString(1296866972), (int)currentMode);
            StreamWriterHelper.WriteNamedInt(bw, StringDecoder.DecodeString2(673209537), (int)alignment);
            StreamWriterHelper.WriteNamedBool(bw, StringDecoder.Decode(1825513673), IsLocked3);
            StreamWriterHelper.WriteNamedDouble(bw, StringDecoder.ResolveString3(1195819570), Stroke3);
            StreamWriterHelper.WriteNamedDouble(bw, StringDecoder.ResolveString2(2082973775), Offset);
            StreamWriterHelper.WriteNamedBool(bw, StringDecoder.DecodeString3(1419167294), IsEnabled);
            StreamWriterHelper.WriteNamedDouble(bw, StringDecoder.DecodeString(1266591302), lightIntensity);
            StreamWriterHelper.WriteNamedInt(bw, StringDecoder.DecodeString5(1122166546), (int)anchor);

            // The count goes first so that a reader can tell how many z-index values follow.
            StreamWriterHelper.WriteNamedInt(bw, StringDecoder.DecryptString(65597265), Sections.Count);  // Count
            foreach (var section in Sections)
                ItemListView.WriteValue(bw, section.ZIndex(), 145, 224);

            // Relief mode saves the voxel layers themselves. Other modes save the paths, and only
            // when OutputPaths exists, so a shape with no paths writes neither.
            if (currentMode == EngraveMode.Relief)
            {
                // The layer count comes before the states, matching the reader's count-then-grids
                // loop. Zero layers writes just the count.
                StreamWriterHelper.WriteNamedInt(bw, StringDecoder.DecryptString(65597348), Layers.Count);
                foreach (var placementList in Layers)
                {
                    placementList.WriteState(bw);
                }
            }
            else if (OutputPaths != null)
            {
                // A named string marks where the panel data begins, and WritePanels writes the
                // path list after it.
                PageSettings2.WriteString(bw, StringDecoder.ResolveString(1296866913), 158, 210);
                PanelExtensions.WritePanels(OutputPaths, bw);
            }
        }

        public override void OnBeforeSave()
        {
            // Only relief mode rebuilds OutputPaths; other modes save whatever paths they already
            // hold. Layers must hold at least one grid, since only Layers[0] is used.
            if (currentMode == EngraveMode.Relief)
            {
                OutputPaths = new List<SegmentPath>();

                List<List<SegmentPath>> pathGroups = new List<List<SegmentPath>>();
                // Each point group's nested path lists are flattened into one list of cloned
                // paths. The clones keep later edits to the layer from changing the saved paths.
                foreach (List<List<SegmentPath>> placementList in Layers[0].GetPointGroups())
                {
                    List<SegmentPath> lineLineCollection = new List<SegmentPath>();
                    foreach (List<SegmentPath> placement in placementList)
                    {
                        foreach (SegmentPath path in placement)
                        {
                            lineLineCollection.Add(path.Clone());
                        }
                    }
                    pathGroups.Add(lineLineCollection);
                }

                // Groups are appended in order, so groups [[a,b],[c]] and [[d]] give OutputPaths
                // a, b, c, d.
                for (int i = 0; i < pathGroups.Count; i++)
                {
                    foreach (SegmentPath loopb in pathGroups[i])
                    {
                        OutputPaths.Add(loopb);
                    }
                }
            }

            // The base save runs last, so it sees the rebuilt OutputPaths.
            base.OnBeforeSave();
        }

        public override List<SegmentPath> Slice(double totalDrillDepth, double zDepthCutOff, double materialHeight, double drillTipOffset)
        {
            ScriptRunner.CollectGarbage(374, 354);

            List<SegmentPath> _DrillRingItems = new List<SegmentPath>();
            foreach (SegmentPath suppliedObj in OutputPaths)
            {
                if (currentMode == EngraveMode.Contour)
                {
                    // Contour paths are kept only when the cutoff is at or above the stroke's top
                    // Z. They are cloned before scaling so that the stored OutputPaths stay
                    // untouched. Other modes fall through to the depth test below.
                    if (zDepthCutOff >= Stroke.TopZ())
                    {
                        // Make a copy of the path
                        SegmentPath suppliedObjCopy = suppliedObj.Clone();
                        suppliedObjCopy.ScaleSegments(zDepthCutOff);
                        suppliedObjCopy = Trim(suppliedObjCopy, totalDrillDepth, zDepthCutOff, materialHeight, drillTipOffset);
                        _DrillRingItems.Add(suppliedObjCopy);
                    }
                    continue;
                }

                // A path is kept if any segment start, or the final end point, reaches
                // totalDrillDepth or deeper. For example, with a depth of -2, a path whose start
                // Zs are -1 and -3 is kept.
                bool largeThanCutoff = false;
                foreach (Arc2 segment in suppliedObj)
                {
                    Point3D start = segment.StartPoint;
                    if (ArcShape3.ExtractZ(ref start, 450, 419) <= totalDrillDepth)
                        largeThanCutoff = true;
                }
                // The start loop never sees the last end point, so it is tested separately. This
                // indexing needs at least one segment in the path.
                Point3D end = suppliedObj[suppliedObj.Count - 1].EndPoint;
                if (ArcShape3.ExtractZ(ref end, 1011, 914) <= totalDrillDepth)
                    largeThanCutoff = true;

                if (largeThanCutoff)
                {
                    SegmentPath targetItem = suppliedObj.Clone();
                    targetItem.SetClockwise(IsClosed3);
                    _DrillRingItems.Add(SnapNodes(targetItem, zDepthCutOff));
                }
            }

            List<SegmentPath> edges = new List<SegmentPath>();
            // Collapsed shapes are replaced by outlines offset a tenth of a millimetre below
            // totalDrillDepth, with a width of Depth4 * 1.5. For example, a Depth4 of 2 gives 3.
            if (IsCollapsed)
            {
                foreach (SegmentPath focus in _DrillRingItems)
                {
                    edges.AddRange(Outline(focus, totalDrillDepth + (CurveMath.OneMillimeter * 0.1), Depth4 * 1.5));
                }
            }
            else
                edges.AddRange(_DrillRingItems);

            return edges;
        }

        #region"Static Delegates"

        /// <summary>
        /// Runs the bootstrap initialisation once, before the type is first used.
        /// </summary>
        [SecuritySafeCritical]
        static DrawingShape()
        {
            Bootstrap.EnsureInitialized();
        }

        internal static bool TryCloseContent(ManagedContent content, int first, int second)
        {
            while ((second ^ first) != 42)
            {
            }
            return content.Close();
        }

        #endregion
    }
}
