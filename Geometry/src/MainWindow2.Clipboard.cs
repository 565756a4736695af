/*
 * Copies path nodes between the active task and a binary file under the application data folder.
 * SaveEntities writes a count followed by a kind code and a serialized payload for each node.
 * LoadEntities reads that same layout back and rebuilds each node through Layer3.Create.
 * ConvertSelection loads the stored nodes and reshapes them to suit the active task: contour sets
 * become flat path shapes, or open shapes become contour sets. It then attaches them to the active
 * child, rebuilds them and selects them. The other handlers store, remove, select or report the
 * current selection, and act only when the expected docking panel is active.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Media.Media3D;

    public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        private void ConvertSelection(object sender, RoutedEventArgs e)
        {
            // Checked first, before BeginUpdate, so an early return leaves no update open on
            // colorThemeManager.
            if (this.activeTask == null)
            {
                return;
            }
            if (PririTra.Script.Layer.GetActiveContent(this.dockingManager, 20, 21) != this.documentPanel
                && PririTra.Script.Layer.GetActiveContent(this.dockingManager, 769, 768) != this.outputPanel)
            {
                return;
            }
            this.activeTask.InvalidateLayout();
            List<PathNode> items = new List<PathNode>();
            this.colorThemeManager.BeginUpdate();
            // LoadEntities already returns PathNode items; the type test only drops null entries.
            foreach (object item in this.LoadEntities())
            {
                if (item is PathNode)
                {
                    items.Add(item as PathNode);
                }
            }
            this.activeTask.InvalidateLayout();
            // Items appended to the end of the list during this loop are visited again in later
            // passes of the same loop.
            items = this.activeTask.SplitByKind(items);
            for (int index = 0; index < items.Count; index++)
            {
                // Each outline of a contour set becomes its own PathShape with every z set to 0.
                // The original is then removed and index decremented, so the item that shifts into
                // this slot is not skipped.
                if (items[index].GetAnchor() == ShapeKind.ContourSet && this.activeTask == this.documentTree)
                {
                    List<Polygon2> outlines = (items[index] as ContourSet).GetViewBounds();
                    foreach (Polygon2 outline in outlines)
                    {
                        PathShape shape = new PathShape(StringDecoder.DecodeString(1390533207), this.activeTask.Style, true);
                        Polyline3D vertices = outline.ToPoints();
                        foreach (Point3D vertex in vertices)
                        {
                            Point3D point = vertex;
                            shape.GetPointSet().Add(new Point3D(ScriptPanel2.ReadPointX(ref point, 741, 704), PropertyEditorWindow.ReadPointY(ref point, 613, 597), 0d));
                        }
                        shape.Finish();
                        items.Add(shape);
                    }
                    items.RemoveAt(index--);
                    continue;
                }
                if (items[index].GetFocusable())
                {
                    continue;
                }
                // Only non-focusable items reach here, and they are converted only when the
                // breakpoint list is the active task; otherwise they are kept unchanged.
                if (this.activeTask != this.breakpointList)
                {
                    continue;
                }
                List<Polyline3D> segments = items[index].GetSegments();
                ContourSet contours = new ContourSet(StringDecoder.DecryptString(428062858), this.activeTask.Style, true);
                foreach (Polyline3D segment in segments)
                {
                    // Segments with fewer than two points are dropped from the new contour set.
                    if (segment.Count > 1)
                    {
                        contours.AddContour(new Polygon2((List<Point3D>)segment));
                    }
                }
                contours.Finish();
                contours.SetLoaded(true);
                items.Add(contours);
                items.RemoveAt(index--);
            }
            if (items.Count > 0)
            {
                this.isDirty3 = true;
                // The origin comes from two stored settings, each defaulting to 0 when absent.
                Point3D origin = new Point3D(this.settingsStore.GetDouble(StringDecoder.DecryptString4(1188681272), 0d), this.settingsStore.GetDouble(StringDecoder.DecryptString2(920046758), 0d), 0d);
                bool autoRefresh = this.documentTree.GetAutoRefresh();
                // Auto refresh is switched off while nodes are attached to the active child and
                // then restored to its previous value, not forced on.
                this.documentTree.SetAutoRefresh(false);
                foreach (PathNode node in items)
                {
                    node.ApplyHostCanvas(this.activeTask.ActiveChild);
                    ControlHelpers.Initialize();
                }
                this.documentTree.SetAutoRefresh(autoRefresh);
                foreach (PathNode node in items)
                {
                    if (!node.GetFocusable())
                    {
                        // Only non-focusable nodes are rebuilt against the origin; focusable ones
                        // keep their loaded geometry.
                        node.Rebuild(origin, true);
                    }
                    ControlHelpers.Initialize();
                }
                // isDirty3 stays true from before attaching until the old selection has been
                // cleared, and is reset before the pasted items are selected.
                this.activeTask.ClearSelection();
                this.isDirty3 = false;
                this.activeTask.SelectRange(items);
                object[] message = new object[] { ArcSegment.JoinParts(StringDecoder.ResolveCachedString(1265196778), items.Count, StringDecoder.DecodeString3(1596659579), 129, 200) };
                FileLogger.Write(message);
            }
            this.colorThemeManager.EndUpdate();
            this.activeTask.Invalidate();
            this.editorSession.Focus();
            this.activeTask.History.SetModified(true);
            this.activeTask.RaiseUpdated();
        }

        private void CountSelectedItems(object sender, RoutedEventArgs e)
        {
            // Cleared even when the panel check fails, so a stale list is never saved later.
            this.pendingItems.Clear();
            if (PririTra.Script.Layer.GetActiveContent(this.dockingManager, 478, 479) != this.documentPanel
                && PririTra.Script.Layer.GetActiveContent(this.dockingManager, 465, 464) != this.outputPanel)
            {
                return;
            }
            // The selection is split by kind and written to the file, leaving the document
            // unchanged.
            this.pendingItems.AddRange(this.activeTask.SplitByKind(this.activeTask.Selected));
            this.SaveEntities(this.pendingItems);
            object[] message = new object[] { string.Concat(StringDecoder.DecodeString4(978986725), this.activeTask.Selected.Count, StringDecoder.DecryptString4(1188681275)) };
            FileLogger.Write(message);
        }

        private void ApplySelection(object sender, RoutedEventArgs e)
        {
            this.pendingItems.Clear();
            // Unlike the copy handler, this accepts only the document panel, yet it marks history
            // modified whatever panel is active.
            if (PririTra.Script.Layer.GetActiveContent(this.dockingManager, 926, 927) == this.documentPanel)
            {
                // pendingItems is filled before any removal, so the saved list still holds the
                // removed nodes.
                this.pendingItems.AddRange(this.activeTask.SplitByKind(this.activeTask.Selected));
                if (this.activeTask == this.documentTree)
                {
                    this.documentTree.RemoveItemsFrom(this.activeTask.Selected);
                }
                this.SaveEntities(this.pendingItems);
                object[] message = new object[] { ArcSegment.JoinParts(StringDecoder.DecryptString2(920046753), this.activeTask.Selected.Count, StringDecoder.DecodeText(1401823211), 230, 175) };
                FileLogger.Write(message);
            }
            this.activeTask.History.SetModified(true);
            this.activeTask.RaiseUpdated();
        }

        private void CollectSelectedEntities(object sender, RoutedEventArgs e)
        {
            List<PathNode> items = new List<PathNode>();
            // Walks every layer and selects exactly the nodes whose GetIsVisible returns false,
            // replacing the old selection.
            foreach (Layer3 layer in this.activeTask.Parts)
            {
                foreach (PathNode node in layer)
                {
                    if (!node.GetIsVisible())
                    {
                        items.Add(node);
                    }
                }
            }
            this.activeTask.ClearSelection();
            this.activeTask.SelectRange(items);
        }

        private void RedrawEntities(object sender, RoutedEventArgs e)
        {
            this.activeTask.ClearSelection();
            this.activeTask.SelectLinkedItems(this.activeTask.ActiveChild);
        }

        private void ClearDocument(object sender, RoutedEventArgs e)
        {
            this.activeTask.RefreshSelection();
        }

        private void ReportEntityCount(object sender, RoutedEventArgs e)
        {
            if (PririTra.Script.Layer.GetActiveContent(this.dockingManager, 950, 951) != this.documentPanel)
            {
                return;
            }
            // The count is logged before RemoveSelected, so it reports the number of items about
            // to be removed.
            object[] message = new object[] { ArcSegment.JoinParts(StringDecoder.DecodeString4(978986724), this.activeTask.Selected.Count, StringDecoder.DecryptString4(1188681275), 279, 350) };
            FileLogger.Write(message);
            this.activeTask.RemoveSelected();
        }

        private void SaveEntities(List<object> items)
        {
            try
            {
                // The existing file is deleted first, and FileMode.Create then makes a new one.
                string path = PageEnumerator.JoinText(AppPaths.GetDataFolder(), StringDecoder.ResolveCachedString(1265196779), 750, 742);
                if (ViewportController.FileExists(path, 656, 706))
                {
                    ScriptPanel.DeleteFile(path, 790, 873);
                }
                FileStream stream = null;
                BinaryWriter writer = null;
                try
                {
                    stream = new FileStream(path, FileMode.Create);
                    writer = new BinaryWriter(stream);
                    // Paired with Invalidate in the finally block, so the layout is invalidated
                    // and then invalidated again even when writing throws.
                    this.activeTask.InvalidateLayout();
                    // Layout: an int count, then for each node an int kind code followed by that
                    // node's own serialized data.
                    IntWriter.WriteInt(writer, items.Count, 90, 96);
                    foreach (object item in items)
                    {
                        // Each item is cast to PathNode; a failed cast or any I/O error is caught
                        // below and logged by its message, leaving a partly written file.
                        PathNode node = (PathNode)item;
                        IntWriter.WriteInt(writer, (int)node.GetAnchor(), 635, 577);
                        node.Serialize(writer);
                    }
                }
                finally
                {
                    // The writer is closed before the underlying stream.
                    if (writer != null)
                    {
                        PackageHeader.CloseWriter(writer, 741, 641);
                    }
                    if (stream != null)
                    {
                        CurveSegment.CloseStream(stream, 479, 392);
                    }
                    this.activeTask.Invalidate();
                }
            }
            catch (Exception ex)
            {
                object[] message = new object[] { ex.Message };
                FileLogger.Write(message);
            }
        }

        private List<PathNode> LoadEntities()
        {
            List<PathNode> items = new List<PathNode>();
            string path = PageEnumerator.JoinText(AppPaths.GetDataFolder(), StringDecoder.DecryptString(428063220), 235, 227);
            // A missing file yields an empty list instead of an error.
            if (!ViewportController.FileExists(path, 521, 603))
            {
                return items;
            }
            FileStream stream = null;
            BinaryReader reader = null;
            // There is no catch here, so read errors reach the caller after the finally block has
            // closed the file.
            try
            {
                stream = new FileStream(path, FileMode.Open);
                reader = new BinaryReader(stream);
                int count = ReadInt(reader, 574, 532);
                this.activeTask.InvalidateLayout();
                for (int index = 0; index < count; index++)
                {
                    // The stored kind code chooses the node type; when Create returns null,
                    // nothing is added for that entry.
                    PathNode node = Layer3.Create((ShapeKind)ReadInt(reader, 497, 475), this.activeTask.Style, this.activeTask.GetRenderer());
                    if (node == null)
                    {
                        continue;
                    }
                    node.Deserialize(reader, this.dockHost);
                    items.Add(node);
                    CadObject document = this.activeTask;
                    // The progress shown is the share of items done before this one. With count 4,
                    // the values are 0, 25, 50 and 75, so 100 is never shown. With count 0 the
                    // loop never runs, so there is no division.
                    int percent = (int)(index * 100d / count);
                    document.InvalidateMessage(PageEnumerator.JoinText(percent.ToString(), StringDecoder.DecodeString3(1596659580), 249, 241));
                    ControlHelpers.Initialize();
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                // Matches the InvalidateLayout call made after the count was read.
                this.activeTask.Invalidate();
            }
            return items;
        }
    }
}
