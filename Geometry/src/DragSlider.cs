/*
 * A horizontal slider driven by the left mouse button. A press maps the pointer's x offset to a
 * value, scaled by max minus min over the control width, and moves the Pointer element. While the
 * button stays down, each mouse move repeats that mapping. new_position clamps both the pointer
 * and the value. Releasing the button or leaving the control ends the drag.
 */
using System.Timers;
using System.Reflection;
using System.Xml.Serialization;
using SlimDX;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry{
    /// <summary>
    /// Interaction logic for DragSlider.xaml
    /// </summary>
    public partial class DragSlider : System.Windows.Controls.UserControl {
        double min;
        double max;
        double val;
        double step;
        /// <summary>
        /// True only between a left-button press and its release or the pointer leaving;
        /// OnMouseMove changes val only while it is set.
        /// </summary>
        bool mouse;
        System.Windows.Point lastPosition;
        public DragSlider() {
            this.InitializeComponent();
            // min keeps its default of 0, so a new slider covers 0 to 255 and ignores moves of one
            // unit or less.
            this.max = 255;
            this.step = 1;
        }
        /// <summary>
        /// Places Pointer at lastPosition.X, held at least 4 pixels inside each end of TrackBorder.
        /// Reaching an end forces val to min or max, and val is then clamped to that range either
        /// way.
        /// </summary>
        void new_position(){
            var left = this.lastPosition.X;
            if (left < 4) {
                left = 4;
                this.val = this.min;
            }
            if (left > TrackBorder.ActualWidth - 4) {
                left = TrackBorder.ActualWidth - 4;
                this.val = this.max;
            }
            if (this.val < this.min) this.val = this.min;
            if (this.val > this.max) this.val = this.max;
            this.Pointer.RenderTransform = new TranslateTransform(left, 0);
        }
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e) {
            this.mouse = false;
            base.OnMouseLeave(e);
        }
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e) {this.mouse = true;
            this.lastPosition = e.GetPosition(this);
            // Skips the division until layout has given the control a nonzero width.
            if (this.ActualWidth > 0) {
                // Example: with min 0, max 255 and a 510-pixel-wide control, a press at x 255
                // gives val 127.5.
                this.val = this.lastPosition.X * (this.max - this.min) / this.ActualWidth;
                this.new_position();
            }
            base.OnMouseLeftButtonDown(e);
        }
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e) {
            this.mouse = false;
            base.OnMouseLeftButtonUp(e);
        }
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e) {
            var position = e.GetPosition(this);
            if (this.mouse && this.ActualWidth > 0) {
                var newValue = position.X * (this.max - this.min) / this.ActualWidth;
                // A move in either direction larger than one step changes val; a drag from 200
                // to 100 sets val to 100.
                if (System.Math.Abs(this.val - newValue) > this.step) this.val = newValue;
                this.new_position();
            }
            // Runs on every move, dragging or not, so the stored position and the logged value
            // follow the pointer.
            this.lastPosition = e.GetPosition(this);
            Logger2.Write(this.val);
            base.OnMouseMove(e);
        }

        internal static void SetControlBrush(System.Windows.Controls.Control control, System.Windows.Media.Brush brush, int key1, int key2)
        {
            control.Background = brush;
        }
    }
}
