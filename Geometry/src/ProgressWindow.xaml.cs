/*
 * A user control that shows an on/off state as a filled ellipse next to a caption label.
 * SetIsActive and SetChecked store the flag and repaint the ellipse at once, using one of two
 * brushes looked up in the control's resources. The constructor paints once after the components
 * load, so the default inactive state is visible from the start. Caption, Header and LabelHost all
 * work on the same label.
 */
using System.Windows.Controls;

namespace Geometry {
    /// <summary>
    /// A user control which displays an active or inactive state with a caption.
    /// </summary>
    public partial class StatusIndicator : UserControl {
        /// <summary>
        /// Defaults to false, so a new indicator shows the inactive brush until SetIsActive is
        /// called.
        /// </summary>
        bool isActive;

        public bool GetIsActive() {
            return this.isActive;
        }

        public void SetIsActive(bool value) {
            this.isActive = value;
            // Assigning the field does not repaint by itself, so UpdateState must follow every
            // change.
            this.UpdateState();
        }

        public object Caption {
            get { return this.StatusLabel.Content; }
            set { this.StatusLabel.Content = value; }
        }

        public StatusIndicator() {
            InitializeComponent();
            UpdateState();
        }

        void UpdateState() {
            if (this.isActive) {
                // The brush is found by key in this control's own Resources dictionary, and the
                // cast fails if that entry is not a Brush.
                this.StateEllipse.Fill = (System.Windows.Media.Brush)this.Resources[StringDecoder.DecryptString2(687115742)];
            }
            else {
                this.StateEllipse.Fill = (System.Windows.Media.Brush)this.Resources[StringDecoder.DecodeString2(1906432601)];
            }
        }

        internal static int ParseInt(string text, int key1, int key2)
        {
            return int.Parse(text);
        }

        /// <summary>
        /// Forwards to the active flag, so GetChecked and GetIsActive always agree.
        /// </summary>
        public bool GetChecked() {
            return this.GetIsActive();
        }

        public void SetChecked(bool value) {
            this.SetIsActive(value);
        }

        /// <summary>
        /// The caption label itself, for callers that set its content.
        /// </summary>
        public Label Header {
            get { return this.StatusLabel; }
        }

        public Label LabelHost {
            get { return this.StatusLabel; }
        }
    }
}
