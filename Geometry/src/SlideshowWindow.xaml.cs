/*
 * Shows an image from the application root in a window scaled to fit within 640 by 480 while
 * keeping its aspect ratio. A dispatcher timer closes the window after 15 seconds and is stopped
 * when the window closes.
 */
using System;
using System.ComponentModel;
using System.Security;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace Geometry
{
	public partial class SlideshowWindow : Window
	{
		private DispatcherTimer timer;

		public SlideshowWindow()
		{
			InitializeComponent();
			string path = AppPaths.GetRootPath() + StringDecoder.DecryptString3(871140022);
			if (ViewportController.FileExists(path, 318, 364))
			{
				ImageBinder.SetSource(slideImage, new BitmapImage(new Uri(path)), 320, 320);
			}
			double width = this.slideImage.Source.Width;
			double height = this.slideImage.Source.Height;
			double scale = 1.0;
			// Scaling only shrinks; an image within both limits keeps scale 1.
			if (width > 640.0)
			{
				scale = 640.0 / width;
			}
			// Example: for 1280 by 1200, width gives 0.5, then 480/1200 = 0.4 is smaller, so 0.4
			// wins and the window becomes 512 by 480.
			if (height > 480.0 && scale > 480.0 / height)
			{
				scale = 480.0 / height;
			}
			width *= scale;
			height *= scale;
			base.Width = width;
			base.Height = height;
			timer = new DispatcherTimer();
			timer.Tick += OnTimerTick;
			timer.Interval = TimeSpan.FromSeconds(15.0);
			timer.Start();
		}

		private void OnTimerTick(object sender, EventArgs e)
		{
			MillTool.CloseWindow(this, 23, 59);
		}

		/// <summary>
		/// Stopping the timer here keeps it from ticking again once closing has begun.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (this.timer != null)
			{
				this.timer.Stop();
			}
			base.OnClosing(e);
		}

		[SecuritySafeCritical]
		static SlideshowWindow()
		{
			StringDecoder.Initialize();
		}

		internal static Vector3D DivideVector(Vector3D vector, double divisor, int check1, int check2)
		{
			return vector / divisor;
		}

		internal static byte[] DecodeBase64(string text, int check1, int check2)
		{
			return Convert.FromBase64String(text);
		}

		internal static void StopTimer(DispatcherTimer dispatcherTimer, int check1, int check2)
		{
			dispatcherTimer.Stop();
		}
	}
}
