namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on DimensionAnnotation, copied from DimensionAnnotation.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class DimensionAnnotation
    {
        internal static bool ArePointsEqual(PdfSharp.Drawing.XPoint a, PdfSharp.Drawing.XPoint b, int c, int d) { return a == b; }

        internal static ushort ReadUShort(System.IO.BinaryReader a, int b, int c) { return a.ReadUInt16(); }
    }
}
