namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on MotionBridge, copied from MotionBridge.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class MotionBridge
    {
        internal static global::System.Windows.Media.Color ResolveColor(int key1, int key2) {
            for (;;){
                // key1 XOR key2 must fall in 119..132; for example 100 and 19 give 119, which is
                // Gray. Any other result never returns.
                switch (key2 ^ key1) {
                    case 119:
                    return global::System.Windows.Media.Colors.Gray;
                    case 120:
                    return global::System.Windows.Media.Colors.WhiteSmoke;
                    case 121:
                    return global::System.Windows.Media.Colors.Coral;
                    case 122:
                    return global::System.Windows.Media.Colors.Chocolate;
                    case 123:
                    return global::System.Windows.Media.Colors.Wheat;
                    case 124:
                    return global::System.Windows.Media.Colors.FloralWhite;
                    case 125:
                    return global::System.Windows.Media.Colors.LemonChiffon;
                    case 126:
                    return global::System.Windows.Media.Colors.PaleGoldenrod;
                    case 127:
                    return global::System.Windows.Media.Colors.LightGoldenrodYellow;
                    case 128:
                    return global::System.Windows.Media.Colors.LightGreen;
                    case 129:
                    return global::System.Windows.Media.Colors.MediumSeaGreen;
                    case 130:
                    return global::System.Windows.Media.Colors.Fuchsia;
                    case 131:
                    return global::System.Windows.Media.Colors.Purple;
                    case 132:
                    return global::System.Windows.Media.Colors.Crimson;
                }
            }
        }

        internal static object ExecuteScript(global::TORVITRO.Script.Script script, string code, int key1, int key2) {
            // Runs the script only when key1 XOR key2 equals 52; any other pair loops forever
            // without executing.
            for (;;){
                switch (key2 ^ key1) {
                    case 52:
                    return script.Execute(code);
                }
            }
        }

        internal static void SetColumnWidth(global::System.Windows.Controls.ColumnDefinition column, global::System.Windows.GridLength width, int key1, int key2) {
            // The width is set only when key1 XOR key2 equals 12, for example 4 and 8; any other
            // pair never returns.
            for (;;){
                switch (key2 ^ key1) {
                    case 12:
                    column.Width = width;
                    return;
                }
            }
        }
    }
}
