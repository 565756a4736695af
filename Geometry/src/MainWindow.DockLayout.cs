/*
 * Moves a single panel between two hosts depending on a setting read from the active settings
 * object. When that flag is on and a dialog is open, the panel is shown compactly inside the
 * controller's root grid. Otherwise it goes back into a dockable pane at full size.
 */
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using AvalonDock;
using TORVITRO.Motion;

namespace Geometry {

    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class MainWindow : Window {
        private bool isBusy;
        private TreeViewItem selectedTreeItem;
        private GCodeGenerator dockHost;
        private Menu mainMenu;
        private MenuItem editMenuItem2;
        private MenuItem saveMenuItem;
        private MenuItem openMenuItem2;
        private MenuItem redoMenuItem;
        private MenuItem menuItem21;
        private MenuItem editMenuItem;
        private MenuItem alignBottomMenuItem;
        private MenuItem menuItem116;
        private SettingsStore2 activeScript;
        private DrawingDocument dialogService;
        private bool isInteractive;
        private DockableContent consolePanel;
        private ColorPickerControl documentController;
        private MotionScript motionScript;
        private NavigationPanel documentModel2;
        private ItemTreePanel bookmarkPanel;
        private UndoRedoHistory breakpointManager;
        private PrinterSettings printerSettings;

        /// <summary>
        /// Does nothing when no settings object is set; otherwise the flag (default false) decides
        /// which host gets the panel.
        /// </summary>
        private void ApplyDockLayout() {
            if (activeScript == null) {
                return;
            }

            if (activeScript.GetBool(StringDecoder.DecodeString4(1467999098), false)
                && dialogService != null
                && dialogService.IsOpen()) {
                // A WPF element can have only one parent, so the panel is detached from the pane
                // before it goes into the grid.
                consolePanel.Content = null;
                // The Contains check keeps repeated calls from adding the panel twice; for
                // example, a window FontSize of 14 becomes 12.
                if (!documentController.RootGrid.Children.Contains(bookmarkPanel)) {
                    bookmarkPanel.FontSize = FontSize - 2d;
                    bookmarkPanel.ApplyScale(0.8);
                    documentController.RootGrid.Children.Add(bookmarkPanel);
                    Grid.SetColumn(bookmarkPanel, 0);
                    Grid.SetColumnSpan(bookmarkPanel, 2);
                    Grid.SetRow(bookmarkPanel, 2);
                }
                if (consolePanel != null) {
                    consolePanel.Hide();
                }
                return;
            }

            // The panel is removed from the grid first so it can become the pane's Content.
            if (documentController.RootGrid.Children.Contains(bookmarkPanel)) {
                documentController.RootGrid.Children.Remove(bookmarkPanel);
            }
            consolePanel.Content = bookmarkPanel;
            // Restores the window's font size and full scale after the compact mode.
            bookmarkPanel.FontSize = FontSize;
            bookmarkPanel.ApplyScale(1d);
        }
    }
}
