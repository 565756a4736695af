namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on PipeModel, copied from PipeModel.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class PipeModel
    {
        internal static int SignOf(double value, int key1, int key2)
        {
            return System.Math.Sign(value);
        }
    }
}
