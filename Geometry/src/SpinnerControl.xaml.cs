/*
 * Shows a ring of dots that starts turning a set delay after the control becomes visible and stops
 * when it is hidden or unloaded. A single timer serves both phases. It first fires once after
 * Interval milliseconds, then swaps its handler to step the rotation every 6000 / Speed
 * milliseconds. The dots are placed on a circle when the canvas loads.
 */
namespace Geometry
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Interop;
	using System.Windows.Media;
	using System.Windows.Media.Effects;
	using System.Windows.Media.TextFormatting;
	using System.Windows.Shapes;
	using System.Windows.Threading;
	using Color = System.Windows.Media.Color;

	/// <summary>
	/// Interaction logic for SpinnerControl.xaml
	/// </summary>
	public partial class SpinnerControl : UserControl
	{
		public static readonly DependencyProperty IntervalProperty =
			DependencyProperty.Register("Interval", typeof(int), typeof(SpinnerControl),
			new PropertyMetadata(1000));

		public int Interval
		{
			get { return (int)GetValue(IntervalProperty); }
			set { SetValue(IntervalProperty, value); }
		}

		public static readonly DependencyProperty SpeedProperty =
			DependencyProperty.Register("Speed", typeof(double), typeof(SpinnerControl),
			new PropertyMetadata(60.0));

		public double Speed
		{
			get { return (double)GetValue(SpeedProperty); }
			set { SetValue(SpeedProperty, value); }
		}

		readonly DispatcherTimer timer;
		public SpinnerControl()
		{
			InitializeComponent();
			timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
		}

		private void StartAnimation()
		{
			// The start delay is Interval milliseconds, 1000 by default.
			timer.Interval = new TimeSpan(0, 0, 0, 0, Interval);
			timer.Tick += OnStartDelayElapsed;
			timer.Start();
		}

		private void OnStartDelayElapsed(object sender, EventArgs e)
		{
			timer.Stop();
			timer.Tick -= OnStartDelayElapsed;
			// Speed 60 gives 100 ms per tick, so ten 36-degree steps make one full turn per
			// second.
			timer.Interval = new TimeSpan(0, 0, 0, 0, (int)(6000 / Speed));
			timer.Tick += OnRotateTick;
			timer.Start();
			// Opacity becomes 1 only once rotation begins, and StopAnimation sets it back to 0.
			Opacity = 1.0;
		}

		private void StopAnimation()
		{
			timer.Stop();
			timer.Tick -= OnRotateTick;
			Opacity = 0.0;
		}

		private void OnRotateTick(object sender, EventArgs e)
		{
			// The step of 36 degrees matches the dot spacing, and the modulo keeps the angle
			// within 0 to 359.
			Rotation.Angle = (Rotation.Angle + 36) % 360;
		}

		private void OnCanvasLoaded(object sender, RoutedEventArgs e)
		{
			PositionDot(Dot1, 0);
			PositionDot(Dot2, 1);
			PositionDot(Dot3, 2);
			PositionDot(Dot4, 3);
			PositionDot(Dot5, 4);
			PositionDot(Dot6, 5);
			PositionDot(Dot7, 6);
			PositionDot(Dot8, 7);
			PositionDot(Dot9, 8);
		}

		private void PositionDot(Ellipse dot, double index)
		{
			// The dots sit on a circle of radius 50 centered at (50, 50); index 0 gives (50, 0)
			// and index 1 gives about (20.6, 9.5). Nine dots at 36-degree steps leave one slot of
			// the ten empty.
			dot.SetValue(Canvas.LeftProperty, 50 + Math.Sin(Math.PI * (0.2 * index + 1)) * 50);
			dot.SetValue(Canvas.TopProperty, 50 + Math.Cos(Math.PI * (0.2 * index + 1)) * 50);
		}

		private void OnCanvasUnloaded(object sender, RoutedEventArgs e)
		{
			StopAnimation();
		}

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// In design mode, visibility changes neither start nor stop the timer.
			if (DesignerProperties.GetIsInDesignMode(this)) return;
			if ((bool)e.NewValue == true)
			{
				StartAnimation();
			}
			else
			{
				StopAnimation();
			}
		}
	}
}
