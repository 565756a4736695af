/*
 * Builds a settings panel on first use and places it inside the preview document, sizing it from
 * script-supplied values. The panel is kept inactive while it is bound, sized, wired and
 * refreshed, then switched on. It is switched off again when the dialog service already has an
 * active item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using WinForms = System.Windows.Forms;

using System.IO.Compression;
using Microsoft.Scripting.Hosting;
using IronPython.Hosting;
using IronRuby;
using System.Windows.Threading;

namespace Geometry
{
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Returns false only when the panel was just built. Returns true when the panel already
        /// existed, and also after a failed build has closed the window.
        /// </summary>
        private bool TryInitializeViewer()
        {
            this.ShowDocument(this.previewDocument);
            // This null check makes construction run once, so later calls only re-show the preview
            // document.
            if (documentRouter == null)
            {
                try
                {
                    documentRouter = new FilterPanel();
                    documentRouter.SetDataSource(documentView2);
                    documentRouter.LoadSettingsIntoView();
                    documentRouter.SetIsActive(false);
                    // Both scale factors fall back to 0.9 when the script supplies no value.
                    CurveAnnotation.SetLayoutTransform(documentRouter.balanceBorder, new System.Windows.Media.ScaleTransform(activeScript.GetDouble(StringDecoder.ResolveString(1017064932), 0.9), activeScript.GetDouble(StringDecoder.DecodeString(540081794), 0.9)), 982, 1007);
                    // The row height is the script value times 40, so the 0.9 default gives a
                    // height of 36.
                    GradientSeries.SetRowHeight(documentRouter.contentRow, new System.Windows.GridLength(activeScript.GetDouble(StringDecoder.DecryptString(1890623949), 0.9) * 40.0), 841, 791);
                    MainWindow3.SetContent(previewDocument, documentRouter, 744, 659);
                    WireToolbarEvents();
                    documentRouter.RefreshStatusLabels();
                    Logger2.Log(StringDecoder.DecodeString5(1434660622));
                    DockingGroup.ActivateContent(previewDocument, 191, 217);
                    RenderHost.InvalidateElement(documentRouter, 678, 730);
                    documentRouter.InitializeHandlers();
                    RefreshPanelVisibility();
                    documentRouter.SetIsActive(true);
                    if (this.dialogService != null)
                    {
                        if (this.dialogService.GetActiveItem() != null)
                        {
                            // The active item is pushed into the data source after activation, and
                            // the panel is then deactivated again.
                            documentView2.Pointer().SetItem(this.dialogService.GetActiveItem());
                            documentRouter.SetIsActive(false);
                        }
                    }
                    return false;
                }
                catch
                {
                    // Any exception during construction shows an error box and closes the window,
                    // and the method then returns true.
                    MessageBox.Show(localizer.Translate(StringDecoder.Decrypt(957506486)), captionText, MessageBoxButton.OK, MessageBoxImage.Hand);
                    Close();
                }
            }
            return true;
        }
    }
}
