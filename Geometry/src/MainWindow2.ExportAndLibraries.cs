/*
 * Window code-behind for export and library-editing menu commands, plus rebuilding an outline of
 * operations from path geometry. The two export handlers ask for a target path seeded from the
 * current document's folder, then write the file. The PDF handler first checks that `documentTree`
 * has visible shapes. The three editor handlers open a modal editor, refresh the document with
 * `null` and then with the previously active item, and save their store. The outline handlers feed
 * path nodes into `RebuildOutline`, which chains them into groups, turns groups into polygons,
 * nests them, and adds one `PipeModel` per group to the active sheet.
 */
namespace Geometry
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow2 : System.Windows.Window
    {
        private bool isLoaded;

        private bool isDirty;

        private System.Windows.Controls.TreeViewItem treeRootItem;

        private GCodeWriter toolbarHost;

        private System.Windows.Controls.Menu mainMenu;

        private System.Windows.Controls.MenuItem fileMenu;

        private System.Windows.Controls.MenuItem editMenu;

        private System.Windows.Controls.MenuItem viewMenu2;

        private System.Windows.Controls.MenuItem newMenuItem;

        private System.Windows.Controls.MenuItem saveMenuItem;

        private System.Windows.Controls.MenuItem closeMenuItem2;

        private System.Windows.Controls.MenuItem closeMenuItem4;

        private System.Windows.Controls.MenuItem closeMenuItem;

        private System.Windows.Controls.MenuItem MessageBuilder;

        private System.Windows.Controls.MenuItem cutMenuItem2;

        private System.Windows.Controls.MenuItem closeMenuItem5;

        private System.Windows.Controls.Separator menuSeparator2;

        private System.Windows.Controls.MenuItem helpMenuItem3;

        private System.Windows.Controls.MenuItem aboutMenuItem;

        private System.Windows.Controls.MenuItem aboutMenuItem2;

        private System.Windows.Controls.MenuItem checkUpdatesMenuItem;

        private System.Windows.Controls.MenuItem InitializeEventHandlers;

        private System.Windows.Controls.MenuItem helpMenu;

        private System.Windows.Controls.MenuItem helpAboutItem;

        private System.Windows.Controls.MenuItem zoomInMenuItem;

        private System.Windows.Controls.MenuItem zoomOutMenuItem;

        private System.Windows.Controls.MenuItem copyMenuItem5;

        private System.Windows.Controls.MenuItem DateHelper;

        private System.Windows.Controls.MenuItem expandMenuItem;

        private System.Windows.Controls.MenuItem macroMenuItem10;

        private System.Windows.Controls.MenuItem ControlHelper;

        private System.Windows.Controls.MenuItem arcMenuItem;

        private System.Windows.Controls.MenuItem aboutItem;

        private System.Windows.Controls.MenuItem gridMenuItem;

        private System.Windows.Controls.MenuItem Diagnostics;

        private System.Windows.Controls.MenuItem bookmarkMenuItem1;

        private System.Windows.Controls.MenuItem debugMenuItem4;

        private System.Windows.Controls.MenuItem debugMenuItem9;

        private System.Windows.Controls.MenuItem layoutMenuItem3;

        private System.Windows.Controls.MenuItem insertSiblingMenuItem;

        private System.Windows.Controls.MenuItem importMenuItem;

        private System.Windows.Controls.MenuItem contextShowItem;

        private System.Windows.Controls.MenuItem menuItem16;

        private System.Windows.Controls.MenuItem dxfExportMenuItem;

        private System.Windows.Controls.MenuItem lineEndingMenuItem2;

        private System.Windows.Controls.MenuItem lineEndingMenuItem3;

        private System.Windows.Controls.MenuItem debugMenuItem;

        private System.Windows.Controls.MenuItem TextCounter;

        private System.Windows.Controls.Separator exportSeparator;

        private System.Windows.Controls.MenuItem contextLockItem;

        private System.Windows.Controls.MenuItem DialogHelper;

        private System.Windows.Controls.MenuItem menuItem27;

        private System.Windows.Controls.MenuItem contextUnlockItem;

        private System.Windows.Controls.MenuItem redoMenuItem;

        private System.Windows.Controls.MenuItem PathBuilder;

        private System.Windows.Controls.MenuItem contextPropertiesItem;

        private bool isDirty2;

        private string currentFileName;

        private PropertyBag2 settingsStore;

        private DocumentManager localizer;

        private Document2 dockHost;

        private SettingsCollection layerManager;

        /// <summary>
        /// Store handed to the list editor; it is replaced by `CacheStore.Instance` when that
        /// editor is accepted, and saved after the editor closes either way.
        /// </summary>
        private CacheStore activePreview;

        private AvalonDock.DockableContent dockedPanel;

        private AvalonDock.DocumentContent documentContent;

        private CurvePathBuilder documentTree;

        private ToolpathGenerator editorSettings;

        private CadObject activeTask;

        private Workbook compileService;

        private ScriptPanel2 documentContext;

        /// <summary>
        /// Item read before each editor dialog opens, so the second `RefreshDocument` call gets the
        /// value active before the dialog.
        /// </summary>
        private BaseRecordSource activeScript;

        private ToolLibrary activeTab;

        private PdfSharp.Forms.PagePreview.RenderEvent pageRenderHandler;

        /// <summary>
        /// Created on the first PDF export and kept for later ones.
        /// </summary>
        private PdfSharp.Forms.PagePreview pagePreview;

        private string exportFolder;

        private LayoutManager layoutManager;

        private string exportFileName;

        private string dialogFilter;

        /// <summary>
        /// Base window title, also used as the caption of the "nothing to export" message box.
        /// </summary>
        private string appTitle2;

        /// <summary>
        /// Exports the whole document model to the chosen file, then logs the path and how long the
        /// export took.
        /// </summary>
        private void ExportPagesToPdf(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            BranchGenerator.ConfigureFileDialog(dialog, StringDecoder.DecodeString(1390533411), 833, 882);
            // The suggested file name is the folder of the current document's path joined with a
            // fixed text.
            UiHelpers.SetFileName(dialog, PageEnumerator.JoinText(StringExtensions2.GetParent(this.dockHost.GetFilePath()), StringDecoder.DecryptString4(1188681220), 954, 946), 966, 962);

            // `GetValueOrDefault` turns a `null` dialog result into `false`, so closing the dialog
            // counts as cancel.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                ModelExporter exporter = new ModelExporter(this.dockHost);
                this.activeTask.InvalidateMessage(ProjectTreeControl.GetDialogPath(dialog, 360, 256));
                // Timing brackets only `exporter.Export`, so time spent in the dialog and in
                // logging is not counted.
                System.DateTime start = LabeledItem.GetNow(399, 438);
                exporter.Export(ProjectTreeControl.GetDialogPath(dialog, 435, 475));
                System.TimeSpan elapsed = PaperFrame.Subtract(LabeledItem.GetNow(510, 455), start, 114, 90);
                // `Seconds` and `Milliseconds` are time components, not totals; a 65.25 s export
                // logs 5 and 250 for them, and the minute part comes from `GetMinutes`.
                FileLogger.Write(new object[]
                {
                    string.Concat(new object[]
                    {
                        StringDecoder.DecodeString3(1596659577),
                        ProjectTreeControl.GetDialogPath(dialog, 847, 807),
                        StringDecoder.DecryptString3(871139864),
                        ExportOptions.GetMinutes(ref elapsed, 574, 556),
                        StringDecoder.ResolveCachedString(1265196949),
                        elapsed.Seconds,
                        StringDecoder.DecryptString3(871140103),
                        elapsed.Milliseconds
                    })
                });
                this.activeTask.Invalidate();
            }
        }

        /// <summary>
        /// Despite its name, this writes the visible shapes to a PDF through `ExportToPdf` once a
        /// target file is chosen.
        /// </summary>
        private void LoadPagePreview(object sender, System.Windows.RoutedEventArgs e)
        {
            // Configure save file dialog box 

            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            BranchGenerator.ConfigureFileDialog(dialog, StringDecoder.DecodeString4(978986720), 22, 37);
            UiHelpers.SetFileName(dialog, PageEnumerator.JoinText(StringExtensions2.GetParent(this.dockHost.GetFilePath()), StringDecoder.DecodeText(1401822997), 423, 431), 742, 738);

            // Show save file dialog box 

            bool? result = dialog.ShowDialog();

            // Process save file dialog box results 

            if (result == true)
            {
                // With no visible shapes the chosen path is dropped: a translated warning is
                // shown, the preview handler runs with `null` arguments, and nothing is written.
                if (this.documentTree.GetVisibleShapes().Count <= 0)
                {
                    System.Windows.MessageBox.Show(this.localizer.Translate(StringDecoder.DecodeString(1390533410)), appTitle2, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    OnPreviewClicked(null, null);
                    return;
                }

                this.activeTask.InvalidateLayout();

                // The preview object is made once and reused, so later exports skip creating it.
                if (this.pagePreview == null)
                    this.pagePreview = new PdfSharp.Forms.PagePreview();

                ExportToPdf(ProjectTreeControl.GetDialogPath(dialog, 65, 41));

                this.activeTask.Invalidate();
            }
        }

        private void RefreshPageTree(object sender, System.Windows.RoutedEventArgs e)
        {
            // Adds the document tree's active child to `editorSettings` as an operation.
            this.editorSettings.AddOperation(this.documentTree.ActiveChild);
        }

        private void OpenExportDialog(object sender, System.Windows.RoutedEventArgs e)
        {
            // The window title comes from the header of `lineEndingMenuItem2`, turned into a
            // string.
            ItemEditorWindow window = new ItemEditorWindow(this.activeTab, this.compileService);
            PendingSplit.SetWindowTitle(window, ChangeNotifyingCollection.ItemToString(NumericComparer.GetHeader(this.lineEndingMenuItem2, 840, 845), 19, 105), 877, 822);

            // The value is read before the dialog and the `null` refresh run, so the second
            // refresh gets the item that was active before, whatever those steps set.
            BaseRecordSource previous = this.activeScript;
            window.ShowDialog();
            this.RefreshDocument(null, false);
            this.RefreshDocument(previous, false);

            // Runs whatever the dialog returned, because the `ShowDialog` result is ignored here.
            this.activeTab.RebuildIndex();
        }

        private void OpenPrintDialog(object sender, System.Windows.RoutedEventArgs e)
        {
            // Follows the same pattern as the item editor above, but over `layerManager`, whose
            // changes are saved unconditionally at the end.
            ScriptEditorWindow window = new ScriptEditorWindow(this.layerManager);
            PendingSplit.SetWindowTitle(window, ChangeNotifyingCollection.ItemToString(NumericComparer.GetHeader(this.lineEndingMenuItem3, 164, 161), 532, 622), 240, 171);

            BaseRecordSource previous = this.activeScript;
            window.ShowDialog();
            this.RefreshDocument(null, false);
            this.RefreshDocument(previous, false);

            this.layerManager.Save();
        }

        private void OpenPageSetupDialog(object sender, System.Windows.RoutedEventArgs e)
        {
            // The cast means `editorSettings` must really be a `Workbook`; otherwise an
            // `InvalidCastException` is thrown before the window opens.
            ListEditorWindow window = new ListEditorWindow(this.activePreview, ((Workbook)this.editorSettings).Sheets2());
            PendingSplit.SetWindowTitle(window, ChangeNotifyingCollection.ItemToString(NumericComparer.GetHeader(this.debugMenuItem, 854, 851), 144, 234), 225, 186);

            BaseRecordSource previous = this.activeScript;
            // Only an accepted dialog swaps in `CacheStore.Instance`; the `Save` below runs on
            // whichever store is current.
            if (window.ShowDialog().GetValueOrDefault())
            {
                this.activePreview = CacheStore.Instance;
            }

            this.RefreshDocument(null, false);
            this.RefreshDocument(previous, false);

            this.activePreview.Save();
        }

        private void CollectSelectedPages(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Collections.Generic.List<ShapeElement> operations = new System.Collections.Generic.List<ShapeElement>();
            // The selection is copied into a new list first, so the loop walks a fixed snapshot.
            foreach (System.Windows.Controls.TreeViewItem item in new System.Collections.Generic.List<System.Windows.Controls.TreeViewItem>(this.documentContext.itemTree.GetSelectedItems()))
            {
                BaseRecordSource source = (BaseRecordSource)ItemEventArgs.GetTag(item, 904, 980);
                // Members of a selected list are added without a duplicate check. The check below
                // guards only items taken one by one, so the result depends on order: selecting A
                // and then a list holding A puts A in twice.
                if (source is OperationList)
                    operations.AddRange(source as OperationList);

                if (!(source is ShapeElement))
                    continue;

                if (operations.Contains(source as ShapeElement))
                    continue;

                operations.Add(source as ShapeElement);
            }

            // Each collected element is rebuilt in `documentTree` and then removed from
            // `compileService`, in that order.
            foreach (ShapeElement operation in operations)
            {
                this.documentTree.Rebuild(operation);
                this.compileService.RemoveItem(operation);
            }
        }

        private void OnMenuItemClickA(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void OnMenuItemClickB(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void CollectGroupedPages(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Collections.Generic.List<PathNode> items = new System.Collections.Generic.List<PathNode>();
            // Gathers the path nodes of every part, so the outline is built over the whole task.
            foreach (Layer3 part in this.activeTask.Parts)
            {
                items.AddRange(part);
            }
            RebuildOutline(items);
        }

        private void ReloadPageGroups(object sender, System.Windows.RoutedEventArgs e)
        {
            // Copies the selection, because `RebuildOutline` empties the list it is given and must
            // not drain `activeTask.Selected`.
            RebuildOutline(new System.Collections.Generic.List<PathNode>(this.activeTask.Selected));
        }

        private void ApplyGroupFilter(object sender, System.Windows.RoutedEventArgs e)
        {
            // `ToList` hands over a fresh list, for the same draining reason.
            RebuildOutline(this.activeTask.ActiveChild.ToList());
        }

        /// <summary>
        /// Consumes and empties `items`, replacing the selection with one new pipe operation per
        /// connected chain of path nodes.
        /// </summary>
        private void RebuildOutline(System.Collections.Generic.List<PathNode> items)
        {
            this.activeTask.ClearSelection();
            this.activeTask.InvalidateNamed(DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681487)));

            System.Collections.Generic.List<System.Collections.Generic.List<PathNode>> groups = new System.Collections.Generic.List<System.Collections.Generic.List<PathNode>>();
            // Each pass removes at least the first remaining node, so the loop ends. For example,
            // with `[a, b, c]` it starts a group from `a` and lets `OrderPath` order whatever it
            // joins from `[b, c]`.
            while (items.Count > 0)
            {
                PathNode first = items[0];
                items.Remove(first);
                groups.Add(PathNode.OrderPath(first, items, false));
            }
            System.Collections.Generic.List<Polygon2> polygons = new System.Collections.Generic.List<Polygon2>();
            foreach (System.Collections.Generic.List<PathNode> group in groups)
            {
                System.Collections.Generic.List<Polygon2> converted = (this.activeTask as CurvePathBuilder).ConvertFigures(group);
                foreach (Polygon2 polygon in converted)
                {
                    // Every polygon is tagged with its whole source group, so a group that yields
                    // several polygons shares one tag object.
                    polygon.Tag(group);
                }
                polygons.AddRange(converted);

            }
            // `WrapGroups` returns nested nodes; the tree depth drives the alternating `reversed`
            // flag below.
            System.Collections.Generic.List<SceneNode> roots = PolygonClipper.WrapGroups(polygons);
            //去重复
            System.Collections.Generic.List<System.Object> visited = new System.Collections.Generic.List<System.Object>();
            foreach (SceneNode root in roots)
            {
                if (visited.Contains(root.GetTag()))
                    continue;
                visited.Add(root.GetTag());
                // Top-level nodes start with `reversed` set to `false`.
                AddOutlineEntries(root, false, visited);
            }

            this.activeTask.Invalidate();
        }

        /// <summary>
        /// Walks post-order, flipping `reversed` at each level, so inner groups are added before
        /// the group that holds them. For root R holding C holding G, the order is G(`false`),
        /// C(`true`), R(`false`).
        /// </summary>
        private void AddOutlineEntries(SceneNode node, bool reversed, System.Collections.Generic.List<System.Object> visited)
        {
            foreach (SceneNode child in node.Children)
            {
                if (visited.Contains(child.GetTag()))
                    continue;
                visited.Add(child.GetTag());
                AddOutlineEntries(child, !reversed, visited);
            }

            // Each operation is built from `compileService.Filter()` and loaded with the node's
            // tagged group; `as` yields `null` if the tag is some other type.
            PipeModel model = new PipeModel(this.compileService.Filter());
            model.LoadSources(node.GetTag() as System.Collections.Generic.List<PathNode>);
            model.SetActive(reversed);
            // Adds the operation to the sheet that `compileService` reports as active at the
            // moment of the call.
            this.compileService.ActiveSheet().AddOperation(model, true);
            ((ShapeElement)model).GetGroups();
        }

        private void OnRefreshClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.RebuildTree();
        }

        /// <summary>
        /// Sets the title to the base title, then either appends a separator and a non-empty
        /// suffix, or, with no suffix, appends a translated fixed text when a localizer exists.
        /// </summary>
        private void UpdateWindowTitle(string suffix)
        {
            this.Title = appTitle2;
            // Testing for `null` first keeps `GetLength` from seeing `null`; an empty suffix falls
            // through to the localized branch.
            if (suffix != null && ViewportController.GetLength(suffix, 902, 980) > 0)
            {
                this.Title = ShapeBody.JoinThree(this.Title, StringDecoder.ResolveCachedString(1265196676), suffix, 90, 34);
                return;
            }
            if (this.localizer != null)
                this.Title = this.Title + StringDecoder.DecodeString4(978986727) + this.localizer.Translate(StringDecoder.DecryptString2(920047047));
        }

        private void OpenPreviewWindow(object sender, System.Windows.RoutedEventArgs e)
        {
            // A new `LayoutManager` replaces any earlier one on each click, and `settingsStore` is
            // saved after it initializes.
            this.layoutManager = new LayoutManager();
            this.layoutManager.Initialize();
            this.settingsStore.Save();
        }
    }
}
