/*
 * A WPF dialog that shows translated text on its labels, options and buttons, and reports the
 * user's choice through DialogResult: true for OK, false for Cancel. The configuration value for
 * the current settings is read twice, once at construction to choose the window style and again on
 * load to adjust the height.
 */
using System.Windows;

namespace Geometry {
    /// <summary>
    /// Interaction logic for SettingsDialog.xaml
    /// </summary>
    public partial class SettingsDialog : Window {
        public SettingsDialog() {
            InitializeComponent();
            if (ConfigReader.GetValue(AppSettings.Current()).Contains("showin_taskbar")) {
                // ToolWindow is applied only when the configuration value contains
                // "showin_taskbar"; otherwise the style from the XAML stays.
                WindowStyle = WindowStyle.ToolWindow;
            }
            // This must follow InitializeComponent, because the named controls exist only after
            // it.
            this.LocalizeControls();
        }

        private void LocalizeControls() {
            headerLabel.Content = Localizer.Creator.Translate("CUT_TOOL_DIA");
            optionOneRadio.Content = Localizer.Creator.Translate("CUT_TOOL_DIA");
            optionTwoRadio.Content = Localizer.Creator.Translate("TAB_COUNT");
            firstCheckBox.Content = Localizer.Creator.Translate("TAB_THICKNESS");
            okButton.Content = Localizer.Creator.Translate("ok");
            cancelButton.Content = Localizer.Creator.Translate("cancel");
            secondCheckBox.Content = Localizer.Creator.Translate("VERT_OR_HORZ");
            descriptionLabel.Content = Localizer.Creator.Translate("CUT_ON_OR_OFF");
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) {
            // The caller of ShowDialog receives this value once the window closes.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            if (ConfigReader.GetValue(AppSettings.Current()).Contains("debug")) {
                // Height is reduced only when the configuration value contains "debug"; for
                // example, a window 300 high becomes 280.
                Height -= 20.0;
            }
        }
    }
}
