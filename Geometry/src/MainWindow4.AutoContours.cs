/*
 * Menu handlers for the main window. Most of the logic rebuilds the document's grouping: shapes
 * are gathered from all groups, from the visible shapes or from the checked group. RebuildTree
 * splits them into linked chains, turns each chain into segment paths tagged with its shapes, and
 * nests the paths with PolygonClipper.WrapAll. ApplyItemRecursive then adds one layer per tree
 * node.
 */
using System.Collections.Generic;
using System.Windows;

namespace Geometry
{
    public partial class MainWindow4 : Window
    {
        private void OnShowPropertiesClick(object sender, RoutedEventArgs e)
        {
            ScriptItemsWindow dialog = new ScriptItemsWindow(this.commandLibrary, ((PageManager)this.drawingPages).GetPages());
            dialog.Title = this.layerVisibleMenuItem.Header as string;
            // Saved before the dialog opens so the same item can be shown again once it closes.
            ItemNode current = this.currentItem;
            dialog.ShowDialog();
            // Showing null first and then the saved item makes the target display again rather
            // than staying as it was.
            this.ShowScriptTarget(null, false);
            this.ShowScriptTarget(current, false);
            this.commandLibrary.ExportNames();
        }

        private void OnDeleteSelectedClick(object sender, RoutedEventArgs e)
        {
            SketchElement element = this.drawingPages.GetSelectedElement();
            if (element != null)
            {
                // The outline is built while the element is still on the page, before it is
                // removed.
                this.drawing.BuildOutline(element);
                this.drawingPages.RemoveElement(element);
            }
        }

        private void OnReservedOneClick(object sender, RoutedEventArgs e)
        {
        }

        private void OnReservedTwoClick(object sender, RoutedEventArgs e)
        {
        }

        private void OnSelectAllClick(object sender, RoutedEventArgs e)
        {
            List<Shape2> shapes = new List<Shape2>();
            foreach (ElementGroup group in this.activeDocument.GetGroups())
            {
                shapes.AddRange(group);
            }
            RebuildTree(shapes);
        }

        private void OnSelectVisibleClick(object sender, RoutedEventArgs e)
        {
            RebuildTree(new List<Shape2>(this.activeDocument.GetVisibleShapes()));
        }

        private void OnSelectCheckedClick(object sender, RoutedEventArgs e)
        {
            RebuildTree(this.activeDocument.GetCheckedGroup().ToList());
        }

        private void RebuildTree(List<Shape2> shapes)
        {
            // Existing groups are cleared, leaving only the single new group for the rebuilt
            // shapes.
            this.activeDocument.ClearGroups();
            this.activeDocument.CreateGroup(Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513693)));

            List<List<Shape2>> related = new List<List<Shape2>>();
            // Each pass removes at least the first shape, so the loop ends. SplitPath gets that
            // shape plus the remaining list to form its group.
            while (shapes.Count > 0)
            {
                Shape2 first = shapes[0];
                shapes.Remove(first);
                related.Add(Shape2.SplitPath(first, shapes, false));
            }

            List<SegmentPath> paths = new List<SegmentPath>();
            foreach (List<Shape2> group in related)
            {
                List<SegmentPath> converted = (this.activeDocument as LayoutState).ConvertEntities(group);
                foreach (SegmentPath path in converted)
                {
                    // Each path is tagged with its source shapes, which ApplyItemRecursive reads
                    // back from node.Tag.
                    path.SetTag(group);
                }
                paths.AddRange(converted);
            }

            List<SceneNode> roots = PolygonClipper.WrapAll(paths);
            foreach (SceneNode root in roots)
            {
                ApplyItemRecursive(root, false);
            }
            this.activeDocument.RefreshView();
        }

        /// <summary>
        /// Children are handled before their parent, and the lock flag flips at each level. With
        /// three levels, roots are unlocked, their children locked and grandchildren unlocked.
        /// </summary>
        private void ApplyItemRecursive(SceneNode node, bool isLocked)
        {
            foreach (SceneNode child in node.Children)
            {
                ApplyItemRecursive(child, !isLocked);
            }

            SketchLayer layer = new SketchLayer(this.activeNode.GetTemplate());
            // The tag holds the shape group set in RebuildTree, or null if none was set.
            layer.ApplyHandles(node.Tag as List<Shape2>);
            layer.SetLocked(isLocked);
            this.activeNode.GetSelectedPage().InsertOperation(layer, true);
            layer.Recalculate();
        }

        private void OnRefreshClick2(object sender, RoutedEventArgs e)
        {
            this.MoveSelectedItems();
        }

        private void UpdateTitle(string path)
        {
            Title = this.applicationTitle;
            // A null or empty path falls through to the document-manager suffix, or leaves the
            // plain title if there is no manager.
            if (path != null && path.Length > 0)
            {
                Title = Title + StringDecoder.DecryptString(65597047) + path;
                return;
            }
            if (this.documentManager != null)
            {
                Title = Title + StringDecoder.ResolveString2(2082973993) + this.documentManager.GetString(StringDecoder.DecodeString5(1122166335));
            }
        }

        private void OnOpenSecondaryWindowClick(object sender, RoutedEventArgs e)
        {
            this.idleTimer = new SerialConnection();
            this.idleTimer.ShowSettings();
            // The controller is saved once the settings window returns.
            this.appController.Save();
        }
    }
}
