/*
 * Shows a label next to a lamp whose fill switches between two brushes from the control's own
 * resources. SetHighlighted stores the flag and repaints at once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    public partial class StatusIndicator : UserControl
    {
        bool highlighted = false;

        public bool GetHighlighted()
        {
            return highlighted;
        }

        public void SetHighlighted(bool value)
        {
            highlighted = value;
            UpdateLamp();
        }

        public object LabelContent { get { return statusLabel.Content; } set { statusLabel.Content = value; } }
        public StatusIndicator()
        {
            InitializeComponent();

            // Paints the lamp in its not-highlighted state from the start.
            UpdateLamp();
        }

        void UpdateLamp()
        {
            // The resources must contain Brush values under both keys.
            if (highlighted)
                statusLamp.Fill = (Brush)Resources["ↁ"];
            else
                statusLamp.Fill = (Brush)Resources["ↂ"];
        }
    }
}
