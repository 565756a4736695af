/*
 * Runs the main window's file and window menus. It shows or hides docked panels through checkable
 * entries, starts a new drawing or closes the current one, opens files, and saves whichever
 * document is active. New and Close both go through ShowSettingsDialog. That method offers to save
 * a modified drawing, then reapplies the stored host settings while the host is suspended. It then
 * resets identifiers, the task, compile profiles, the page and the panels, and may load a
 * template. Opening either hands the file to OpenFile or loads its text into the script editor,
 * whose path the save handler later reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using AvalonDock;
using Microsoft.Win32;

namespace Geometry
{
    public partial class MainWindow2 : Window
    {
        /// <summary>
        /// Fills the window menu with one checkable entry per dockable panel.
        /// </summary>
        private void BuildWindowMenu()
        {
            // Each entry keeps its content object in Tag, so the click handler and
            // UpdateMenuChecks find the panel by reference rather than by title.
            foreach (DockableContent content in dockingManager.DockableContents)
            {
                MenuItem item = new MenuItem();
                item.Header = content.Title;
                // Any state other than Hidden counts as shown, so docked, floating and auto-hidden
                // panels all start checked.
                item.IsChecked = content.State != DockableContentState.Hidden;
                item.Tag = content;
                item.Click += OnContentMenuItemClick;
                alignTopMenuItem.Items.Add(item);
            }
        }

        private void OnContentMenuItemClick(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            DockableContent content = (DockableContent)item.Tag;

            if (content.State == DockableContentState.Hidden)
                content.Show(dockingManager);
            else
                content.Hide();

            // The check is read back from the content's state after Show or Hide rather than
            // simply flipped, so the menu matches the state the docking manager actually ended in.
            item.IsChecked = content.State != DockableContentState.Hidden;
        }

        private void UpdateMenuChecks(object sender, RoutedEventArgs e)
        {
            // Every item is cast to MenuItem, and only an item whose Tag is the same object as the
            // sender is updated, so a sender without an entry changes nothing.
            foreach (MenuItem item in alignTopMenuItem.Items)
            {
                if (item.Tag != sender)
                    continue;

                if (sender is DockableContent)
                    item.IsChecked = ((DockableContent)sender).State != DockableContentState.Hidden;
                else if (sender is DocumentContent)
                    item.IsChecked = ((DocumentContent)sender).Visibility != Visibility.Visible;
            }
        }

        private void OnAboutClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnNewDrawingClick(object sender, RoutedEventArgs e)
        {
            // A draft reset is requested only when the validation returns false.
            ShowSettingsDialog(true, !CodeChecker.Instance.ValidateRuleNineteen());
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // Close resets the drawing with a draft reset and no template prompt, and the
            // breakpoint list is cleared only after that reset.
            ShowSettingsDialog(false, true);
            breakpointList.Clear();
        }

        /// <summary>
        /// Resets the drawing to its default settings and optionally lets the user pick a template.
        /// </summary>
        private void ShowSettingsDialog(bool showTemplates, bool resetDraft = false)
        {
            // The pending operation is cancelled and the theme manager is disabled before any
            // reset, and the theme manager is re-enabled only after the page has been set up.
            OnCancelRequested();
            colorThemeManager.SetEnabled(false);

            if (dockHost.IsModified())
            {
                // The prompt is the translated question with a placeholder replaced by the
                // capitalised document name.
                string question = localizer.Translate(StringDecoder.DecodeString(1390533383))
                    .Replace(StringDecoder.DecodeString(1390533301), StringExtensions2.Capitalize(dockHost.GetDocumentName()));

                // Answering No discards the changes, and the reset goes on either way, because the
                // prompt offers no cancel.
                if (MessageBox.Show(question, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The drawing is activated first, as the save handler saves the active document.
                    documentPanel.Activate();
                    SaveActiveDocument(newMenuItem, new RoutedEventArgs());
                }
            }

            // resetDraft picks which state refresh runs, and its negation becomes the host's draft
            // mode below.
            if (resetDraft)
                RefreshDraftState();
            else
                RefreshDrawingState();

            // The host is suspended before the unit, grid, font, library path and draft mode are
            // applied one after another. It is resumed once they are all applied.
            dockHost.SetSuspended(true);
            // Each setting falls back to a default when nothing is stored: unit 1, grid size 0, a
            // fixed font name, and a library path under the application folder.
            dockHost.SetUnit((TORVITRO.GraphicsUnit)settingsStore.GetIntOrDefault(StringDecoder.DecodeString4(978986690), 1));
            dockHost.SetGridSize(PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeText(1401823025), 0d));
            dockHost.SetFontName(PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeString2(417595881), StringDecoder.DecodeText(1401822842)));
            dockHost.SetLibraryPath(PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecryptString3(871140075), AppPaths.GetApplicationFolder() + StringDecoder.DecryptString3(871140074)));
            dockHost.SetDraftMode(!resetDraft);
            dockHost.SetSuspended(false);
            CadObject.ResetIdentifiers();
            dockHost.SetDocumentName(StringDecoder.DecodeString(1390533207));
            dockHost.SetIsNew(true);

            UpdateWindowTitle(StringDecoder.DecodeString2(417595552));
            activeTask.AddItem();
            // This assumes AddItem leaves at least one part, since Parts[0] becomes the active
            // child.
            activeTask.ActiveChild = activeTask.Parts[0];
            compileService.Clear();
            // GetProfiles must return at least one profile, because the first one is selected
            // after Clear.
            compileService.Select(compileService.GetProfiles()[0]);
            activeTask.History.GetPage().SetOrigin(new Point3D(0d, 0d, 0d));
            // Without stored values the page spans 297 by 210 multiplied by
            // CurveGeometry.UnitScale; with a UnitScale of 1 the bounds run from 0 to 297 and from
            // 0 to 210.
            activeTask.History.GetPage().SetBounds(0d, 0d,
                settingsStore.GetDoubleOrDefault(StringDecoder.DecryptString3(871140073), 297d * CurveGeometry.UnitScale),
                settingsStore.GetDoubleOrDefault(StringDecoder.DecodeString3(1596659548), 210d * CurveGeometry.UnitScale));
            activeTask.RaiseUpdated();
            colorThemeManager.SetEnabled(true);

            // dockManager and toolPanel may be null, and their resets are then skipped.
            if (dockManager != null)
                dockManager.ResetLayout(true);

            editorSettings.Reset();

            if (toolPanel != null)
                toolPanel.Reset();

            // The modified flag is cleared only after every reset step, so the fresh drawing
            // starts unmodified whatever those steps set.
            dockHost.SetModified(false);
            documentPanel.Activate();

            if (showTemplates)
            {
                List<string> templates = FileUtilities.ListFiles(AppPaths.GetApplicationFolder() + StringDecoder.DecryptString2(920046707), StringDecoder.DecryptString2(920046706));

                // With no template files the dialog is never shown, and the empty drawing stays.
                if (templates.Count > 0)
                {
                    DigitChecker dialog = new DigitChecker();

                    ListBoxItem emptyItem = new ListBoxItem();
                    emptyItem.Content = localizer.Translate(StringDecoder.DecryptString4(1188681327));
                    // The first list entry means no template, so the selected index is one ahead
                    // of the templates list. For example, selecting index 2 loads templates[1],
                    // and index 0 loads nothing.
                    dialog.TemplateList.Items.Add(emptyItem);

                    foreach (string template in templates)
                    {
                        ListBoxItem item = new ListBoxItem();
                        item.Content = StringExtensions2.GetParent(template);
                        dialog.TemplateList.Items.Add(item);
                    }

                    dialog.PromptText.Text = localizer.Translate(StringDecoder.DecodeString4(978986689));
                    dialog.TemplateList.SelectedIndex = 0;

                    // Cancelling the dialog keeps the empty drawing, its name and its title as set
                    // above.
                    if (dialog.ShowDialog() == true)
                    {
                        if (dialog.TemplateList.SelectedIndex > 0)
                            dockHost.LoadTemplate(templates[dialog.TemplateList.SelectedIndex - 1], instanceCount);

                        // The new flag and default name are applied again after a possible
                        // template load, so a drawing built from a template is still treated as
                        // new and unnamed.
                        dockHost.SetIsNew(true);
                        dockHost.SetDocumentName(StringDecoder.DecodeString(1390533207));
                        UpdateWindowTitle(StringDecoder.DecodeString4(978986909));
                    }
                }
            }

            // The script's draft is taken from the host last, after any template has been loaded.
            cadScript.Draft = dockHost.GetDraft();
        }

        private void OnOpenFileClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // The filter is built from fixed text around a translated label, and each pair of
            // replacements below runs only when its translation differs from the fixed comparison
            // value.
            dialog.Filter = StringDecoder.DecodeString4(978986688) + localizer.Translate(StringDecoder.DecryptString2(920046717)) + StringDecoder.DecryptString2(920046716);

            string label = localizer.Translate(StringDecoder.DecodeString2(417595880));
            if (label != StringDecoder.DecodeString3(1596659549))
                dialog.Filter = dialog.Filter.Replace(StringDecoder.DecryptString3(871140072), label).Replace(StringDecoder.DecodeString3(1596659404), StringDecoder.DecodeString(1390533436));

            label = localizer.Translate(StringDecoder.DecodeString4(978986695));
            if (label != StringDecoder.DecodeString2(417595883))
                dialog.Filter = dialog.Filter.Replace(StringDecoder.DecryptString2(920046719), label).Replace(StringDecoder.DecodeString2(417595463), StringDecoder.DecodeText(1401823026));

            if (dialog.ShowDialog() != true)
                return;

            // One extension value goes to OpenFile, three others load the file into the script
            // editor, and any other extension returns without doing anything.
            string extension = StringExtensions2.SanitizeTail(dialog.FileName);

            if (string.Equals(extension, StringDecoder.DecodeString3(1596659550)))
            {
                OpenFile(dialog.FileName);
                return;
            }

            if (!string.Equals(extension, StringDecoder.DecodeString4(978986694))
                && !string.Equals(extension, StringDecoder.DecryptString3(871140079))
                && extension != StringDecoder.DecryptString4(1188681326))
                return;

            diagnosticsPane.SetFileName(dialog.FileName);
            // The TextChanged handler is detached while Text is assigned, so loading the file does
            // not trigger it, and is attached again straight afterwards.
            editor.TextChanged -= OnContentClosed;
            editor.Text = File.ReadAllText(dialog.FileName, AppPaths.GetEncoding());
            editor.TextChanged += OnContentClosed;
            // The file path kept in Tag is read back by SaveActiveDocument when the editor's text
            // is written.
            editor.Tag = dialog.FileName;
            editor.ShowLineNumbers = true;
            dockedPanel.Show(dockingManager);
            dockedPanel.Title = StringExtensions2.SkipLeadingPart(dialog.FileName);
            dockedPanel.Activate();
            outputPanel2.ShowText(editor.Text);
        }

        private void SaveActiveDocument(object sender, RoutedEventArgs e)
        {
            // With no active document, or with the drawing active, SaveDocument runs when the host
            // knows a file path, and otherwise ChangeDocument runs with the current document name.
            object active = dockingManager.ActiveDocument;

            if (active == null || active == documentPanel || active == documentContent)
            {
                if (dockHost.HasFilePath())
                    SaveDocument(sender, e);
                else
                    ChangeDocument(dockHost.GetDocumentName());
                return;
            }

            if (active == documentPane)
            {
                // The flag is cleared even when nothing is written, and the file is written only
                // when the code editor's Tag is an IScriptEvents.
                isBusy = false;

                if (codeEditor.Tag is IScriptEvents)
                {
                    IScriptEvents script = (IScriptEvents)codeEditor.Tag;
                    File.WriteAllText(script.FilePath(), codeEditor.Text);
                }
                return;
            }

            if (active == dockedPanel)
            {
                isDirty4 = false;

                // When the editor has no file path in Tag, the text is written to the host's
                // script path instead.
                string path = (string)editor.Tag;
                if (path == null)
                    path = dockHost.GetScriptPath();

                File.WriteAllText(path, editor.Text);
            }
        }
    }
}
