/*
 * Drives two text editors and a generator run in the main window. Both editors work the same way:
 * a show handler loads text into the editor with its TextChanged handler detached and a suppress
 * flag set (isDirty for codeEditor, isInteractive for secondaryEditor). Edits then set a dirty
 * flag (isBusy2 or isCompiling). A later start handler schedules a one-shot 100 ms DispatcherTimer
 * whose tick asks whether to write the text back to disk and clears the flag. LoadDocumentFromFile
 * runs a GCodeGenerator while pumping UI events, then loads its output file. RefreshMenuItems
 * rebuilds the menus from commandRegistry after removing entries with duplicate names.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using AvalonDock;
namespace Geometry {
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// isDirty stays true for the whole load, so any StartAutoSaveTimer call raised while the
        /// document is shown or activated returns early and schedules no save prompt.
        /// </summary>
        private void ShowActiveDocument(object sender, System.Windows.RoutedEventArgs e) {
            ScriptPage page;
            isDirty = true;
            page = this.GetCurrentCommand();
            if (page != null) {
                compileOutput.SetSource(page.Source());
                // The handler is detached so this assignment does not set isBusy2; otherwise the
                // text just loaded would count as an unsaved edit.
                codeEditor.TextChanged -= new System.EventHandler(this.MarkContentDirty);
                codeEditor.Text = page.FilePath();
                codeEditor.TextChanged += new System.EventHandler(this.MarkContentDirty);
                // The page object is kept in Tag; OnAutoSaveTimerTick reads it back with type
                // tests to choose which prompt to show and which path to write.
                codeEditor.Tag = page;
                codeEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition("text/x-c++");
                codeEditor.ShowLineNumbers = true;
                documentContent.Show(dockingManager);
                documentContent.Title = localizer.GetString("MainWindow.document_title") + " - " + page.GetFileExtension();
                documentContent.Activate();
            }
            isDirty = false;
        }
        private void MarkContentDirty(object sender, System.EventArgs e) {
            isBusy2 = true;
        }
        /// <summary>
        /// Each call makes a new timer that stops itself on its first tick, so the prompt runs
        /// about 100 ms later, after the current event has finished. If two calls come within that
        /// window, two ticks run, but the second finds isBusy2 already cleared by the first and
        /// skips the prompt.
        /// </summary>
        private void StartAutoSaveTimer(object sender, DependencyPropertyChangedEventArgs e) {
            System.Windows.Threading.DispatcherTimer timer;
            if (isDirty) {
                return;
            }
            this.RefreshMenuCheckStates(sender, null);
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Tick += new System.EventHandler(this.OnAutoSaveTimerTick);
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Start();
        }
        private void OnAutoSaveTimerTick(object sender, System.EventArgs e) {
            ScriptPage page;
            ScriptDocument2 script;
            IEditable2 editable;
            string message;
            ((System.Windows.Threading.DispatcherTimer)sender).Stop();
            if (isBusy2) {
                if (codeEditor.Tag is ScriptPage) {
                    page = (ScriptPage)codeEditor.Tag;
                    // The localized text is searched for the literal placeholder string, and each
                    // match is replaced with the page's file extension.
                    message = localizer.GetString("PhotoEditor.yes_no").Replace("PhotoEditor.save_image_text", page.GetFileExtension());
                    if (MessageBox.Show(this, message, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                        // The write happens only when the tagged object also implements
                        // IEditable2. Only after a write are the command runner reloaded and the
                        // menu tree rebuilt.
                        if (codeEditor.Tag is IEditable2) {
                            editable = (IEditable2)codeEditor.Tag;
                            System.IO.File.WriteAllText(editable.Source(), codeEditor.Text);
                            commandRunner.Reload();
                            BuildMenuTree();
                        }
                    }
                }
                // This check does not depend on the ScriptPage branch, so an object of both types
                // gets both prompts. Here the prompt appears only when the editor text differs
                // from get_ModuleName().
                if (codeEditor.Tag is ScriptDocument2) {
                    script = (ScriptDocument2)codeEditor.Tag;
                    if (script.get_ModuleName() != codeEditor.Text) {
                        string text = localizer.GetString("MainWindow.save_script_text")
                                         .Replace("-", script.get_Name());
                        if (MessageBox.Show(this, text, script.get_Name(), MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                            MessageBoxResult.Yes) {
                            if (codeEditor.Tag is IEditable2) {
                                editable = (IEditable2)codeEditor.Tag;
                                System.IO.File.WriteAllText(editable.Source(), codeEditor.Text);
                            }
                        }
                    }
                }
                // The flag is cleared whether the user answered Yes or No, so a declined change is
                // not asked about again until the next edit.
                isBusy2 = false;
            }
            documentContent2.Activate();
        }
        /// <summary>
        /// If the previous generator is still running, a message is logged and no new run starts.
        /// Otherwise TemplateHelper is disabled, the generator runs to completion, and the output
        /// file is loaded into the views.
        /// </summary>
        private void LoadDocumentFromFile(object sender, System.Windows.RoutedEventArgs e) {
            ScriptPage page;
            string status;
            object[] messageArgs;
            if (this.dockHost != null) {
                if (this.dockHost.IsRunning()) {
                    messageArgs = new object[1];
                    messageArgs[0] = localizer.GetString("PhotoEditor.save_image_text_first");
                    Logger2.Write(messageArgs);
                    return;
                }
            }
            page = this.GetCurrentCommand();
            if (page == null) return;
            this.statusBar.ShowProgress(page.GetFileExtension());
            TemplateHelper.IsEnabled = false;
            ThreadHelper.Wait(1000);
            try {
                this.dockHost = new GCodeGenerator(this.dialogService, page, this.debugSession);
                this.dockHost.SetCancelToken(this.exportOptions);
                // Skip-output is turned on only when the page identifier equals this exact string.
                this.dockHost.WriteSkipOutput(page.Identifier() == "PhotoEditor.save_image_text");
                this.dockHost.Start();
                status = this.dockHost.ReadUnitLabel();
                this.statusBar.ShowProgress(status);
                // The loop keeps the UI responsive through DoEvents until the generator stops. It
                // redraws the status bar only when the unit label changes, so an unchanged label
                // causes no repeated ShowProgress calls.
                while (this.dockHost.IsRunning()) {
                    ThreadHelper.DoEvents();
                    if (status != this.dockHost.ReadUnitLabel()) {
                        status = this.dockHost.ReadUnitLabel();
                        this.statusBar.ShowProgress(status);
                    }
                }
                this.statusBar.HideProgress();
                // The output is shown in the secondary editor only while TemplateHelper is
                // visible. Assigning Text here leaves any TextChanged handler attached, so
                // isCompiling is cleared afterwards to keep OnEditorSaveTimerTick from offering to
                // save text that just came from disk.
                if (this.TemplateHelper.Visibility == Visibility.Visible) {
                    if (File.Exists(this.dialogService.GetOutputPath())) {
                        this.lintOutput.SetSource(this.dialogService.GetOutputPath());
                        secondaryEditor.Text = File.ReadAllText(this.dialogService.GetOutputPath(), AppInfo.GetEncoding());
                        this.isCompiling = false;
                        TemplateHelper.Title = PathHelper2.GetFileName(this.dialogService.GetOutputPath());
                        secondaryEditor.ShowLineNumbers = true;
                    }
                }
            } finally {
                // This block runs even if the generator throws. It re-enables TemplateHelper,
                // loads any output file into measurementView and hides the progress display.
                TemplateHelper.IsEnabled = true;
                if (File.Exists(this.dialogService.GetOutputPath())) {
                    measurementView.LoadText(File.ReadAllText(this.dialogService.GetOutputPath(), AppInfo.GetEncoding()));
                }
                this.statusBar.HideProgress();
            }
        }
        private void OnRefreshClicked(object sender, System.Windows.RoutedEventArgs e) {
            this.RebuildToolpaths();
        }
        private void OpenHelpLink(object sender, System.Windows.RoutedEventArgs e) {
            if (Directory.Exists(this.dialogService.GetHelpPath()) == false) {
                System.Diagnostics.Process.Start(this.activeScript.Format("PhotoEditor.instruction_path", (object)(AppInfo.GetBaseDirectory() + "\\Help\\untitled.htm")));
                return;
            }
            System.Diagnostics.Process.Start(this.dialogService.GetHelpPath());
        }
        /// <summary>
        /// Does for secondaryEditor what ShowActiveDocument does for codeEditor. isInteractive
        /// suppresses StartEditorSaveTimer while the file is loaded and the pane is shown.
        /// </summary>
        private void OpenSourceDocument(object sender, System.Windows.RoutedEventArgs e) {
            string path;
            if (this.dialogService == null) {
                return;
            }
            path = this.dialogService.GetOutputPath();
            isInteractive = true;
            if (File.Exists(path)) {
                lintOutput.SetSource(path);
                secondaryEditor.TextChanged -= new System.EventHandler(this.MarkEditorDirty);
                secondaryEditor.Text = File.ReadAllText(path, AppInfo.GetEncoding());
                secondaryEditor.TextChanged += new System.EventHandler(this.MarkEditorDirty);
                // The path string in Tag is the file that OnEditorSaveTimerTick writes back to.
                secondaryEditor.Tag = path;
                secondaryEditor.ShowLineNumbers = true;
                TemplateHelper.Show(dockingManager);
                TemplateHelper.Title = PathHelper2.GetFileName(path);
                TemplateHelper.Activate();
            }
            isInteractive = false;
        }
        private void MarkEditorDirty(object sender, System.EventArgs e) {
            isCompiling = true;
        }
        /// <summary>
        /// This is the same one-shot, 100 ms deferral as StartAutoSaveTimer, here gated by
        /// isInteractive and firing OnEditorSaveTimerTick.
        /// </summary>
        private void StartEditorSaveTimer(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Threading.DispatcherTimer timer;
            if (isInteractive) {
                return;
            }
            this.RefreshMenuCheckStates(sender, null);
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Tick += new System.EventHandler(this.OnEditorSaveTimerTick);
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Start();
        }
        private void OnEditorSaveTimerTick(object sender, System.EventArgs e) {
            string path;
            ((System.Windows.Threading.DispatcherTimer)sender).Stop();
            if (isCompiling) {
                // The cast requires Tag to hold a string, which OpenSourceDocument sets.
                path = (string)secondaryEditor.Tag;
                if (MessageBox.Show(localizer.GetString("PhotoEditor.yes_no").Replace("PhotoEditor.save_text_text", path), Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                    System.IO.File.WriteAllText(path, secondaryEditor.Text);
                }
                isCompiling = false;
            }
            documentContent2.Activate();
        }
        /// <summary>
        /// This handler and the three below only reset a dirty flag: isCompiling for the secondary
        /// editor, isBusy2 for the code editor. Once reset, a pending timer tick skips its prompt.
        /// </summary>
        private void ClearEditorDirtyFlag(object sender, System.EventArgs e) {
            isCompiling = false;
        }
        private void ClearContentDirtyFlag(object sender, System.EventArgs e) {
            isBusy2 = false;
        }
        private void MarkEditorSaved(object sender, System.EventArgs e) {
            isCompiling = false;
        }
        private void MarkContentSaved(object sender, System.EventArgs e) {
            isBusy2 = false;
        }
        private void OpenOptionsDialog(object sender, System.Windows.RoutedEventArgs e) {
            PropertyEditorWindow2 dialog;
            // ShowDialog blocks until the dialog closes, so the router refresh sees any changes
            // made in it.
            dialog = new PropertyEditorWindow2(this.measurementView);
            dialog.ShowDialog();
            if (this.documentRouter != null) {
                this.documentRouter.Refresh();
            }
        }
        private void OpenRecentFile(object sender, System.Windows.RoutedEventArgs e) {
            // The output file is loaded only if it exists; the dock layout is rebuilt either way.
            if (File.Exists(this.dialogService.GetOutputPath())) {
                this.measurementView.LoadText(File.ReadAllText(this.dialogService.GetOutputPath(), AppInfo.GetEncoding()));
            }
            this.BuildDockLayout(true);
        }
        private void ReloadCurrentFile(object sender, System.EventArgs e) {
            // The text goes through measurementView and back. OpenSourceDocument then rereads the
            // output file, so if that file exists, the editor ends up with the file's contents.
            this.measurementView.LoadText(this.secondaryEditor.Text);
            secondaryEditor.Text = this.measurementView.GetText();
            this.OpenSourceDocument(null, null);
        }
        private void RefreshMenuItems() {
            int first;
            int second;
            // Leading MenuItem entries are removed one at a time until the first entry of another
            // kind, such as a separator, reaches the top.
            while (this.scriptsMenu.Items[0] is MenuItem) {
                this.scriptsMenu.Items.RemoveAt(0);
            }
            this.dynamicMenu.Items.Clear();
            this.groupMenu.Items.Clear();
            first = 0;
            // After each removal, first is set to -1, so the break and increment restart the whole
            // scan at 0. Because the inner scan starts at 0, the earliest entry of each name is
            // kept. Example: names A, B, A. When first is 0, second 2 matches, index 2 is removed
            // and the list becomes A, B. A full rescan then finds no match.
            while (first < this.commandRegistry.Count) {
                second = 0;
                while (second < this.commandRegistry.Count) {
                    if (first != second && this.commandRegistry[first].get_Name() == this.commandRegistry[second].get_Name()) {
                        this.commandRegistry.RemoveAt(second);
                        first = -1;
                        break;
                    }
                    second++;
                }
                first++;
            }
            // NotifyScriptCreated runs once for each entry that survived deduplication.
            foreach (ScriptDocument2 script in this.commandRegistry) {
                this.NotifyScriptCreated(script);
            }
            return;
        }
        /// <summary>
        /// The body is empty, so file-system events routed here have no effect.
        /// </summary>
        private void OnFileSystemChanged(object sender, System.IO.FileSystemEventArgs e) {
        }
        /// <summary>
        /// Returns the index of the first Separator, for example 2 for Item, Item, Separator. It
        /// also returns 0 when there is no separator, so 0 can mean either case.
        /// </summary>
        private int CountMenuItemsBeforeSeparator(System.Windows.Controls.MenuItem menu) {
            int index;
            index = 0;
            while (index < menu.Items.Count) {
                if (menu.Items[index] is Separator) {
                    return index;
                }
                index++;
            }
            return 0;
        }
    }
}
