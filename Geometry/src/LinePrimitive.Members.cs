namespace Geometry
{
    /// <summary>
    /// The helper built code calls on LinePrimitive; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class LinePrimitive
    {
        /// <summary>The colour of a flat cutter's preview and the matching settings default (guessed: the
        /// code holds no table for these keys; version A draws its flat cutter dark grey).</summary>
        internal static System.Windows.Media.Color GetNamedColor(int key1, int key2)
        {
            return System.Windows.Media.Colors.DarkGray;
        }
    }
}
