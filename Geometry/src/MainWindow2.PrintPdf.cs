/*
 * Prints and exports the document's pages, switches the menus between editor and non-editor
 * layouts, keeps the recent-files menu, and reloads license features. Printing shows a printer
 * dialog and then lets a PrintDocument call PrintPage once per sheet. PrintClicked sets the
 * pageCount field and PrintPage counts it down, so pages come out from last to first. PrintPage
 * and ExportToPdf both turn page sizes and offsets from the document unit (millimetres or inches)
 * into points, shift the origin by the negated offsets and apply the page scale before drawing.
 * AddRecentFile keeps a most-recent-first list of at most ten paths and rebuilds the menu from it.
 */
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Drawing;

using PrintDialog = System.Windows.Forms.PrintDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow2 : Window
    {
        //-------------------------------------------
        // File menu command handlers
        //-------------------------------------------

        private void PrintClicked(object sender, RoutedEventArgs e)
        {
            // Printing goes ahead only when dockHost reports draft; otherwise the click does
            // nothing.
            if (!dockHost.IsDraft())
                return;

            // check if we have any content
            if (documentTree.GetPages().Count > 0)
            {
                try
                {
                    // Create top level objects
                    PrintDialog pd = new PrintDialog();
                    // Pre-filling the dialog with the stored settings carries the last printer
                    // choice over to the next print.
                    pd.PrinterSettings = printerSettings;
                    // Cancelling returns before activeTask.Finish, so the task is left as it was.
                    if (pd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        return;

                    activeTask.Finish();

                    printerSettings = pd.PrinterSettings;
                    // pageCount must be set before Print, because PrintPage uses it as its index
                    // and countdown.
                    pageCount = documentTree.GetPages().Count;

                    PrintDocument printDocument = new PrintDocument();

                    // Print the document using the new settings
                    printDocument.PrinterSettings = printerSettings;
                    // A new PrintDocument is made on each call, so this handler is attached once
                    // per print job.
                    printDocument.PrintPage += new PrintPageEventHandler(PrintPage);
                    printDocument.DocumentName = ConversionHelpers.GetFileName(dockHost.GetFilePath());
                    // Print raises PrintPage again and again until a call sets HasMorePages to
                    // false.
                    printDocument.Print();

                    activeTask.OnUpdate();
                }
                catch
                {
                    // Any exception from the dialog, Finish or printing ends up here and skips
                    // activeTask.OnUpdate.
                    System.Windows.MessageBox.Show(localizer.Translate((object)StringDecoder.DecryptString3(871139859)), appTitle2, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                // With no pages, the error is shown and the preview is opened instead.
                System.Windows.MessageBox.Show(localizer.Translate((object)StringDecoder.DecryptString4(1188681274)), appTitle2, MessageBoxButton.OK, MessageBoxImage.Error);
                OnPreviewClicked(null, null);
            }
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            // The index counts down from the last page: with 3 pages the calls use indices 2, 1
            // and then 0.
            PageSetup pageInfo = documentTree.GetPages()[pageCount - 1];

            PrintDocument doc = (PrintDocument)sender;

            // The sheet is always fed portrait; horizontal pages are turned by the rotate
            // transform further down.
            e.PageSettings.Landscape = false;

            System.Drawing.Graphics graphics = e.Graphics;
            // Measuring in points makes the GDI+ units match the XUnit values computed below.
            graphics.PageUnit = System.Drawing.GraphicsUnit.Point;

            double left = 0, top = 0;

            double width = 0, height = 0;

            // Width and height are taken from the paper sides in the document unit. They set the
            // XGraphics size and the landscape shift below.
            if (dockHost.GetUnit() == TORVITRO.GraphicsUnit.Millimeter)
            {
                // The width comes from the short paper side times the scale; for example, a 210 mm
                // side at scale 1 gives about 595.3 pt.
                width = (double)XUnit.FromMillimeter(pageInfo.GetPaperShortSide() * pageInfo.GetScale());
                height = (double)XUnit.FromMillimeter(pageInfo.GetPaperLongSide() * pageInfo.GetScale());
            }
            else
            {
                width = (double)XUnit.FromInch(pageInfo.GetPaperShortSide() * pageInfo.GetScale());
                height = (double)XUnit.FromInch(pageInfo.GetPaperLongSide() * pageInfo.GetScale());
            }

            XGraphics gfx = XGraphicsGdi.FromGraphics(graphics, new XSize(width, height));
            left = (double)XUnit.FromInch(e.PageSettings.HardMarginX / 100f) / pageInfo.GetScale();
            top = (double)XUnit.FromInch(e.PageSettings.HardMarginY / 100f) / pageInfo.GetScale();

            if (dockHost.GetUnit() == TORVITRO.GraphicsUnit.Millimeter)
            {
                // The page offsets are added in the document unit, so they are multiplied by the
                // scale when the origin is translated.
                left += (double)XUnit.FromMillimeter(pageInfo.GetOffsetX());
                top += (double)XUnit.FromMillimeter(pageInfo.GetOffsetY());
            }
            else
            {
                left += (double)XUnit.FromInch(pageInfo.GetOffsetX());
                top += (double)XUnit.FromInch(pageInfo.GetOffsetY());
            }

            // The translation comes before the rotation and scaling, so it acts in unscaled device
            // points.
            gfx.TranslateTransform(-left * pageInfo.GetScale(), -top * pageInfo.GetScale());

            if (pageInfo.GetPaperOrientation() == PririTra.PrintPageOrientation.Horizontal)
            {
                //rotate
                gfx.RotateTransform(90d);
                // After the 90° turn the axes are swapped. The -height term moves the rotated
                // drawing back onto the sheet, and the x term applies the margin and offset shift
                // along the rotated axis.
                gfx.TranslateTransform(-2d * left * pageInfo.GetScale(), -height);
            }

            // Scaling last makes it apply to every coordinate that Draw produces.
            gfx.ScaleTransform(pageInfo.GetScale(), pageInfo.GetScale());

            // The rectangle is in document units and gives the part of the drawing that this page
            // covers.
            activeTask.Draw(gfx, pageInfo.GetScale(), new Rect(pageInfo.GetOffsetX(), pageInfo.GetOffsetY(), pageInfo.GetWidth(), pageInfo.GetHeight()));

            pageCount--;
            // After the call that prints index 0, pageCount reaches 0 and printing stops.
            e.HasMorePages = pageCount > 0;
        }

        private void ExportToPdf(string path)
        {
            // The document is bound to the output path and is written there when it is closed.
            PdfDocument doc = new PdfDocument(path);
            doc.Info.Creator = CodeChecker.Instance.GetDescription();

            foreach (PageSetup pageInfo in documentTree.GetPages())
            {
                PdfSharp.Pdf.PdfPage page = doc.AddPage();

                // Vertical maps to portrait and any other orientation maps to landscape.
                page.Orientation = pageInfo.GetPaperOrientation() == PririTra.PrintPageOrientation.Vertical ? PageOrientation.Portrait : PageOrientation.Landscape;

                // The millimetre values are computed first and are replaced below when the
                // document unit is inches.
                double left = (double)XUnit.FromMillimeter(pageInfo.GetOffsetX());
                double top = (double)XUnit.FromMillimeter(pageInfo.GetOffsetY());

                // The page size is the drawing size times the scale; for example, 100 mm at scale
                // 2 gives 200 mm, about 566.9 pt.
                page.Width = XUnit.FromMillimeter(pageInfo.GetWidth() * pageInfo.GetScale());
                page.Height = XUnit.FromMillimeter(pageInfo.GetHeight() * pageInfo.GetScale());

                if (dockHost.GetUnit() == TORVITRO.GraphicsUnit.Inch)
                {
                    left = (double)XUnit.FromInch(pageInfo.GetOffsetX());
                    top = (double)XUnit.FromInch(pageInfo.GetOffsetY());

                    page.Width = XUnit.FromInch(pageInfo.GetWidth() * pageInfo.GetScale());
                    // Here the scale is applied after the conversion to points, which gives the
                    // same value as scaling the inches first.
                    page.Height = (double)XUnit.FromInch(pageInfo.GetHeight()) * pageInfo.GetScale();
                }

                XGraphics gfx = XGraphics.FromPdfPage(page);

                // Both offsets are negated here as in PrintPage, so the two outputs shift in the
                // same direction.
                gfx.TranslateTransform(-left * pageInfo.GetScale(), -top * pageInfo.GetScale());

                // Unlike PrintPage, no hardware margin or rotation is applied; landscape comes
                // from page.Orientation instead.
                gfx.ScaleTransform(pageInfo.GetScale(), pageInfo.GetScale());

                // The PDF is drawn from dockHost's view, while printing draws through activeTask.
                dockHost.GetView().Draw(gfx, pageInfo.GetScale(), new Rect(pageInfo.GetOffsetX(), pageInfo.GetOffsetY(), pageInfo.GetWidth(), pageInfo.GetHeight()));

                // The handler is called once per page, after the drawing.
                if (pageRenderHandler != null)
                    pageRenderHandler(gfx);
            }

            // Close writes the file, and it is only called when at least one page was added.
            if (documentTree.GetPages().Count > 0)
            {
                doc.Close();
            }
        }

        private void ResetPreviewState(object sender, EventArgs e)
        {
            RefreshDocument(null, false);
        }

        /// <summary>
        /// The two branches mirror each other; the code after them runs in both modes.
        /// </summary>
        private void SetEditMode(bool editMode = true)
        {
            //Editor Mode
            if (editMode)
            {
                // These two check marks are always set to opposite values.
                contextPropertiesItem.IsChecked = false;
                keymapMenuItem.IsChecked = true;

                if (scriptPanel != null)
                    scriptPanel.Refresh();

                deleteMenuItem.Visibility = System.Windows.Visibility.Visible;
                menuSeparator2.Visibility = System.Windows.Visibility.Visible;

                // Auto-recovery runs only while edit mode is on and is stopped when leaving it.
                autoRecoveryService.Start();

                alignBottomMenuItem.Header = StringDecoder.DecryptString3(871139858);
                importMenuItem2.Visibility = System.Windows.Visibility.Visible;
                contextLockItem.Visibility = System.Windows.Visibility.Visible;
                importSeparator.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                contextPropertiesItem.IsChecked = true;
                keymapMenuItem.IsChecked = false;

                if (scriptPanel != null)
                    scriptPanel.Refresh();

                deleteMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                menuSeparator2.Visibility = System.Windows.Visibility.Collapsed;

                autoRecoveryService.Stop();

                if (dockHost != null)
                {
                    // The result of ValidateRuleNineteen decides whether draft is switched on or
                    // off; after either choice cadScript.Draft is copied from dockHost.
                    if (CodeChecker.Instance.ValidateRuleNineteen())
                    {
                        dockHost.SetDraft(true);
                        RefreshDrawingState();
                        cadScript.Draft = dockHost.IsDraft();
                    }
                    else
                    {
                        dockHost.SetDraft(false);
                        RefreshDraftState();
                        cadScript.Draft = dockHost.IsDraft();
                    }
                }

                alignBottomMenuItem.Header = StringDecoder.DecodeString4(978986730);
                importMenuItem2.Visibility = System.Windows.Visibility.Collapsed;
                contextLockItem.Visibility = System.Windows.Visibility.Collapsed;
                importSeparator.Visibility = System.Windows.Visibility.Collapsed;

                // These three items are collapsed here, but the edit branch does not make them
                // visible again.
                exportMenuItem2.Visibility = System.Windows.Visibility.Collapsed;
                exportSeparator.Visibility = System.Windows.Visibility.Collapsed;
                importMenuItem1.Visibility = System.Windows.Visibility.Collapsed;
            }

            // In either mode, feature 16 or hasContourOption replaces the window title and
            // currentDirectory.
            if (history.HasFeature(16) || hasContourOption)
            {
                appTitle2 = StringDecoder.DecryptString4(1188681277);
                currentDirectory = StringDecoder.DecodeText(1401823212);
            }
        }

        private void HideEditor()
        {
            SetEditMode(false);
            // alignBottomMenuItem stays collapsed afterwards, because SetEditMode(true) only
            // changes its header.
            alignBottomMenuItem.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ShowEditorClicked(object sender, RoutedEventArgs e)
        {
            SetEditMode(true);
        }

        private void HideEditorClicked(object sender, RoutedEventArgs e)
        {
            SetEditMode(false);
        }

        private void BuildRecentMenu()
        {
            MenuItem mi, item;

            // The menu is cleared and rebuilt from recentFiles on every call, so its order always
            // follows the list.
            aboutMenuItem.Items.Clear();

            foreach (string file in recentFiles)
            {
                mi = new MenuItem();
                mi.Header = file;
                mi.Click += new RoutedEventHandler(RecentItemClicked);

                item = mi;

                aboutMenuItem.Items.Add(item);
            }

            // The menu is only made visible here; an empty list leaves its visibility as it was.
            if (aboutMenuItem.Items.Count > 0)
                aboutMenuItem.Visibility = System.Windows.Visibility.Visible;
        }

        private void RecentItemClicked(object sender, RoutedEventArgs e)
        {
            // The header holds the full path, so it can be passed straight to OpenFile.
            OpenFile(((MenuItem)sender).Header.ToString());
        }

        private void AddRecentFile(string path)
        {
            // Only paths that pass this affix check are recorded.
            if (!ShapeFileImporter.MatchesAffix(path, StringDecoder.DecodeString4(978986729), 546, 537))
                return;

            // Removing a duplicate moves it to the front: adding b to [a, b, c] gives [b, a, c].
            if (recentFiles.Contains(path))
                recentFiles.Remove(path);

            recentFiles.Insert(0, path);

            // The list holds at most ten entries; an eleventh path pushes out the oldest one.
            while (recentFiles.Count > 10)
                recentFiles.RemoveAt(recentFiles.Count - 1);

            BuildRecentMenu();
        }

        //------------------------------

        private void RefreshRequested(object sender, EventArgs e)
        {
            RefreshEditorState();
        }

        private void RefreshEditorState()
        {
            LicenseDevice device = new LicenseDevice();

            // Features are loaded only when a license file exists and is valid.
            if (device.LicenseFileExists() && device.IsLicenseValid())
            {
                history.LoadFeatures(device.GetLicenseIds().ToArray());

                isExporting = true;
                isDirty5 = false;

                // The first feature found in the order 15, 16, 17, 18 wins. For example, having
                // both 16 and 18 sets instanceCount to 16; with none of them, instanceCount stays
                // unchanged.
                if (history.HasFeature(15))
                {
                    instanceCount = 15;
                    history.Apply();
                }
                else if (history.HasFeature(16))
                {
                    instanceCount = 16;
                    history.Apply();
                }
                else if (history.HasFeature(17))
                {
                    instanceCount = 17;
                    history.Apply();
                }
                else if (history.HasFeature(18))
                {
                    instanceCount = 18;
                    history.Apply();
                }

                if (alignLeftMenuItem != null)
                    ShowSaveDialog();
            }
            else if (isExporting && alignLeftMenuItem != null)
            {
                // Without a valid license, the dialog is shown once for a previous export state.
                // isExporting is then cleared, so later calls do nothing.
                isExporting = false;
                ShowSaveDialog();
            }
        }
    }
}
