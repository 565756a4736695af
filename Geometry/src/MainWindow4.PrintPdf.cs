/*
 * Records undo entries for added and removed shapes, prints and exports the drawing's pages,
 * switches the window in and out of edit mode and fills the recent-files menu. Page output takes
 * two routes that share one geometry: PrintDocument stores the page count in ScriptState and
 * DrawPage renders one sheet per call while counting it down, whereas ExportToPdf writes all pages
 * through BuildPdfDocument into a temporary file and opens it. Both routes commit the active
 * document before writing and invalidate it afterwards. Both also send the user to OpenSettings
 * when the drawing has no pages. SetEditMode2 flips the same menu items, camera service and
 * command router in opposite directions for entering and leaving edit mode.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Forms;

namespace Geometry {

    public partial class MainWindow4 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Records one added shape with its target, placement and current z-index.
        /// </summary>
        private void RefreshPageList(object sender, EntityEventArgs e) {
            // Changes made while a file loads are not recorded for undo.
            if (isLoading) return;
            // Begin and End bracket the single record as one group, and the source is cleared
            // before the group closes.
            undoManager.BeginGroup();
            undoManager.Record(ChangeKind.Add, e.Target(), e.Placement(), e.Target().ZIndex());
            undoManager.SetSource(null);
            undoManager.EndGroup();
            // Buttons are refreshed only after the group is closed, so they match the updated
            // history.
            UpdateButtonStates();
        }
        /// <summary>
        /// Records every shape in the event as removed from the sending group, all inside one undo
        /// group. The loop runs from the last entity to the first, so with three shapes the records
        /// are made for indices 2, 1 and 0. sender must be an ElementGroup, or the cast throws.
        /// </summary>
        private void RenderPageItems(object sender, EntityEventArgs e) {
            int n;
            Shape2 shape;

            undoManager.BeginGroup();
            n = e.Entities().Count - 1;
            while (n >= 0) {
                shape = e.Entities()[n];
                undoManager.Record(ChangeKind.Remove, shape, (ElementGroup)sender, shape.ZIndex());
                undoManager.SetSource(null);
                n--;
            }
            undoManager.EndGroup();
            UpdateButtonStates();
        }
        /// <summary>
        /// Resets the undo manager and refreshes the buttons to match.
        /// </summary>
        private void ResetView2() {
            undoManager.Reset();
            UpdateButtonStates();
        }
        /// <summary>
        /// Does nothing when no drawing is open. The drawing is invalidated after the dialog
        /// closes, whatever the dialog result. ExportToPdf and PrintDocument call this with null
        /// sender and args, so neither parameter may be read here.
        /// </summary>
        private void OpenSettings(object sender, System.Windows.RoutedEventArgs e) {
            ScriptListDialog dialog;

            if (changeTracker.HasDrawing()) {
                dialog = new ScriptListDialog(drawing.GetPages());
                dialog.Title = ValueConverter.ToText(SpriteRenderer.GetHeaderContent(openMenuItem, 271, 297), 555, 631);
                dialog.ShowDialog();
                // OK releases the replaced pages' frames; the drawing is redrawn so the canvas
                // shows the new pages' frames.
                drawing.Invalidate();
            }
        }
        private void ExportToPdf(object sender, System.Windows.RoutedEventArgs e) {
            string path;

            Process process;

            if (changeTracker.HasDrawing()) {
                if (drawing.GetPages().Count > 0) {
                    // Pending edits are committed before any page is written, so the PDF contains
                    // them.
                    activeDocument.Commit();

                    // The temp directory is created, if needed, before the file path inside it is
                    // built.
                    path = AppPaths.GetTempDirectory();
                    FileHelper.CreateDirectory(path);
                    // The file name contains a newly generated id, so each export gets its own
                    // file.
                    path = SyntaxColorizer.JoinFour(path, StringDecoder.DecodeString5(1122166689), TORVITRO.Motion.MotionScript.Sanitize(ReportPage.NewUniqueId(672, 741).ToString(), 75, 122), StringDecoder.ResolveString2(2082974035), 919, 995);

                    // The preview object is created once and then kept for later exports.
                    if (this.pagePreview == null)
                        this.pagePreview = new PdfSharp.Forms.PagePreview();
                    BuildPdfDocument(path);
                    activeDocument.OnInvalidate();
                    try {
                        // The file is opened only if it exists. The loop then polls every 2000 ms
                        // until the started process exits, so this method does not return until
                        // that process ends.
                        if (ScriptEditorWindow.FileExists(path, 1009, 990)) {
                            process = ReportClient.StartProcess(path, 695, 728);
                            while (!RulerElement.HasProcessExited(process, 339, 340))
                                Initializer.Sleep(2000);
                        }
                    }
                    catch {
                        // Any exception while checking, starting or waiting for the process ends
                        // in this error box. BuildPdfDocument runs outside the try, so its
                        // failures propagate instead.
                        ArcShape2.ShowMessage(
                            this.documentManager.GetText(StringDecoder.ResolveString(1296867208)),
                             this.applicationTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, 463, 393);
                    }
                    // Focus returns to the window both after the process exits and after the error
                    // box.
                    this.Focus();
                } else {
                    // With a drawing open but no pages, the user is told and then sent to the page
                    // dialog.
                    System.Windows.MessageBox.Show(this.documentManager.GetText(StringDecoder.ResolveString3(1195819830)), this.applicationTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    OpenSettings(null, null);
                }
            }
        }
        private void PrintDocument(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Forms.PrintDialog dialog;

            System.Drawing.Printing.PrintDocument document;

            if (changeTracker.HasDrawing()) {
                if (drawing.GetPages().Count > 0) {
                    try {
                        dialog = new System.Windows.Forms.PrintDialog();
                        // The dialog starts from the printer settings chosen the last time.
                        ColorPickerDialog.SetPrinterSettings(dialog, printerSettings, 367, 361);
                        if (DialogResultReader.ShowDialog(dialog, 175, 239) == System.Windows.Forms.DialogResult.OK) {
                            activeDocument.Commit();
                            // The chosen settings are stored back in the field, so the next print
                            // dialog opens with them.
                            printerSettings = LineRenderer2.GetPrinterSettings(dialog, 54, 10);

                            // ScriptState holds the number of pages still to print, and DrawPage
                            // uses it to pick a page and counts it down. It must be set before
                            // printing starts.
                            ScriptState = this.drawing.GetPages().Count;
                            document = new System.Drawing.Printing.PrintDocument();
                            BooleanEditor.SetPrinterSettings(document, printerSettings, 189, 142);
                            // DrawPage is the handler that renders each sheet.
                            TextPrintStyle.AttachPrintPageHandler(document, new System.Drawing.Printing.PrintPageEventHandler(DrawPage), 967, 987);
                            ParticleRenderNode.SetDocumentName(document, Normalizer.ToText(this.changeTracker.GetTitle()), 745, 671);
                            ContourMapView.Print(document, 441, 511);
                            activeDocument.OnInvalidate();
                        }
                    }
                    catch {
                        // A failure anywhere from creating the dialog to printing shows this
                        // message instead of propagating.
                        System.Windows.MessageBox.Show(
                            documentManager.GetText(StringDecoder.ResolveString3(1195819833)),
                            applicationTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    }
                } else {
                    System.Windows.MessageBox.Show(
                        documentManager.GetText(StringDecoder.Decode(1825513760)),
                        applicationTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    OpenSettings(null, null);
                }
            }
        }
        /// <summary>
        /// Renders one printed sheet. It picks page ScriptState - 1, so pages print from last to
        /// first: with three pages, the sheets show pages 2, 1 and 0. It sets the graphics unit to
        /// points and draws through an XGraphics sized to the page's paper.
        /// </summary>
        private void DrawPage(object sender, System.Drawing.Printing.PrintPageEventArgs e) {
            PrintSettings page;

            System.Drawing.Graphics graphics;

            double left, top, width, height;

            PdfSharp.Drawing.XGraphics xgraphics;

            page = this.drawing.GetPages()[this.ScriptState - 1];

            // Passed false for every sheet. Horizontal pages are turned by the rotation below
            // instead.
            MeshFace.SetPageLandscape(MultiSelectTreeView.GetPageSettings(e, 320, 347), false, 745, 650);

            graphics = PathHelper.GetGraphics(e, 826, 768);
            AngledLine.SetPageUnit(graphics, System.Drawing.GraphicsUnit.Point, 943, 995);

            left = 0;
            top = 0;

            width = 0;
            height = 0;

            // Width and height are taken in millimetres or, for any other unit, in inches.
            if (this.changeTracker.GetUnit() == TORVITRO.GraphicsUnit.Millimeter) {
                // Paper size is scaled by Zoom before conversion, so a 210 mm wide page at zoom 2
                // is sized as 420 mm, about 1190.55 points.
                width = (double)DirectoryHelper.ToPoints(GridColumnHelper.FromMillimeter(page.PaperWidth * page.Zoom, 68, 12), 288, 354);
                height = (double)DirectoryHelper.ToPoints(GridColumnHelper.FromMillimeter(page.PaperHeight * page.Zoom, 353, 297), 735, 669);
            } else {
                width = (double)DirectoryHelper.ToPoints(UnitConverter.FromInch(page.PaperWidth * page.Zoom, 68, 12), 288, 354);
                height = (double)DirectoryHelper.ToPoints(UnitConverter.FromInch(page.PaperHeight * page.Zoom, 353, 297), 735, 669);
            }
            xgraphics = StrokeBuilder.CreateXGraphics(graphics, new PdfSharp.Drawing.XSize(width, height), 262, 272);

            // The hard margin is divided by 100 before FromInch and then divided by Zoom. The
            // translation below multiplies by Zoom again, so a hard margin of 25 gives 0.25 in, 18
            // points, and an 18-point shift at any zoom.
            left = (double)DirectoryHelper.ToPoints(
                UnitConverter.FromInch(BufferBase.GetHardMarginX(MultiSelectTreeView.GetPageSettings(e, 469, 462), 418, 451) / 100f, 513, 570), 950, 1012) / page.Zoom;
            top = (double)DirectoryHelper.ToPoints(
                UnitConverter.FromInch(PointList.GetHardMarginY(MultiSelectTreeView.GetPageSettings(e, 102, 125), 321, 341) / 100f, 62, 5), 51, 113) / page.Zoom;

            if (this.changeTracker.GetUnit() == TORVITRO.GraphicsUnit.Millimeter) {
                // The page's own margins are not divided by Zoom, so the translation scales them.
                // A 10 mm margin, about 28.35 points, at zoom 2 shifts the content by about 56.7
                // points.
                left += (double)DirectoryHelper.ToPoints(GridColumnHelper.FromMillimeter(page.Margin, 691, 763), 65, 3);
                top += (double)DirectoryHelper.ToPoints(GridColumnHelper.FromMillimeter(page.Localizer, 584, 512), 282, 344);
            } else {
                left += (double)DirectoryHelper.ToPoints(UnitConverter.FromInch(page.Margin, 423, 412), 855, 789);
                top += (double)PdfSharp.Drawing.XUnit.FromInch(page.Localizer);
            }

            // XGraphics prepends each transform, so the drawing's coordinates are scaled first,
            // then rotated, then translated. The offsets therefore act in unscaled points.
            xgraphics.TranslateTransform(-left * page.Zoom, -top * page.Zoom);
            // Horizontal pages are rotated 90 degrees and moved back by the page height so the
            // rotated content lands on the sheet.
            if (page.Orientation == PririTra.PrintPageOrientation.Horizontal) {
                xgraphics.RotateTransform(90);
                xgraphics.TranslateTransform(-2 * left * page.Zoom, -height);
            }
            xgraphics.ScaleTransform(page.Zoom, page.Zoom);

            this.activeDocument.Draw(xgraphics, page.Zoom, new Rect(page.Margin, page.Localizer, page.OrientedWidth, page.OrientedHeight));

            // Counting down after each sheet ends the job when the counter reaches zero. With one
            // page, HasMorePages is false after the first call.
            ScriptState--;
            e.HasMorePages = ScriptState > 0;
        }
        /// <summary>
        /// Writes every page of the drawing into one PDF at path. Each page gets its orientation,
        /// and a size of the oriented width and height times Zoom. A per-page graphics context is
        /// offset by the margins and scaled by Zoom, the drawing is drawn into it, and renderEvent
        /// subscribers draw on top.
        /// </summary>
        private void BuildPdfDocument(string path) {
            PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument(path);
            // The document's creator is set to the product name.
            XamlGeneratedNamespace.GeneratedInternalTypeHelper.SetCreator(MultiSelectTreeView.GetDocumentInfo(document, 676, 676), AppPaths.GetProductName(), 181, 223);
            foreach (PrintSettings page in this.drawing.GetPages()) {
                PdfSharp.Pdf.PdfPage pdfPage = SegmentTransform.AddPageToDocument(document, 874, 784);
                ScrollModel.SetOrientation(pdfPage, page.Orientation == PririTra.PrintPageOrientation.Horizontal ? PdfSharp.PageOrientation.Landscape : PdfSharp.PageOrientation.Portrait, 327, 326);

                double left, top; // in points

                if (this.changeTracker.GetUnit() == TORVITRO.GraphicsUnit.Millimeter) {
                    // Margins are converted to points, so a 10 mm margin gives about 28.35, and
                    // the translation below multiplies this by Zoom.
                    left = (double)DirectoryHelper.ToPoints(GridColumnHelper.FromMillimeter(page.Margin, 405, 477), 71, 5);
                    top = (double)DirectoryHelper.ToPoints(GridColumnHelper.FromMillimeter(page.Localizer, 1013, 957), 312, 378);
                    SeriesStore.SetPageWidth(pdfPage, GridColumnHelper.FromMillimeter(page.OrientedWidth * page.Zoom, 186, 242), 926, 1019);
                    Vertex2.SetPageHeight(pdfPage, GridColumnHelper.FromMillimeter(page.OrientedHeight * page.Zoom, 991, 919), 844, 774);
                } else {
                    left = (double)DirectoryHelper.ToPoints(UnitConverter.FromInch(page.Margin, 621, 598), 1003, 937);
                    top = (double)DirectoryHelper.ToPoints(UnitConverter.FromInch(page.Localizer, 46, 21), 128, 194);
                    SeriesStore.SetPageWidth(pdfPage, UnitConverter.FromInch(page.OrientedWidth * page.Zoom, 50, 9), 70, 35);
                    Vertex2.SetPageHeight(pdfPage, NavigatorPanel.ToXUnit((double)DirectoryHelper.ToPoints(UnitConverter.FromInch(page.OrientedHeight, 418, 409), 65, 3) * page.Zoom, 768, 853), 938, 992);
                }

                // A new graphics context is created for each page, so transforms never carry over
                // between pages.
                PdfSharp.Drawing.XGraphics graphics = PdfSharp.Drawing.XGraphics.FromPdfPage(pdfPage);
                graphics.TranslateTransform(-left * page.Zoom, -top * page.Zoom);
                graphics.ScaleTransform(page.Zoom, page.Zoom);

                this.changeTracker.GetDrawing().Draw(graphics, page.Zoom, new Rect(page.Margin, page.Localizer, page.OrientedWidth, page.OrientedHeight));

                // Subscribers receive the page's graphics after the drawing, with the same
                // translation and scale still in effect.
                if (this.renderEvent != null)
                    this.renderEvent.Invoke(graphics);
            }
            // PdfSharp writes a document created with a path when it is closed. Close is skipped
            // when there are no pages, a case ExportToPdf already rules out before calling.
            if (this.drawing.GetPages().Count > 0)
                document.Close();
        }
        private void OnSettingsChanged(object sender, EventArgs e) {
            ShowScriptTarget(null, false);
        }
        /// <summary>
        /// The two branches mirror each other for CollectionHelper, openMenuItem, the camera
        /// service, the command router and the undo and attribute menu items. Only leaving edit
        /// mode refreshes the change tracker, rebinds the active drawing, and hides the page setup,
        /// data link and attribute menu items.
        /// </summary>
        private void SetEditMode2(bool enable = true) {
            if (enable) {
                EventRaiser.SetEnabled(this.CollectionHelper, false, 331, 314);
                EventRaiser.SetEnabled(this.openMenuItem, true, 180, 197);
                if (this.documentPanel != null)
                    this.documentPanel.UpdateItemVisibility();
                this.cameraService.Freeze();
                ScriptItemsWindow.SetVisibility(undoMenuItem, System.Windows.Visibility.Visible, 316, 299);
                ScriptItemsWindow.SetVisibility(firstSeparator, System.Windows.Visibility.Visible, 548, 563);
                this.commandRouter.Attach();
                EventRegistry.SetHeader(this.clearLogMenuItem, StringDecoder.DecodeString(1266591649), 631, 602);
                ScriptItemsWindow.SetVisibility(attributeEditMenuItem, System.Windows.Visibility.Visible, 40, 63);
                ScriptItemsWindow.SetVisibility(attributeSyncMenuItem, System.Windows.Visibility.Visible, 364, 379);
                ScriptItemsWindow.SetVisibility(attributeSeparator, System.Windows.Visibility.Visible, 683, 700);
            } else {
                EventRaiser.SetEnabled(this.CollectionHelper, true, 512, 625);
                EventRaiser.SetEnabled(this.openMenuItem, false, 293, 340);
                if (this.documentPanel != null)
                    this.documentPanel.RefreshLayout();
                this.cameraService.Unfreeze();
                ScriptItemsWindow.SetVisibility(undoMenuItem, System.Windows.Visibility.Collapsed, 110, 121);
                ScriptItemsWindow.SetVisibility(firstSeparator, System.Windows.Visibility.Collapsed, 668, 651);
                this.commandRouter.Detach();
                // Refresh and rebind run only when a tracker exists, and Draft then mirrors
                // whether a drawing is open.
                if (this.changeTracker != null) {
                    this.changeTracker.Refresh(true);
                    BindActiveDrawing();
                    this.cadScriptInterface.Draft = this.changeTracker.HasDrawing();
                }
                EventRegistry.SetHeader(this.clearLogMenuItem, StringDecoder.DecryptString(65596998), 130, 175);

                // The enable branch never shows pageSetupMenuItem, dataLinkMenuItem and
                // attributeMenuItem again, so they stay hidden after leaving edit mode.
                attributeEditMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                attributeSyncMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                attributeSeparator.Visibility = System.Windows.Visibility.Collapsed;
                pageSetupMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                dataLinkMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                attributeMenuItem.Visibility = System.Windows.Visibility.Collapsed;
            }
            // This check runs after either branch, so with index 16 present or while busy, the
            // title and path are replaced both on entering and on leaving edit mode.
            if (this.DocumentController.ContainsIndex(16) || this.isBusy) {
                this.applicationTitle = StringDecoder.DecodeString(1266591648);
                this.currentPath2 = StringDecoder.DecodeString4(877434249);
            }
        }
        /// <summary>
        /// Unlike CancelEdit, this also hides clearLogMenuItem. The enable branch changes only that
        /// item's header, not its visibility.
        /// </summary>
        private void ExitEditMode() {
            SetEditMode2(false);
            ScriptItemsWindow.SetVisibility(clearLogMenuItem, System.Windows.Visibility.Collapsed, 967, 976);
        }
        private void EnterEditMode(object sender, System.Windows.RoutedEventArgs e) {
            SetEditMode2(true);
        }
        private void CancelEdit(object sender, System.Windows.RoutedEventArgs e) {
            SetEditMode2(false);
        }
        /// <summary>
        /// Rebuilds the submenu from recentFiles2 in list order, one item per entry, with the entry
        /// as its header. The submenu is shown when at least one item was added. With an empty list
        /// it is cleared but keeps its previous visibility.
        /// </summary>
        private void PopulateMenu() {
            ItemSection.ClearItems(MainWindow.GetItems(replaceMenuItem, 215, 153), 774, 791);
            foreach (string name in recentFiles2) {
                System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
                EventRegistry.SetHeader(item, name, 215, 250);
                ClickBinder.AddClick(item, new RoutedEventHandler(OnMenuItemClick3), 727, 655);

                HeightMapBuilder.AddItem(MainWindow.GetItems(replaceMenuItem, 168, 230), item, 613, 604);
            }
            if (replaceMenuItem.Items.Count > 0)
                replaceMenuItem.Visibility = System.Windows.Visibility.Visible;
        }
        private void OnMenuItemClick3(object sender, System.Windows.RoutedEventArgs e) {
            // The header text is used as the path to open, so it must stay the full string taken
            // from recentFiles2.
            this.OpenDocument(SpriteRenderer.GetHeaderContent((System.Windows.Controls.MenuItem)sender, 366, 328).ToString());
        }
    }
}
