namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on SurfacePlot2, copied from SurfacePlot2.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class SurfacePlot2
    {
        internal static void CloseReader(System.IO.BinaryReader reader, int key1, int key2)
        {
            reader.Close();
        }
    }
}
