/*
 * Modal input dialog that collects a name and a value and reports OK versus cancel through
 * DialogResult. The button handlers set or leave the accepted flag and then close, and the closing
 * handler copies that flag into DialogResult. Toggling the option check collapses or restores two
 * detail rows, then recomputes the window height from measured row heights.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    public partial class InputDialog3 : Window
    {
        /// <summary>
        /// Stays false unless OK is clicked, so closing by Cancel or the title bar yields
        /// DialogResult false.
        /// </summary>
        private bool accepted;

        public string GetNameText()
        {
            return nameBox.Text;
        }

        public string GetValueText()
        {
            return valueBox.Text;
        }

        public InputDialog3()
        {
            InitializeComponent();
            // An OS name that, upper-cased, contains the decoded marker gets a tool-window style;
            // UpdateHeight checks the same condition.
            if (SystemInfo.GetOsName().ToUpper().Contains(StringDecoder.DecodeString4(978986940)))
            {
                WindowStyle = WindowStyle.ToolWindow;
            }
            ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            okButton.Content = DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978986915));
            cancelButton.Content = DocumentManager.Catalog.Translate(StringDecoder.DecryptString4(1188681594));
            titleLabel.Content = DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595533));
            statusLabel.Content = DocumentManager.Catalog.Translate(StringDecoder.ResolveCachedString(1265196982));
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // Must be set before Close, because Close raises OnClosing, which reads this flag.
            this.accepted = true;
            Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            DialogResult = accepted;
        }

        private void OnOptionChanged(object sender, RoutedEventArgs e)
        {
            bool? isChecked = optionCheck.IsChecked;
            // Read-only only when IsChecked is false; a null (indeterminate) state leaves the box
            // editable.
            inputBox.IsReadOnly = !isChecked.GetValueOrDefault() && isChecked.HasValue;
            if (inputBox.IsReadOnly)
            {
                inputBox.Text = StringDecoder.DecodeString3(1596659218);
                detailsGrid.RowDefinitions[1].Height = new GridLength(0.0);
                detailsGrid.RowDefinitions[2].Height = new GridLength(0.0);
            }
            else
            {
                detailsGrid.RowDefinitions[1].Height = GridLength.Auto;
                detailsGrid.RowDefinitions[2].Height = GridLength.Auto;
            }
            UpdateHeight();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.UpdateHeight();
        }

        private void UpdateHeight()
        {
            ControlHelpers.Initialize();
            RowDefinitionCollection rows = rootGrid.RowDefinitions;
            // Sums rows 0–2, 4 and 5 of rootGrid, leaving out row 3, plus a 15-unit margin; it
            // depends on layout having produced ActualHeight.
            Height = rows[0].ActualHeight + rows[1].ActualHeight + rows[2].ActualHeight + rows[4].ActualHeight + rows[5].ActualHeight + 15.0;
            if (SystemInfo.GetOsName().ToUpper().Contains(StringDecoder.DecodeString4(978986940)))
            {
                Height += 15.0;
            }
        }
    }
}
