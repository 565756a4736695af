/*
 * Renders page layouts to a printer and to a PDF file, and switches the main window between
 * editing and non-editing menu states. Both output paths read page settings from the document
 * model's root group and convert origin and paper size from the dialog service's unit into points.
 * They then translate, optionally rotate, and scale the drawing surface before passing a renderer
 * the area in the settings' own units. Printing counts currentPageIndex down by one per PrintPage
 * event. Recent files live in entryLabels and are mirrored into a submenu.
 */
namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Windows;
    using System.Windows.Controls;
    using PdfSharp.Drawing;
    using PdfSharp.Pdf;

    public partial class MainWindow : Window {

        /// <summary>
        /// Each call prints the settings at index currentPageIndex - 1, so pages come out last to
        /// first; starting at 3, three events print indices 2, 1 and 0.
        /// </summary>
        private void OnPrintPage(object sender, PrintPageEventArgs e) {
            var settings = this.documentModel.GetRootGroup()[currentPageIndex - 1];
            e.PageSettings.Landscape = false;
            var graphics = e.Graphics;
            // Point units make the GDI surface agree with the XUnit values below, which are in
            // points.
            graphics.PageUnit = System.Drawing.GraphicsUnit.Point;
            double offsetX = 0;
            double offsetY = 0;
            double width = 0;
            double height = 0;
            // Width and height are converted from millimetres or inches to match the unit; height
            // also drives the landscape shift by -height.
            if (dialogService.GetUnit() == TORVITRO.GraphicsUnit.Millimeter) {
                width = (double)XUnit.FromMillimeter(settings.PaperWidth * settings.Scale);
                height = (double)XUnit.FromMillimeter(settings.PaperHeight * settings.Scale);
            } else {
                width = (double)XUnit.FromInch(settings.PaperWidth * settings.Scale);
                height = (double)XUnit.FromInch(settings.PaperHeight * settings.Scale);
            }
            var gfx = XGraphicsGdi.FromGraphics(graphics, new XSize(width, height));
            // HardMarginX and HardMarginY are hundredths of an inch, hence the division by 100.
            // Dividing by Scale cancels the later multiplication by Scale: a margin of 25 is 18
            // pt, becomes 9 at Scale 2, and shifts by 18 pt again.
            offsetX = (double)XUnit.FromInch(e.PageSettings.HardMarginX / 100f) / settings.Scale;
            offsetY = (double)XUnit.FromInch(e.PageSettings.HardMarginY / 100f) / settings.Scale;
            // The origin is added unscaled; multiplied by Scale in the translation, it moves the
            // scaled origin point onto the printable corner.
            if (dialogService.GetUnit() == TORVITRO.GraphicsUnit.Millimeter) {
                offsetX += (double)XUnit.FromMillimeter(settings.OriginX);
                offsetY += (double)XUnit.FromMillimeter(settings.OriginY);
            } else {
                offsetX += (double)XUnit.FromInch(settings.OriginX);
                offsetY += (double)XUnit.FromInch(settings.OriginY);
            }
            gfx.TranslateTransform(
                -offsetX * settings.Scale,
                -offsetY * settings.Scale
                );
            // For horizontal pages the surface is turned 90 degrees, then shifted by twice the
            // scaled horizontal offset and by the full paper height so the turned drawing lands on
            // the sheet.
            if (settings.Orientation == PririTra.PrintPageOrientation.Horizontal) {
                gfx.RotateTransform(90);
                gfx.TranslateTransform(
                    -2 * offsetX * settings.Scale,
                    -height
                    );
            }
            gfx.ScaleTransform(
                settings.Scale,
                settings.Scale
                );
            // The rectangle is passed in the settings' own units, not points, together with the
            // scale.
            statusBar.Render(
                gfx,
                settings.Scale,
                new Rect(
                    settings.OriginX,
                    settings.OriginY,
                    settings.EffectiveWidth,
                    settings.EffectiveHeight
                    )
            );
            // The job ends when the counter reaches zero, and the counter is left at zero
            // afterwards.
            currentPageIndex--;
            e.HasMorePages = currentPageIndex > 0;
        }

        /// <summary>
        /// Adds one PDF page per root-group entry, in group order. Each page is sized to the
        /// effective area times Scale, so it holds only the scaled drawing area.
        /// </summary>
        private void SavePdf(string path) {
            PdfDocument document = new PdfDocument(path);
            document.Info.Creator = AppInfo.GetName();
            foreach (var settings in this.documentModel.GetRootGroup()) {
                var page = document.AddPage();
                // Vertical maps to portrait; every other orientation becomes landscape.
                page.Orientation = (settings.Orientation == PririTra.PrintPageOrientation.Vertical ? PdfSharp.PageOrientation.Portrait : PdfSharp.PageOrientation.Landscape);
                // Millimetres are the default here, and only the Inch unit replaces them, unlike
                // the printing path, which tests for Millimeter.
                double originX = (double)XUnit.FromMillimeter(settings.OriginX);
                double originY = (double)XUnit.FromMillimeter(settings.OriginY);
                page.Width = XUnit.FromMillimeter(settings.EffectiveWidth * settings.Scale);
                page.Height = XUnit.FromMillimeter(settings.EffectiveHeight * settings.Scale);
                if (dialogService.GetUnit() == TORVITRO.GraphicsUnit.Inch) {
                    originX = (double)XUnit.FromInch(settings.OriginX);
                    originY = (double)XUnit.FromInch(settings.OriginY);
                    page.Width = XUnit.FromInch(settings.EffectiveWidth * settings.Scale);
                    page.Height = XUnit.FromInch(settings.EffectiveHeight * settings.Scale);
                }
                XGraphics gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                // Both shifts are negative here, as in the printing path.
                gfx.TranslateTransform(-originX * settings.Scale, -originY * settings.Scale);
                gfx.ScaleTransform(settings.Scale, settings.Scale);
                dialogService.GetLayout().Render(gfx, settings.Scale, new Rect(settings.OriginX, settings.OriginY, settings.EffectiveWidth, settings.EffectiveHeight));
                // Subscribers to previewRenderEvent draw on each page after the layout, with the
                // same translated and scaled surface.
                if (previewRenderEvent != null) {
                    previewRenderEvent(gfx);
                }
            }
            // With an empty root group no page is added and Close is not called.
            if (this.documentModel.GetRootGroup().Count > 0) {
                document.Close();
            }
        }

        private void OnPreviewRefresh(object sender, EventArgs e) {
            this.RefreshEditorState(null, false);
        }

        /// <summary>
        /// Passing true enables EventBinder, disables the HTML export item, shows the editing menu
        /// items and resumes layer panel updates. Passing false reverses these and pauses the layer
        /// panel.
        /// </summary>
        private void SetEditMode(bool editing = true) {
            if (editing) {
                this.exportHtmlMenuItem.IsEnabled = false;
                this.EventBinder.IsEnabled = true;
                if (this.documentRouter != null) {
                    this.documentRouter.UpdateVisibility();
                }
                this.documentController.SetLayoutExpanded();
                menuItem18.Visibility = Visibility.Visible;
                this.menuSeparator.Visibility = Visibility.Visible;
                this.layerPanel.ResumeUpdates();
                this.backgroundItem.Header = StringDecoder.DecodeString4(1467999049);
                this.menuItem150.Visibility = Visibility.Visible;
                this.menuItem151.Visibility = Visibility.Visible;
                this.dimensionSeparator.Visibility = Visibility.Visible;
            } else {
                this.exportHtmlMenuItem.IsEnabled = true;
                this.EventBinder.IsEnabled = false;
                if (this.documentRouter != null) {
                    this.documentRouter.RefreshVisibility();
                }
                this.documentController.SetLayoutCollapsed();
                menuItem18.Visibility = Visibility.Collapsed;
                this.menuSeparator.Visibility = Visibility.Collapsed;
                this.layerPanel.PauseUpdates();
                // Without a dialog service the draft handed to cadScript and the menu refresh are
                // skipped.
                if (this.dialogService != null) {
                    this.dialogService.SetEditing(true);
                    RefreshMenuState();
                    this.cadScript.Draft = this.dialogService.GetDraft();
                }
                this.backgroundItem.Header = StringDecoder.DecodeString2(1906432988);
                this.menuItem150.Visibility = Visibility.Collapsed;
                this.menuItem151.Visibility = Visibility.Collapsed;
                this.dimensionSeparator.Visibility = Visibility.Collapsed;
                // These three items are collapsed when leaving editing but are not made visible
                // again when entering it.
                this.continuousMenuItem2.Visibility = Visibility.Collapsed;
                this.menuSeparatorBottom.Visibility = Visibility.Collapsed;
                this.customZoomMenuItem.Visibility = Visibility.Collapsed;
            }
            // Runs on every call, in both modes, whenever export option 16 is present or saved
            // settings exist.
            if (this.exportOptions.ContainsIndex(16) || this.hasSavedSettings) {
                this.captionText = StringDecoder.DecodeString4(1467999048);
                this.baseTitle = StringDecoder.DecryptString2(687115433);
            }
        }

        /// <summary>
        /// Unlike OnExitEditMode, this also hides backgroundItem.
        /// </summary>
        private void ExitEditMode() {
            SetEditMode(false);
            this.backgroundItem.Visibility = Visibility.Collapsed;
        }

        private void OnEnterEditMode(object sender, RoutedEventArgs e) {
            SetEditMode(true);
        }

        private void OnExitEditMode(object sender, RoutedEventArgs e) {
            SetEditMode(false);
        }

        /// <summary>
        /// Rebuilds the submenu from entryLabels in list order. The menu is shown when it has items
        /// but never hidden here, so an empty list keeps its earlier visibility.
        /// </summary>
        private void PopulateRecentMenu() {
            this.cutMenuItem2.Items.Clear();
            foreach (var entry in this.entryLabels) {
                var item = new MenuItem();
                item.Header = entry;
                item.Click += new RoutedEventHandler(OnRecentItemClick2);
                this.cutMenuItem2.Items.Add(item);
            }
            if (this.cutMenuItem2.Items.Count > 0) {
                this.cutMenuItem2.Visibility = Visibility.Visible;
            }
        }

        private void OnRecentItemClick2(object sender, RoutedEventArgs e) {
            // The header holds the full path, so it is passed straight to OpenFile.
            this.OpenFile(((MenuItem)sender).Header.ToString());
        }

        /// <summary>
        /// Paths without the expected ending are ignored. A path already listed is moved to the
        /// front rather than duplicated.
        /// </summary>
        private void AddRecentFile(string path) {
            if (!path.EndsWith(StringDecoder.DecodeString3(1540053136))) {
                return;
            }
            if (this.entryLabels.Contains(path)) {
                this.entryLabels.Remove(path);
            }
            this.entryLabels.Insert(0, path);
            // Keeps at most 10 entries; adding an eleventh new path drops the oldest one at the
            // end.
            while (this.entryLabels.Count > 10) {
                this.entryLabels.RemoveAt(this.entryLabels.Count - 1);
            }
            PopulateRecentMenu();
        }

        private void OnWindowLoaded(object sender, EventArgs e) {
            LoadSettings();
        }

        /// <summary>
        /// With an existing and valid license, the option index map is filled from the hardware
        /// codes, isAutoSave2 is set and isPrinting is cleared. RunSaveWorkflow then runs only if
        /// colorMenuItem exists.
        /// </summary>
        private void LoadSettings() {
            HardwareLicense license = new HardwareLicense();
            if (license.LicenseExists() && license.IsValid()) {
                this.exportOptions.SetIndexMap(license.GetHardwareCodes().ToArray());
                this.isAutoSave2 = true;
                this.isPrinting = false;
                // Option 15 takes precedence: when both 15 and 16 are present, layoutMode becomes
                // 15.
                if (this.exportOptions.ContainsIndex(15)) {
                    this.layoutMode = 15;
                    this.exportOptions.MarkRegistration();
                } else if (this.exportOptions.ContainsIndex(16)) {
                    this.layoutMode = 16;
                    this.exportOptions.MarkRegistration();
                }
                if (this.colorMenuItem != null) {
                    RunSaveWorkflow();
                }
            } else if (this.isAutoSave2 && this.colorMenuItem != null) {
                this.isAutoSave2 = false;
                RunSaveWorkflow();
            }
        }
    }
}
