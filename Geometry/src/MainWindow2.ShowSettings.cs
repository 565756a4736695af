/*
 * Handles the settings event on the main window by opening a settings dialog modally, titled with
 * text returned by StringDecoder.DecryptString4.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using ICSharpCode.AvalonEdit;
using PririTra.Script;

namespace Geometry
{
    public partial class MainWindow2 : Window
    {
        private void OnShowSettings(object sender, UploadEventArgs e)
        {
            SettingsDialog dialog = new SettingsDialog();
            dialog.Title = StringDecoder.DecryptString4(1188681229);
            // ShowDialog blocks until the dialog closes, so this handler returns only after the
            // user dismisses it.
            dialog.ShowDialog();
        }
    }
}
