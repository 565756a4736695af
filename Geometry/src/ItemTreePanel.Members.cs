namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on ItemTreePanel, copied from ItemTreePanel.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class ItemTreePanel
    {
        internal static float ReadScaledBlue(ref System.Windows.Media.Color color, int key1, int key2)
        {
            return color.ScB;
        }
    }
}
