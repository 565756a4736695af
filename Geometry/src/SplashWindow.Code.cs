/*
 * Shows a splash picture in a window scaled to fit within 640 by 480 with its aspect ratio kept,
 * then closes the window through a timer five seconds later. The constructor loads and measures
 * the picture, sizes the window and starts the timer; each tick asks for the close, and OnClosing
 * passes the same timer on before the base closing logic runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Threading;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        /// <summary>
        /// Created and started by the constructor, then handed to ColorPickerDialog.SetTimerState
        /// when the window closes.
        /// </summary>
        DispatcherTimer closeTimer;

        public SplashWindow()
        {
            InitializeComponent();
            string imagePath = CuboidModel.Concat(AppPaths.GetBaseDirectory(), StringDecoder.Decode(1825513835), 959, 980);
            // When the file is absent, Picture keeps the source it had after InitializeComponent,
            // and the size below is measured from that.
            if(ScriptEditorWindow.FileExists(imagePath, 796, 819))
            {
                GridRenderer.SetImageSource(Picture, new BitmapImage(new System.Uri(imagePath)), 630, 542);
            }
            double width = GridHelper.GetImageWidth(ElementParser.GetImageSource(Picture, 392, 463), 325, 364);
            double height = OverlayLayer.GetImageHeight(ElementParser.GetImageSource(Picture, 575, 632), 316, 351);
            // The smaller of the width and height factors wins, so neither bound is exceeded, and
            // images already within 640 by 480 stay at scale 1. For 1280 by 600: 640/1280 = 0.5,
            // and 480/600 = 0.8 is not smaller, so the window becomes 640 by 300.
            double scale = 1;
            if(width > 640)
            {
                scale = 640 / width;
            }
            if(height > 480 && scale > 480/ height)
            {
                scale = 480/ height;
            }
            width *= scale;
            height *= scale;
            this.Width = width;
            this.Height = height;
            closeTimer = new DispatcherTimer();
            closeTimer.Tick += new System.EventHandler(OnCloseTimerTick);
            closeTimer.Interval = System.TimeSpan.FromSeconds(5);
            closeTimer.Start();
        }

        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher thread, so the close runs on the
        /// window's own thread.
        /// </summary>
        private void OnCloseTimerTick(object sender, System.EventArgs e)
        {
            SplineCurve2.CloseWindow(this, 827, 895);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            ColorPickerDialog.SetTimerState(this.closeTimer, 646, 711);
            base.OnClosing(e); 
        }

        [System.Security.SecuritySafeCritical]
        static SplashWindow()
        {
            Bootstrap.Initialize();
        }
        internal static double GetRectHeight(ref System.Windows.Rect rect, int key, int check)
        {
            return rect.Height;
        }
        internal static uint[] GetMeshes(Assimp.ManagedAssimp.Node node, int key, int check)
        {
            return node.getMeshes();
        }
        internal static string ReadFileText(string path, int key, int check)
        {
            return System.IO.File.ReadAllText(path);
        }
    }
}
