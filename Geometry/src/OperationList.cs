using System.IO;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// A sheet of machining operations in the workbook version of the document. This piece holds
    /// the helpers moved into it (their two trailing ints are ignored); the sheet itself is in
    /// OperationList.Sheet.cs. The colour helpers all give the red of the X axis, which is what
    /// their axis callers draw with.
    /// </summary>
    public partial class OperationList : System.Collections.Generic.List<ShapeElement>
    {
        internal static string ReadString(BinaryReader reader, int key1, int key2)
        {
            return reader.ReadString();
        }

        internal static string ReadKey(BinaryReader reader, int key1, int key2)
        {
            return reader.ReadString();
        }

        internal static string ReadText(BinaryReader reader, int key1, int key2)
        {
            return reader.ReadString();
        }

        internal static void SetText(TextBox box, string text, int key1, int key2)
        {
            box.Text = text;
        }

        internal static Thread GetCurrentThread(int key1, int key2)
        {
            return Thread.CurrentThread;
        }

        internal static int GetHashCodeOf(object value, int key1, int key2)
        {
            return value.GetHashCode();
        }

        internal static float GetGreenChannel(ref Color color, int key1, int key2)
        {
            return color.ScG;
        }

        internal static Color GetRedColor(int key1, int key2) { return Colors.Red; }

        internal static Color GetColor(int key1, int key2) { return Colors.Red; }

        internal static Color GetNamedColor(int key1, int key2) { return Colors.Red; }

        internal static Color GetPresetColor(int key1, int key2) { return Colors.Red; }

        internal static Color GetDefaultColor(int key1, int key2) { return Colors.Red; }

        internal static Color GetUnsetColor(int key1, int key2) { return Colors.Red; }

        internal static Color GetOutlineColor(int key1, int key2) { return Colors.Red; }

        internal static Color GetGuideColor(int key1, int key2) { return Colors.Red; }

        internal static Color SelectNamedColor(int key1, int key2) { return Colors.Red; }
    }
}
