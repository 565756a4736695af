using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Geometry;

namespace Geometry
{
    /// <summary>The hand-written members of SliderControl; its markup is SliderControl.xaml.</summary>
    public partial class SliderControl : UserControl
    {
        private double minimum;

        private double maximum;

        private double currentValue;

        private double step;

        private bool isDragging;

        private Point lastPosition;

        public SliderControl()
        {
            this.InitializeComponent();
            this.maximum = 255.0;
            this.step = 1.0;
        }

        private void UpdateIndicator()
        {
            double indicatorX = Geometry.Line2.GetPointX(ref this.lastPosition, 489, 490);
            if (indicatorX < 4.0)
            {
                indicatorX = 4.0;
                this.currentValue = this.minimum;
            }
            if (indicatorX > Geometry.ColorSchemeUpdater.GetElementSize(this.TrackBorder, 772, 852) - 4.0)
            {
                indicatorX = Geometry.ColorSchemeUpdater.GetElementSize(this.TrackBorder, 824, 872) - 4.0;
                this.currentValue = this.maximum;
            }
            if (this.currentValue < this.minimum)
            {
                this.currentValue = this.minimum;
            }
            if (this.currentValue > this.maximum)
            {
                this.currentValue = this.maximum;
            }
            this.Indicator.RenderTransform = new TranslateTransform(indicatorX, 0.0);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.isDragging = false;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            this.isDragging = true;
            this.lastPosition = Geometry.ChartPanel.GetMousePosition(e, this, 810, 803);
            if (Geometry.TrailVisual.GetElementSize(this, 1016, 924) > 0.0)
            {
                this.currentValue = Geometry.Line2.GetPointX(ref this.lastPosition, 265, 266) * (this.maximum - this.minimum) / this.ActualWidth;
                this.UpdateIndicator();
            }
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            this.isDragging = false;
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point point = Geometry.ChartPanel.GetMousePosition(e, this, 555, 546);
            double pointerValue = 0.0;
            if (this.isDragging && Geometry.TrailVisual.GetElementSize(this, 501, 401) > 0.0)
            {
                pointerValue = Geometry.Line2.GetPointX(ref point, 864, 867) * (this.maximum - this.minimum) / Geometry.TrailVisual.GetElementSize(this, 390, 482);
                if (System.Math.Abs(this.currentValue - pointerValue) > this.step)
                {
                    this.currentValue = pointerValue;
                }
                this.UpdateIndicator();
            }
            this.lastPosition = e.GetPosition(this);
            Geometry.Logger.Log(this.currentValue);
            base.OnMouseMove(e);
        }

        internal static float GetSizeHeight(ref System.Drawing.SizeF size, int key1, int key2)
        {
            return size.Height;
        }

        internal static string[] SplitText(string text, string[] separators, StringSplitOptions options, int key1, int key2)
        {
            return text.Split(separators, options);
        }
    }
}
