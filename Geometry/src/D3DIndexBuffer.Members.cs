namespace Geometry
{
    public partial class D3DIndexBuffer
    {
        internal static int GetErrorLine(Microsoft.Scripting.SyntaxErrorException exception, int key1, int key2)
        {
            return exception.Line;
        }

        internal static string GetNodeName(System.Xml.XmlReader reader, int key1, int key2)
        {
            return reader.Name;
        }

        internal static void SetInitialDirectory(Microsoft.Win32.FileDialog dialog, string path, int key1, int key2)
        {
            dialog.InitialDirectory = path;
        }

        internal static void SetDepthStencilFormat(SlimDX.Direct3D9.PresentParameters parameters, SlimDX.Direct3D9.Format format, int key1, int key2)
        {
            parameters.AutoDepthStencilFormat = format;
        }
    }
}
