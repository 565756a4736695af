/*
 * Adds private helpers to the FilterPanel partial class, each forwarding to one other panel
 * member, plus two static helpers that test or read editor text.
 */
namespace Geometry {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    
    /// <summary>
    /// Interaction logic for FilterPanel.xaml
    /// </summary>
    public partial class FilterPanel : System.Windows.Controls.ContentControl {
        
        private void InitializeLayout() {
            this.RefreshDisplay();
        }

        private void ConnectControl() {
            this.OnStopRequested(-1);
        }

        private void HandleLoaded() {
            this.OnStopClicked(null, null);
        }

        private void ResetView() {
            this.ResetSession();
        }

        /// <summary>
        /// Only the string is checked; b and c are ignored, so null and empty both count as blank.
        /// </summary>
        internal static bool IsTextBlank(string a, int b, int c) {
            return string.IsNullOrEmpty(a);
        }

        /// <summary>
        /// Returns the editor's whole text; b and c are unused.
        /// </summary>
        internal static string GetEditorText(global::ICSharpCode.AvalonEdit.TextEditor a, int b, int c) {
            return a.Text;
        }
    }
}
