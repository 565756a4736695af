/*
 * Static pass-through helpers that read a size's width, a font size, a serial port's write timeout
 * or a color's green or blue channel, draw a rectangle outline, set measurable character ranges,
 * scale a color or add two vectors. Every method goes ahead only when check XOR key equals its
 * expected value; otherwise it spins forever, because neither argument changes.
 */
using System.Windows.Controls;
using System.Windows.Markup;
#pragma warning disable 1591
namespace Geometry
{
    public partial class ColorPickerControl : ContentControl, IComponentConnector
    {

        internal static double GetSizeWidth(ref System.Windows.Size size, int key, int check)
        {
            // For example, key 1 and check 69 give 1 XOR 69 = 68, so the loop is skipped and the
            // width is returned.
            while ((check ^ key) != 68)
            {
            }
            return size.Width;
        }

        internal static void DrawOutlineRectangle(System.Drawing.Graphics graphics, System.Drawing.Pen pen, int x, int y, int width, int height, int key, int check)
        {
            while ((check ^ key) != 68)
            {
            }
            graphics.DrawRectangle(pen, x, y, width, height);
        }

        internal static void SetCharacterRanges(System.Drawing.StringFormat format, System.Drawing.CharacterRange[] ranges, int key, int check)
        {
            while ((check ^ key) != 68)
            {
            }
            format.SetMeasurableCharacterRanges(ranges);
        }

        internal static byte SelectGreenOrBlue(ref System.Drawing.Color color, int key, int check)
        {
            while (true)
            {
                // 68 returns green and 69 returns blue; any other result falls out of the switch
                // and repeats forever.
                switch (check ^ key)
                {
                    case 68:
                        return color.G;
                    case 69:
                        return color.B;
                }
            }
        }

        internal static int GetWriteTimeout(System.IO.Ports.SerialPort port, int key, int check)
        {
            // The expected value here is 115, so pairs that pass the 68 checks spin here.
            while ((check ^ key) != 115)
            {
            }
            return port.WriteTimeout;
        }

        internal static double GetFontSize(System.Windows.Controls.Control control, int key, int check)
        {
            while ((check ^ key) != 19)
            {
            }
            return control.FontSize;
        }

        internal static System.Windows.Media.Color ScaleColor(System.Windows.Media.Color color, float factor, int key, int check)
        {
            while ((check ^ key) != 15)
            {
            }
            return color * factor;
        }

        internal static SlimDX.Vector3 AddVectors(SlimDX.Vector3 left, SlimDX.Vector3 right, int key, int check)
        {
            // Same expected value, 15, as ScaleColor, so one key and check pair passes both.
            while ((check ^ key) != 15)
            {
            }
            return left + right;
        }
    }
}
#pragma warning restore 1591
