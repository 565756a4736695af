/*
 * Shows a splash image loaded from a file under the application path and sizes the window so the
 * image fits within 640 by 480 while keeping its aspect ratio. A dispatcher timer closes the
 * window after five seconds, and the timer is stopped whenever the window closes.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
namespace Geometry{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : System.Windows.Window {
		
		private System.Windows.Threading.DispatcherTimer closeTimer;
        public SplashWindow()
        {
          InitializeComponent();
            string imagePath = string.Concat(AppInfo.GetApplicationPath(), StringDecoder.DecryptString(1890623911));
            if (File.Exists(imagePath))
            {
                this.photo.Source = new BitmapImage(new Uri(imagePath));
            }
            double width = this.photo.Source.Width;
            double height = this.photo.Source.Height;
            double scale = 1;
            // Width is fitted first, and height shrinks the scale further only if it still exceeds
            // 480. For example, 1280x720 gives 0.5 (640x360), while 800x1000 goes from 0.8 to 0.48
            // (384x480).
            if (width > 640)
            {
                scale = 640 / width;
            }
            if (height > 480 && scale > (480 / height))
            {
                scale = 480 / height;
            }
            width *= scale;
            height *= scale;
            this.Width = width;
            this.Height = height;
            closeTimer = new System.Windows.Threading.DispatcherTimer();
            closeTimer.Tick += OnCloseTimerTick;
            closeTimer.Interval = TimeSpan.FromSeconds(5);
            closeTimer.Start();
        }

        private void OnCloseTimerTick(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stops the timer whether the window closes from the tick or in any other way.
            closeTimer.Stop();
            base.OnClosing(e);
        }
    }
}
