/*
 * Drives the window's script menus and script editor panel, plus a few document tree and tool
 * commands. Script entries are menu items whose Tag holds a ScriptHost2. RefreshMenuTree rewrites
 * their headers from that script, and the edit handler passes it to OpenDocument, which loads its
 * source into the code editor and picks the highlighting and panel title from the file path.
 * Creating a script writes a file from a template, waits until the settings can find it, raises
 * the file-created handler by hand and then opens it. The remaining handlers forward clicks to the
 * document tree or the recovery service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Geometry
{
    public partial class MainWindow2 : System.Windows.Window
    {
        #region Methods
        /// <summary>
        /// Moves every item of source into target, keeping their order
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public void MoveLastItemToFront(MenuItem source, MenuItem target)
        {
            // Clearing target first means it ends up holding exactly the former source items.
            target.Items.Clear();
            while (source.Items.Count > 0)
            {
                // Taking from the end and inserting at index 0 keeps the order: source [a,b,c]
                // gives c, then b, then a, so target ends as [a,b,c].
                MenuItem item = (MenuItem)source.Items[source.Items.Count - 1];
                // The item leaves source before it is inserted, because WPF does not let an
                // element belong to two logical parents at once.
                source.Items.Remove(item);
                target.Items.Insert(0, item);
            }
        }

        /// <summary>
        /// Moves every item of source to the end of target, keeping their order
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public void MoveFirstItemToEnd(MenuItem source, MenuItem target)
        {
            target.Items.Clear();
            while (source.Items.Count > 0)
            {
                // Taking index 0 each time and appending keeps the order: source [a,b,c] is
                // appended as a, b, c.
                MenuItem item = (MenuItem)source.Items[0];
                source.Items.RemoveAt(0);
                target.Items.Add(item);
            }
        }

        /// <summary>
        /// Refreshes the headers of the script menu items
        /// </summary>
        private void RefreshMenuTree()
        {
            // Only entries before the separator index are treated as script groups.
            int separatorIndex = GetSeparatorIndex(importMenuItem4);
            // index counts only MenuItem entries, because other entries skip the loop before the
            // increment.
            int index = 0;
            foreach (object entry in importMenuItem4.Items)
            {
                if (!(entry is MenuItem)) { continue; }
                if (index >= separatorIndex) { continue; }
                MenuItem group = (MenuItem)entry;
                if (group.Items.Count > 0)
                {
                    // The group header comes from the first child's script display name, and that
                    // child's Tag is cast to ScriptHost2 directly.
                    MenuItem first = (MenuItem)group.Items[0];
                    group.Header = ((ScriptHost2)first.Tag).RefreshDisplayName();
                    foreach (MenuItem child in group.Items)
                    {
                        // Children without a ScriptHost2 Tag keep their current header.
                        if (child.Tag == null) { continue; }
                        if (!(child.Tag is ScriptHost2)) { continue; }
                        child.Header = ((ScriptHost2)child.Tag).RefreshDescription();
                    }
                }
                index++;
            }
            // The two flat menus get the same per-item header refresh as the group children.
            foreach (MenuItem item in importMenuItem5.Items)
            {
                if (item.Tag == null) { continue; }
                if (!(item.Tag is ScriptHost2)) { continue; }
                item.Header = ((ScriptHost2)item.Tag).RefreshDescription();
            }
            foreach (MenuItem item in importMenuItem7.Items)
            {
                if (item.Tag == null) { continue; }
                if (!(item.Tag is ScriptHost2)) { continue; }
                item.Header = ((ScriptHost2)item.Tag).RefreshDescription();
            }
        }

        /// <summary>
        /// Opens a script in the editor panel
        /// </summary>
        /// <param name="script"></param>
        private void OpenDocument(ScriptHost2 script)
        {
            // isReadOnly stays true for the whole load and is cleared at the end even when script
            // is null.
            isReadOnly = true;
            if (script != null)
            {
                navigationPane.SetCurrentPath(script.FilePath());
                // The handler is detached while Text is set, so loading a script does not run
                // OnDocumentChanged as if the user had edited it.
                codeEditor.TextChanged -= new EventHandler(OnDocumentChanged);
                codeEditor.Text = script.SourceCode();
                codeEditor.TextChanged += new EventHandler(OnDocumentChanged);
                // The editor's Tag keeps the script that is being shown.
                codeEditor.Tag = script;
                // The lower-cased, sanitized tail of the path selects one of two highlighting
                // definitions and title prefixes. The title ends with the module name.
                if (StringExtensions2.SanitizeTail(script.FilePath()).ToLower() == StringDecoder.DecodeString2(417595893))
                {
                    codeEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(StringDecoder.DecryptString(428063231));
                    documentPane.Title = localizer.Translate(StringDecoder.DecodeString2(417595892)) + StringDecoder.DecodeString2(417595816) + script.ModuleName();
                }
                else
                {
                    codeEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(StringDecoder.DecryptString4(1188681618));
                    documentPane.Title = localizer.Translate(StringDecoder.DecryptString3(871139843)) + StringDecoder.DecryptString3(871139842) + script.ModuleName();
                }
                codeEditor.ShowLineNumbers = true;
                documentPane.Show(dockingManager);
                documentPane.Activate();
            }
            isReadOnly = false;
        }

        /// <summary>
        /// Raises the file watcher event for a newly created script
        /// </summary>
        /// <param name="script"></param>
        private void NotifyFileCreated(ScriptHost2 script)
        {
            // The directory argument is the file path up to the matched text, and the name
            // argument is the module name. The args go straight to OnScriptFileChanged, as if a
            // watcher had reported a new file.
            this.OnScriptFileChanged(this, new FileSystemEventArgs(WatcherChangeTypes.Created, StringExtensions2.TakeBeforeMatch(script.FilePath(), StringDecoder.DecryptString3(871140228)), script.ModuleName()));
        }
        #endregion

        #region Events
        private void OnFileWatcherChanged(object sender, FileSystemEventArgs e)
        {
            // Any watcher change rebuilds the whole entry list.
            this.RebuildEntryList();
        }

        /// <summary>
        /// Shows the settings of the clicked script
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnItemSelected(object sender, RoutedEventArgs e)
        {
            ScriptHost2 script = (ScriptHost2)((MenuItem)sender).Tag;
            // cadScript is reset before the dialog whenever its count differs from the active
            // task's count.
            if (activeTask.GetCount() != cadScript.count) { cadScript.Reset(); }
            script.ShowSettingsDialog();
        }

        private void OnOpenItemClick(object sender, RoutedEventArgs e)
        {
            ScriptHost2 script = (ScriptHost2)((MenuItem)sender).Tag;
            script.NotifyChanged();
        }

        private void OnEditItemClick(object sender, RoutedEventArgs e)
        {
            this.OpenDocument((ScriptHost2)((MenuItem)sender).Tag);
        }

        /// <summary>
        /// Updates the highlighting and the title of the editor panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateTitle(object sender, EventArgs e)
        {
            // Same two-way choice as in OpenDocument, but it is based on the navigation pane's
            // current path. The title uses that path after SkipLeadingPart.
            if (StringExtensions2.SanitizeTail(navigationPane.GetCurrentPath()).ToLower() == StringDecoder.DecryptString3(871139841))
            {
                codeEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(StringDecoder.DecryptString4(1188681231));
                documentPane.Title = localizer.Translate(StringDecoder.DecryptString3(871139840)) + StringDecoder.DecryptString3(871139842) + StringExtensions2.SkipLeadingPart(navigationPane.GetCurrentPath());
                // The return keeps the default highlighting below from overwriting the branch just
                // taken.
                return;
            }
            codeEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(StringDecoder.DecryptString4(1188681618));
            documentPane.Title = localizer.Translate(StringDecoder.DecryptString3(871139843)) + StringDecoder.DecryptString3(871139842) + StringExtensions2.SkipLeadingPart(navigationPane.GetCurrentPath());
        }

        /// <summary>
        /// Asks for a name, creates a new script from the template and opens it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSaveAsClick(object sender, RoutedEventArgs e)
        {
            InputDialog2 dialog = new InputDialog2();
            dialog.Title = importMenuItem6.Header.ToString();
            dialog.PromptLabel.Content = DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595485)) + StringDecoder.DecodeString2(417595484);
            // A cancelled or closed dialog returns without creating anything.
            if (dialog.ShowDialog() != true) { return; }
            string name = dialog.InputBox.Text;
            ScriptHost2 script = drawingSettings.FindByName(name);
            // If a script with that name already exists, the method returns without writing a
            // file.
            if (script != null) { return; }
            // The template file from the script directory is read, and each occurrence of a
            // placeholder is replaced with the entered name.
            string text = File.ReadAllText(drawingSettings.GetDirectory() + StringDecoder.ResolveCachedString(1265196741)).Replace(StringDecoder.DecryptString3(871139847), name);
            File.WriteAllText(drawingSettings.GetDirectory() + StringDecoder.DecryptString4(1188681553) + name + StringDecoder.DecodeString2(417595895), text);
            // Polls every 250 ms until FindByName returns a script for the suffixed name. The loop
            // ends only once that lookup succeeds.
            while (script == null)
            {
                DispatcherPump.SleepFor(250);
                script = drawingSettings.FindByName(name + StringDecoder.DecodeText(1401822993));
            }
            // The created-file handler runs before the editor opens the new script.
            this.NotifyFileCreated(script);
            this.OpenDocument(script);
        }

        /// <summary>
        /// Opens the script folder in the shell
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOpenFolderClick(object sender, RoutedEventArgs e)
        {
            Process.Start(drawingSettings.GetDirectory());
        }

        /// <summary>
        /// Asks for a value, stores it and applies it to the items
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNewFileClick(object sender, RoutedEventArgs e)
        {
            InputDialog2 dialog = new InputDialog2();
            dialog.Title = copyMenuItem5.Header.ToString();
            dialog.SetPromptText(DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986748)));
            // 0.0001 is used when no value has been stored yet.
            double value = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986723), 0.0001);
            // BeginUpdate is paired with the EndUpdate at the end, and both run whether the dialog
            // is confirmed or not.
            AppPaths.BeginUpdate(false);
            dialog.SetInputText(value.ToString());
            if (dialog.ShowDialog() == true)
            {
                // Text that cannot be converted falls back to the previous value. Math.Abs turns
                // an entry of -0.5 into 0.5.
                value = Math.Abs(ValueConverter.ToDouble(dialog.GetInputText(), value));
                PropertyBag2.Instance.SetValue(StringDecoder.DecodeString4(978986723), value);
                // With a selection, only the selected items get the value. Otherwise the overload
                // without items is used.
                if (documentTree.GetSelectedItems().Count > 0)
                {
                    documentTree.SetTolerance(documentTree.GetSelectedItems(), value, false);
                }
                else
                {
                    documentTree.SetTolerance(value);
                }
            }
            AppPaths.EndUpdate(false);
        }

        private void OnRefreshClick2(object sender, RoutedEventArgs e)
        {
            documentTree.Refresh();
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            documentTree.RemoveItems(documentTree.GetSelectedItems());
        }

        private void OnEnableToolsClick(object sender, RoutedEventArgs e)
        {
            autoRecoveryService.EnableTools();
            // Each tool or panel change is followed by Refresh(true) on the recovery service.
            autoRecoveryService.Refresh(true);
        }

        private void OnDisableToolsClick(object sender, RoutedEventArgs e)
        {
            autoRecoveryService.DisableTools();
            autoRecoveryService.Refresh(true);
        }

        private void OnHidePanelClick(object sender, RoutedEventArgs e)
        {
            // The panel is hidden with false and then the recovery service is refreshed.
            documentTree.Hide(false);
            autoRecoveryService.Refresh(true);
        }

        private void OnShowPanelClick(object sender, RoutedEventArgs e)
        {
            documentTree.Show(false);
            autoRecoveryService.Refresh(true);
        }

        private void OnEmptyClick(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}
