/*
 * Drives the main window's file and window menus. It builds one checkable menu item per dockable
 * pane and keeps its check mark in step with whether the pane is hidden. It resets the drawing to
 * a blank state, optionally loading a layout file chosen from a list. It opens files, sending them
 * either to the drawing loader or to the secondary text editor by extension, and saves according
 * to which document is active. RebuildLayout can call OnSaveFileClick first when there are unsaved
 * changes, and OnOpenFileClick records a file's path in secondaryEditor.Tag, which the save
 * handler reads back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AvalonDock;
using Microsoft.Win32;
using System.IO;
using System.Windows.Media.Media3D;


namespace Geometry
{
    public partial class MainWindow : Window
    {
        #region Window List

        /// <summary>
        /// Appends items under colorItem without clearing it first, so calling this twice
        /// duplicates every entry. Each item's Tag holds its pane, which lets the click handler and
        /// RefreshMenuCheckStates find the pane again.
        /// </summary>
        void BuildWindowMenu()
        {
            foreach (var content in this.dockingManager.DockableContents)
            {
                var item = new MenuItem();
                PointXComparer.SetHeader(item, DirectoryHelper.GetTitle(content, 393, 479), 282, 306);
                item.Click += OnWindowMenuItemClick;
                item.Tag = content;
                // An item is checked for every pane state except Hidden, so docked, floating and
                // auto-hidden panes all show as checked.
                ControlEnabler2.SetChecked(item, !(SelectionDialog.GetContentState(content, 118, 20) == DockableContentState.Hidden), 214, 145);
                this.colorItem.Items.Add(item);
            }
        }

        /// <summary>
        /// Shows the tagged pane in dockingManager if it is hidden and hides it otherwise. The
        /// check mark is then read back from the pane's resulting state rather than simply flipped,
        /// so it matches whatever state the pane actually ended in.
        /// </summary>
        void OnWindowMenuItemClick(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;
            var content = (DockableContent)item.Tag;
            if (SelectionDialog.GetContentState(content, 975, 941) == DockableContentState.Hidden)
                ScriptFileList.ShowContent(content, this.dockingManager, 919, 1001);
            else
                DrawingDocument2.HideContent(content, 588, 629);
            item.IsChecked = !(content.State == DockableContentState.Hidden);
        }

        /// <summary>
        /// Expects sender to be the pane whose state changed and finds the menu item whose Tag is
        /// that same object. The foreach casts every entry to MenuItem, so any other kind of entry
        /// under colorItem would throw InvalidCastException.
        /// </summary>
        void RefreshMenuCheckStates(object sender, RoutedEventArgs e)
        {
            foreach (MenuItem item in AppSettings2.GetItems(this.colorItem, 604, 574))
            {
                if (item.Tag == sender)
                {
                    if (sender is DockableContent)
                    {
                        ControlEnabler2.SetChecked(item, !(SelectionDialog.GetContentState((DockableContent)sender, 221, 191) == DockableContentState.Hidden), 970, 909);
                    }
                    else if (sender is DocumentContent)
                    {
                        item.IsChecked = !(SettingsPage.GetVisibility((DocumentContent)sender, 221, 202) == Visibility.Visible);
                    }
                }
            }
        }

        #endregion

        #region Delegated Events
        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            // Closes this window, so exiting runs the window's normal closing path.
            CrossMarker.CloseWindow(this, 269, 294);
        }

        private void OnResetLayoutClick(object sender, RoutedEventArgs e)
        {
            // A reset offers the layout list after clearing the drawing.
            RebuildLayout(true);
        }

        private void OnSaveLayoutClick(object sender, RoutedEventArgs e)
        {
            // Rebuilds without the layout list and keeps view state, then redraws the active
            // drawing.
            RebuildLayout(false, true);
            this.activeDrawing.Refresh();
        }

        /// <summary>
        /// Restores the drawing to a fresh state in a fixed order: save prompt, settings, model
        /// reset, page and tree reset, view sizing, then the optional layout choice.
        /// breakpointManager stays disabled from the start until the pages and view are rebuilt.
        /// </summary>
        private void RebuildLayout(bool showLayoutList, bool keepView = false)
        {
            ResetView();
            this.breakpointManager.SetEnabled(false);
            // Answering Yes saves before anything is cleared. Answering No lets the reset discard
            // the pending changes.
            if (this.dialogService.IsModified())
            {
                if (DialogService.ShowMessage(SplineShape.SelectString(this.localizer.Translate(StringDecoder.DecodeString6(224053991)), StringDecoder.DecodeString6(224054023), PathHelper2.GetDisplayName(this.dialogService.GetFileName()), 22, 106), Title, MessageBoxButton.YesNo, MessageBoxImage.Question, 396, 470) == MessageBoxResult.Yes)
                {
                    // Saving goes through the normal save handler, so an untitled document still
                    // gets a save dialog. The drawing is activated first, as that handler saves
                    // the active document.
                    DockingGroup.ActivateContent(this.documentContent2, 110, 8);
                    OnSaveFileClick(this.openMenuItem2, new RoutedEventArgs());
                }
            }
            // keepView chooses which refresh runs here. It also sets IsNew to false below.
            if (keepView) UpdateViewState();
            else RefreshMenuState();
            this.dialogService.SetInitialized(true);
            // Unit and scale come from stored settings, with defaults of 1 and 0 when nothing is
            // stored.
            this.dialogService.SetUnit((TORVITRO.GraphicsUnit)this.activeScript.GetInt(StringDecoder.Decrypt(957506402), 1));
            this.dialogService.SetScale(SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString3(1540053240), 0d));
            this.dialogService.SetDescription(SettingsStore2.FieldAccessor.GetValue(StringDecoder.DecryptString2(687115383), StringDecoder.DecodeString3(1540053451)));

            // The default library path is the application base directory joined with a fixed
            // relative part.
            this.dialogService.SetLibraryPath(SettingsStore2.FieldAccessor.GetValue(StringDecoder.ResolveString(1017064852), SyntaxColorizer.ConcatStrings(AppInfo.GetBaseDirectory(), StringDecoder.ResolveString(1017064855), 406, 398)));
            this.dialogService.SetIsNew(!keepView);

            ModelBase.ResetAll();
            this.dialogService.SetName(StringDecoder.DecodeString6(224054228));
            this.dialogService.SetIsDefault(true);
            UpdateTitle(StringDecoder.DecryptString2(687115555));
            this.statusBar.Clear();
            // Selecting index 0 right after Clear relies on at least one page existing afterwards;
            // otherwise the indexer throws.
            this.statusBar.SelectPage(this.statusBar.GetPages()[0]);
            this.currentTree.Clear();
            // Same rule as for the pages: the tree must still hold at least one item after Clear.
            this.currentTree.Select(this.currentTree.GetItems()[0]);
            this.statusBar.GetActivePage().GetView().Origin3D = new Point3D(0, 0, 0);
            // With no stored size the view is 297 by 210, each multiplied by Tolerances.UnitScale.
            this.statusBar.GetActivePage().GetView().SetViewSize(0, 0, this.activeScript.GetDouble(StringDecoder.ResolveString(1017064854), 297 * Tolerances.UnitScale), this.activeScript.GetDouble(StringDecoder.DecryptString(1890623938), 210 * Tolerances.UnitScale));
            this.statusBar.Refresh();
            this.breakpointManager.SetEnabled(true);
            if (this.documentRouter != null) this.documentRouter.SetIsActive(true);
            this.activePage.Reset();
            if (this.menuView != null) this.menuView.Reset();
            // Cleared only after the whole rebuild, so the blank drawing counts as unmodified.
            this.dialogService.SetIsModified(false);
            DockingGroup.ActivateContent(this.documentContent2, 110, 8);
            // The layout dialog appears only when at least one layout file is found.
            if (showLayoutList)
            {
                var layouts = FileHelper.GetFiles(SyntaxColorizer.ConcatStrings(AppInfo.GetBaseDirectory(), StringDecoder.DecodeString4(1467999097), 694, 686), StringDecoder.DecodeString4(1467999096));
                if (layouts.Count > 0)
                {
                    var dialog = new SelectionDialog();
                    // Entry 0 is a translated "no layout" choice, which shifts every file entry
                    // down by one.
                    dialog.ItemList.Items.Add(new ListBoxItem() { Content = this.localizer.Translate(StringDecoder.DecodeString5(1434660656)) });
                    foreach (var layout in layouts) dialog.ItemList.Items.Add(new ListBoxItem() { Content = PathHelper2.GetFileNameWithoutExtension(layout) });
                    LanguageProvider.SetTextValue(dialog.TitleBlock, this.localizer.Translate(StringDecoder.Decrypt(957506397)), 182, 144);
                    ItemSelector.SetSelectedIndex(dialog.ItemList, 0, 145, 231);
                    if (dialog.ShowDialog() == true)
                    {
                        if (dialog.ItemList.SelectedIndex > 0)
                        {
                            // Undoes the one-place shift: choosing list index 2 loads layouts[1].
                            // Index 0 loads nothing but still resets the name and title below.
                            string selectedLayout = layouts[dialog.ItemList.SelectedIndex - 1];
                            this.dialogService.LoadLayout(selectedLayout, this.layoutMode);
                        }
                        this.dialogService.SetIsDefault(true);
                        this.dialogService.SetName(StringDecoder.DecodeString6(224054228));
                        UpdateTitle(StringDecoder.Decrypt(957506102));
                    }
                }
            }
            // Copied last so the draft reflects any layout loaded just above.
            this.cadScript.Draft = this.dialogService.GetDraft();
        }

        private void OnOpenFileClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // The dialog filter starts from a fixed base. Each optional section below extends the
            // filter already on the dialog, and only when its translated text differs from a fixed
            // comparison string.
            ShapeGroup.SetFilter(dialog, SplineShape.SelectString(StringDecoder.Decrypt(957506396), this.localizer.Translate(StringDecoder.DecodeString4(1467999095)), StringDecoder.DecodeString4(1467999094), 386, 505), 460, 440);
            string filter = this.localizer.Translate(StringDecoder.DecryptString2(687115382));
            if (Gauge.NotEquals(filter, StringDecoder.DecryptString(1890623939), 138, 226))
            {
                ShapeGroup.SetFilter(dialog, SplineShape.SelectString(SplineShape.SelectString(PathHelper3.GetFilter(dialog, 388, 481), StringDecoder.ResolveString(1017064857), filter, 192, 188), StringDecoder.DecryptString(1890623613), StringDecoder.DecodeString6(224053917), 146, 238), 651, 767);
            }
            filter = this.localizer.Translate(StringDecoder.Decrypt(957506399));
            if (Gauge.NotEquals(filter, StringDecoder.DecryptString2(687115337), 423, 463))
            {
                ShapeGroup.SetFilter(dialog, SplineShape.SelectString(SplineShape.SelectString(PathHelper3.GetFilter(dialog, 725, 688), StringDecoder.DecodeString4(1467999093), filter, 438, 458), StringDecoder.DecryptString2(687115723), StringDecoder.DecodeString3(1540053241), 577, 573), 297, 349);
            }
            if (dialog.ShowDialog() == true)
            {
                // The first matching extension goes to the drawing loader. Three other extensions
                // load into the secondary editor, and the last of these is checked with plain ==,
                // not StringsEqual.
                if (ArcSegment.StringsEqual(PathHelper2.GetExtension(Tool.GetFileName(dialog, 509, 441)), StringDecoder.DecryptString(1890623936), 16, 98))
                {
                    OpenFile(Tool.GetFileName(dialog, 172, 232));
                }
                else if (ArcSegment.StringsEqual(PathHelper2.GetExtension(Tool.GetFileName(dialog, 336, 276)), StringDecoder.Decrypt(957506398), 119, 5)
                    || ArcSegment.StringsEqual(PathHelper2.GetExtension(Tool.GetFileName(dialog, 203, 143)), StringDecoder.ResolveString(1017064856), 767, 653)
                    || PathHelper2.GetExtension(Tool.GetFileName(dialog, 745, 685)) == StringDecoder.DecodeString5(1434660657))
                {
                    this.lintOutput.SetSource(dialog.FileName);
                    // The dirty handler is detached while Text is assigned, so loading a file does
                    // not mark the editor changed. It is reattached right after.
                    this.secondaryEditor.TextChanged -= MarkEditorDirty;
                    this.secondaryEditor.Text = System.IO.File.ReadAllText(dialog.FileName, AppInfo.GetEncoding());
                    this.secondaryEditor.TextChanged += MarkEditorDirty;
                    // Keeps the source path so the save handler writes back to the same file.
                    this.secondaryEditor.Tag = dialog.FileName;
                    this.secondaryEditor.ShowLineNumbers = true;
                    this.TemplateHelper.Show(this.dockingManager);
                    this.TemplateHelper.Title = PathHelper2.GetFileName(dialog.FileName);
                    this.TemplateHelper.Activate();
                    // Parses the freshly loaded text, after the editor pane has been shown.
                    this.measurementView.Parse(this.secondaryEditor.Text);
                }
            }
        }

        private void OnSaveFileClick(object sender, RoutedEventArgs e)
        {
            // A missing active content, the drawing or the preview all count as the drawing. An
            // untitled drawing goes to OnSaveFileClick2; otherwise the current file name is passed
            // to LoadDocument.
            if (GCodeGenerator.GetActiveContent(this.dockingManager, 637, 525) == null || GCodeGenerator.GetActiveContent(this.dockingManager, 1007, 927) == this.documentContent2 || GCodeGenerator.GetActiveContent(this.dockingManager, 34, 82) == this.previewDocument)
            {
                if (this.dialogService.IsUntitled()) OnSaveFileClick2(sender, e);
                else this.LoadDocument(this.dialogService.GetFileName());
            }
            else if (GCodeGenerator.GetActiveContent(this.dockingManager, 940, 988) == this.documentContent)
            {
                // The flag is cleared even when the editor's Tag is not an IEditable2, in which
                // case nothing is written.
                this.isBusy2 = false;
                if (ReferenceHelper.GetTag(this.codeEditor, 229, 165) is IEditable2)
                {
                    IEditable2 document = (IEditable2)ReferenceHelper.GetTag(this.codeEditor, 263, 327);
                    Section.WriteText(document.GetFilePath(), FilterPanel.GetEditorText(this.codeEditor, 695, 692), 465, 488);
                }
            }
            else if (this.dockingManager.ActiveDocument == this.TemplateHelper)
            {
                this.isCompiling = false;
                string fileName = (string)this.secondaryEditor.Tag;
                // Falls back to the script file name when the editor text did not come from an
                // opened file.
                if (fileName == null) fileName = this.dialogService.GetScriptFileName();
                System.IO.File.WriteAllText(fileName, this.secondaryEditor.Text);
            }
        }

        #endregion
    }

}
