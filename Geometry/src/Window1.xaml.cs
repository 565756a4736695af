/*
 * A status control pairing a label with an ellipse whose fill marks the active or inactive state.
 * Setting IsActive repaints the ellipse at once, and the constructor paints the initial inactive
 * state.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry {

    public partial class StatusIndicator : UserControl {

        private bool isActive;

        public bool IsActive {
            get {
                return this.isActive;
            }
            set {
                this.isActive = value;
                this.UpdateIndicator();
            }
        }

        public object StatusText {
            get {
                return this.statusLabel.Content;
            }
            set {
                this.statusLabel.Content = value;
            }
        }

        public StatusIndicator() {
            this.InitializeComponent();
            this.UpdateIndicator();
        }

        private void UpdateIndicator() {
            if (this.isActive) {
                // Both brushes are looked up by key in this control's own resources, so those keys
                // must be defined there.
                this.statusEllipse.Fill = (Brush)this.Resources[StringDecoder.DecryptString2(920047063)];
            }
            else {
                this.statusEllipse.Fill = (Brush)this.Resources[StringDecoder.DecodeString3(1596659453)];
            }
        }
    }
}
