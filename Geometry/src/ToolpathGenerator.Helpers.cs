using System.Windows;

namespace Geometry
{
    // Helper moved here from the other version's ToolpathGenerator (ToolpathGenerator.cs, left
    // out); RadialDimension calls it on this class. check1 and check2 are ignored.
    public partial class ToolpathGenerator
    {
        internal static Point GetBottomLeft(ref Rect rect, int check1, int check2)
        {
            return rect.BottomLeft;
        }
    }
}
