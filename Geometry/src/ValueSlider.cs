/*
 * A horizontal slider whose value, 0 to 255 by default, is set by pressing and dragging the left
 * mouse button. A press starts a drag and maps the pointer's x to a value, so x 50 on a 100-wide
 * control gives 127.5. Moves during the drag update the value, and release or leaving the control
 * ends the drag. UpdateThumb clamps the value to the range and moves the thumb to the pointer,
 * kept 4 units in from each edge of the track.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
	public partial class ValueSlider : UserControl
	{
		private double minimum;

		private double maximum;

		private double value;

		private double step;

		private bool isDragging;

		private Point lastPosition;

		public ValueSlider()
		{
			InitializeComponent();
			maximum = 255.0;
			step = 1.0;
		}

		private void UpdateThumb()
		{
			double x = lastPosition.X;
			// Within 4 units of either edge, the thumb stops there and the value snaps to that end
			// of the range.
			if (x < 4.0)
			{
				x = 4.0;
				value = minimum;
			}
			if (x > trackBorder.ActualWidth - 4.0)
			{
				x = trackBorder.ActualWidth - 4.0;
				value = maximum;
			}
			if (value < minimum)
			{
				value = minimum;
			}
			if (value > maximum)
			{
				value = maximum;
			}
			thumb.RenderTransform = new TranslateTransform(x, 0.0);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			isDragging = false;
			base.OnMouseLeave(e);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			isDragging = true;
			lastPosition = e.GetPosition(this);
			if (ActualWidth > 0.0)
			{
				value = lastPosition.X * (maximum - minimum) / ActualWidth;
				UpdateThumb();
			}
			base.OnMouseLeftButtonDown(e);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			isDragging = false;
			base.OnMouseLeftButtonUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			Point position = e.GetPosition(this);
			if (isDragging && ActualWidth > 0.0)
			{
				double newValue = position.X * (maximum - minimum) / ActualWidth;
				// A change of no more than one step keeps the old value, though the thumb still
				// follows the pointer.
				if (System.Math.Abs(value - newValue) > step)
				{
					value = newValue;
				}
				UpdateThumb();
			}
			lastPosition = e.GetPosition(this);
			FileLogger.Acknowledge(value);
			base.OnMouseMove(e);
		}

		internal static void SetPointY(ref Point point, double y, int key1, int key2)
		{
			point.Y = y;
		}
	}
}
