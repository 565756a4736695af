/*
 * Partial WPF ContentControl that switches three elements between Visible and Collapsed as one
 * group, loads its markup resource once, and turns handler names into delegates bound to the
 * control. The visibility result depends on both the caller's flag and a separate check.
 */
#pragma warning disable 1591

namespace Geometry {
    /// <summary>
    /// ColorPickerControl
    /// </summary>
    public partial class ColorPickerControl :
        global::System.Windows.Controls.ContentControl, global::System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// All three elements share one state; Collapsed also frees their layout space. For
        /// example, SetPanelsVisible(true) with a failing check still collapses all three.
        /// </summary>
        public void SetPanelsVisible(bool visible) {
            if (!visible) {
                this.ControlPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.FirstToggle.Visibility = System.Windows.Visibility.Collapsed;
                this.PlayToggle.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            // Reached only when visible is true, because the early return above skips the check
            // otherwise.
            if (!CodeChecker.Instance.ValidateRuleSixteen()) {
                this.ControlPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.FirstToggle.Visibility = System.Windows.Visibility.Collapsed;
                this.PlayToggle.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            this.ControlPanel.Visibility = System.Windows.Visibility.Visible;
            this.FirstToggle.Visibility = System.Windows.Visibility.Visible;
            this.PlayToggle.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Set before loading, so a second InitializeComponent call returns without reloading the
        /// resource.
        /// </summary>
        private bool contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringDecoder.DecryptString(428063102), System.UriKind.Relative);
            BufferList.LoadResource(this, resourceLocater, 656, 650);
        }

        /// <summary>
        /// Returns a delegate of delegateType for the named handler, with this instance as its
        /// target.
        /// </summary>
        internal global::System.Delegate CreateEventHandler(
            global::System.Type delegateType, string handler) {
            return NativeMethods.CreateDelegateFor(delegateType, this, handler, 245, 241);
        }
    }
}

#pragma warning restore 1591
