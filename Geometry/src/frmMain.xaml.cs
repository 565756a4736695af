/*
 * Main window code-behind that keeps the script menus in step with ScriptDocument2 objects stored
 * in each menu item's Tag, and loads a chosen script into the single code editor tab. The editor's
 * highlighting and tab title depend on the script's file extension. A folder change calls
 * RefreshMenuItems. Menu clicks use the Tag to run, edit or open a script. New scripts are written
 * into the registry's watch folder and opened once the registry can find them. The remaining
 * handlers pass selection and tolerance work to documentModel, and most then force
 * layerPanel.Redraw(true).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Geometry {

    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// Moves every item from source to the front of target, keeping their order. Target is
        /// cleared first, and source ends empty. For source A,B,C, target becomes C, then B,C, then
        /// A,B,C. Each entry is cast to MenuItem, so any other kind of item in source throws.
        /// </summary>
        public void MoveFirstItemToTop(MenuItem source, MenuItem target) {
            target.Items.Clear();
            while (source.Items.Count > 0) {
                MenuItem item = (MenuItem)source.Items[source.Items.Count - 1];
                // The item leaves source before it is inserted, because a WPF element can belong
                // to only one parent items collection.
                source.Items.Remove(item);
                target.Items.Insert(0, item);
            }
        }

        /// <summary>
        /// Same transfer as MoveFirstItemToTop, but it takes index 0 each time and appends, so
        /// order is kept with no reversal.
        /// </summary>
        public void AppendFirstItemBack(MenuItem source, MenuItem target) {
            target.Items.Clear();
            while (source.Items.Count > 0) {
                MenuItem item = (MenuItem)source.Items[0];
                source.Items.RemoveAt(0);
                target.Items.Add(item);
            }
        }

        private void OnScriptsFolderChanged(object sender, FileSystemEventArgs e) {
            this.RefreshMenuItems();
        }

        /// <summary>
        /// Resets headers from the scripts' own text: the group menus, then the flat dynamicMenu
        /// and groupMenu lists.
        /// </summary>
        private void RebuildScriptMenu() {
            int groupCount = this.CountMenuItemsBeforeSeparator(this.scriptsMenu);
            int index = 0;
            foreach (object entry in this.scriptsMenu.Items) {
                // The index counts only MenuItem entries. A separator neither uses up a group slot
                // nor gets rewritten, and every entry after groupCount groups is skipped.
                if (!(entry is MenuItem) || index >= groupCount) {
                    continue;
                }
                MenuItem group = (MenuItem)entry;
                if (group.Items.Count > 0) {
                    // The group header comes from its first child's ReadLabel. That Tag is cast
                    // with no check, so a non-empty group must start with a script item.
                    MenuItem first = (MenuItem)group.Items[0];
                    group.Header = ((ScriptDocument2)first.Tag).ReadLabel();
                    foreach (MenuItem child in group.Items) {
                        if (child.Tag is ScriptDocument2) {
                            child.Header = ((ScriptDocument2)child.Tag).ReadDescription();
                        }
                    }
                }
                index++;
            }

            // Each entry is cast to MenuItem, and only items tagged with a script get a new
            // header.
            foreach (MenuItem item in this.dynamicMenu.Items) {
                if (item.Tag is ScriptDocument2) {
                    item.Header = ((ScriptDocument2)item.Tag).ReadDescription();
                }
            }

            foreach (MenuItem item in this.groupMenu.Items) {
                if (item.Tag is ScriptDocument2) {
                    item.Header = ((ScriptDocument2)item.Tag).ReadDescription();
                }
            }
        }

        private void OnCloseTabClick(object sender, RoutedEventArgs e) {
            ScriptDocument2 script = (ScriptDocument2)((MenuItem)sender).Tag;
            // Resets cadScript when its count no longer matches the status bar's count, before the
            // script's properties are edited.
            if (this.statusBar.GetCount() != this.cadScript.count) {
                this.cadScript.Reset();
            }
            script.EditProperties();
        }

        private void OnRunScriptClick(object sender, RoutedEventArgs e) {
            ScriptDocument2 script = (ScriptDocument2)((MenuItem)sender).Tag;
            script.RunCommand();
        }

        private void OnScriptMenuClick(object sender, RoutedEventArgs e) {
            this.OpenScriptTab((ScriptDocument2)((MenuItem)sender).Tag);
        }

        /// <summary>
        /// isDirty stays true while the script loads and is cleared afterwards. A null script
        /// leaves the editor and tab unchanged.
        /// </summary>
        private void OpenScriptTab(ScriptDocument2 script) {
            this.isDirty = true;
            if (script != null) {
                this.compileOutput.FilePath = script.Path;
                // MarkContentDirty is detached while Text is replaced, so loading a script is not
                // taken as a user edit.
                this.codeEditor.TextChanged -= this.MarkContentDirty;
                this.codeEditor.Text = script.ModuleName;
                this.codeEditor.TextChanged += this.MarkContentDirty;
                // The editor's Tag holds the open script for later handlers.
                this.codeEditor.Tag = script;
                // The extension, read through ReadSource, is compared with a fixed string. The
                // result picks one of two highlighting definitions and one of two title formats.
                if (VertexBufferManager2.ReadSource(PathHelper2.GetExtension(script.Path), 683, 757) == StringDecoder.Decrypt(957506371)) {
                    this.codeEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(StringDecoder.ResolveString(1017064954));
                    this.documentContent.Title = SplineShape.SelectString(this.localizer.Translate(StringDecoder.Decrypt(957506370)), StringDecoder.Decrypt(957506147), script.Name, 316, 327);
                } else {
                    this.codeEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(StringDecoder.DecryptString(1890623979));
                    this.documentContent.Title = this.localizer.Translate(StringDecoder.DecodeString4(1467999092)) + StringDecoder.DecodeString4(1467999091) + script.Name;
                }
                this.codeEditor.ShowLineNumbers = true;
                this.documentContent.Show(this.dockingManager);
                this.documentContent.Activate();
            }
            this.isDirty = false;
        }

        /// <summary>
        /// Does the same extension check as OpenScriptTab but uses compileOutput.FilePath and its
        /// file name, and leaves the editor text alone.
        /// </summary>
        private void RefreshEditorText(object sender, EventArgs e) {
            string filePath = this.compileOutput.FilePath;
            if (VertexBufferManager2.ReadSource(PathHelper2.GetExtension(filePath), 29, 67) == StringDecoder.DecodeString4(1467999059)) {
                this.codeEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(StringDecoder.DecryptString(1890623976));
                this.documentContent.Title = SplineShape.SelectString(this.localizer.Translate(StringDecoder.DecodeString4(1467999058)), StringDecoder.DecodeString4(1467999091), PathHelper2.GetFileName(filePath), 163, 216);
                return;
            }
            this.codeEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(StringDecoder.DecryptString(1890623979));
            this.documentContent.Title = this.localizer.Translate(StringDecoder.DecodeString4(1467999092)) + StringDecoder.DecodeString4(1467999091) + PathHelper2.GetFileName(filePath);
        }

        /// <summary>
        /// Asks for a script name. It stops if the dialog is cancelled or the registry already has
        /// a script under that name.
        /// </summary>
        private void OnNewScriptClick(object sender, RoutedEventArgs e) {
            InputDialog dialog = new InputDialog();
            dialog.Title = this.favoritesMenu.Header.ToString();
            dialog.CaptionLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506267)) + StringDecoder.Decrypt(957506222);
            if (dialog.ShowDialog() != true) {
                return;
            }

            string name = dialog.ValueBox.Text;
            ScriptDocument2 script = this.commandRegistry.FindScriptByPath(name);
            if (script != null) {
                return;
            }

            // The new file's content is built by SelectString from the name and the text of a file
            // under the watch path.
            string content = SplineShape.SelectString(VertexBufferManager2.ReadSource(this.commandRegistry.GetWatchPath() + StringDecoder.DecodeString5(1434660624), 275, 332), StringDecoder.DecodeString4(1467999057), name, 312, 324);
            File.WriteAllText(this.commandRegistry.GetWatchPath() + StringDecoder.DecryptString(1890623645) + name + StringDecoder.Decrypt(957506493), content);
            // Checks the registry every 250 ms, using the name plus a suffix. The handler does not
            // return until the script is found.
            while (script == null) {
                ThreadHelper.Sleep(250);
                script = this.commandRegistry.FindScriptByPath(name + StringDecoder.DecodeString2(1906432974));
            }
            this.NotifyScriptCreated(script);
            this.OpenScriptTab(script);
        }

        private void NotifyScriptCreated(ScriptDocument2 script) {
            // Builds a Created event from the script's directory and name, so
            // OnWatchedFolderChanged handles the script as if the folder watcher had reported it.
            this.OnWatchedFolderChanged(this, new FileSystemEventArgs(WatcherChangeTypes.Created, PathHelper2.GetDirectoryPart(script.Path, StringDecoder.DecodeString4(1467998783)), script.Name));
        }

        private void OnOpenFolderClick(object sender, RoutedEventArgs e) {
            Process.Start(this.commandRegistry.GetWatchPath());
        }

        /// <summary>
        /// Asks for a clustering tolerance, preset to the stored setting or 0.0001. On OK the value
        /// passes through Absolute and is saved. It then clusters the current selection, or the
        /// whole model if nothing is selected.
        /// </summary>
        private void OnRunClick(object sender, RoutedEventArgs e) {
            InputDialog dialog = new InputDialog();
            dialog.Title = this.aboutMenuItem2.Header.ToString();
            dialog.SetCaption(Localizer.Creator.Translate(StringDecoder.DecodeString(540081818)));
            double tolerance = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString(540081817), 0.0001);
            // BeginDialog and EndDialog wrap the dialog on both the OK and the cancel path.
            AppInfo.BeginDialog(false);
            dialog.SetValue(tolerance.ToString());
            if (dialog.ShowDialog() == true) {
                tolerance = DrillToolpath2.Absolute(ValueConverter2.ParseDouble(dialog.GetValue(), tolerance), 17, 12);
                SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString(540081817), tolerance);
                if (this.documentModel.GetSelection().Count > 0) {
                    this.documentModel.ClusterByThreshold(this.documentModel.GetSelection(), tolerance, false);
                } else {
                    this.documentModel.ComputeClusters(tolerance);
                }
            }
            AppInfo.EndDialog(false);
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e) {
            // Groups only the current selection by kind.
            this.documentModel.GroupByKind(this.documentModel.GetSelection());
        }

        /// <summary>
        /// These panel handlers report to layerPanel and then force a full redraw.
        /// </summary>
        private void OnSelectToolClick(object sender, RoutedEventArgs e) {
            this.layerPanel.ReportSelectionFault();
            this.layerPanel.Redraw(true);
        }

        private void OnRedoClick(object sender, RoutedEventArgs e) {
            this.layerPanel.ReportStateFault();
            this.layerPanel.Redraw(true);
        }

        private void OnArrangeClick(object sender, RoutedEventArgs e) {
            // Adds the default panels and then forces a full redraw.
            this.documentModel.AddDefaultPanels(false);
            this.layerPanel.Redraw(true);
        }

        private void OnSaveAllClick(object sender, RoutedEventArgs e) {
            // Updates the model and then forces a full redraw.
            this.documentModel.UpdateModel(false);
            this.layerPanel.Redraw(true);
        }

        private void OnAboutClick(object sender, RoutedEventArgs e) {
        }
    }
}
