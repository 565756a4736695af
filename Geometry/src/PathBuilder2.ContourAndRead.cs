/*
 * Traces contours by testing a probe at single XY points against nearby facets, and builds
 * polygons from the hit points. RebuildGroups resets every layer and fills the first SceneModel
 * with Nodes, using a depth taken from the first nonzero value in a chain of fallbacks. ReadState
 * restores fields one named entry at a time from a binary stream. TryBuildContour shares origin,
 * Probe and IsClosed3 with those parts, and the caller carries polygon, lastPoint and lastTick by
 * reference from one sample point to the next.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{

    /// <summary>
    /// 背描き切削データ
    /// 要素配列をベースに張られた等高線群
    /// </summary>
    public partial class PathBuilder2 : ShapeElement
    {
        /// <summary>
        /// Handles one sample point and always returns true. A contour run grows while points hit,
        /// or while IsClosed3 is set, and a miss ends the run. Both polygon and lastPoint must be
        /// kept by the caller across calls for the segments to chain.
        /// </summary>
        bool TryBuildContour(double x, double y, BinaryRectNode<Facet> facetIndex, SceneModel model, ref Point3D lastPoint, double backoff, ref Polygon2 polygon, double z, ref int lastTick, double progress, double progressMax, int interval, bool enabled = true)
        {
            var start = new Point3D(x, y, origin.Z);
            bool hit = false;
            var probe = new SpatialBounds(start.X, start.Y, origin.Z);
            // The query rectangle starts at x and y minus Probe.GetRotation(), and
            // Probe.GetSafeHeight() gives both its width and its height.
            var area = new Rect(x - Probe.GetRotation(), y - Probe.GetRotation(), Probe.GetSafeHeight(), Probe.GetSafeHeight());

            List<Facet> facets = facetIndex.Query(area);

            // The loop does not stop at the first hit, so Collide is called on every facet the
            // query returns.
            foreach (Facet facet in facets)
            {
                if (Probe.GetGeometry().Collide(ref probe, facet))
                    hit = true;
            }

            // Progress is throttled: a notice goes out only once the value from
            // PathShape.GetRandomSeed is more than interval past lastTick, and never when
            // progressMax is zero, which also avoids dividing by zero.
            if (PathShape.GetRandomSeed(312, 303) - lastTick > interval && progressMax > 0d)
            {
                Workbook workbook = Host.GetWorkbook();
                // The percentage is truncated by the int cast, so progress 25 of 200 gives 12.5
                // and then 12.
                workbook.Notify(string.Concat(new object[]
                {
                    StringDecoder.DecodeString4(978986989),
                    Caption,
                    StringDecoder.DecodeString(1390533167),
                    DocumentManager.Catalog.Translate(StringDecoder.DecryptString3(871140100)),
                    StringDecoder.DecodeText(1401822809),
                    (int)(progress / progressMax * 100d),
                    StringDecoder.DecryptString2(920047022)
                }));

                ControlHelpers.Initialize();
                // lastTick is reset here, so the next notice waits for another full interval.
                lastTick = PathShape.GetRandomSeed(122, 109);
            }

            if (hit)
            {
                // The hit point comes from the vector that Collide left in probe, not from the x,
                // y it was given.
                Point3D end = Point3DExtensions.VectorToPoint(probe.GetVector());

                // The first point of a run is stored as a zero-length segment (end, end), and each
                // later point adds a segment from lastPoint. Hits P1 then P2 give (P1,P1) and then
                // (P1,P2).
                if (polygon.Count == 0)
                    polygon.Add(new ArcSegment(end, end, null));
                else
                    polygon.Add(new ArcSegment(lastPoint, end, null));

                lastPoint = end;
            }
            else if (IsClosed3)
            {
                // With IsClosed3 set, a miss does not end the run. The point is added at the
                // origin Z height, so the contour follows that plane across empty areas.
                if (polygon.Count == 0)
                    polygon.Add(new ArcSegment(new Point3D(x, y, origin.Z), new Point3D(x, y, origin.Z), null));
                else
                    polygon.Add(new ArcSegment(lastPoint, new Point3D(x, y, origin.Z), null));

                lastPoint = new Point3D(x, y, origin.Z);
            }
            else if (polygon.Count > 0)
            {
                // A miss ends the run: the polygon goes to model.AddPathItem, and the caller's
                // reference is replaced by what that call returns. lastPoint is not reset.
                polygon = model.AddPathItem(polygon);
            }

            return true;
        }

        /// <summary>
        /// 彫刻データを生成
        /// </summary>
        void RebuildGroups()
        {
            // With no Nodes the method returns before any notice is sent or any layer is cleared.
            if (Nodes == null)
                return;

            Host.GetWorkbook().Notify(string.Concat(StringDecoder.DecodeString2(417595433), Caption, StringDecoder.DecryptString3(871140125), DocumentManager.Catalog.Translate(StringDecoder.DecryptString3(871140124))));

            IsClosed2 = false;

            // Layers are emptied but not removed, so the first one is reused below.
            foreach (SceneModel layer in Layers)
            {
                layer.ClearPending();
                layer.Shapes.Clear();
            }

            // This writes bounds.SizeZ into Spacing itself, so the value stays after this call.
            if (Spacing == 0d)
                Spacing = bounds.SizeZ;

            // Fallback chain: Spacing, then Width, then the layout bounds' SizeZ, then 10. For
            // example, Spacing 0, SizeZ 0 and Width 4 give a depth of 4.
            double depth = Spacing;

            if (depth == 0d)
                depth = Width;

            if (depth == 0d)
            {
                Rect3D layoutBounds = Host.GetWorkbook().Layout().GetBounds();
                depth = layoutBounds.SizeZ;
            }

            if (depth == 0d)
                depth = 10d;

            SceneModel model;

            if (Layers.Count == 0)
            {
                model = new SceneModel();
                Layers.Add(model);
            }
            else
            {
                model = Layers[0];
            }

            model.Renderer = Renderer;
            model.FillColor = HighlightColor;
            model.LineColor = Host.GetColor();
            model.OriginX = origin.X;
            model.OriginY = origin.Y;
            model.OriginZ = origin.Z;
            model.Width = OffsetX;
            model.Height = OffsetY;
            model.Depth = depth;
            // Only the first layer gets the Nodes, and it must be set up before RebuildGeometry
            // runs.
            model.Shapes.AddRange(Nodes);

            model.RebuildGeometry(true);
            Host.GetWorkbook().HideAll();
        }

        /// <summary>
        /// アイテムの取得
        /// </summary>
        protected override void ReadState(BinaryReader reader, string name, Document2 document)
        {
            // These resets run on every call, once per stored name; Ids is only created when
            // missing, so ids read by an earlier call are kept.
            Segments = true;
            IsClosed2 = false;
            if (Ids == null)
                Ids = new List<long>();

            if (name == StringDecoder.DecryptString(428062731)) IsRounded = reader.ReadBoolean();
            else if (name == StringDecoder.DecodeText(1401822948)) IsEnabled2 = reader.ReadBoolean();
            else if (name == StringDecoder.DecodeString(1390533335)) IsInverted = reader.ReadBoolean();
            else if (name == StringDecoder.DecryptString2(920047017)) cornerRadius = reader.ReadDouble();
            else if (name == StringDecoder.DecryptString3(871140351)) IsVisible = reader.ReadBoolean();
            else if (name == StringDecoder.DecryptString(428062728)) origin = BinaryExtensions.ReadPoint3D(reader);
            else if (name == StringDecoder.DecodeText(1401822949)) OffsetX = reader.ReadDouble();
            else if (name == StringDecoder.DecodeString(1390533334)) OffsetY = reader.ReadDouble();
            else if (name == StringDecoder.DecryptString2(920047016)) Width = reader.ReadDouble();
            else if (name == StringDecoder.DecryptString3(871140116)) Thickness = reader.ReadDouble();
            else if (name == StringDecoder.DecryptString4(1188681689)) Resolution = reader.ReadDouble();
            else if (name == StringDecoder.DecodeString(1390533329)) MinDistance = reader.ReadDouble();
            else if (name == StringDecoder.DecodeString2(417595439))
            {
                fillMode = (CutModeKind)reader.ReadInt32();
            }
            else if (name == StringDecoder.DecryptString(428062729))
            {
                engraveMethod = (TORVITRO.Cam.Engrave3DMethod)reader.ReadInt32();
            }
            else if (name == StringDecoder.ResolveCachedString(1265196829)) IsHidden = reader.ReadBoolean();
            else if (name == StringDecoder.DecryptString2(920047019)) IsClosed3 = reader.ReadBoolean();
            else if (name == StringDecoder.DecodeString3(1596659358)) color = BinaryExtensions.ReadColor(reader);
            else if (name == StringDecoder.DecodeText(1401822950)) Profile = (AnchorMode)reader.ReadInt32();
            else if (name == StringDecoder.DecodeString4(978986985)) Scale = reader.ReadDouble();
            else if (name == StringDecoder.DecryptString3(871140139)) Step = reader.ReadDouble();
            else if (name == StringDecoder.DecryptString4(1188681688)) IsEnabled = reader.ReadBoolean();
            else if (name == StringDecoder.DecodeString(1390533328)) Version = reader.ReadInt32();
            else if (name == StringDecoder.DecodeString2(417595438)) tolerance = reader.ReadDouble();
            else if (name == StringDecoder.DecryptString(428062734)) Quality = (Mode)reader.ReadInt32();
            else if (name == StringDecoder.ResolveCachedString(1265196818)) Spacing = reader.ReadDouble();
            else if (name == StringDecoder.DecryptString2(920047018))
            {
                // 要素IDの配列
                int c = reader.ReadInt32();

                // Each entry of this name replaces the list, so only the last one read is kept.
                Ids = new List<long>();

                for (int i = 0; i < c; i++)
                    Ids.Add(reader.ReadInt64());
            }
            else if (name == StringDecoder.DecodeString3(1596659359))
            {
                int layerCount = reader.ReadInt32();

                // Layers read here are added after any that already exist, and are not cleared
                // first.
                for (int i = 0; i < layerCount; i++)
                {
                    var layer = new SceneModel();
                    layer.Renderer = Renderer;
                    layer.FillColor = Host.GetColor();
                    layer.LineColor = color;
                    layer.ReadFrom(reader);

                    Layers.Add(layer);
                    layer.RebuildGeometry(true);

                    // Paths is overwritten on every pass, so it ends up holding the last layer's
                    // PathGroups. A count of zero leaves it as it was.
                    Paths = layer.PathGroups;
                }
            }
            else if (name == StringDecoder.DecodeText(1401822951))
            {
                Entries = new List<Polygon2>();
                MeshExtensions.ReadItems(Entries, reader);

                // One line buffer is added to Commands for each entry read, and Commands is not
                // cleared first.
                foreach (var entry in Entries)
                    Commands.Add(Renderer.CreateLineBuffer(entry.ToPoints(), HighlightColor));
            }
            else if (name == StringDecoder.DecodeString4(978986778))
            {
                int shapeCount = reader.ReadInt32();

                for (int i = 0; i < shapeCount; i++)
                {
                    int id = reader.ReadInt32();
                    AddShape(Host.GetWorkbook().Layout().GetShapes().FindById(id));
                }

                // DetachShapes runs only after every listed id has been looked up and passed to
                // AddShape.
                DetachShapes();
            }
        }
    }
}
