using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The helpers other classes call on ChartModel, copied from ChartModel.cs: the pocket operation
    /// itself belongs to the other version (ShapeElement and ToolOperation based) and stays out of the
    /// build (not-built.txt).
    /// </summary>
    public partial class ChartModel
    {
        internal static void SetIntegralHeight(System.Windows.Forms.ListBox listBox, bool value, int key1, int key2)
        {
            listBox.IntegralHeight = value;
        }

        internal static bool ColorsDiffer(Color first, Color second, int key1, int key2)
        {
            return first != second;
        }

        internal static bool Point3DEquals(Point3D first, Point3D second, int key1, int key2)
        {
            return first == second;
        }

        internal static int GetSyntaxErrorCoordinate(Microsoft.Scripting.SyntaxErrorException error, int key1, int key2)
        {
            if ((key2 ^ key1) == 5)
            {
                return error.Line;
            }
            return error.Column;
        }
    }
}
