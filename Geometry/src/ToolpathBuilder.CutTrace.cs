/*
 * Projects a tool onto a grid of mesh faces to build a toolpath, and rebuilds the voxel layer that
 * the cuts are rendered into. TraceCutPath takes one XY position and finds the grid cells under
 * the tool's radius. It tests each mesh face in those cells once against a box at that position
 * and appends a segment to the shared path, so callers pass the same path, lastPoint and lastTick
 * through successive calls. RebuildLayers clears every existing voxel grid and works out a layer
 * depth through a chain of fallbacks. It then reloads the first grid with the current cut batches
 * and rebuilds its surfaces.
 */
using System.Text;
using System.Windows.Media.Media3D;
using System.Windows;
using TORVITRO;

namespace Geometry;

public partial class ToolpathBuilder : SketchElement
{
    /// <summary>
    /// Tests one XY sample against nearby faces and extends path with a segment; lastPoint and
    /// lastTick are carried between calls by reference, and the progress arguments only drive the
    /// status refresh.
    /// </summary>
    private bool TraceCutPath(double x, double y, Rect area, VoxelGrid grid, ref Point3D lastPoint, double stepOver, ref SegmentPath path, double depth, ref int lastTick, double progress, double total, int interval, bool closePath = true)
    {
        var result = true;
        var point = new Point3D(x, y, ArcShape3.ExtractZ(ref origin, 902, 999));
        var hit = false;

        var box = new Box3D(CoordinateReader.ReadX(ref point, 530, 629), MainWindow.ReadPointY(ref point, 42, 4), ArcShape3.ExtractZ(ref origin, 144, 241));

        // Cell window is the tool footprint widened by one cell on each side; e.g. x 10, radius 2,
        // left edge 0, cellSize 1 gives columns 7 up to but not including 13, clamped to 0 and
        // columns.
        int firstColumn = ElementEventArgs.Maximum(0, (int)((CoordinateReader.ReadX(ref point, 936, 975) - currentTool.Radius - ViewItem.ReadRectEdge(ref bounds2, 276, 365)) / cellSize) - 1, 868, 858);
        int firstRow = ElementEventArgs.Maximum(0, (int)((MainWindow.ReadPointY(ref point, 839, 873) - currentTool.Radius - FolderNode.ReadRectEdge(ref bounds2, 742, 677)) / cellSize) - 1, 64, 126);
        int lastColumn = RecordListParser.Smallest(columns, (int)((CoordinateReader.ReadX(ref point, 883, 788) + currentTool.Radius - ViewItem.ReadRectEdge(ref bounds2, 181, 204)) / cellSize) + 1, 306, 340);
        int lastRow = RecordListParser.Smallest(minRow, (int)((MainWindow.ReadPointY(ref point, 720, 766) + currentTool.Radius - FolderNode.ReadRectEdge(ref bounds2, 721, 658)) / cellSize) + 1, 901, 995);

        // A window starting at the upper limit is pulled back one cell so the index stays inside
        // the arrays.
        if (firstColumn == columns)
        {
            firstColumn--;
        }

        if (firstRow == minRow)
        {
            firstRow--;
        }

        // Guarantees at least one column and one row are scanned even when clamping collapses the
        // window.
        if (lastColumn <= firstColumn)
        {
            lastColumn++;
        }

        if (lastRow <= firstRow)
        {
            lastRow++;
        }

        // The flat shortcut is only kept while every cell in the window passes the grid's mask;
        // one failing cell disables it.
        bool isFlat = currentTool.get_Style() == TORVITRO.Cam.MillType.Flat;

        // First pass resets IsVisible on every face in the window so it can act as an
        // already-tested flag in the second pass.
        for (int column = firstColumn; column < lastColumn; column++)
        {
            for (int row = firstRow; row < lastRow; row++)
            {
                if (!grid.GetCellMask()[column][row])
                {
                    isFlat = false;
                }

                if (cellSegments[column] != null)
                {
                    if (cellSegments[column][row] != null)
                    {
                        foreach (MeshFace face in cellSegments[column][row])
                        {
                            face.IsVisible = false;
                        }
                    }
                }
            }
        }

        for (int column = firstColumn; column < lastColumn; column++)
        {
            for (int row = firstRow; row < lastRow; row++)
            {
                if (cellSegments[column] != null)
                {
                    if (cellSegments[column][row] != null)
                    {
                        foreach (MeshFace face in cellSegments[column][row])
                        {
                            // A face listed in several cells is tested only once per call.
                            if (face.IsVisible)
                            {
                                continue;
                            }

                            // StepCandidate may adjust box; its final vector becomes the path
                            // point.
                            if (currentTool.get_Segment().StepCandidate(ref box, face))
                            {
                                hit = true;
                                // With a flat tool the first hit settles the result: a value from
                                // the face's VertexA is written into the box and both loops stop.
                                if (isFlat)
                                {
                                    Point3D vertex = face.VertexA;
                                    box.WriteX(ArcShape3.ExtractZ(ref vertex, 629, 532));
                                    break;
                                }
                            }
                            face.IsVisible = true;
                        }
                    }
                }

                // The status refresh is throttled to once per interval ticks, and the shared
                // lastTick keeps the throttle across calls.
                if (TerrainRenderer.ReadTickCount(617, 571) - lastTick > interval)
                {
                    // Skipped when total is zero, which avoids dividing by zero; progress 30 of
                    // 120 reports 25.
                    if (total > 0)
                    {
                        Stroke.GetPageManager().RequestNamedRefresh(StringDecoder.DecryptString(65597359) + Label + StringDecoder.DecodeString3(1419167283) + Localizer.ResourceLookup.GetString(StringDecoder.DecodeString5(1122166757)) + StringDecoder.DecodeString4(877434049) + (int)((progress / total) * 100) + StringDecoder.DecodeString2(673209399));
                        BoundsMath.ProcessEvents();
                        lastTick = TerrainRenderer.ReadTickCount(77, 31);
                    }
                }

                if (hit && isFlat)
                {
                    break;
                }
            }

            if (hit && isFlat)
            {
                break;
            }
        }

        // An empty path starts with a zero-length segment at the first point, so later segments
        // can join from lastPoint.
        if (hit)
        {
            Point3D end = PointMath.ToPoint(box.GetVector());
            if (path.Count == 0)
            {
                path.Add(new Arc2(end, end, null));
            }
            else
            {
                path.Add(new Arc2(lastPoint, end, null));
            }
            lastPoint = end;
        }
        else if (IsMirrored)
        {
            // Without a hit, a mirrored builder still records the sample at origin.Z instead of
            // dropping it.
            if (path.Count == 0)
            {
                path.Add(new Arc2(new Point3D(x, y, origin.Z), new Point3D(x, y, origin.Z), null));
            }
            else
            {
                path.Add(new Arc2(lastPoint, new Point3D(x, y, origin.Z), null));
            }
            lastPoint = new Point3D(x, y, origin.Z);
        }
        else if (path.Count > 0)
        {
            // Otherwise the open path is handed to the grid, and whatever AddPoint returns
            // replaces the caller's path.
            path = grid.AddPoint(path);
        }

        return result;
    }

    /// <summary>
    /// Rebuilds the rendered cut layer from Cuts2 and does nothing while Cuts2 is null.
    /// </summary>
    private void RebuildLayers()
    {
        if (Cuts2 == null)
        {
            return;
        }

        Stroke.GetPageManager().RequestNamedRefresh(StringDecoder.DecryptString(65597359) + Label + StringDecoder.DecodeString2(673209407) + Localizer.ResourceLookup.GetString(StringDecoder.DecodeString2(673209583)));

        // The dirty flag is cleared before the rebuild starts.
        isDirty = false;
        // Every existing layer is emptied, but only the first one is refilled below.
        foreach (VoxelGrid existing in Layers2)
        {
            existing.ClearFragmentsAndGroups();
            existing.GetBlocks().Clear();
        }

        // A zero Scale2 is replaced from the builder's bounds and kept for later calls.
        if (Scale2 == 0)
        {
            Scale2 = StateChangedEventArgs.GetDepth(ref bounds, 323, 337);
        }

        // Depth falls back from Scale2 to Pitch, then to the catalog bounds' depth, and finally to
        // 10, so the layer never gets zero depth.
        double layerDepth = Scale2;
        if (layerDepth == 0)
        {
            layerDepth = this.Pitch;
            if (layerDepth == 0)
            {
                Rect3D catalogBounds = Stroke.GetPageManager().GetCatalog().GetBounds();
                layerDepth = StateChangedEventArgs.GetDepth(ref catalogBounds, 288, 306);
                if (layerDepth == 0)
                {
                    layerDepth = 10;
                }
            }
        }

        VoxelGrid layer;
        // The first layer is reused when present, so repeated rebuilds do not add more grids.
        if (Layers2.Count == 0)
        {
            layer = new VoxelGrid();
            Layers2.Add(layer);
        }
        else
        {
            layer = Layers2[0];
        }

        layer.SetScene(Material);
        layer.SetBaseColor(FillColor);
        layer.SetHighlightColor(Stroke.GetHighlightColor());
        layer.SetOriginX(CoordinateReader.ReadX(ref origin, 267, 364));
        layer.SetOriginY(MainWindow.ReadPointY(ref origin, 318, 272));
        layer.SetOriginZ(origin.Z);
        layer.SetSizeX(Width);
        layer.SetSizeY(Height);
        layer.SetSizeZ(layerDepth);
        // Cut batches are added only after origin and size are set, then RebuildSurfaces
        // regenerates the geometry before the silent refresh.
        foreach (RenderBatch batch in Cuts2)
        {
            layer.GetBlocks().Add(batch);
        }
        layer.RebuildSurfaces(true);
        Stroke.GetPageManager().RequestSilentRefresh();
    }
}
