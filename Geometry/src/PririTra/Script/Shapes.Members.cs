namespace PririTra.Script
{
    /// <summary>
    /// Helpers the obfuscator moved into these classes; the two trailing ints of each call are
    /// ignored.
    /// </summary>
    public partial class Shape
    {
        internal static System.Type[] GetAssemblyTypes(System.Reflection.Assembly assembly, int key1, int key2)
        {
            return assembly.GetTypes();
        }

        internal static double GetSizeZ(ref System.Windows.Media.Media3D.Rect3D bounds, int key1, int key2)
        {
            return bounds.SizeZ;
        }

        internal static double GetRangeLimit(System.Windows.Controls.Primitives.RangeBase range, int key1, int key2)
        {
            return range.Maximum;
        }
    }

    public partial class Arc
    {
        internal static object GetContent(System.Windows.Controls.ContentControl control, int key1, int key2)
        {
            return control.Content;
        }
    }

    public partial class Dot
    {
        internal static string Concat(object[] parts, int key1, int key2)
        {
            return string.Concat(parts);
        }

        internal static void CloseStream(System.IO.Stream stream, int key1, int key2)
        {
            stream.Dispose();
        }

        internal static string JoinParts(object[] parts, int key1, int key2)
        {
            return string.Concat(parts);
        }

        internal static System.Windows.Input.Key GetKey(System.Windows.Input.KeyEventArgs e, int key1, int key2)
        {
            return e.Key;
        }

        internal static double GetWindowTop(System.Windows.Window window, int key1, int key2)
        {
            return window.Top;
        }

        internal static System.Windows.Controls.ColumnDefinitionCollection GetColumnDefinitions(System.Windows.Controls.Grid grid, int key1, int key2)
        {
            return grid.ColumnDefinitions;
        }
    }

    public partial class Circle
    {
        internal static System.Windows.Media.Media3D.Rect3D GetEmptyBounds(int key1, int key2)
        {
            return System.Windows.Media.Media3D.Rect3D.Empty;
        }

        internal static System.Windows.FontStyle GetNormalFontStyle(int key1, int key2)
        {
            return System.Windows.FontStyles.Normal;
        }

        internal static object CallFunction(TORVITRO.Script.Script script, string functionName, int key1, int key2)
        {
            return script.Call(functionName);
        }
    }

    public partial class Block
    {
        /// <summary>
        /// A loaded type matches when it is the asked-for type or derives from it.
        /// </summary>
        internal static bool IsOfType(System.Type candidate, System.Type type, int key1, int key2)
        {
            return type.IsAssignableFrom(candidate);
        }

        internal static Assimp.ManagedAssimp.Scene LoadScene(string path, Assimp.ManagedAssimp.aiPostProcessSteps steps, int key1, int key2)
        {
            return Assimp.AssimpImporter.readFile(path, steps);
        }

        internal static void SetRow(System.Windows.UIElement element, int row, int key1, int key2)
        {
            System.Windows.Controls.Grid.SetRow(element, row);
        }
    }
}
