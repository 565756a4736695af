using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Geometry;

namespace Geometry
{
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public class SpinnerControl
      : UserControl,
        IComponentConnector
    {
        public static readonly DependencyProperty IntervalProperty;

        public static readonly DependencyProperty RateProperty;

        private readonly DispatcherTimer timer;

        internal Ellipse Dot0;

        internal Ellipse Dot1;

        internal Ellipse Dot2;

        internal Ellipse Dot3;

        internal Ellipse Dot4;

        internal Ellipse Dot5;

        internal Ellipse Dot6;

        internal Ellipse Dot7;

        internal Ellipse Dot8;

        internal RotateTransform SpinTransform;

        internal TextBlock LabelText;

        private bool contentLoaded;

        static SpinnerControl()
        {
            IntervalProperty = DependencyProperty.Register(StringDecoder.DecodeString(1266591605), typeof(int), typeof(SpinnerControl), new PropertyMetadata(1000));
            RateProperty = DependencyProperty.Register(StringDecoder.DecodeString(1266591604), typeof(double), typeof(SpinnerControl), new PropertyMetadata(60.0));
        }

        public int Interval
        {
            get
            {
                return (int)this.GetValue(IntervalProperty);
            }
            set
            {
                this.SetValue(IntervalProperty, value);
            }
        }

        public double Rate
        {
            get
            {
                return (double)this.GetValue(RateProperty);
            }
            set
            {
                this.SetValue(RateProperty, value);
            }
        }

        public SpinnerControl()
        {
            this.InitializeComponent();
            this.timer = new DispatcherTimer(DispatcherPriority.Normal, Geometry.ViewportBase.GetDispatcher(this, 417, 413));
        }

        private void Start()
        {
            Geometry.StateChangedEventArgs.SetInterval(this.timer, new TimeSpan(0, 0, 0, 0, this.Interval), 693, 656);
            Geometry.EventRegistry.AddTickHandler(this.timer, new global::System.EventHandler(this.OnDelayElapsed), 3, 71);
            this.timer.Start();
        }

        private void OnDelayElapsed(object sender, EventArgs e)
        {
            Geometry.ColorPickerDialog.SetTimerState(this.timer, 165, 228);
            Geometry.StateTracker.RemoveTickHandler(this.timer, new global::System.EventHandler(this.OnDelayElapsed), 623, 577);
            Geometry.StateChangedEventArgs.SetInterval(this.timer, new TimeSpan(0, 0, 0, 0, (int)(6000.0 / this.Rate)), 913, 948);
            this.timer.Tick += new global::System.EventHandler(this.OnSpinTick);
            this.timer.Start();
            base.Opacity = 1.0;
        }

        private void Stop()
        {
            Geometry.ColorPickerDialog.SetTimerState(this.timer, 877, 812);
            Geometry.StateTracker.RemoveTickHandler(this.timer, new global::System.EventHandler(this.OnSpinTick), 71, 105);
            base.Opacity = 0.0;
        }

        private void OnSpinTick(object sender, EventArgs e)
        {
            this.SpinTransform.Angle = (ColorConverter.GetAngle(this.SpinTransform, 780, 881) + 36.0) % 360.0;
        }

        private void OnCanvasLoaded(object sender, RoutedEventArgs e)
        {
            this.PositionDot(this.Dot0, 0.0);
            this.PositionDot(this.Dot1, 1.0);
            this.PositionDot(this.Dot2, 2.0);
            this.PositionDot(this.Dot3, 3.0);
            this.PositionDot(this.Dot4, 4.0);
            this.PositionDot(this.Dot5, 5.0);
            this.PositionDot(this.Dot6, 6.0);
            this.PositionDot(this.Dot7, 7.0);
            this.PositionDot(this.Dot8, 8.0);
        }

        private void PositionDot(Ellipse dot, double index)
        {
            Geometry.WindowHelper.SetDependencyValue(dot, Canvas.LeftProperty, 50.0 + PririTra.Script.Layer.Ⴄ(3.1415926535897931 * (0.2 * index + 1.0), 367, 364) * 50.0, 17, 63);
            dot.SetValue(Canvas.TopProperty, 50.0 + ScriptPlotter.CosOrSqrt(3.1415926535897931 * (0.2 * index + 1.0), 1, 109) * 50.0);
        }

        private void OnCanvasUnloaded(object sender, RoutedEventArgs e)
        {
            this.Stop();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ScriptEditorWindow.IsInDesignMode(this, 309, 329))
            {
                return;
            }
            if ((bool)Geometry.EventRegistry.GetNewValue(ref e, 655, 694))
            {
                this.Start();
                return;
            }
            this.Stop();
        }

        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(StringDecoder.DecryptString(65597087), UriKind.Relative);
            ElementEntry.LoadXaml(this, resourceLocator, 87, 91);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    CamPathBuilder.SubscribeVisibilityChanged((SpinnerControl)target, new DependencyPropertyChangedEventHandler(this.OnIsVisibleChanged), 839, 818);
                    break;
                case 2:
                    ActionPanel.AddLoadedHandler((Canvas)target, new RoutedEventHandler(this.OnCanvasLoaded), 488, 386);
                    SplineCurve2.AddUnloadedHandler((Canvas)target, new RoutedEventHandler(this.OnCanvasUnloaded), 16, 31);
                    break;
                case 3:
                    this.Dot0 = (Ellipse)target;
                    break;
                case 4:
                    this.Dot1 = (Ellipse)target;
                    break;
                case 5:
                    this.Dot2 = (Ellipse)target;
                    break;
                case 6:
                    this.Dot3 = (Ellipse)target;
                    break;
                case 7:
                    this.Dot4 = (Ellipse)target;
                    break;
                case 8:
                    this.Dot5 = (Ellipse)target;
                    break;
                case 9:
                    this.Dot6 = (Ellipse)target;
                    break;
                case 10:
                    this.Dot7 = (Ellipse)target;
                    break;
                case 11:
                    this.Dot8 = (Ellipse)target;
                    break;
                case 12:
                    this.SpinTransform = (RotateTransform)target;
                    break;
                case 13:
                    this.LabelText = (TextBlock)target;
                    break;
                default:
                    this.contentLoaded = true;
                    break;
            }
        }
    }
}
