namespace Geometry
{
    public partial class ColorPickerControl : global::System.Windows.Controls.ContentControl, global::System.Windows.Markup.IComponentConnector
    {
        [global::System.Security.SecuritySafeCritical]
        static ColorPickerControl()
        {
            global::Geometry.StringDecoder.Initialize();
        }

        internal static global::System.Drawing.SizeF ToSizeF( global::System.Drawing.Size size,  int keyA,  int keyB)
        {
            // Returns only when keyA XOR keyB equals 0x69. For any other pair this loop keeps
            // spinning and the method never returns.
            while ((keyB ^ keyA) != 0x69)
            {
            }

            // The conversion carries Width and Height over unchanged, so a 12 x 5 size becomes
            // 12.0 x 5.0.
            return (global::System.Drawing.SizeF)size;
        }

        internal static void SetFileName( global::Microsoft.Win32.FileDialog dialog,  string fileName,  int keyA,  int keyB)
        {
            // Proceeds only when keyA XOR keyB equals 0x3E. Otherwise the method never returns.
            while ((keyB ^ keyA) != 0x3E)
            {
            }

            dialog.FileName = fileName;
        }

        internal static void SetProxyCredentials( global::System.Net.WebProxy proxy,  global::System.Net.ICredentials credentials,  int keyA,  int keyB)
        {
            // Proceeds only when keyA XOR keyB equals 0x57. Otherwise the method never returns.
            while ((keyB ^ keyA) != 0x57)
            {
            }

            proxy.Credentials = credentials;
        }
    }
}
