/*
 * Modal confirmation window; setting DialogResult from OK or Cancel closes it and becomes the
 * return value of ShowDialog.
 */
using System.Windows;

namespace Geometry {

    public partial class ConfirmDialog : Window {

        public ConfirmDialog() {
            this.InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }
    }
}
