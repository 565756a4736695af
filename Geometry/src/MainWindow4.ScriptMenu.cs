/*
 * Script handling for the main window: it reorders and moves menu items, refreshes script menu
 * labels, opens scripts in a docked editor and creates new scripts from a template. Menu entries
 * carry a ScriptRunner in their Tag, so click handlers recover the script from the sender and pass
 * it to LoadScript. LoadScript and RefreshEditorContent share one editor, one document pane and
 * the bookmarks file path, and both choose highlighting and title from the path's extension. New
 * scripts are written to disk first, then picked up through the document store before they are
 * loaded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PririTra.Script;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Threading;
using AvalonDock;

namespace Geometry
{
    public partial class MainWindow4 : Window
    {
        /// <summary>
        /// Builds a new menu holding the entries of recentMenu sorted by header text, and empties
        /// recentMenu as a side effect. Each sorted name moves the first entry with that header, so
        /// duplicate headers still move once each. Headers are read as strings, and a null header
        /// sorts first.
        /// </summary>
        private MenuItem CollectSortedItems(MenuItem recentMenu)
        {
            List<string> names = new List<string>();
            foreach (MenuItem item in recentMenu.Items)
            {
                names.Add((item.Header as string));
            }
            names.Sort();
            MenuItem reorderedMenu = new MenuItem();
            foreach (string name in names)
            {
                for (int i = 0; i < recentMenu.Items.Count; i++)
                {
                    MenuItem sourceMenu = (MenuItem)recentMenu.Items[i];
                    if ((string)sourceMenu.Header == name)
                    {
                        // An item can belong to only one parent, so it has to leave recentMenu
                        // before it is added to reorderedMenu.
                        recentMenu.Items.RemoveAt(i);
                        reorderedMenu.Items.Add(sourceMenu);
                        break;
                    }
                }
            }
            return reorderedMenu;
        }

        /// <summary>
        /// Moves every item from sourceMenu into receivingMenu in its original order, after
        /// clearing receivingMenu, and leaves sourceMenu empty. Taking the last item and inserting
        /// it at the front keeps the order: for A, B, C the target becomes [C], then [B, C], then
        /// [A, B, C].
        /// </summary>
        public void MoveFirstItem(MenuItem sourceMenu, MenuItem receivingMenu)
        {
            receivingMenu.Items.Clear();
            while (sourceMenu.Items.Count > 0)
            {
                MenuItem item = (MenuItem)sourceMenu.Items[sourceMenu.Items.Count - 1];
                sourceMenu.Items.Remove(item);
                receivingMenu.Items.Insert(0, item);
            }
        }

        /// <summary>
        /// Same result as MoveFirstItem, reached by taking items from the front and appending them.
        /// </summary>
        public void MoveFirstItemToEnd(MenuItem sourceMenu, MenuItem receivingMenu)
        {
            receivingMenu.Items.Clear();
            while (sourceMenu.Items.Count > 0)
            {
                MenuItem item = (MenuItem)sourceMenu.Items[0];
                sourceMenu.Items.RemoveAt(0);
                receivingMenu.Items.Add(item);
            }
        }

        /// <summary>
        /// Any file system change makes the open documents refresh.
        /// </summary>
        private void OnFileSystemChanged(object sender, FileSystemEventArgs e)
        {
            this.RefreshOpenDocuments();
        }

        /// <summary>
        /// Refreshes menu headers from their scripts' current state. In the export menu, only the
        /// MenuItem entries that come before the separator are processed, and non-MenuItem entries
        /// such as separators do not advance the index.
        /// </summary>
        private void RebuildRecentMenu()
        {
            int count = this.CountMenuItemsBeforeSeparator(this.attributeExportMenuItem);
            int _index = 0;

            foreach (object _item in attributeExportMenuItem.Items)
            {
                if (_item is MenuItem)
                {
                    if (_index >= count)
                    {
                        continue;
                    }
                    MenuItem _menuItem = (MenuItem)_item;
                    if (_menuItem.Items.Count > 0)
                    {
                        MenuItem _firstItem = (MenuItem)_menuItem.Items[0];
                        // The submenu header is taken from the first child's script title, so that
                        // child's Tag must hold a ScriptRunner.
                        _menuItem.Header = ((ScriptRunner)_firstItem.Tag).UpdateTitle();
                        foreach (MenuItem _subMenuItem in _menuItem.Items)
                        {
                            if (_subMenuItem.Tag != null)
                            {
                                if (_subMenuItem.Tag is ScriptRunner)
                                {
                                    _subMenuItem.Header = ((ScriptRunner)_subMenuItem.Tag).UpdateLabel();
                                }
                            }
                        }
                    }
                    _index++;
                }
            }

            foreach (MenuItem _subMenuItem in attributeImportMenuItem.Items)
            {
                if (_subMenuItem.Tag != null)
                {
                    if (_subMenuItem.Tag is ScriptRunner)
                    {
                        _subMenuItem.Header = ((ScriptRunner)_subMenuItem.Tag).UpdateLabel();
                    }
                }
            }

            foreach (MenuItem _subMenuItem in this.StatusReporter.Items)
            {
                if (_subMenuItem.Tag != null)
                {
                    if (_subMenuItem.Tag is ScriptRunner)
                    {
                        _subMenuItem.Header = ((ScriptRunner)_subMenuItem.Tag).UpdateLabel();
                    }
                }
            }
        }

        /// <summary>
        /// The script interface is reset when the active document's count differs from the count it
        /// has stored, so the settings dialog works on current data.
        /// </summary>
        private void OnRunScript(object sender, RoutedEventArgs e)
        {
            ScriptRunner _script = (ScriptRunner)((MenuItem)sender).Tag;
            if (this.activeDocument.GetCount() != this.cadScriptInterface.count)
            {
                cadScriptInterface.Reset();
            }
            _script.ShowSettingsDialog();
        }

        /// <summary>
        /// Forwards a close click to the script stored in the menu item's Tag.
        /// </summary>
        private void OnCloseScriptClick(object sender, RoutedEventArgs e)
        {
            ScriptRunner _script = (ScriptRunner)((MenuItem)sender).Tag;
            _script.Notify();
        }

        private void OnMenuItemClick2(object sender, RoutedEventArgs args)
        {
            this.LoadScript((ScriptRunner)((MenuItem)sender).Tag);
        }

        /// <summary>
        /// isEditing is true for the whole load and is cleared even when the script is null.
        /// </summary>
        private void LoadScript(ScriptRunner _script)
        {
            this.isEditing = true;
            if (_script != null)
            {
                this.bookmarks.FilePath = _script.Path;
                // MarkDirty is detached while the text is replaced, so loading a script does not
                // mark the editor as modified.
                scriptEditor.TextChanged -= new EventHandler(this.MarkDirty);
                scriptEditor.Text = _script.Title;
                scriptEditor.TextChanged += new EventHandler(this.MarkDirty);
                scriptEditor.Tag = _script;

                // The lowercased extension is compared with a resolved string, and the result
                // picks both the highlighting definition and the translated title prefix. The
                // title is made of that prefix, a separator and the module name.
                if (PathHelper.GetExtension(_script.Path).ToLower() == StringDecoder.ResolveString2(2082974055))
                {
                    scriptEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(StringDecoder.ResolveString3(1195819819));
                    documentContent2.Title = this.documentManager.Translate(StringDecoder.ResolveString2(2082974054)) + StringDecoder.ResolveString2(2082973993) + _script.ModuleName;
                }
                else
                {
                    scriptEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(StringDecoder.DecodeString(1266591646));
                    documentContent2.Title = this.documentManager.Translate(StringDecoder.DecodeString5(1122166352)) + StringDecoder.DecodeString5(1122166381) + _script.ModuleName;
                }

                scriptEditor.ShowLineNumbers = true;
                // The pane is shown in the docking manager and then activated, which brings it to
                // the front.
                documentContent2.Show(this.dockingManager);
                documentContent2.Activate();
            }
            this.isEditing = false;
        }

        /// <summary>
        /// Repeats LoadScript's extension choice for the current bookmarks path, but titles the
        /// pane with the file name instead of the module name.
        /// </summary>
        private void RefreshEditorContent(object sender, EventArgs e)
        {
            if (PathHelper.GetExtension(this.bookmarks.FilePath).ToLower() == StringDecoder.DecodeString5(1122166321))
            {
                scriptEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(StringDecoder.DecodeString(1266591645));
                documentContent2.Title = this.documentManager.Translate(StringDecoder.DecodeString5(1122166322)) + StringDecoder.DecodeString5(1122166381) + PathHelper.GetFileName(this.bookmarks.FilePath);
            }
            else
            {
                scriptEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(StringDecoder.DecodeString(1266591646));
                documentContent2.Title = this.documentManager.Translate(StringDecoder.DecodeString5(1122166352)) + StringDecoder.DecodeString5(1122166381) + PathHelper.GetFileName(this.bookmarks.FilePath);
            }
        }

        /// <summary>
        /// A new script is created only when the dialog returns true and the store has no script
        /// with the entered name, and an existing name does nothing.
        /// </summary>
        private void OnNewScriptClick(object sender, RoutedEventArgs e)
        {
            InputDialog2 newScript = new InputDialog2();
            newScript.Title = this.attributeListMenuItem.Header as string;
            newScript.promptLabel.Content = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973926)) + StringDecoder.ResolveString2(2082973707);
            bool? result = newScript.ShowDialog();
            if (result == true)
            {
                string name = newScript.inputBox.Text;
                ScriptRunner info = this.documentStore.FindScript(name);
                if (info == null)
                {
                    // The template file under the store path has its placeholder replaced by the
                    // name and is saved as a new file in the store folder.
                    string text = File.ReadAllText(this.documentStore.Path + StringDecoder.Decode(1825513773)).Replace(StringDecoder.DecodeString5(1122166323), name);
                    File.WriteAllText(this.documentStore.Path + StringDecoder.DecodeString(1266591435) + name + StringDecoder.ResolveString2(2082974053), text);
                    // The store is polled every 250 ms until it lists the new script under the
                    // name plus a suffix, and this blocks the calling thread until then.
                    while (info == null)
                    {
                        Thread.Sleep(250);
                        info = this.documentStore.FindScript(name + StringDecoder.DecodeString4(877434258));
                    }
                    this.NotifyScriptCreated(info);
                    this.LoadScript(info);
                }
            }
        }

        /// <summary>
        /// Builds a Created event for the script's folder and module name and hands it straight to
        /// OnFolderChanged, as if a watcher had reported the file.
        /// </summary>
        private void NotifyScriptCreated(ScriptRunner _script)
        {
            this.OnFolderChanged(this, new FileSystemEventArgs(WatcherChangeTypes.Created, PathHelper.GetFolder(_script.Path, StringDecoder.DecodeString5(1122166689)), _script.ModuleName));
        }

        /// <summary>
        /// Passes the store's folder path to Process.Start.
        /// </summary>
        private void OnOpenFolderClick(object sender, RoutedEventArgs e)
        {
            Process.Start(this.documentStore.Path);
        }
    }
}
