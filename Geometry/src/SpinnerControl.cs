/*
 * A busy indicator of nine dots on a canvas, rotated 36 degrees at a time by a single
 * DispatcherTimer. Becoming visible starts a delay phase of IntervalMilliseconds. The first tick
 * of that phase switches the timer to rotation, at 6000 divided by Speed milliseconds, and makes
 * the control opaque. Becoming hidden or unloading the canvas stops the timer, detaches both
 * handlers and sets opacity to zero. Dot positions are laid out once, when the canvas loads.
 */
using System;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Geometry{
    /// <summary>
    /// Interaction logic for SpinnerControl.xaml
    /// </summary>
    public partial class SpinnerControl:UserControl {
        /// <summary>
        /// One timer serves both phases; the attached handler decides whether a tick ends the delay
        /// or rotates the dots.
        /// </summary>
        private readonly DispatcherTimer timer;
        public SpinnerControl() {
            this.InitializeComponent();
            timer = new DispatcherTimer(
            DispatcherPriority.Normal, this.Dispatcher);
        }
        /// <summary>
        /// Delay before the spinner appears, 1000 ms by default.
        /// </summary>
        public static readonly DependencyProperty IntervalMillisecondsProperty = DependencyProperty.Register(StringDecoder.DecryptString2(687115512), typeof(int),
        typeof(SpinnerControl),
        new PropertyMetadata(1000));
        public int IntervalMilliseconds {
            get {
                return (int)GetValue(IntervalMillisecondsProperty);
            }
            set {
                SetValue(IntervalMillisecondsProperty, value);
            }
        }
        /// <summary>
        /// Rotation rate; the default 60 gives a 100 ms rotate interval (6000 / 60).
        /// </summary>
        public static readonly DependencyProperty SpeedProperty =
        DependencyProperty.Register(StringDecoder.DecryptString2(687115515), typeof(double), typeof(SpinnerControl),
        new PropertyMetadata((double)(60)));
        public double Speed {
            get {
                return (double)GetValue(SpeedProperty);
            }
            set {
                SetValue(SpeedProperty, value);
            }
        }
        private void Start() {
            this.timer.Interval = new TimeSpan(0, 0, 0, 0, this.IntervalMilliseconds);
            // Each Start adds one OnDelayElapsed subscription, which the first tick or Stop
            // removes again.
            this.timer.Tick += new EventHandler(this.OnDelayElapsed);
            this.timer.Start();
        }
        private void OnDelayElapsed(object sender, EventArgs e) {
            // Stopping the timer and detaching the delay handler before retiming makes this run
            // once per Start.
            this.timer.Stop();
            this.timer.Tick -= new EventHandler(this.OnDelayElapsed);
            // Example: Speed 120 gives a 50 ms interval, so one full turn of ten ticks takes 500
            // ms.
            this.timer.Interval = new TimeSpan(0, 0, 0, 0, (int)(6000 / this.Speed));
            this.timer.Tick += new EventHandler(this.OnRotateTick);
            this.timer.Start();
            this.Opacity = 1;
        }
        private void Stop() {
            this.timer.Stop();
            this.timer.Tick -= new EventHandler(this.OnDelayElapsed);
            this.timer.Tick -= new EventHandler(this.OnRotateTick);
            this.Opacity = 0;
        }
        private void OnRotateTick(object sender, EventArgs e) {
            // Modulo keeps the angle between 0 and 324.
            this.SpinTransform.Angle = (this.SpinTransform.Angle + 36) % 360;
        }
        private void OnCanvasLoaded(object sender, RoutedEventArgs e) {
            this.SetDotPosition(this.Dot1, 0);
            this.SetDotPosition(this.Dot2, 1);
            this.SetDotPosition(this.Dot3, 2);
            this.SetDotPosition(this.Dot4, 3);
            this.SetDotPosition(this.Dot5, 4);
            this.SetDotPosition(this.Dot6, 5);
            this.SetDotPosition(this.Dot7, 6);
            this.SetDotPosition(this.Dot8, 7);
            this.SetDotPosition(this.Dot9, 8);
        }
        private void SetDotPosition(System.Windows.Shapes.Ellipse dot, double index) {
            // Dot i sits at angle π(0.2i + 1) on a 50-unit radius around (50, 50), 36 degrees from
            // its neighbours; dot 0 lands at (50, 0), since sin π is 0 and cos π is -1.
            dot.SetValue(Canvas.LeftProperty, 50 + Math.Sin(Math.PI * (0.2 * index + 1)) * (50));
            dot.SetValue(Canvas.TopProperty, 50 + Math.Cos(Math.PI * (0.2 * index + 1)) * (50));
        }
        private void OnCanvasUnloaded(object sender, RoutedEventArgs e) {
            this.Stop();
        }
        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (PririTra.Script.Polygon.IsInDesignMode(this, 980, 963)) return;
            // e.NewValue holds the new visibility as a bool.
            bool isVisible = (bool)e.NewValue;
            if (isVisible) {
                this.Start();
            } else {
                this.Stop();
            }
        }
    }
}
