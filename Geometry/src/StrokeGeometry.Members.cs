namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved into this class; the two trailing ints of each call are
    /// ignored.
    /// </summary>
    public partial class StrokeGeometry
    {
        internal static Microsoft.Scripting.SyntaxErrorException GetScriptException(TORVITRO.Script.Script script, int key1, int key2)
        {
            return script.Exception;
        }

        internal static void TranslateGraphics(PdfSharp.Drawing.XGraphics graphics, double x, double y, int key1, int key2)
        {
            graphics.TranslateTransform(x, y);
        }
    }
}
