/*
 * Opens drawing files in the main window, registers syntax-highlighting definitions found in a
 * folder, and builds script-page submenus grouped by identifier. OpenFile turns recording off and
 * sets isCancelled while loading, then either takes the path directly or hands it to
 * dialogService.Open. On success it refreshes the title, trees, recent files and the optional
 * secondary editor; on failure it rebuilds the layout. BuildMenuTree fills five submenus from
 * commandRunner, and UpdateMenuVisibility checks the item whose language name matches
 * activeScript's "字幕" value, storing that page in menuItem139.Tag for GetCurrentCommand.
 */
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace Geometry
{

    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window {
    
        /// <summary>
        /// Recording is turned back on and isCancelled cleared only on the success branch, so after
        /// a failed open both stay in their loading state.
        /// </summary>
        private void OpenFile(string path) {
            this.breakpointManager.SetRecording(false);
            this.isCancelled = true;
            this.RefreshEditorState(null, false);
            this.layerPanel.Reset();
            bool loaded = true;
            // For the one extension compared here, only the file name is stored on documentModel
            // and loaded stays true; any other extension depends on what dialogService.Open
            // returns.
            if (PathHelper2.GetExtension(path).ToLower() == StringDecoder.Decrypt(957506374))
                this.documentModel.SetFileName(path);
            else
                loaded = this.dialogService.Open(path, this.layoutMode);
            if (loaded) {
                UpdateTitle(PathHelper2.GetFileName(this.dialogService.GetFilePath()));
                if (this.documentRouter != null) { this.documentRouter.Reset(); this.documentRouter.SetBusy(false); }
                this.dialogService.SetModified(false);
                this.breakpointManager.SetRecording(true);
                ResetView();
                this.documentContent2.Activate();
                this.isCancelled = false;
                // The secondary editor is filled only when TemplateHelper is visible and the
                // script file exists on disk; otherwise its previous text is left as is.
                if (this.TemplateHelper.Visibility == Visibility.Visible && File.Exists(this.dialogService.GetScriptPath())) {
                    this.lintOutput.SetFile(this.dialogService.GetScriptPath());
                    this.secondaryEditor.Text = File.ReadAllText(this.dialogService.GetScriptPath(), AppInfo.GetEncoding());
                    this.isCompiling = false;
                    this.TemplateHelper.Title = PathHelper2.GetFileName(this.dialogService.GetScriptPath());
                    this.secondaryEditor.ShowLineNumbers = true;
                }
                // The trees are rebuilt before the loops below, so the collapse applies to the
                // freshly built items.
                this.bookmarkPanel.Tree.Rebuild();
                this.documentModel2.Tree.Rebuild();
                foreach (TreeViewItem item in this.documentModel2.Tree.Items) { item.IsExpanded = false; }
                foreach (TreeViewItem item in this.bookmarkPanel.Tree.Items) { item.IsExpanded = false; }
                AddRecentFile(this.dialogService.GetFilePath());
            } else {
                this.RebuildLayout(false, false);
            }
            // Everything from here runs whether or not the load succeeded, so SetLoaded(true) is
            // called even after a failed open.
            this.documentModel.SetLoaded(true);
            this.RefreshEditorState(null, false);
            this.cadScript.Draft = this.dialogService.GetDraft();
            // RefreshMenuState is called only while statusBar is still null.
            if (this.statusBar == null) RefreshMenuState();
            this.UpdateEditorState();
            // measurementView reads the script path again, independent of TemplateHelper's
            // visibility.
            if (File.Exists(this.dialogService.GetScriptPath())) {
                this.measurementView.SetText(File.ReadAllText(this.dialogService.GetScriptPath(), AppInfo.GetEncoding()));
            }
            this.NoOpHandler();
            // Metric display is on only when the document unit is Millimeter; every other unit
            // turns it off.
            this.measurementView.SetMetric(this.dialogService.GetUnit() == TORVITRO.GraphicsUnit.Millimeter);
        }

        /// <summary>
        /// Enables both panels and clears their dirty flags; layoutInfo is skipped when it is null.
        /// </summary>
        private void UpdateEditorState() {
            this.layerPanel.SetEnabled(true);
            this.layerPanel.SetDirty(false);
            if (this.layoutInfo != null) { this.layoutInfo.SetEnabled(true); this.layoutInfo.SetDirty(false); }
        }

        /// <summary>
        /// Does nothing unless exportOptions is active; then the path is adopted as the current
        /// file and marked unmodified without reloading content.
        /// </summary>
        private void LoadDocument(string path) {
            if (this.exportOptions.IsActive()) {
                this.dialogService.SetFilePath(path);
                this.dialogService.SetModified(false);
                this.breakpointManager.SetRecording(true);
                UpdateTitle(PathHelper2.GetFileName(this.dialogService.GetFilePath()));
                // When the title ends with this suffix it is replaced by captionText minus its
                // last character, so the result depends on captionText, not on the current Title.
                if (this.Title.EndsWith(StringDecoder.DecodeString(540081822)))
                    this.Title = this.captionText.Substring(0, this.captionText.Length - 1);
                AddRecentFile(this.dialogService.GetFilePath());
            }
        }

        private void RegisterHighlightings() {
            // The folder is created when missing so that GetFiles below has a directory to
            // enumerate on first run.
            string folder = AppInfo.GetBasePath() + StringDecoder.DecodeString3(1540053148);
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            foreach (FileInfo file in new DirectoryInfo(folder).GetFiles("*.xshd")) {
                FileStream stream = new FileStream(file.FullName, FileMode.Open);
                XmlTextReader reader = new XmlTextReader(stream);
                // With no resolver, references to external entities or DTDs inside the file are
                // not fetched.
                reader.XmlResolver = null;
                XshdSyntaxDefinition syntax = HighlightingLoader.LoadXshd(reader);
                reader.Close();
                stream.Close();
                // The parsed XSHD is turned into a usable definition, with named references
                // resolved against the shared HighlightingManager.
                IHighlightingDefinition definition = HighlightingLoader.Load(syntax, HighlightingManager.Instance);
                // The extensions are copied into an array because RegisterHighlighting takes an
                // array rather than the definition's collection.
                string[] extensions = new string[syntax.Extensions.Count];
                for (int index = 0; index < extensions.Length; index++) { extensions[index] = syntax.Extensions[index]; }
                HighlightingManager.Instance.RegisterHighlighting(syntax.Name, extensions, definition);
            }
        }

        /// <summary>
        /// Starts the process for the folder path returned by commandRunner, which opens that
        /// folder.
        /// </summary>
        private void OnExecuteClick(object sender, RoutedEventArgs e) { Process.Start(this.commandRunner.GetFolderPath()); }

        private void BuildMenuTree() {
            // The five submenus are cleared first so repeated calls do not add duplicate items.
            this.cropMenuItem.Items.Clear();
            this.menuItem143.Items.Clear();
            this.fontMenuItem2.Items.Clear();
            this.menuItem145.Items.Clear();
            this.annotateMenuItem.Items.Clear();
            foreach (ScriptPage page in this.commandRunner) {
                MenuItem item = new MenuItem();
                item.Name = StringDecoder.DecodeString5(1434660629) + page.GetLanguageName();
                item.Header = page.GetFileExtension();
                item.Tag = page;
                item.Click += new RoutedEventHandler(this.OnMenuItemClick);
                // A page whose identifier is null or matches none of the five gets a menu item
                // that is never added anywhere.
                string identifier = page.Identifier();
                if (identifier != null) {
                    if (identifier == "BOX") this.cropMenuItem.Items.Add(item);
                    else if (identifier == "VIEWPORT") this.menuItem143.Items.Add(item);
                    else if (identifier == "NOZZLE") this.fontMenuItem2.Items.Add(item);
                    else if (identifier == "PAPER") this.menuItem145.Items.Add(item);
                    else if (identifier == StringDecoder.DecodeString(540081821)) this.annotateMenuItem.Items.Add(item);
                }
            }
            // Each submenu is shown only when it ended up with at least one item.
            this.cropMenuItem.Visibility = this.cropMenuItem.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            this.menuItem143.Visibility = this.menuItem143.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            this.fontMenuItem2.Visibility = this.fontMenuItem2.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            this.menuItem145.Visibility = this.menuItem145.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            this.annotateMenuItem.Visibility = this.annotateMenuItem.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            this.UpdateMenuVisibility();
        }

        /// <summary>
        /// Stores the clicked page's language name as the active "字幕" value, then refreshes check
        /// marks and menuItem139.
        /// </summary>
        private void OnMenuItemClick(object sender, RoutedEventArgs e) { this.activeScript.SetValue("字幕", ((ScriptPage)((MenuItem)sender).Tag).GetLanguageName()); this.UpdateMenuVisibility(); }

        private void UpdateMenuVisibility() {
            List<MenuItem> menus = new List<MenuItem>();
            menus.Add(this.cropMenuItem);
            menus.Add(this.menuItem143);
            menus.Add(this.fontMenuItem2);
            menus.Add(this.menuItem145);
            menus.Add(this.annotateMenuItem);
            foreach (MenuItem menu in menus) {
                foreach (MenuItem item in menu.Items) {
                    // Headers are refreshed from each page on every call.
                    item.Header = (item.Tag as ScriptPage).GetFileExtension();
                    item.IsChecked = (item.Tag as ScriptPage).GetLanguageName() == this.activeScript.GetValue("字幕");
                    if (item.IsChecked) {
                        // When several items match, the last one checked in list order determines
                        // menuItem139's header and tag.
                        this.menuItem139.Header = this.localizer.Translate(StringDecoder.DecodeString6(224053898)) + " " + item.Header + " " + menu.Header + StringDecoder.DecodeString4(1467999062);
                        this.menuItem139.Tag = item.Tag;
                    }
                }
            }
        }

        private void OnOptionsClick(object sender, RoutedEventArgs e) {
            // The page is looked up by name from activeScript; when none matches, no dialog opens.
            // ShowDialog blocks until the window closes.
            ScriptPage page = this.commandRunner.FindByName(this.activeScript.GetValue(StringDecoder.DecodeString6(224053897)));
            if (page != null) {
                ConfigWindow dialog = new ConfigWindow();
                dialog.SetModel(page);
                dialog.ItemList.ViewWidth = 150;
                dialog.SetAllowResize(false);
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Returns null until UpdateMenuVisibility has stored a ScriptPage in the tag.
        /// </summary>
        private ScriptPage GetCurrentCommand() { return this.menuItem139.Tag as ScriptPage; }

    }

}
