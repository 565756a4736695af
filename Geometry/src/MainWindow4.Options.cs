/*
 * Handles three window actions and one layout helper. On close it writes recent files, panel
 * widths, the current file name and the window style into the app settings, then the docking
 * layout. The options dialog builds a set of pages that depends on pageIndex; on OK it copies each
 * page's name/value entries into FontFactory.Api. After the dialog, whatever the result, it
 * reapplies fonts, colors, scales and opacities from appController. If the data-folder setting has
 * changed, it moves the data and closes the window. SyncPageContent moves treeHost between the
 * toolbox pane and the root grid, depending on a setting and draft mode.
 */
namespace Geometry
{
    using PririTra.Script;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class MainWindow4 : Window
    {
        /// <summary>
        /// Despite its name, this writes the workspace state rather than reading it, between
        /// AppPaths.BeginState(false) and AppPaths.EndState(false). The document panel's form
        /// values are saved first, so they are current before the settings are written.
        /// </summary>
        private void RestoreWorkspace()
        {
            int startIndex;
            AppPaths.BeginState(false);
            GridColumnHelper.UpdateWindowLayout(this);
            this.cameraService.InitializeComponent2();
            if (this.documentPanel != null)
            {
                this.documentPanel.SaveFormValues();
            }
            startIndex = 0;
            // Each recent file is stored under a shared key prefix plus its index. For example,
            // the third entry goes under prefix + "2". The counter starts at 0 and follows the
            // list order.
            foreach (string str in this.recentFiles2)
            {
                this.appController.StoreValue(StringDecoder.ResolveString3(1195819777) + startIndex.ToString(), str);
                startIndex++;
            }
            this.appController.StoreValue(StringDecoder.DecodeString5(1122166351), this.detailsPanel.CaptionWidth);
            this.appController.StoreValue(StringDecoder.ResolveString3(1195819776), this.changeTracker.GetFileName());
            this.appController.StoreValue(StringDecoder.ResolveString2(2082973955), IsBorderless());
            // Settings are persisted before the docking layout is written. A failure while saving
            // the layout therefore does not lose the values stored above.
            this.appController.SaveSettings();
            // The docking layout is saved to a file in the data folder, where the start reads it
            // (OnWindowLoaded), so the panel arrangement returns at the next start.
            this.dockingManager.SaveLayout(AppPaths.DataFolderPath() + StringDecoder.ResolveString3(1195819779));
            AppPaths.EndState(false);
        }

        private void OnOptionsRequested(object sender, RoutedEventArgs e)
        {
            // The two lists are paired by index: items[i] is the title shown for list[i]. Each
            // page is added together with its title so the lists stay aligned. With pageIndex 14
            // the dialog gets three pages (page setup, alternate, editor options). With 16 it gets
            // all seven. With any other value it gets six, because the report page is left out.
            List<ItemNode> list = new List<ItemNode>();
            List<string> items = new List<string>();
            PageSetupProvider pageSetup = new PageSetupProvider();
            list.Add(pageSetup);
            items.Add(this.documentManager.GetTranslation(StringDecoder.DecodeString(1266591739)));
            AlternateItemSet alternate = new AlternateItemSet();
            list.Add(alternate);
            items.Add(this.documentManager.GetTranslation(StringDecoder.DecodeString2(673209737)));
            // The page object is created even when it is not added. This is because
            // RegisterEntries is called on it after OK regardless of pageIndex.
            DefaultItemSet defaults = new DefaultItemSet();
            if (this.pageIndex != 14)
            {
                list.Add(defaults);
                items.Add(this.documentManager.GetTranslation(StringDecoder.Decode(1825513844)));
            }
            EditorOptions editorOptions = new EditorOptions();
            list.Add(editorOptions);
            items.Add(this.documentManager.GetTranslation(StringDecoder.ResolveString3(1195819778)));
            ReportPage reportPage = new ReportPage();
            if (this.pageIndex == 16)
            {
                list.Add(reportPage);
                items.Add(this.documentManager.GetTranslation(StringDecoder.ResolveString2(2082973954)));
            }
            SceneSettings sceneSettings = new SceneSettings();
            if (this.pageIndex != 14)
            {
                // The scene page is given the current pageIndex before it is shown, so it can
                // adapt its entries.
                sceneSettings.SetIndex(this.pageIndex);
                list.Add(sceneSettings);
                items.Add(this.documentManager.GetTranslation(StringDecoder.ResolveString2(2082973953)));
            }
            ViewerSettings viewerSettings = new ViewerSettings();
            if (this.pageIndex != 14)
            {
                list.Add(viewerSettings);
                items.Add(this.documentManager.GetTranslation(StringDecoder.DecodeString3(1419167599)));
            }
            SelectionWindow dialog = new SelectionWindow(list, items);
            dialog.Title = ValueConverter.ValueToString(this.aboutItem.Header, 65, 29);
            // SubscribeAll is paired with UnsubscribeAll below, which runs whether or not the
            // dialog was accepted.
            dialog.SubscribeAll();
            dialog.ShowDialog();
            bool? dialogResult = dialog.DialogResult;
            // DialogResult is nullable. Only an explicit true commits the values; false or null
            // (the window was closed) skips this whole block.
            if (dialogResult.HasValue && dialogResult.GetValueOrDefault())
            {
                for (int i = 0; i < pageSetup.GetEntryCount(); i++)
                {
                    FontFactory.Api.StoreValue(pageSetup.GetNameAt(i), pageSetup.GetValueAt(i));
                }
                for (int i = 0; i < editorOptions.GetEntryCount(); i++)
                {
                    FontFactory.Api.StoreValue(editorOptions.GetNameAt(i), editorOptions.GetValueAt(i));
                }
                // The same test as when the report page was added, so its entries are stored only
                // when that page was shown.
                if (this.pageIndex == 16)
                {
                    for (int i = 0; i < reportPage.GetEntryCount(); i++)
                    {
                        FontFactory.Api.StoreValue(reportPage.GetNameAt(i), reportPage.GetValueAt(i));
                    }
                }
                for (int i = 0; i < sceneSettings.GetEntryCount(); i++)
                {
                    FontFactory.Api.StoreValue(sceneSettings.GetNameAt(i), sceneSettings.GetValueAt(i));
                }
                for (int i = 0; i < viewerSettings.GetEntryCount(); i++)
                {
                    FontFactory.Api.StoreValue(viewerSettings.GetNameAt(i), viewerSettings.GetValueAt(i));
                }
                // Once all page entries are in FontFactory.Api, the grid flag and colors are read
                // back from it and pushed into the live router, viewport and canvas.
                this.commandRouter.SetShowGrid(FontFactory.Api.GetBool(StringDecoder.ResolveString2(2082973952)));
                this.commandRouter.CurrentColor = FontFactory.Api.GetColor(StringDecoder.Decode(1825513843));
                this.commandRouter.PreviousColor = FontFactory.Api.GetColor(StringDecoder.ResolveString(1296867242));
                if (this.modelViewport != null)
                {
                    this.modelViewport.CurrentColor = FontFactory.Api.GetColor(StringDecoder.Decode(1825513842));
                    this.modelViewport.PreviousColor = FontFactory.Api.GetColor(StringDecoder.ResolveString(1296867241));
                }
                if (this.documentPanel != null)
                {
                    this.canvas.SetFillColor(FontFactory.Api.GetColor(StringDecoder.Decode(1825513841)));
                    this.canvas.SetStrokeColor(FontFactory.Api.GetColor(StringDecoder.ResolveString(1296867240)));
                }
                alternate.RegisterEntries();
                defaults.RegisterEntries();
            }
            dialog.UnsubscribeAll();
            // Everything from here runs after the dialog closes, even if it was cancelled, so the
            // window is always re-synced with the stored settings.
            this.ApplyUnits();
            foreach (ElementGroup group in this.activeDocument.GetGroupList())
            {
                foreach (Shape2 shape in group)
                {
                    if (shape.Layout() == ShapeKind.Dimension)
                    {
                        ((AngleDimension)shape).IsLoaded();
                    }
                    else if (shape.Layout() == ShapeKind.Label)
                    {
                        ((TextLabel)shape).Tag();
                    }
                    else if (shape.Layout() == ShapeKind.Text)
                    {
                        ((TextShape)shape).Layout();
                    }
                }
            }
            PointMath.SetFontFamily(this, new FontFamily(this.appController.GetStringSetting(StringDecoder.DecodeString(1266591738), StringDecoder.DecodeString2(673209736))), 700, 683);
            double fontSize = this.appController.GetDoubleSetting(StringDecoder.DecodeString4(877434292), 12d);
            // A zero or negative stored size falls back to the default. For example, a stored 0
            // gives 12, and the details panel then gets 12 - 1.5 = 10.5.
            if (fontSize <= 0d)
            {
                fontSize = 12d;
            }
            Text.ApplyFontSize(this, fontSize, 910, 913);
            Text.ApplyFontSize(this.detailsPanel, this.FontSize - 1.5, 168, 182);
            Shape2.DefaultFill = this.appController.GetColorSetting(StringDecoder.DecodeString5(1122166348), PageCache.ColorFor(996, 967));
            Shape2.DefaultStroke = this.appController.GetColorSetting(StringDecoder.DecodeString3(1419167597), PlotSeries.PickColor(844, 858));
            SketchElement.DefaultColor = this.appController.GetColorSetting(StringDecoder.ResolveString3(1195819903), PlotSeries.PickColor(70, 80));
            // Each axis scale has its own setting, and both default to 0.9.
            this.cameraService.headerBorder.LayoutTransform = new ScaleTransform(this.appController.GetDoubleSetting(StringDecoder.ResolveString2(2082973967), 0.9), this.appController.GetDoubleSetting(StringDecoder.DecodeString4(877434293), 0.9));
            this.cameraService.InputBorder.LayoutTransform = new ScaleTransform(this.appController.GetDoubleSetting(StringDecoder.DecodeString5(1122166349), 0.9), this.appController.GetDoubleSetting(StringDecoder.Decode(1825513847), 0.9));
            // The stored value is a fraction scaled by 100 into a pixel GridLength, so the default
            // 0.9 gives a 90-pixel column.
            PointSerializer.ApplyColumnWidth(this.cameraService.mainColumn, new GridLength(this.appController.GetDoubleSetting(StringDecoder.ResolveString(1296867236), 0.9) * 100d), 1005, 952);
            this.cameraService.toolbarPanelA.Opacity = this.appController.GetDoubleSetting(StringDecoder.DecryptString(65596950), 0.7);
            this.cameraService.panelE1.Opacity = this.appController.GetDoubleSetting(StringDecoder.DecodeString2(673209739), 0.7);
            if (Connector2.ReadCaptureFlag() != this.appController.GetBoolSetting(StringDecoder.DecodeString(1266591737), true))
            {
                Connector2.SetCaptureFlag(this.appController.GetBoolSetting(StringDecoder.ResolveString3(1195819781), true));
            }
            // The stored int is cast straight to HorizontalAlignment, so the default 1 gives
            // Center.
            this.cameraService.headerBorder.HorizontalAlignment = (HorizontalAlignment)this.appController.GetIntSetting(StringDecoder.Decode(1825513840), 1);
            if (this.pageIndex != 14)
            {
                SetPreviewVisibility(this.appController.GetBoolSetting(StringDecoder.DecodeString2(673209738), true));
            }
            this.SyncPageContent();
            // Saved again here because the code above may have added defaults or changed values.
            this.appController.SaveSettings();
            // The current folder is the fallback, so an unset or unchanged setting compares equal
            // and nothing moves.
            string dataPath = this.appController.GetStringSetting(StringDecoder.DecryptString(65596951), AppPaths.CurrentDataFolder());
            if (dataPath != AppPaths.CurrentDataFolder())
            {
                this.activeDocument.RaiseActivated();
                // The old folder's contents are copied before the switch so the new location
                // starts with the current data. The window then closes, and the app runs from the
                // new folder at the next start.
                FileHelper.CopyFolder(AppPaths.CurrentDataFolder(), dataPath, true);
                AppPaths.ChangeDataFolder(dataPath);
                this.activeDocument.RedrawAll();
                MessageBox.Show(this.documentManager.GetTranslation(StringDecoder.DecodeString3(1419167598)), this.applicationTitle);
                this.isDirty3 = true;
                this.Close();
            }
        }

        /// <summary>
        /// Ensures a folder exists under the AppPaths base, refreshes the camera controller and the
        /// model viewer's chart model if present, then writes a log entry.
        /// </summary>
        private void OnFileSave(object sender, RoutedEventArgs e)
        {
            FileHelper.CreateFolder(AppPaths.Ⴃ() + StringDecoder.DecryptString(65596948));
            this.cameraService.GetController().Refresh();
            if (this.modelViewer != null)
            {
                this.modelViewer.getChartModel().Refresh();
            }
            Logger.WriteLog(new object[] { StringDecoder.ResolveString3(1195819780) });
        }

        /// <summary>
        /// Returns at once when appController is null, since every branch below reads a setting
        /// through it.
        /// </summary>
        private void SyncPageContent()
        {
            if (this.appController == null)
            {
                return;
            }
            // This branch needs the setting to be true and changeTracker to report draft mode;
            // otherwise treeHost goes back into the toolbox pane.
            if (this.appController.GetBoolSetting(StringDecoder.DecodeString5(1122166344), false) && this.changeTracker != null && this.changeTracker.IsDraftMode())
            {
                // A WPF element can have only one logical parent, so treeHost must leave the
                // toolbox Content before it is added to the grid.
                this.toolboxPanel.Content = null;
                if (!this.cameraService.rootGrid.Children.Contains(this.treeHost))
                {
                    // Docked in the grid, the tree is drawn smaller: two points below the window
                    // font (12 becomes 10) and zoom 0.8.
                    Text.ApplyFontSize(this.treeHost, this.FontSize - 2d, 513, 543);
                    this.treeHost.ApplyZoom(0.8);
                    ValueConverter2.AppendChild(this.cameraService.rootGrid.Children, this.treeHost, 663, 703);
                    // The tree is placed in row 2, spanning columns 0 and 1 of the root grid.
                    Grid.SetColumn(this.treeHost, 0);
                    Grid.SetColumnSpan(this.treeHost, 2);
                    Block.SetRow(this.treeHost, 2, 102, 87);
                }
                if (this.toolboxPanel != null)
                {
                    Line.HidePane(this.toolboxPanel, 594, 533);
                }
                return;
            }
            // It must be removed from the grid before it becomes Content again, for the same
            // single-parent reason.
            if (this.cameraService.rootGrid.Children.Contains(this.treeHost))
            {
                this.cameraService.rootGrid.Children.Remove(this.treeHost);
            }
            this.toolboxPanel.Content = this.treeHost;
            // Back in the pane, the tree returns to the window font size and zoom 1, undoing the
            // docked settings.
            this.treeHost.FontSize = this.FontSize;
            this.treeHost.ApplyZoom(1d);
        }
    }
}
