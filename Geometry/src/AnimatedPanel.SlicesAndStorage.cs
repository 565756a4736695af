/*
 * Builds and stores the slice geometry of an animated panel shape. BuildSlices clears every layer
 * mesher, picks a slice depth through a chain of fallbacks, and sets up the first GridMesher from
 * the shape's origin, sizes and color sources before rebuilding it. ReadFrom and WriteTo carry the
 * shape's fields as named records. ReadFrom maps each record key through a lazily built static
 * table to one field, while WriteTo writes the fields, then attached-node values, then each
 * layer's own data. FlattenFacets copies the first layer's segment groups into the facets list,
 * which Tessellate then clones, orients, clamps and splits further only for a mirrored shape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class AnimatedPanel : Shape3D
    {
        /// <summary>
        /// Maps a record key to the case index used by the switch in ReadFrom. The table is static,
        /// so all instances share it. It is built the first time ReadFrom receives a non-null key
        /// and is never rebuilt.
        /// </summary>
        static Dictionary<string, int> propertyKeys;

        /// <summary>
        /// Rebuilds the slice mesh from colorSources. When colorSources is null it returns before
        /// starting progress, so the document's progress state is untouched. Otherwise
        /// StartProgress and EndProgress wrap all of the work.
        /// </summary>
        void BuildSlices()
        {
            if (colorSources == null)
            {
                return;
            }
            canvas.GetProjectDocument().StartProgress(PathBuilder.JoinFour(StringDecoder.Decrypt(957506117), name, StringDecoder.DecodeString4(1467998796), Localizer.Creator.LocalizeText(StringDecoder.DecodeString4(1467998795)), 984, 902));
            isDirty = false;
            // Every layer loses its patches and solids and takes baseLevel as its tolerance, not
            // just the layer rebuilt below. Any layer after index 0 is left cleared by this
            // method.
            foreach (GridMesher layer in layers)
            {
                layer.ClearPatches();
                layer.Solids().Clear();
                layer.Tolerance(baseLevel);
            }
            // The slice depth falls back in order: depth2, then extent, then the result of
            // Win32Api.Gdi.Ⴃ on the document bounding box, then 10. For example, depth2 0, extent
            // 0 and a zero bounding-box result give a step of 10, while depth2 0 and extent 2.5
            // give 2.5.
            double step = depth2;
            if (step == 0.0)
            {
                step = extent;
            }
            if (step == 0.0)
            {
                Rect3D bounds = canvas.GetProjectDocument().GetDocument().GetBoundingBox3D();
                step = Win32Api.Gdi.Ⴃ(ref bounds, 468, 440);
            }
            if (step == 0.0)
            {
                step = 10.0;
            }
            GridMesher mesher;
            // Only layer 0 is configured here. It is created and added when the list is empty, so
            // after this point layers holds at least one mesher.
            if (layers.Count == 0)
            {
                mesher = new GridMesher();
                layers.Add(mesher);
            }
            else
            {
                mesher = layers[0];
            }
            mesher.Tessellator(scene);
            mesher.FillColor(color);
            mesher.EdgeColor(canvas.GetPathColor());
            // The origin's X, Y and Z components each become the mesher's origin on that axis.
            mesher.OriginX(CurvePath.ExtractX(ref origin, 970, 943));
            mesher.OriginY(ImageLibrary.GetY(ref origin, 173, 250));
            mesher.OriginZ(PrintSettings.GetPointZ(ref origin, 555, 536));
            // The sizes come from maximum, offsetY and the chosen step, so a zero depth setting
            // never reaches SizeZ.
            mesher.SizeX(maximum);
            mesher.SizeY(offsetY);
            mesher.SizeZ(step);
            // The solids were cleared above, so after this line they hold exactly the entries of
            // colorSources.
            mesher.Solids().AddRange(colorSources);
            // Every edge of every solid has its split flag reset before Rebuild, so the rebuild
            // starts from unsplit edges.
            foreach (FaceGroup group in mesher.Solids())
            {
                foreach (Edge2 edge in group)
                {
                    edge.SetIsSplit(false);
                }
            }
            mesher.Rebuild(true);
            mesher.IsClosed(true);
            canvas.GetProjectDocument().EndProgress();
        }

        /// <summary>
        /// Handles one keyed record. The key chooses both the field to set and the helper that
        /// reads its value from reader.
        /// </summary>
        protected override void ReadFrom(BinaryReader reader, string key, DrawingDocument document)
        {
            // These resets run before the key check. A null or unknown key still marks the shape
            // as loaded and leaves a pending child-id list; ids read by case 18 are kept by the
            // later records.
            isLoaded = true;
            isDirty = false;
            if (all == null)
            {
                all = new List<long>();
            }
            if (key == null)
            {
                return;
            }
            // The indices 0 to 20 match the switch cases below one for one.
            if (propertyKeys == null)
            {
                propertyKeys = new Dictionary<string, int>(21)
                {
                    { StringDecoder.ResolveString(1017064645), 0 },
                    { StringDecoder.DecodeString2(1906432676), 1 },
                    { StringDecoder.DecodeString3(1540053438), 2 },
                    { StringDecoder.DecodeString6(224054184), 3 },
                    { StringDecoder.DecodeString4(1467998794), 4 },
                    { StringDecoder.ResolveString(1017064644), 5 },
                    { StringDecoder.DecodeString2(1906432766), 6 },
                    { StringDecoder.DecodeString3(1540053439), 7 },
                    { StringDecoder.DecodeString6(224054183), 8 },
                    { StringDecoder.DecodeString4(1467998910), 9 },
                    { StringDecoder.DecryptString(1890623498), 10 },
                    { StringDecoder.DecodeString3(1540053425), 11 },
                    { StringDecoder.Decrypt(957506230), 12 },
                    { StringDecoder.ResolveString(1017064496), 13 },
                    { StringDecoder.DecodeString5(1434660598), 14 },
                    { StringDecoder.DecodeString6(224054103), 15 },
                    { StringDecoder.DecryptString2(687115706), 16 },
                    { StringDecoder.DecodeString2(1906432521), 17 },
                    { StringDecoder.DecodeString(540082033), 18 },
                    { StringDecoder.DecodeString4(1467998907), 19 },
                    { StringDecoder.DecryptString(1890623719), 20 }
                };
            }
            int index;
            // An unknown key returns without reading anything, so the reader's position stays
            // where the caller left it.
            if (!propertyKeys.TryGetValue(key, out index))
            {
                return;
            }
            switch (index)
            {
                case 0:
                    isClosed = ElementList.ReadFlag(reader, 131, 171);
                    break;
                case 1:
                    origin = BinaryHelper.ReadPoint3DValue(reader);
                    break;
                case 2:
                    maximum = BinaryHelpers.ReadBinaryDouble(reader, 148, 232);
                    break;
                case 3:
                    offsetY = BinaryHelpers.ReadBinaryDouble(reader, 176, 204);
                    break;
                case 4:
                    extent = BinaryHelpers.ReadBinaryDouble(reader, 694, 714);
                    break;
                case 5:
                    minimum = BinaryHelpers.ReadBinaryDouble(reader, 357, 281);
                    break;
                case 6:
                    currentValue = BinaryHelpers.ReadBinaryDouble(reader, 523, 631);
                    break;
                case 7:
                    depth = BinaryHelpers.ReadBinaryDouble(reader, 557, 593);
                    break;
                case 8:
                    baseLevel = BinaryHelpers.ReadBinaryDouble(reader, 87, 43);
                    break;
                // The flag is read and discarded. This keeps the reader aligned for the next
                // record without changing any field. Case 14 does the same with a double.
                case 9:
                    ElementList.ReadFlag(reader, 247, 223);
                    break;
                case 10:
                    isEnabled = ElementList.ReadFlag(reader, 738, 714);
                    break;
                case 11:
                    baseColor = BinaryHelper.ReadColorValue(reader);
                    break;
                case 12:
                    // The stored integer is cast straight to Alignment2, mirroring the (int) cast
                    // that WriteTo uses for the same field.
                    alignment = (Alignment2)Polyline3D.ReadInteger(reader, 847, 859);
                    break;
                case 13:
                    lineWidth = BinaryHelpers.ReadBinaryDouble(reader, 789, 873);
                    break;
                case 14:
                    BinaryHelpers.ReadBinaryDouble(reader, 168, 212);
                    break;
                case 15:
                    elevation = BinaryHelpers.ReadBinaryDouble(reader, 7, 123);
                    break;
                case 16:
                    alignment2 = (Alignment)Polyline3D.ReadInteger(reader, 855, 835);
                    break;
                case 17:
                    depth2 = BinaryHelpers.ReadBinaryDouble(reader, 1016, 900);
                    break;
                case 18:
                    {
                        // Replaces all with a new list of count longs. A count of zero or less
                        // leaves it empty.
                        int count = Polyline3D.ReadInteger(reader, 566, 546);
                        all = new List<long>();
                        for (int i = 0; i < count; i++)
                        {
                            all.Add(SplashWindow.ReadLong(reader, 846, 862));
                        }
                        break;
                    }
                case 19:
                    {
                        // Meshers read here are appended to layers without clearing it first. Each
                        // one gets the scene and colors before Read and is rebuilt after it. Fill
                        // uses the path color and edge uses baseColor, the reverse of the pairing
                        // in BuildSlices.
                        int count = Polyline3D.ReadInteger(reader, 571, 559);
                        for (int i = 0; i < count; i++)
                        {
                            GridMesher mesher = new GridMesher();
                            mesher.Tessellator(scene);
                            mesher.FillColor(canvas.GetPathColor());
                            mesher.EdgeColor(baseColor);
                            mesher.Read(reader);
                            layers.Add(mesher);
                            mesher.Rebuild(true);
                            // This is reassigned on each pass, so after the loop gridCells holds
                            // the segment groups of the last mesher read. With a count of zero it
                            // is not touched.
                            gridCells = mesher.SegmentGroups();
                        }
                        break;
                    }
                case 20:
                    {
                        // Unlike the other cases, the count and the ids here are read with plain
                        // ReadInt32 calls rather than a keyed helper.
                        int count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            int id = reader.ReadInt32();
                            // Each id is looked up in the document's default layer and added as a
                            // child.
                            AddChild(canvas.GetProjectDocument().GetDocument().DefaultLayer().FindItemById(id));
                        }
                        // Runs once, after all children from this record have been added.
                        AttachAllNodes();
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes the fields as named records, then a node count followed by one unnamed integer
        /// per node, then a layer count followed by each layer's own data. The unnamed values
        /// follow their count directly, so their order and number must match what the reader
        /// expects after that count.
        /// </summary>
        protected override void WriteTo(BinaryWriter writer)
        {
            BinaryHelper.WriteNamedColor(writer, StringDecoder.DecodeString4(1467998791), baseColor);
            BinaryHelper.WriteNamedBool(writer, StringDecoder.DecodeString(540082113), isClosed);
            BinaryHelper.WriteNamedPoint3D(writer, StringDecoder.DecodeString2(1906432676), origin);
            BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecryptString2(687115607), maximum);
            BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString6(224054184), offsetY);
            BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString5(1434660386), extent);
            BinaryHelper.WriteNamedDouble(writer, StringDecoder.ResolveString(1017064644), minimum);
            BinaryHelper.WriteNamedDouble(writer, StringDecoder.Decrypt(957506118), currentValue);
            BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString3(1540053439), depth);
            BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecryptString(1890623511), baseLevel);
            BinaryHelper.WriteNamedBool(writer, StringDecoder.DecodeString4(1467998908), isEnabled);
            BinaryHelper.WriteNamedInt32(writer, StringDecoder.DecodeString(540082048), (int)alignment);
            BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString2(1906432524), lineWidth);
            BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecryptString2(687115709), depth2);
            BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString6(224054103), elevation);
            BinaryHelper.WriteNamedInt32(writer, StringDecoder.DecodeString5(1434660589), (int)alignment2);
            // The count is written before the values, so the count must equal the number of values
            // written by the loop that follows.
            BinaryHelper.WriteNamedInt32(writer, StringDecoder.ResolveString(1017064646), attachedNodes.Count);
            using (List<DrawingItem>.Enumerator enumerator = attachedNodes.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DrawingItem a = enumerator.Current;
                    // Each attached node contributes its ZOrder as a bare integer.
                    PrioritizedPlacement.WriteInt(writer, a.ZOrder, 763, 692);
                }
            }
            // Each GridMesher writes its own data after this count, in list order.
            BinaryHelper.WriteNamedInt32(writer, StringDecoder.DecryptString(1890623499), layers.Count);
            using (List<GridMesher>.Enumerator enumerator2 = layers.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    GridMesher layer = enumerator2.Current;
                    layer.Write(writer);
                }
            }
        }

        /// <summary>
        /// Replaces facets with contours taken from layer 0. With an empty layers list, the List
        /// indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public override void FlattenFacets()
        {
            facets = new List<Contour>();
            List<List<Contour>> list = new List<List<Contour>>();
            // Segment groups are nested three levels deep. Every contour of one outer group is
            // cloned into a single list, so the outer grouping survives this pass and the inner
            // levels are merged.
            using (List<List<List<Contour>>>.Enumerator enumerator = layers[0].SegmentGroups().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    List<List<Contour>> current = enumerator.Current;
                    List<Contour> groupContours = new List<Contour>();
                    using (List<List<Contour>>.Enumerator enumerator2 = current.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            List<Contour> current2 = enumerator2.Current;
                            using (List<Contour>.Enumerator enumerator3 = current2.GetEnumerator())
                            {
                                while (enumerator3.MoveNext())
                                {
                                    Contour current3 = enumerator3.Current;
                                    groupContours.Add(current3.Clone());
                                }
                            }
                        }
                    }
                    list.Add(groupContours);
                }
            }
            // The per-group lists are then joined in order, so facets ends up as one flat list
            // that follows the order of the segment groups.
            using (List<List<Contour>>.Enumerator enumerator4 = list.GetEnumerator())
            {
                while (enumerator4.MoveNext())
                {
                    List<Contour> current4 = enumerator4.Current;
                    using (List<Contour>.Enumerator enumerator5 = current4.GetEnumerator())
                    {
                        while (enumerator5.MoveNext())
                        {
                            Contour current5 = enumerator5.Current;
                            facets.Add(current5);
                        }
                    }
                }
            }
            // The base call runs after facets has been filled, so it sees the new list.
            base.FlattenFacets();
        }

        /// <summary>
        /// Works from facets, so FlattenFacets must have filled it first. Each facet is cloned,
        /// oriented according to isClosed, and clamped to level.
        /// </summary>
        public override List<Contour> Tessellate(double step, double level, double from, double to)
        {
            List<Contour> list = new List<Contour>();
            using (List<Contour>.Enumerator enumerator = facets.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Contour current = enumerator.Current;
                    Contour val = current.Clone();
                    val.EnsureOrientation(isClosed);
                    list.Add(ClampToDepth(val, level));
                }
            }

            List<Contour> tessellated = new List<Contour>();
            // Only a mirrored shape is offset. The offset is the step plus a tenth of
            // Tolerances.DepthUnit, with minimum * 1.5 as the second limit. For example, step 2 and
            // minimum 0.4 give about 2 and 0.6.
            if (isMirrored)
            {
                using (List<Contour>.Enumerator enumerator2 = list.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        Contour current2 = enumerator2.Current;
                        tessellated.AddRange(SplitAboveLevel(current2, step + Tolerances.DepthUnit * 0.1, minimum * 1.5));
                    }
                }
            }
            else
            {
                // A shape that is not mirrored gets the clamped contours back unchanged, in a new
                // list.
                tessellated = new List<Contour>();
                tessellated.AddRange(list);
            }
            return tessellated;
        }

        /// <summary>
        /// Creates a Graphics for image only when key2 XOR key1 equals 80, for example key1 3 and
        /// key2 83. Any other pair enters an endless loop and never returns.
        /// </summary>
        internal static System.Drawing.Graphics CreateGraphics(System.Drawing.Image image, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 80:
                    return System.Drawing.Graphics.FromImage(image);
                default:
                    while (true)
                    {
                    }
            }
        }

        /// <summary>
        /// The XOR of the two keys picks the property that receives value. For example, key1 1 and
        /// key2 80 give 81 and set ContentType, while key1 0 and key2 80 give 80 and set Method.
        /// Any other result never returns.
        /// </summary>
        internal static void ConfigureRequest(System.Net.WebRequest request, string value, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 81:
                    request.ContentType = value;
                    break;
                case 80:
                    request.Method = value;
                    break;
                default:
                    while (true)
                    {
                    }
            }
        }
    }
}
