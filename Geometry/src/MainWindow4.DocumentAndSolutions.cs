/*
 * Loads drawings and solutions into the main window, and builds and tracks the solution menus.
 * OpenDocument loads a path through the drawing or the change tracker, then resets undo, the
 * title, the trees, the script editor, the layout and the unit mode. ApplyFileName records a new
 * project path in the same tracker and in the recent files. LoadSyntaxDefinitions registers each
 * .xml definition in the definitions folder with the AvalonEdit highlighting manager.
 * BuildHighlightMenu sorts the exporter's entries into five group menus; the menu handlers and
 * GetSelectedDefinition share the "Solution" setting and the Tag of addNodeMenuItem.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using TORVITRO;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace Geometry
{
    public partial class MainWindow4 : Window
    {
        #region functions

        /// <summary>
        /// Opens a drawing or, for a ".ggsln" path, a solution. The undo manager stays disabled and
        /// isLoading stays true until the load finishes. When the load fails only the layout
        /// dialog is shown, but the pane, draft and layout updates after the branch still run.
        /// </summary>
        private void OpenDocument(string text)
        {
            undoManager.SetEnabled(false);
            isLoading = true;
            ShowScriptTarget(null, false);
            commandRouter.ResetView();
            bool opened = true;
            // The extension is lower-cased, so ".GGSLN" also takes the solution route. That branch
            // never changes opened, so the success branch below always runs after a solution load.
            if (string.Equals(Path.GetExtension(text).ToLower(), ".ggsln"))
            {
                drawing.LoadSolution(text);
            }
            else
            {
                // Only a drawing load can report failure, through the bool that changeTracker.Load
                // returns for this path and pageIndex.
                opened = changeTracker.Load(text, pageIndex);
            }

            if (opened)
            {
                UpdateTitle(Path.GetFileName(changeTracker.GetProjectPath()));

                if (documentPanel != null)
                {
                    documentPanel.RefreshView();
                    documentPanel.SetPlaying(false);
                }

                // The loaded document starts unmodified, and undo is switched back on here, inside
                // the success branch only.
                changeTracker.SetModified(false);
                undoManager.SetEnabled(true);
                ResetView2();
                documentPane.Activate();

                // isLoading is cleared before the script text is placed into the editor.
                isLoading = false;
                // The script goes into the editor only while the output panel is visible and the
                // tracker's script file exists; otherwise the editor keeps its previous text.
                if (outputPanel.Visibility == Visibility.Visible && File.Exists(changeTracker.GetScriptPath()))
                {
                    consoleView.SetSource(changeTracker.GetScriptPath());
                    // The script is read with AppPaths.GetEncoding, the same encoding the layout
                    // read below uses for this file.
                    codeEditor.Text = File.ReadAllText(changeTracker.GetScriptPath(), AppPaths.GetEncoding());
                    isDrawingLocked = false;
                    outputPanel.Title = Path.GetFileName(changeTracker.GetScriptPath());
                    codeEditor.ShowLineNumbers = true;
                }

                treeHost.Tree.Refresh();
                errorPanel.Tree.Refresh();

                // Only top-level items of the two refreshed trees are collapsed; nested items keep
                // their expanded state.
                foreach (TreeViewItem v in errorPanel.Tree.Items)
                {
                    v.IsExpanded = false;
                }

                foreach (TreeViewItem v in treeHost.Tree.Items)
                {
                    v.IsExpanded = false;
                }

                UpdateRecentFiles(changeTracker.GetProjectPath());
            }
            else
            {
                ShowLayoutDialog(false, false);
            }

            // This and every step after it runs on success and on failure.
            drawing.Update(true);
            ShowScriptTarget(null, false);
            cadScriptInterface.Draft = changeTracker.GetDraft();
            // A drawing is bound only when none is active, so an existing binding is kept.
            if (activeDocument == null)
            {
                BindActiveDrawing();
            }

            UpdateEditorState();
            if (File.Exists(changeTracker.GetScriptPath()))
            {
                // Unlike the editor load, the layout is read from the script file whenever that
                // file exists, whether or not the output panel is visible.
                LayoutExtensions.LoadLayout(File.ReadAllText(changeTracker.GetScriptPath(), AppPaths.GetEncoding()));
            }

            ResetState();
            // Metric mode is on only for Millimeter; any other unit turns it off.
            LayoutExtensions.SetMetric(changeTracker.GetUnit() == GraphicsUnit.Millimeter);
        }

        /// <summary>
        /// Marks the command router initialized and unlocked, and deactivates the model viewport
        /// only when one exists.
        /// </summary>
        private void UpdateEditorState()
        {
            commandRouter.IsInitialized = true;
            commandRouter.SetLocked(false);

            if (modelViewport != null)
            {
                modelViewport.IsInitialized = true;
                modelViewport.IsActive(false);
            }
        }

        /// <summary>
        /// Does nothing unless the licence state is active. On success it stores the new path,
        /// clears the modified flag and adds the path to the recent files.
        /// </summary>
        private void ApplyFileName(string outputFile)
        {
            if (DocumentController.IsActive())
            {
                changeTracker.SetPath(outputFile);
                changeTracker.SetModified(false);
                undoManager.SetEnabled(true);
                UpdateTitle(Path.GetFileName(changeTracker.GetProjectPath()));

                // When the title still starts with "PririTra", it is replaced by the application
                // title minus its last character.
                if (Title.StartsWith("PririTra"))
                {
                    Title = applicationTitle.Substring(0, applicationTitle.Length - 1);
                }

                UpdateRecentFiles(changeTracker.GetProjectPath());
            }
        }

        private void LoadSyntaxDefinitions()
        {
            // The folder name is appended with no separator, so the base directory must end in one
            // for the folder to sit inside it.
            string directoryPath = string.Concat(AppPaths.GetBaseDirectory(), "Definitions/avalonedit");
            // The folder is created when missing, so GetFiles below has a directory to list; an
            // empty folder registers nothing.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            var files = new DirectoryInfo(directoryPath).GetFiles("*.xml");
            foreach (var file in files)
            {
                var fs = new FileStream(file.FullName, FileMode.Open);
                var reader = new XmlTextReader(fs);
                // With no resolver, external DTDs and entities referenced by a definition file are
                // not fetched.
                reader.XmlResolver = null;

                var syntax = HighlightingLoader.LoadXshd(reader);
                // The XSHD model is fully parsed at this point, so the reader and stream can be
                // closed before the highlighting is built from it.
                reader.Close();
                fs.Close();

                var highlighting = HighlightingLoader.Load(syntax, HighlightingManager.Instance);

                // The definition's extensions are copied into an array to match the
                // RegisterHighlighting signature.
                string[] extensions = new string[syntax.Extensions.Count];
                for (int i = 0; i < extensions.Length; i++)
                {
                    extensions[i] = syntax.Extensions[i];
                }
                HighlightingManager.Instance.RegisterHighlighting(syntax.Name, extensions, highlighting);
            }
        }

        private void OnHelpClick2(object sender, RoutedEventArgs e)
        {
            Process.Start(exporter.GetHelpUrl());
        }

        void BuildHighlightMenu()
        {
            // All five group menus are cleared first, so a rebuild does not add the same entries
            // twice.
            plotAreaMenuItem.Items.Clear();
            PrintSetup.Items.Clear();
            editGroupMenuItem.Items.Clear();
            UriOpener.Items.Clear();
            lightThemeMenuItem.Items.Clear();

            foreach (var item in exporter)
            {
                var menuItem = new MenuItem();
                // WPF accepts only a valid identifier as an element Name, so item.Name() must
                // produce one.
                menuItem.Name = "item" + item.Name();
                menuItem.Header = item.Title();
                menuItem.Tag = item;
                menuItem.Click += OnHighlightMenuItemClick;

                var path = item.Header();
                // An entry whose Header is null, or matches none of the five group names, gets a
                // menu item that is never added to any menu.
                if (path == null)
                {
                    continue;
                }

                if (string.Equals(path, "Group1"))
                {
                    plotAreaMenuItem.Items.Add(menuItem);
                    continue;
                }

                if (string.Equals(path, "Group2"))
                {
                    PrintSetup.Items.Add(menuItem);
                    continue;
                }

                if (string.Equals(path, "Group3"))
                {
                    editGroupMenuItem.Items.Add(menuItem);
                    continue;
                }

                if (string.Equals(path, "Group4"))
                {
                    UriOpener.Items.Add(menuItem);
                    continue;
                }

                if (string.Equals(path, "Group5"))
                {
                    lightThemeMenuItem.Items.Add(menuItem);
                }
            }

            // A group with no entries is collapsed instead of showing as an empty submenu.
            plotAreaMenuItem.Visibility = plotAreaMenuItem.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            PrintSetup.Visibility = PrintSetup.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            editGroupMenuItem.Visibility = editGroupMenuItem.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            UriOpener.Visibility = UriOpener.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            lightThemeMenuItem.Visibility = lightThemeMenuItem.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            UpdateMenuVisibility();
        }

        void OnHighlightMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The Tag holds the ScriptHost set in BuildHighlightMenu; its Name becomes the stored
            // "Solution" value.
            string text = ((ScriptHost)((MenuItem)sender).Tag).Name();
            appController.SetValue("Solution", text);

            UpdateMenuVisibility();
        }

        void UpdateMenuVisibility()
        {
            var lists = new List<MenuItem>();
            lists.Add(plotAreaMenuItem);
            lists.Add(PrintSetup);
            lists.Add(editGroupMenuItem);
            lists.Add(UriOpener);
            lists.Add(lightThemeMenuItem);

            foreach (MenuItem menuItem in lists)
            {
                foreach (MenuItem menuItem2 in menuItem.Items)
                {
                    // The header is taken from Title() again on each pass, so a changed title
                    // shows after the next call.
                    menuItem2.Header = (menuItem2.Tag as ScriptHost).Title();
                    // An item is checked when its Name equals the stored "Solution" value,
                    // compared ordinally and case-sensitively.
                    menuItem2.IsChecked = string.Equals((menuItem2.Tag as ScriptHost).Name(), appController.GetValue("Solution"));

                    if (!menuItem2.IsChecked)
                    {
                        continue;
                    }

                    // When several items match, the last one in group order sets addNodeMenuItem.
                    // When none match, addNodeMenuItem keeps its earlier header and tag. For an
                    // item titled A in a group headed B, the header becomes the translated "Recent
                    // Solutions", then ": A (B)".
                    addNodeMenuItem.Header = string.Concat(new object[] { documentManager.Translate("Recent Solutions"), ": ", menuItem2.Header, " (", menuItem.Header, ")" });
                    addNodeMenuItem.Tag = menuItem2.Tag;
                }
            }
        }

        void OnEditSettingsClick(object sender, RoutedEventArgs e)
        {
            // The entry is looked up under the "Solution" key OnHighlightMenuItemClick stores. When
            // no entry is found, no dialog opens.
            var item = exporter[appController.GetString("Solution")];
            if (item != null)
            {
                var config = new OverlayWindow();
                config.LoadSource(item);
                // The settings window opens with a fixed page height of 150 and with labels
                // hidden, as a modal dialog.
                config.PageView.Height = 150d;
                config.SetShowLabels(false);
                config.ShowDialog();
            }
        }

        private ScriptHost GetSelectedDefinition()
        {
            // Returns the ScriptHost that UpdateMenuVisibility last stored for the checked entry,
            // or null if none has been stored.
            return addNodeMenuItem.Tag as ScriptHost;
        }
        #endregion
    }
}
