#pragma warning disable 1591

namespace Geometry {

    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {

        private void ExportPdfClick(object sender, System.Windows.RoutedEventArgs e) {
            Microsoft.Win32.SaveFileDialog  dialog;

            dialog = new Microsoft.Win32.SaveFileDialog();

            ShapeGroup.SetFilter(dialog, StringDecoder.DecodeString5(1434660627), 698, 718);
            ColorPickerControl.SetFileName(dialog, SyntaxColorizer.ConcatStrings(PathHelper2.GetFileNameWithoutExtension(this.dialogService.GetFilePath()), StringDecoder.ResolveString(1017064928), 989, 965), 530, 556);
            bool?  result;

            result = dialog.ShowDialog();
            if (result.GetValueOrDefault() && result.HasValue) {
                ModelExporter exporter;
                exporter = new ModelExporter(this.dialogService);
                this.statusBar.SetStatus(Tool.GetFileName(dialog, 215, 147));
                System.DateTime started;
                started = CrossMarker.GetNow(779, 847);
                exporter.Save(Tool.GetFileName(dialog, 436, 496));
                System.TimeSpan elapsed;
                elapsed = PathHelper.Subtract(CrossMarker.GetNow(691, 759), started, 841, 799);

                Logger2.Log(new object[] { string.Concat(new object[] { StringDecoder.DecodeString4(1467999054), Tool.GetFileName(dialog, 285, 345), StringDecoder.Decrypt(957506485), ImageAsset.GetMinutes(ref elapsed, 917, 944), StringDecoder.DecodeString2(1906432656), elapsed.Seconds, StringDecoder.Decrypt(957506151), elapsed.Milliseconds }) });

                this.statusBar.ClearStatus();
            }
        }

        private void PreviewPagesClick(object sender, System.Windows.RoutedEventArgs e) {
            Microsoft.Win32.SaveFileDialog  dialog;

            dialog = new Microsoft.Win32.SaveFileDialog();

            ShapeGroup.SetFilter(dialog, StringDecoder.DecodeString3(1540053146), 367, 283);
            ColorPickerControl.SetFileName(dialog, SyntaxColorizer.ConcatStrings(PathHelper2.GetFileNameWithoutExtension(this.dialogService.GetFilePath()), StringDecoder.DecryptString(1890623970), 16, 8), 912, 942);
            bool?  result;

            result = dialog.ShowDialog();
            if (result.GetValueOrDefault() && result.HasValue) {
                if (this.documentModel.GetRootGroup().Count > 0) {
                    this.statusBar.ShowBusy();

                    if (this.pagePreview == null) {
                        this.pagePreview = new PdfSharp.Forms.PagePreview();
                    }

                    SavePdf(Tool.GetFileName(dialog, 7, 67));
                    this.statusBar.ClearStatus();
                }
                else {
                    System.Windows.MessageBox.Show(this.localizer.Translate(StringDecoder.DecodeString5(1434660620)), this.captionText, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    OnOptionsClicked(null, null);
                }
            }
        }

        private void ClearPagesClick(object sender, System.Windows.RoutedEventArgs e) {
            this.activePage.AddOperation(this.documentModel.CreateGroup());
        }

        private void EditPageClick(object sender, System.Windows.RoutedEventArgs e) {
            ItemEditorWindow  editor;
            editor = new ItemEditorWindow(this.debugSession);
            DialogHelper.SetTitle(editor, ImageAsset.ObjectToString(SampleEntries.GetHeader(this.findPreviousMenuItem, 45, 8), 1021, 920), 400, 445);
            IPathElement  previous;
            previous = this.activeDocument;
            editor.ShowDialog();

            this.RefreshEditorState(null, false);
            this.RefreshEditorState(previous, false);

            this.debugSession.ExportNames();

            System.Collections.Generic.List<Toolpath>.Enumerator enumerator;
            enumerator = this.currentTree.GetSheets().GetEnumerator();
            try {
                while (enumerator.MoveNext()) {
                    Toolpath sheet;
                    sheet = enumerator.Current;
                    sheet.set_CatalogName(sheet.get_CatalogName());
                }
            }
            finally {
                enumerator.Dispose();
            }
        }

        private void AddPageClick(object sender, System.Windows.RoutedEventArgs e) {
            ScriptEditorWindow  editor;
            editor = new ScriptEditorWindow(this.activeLogin);
            DialogHelper.SetTitle(editor, ImageAsset.ObjectToString(SampleEntries.GetHeader(this.exportPdfMenuItem2, 154, 191), 425, 460), 477, 496);
            IPathElement  previous;
            previous = this.activeDocument;

            editor.ShowDialog();
            this.RefreshEditorState(null, false);
            this.RefreshEditorState(previous, false);

            this.activeLogin.Save();
        }

        private void EditSettingsClick(object sender, System.Windows.RoutedEventArgs e) {
            ItemListWindow  editor;
            editor = new ItemListWindow(this.documentState, ((Document2)(this.activePage)).GetSheets());
            DialogHelper.SetTitle(editor, ImageAsset.ObjectToString(SampleEntries.GetHeader(this.landscapeMenuItem, 419, 390), 956, 985), 241, 220);
            IPathElement  previous;
            previous = this.activeDocument;

            editor.ShowDialog();
            this.RefreshEditorState(null, false);
            this.RefreshEditorState(previous, false);

            this.documentState.ExportNames();
        }

        private void RemoveSelectedClick(object sender, System.Windows.RoutedEventArgs e) {
            Shape3D selected;

            selected = this.activePage.GetSelectedItem();

            if (selected != null) {
                this.documentModel.ReloadItems(selected);
                this.activePage.RemoveItem(selected);
            }
        }

        private void PlaceholderClick(object sender, System.Windows.RoutedEventArgs e) {
        }

        private void ReservedClick(object sender, System.Windows.RoutedEventArgs e) {
        }

        private void SelectAllClick(object sender, System.Windows.RoutedEventArgs e) {
            System.Collections.Generic.List<DrawingItem>  items;
            items = new System.Collections.Generic.List<DrawingItem>();
            foreach (ShapeGroup2 group in this.statusBar.GetGroups()) {
                items.AddRange(group);
            }

            ExportPages(items);
        }

        private void SelectAllPagesClick(object sender, System.Windows.RoutedEventArgs e) {
            ExportPages(new System.Collections.Generic.List<DrawingItem>(this.statusBar.GetAllItems()));
        }

        private void SelectCurrentClick(object sender, System.Windows.RoutedEventArgs e) {
            ExportPages(this.statusBar.GetActiveGroup().ToList());
        }

        private void ExportPages(System.Collections.Generic.List<DrawingItem> items) {
            this.statusBar.ShowProgress();
            this.statusBar.SetProgressText(Localizer.Creator.Translate(StringDecoder.ResolveString(1017064931)));
            System.Collections.Generic.List<System.Collections.Generic.List<DrawingItem>>  groups;
            groups = new System.Collections.Generic.List<System.Collections.Generic.List<DrawingItem>>();
            while (items.Count > 0) {
                DrawingItem  first;
                first = items[0];
                items.Remove(first);
                groups.Add(DrawingItem.Arrange(first, items, false));
            }

            System.Collections.Generic.List<Contour>  contours;
            contours = new System.Collections.Generic.List<Contour>();
            foreach (System.Collections.Generic.List<DrawingItem> group in groups) {
                System.Collections.Generic.List<Contour>  figures;
                figures = (this.statusBar as ClusterBuilder).BuildFigures(group);
                foreach (Contour contour in figures) {
                    contour.set_Tag(group);
                }

                contours.AddRange(figures);
            }

            System.Collections.Generic.List<ShapeGroup3>  wrapped;
            wrapped = BoundsMerger.WrapItems(contours);
            foreach (ShapeGroup3 shape in wrapped) {
                ApplyCheckState(shape, false);
            }

            this.statusBar.ClearStatus();
        }

        private void ApplyCheckState(ShapeGroup3 group, bool inner) {
            foreach (ShapeGroup3 child in group.Children) {
                ApplyCheckState(child, !(inner));
            }

            OutlinePath  outline;
            outline = new OutlinePath(this.currentTree.GetDataSource());
            outline.SetChildren(group.GetItems() as System.Collections.Generic.List<DrawingItem>);

            outline.Enabled(inner);

            this.currentTree.GetActivePage().AddItem(outline, true);

            outline.Regenerate();
        }

        private void RefreshClick(object sender, System.Windows.RoutedEventArgs e) {
            this.BuildPageEntries();
        }

        private void UpdateTitle(string name) {
            this.Title = this.captionText;

            if (name != null && SuggestionBox.GetLength(name, 82, 119) > 0) {
                this.Title = SplineShape.SelectString(this.Title, StringDecoder.DecodeString2(1906432698), name, 354, 281);
            }
            else if (this.localizer != null) {
                this.Title = this.Title + StringDecoder.DecodeString3(1540053147) + this.localizer.Translate(StringDecoder.DecodeString(540081796));
            }
        }

        private void NewDocumentClick(object sender, System.Windows.RoutedEventArgs e) {
            this.VisualTreeSearch = new SerialController();
            this.VisualTreeSearch.ShowSettingsDialog();
            this.activeScript.Save();
        }
    }
}

#pragma warning restore 1591
