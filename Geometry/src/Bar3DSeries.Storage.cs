/*
 * Reads and writes a bar series' fields in a binary stream, and slices its contours at a z-level.
 * ReadFrom handles one stored name per call: it either sets a single field or rebuilds a
 * collection, such as element ids, contours (each drawn into the scene as a polyline), grid
 * meshers or child items. WriteTo writes the scalar fields and the children's z-orders, then
 * writes either the meshers or the contours, depending on the fill mode. In hatch mode,
 * FlattenFacets copies the first mesher's contour groups into contourPoints before calling the
 * base. Tessellate then filters those contours for one level, so contourPoints must be filled
 * before it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry
{
    public partial class Bar3DSeries : Shape3D
    {
        /// <summary>
        /// Called once per stored field name. Each call creates the element id list if it is missing
        /// and marks the shape initialized and not dirty. Names not listed below are ignored.
        /// </summary>
        protected override void ReadFrom(BinaryReader reader, string name, DrawingDocument document)
        {
            // These three steps run for every name, including names no case handles, so even an
            // ignored field marks the shape loaded.
            this.isInitialized = true;
            this.isDirty = false;
            this.elementIds = this.elementIds ?? new List<long>();
            switch (name)
            {
                case "entityname":
                    this.enabled = ElementList.ReadFlag(reader, 100, 76);
                    return;
                case "type":
                    this.origin = BinaryHelper.ReadPoint3D(reader);
                    return;
                case "parentname":
                    this.scale = BinaryHelpers.ReadBinaryDouble(reader, 886, 778);
                    return;
                case "id":
                    this.lineWidth = BinaryHelpers.ReadBinaryDouble(reader, 370, 270);
                    return;
                case "globalid":
                    this.height = BinaryHelpers.ReadBinaryDouble(reader, 93, 33);
                    return;
                case "name":
                    this.opacity = BinaryHelpers.ReadBinaryDouble(reader, 629, 521);
                    return;
                case "m_bUseLengthStrings":
                    this.spacing = BinaryHelpers.ReadBinaryDouble(reader, 962, 958);
                    return;
                case "parentid":
                    this.ratio = BinaryHelpers.ReadBinaryDouble(reader, 4, 120);
                    return;
                case "tessellate":
                    this.originZ = BinaryHelpers.ReadBinaryDouble(reader, 854, 810);
                    return;
                case "tolerance":
                    this.mode = (FillStyle)Polyline3D.ReadInteger(reader, 52, 32);
                    return;
                case "v":
                    // The flag is read only to advance the stream past it, and the value is
                    // discarded.
                    ElementList.ReadFlag(reader, 247, 223);
                    return;
                case "color":
                    this.focusable = ElementList.ReadFlag(reader, 267, 291);
                    return;
                case "m_fontname":
                    this.color = BinaryHelper.ReadColor(reader);
                    return;
                case "layername":
                    this.alignment = (Alignment2)Polyline3D.ReadInteger(reader, 1016, 1004);
                    return;
                case "Layerrenderstate":
                    this.isEraser = ElementList.ReadFlag(reader, 523, 547);
                    return;
                case "weight":
                    this.centerOffset = BinaryHelpers.ReadBinaryDouble(reader, 302, 338);
                    return;
                case "Usecolor":
                    // As with "v", the value is read and dropped so that later fields stay
                    // aligned.
                    BinaryHelpers.ReadBinaryDouble(reader, 844, 816);
                    return;
                case "cpx":
                    this.thickness = BinaryHelpers.ReadBinaryDouble(reader, 863, 803);
                    return;
                case "length":
                    this.alignment2 = (Alignment)Polyline3D.ReadInteger(reader, 11, 31);
                    return;
                case "direction":
                {
                    // This case reads the double directly from the reader rather than through the
                    // BinaryHelpers call the other double fields use.
                    this.angle = reader.ReadDouble();
                    return;
                }
                case "lineweight":
                {
                    // Layout: an Int32 count, then that many Int64 ids. Any earlier list is
                    // replaced, so a count of zero or less leaves an empty list.
                    int idCount = reader.ReadInt32();
                    this.elementIds = new List<long>();
                    for (int i = 0; i < idCount; i++)
                    {
                        this.elementIds.Add(reader.ReadInt64());
                    }
                    return;
                }
                case "normal":
                {
                    // contourPoints is replaced outright, but hatchLines is only appended to, so
                    // polylines from earlier reads stay in it. The scene must already exist, and
                    // each contour is drawn with the base color.
                    this.contourPoints = new List<Contour>();
                    MeshExtensions.ReadElements(this.contourPoints, reader);
                    using (List<Contour>.Enumerator enumerator = this.contourPoints.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Contour current = enumerator.Current;
                            this.hatchLines.Add(this.scene.AddPolyline(current.ToPoints(), base.color));
                        }
                    }
                    return;
                }
                case "dotsperunit":
                {
                    // Each mesher is given its scene, fill color and edge color before it reads
                    // its own data, then joins segments and is rebuilt.
                    int mesherCount = Polyline3D.ReadInteger(reader, 90, 78);
                    for (int j = 0; j < mesherCount; j++)
                    {
                        GridMesher mesher = new GridMesher();
                        mesher.Tessellator(this.scene);
                        mesher.FillColor(this.canvas.GetFillColor());
                        mesher.EdgeColor(this.color);
                        mesher.Read(reader);
                        this.segments.Add(mesher);
                        mesher.Rebuild(true);
                        // This is overwritten on every pass, so after the loop it holds the groups
                        // of the last mesher read; with a count of zero it is left unchanged.
                        this.chunkGroups = mesher.SegmentGroups();
                    }
                    return;
                }
                case "p":
                {
                    // Layout: an Int32 count followed by Int32 item ids, each resolved in the
                    // document's default layer.
                    int itemCount = reader.ReadInt32();
                    for (int k = 0; k < itemCount; k++)
                    {
                        int id = reader.ReadInt32();
                        this.AddItem(this.canvas.GetWorkspace().GetDocument().DefaultLayer().FindItemById(id));
                    }
                    // Tracking runs once, after every item has been added, not once per item.
                    this.TrackAllItems();
                    return;
                }
            }
        }

        /// <summary>
        /// Fields are written in a fixed order, which is not the order of the cases in ReadFrom;
        /// each value is tagged with its name.
        /// </summary>
        protected override void WriteTo(BinaryWriter writer)
        {
            BinaryHelper.WriteColor(writer, "m_fontname", this.color);
            BinaryHelper.WriteBool(writer, "entityname", this.enabled);
            BinaryHelper.WritePoint3D(writer, "type", this.origin);
            BinaryHelper.WriteDouble(writer, "parentname", this.scale);
            BinaryHelper.WriteDouble(writer, "id", this.lineWidth);
            BinaryHelper.WriteDouble(writer, "globalid", this.height);
            BinaryHelper.WriteDouble(writer, "name", this.opacity);
            BinaryHelper.WriteDouble(writer, "m_bUseLengthStrings", this.spacing);
            BinaryHelper.WriteDouble(writer, "parentid", this.ratio);
            BinaryHelper.WriteDouble(writer, "tessellate", this.originZ);
            BinaryHelper.WriteInt(writer, "tolerance", (int)this.mode);
            BinaryHelper.WriteInt(writer, "layername", (int)this.alignment);
            BinaryHelper.WriteBool(writer, "Layerrenderstate", this.isEraser);
            BinaryHelper.WriteDouble(writer, "weight", this.centerOffset);
            BinaryHelper.WriteDouble(writer, "direction", this.angle);
            BinaryHelper.WriteBool(writer, "color", this.focusable);
            BinaryHelper.WriteDouble(writer, "cpx", this.thickness);
            BinaryHelper.WriteInt(writer, "length", (int)this.alignment2);
            // The child count is written first, followed by one z-order value per child, in list
            // order.
            BinaryHelper.WriteInt(writer, "p", this.children.Count);
            using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DrawingItem current = enumerator.Current;
                    PrioritizedPlacement.WriteInt(writer, current.ZOrder, 785, 862);
                }
            }
            // Only one geometry block is written: the meshers in hatch mode, otherwise the
            // contours.
            bool isHatch = this.mode == FillStyle.Hatch;
            if (isHatch)
            {
                // The count comes before the meshers, and each mesher then writes its own data,
                // matching the count-then-Read loop in the "dotsperunit" case.
                BinaryHelper.WriteInt(writer, "dotsperunit", this.segments.Count);
                using (List<GridMesher>.Enumerator enumerator2 = this.segments.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        GridMesher current2 = enumerator2.Current;
                        current2.Write(writer);
                    }
                }
            }
            else
            {
                // In other modes with no contours, no geometry block is written at all.
                bool hasContours = this.contourPoints != null;
                if (hasContours)
                {
                    RouteGenerator.WriteLabel(writer, "normal", 782, 770);
                    MeshExtensions.WriteElements(this.contourPoints, writer);
                }
            }
        }

        public override void FlattenFacets()
        {
            // Hatch mode needs at least one mesher, because segments[0] throws
            // ArgumentOutOfRangeException on an empty list.
            bool isHatch = this.mode == FillStyle.Hatch;
            if (isHatch)
            {
                this.contourPoints = new List<Contour>();
                List<List<Contour>> list = new List<List<Contour>>();
                // Each group is a list of contour lists. It is flattened into one list of clones,
                // so later edits to contourPoints leave the mesher's own contours untouched.
                foreach (List<List<Contour>> current in this.segments[0].SegmentGroups())
                {
                    List<Contour> groupContours = new List<Contour>();
                    foreach (List<Contour> current2 in current)
                    {
                        foreach (Contour current3 in current2)
                        {
                            groupContours.Add(current3.Clone());
                        }
                    }
                    list.Add(groupContours);
                }
                // Groups are concatenated in order, so contourPoints ends with all of group one's
                // contours, then all of group two's, and so on.
                foreach (List<Contour> current4 in list)
                {
                    foreach (Contour current5 in current4)
                    {
                        this.contourPoints.Add(current5);
                    }
                }
            }
            // The base call runs in every mode, after contourPoints has been refreshed in hatch
            // mode.
            base.FlattenFacets();
        }

        public override List<Contour> Tessellate(double zLevel, double offset, double sizeX, double sizeY)
        {
            ReplTextBox.ForceCollect(132, 167);
            // Each contour in contourPoints is kept or dropped on its own. The mode is checked
            // again for each one, but it cannot change during the loop.
            List<Contour> list = new List<Contour>();
            using (List<Contour>.Enumerator enumerator = this.contourPoints.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Contour current = enumerator.Current;
                    bool isOutline = this.mode == FillStyle.Outline;
                    if (isOutline)
                    {
                        // An offset below the canvas minimum drops the contour completely. For
                        // example, an offset of 0.5 against a minimum of 1 yields nothing for this
                        // contour.
                        bool offsetAllowed = offset >= this.canvas.GetMinimumOffset();
                        if (offsetAllowed)
                        {
                            // The clone is offset and then given a ramp, which leaves the stored
                            // contour unchanged.
                            Contour contour = current.Clone();
                            contour.OffsetAll(offset);
                            contour = this.AddRamp(contour, zLevel, offset, sizeX, sizeY);
                            list.Add(contour);
                        }
                    }
                    else
                    {
                        // A contour is kept if any edge starts at or below zLevel, or if its last
                        // edge ends there. For example, at zLevel 5, edges starting at z 7 and 6
                        // with a final end at z 4 are kept because 4 <= 5.
                        bool reachesLevel = false;
                        using (List<ArcEdge>.Enumerator enumerator2 = current.GetEnumerator())
                        {
                            while (enumerator2.MoveNext())
                            {
                                ArcEdge edge = enumerator2.Current;
                                Point3D start = edge.StartPoint();
                                bool startReachesLevel = PrintSettings.GetPointZ(ref start, 160, 147) <= zLevel;
                                if (startReachesLevel)
                                {
                                    reachesLevel = true;
                                }
                            }
                        }
                        // The last edge is read by index, so each contour must have at least one
                        // edge.
                        Point3D end = current[current.Count - 1].EndPoint();
                        bool endReachesLevel = PrintSettings.GetPointZ(ref end, 354, 337) <= zLevel;
                        if (endReachesLevel)
                        {
                            reachesLevel = true;
                        }
                        if (reachesLevel)
                        {
                            // The copy is oriented according to the enabled flag and then clamped
                            // to depth using the offset.
                            Contour contour2 = current.Clone();
                            contour2.EnsureOrientation(this.enabled);
                            list.Add(this.ClampToDepth(contour2, offset));
                        }
                    }
                }
            }
            List<Contour> tessellated;
            if (this.hidden)
            {
                tessellated = new List<Contour>();
                using (List<Contour>.Enumerator enumerator3 = list.GetEnumerator())
                {
                    while (enumerator3.MoveNext())
                    {
                        Contour current2 = enumerator3.Current;
                        // The split level sits a tenth of Epsilon above zLevel, and the second
                        // argument is 1.5 times the opacity. For example, an opacity of 2 passes
                        // 3.
                        tessellated.AddRange(this.SplitAboveLevel(current2, zLevel + Tolerances.Epsilon * 0.1, this.opacity * 1.5));
                    }
                }
            }
            else
            {
                // When the series is not hidden, the kept contours are returned as they are, in a
                // new list.
                tessellated = new List<Contour>();
                tessellated.AddRange(list);
            }
            return tessellated;
        }
    }
}
