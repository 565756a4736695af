/*
 * Opens a document into the main window and rebuilds the surrounding UI. It also fills the
 * script-selection submenus and registers syntax-highlighting definitions. OpenFile sends the path
 * either to documentTree.Import or to dockHost.Open, depending on the path's lowercased tail. On
 * success it resets the title, panels, trees and recent files; on failure it shows the settings
 * dialog; after either outcome it syncs the draft, tool state, output text, view and units.
 * BuildMenus sorts editorHost scripts into five submenus by title, and UpdateMenuVisibility checks
 * the one matching a stored setting and mirrors it into closeDocumentMenuItem.
 */
namespace Geometry
{
    using ICSharpCode.AvalonEdit.Highlighting;
    using ICSharpCode.AvalonEdit.Highlighting.Xshd;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Xml;

    public partial class MainWindow2 : Window, IComponentConnector
    {
        private void OpenFile(string path)
        {
            // The theme manager is disabled and isDirty3 is set for the duration of the load. Only
            // the success branch turns them back, so after a failed open they stay in this state.
            this.colorThemeManager.SetEnabled(false);
            this.isDirty3 = true;
            this.RefreshDocument(null, false);
            this.autoRecoveryService.Clear();
            // The flag starts true and the import branch never changes it, so an import always
            // counts as a successful open; only dockHost.Open can report failure.
            bool flag = true;
            // The tail is lowercased before comparing, so the match ignores case. For example, a
            // tail that differs from the constant only in upper-case letters still takes the
            // import branch.
            if (StringExtensions2.SanitizeTail(path).ToLower() == StringDecoder.DecryptString2(920046674))
            {
                this.documentTree.Import(path);
            }
            else
            {
                // Any other path is opened by dockHost, and its boolean result decides which
                // branch runs below.
                flag = this.dockHost.Open(path, this.instanceCount);
            }
            if (flag)
            {
                this.UpdateWindowTitle(StringExtensions2.SkipLeadingPart(this.dockHost.GetFilePath()));
                // dockManager can be null here, so it is closed and hidden only when one exists.
                if (this.dockManager != null)
                {
                    this.dockManager.Close();
                    this.dockManager.SetVisible(false);
                }
                this.dockHost.SetModified(false);
                this.colorThemeManager.SetEnabled(true);
                this.OnCancelRequested();
                this.documentPanel.Activate();
                this.isDirty3 = false;
                // The script is loaded into the editor only when the docked panel is visible and
                // the script file exists. isDirty4 is cleared because the editor text was just
                // read from disk.
                if ((this.dockedPanel.Visibility == Visibility.Visible) && File.Exists(this.dockHost.GetScriptPath()))
                {
                    this.diagnosticsPane.LoadFile(this.dockHost.GetScriptPath());
                    this.editor.Text = File.ReadAllText(this.dockHost.GetScriptPath(), AppPaths.GetEncoding());
                    this.isDirty4 = false;
                    this.dockedPanel.Title = StringExtensions2.SkipLeadingPart(this.dockHost.GetScriptPath());
                    this.editor.ShowLineNumbers = true;
                }
                this.contentHost.Tree.RefreshItems();
                this.documentContext.Tree.RefreshItems();
                // After the refresh, every top-level node in both trees is collapsed, so a newly
                // opened document starts with its trees folded.
                foreach (TreeViewItem item in this.documentContext.Tree.Items)
                {
                    item.IsExpanded = false;
                }
                foreach (TreeViewItem item in this.contentHost.Tree.Items)
                {
                    item.IsExpanded = false;
                }
                // Recent files are updated only on a successful open, using the path dockHost now
                // reports.
                this.AddRecentFile(this.dockHost.GetFilePath());
            }
            else
            {
                // On failure, the second argument is the negation of ValidateRuleNineteen, which
                // is the same check that picks the refresh routine below.
                this.ShowSettingsDialog(false, !CodeChecker.Instance.ValidateRuleNineteen());
            }
            // Everything from here runs after both a successful and a failed open.
            this.documentTree.SetActive(true);
            this.RefreshDocument(null, false);
            this.cadScript.Draft = this.dockHost.GetDraft();
            // The drawing or draft state is refreshed only when no task is active.
            if (this.activeTask == null)
            {
                if (CodeChecker.Instance.ValidateRuleNineteen())
                {
                    this.RefreshDrawingState();
                }
                else
                {
                    this.RefreshDraftState();
                }
            }
            this.RefreshToolbars();
            // Unlike the editor load above, the output panel receives the script text whenever the
            // file exists, whether or not the docked panel is visible.
            if (File.Exists(this.dockHost.GetScriptPath()))
            {
                string str = File.ReadAllText(this.dockHost.GetScriptPath(), AppPaths.GetEncoding());
                this.outputPanel2.SetText(str);
            }
            this.ResetView();
            // The metric flag is true only when the document unit is Millimeter; every other unit
            // sets it false.
            this.outputPanel2.SetMetric(this.dockHost.GetUnit() == TORVITRO.GraphicsUnit.Millimeter);
            this.UpdateMenuState2();
        }

        /// <summary>
        /// Re-enables auto-recovery, and debugSession when one exists, leaving both in the
        /// not-running state.
        /// </summary>
        private void RefreshToolbars()
        {
            this.autoRecoveryService.SetEnabled(true);
            this.autoRecoveryService.SetRunning(false);
            if (this.debugSession != null)
            {
                this.debugSession.SetEnabled(true);
                this.debugSession.SetRunning(false);
            }
        }

        private void ChangeDocument(string path)
        {
            // If history.ConfirmClose returns false, nothing changes: the document, title and
            // recent files stay as they were.
            if (!this.history.ConfirmClose())
            {
                return;
            }
            this.dockHost.SetDocument(path);
            this.dockHost.SetModified(false);
            this.colorThemeManager.SetEnabled(true);
            this.UpdateWindowTitle(StringExtensions2.SkipLeadingPart(this.dockHost.GetFilePath()));
            // When the affix test on the title passes, the title is rebuilt from appTitle2 with
            // start 0 and a count one less than its length. For example, a 10-character appTitle2
            // passes 0 and 9.
            if (ShapeFileImporter.MatchesAffix(this.Title, StringDecoder.DecodeString(1390533418), 663, 684))
            {
                this.Title = ColorTextBox.SubstringOrRemove(this.appTitle2, 0, this.appTitle2.Length - 1, 857, 769);
            }
            this.AddRecentFile(this.dockHost.GetFilePath());
        }

        private void LoadSyntaxHighlighting()
        {
            // The folder is created first because DirectoryInfo.GetFiles throws on a missing
            // directory.
            string str = AppPaths.GetDataFolder() + StringDecoder.ResolveCachedString(1265196737);
            if (!Directory.Exists(str))
            {
                Directory.CreateDirectory(str);
            }
            DirectoryInfo directoryInfo = new DirectoryInfo(str);
            FileInfo[] files = directoryInfo.GetFiles(StringDecoder.DecodeString2(417595891));
            for (int index = 0; index < files.Length; index++)
            {
                FileInfo info = files[index];
                // Each file is opened through the path that PromptShape.GetNameOrExtension returns
                // for it.
                FileStream stream = new FileStream(PromptShape.GetNameOrExtension(info, 972, 1008), FileMode.Open);
                XmlTextReader reader = new XmlTextReader(stream);
                // With a null resolver, external resources referenced from the XSHD file are not
                // fetched while parsing.
                reader.XmlResolver = null;
                XshdSyntaxDefinition definition = HighlightingLoader.LoadXshd(reader);
                // The reader and stream are closed once the XSHD model is parsed;
                // HighlightingLoader.Load below works from the parsed definition, not the file.
                reader.Close();
                stream.Close();
                IHighlightingDefinition highlightingDefinition = HighlightingLoader.Load(definition, HighlightingManager.Instance);
                // RegisterHighlighting takes a string array, so the definition's extension list is
                // copied element by element.
                string[] items = new string[definition.Extensions.Count];
                for (int i = 0; i < items.Length; i++)
                {
                    items[i] = definition.Extensions[i];
                }
                HighlightingManager.Instance.RegisterHighlighting(definition.Name, items, highlightingDefinition);
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Passing a folder path to Process.Start lets the shell open that folder.
            Process.Start(this.editorHost.GetFolder());
        }

        private void BuildMenus()
        {
            // All five submenus are cleared first, so calling BuildMenus again does not add
            // duplicate items.
            this.exportMenuItem3.Items.Clear();
            this.exportMenuItem4.Items.Clear();
            this.exportMenuItem5.Items.Clear();
            this.contextHideItem.Items.Clear();
            this.ScriptNameUtil.Items.Clear();
            foreach (ScriptHost script in this.editorHost)
            {
                MenuItem newItem = new MenuItem();
                // The item name is a prefix plus the script label with four character replacements
                // applied, which keeps the label usable as a WPF element name.
                newItem.Name = StringDecoder.DecodeText(1401823006) + script.GetLabel()
                    .Replace(StringDecoder.ResolveCachedString(1265196950), StringDecoder.DecryptString3(871140246))
                    .Replace(StringDecoder.DecryptString3(871139848), StringDecoder.ResolveCachedString(1265196742))
                    .Replace(StringDecoder.ResolveCachedString(1265196743), StringDecoder.DecryptString3(871140246))
                    .Replace(StringDecoder.DecryptString3(871139980), StringDecoder.ResolveCachedString(1265196742));
                newItem.Header = script.GetDescription();
                newItem.Tag = script;
                newItem.Click += new RoutedEventHandler(this.OnMenuItemClick);
                string title = script.Title();
                // The item is built and its Click handler attached before this check, but a script
                // with a null title is skipped and its item is never added.
                if (title == null)
                {
                    continue;
                }
                // A title that matches none of the five values is also dropped, so that script
                // appears in no submenu.
                if (title == StringDecoder.DecryptString3(871139855))
                {
                    this.exportMenuItem3.Items.Add(newItem);
                }
                else if (title == StringDecoder.DecodeText(1401823007))
                {
                    this.exportMenuItem4.Items.Add(newItem);
                }
                else if (title == StringDecoder.DecryptString2(920046685))
                {
                    this.exportMenuItem5.Items.Add(newItem);
                }
                else if (title == StringDecoder.DecryptString(428063230))
                {
                    this.contextHideItem.Items.Add(newItem);
                }
                else if (title == StringDecoder.DecodeString(1390533413))
                {
                    this.ScriptNameUtil.Items.Add(newItem);
                }
            }
            // Each submenu that ended up empty is collapsed, so only populated groups show.
            this.exportMenuItem3.Visibility = (this.exportMenuItem3.Items.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
            this.exportMenuItem4.Visibility = (this.exportMenuItem4.Items.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
            this.exportMenuItem5.Visibility = (this.exportMenuItem5.Items.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
            this.contextHideItem.Visibility = (this.contextHideItem.Items.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
            this.ScriptNameUtil.Visibility = (this.ScriptNameUtil.Items.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
            this.UpdateMenuVisibility();
        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The clicked script's label is stored in settingsStore, and the checks are then
            // redrawn against the stored setting.
            this.settingsStore.SetValue(StringDecoder.DecodeString2(417595806), ((ScriptHost) ((MenuItem) sender).Tag).GetLabel());
            this.UpdateMenuVisibility();
        }

        private void UpdateMenuVisibility()
        {
            List<MenuItem> list = new List<MenuItem>();
            list.Add(this.exportMenuItem3);
            list.Add(this.exportMenuItem4);
            list.Add(this.exportMenuItem5);
            list.Add(this.contextHideItem);
            list.Add(this.ScriptNameUtil);
            foreach (MenuItem item in list)
            {
                foreach (MenuItem current in item.Items)
                {
                    current.Header = (current.Tag as ScriptHost).GetDescription();
                    // An item is checked when its script label equals the stored setting. If
                    // several items match, the last one visited sets closeDocumentMenuItem.
                    current.IsChecked = (current.Tag as ScriptHost).GetLabel() == this.settingsStore.GetValue(StringDecoder.DecodeString(1390533412));
                    if (!current.IsChecked)
                    {
                        continue;
                    }
                    // The header combines a translated prefix, the script's description and its
                    // submenu's header, with text between the parts.
                    this.closeDocumentMenuItem.Header = string.Concat(new object[] {
                        this.localizer.Translate((object) StringDecoder.DecryptString3(871139854)),
                        StringDecoder.DecodeText(1401823065),
                        current.Header,
                        StringDecoder.DecryptString4(1188681228),
                        item.Header,
                        StringDecoder.DecryptString(428063155)
                    });
                    this.closeDocumentMenuItem.Tag = current.Tag;
                    // InitializeDocument runs for each checked item, but only while the document
                    // pane is visible.
                    if (this.documentPane.IsVisible)
                    {
                        this.InitializeDocument();
                    }
                }
            }
        }

        private void OnEditClick(object sender, RoutedEventArgs e)
        {
            // The script is looked up by the stored setting; if no script matches, the method
            // returns without showing anything.
            ScriptHost figure = this.editorHost.Find(this.settingsStore.GetValue(StringDecoder.DecodeString4(978986751)));
            if (figure == null)
            {
                return;
            }
            DialogWindow dialog = new DialogWindow();
            dialog.SetSource(figure);
            dialog.propertyGrid.LabelWidth = 150.0;
            // Editing is turned off, and ShowDialog blocks until the user closes the dialog.
            dialog.SetAllowEdit(false);
            dialog.ShowDialog();
        }
    }
}
