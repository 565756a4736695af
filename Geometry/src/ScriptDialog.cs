/*
 * A modal window that reports through DialogResult whether its OK button closed it. On load, its
 * height is fitted to rows of the AppInfo grid, plus 20 when the controller name contains "GRBL",
 * which also forces a tool-window frame. Ctrl+Space switches between a borderless and a
 * tool-window frame and changes the height by 20 to match. Static helpers pass through a scene's
 * mesh, an element's margin or a control's font family.
 */
using PririTra.Script;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Geometry
{
    public partial class ScriptDialog : Window
    {
        /// <summary>
        /// Set only by the OK button and copied into DialogResult while closing, so every other way
        /// of closing gives false.
        /// </summary>
        private bool accepted;

        public ScriptDialog()
        {
            InitializeComponent();
            if (AppSettings.GetControllerName().ToUpper().Contains("GRBL"))
            {
                WindowStyle = WindowStyle.ToolWindow;
            }
            ApplyTexts();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (WindowStyle == WindowStyle.None)
                {
                    WindowStyle = WindowStyle.ToolWindow;
                    Height += 20;
                }
                else if (!AppSettings.GetControllerName().ToUpper().Contains("GRBL"))
                {
                    WindowStyle = WindowStyle.None;
                    Height -= 20;
                }
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        private void ApplyTexts()
        {
            okButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866868));
            // If either lookup on the button gives null or an empty string, the translated caption
            // is replaced by the fixed text "Next".
            if (CadScriptInterface.GetValue(okButton, 431, 435) == null || (string)CadScriptInterface.GetValue(okButton, 627, 623) == "")
            {
                okButton.Content = "Next";
            }
            cancelButton.Content = Localizer.ResourceLookup.Translate("Exit");
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            accepted = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BoundsMath.Refresh();
            AdjustHeight();
        }

        private void AdjustHeight()
        {
            // Row 1 is left out and 15 is added, so rows of 30, 40 and 25 give 110, or 130 with
            // GRBL.
            Height = AppInfo.RowDefinitions[0].ActualHeight
                     + AppInfo.RowDefinitions[2].ActualHeight + AppInfo.RowDefinitions[3].ActualHeight + 15;
            if (AppSettings.GetControllerName().ToUpper().Contains("GRBL"))
            {
                Height += 20;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The result is set from the flag here rather than in the click handlers, so closing
            // by any route sets it.
            DialogResult = accepted;
        }

        internal static Assimp.ManagedAssimp.Mesh GetMesh(Assimp.ManagedAssimp.Scene scene, int index, int key1, int key2)
        {
            return scene.getMesh(index);
        }

        internal static Thickness GetMargin(FrameworkElement element, int key1, int key2)
        {
            return element.Margin;
        }

        internal static System.Windows.Media.FontFamily GetFontFamily(Control control, int key1, int key2)
        {
            return control.FontFamily;
        }
    }
}
