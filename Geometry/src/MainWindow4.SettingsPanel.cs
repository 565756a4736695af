/*
 * Builds the settings panel inside the document host the first time it is shown, loading form
 * values, applying saved scale and header-row size, wiring events and handlers, and restoring a
 * tracked view. It returns false right after a successful build, and true when the panel already
 * existed or when building failed and the window was closed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace Geometry
{
    public partial class MainWindow4 : Window
    {
        private bool TryInitialize()
        {
            this.ShowDocument(this.documentContent);
            // The null check means construction runs once; later calls only show the document
            // content.
            if (this.documentPanel == null)
            {
                try
                {
                    this.documentPanel = new SettingsPanel();
                    this.documentPanel.SetViewModel(this.canvas);
                    this.documentPanel.LoadFormValues();
                    // Playing stays off while values load and labels initialize, and is switched
                    // back on once handlers are attached.
                    this.documentPanel.SetPlaying(false);
                    // Both scale factors default to 0.9 when no saved value exists.
                    this.documentPanel.clipBorder.LayoutTransform = new global::System.Windows.Media.ScaleTransform(this.appController.GetDouble("scaleTransform", 0.9D), this.appController.GetDouble("scaleTransform1", 0.9D));
                    // The saved value is multiplied by 40, so the 0.9 default gives a 36-pixel row.
                    this.documentPanel.headerRow.Height = new global::System.Windows.GridLength(this.appController.GetDouble("panelLeftColumn.Width", 0.9D) * 40D);
                    this.documentContent.Content = this.documentPanel;
                    this.SubscribeEvents();
                    this.documentPanel.InitializeLabels();
                    var args = new object[1];
                    args[0] = "TorvaRio";
                    Logger.Log(args);
                    this.documentContent.Activate();
                    this.documentPanel.InvalidateVisual();
                    this.documentPanel.InitializeHandlers();
                    this.UpdateViewMenuState();
                    this.documentPanel.SetPlaying(true);

                    if (this.changeTracker != null)
                    {
                        // A saved view replaces the fresh state and leaves the panel not playing.
                        if (this.changeTracker.GetSavedView() != null)
                        {
                            this.canvas.Tracker.ApplyView(this.changeTracker.GetSavedView());
                            this.documentPanel.SetPlaying(false);
                        }
                    }
                    return false;
                }
                catch
                {
                    // Any exception during setup shows a localized error and closes the window,
                    // after which execution reaches the final return true.
                    global::System.Windows.MessageBox.Show(
                        this.documentManager.GetString("ApplicationCreationFailed"),
                        this.applicationTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                    Close();
                }
            }
            return true;
        }
    }
}
