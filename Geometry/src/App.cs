namespace Geometry
{
    /// <summary>
    /// The program's start. The application object is created before the main window, because
    /// MainWindow4's constructor reads Application.Current.
    /// </summary>
    public class App : System.Windows.Application
    {
        [System.STAThread]
        public static void Main()
        {
            // PDFsharp's core build needs a font source before the first XFont.
            PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            App app = new App();
            MainWindow4 window = new MainWindow4();
            app.Run(window);
        }
    }
}
