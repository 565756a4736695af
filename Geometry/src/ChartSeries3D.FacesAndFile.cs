/*
 * Rebuilds a chart series' 3D bar mesh from its segments and stored sizes, reads and writes the
 * series' settings as keyed binary entries, and turns the mesh's contours into tessellated paths.
 * RebuildFaces clears every GridMesher in bars, then fills and rebuilds only the first one.
 * ReadFrom handles one key per call and reads only the value for that key from the reader, while
 * WriteTo emits the settings, the features and the bars in a fixed order. FlattenFacets copies the
 * first bar's contours into edges, which is the list Tessellate later clones, orients, clamps and
 * optionally splits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry
{
    public partial class ChartSeries3D : Shape3D
    {
        /// <summary>
        /// Maps each key string to the case index used by ReadFrom; it is built once, on the first
        /// ReadFrom call with a non-null key, and then shared by all instances.
        /// </summary>
        private static Dictionary<string, int> lookupDictionary;

        /// <summary>
        /// Does nothing when segments is null; otherwise it notifies the workspace, resets every
        /// bar, loads the segments into the first bar with the current origin and sizes, rebuilds
        /// that bar and refreshes the workspace.
        /// </summary>
        private void RebuildFaces()
        {
            double step;
            GridMesher mesher;

            // Returning here happens before isDirty is cleared, so a series without segments stays
            // dirty.
            if (segments == null)
            {
                return;
            }
            canvas.GetWorkspace().NotifyNamedChange(PathBuilder.Concat(StringDecoder.Decrypt(957506117), name, StringDecoder.DecodeString4(1467998796), Localizer.Creator.Localize(StringDecoder.DecodeString4(1467998795)), 690, 748));
            isDirty = false;
            // Every bar is emptied and given lineWidth as its tolerance, but only bars[0] is
            // filled again below, so any further bars remain empty.
            foreach (GridMesher bar in bars)
            {
                bar.ClearPatches();
                bar.Solids().Clear();
                bar.Tolerance(lineWidth);
            }

            // The Z size falls back in turn: angle, then height, then the Z size of the document
            // bounds, then 10. For example, angle 0 and height 25 give 25, and all three at zero
            // give 10.
            step = angle;
            if (step == 0)
            {
                step = height;
            }
            if (step == 0)
            {
                Rect3D bounds = canvas.GetWorkspace().GetDocument().GetBounds();
                step = Win32Api.Gdi.GetSizeZ(ref bounds, 750, 642);
            }
            if (step == 0)
            {
                step = 10;
            }

            // The first bar is reused when one exists, so repeated rebuilds keep using the same
            // mesher instead of adding new ones.
            mesher = null;
            if (bars.Count == 0)
            {
                mesher = new GridMesher();
                bars.Add(mesher);
            }
            else
            {
                mesher = bars[0];
            }

            mesher.Tessellator(scene);
            mesher.FillColor(color);
            mesher.EdgeColor(canvas.GetDefaultColor());
            mesher.OriginX(CurvePath.ExtractX(ref origin, 700, 729));
            mesher.OriginY(ImageLibrary.GetY(ref origin, 918, 961));
            mesher.OriginZ(PrintSettings.GetPointZ(ref origin, 665, 682));
            mesher.SizeX(endAngle);
            mesher.SizeY(depth2);
            mesher.SizeZ(step);
            // The solids list was cleared above, so after this call the mesher holds exactly the
            // current segments.
            mesher.Solids().AddRange(segments);
            // Clears the processed flag on every edge of the newly added groups before
            // Rebuild(true) runs.
            foreach (FaceGroup faceGroup in mesher.Solids())
            {
                foreach (Edge2 edge in faceGroup)
                {
                    edge.SetProcessed(false);
                }
            }
            mesher.Rebuild(true);
            canvas.GetWorkspace().Refresh();
        }
        /// <summary>
        /// Reads the single value that belongs to key and stores it in the matching field; each
        /// call also sets isLoaded, clears isDirty and replaces ids with a new empty list.
        /// </summary>
        protected override void ReadFrom(BinaryReader sr, string key, DrawingDocument descr)
        {
            int counter;
            string lookup;
            int idx;
            double tmp;
            isLoaded = true;
            isDirty = false;
            ids = new List<long>();
            // With a null key only the flags and ids above change, and nothing is read from the
            // stream.
            if ((lookup = key) != null)
            {
                if (lookupDictionary == null)
                {
                    lookupDictionary = new Dictionary<string, int>(22)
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
                        { StringDecoder.DecodeString6(224054107), 15 },
                        { StringDecoder.DecryptString2(687115682), 16 },
                        { StringDecoder.DecodeString2(1906432728), 17 },
                        { StringDecoder.DecodeString(540082037), 18 },
                        { StringDecoder.DecodeString4(1467998909), 19 },
                        { StringDecoder.DecryptString(1890623499), 20 },
                        { StringDecoder.DecodeString3(1540053434), 21 }
                    };
                }
                // A key missing from the dictionary is ignored without consuming any bytes, and so
                // is an index that has no case.
                if (lookupDictionary.TryGetValue(lookup, out idx))
                {
                    switch (idx)
                    {
                        case 0:
                            isClosed = ElementList.ReadFlag(sr, 232, 192);
                            return;
                        case 1:
                            origin = BinaryHelper.ReadPoint3D(sr);
                            return;
                        case 2:
                            endAngle = BinaryHelpers.ReadBinaryDouble(sr, 682, 726);
                            return;
                        case 3:
                            depth2 = BinaryHelpers.ReadBinaryDouble(sr, 508, 384);
                            return;
                        case 4:
                            height = BinaryHelpers.ReadBinaryDouble(sr, 610, 542);
                            return;
                        case 5:
                            lastDepth = BinaryHelpers.ReadBinaryDouble(sr, 55, 75);
                            return;
                        case 6:
                            cachedDepth = BinaryHelpers.ReadBinaryDouble(sr, 500, 392);
                            return;
                        case 7:
                            depth = BinaryHelpers.ReadBinaryDouble(sr, 742, 666);
                            return;
                        case 8:
                            lineWidth = BinaryHelpers.ReadBinaryDouble(sr, 417, 477);
                            return;
                        case 9:
                            // The flag is read and discarded so that the reader moves past this
                            // entry.
                            ElementList.ReadFlag(sr, 1007, 967);
                            return;
                        case 10:
                            isHidden = ElementList.ReadFlag(sr, 386, 426);
                            return;
                        case 11:
                            baseColor = BinaryHelper.ReadColor(sr);
                            return;
                        case 12:
                            alignment = (Alignment2)Polyline3D.ReadInteger(sr, 470, 450);
                            return;
                        case 13:
                            margin = BinaryHelpers.ReadBinaryDouble(sr, 215, 171);
                            return;
                        case 14:
                            // The double is read only to advance the reader; no field receives it.
                            BinaryHelpers.ReadBinaryDouble(sr, 711, 699);
                            return;
                        case 15:
                            cornerRadius = BinaryHelpers.ReadBinaryDouble(sr, 891, 775);
                            return;
                        case 16:
                            lastRatio = BinaryHelpers.ReadBinaryDouble(sr, 302, 338);
                            return;
                        case 17:
                            endStyle = (Alignment)Polyline3D.ReadInteger(sr, 761, 749);
                            return;
                        case 18:
                            tmp = BinaryHelpers.ReadBinaryDouble(sr, 115, 15);
                            angle = tmp;
                            return;
                        case 19:
                            {
                                // The list of ids is prefixed with its count, and a count of zero
                                // or less leaves ids empty.
                                counter = Polyline3D.ReadInteger(sr, 1013, 993);
                                ids = new List<long>();
                                for (int i = 0; i < counter; i++)
                                {
                                    ids.Add(SplashWindow.ReadLong(sr, 414, 398));
                                }
                                return;
                            }
                        case 20:
                            {
                                // Each stored bar is created with the scene, the canvas default
                                // color as fill and baseColor as edge color, then reads its own
                                // data and is rebuilt at once; faceLayers ends up holding the
                                // segment groups of the last bar read.
                                counter = Polyline3D.ReadInteger(sr, 808, 828);
                                for (int i = 0; i < counter; i++)
                                {
                                    GridMesher mesher = new GridMesher();
                                    mesher.Tessellator(scene);
                                    mesher.FillColor(canvas.GetDefaultColor());
                                    mesher.EdgeColor(baseColor);
                                    mesher.Read(sr);
                                    bars.Add(mesher);
                                    mesher.Rebuild(true);
                                    faceLayers = mesher.SegmentGroups();
                                }
                                return;
                            }
                        case 21:
                            {
                                // Here the count and every id are raw Int32 values. Each id is
                                // looked up in the document's default layer and passed to
                                // AddFeature, and DetachFeatures runs once after all of them have
                                // been added.
                                counter = sr.ReadInt32();
                                for (int i = 0; i < counter; i++)
                                {
                                    int id = sr.ReadInt32();
                                    AddFeature(canvas.GetWorkspace().GetDocument().DefaultLayer().FindItemById(id));
                                }
                                DetachFeatures();
                                return;
                            }
                        default:
                            return;
                    }
                }
            }
        }
        /// <summary>
        /// Writes each setting as a keyed entry, then the features as a count followed by each
        /// feature's ZOrder, and finally the bars as a count followed by each bar's own Write
        /// output.
        /// </summary>
        protected override void WriteTo(BinaryWriter sr)
        {
            BinaryHelper.WriteColor(sr, StringDecoder.DecodeString4(1467998791), baseColor);
            BinaryHelper.WriteBool(sr, StringDecoder.DecodeString(540082113), isClosed);
            BinaryHelper.WritePoint3D(sr, StringDecoder.DecodeString2(1906432676), origin);
            BinaryHelper.WriteDouble(sr, StringDecoder.DecryptString2(687115607), endAngle);
            BinaryHelper.WriteDouble(sr, StringDecoder.DecodeString6(224054184), depth2);
            BinaryHelper.WriteDouble(sr, StringDecoder.DecodeString5(1434660386), height);
            BinaryHelper.WriteDouble(sr, StringDecoder.ResolveString(1017064644), lastDepth);
            BinaryHelper.WriteDouble(sr, StringDecoder.Decrypt(957506118), cachedDepth);
            BinaryHelper.WriteDouble(sr, StringDecoder.DecodeString3(1540053439), depth);
            BinaryHelper.WriteDouble(sr, StringDecoder.DecryptString(1890623511), lineWidth);
            BinaryHelper.WriteBool(sr, StringDecoder.DecodeString4(1467998908), isHidden);
            BinaryHelper.WriteInt(sr, StringDecoder.DecodeString(540082048), (int)alignment);
            BinaryHelper.WriteDouble(sr, StringDecoder.DecodeString2(1906432524), margin);
            BinaryHelper.WriteDouble(sr, StringDecoder.DecryptString2(687115685), cornerRadius);
            BinaryHelper.WriteDouble(sr, StringDecoder.DecodeString6(224054181), angle);
            BinaryHelper.WriteDouble(sr, StringDecoder.DecodeString5(1434660599), lastRatio);
            BinaryHelper.WriteInt(sr, StringDecoder.ResolveString(1017064641), (int)endStyle);
            // The features count is written before the loop, and the loop then writes exactly that
            // many values.
            BinaryHelper.WriteInt(sr, StringDecoder.Decrypt(957506225), features.Count);
            foreach (DrawingItem feature in features)
            {
                PrioritizedPlacement.WriteInt(sr, feature.ZOrder, 855, 792);
            }
            BinaryHelper.WriteInt(sr, StringDecoder.DecodeString4(1467998907), bars.Count);
            foreach (GridMesher bar in bars)
            {
                bar.Write(sr);
            }
        }
        /// <summary>
        /// Needs at least one bar, because only bars[0] is read. It replaces edges with clones of
        /// every contour in that bar's segment groups, keeping layer and group order, and then
        /// calls the base implementation.
        /// </summary>
        public override void FlattenFacets()
        {
            edges = new List<Contour>();
            // The contours are gathered layer by layer first and then appended to edges in the
            // same order, so edges holds a single flat sequence.
            List<List<Contour>> layers = new List<List<Contour>>();
            foreach (List<List<Contour>> faceLayer in bars[0].SegmentGroups())
            {
                List<Contour> layer = new List<Contour>();
                foreach (List<Contour> group in faceLayer)
                {
                    foreach (Contour contour in group)
                    {
                        layer.Add(contour.Clone());
                    }
                }
                layers.Add(layer);
            }
            foreach (List<Contour> layer in layers)
            {
                foreach (Contour contour in layer)
                {
                    edges.Add(contour);
                }
            }
            base.FlattenFacets();
        }
        /// <summary>
        /// Returns a new list and leaves edges unchanged, because every contour is cloned before it
        /// is oriented according to isClosed and clamped using precision.
        /// </summary>
        public override List<Contour> Tessellate(double offset, double precision, double start, double end)
        {
            Contour temp;
            List<Contour> list = new List<Contour>();
            foreach (Contour edge in edges)
            {
                temp = edge.Clone();
                temp.EnsureOrientation(isClosed);
                list.Add(ClampToDepth(temp, precision));
            }

            List<Contour> paths = new List<Contour>();
            // When enabled, each clamped contour is passed to SplitAboveLevel with a level just
            // above offset (a tenth of Epsilon higher) and a limit of 1.5 times lastDepth, so
            // lastDepth 4 gives 6. When it is disabled, the clamped contours are returned as they
            // are.
            if (enabled)
            {
                foreach (Contour dat in list)
                {
                    paths.AddRange(SplitAboveLevel(dat, offset + Tolerances.Epsilon * 0.1, lastDepth * 1.5));
                }
            }
            else
            {
                paths = new List<Contour>();
                paths.AddRange(list);
            }

            return paths;
        }
        /// <summary>
        /// Writes d into point's Y when min XOR nDim equals 57, and into X when it equals 56; for
        /// any other value the point is left unchanged. For example, min 1 and nDim 56 give 57, so
        /// Y is set.
        /// </summary>
        internal static void SetAxis(ref Point3D point, double d, int nDim, int min)
        {
            switch (min ^ nDim) {
                case 57:
                    point.Y = d;
                    break;
                case 56:
                    point.X = d;
                    break;
            }
        }
    }
}
