/*
 * Handles the options dialog of the main window, saves window and session state into the settings
 * store, and moves the output content between a docked panel and the editor grid. The submit
 * handler gathers option pages and shows them in a modal property editor. When the user confirms,
 * it copies each page's name/value pairs into the shared property bag and passes the results to
 * the services. It then re-reads fonts, colours, scales and opacities from the settings store and
 * calls RefreshLayout, which depends on the window font size set just before. If the stored data
 * folder differs from the current one, it moves the data there and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
    /**************************************************************************/

    public partial class MainWindow2 : Window, System.Windows.Markup.IComponentConnector
    {
        /**********************************************************************/

        private void UpdateUnitHeader()
        {
            // Without dockHost there is no unit to read, so the header keeps whatever text it
            // already has.
            if (dockHost == null)
                return;

            // Every unit other than millimetre takes the first header; only millimetre reaches the
            // second.
            if (dockHost.GetLengthUnit() != TORVITRO.GraphicsUnit.Millimeter)
            {
                alignRightMenuItem.Header = localizer.Translate(StringDecoder.DecodeString2(417595793));
                return;
            }

            alignRightMenuItem.Header = localizer.Translate(StringDecoder.DecodeString3(1596659495));
        }

        /**********************************************************************/

        private void LoadPages()
        {
            // Autosave is switched off before anything is written, and nothing in this method
            // turns it back on.
            AppPaths.SetAutoSave(false);

            ImageHelper.SaveWindowPlacement(this);
            editorSession.BindVisibilityFlags();

            if (dockManager != null)
                dockManager.Save();

            int index = 0;

            // Each recent file goes under its own key, a fixed prefix plus the zero-based
            // position; for example, the third entry uses prefix + "2". Keys left over from a
            // longer earlier list are not removed here.
            foreach (string file in recentFiles)
            {
                settingsStore.SetValue(StringDecoder.DecryptString3(871140050) + index.ToString(), file);
                index++;
            }

            settingsStore.SetValue(StringDecoder.DecryptString2(920046710), explorerView.ViewState);
            settingsStore.SetValue(StringDecoder.DecryptString3(871140049), dockHost.GetLayoutSetting());
            settingsStore.SetValue(StringDecoder.DecodeString4(978986719), IsBorderless());
            // The settings store is saved first, and then the docking layout is written to its own
            // file under the settings folder.
            settingsStore.Save();

            // The path is built by plain concatenation, so the folder string must already end with
            // a separator.
            dockingManager.SaveLayout(AppPaths.GetSettingsFolder() + StringDecoder.DecryptString3(871140048));

            AppPaths.SetLocked(false);
        }

        /**********************************************************************/

        private void OnSubmitClick(object sender, RoutedEventArgs e)
        {
            CodeChecker checker = CodeChecker.Instance;
            // sources and titles are parallel lists: every Add to one is matched by an Add to the
            // other, so page i is shown under title i.
            List<BaseRecordSource> sources = new List<BaseRecordSource>();
            List<string> titles = new List<string>();

            PageSettings2 pageSettings = new PageSettings2();
            sources.Add(pageSettings);
            titles.Add(localizer.Translate(StringDecoder.DecodeString4(978986718)));

            SimulatedPortB portB = new SimulatedPortB();
            sources.Add(portB);
            titles.Add(localizer.Translate(StringDecoder.DecodeText(1401823035)));

            // Each page object is created even when its rule check keeps it out of the dialog, so
            // the apply steps below still run on it.
            SimulatedPortA portA = new SimulatedPortA();

            if (checker.ValidateRuleSixteen())
            {
                sources.Add(portA);
                titles.Add(localizer.Translate(StringDecoder.DecodeString2(417595792)));
            }

            PrintSettings printSettings = new PrintSettings();
            sources.Add(printSettings);
            titles.Add(localizer.Translate(StringDecoder.DecodeString(1390533379)));

            ColorOptions colorOptions = new ColorOptions();

            if (checker.ValidateRuleThree())
            {
                sources.Add(colorOptions);
                titles.Add(localizer.Translate(StringDecoder.DecodeString3(1596659544)));
            }

            ExportOptions exportOptions = new ExportOptions();

            if (checker.ValidateRuleOne())
            {
                // The export page receives the current instanceCount before the dialog is shown.
                exportOptions.SetInstanceCount(instanceCount);
                sources.Add(exportOptions);
                titles.Add(localizer.Translate(StringDecoder.DecodeString2(417595795)));
            }

            GeneralOptions generalOptions = new GeneralOptions();

            if (checker.ValidateRuleSixteen())
            {
                sources.Add(generalOptions);
                titles.Add(localizer.Translate(StringDecoder.DecodeText(1401823036)));
            }

            PropertyEditorWindow editor = new PropertyEditorWindow(sources, titles);
            editor.Title = pluginMenuItem.Header.ToString();

            // Change handlers are attached before ShowDialog, which blocks until the editor
            // closes. Selection handlers are attached afterwards, whatever the result.
            editor.AttachChangeHandlers();
            editor.ShowDialog();

            // DialogResult is a nullable bool, so only an explicit true applies the pages. False
            // or null skips straight to reloading the settings below.
            if (editor.DialogResult == true)
            {
                // Each page exposes its entries by index, and each name/value pair is written into
                // the shared PropertyBag2 instance.
                for (int m = 0; m < pageSettings.Count(); m++)
                    PropertyBag2.Instance.SetValue(pageSettings.NameAt(m), pageSettings.ValueAt(m));

                for (int p = 0; p < printSettings.Count(); p++)
                    PropertyBag2.Instance.SetValue(printSettings.NameAt(p), printSettings.ValueAt(p));

                // The colour page's values are copied only when instanceCount is 16.
                if (instanceCount == 16)
                {
                    for (int r = 0; r < colorOptions.Count(); r++)
                        PropertyBag2.Instance.SetValue(colorOptions.NameAt(r), colorOptions.ValueAt(r));
                }

                for (int s = 0; s < exportOptions.Count(); s++)
                    PropertyBag2.Instance.SetValue(exportOptions.NameAt(s), exportOptions.ValueAt(s));

                for (int t = 0; t < generalOptions.Count(); t++)
                    PropertyBag2.Instance.SetValue(generalOptions.NameAt(t), generalOptions.ValueAt(t));

                // These reads happen after all the pages have been copied in, so the services
                // receive the values just edited.
                autoRecoveryService.SetScale(PropertyBag2.Instance.GetDouble(StringDecoder.DecodeString4(978986717)));
                autoRecoveryService.SetForeground(PropertyBag2.Instance.GetColor(StringDecoder.DecryptString4(1188681321)));
                autoRecoveryService.SetBackground(PropertyBag2.Instance.GetColor(StringDecoder.DecodeString2(417595794)));

                if (debugSession != null)
                {
                    debugSession.SetForeground(PropertyBag2.Instance.GetColor(StringDecoder.DecryptString4(1188681320)));
                    debugSession.SetBackground(PropertyBag2.Instance.GetColor(StringDecoder.DecodeString2(417595797)));
                }

                // The document colours are guarded by dockManager rather than by documentOptions
                // itself.
                if (dockManager != null)
                {
                    documentOptions.AmbientColor = PropertyBag2.Instance.GetColor(StringDecoder.DecryptString4(1188681663));
                    documentOptions.DiffuseColor = PropertyBag2.Instance.GetColor(StringDecoder.DecodeString2(417595796));
                }

                // Both port pages are populated only after the bag holds the new values.
                portB.Populate();
                portA.Populate();
            }

            editor.AttachSelectionHandlers();
            // From here on, the code runs for any dialog result and reloads the appearance from
            // the settings store.
            ApplyDefaults();

            foreach (Layer3 layer in activeTask.GetLayers())
            {
                foreach (PathNode node in layer)
                {
                    if (node.GetAnchor() == ElementKind.Dimension)
                        ((MeasureAnnotation)node).GetLocked();
                    else if (node.GetAnchor() == ElementKind.Folder)
                        ((FolderNode)node).GetName();
                    else if (node.GetAnchor() == ElementKind.Text)
                        ((TextElement)node).GetAnchor();
                }
            }

            this.FontFamily = new FontFamily(settingsStore.GetStringOrDefault(
                StringDecoder.DecryptString(428063197), StringDecoder.DecodeString4(978986716)));

            double fontSize = settingsStore.GetDoubleOrDefault(StringDecoder.DecryptString4(1188681323), 12d);

            // A stored size of zero or less falls back to 12; a stored 10 is kept, and the
            // explorer then gets 10 - 1.5 = 8.5.
            if (fontSize <= 0d)
                fontSize = 12d;

            this.FontSize = fontSize;
            explorerView.FontSize = this.FontSize - 1.5;

            PathNode.DefaultFillColor = settingsStore.GetColorOrDefault(
                StringDecoder.DecodeString2(417595799), Marker.ResolveColor(827, 952));
            PathNode.EndColor = settingsStore.GetColorOrDefault(
                StringDecoder.ResolveCachedString(1265196708), OperationList.GetDefaultColor(285, 354));
            ShapeElement.HighlightColor = settingsStore.GetColorOrDefault(
                StringDecoder.DecodeString3(1596659545), OperationList.GetDefaultColor(941, 978));

            // Each axis of both borders scales by its own stored factor, which defaults to 0.9.
            editorSession.ControlsBorder.LayoutTransform = new ScaleTransform(
                settingsStore.GetDoubleOrDefault(StringDecoder.DecryptString2(920046709), 0.9),
                settingsStore.GetDoubleOrDefault(StringDecoder.DecryptString4(1188681322), 0.9));
            editorSession.HeaderBorder.LayoutTransform = new ScaleTransform(
                settingsStore.GetDoubleOrDefault(StringDecoder.DecodeString2(417595798), 0.9),
                settingsStore.GetDoubleOrDefault(StringDecoder.DecodeText(1401823037), 0.9));
            // The stored factor is multiplied by 100 to give a width in device-independent units,
            // so the default 0.9 gives 90.
            editorSession.sideColumn.Width = new GridLength(
                settingsStore.GetDoubleOrDefault(StringDecoder.DecryptString3(871140055), 0.9) * 100d);

            editorSession.ControlsPanel.Opacity =
                settingsStore.GetDoubleOrDefault(StringDecoder.DecodeString(1390533378), 0.7);
            editorSession.alphaPanel.Opacity =
                settingsStore.GetDoubleOrDefault(StringDecoder.DecodeString4(978986691), 0.7);

            if (ConnectorShape.GetIsActive() != settingsStore.GetBoolOrDefault(StringDecoder.DecryptString(428063186), true))
                ConnectorShape.SetIsActive(settingsStore.GetBoolOrDefault(StringDecoder.DecodeString3(1596659546), true));

            // The stored integer is cast directly to HorizontalAlignment, and the default 0 means
            // Left.
            editorSession.ControlsBorder.HorizontalAlignment =
                (HorizontalAlignment)settingsStore.GetIntOrDefault(StringDecoder.DecodeText(1401823038), 0);

            if (checker.ValidateRuleSixteen())
                SetPanelVisibility(settingsStore.GetBoolOrDefault(StringDecoder.ResolveCachedString(1265196709), true));

            // RefreshLayout derives the content font size from this.FontSize, so it must run after
            // the font size is set above.
            RefreshLayout();
            settingsStore.Save();

            // If the stored folder equals the current data folder, the handler returns here and
            // the window stays open.
            string dataFolder = settingsStore.GetStringOrDefault(StringDecoder.DecodeText(1401823039), AppPaths.GetDataFolder());

            if (dataFolder == AppPaths.GetDataFolder())
                return;

            // The wait cursor covers the unload, the copy and the reload, and the previous cursor
            // is restored afterwards.
            Cursor oldCursor = this.Cursor;
            this.Cursor = Cursors.Wait;

            // The task is unloaded before its folder is copied and is reloaded only after AppPaths
            // points at the new folder.
            activeTask.Unload();
            FileUtilities.CopyDirectory(AppPaths.GetDataFolder(), dataFolder, true);
            AppPaths.SetDataFolder(dataFolder, StringDecoder.DecryptString3(871140242));
            activeTask.Reload();

            this.Cursor = oldCursor;

            MessageBox.Show(localizer.Translate(StringDecoder.ResolveCachedString(1265196762)), appTitle2);
            // After the move, the window is marked dirty and closes itself.
            isDirty2 = true;

            Close();
        }

        /**********************************************************************/

        private void OnHelpClick(object sender, RoutedEventArgs e)
        {
            // The file path is the cache folder concatenated with a fixed name, and the processing
            // result is not checked.
            FileUtilities.TryProcessLines(AppPaths.GetCacheFolder() + StringDecoder.ResolveCachedString(1265196763));

            editorSession.Renderer().Refresh();

            // The compiler view is refreshed only when a compiler host exists, while the renderer
            // is refreshed every time.
            if (compilerHost != null)
                compilerHost.GetView().Refresh();

            // FileLogger.Write takes an object array; here it holds a single fixed entry.
            object[] message = new object[1];
            message[0] = StringDecoder.DecryptString3(871140054);

            FileLogger.Write(message);
        }

        /**********************************************************************/

        private void RefreshLayout()
        {
            if (settingsStore == null)
                return;

            // Docking into the grid needs all three: the stored flag (default false), an existing
            // dockHost, and output enabled. Otherwise contentHost goes back into outputPanel.
            if (settingsStore.GetBoolOrDefault(StringDecoder.DecryptString2(920046705), false) &&
                dockHost != null &&
                dockHost.IsOutputEnabled())
            {
                // A WPF element can have only one logical parent, so the panel has to release
                // contentHost before the grid can take it.
                outputPanel.Content = null;

                // The Contains check makes repeated calls harmless. Inside the grid, contentHost
                // spans columns 0 and 1 of row 2, with a font 2 smaller than the window and zoom
                // 0.8.
                if (!editorSession.rootGrid.Children.Contains(contentHost))
                {
                    contentHost.FontSize = this.FontSize - 2d;
                    contentHost.SetZoom(0.8);

                    editorSession.rootGrid.Children.Add(contentHost);
                    Grid.SetColumn(contentHost, 0);
                    Grid.SetColumnSpan(contentHost, 2);
                    Grid.SetRow(contentHost, 2);
                }

                if (outputPanel != null)
                    outputPanel.Hide();

                return;
            }

            // contentHost is removed from the grid first, for the same single-parent reason,
            // before it becomes the panel's content at full font size and zoom 1.
            if (editorSession.rootGrid.Children.Contains(contentHost))
                editorSession.rootGrid.Children.Remove(contentHost);

            outputPanel.Content = contentHost;
            contentHost.FontSize = this.FontSize;
            contentHost.SetZoom(1d);
        }

        /**********************************************************************/
    }

    /**************************************************************************/
}
