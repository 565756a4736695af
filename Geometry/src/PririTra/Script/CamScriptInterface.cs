/*
 * Script-facing object that holds the toolpath generator passed in at construction and writes
 * script log output. Each static helper forwards one call to the writer, type, byte or path it is
 * given.
 */
using Geometry;
namespace PririTra.Script
{
    /**
     * Use this class to control the program.
     */
	public class CamScriptInterface
    {
        private ToolpathGenerator cam2d;

        public CamScriptInterface(ToolpathGenerator cam)
        {
            this.cam2d = cam;
        }

        /// <summary>
        /// Each argument gets its own FileLogger.Write call, in argument order, and a null argument
        /// is logged as the text null instead of throwing.
        /// </summary>
        public void log(params object[] data)
        {
            foreach (object d in data)
                if (d != null)
                    FileLogger.Write(new object[] { d.ToString() });
                else
                    FileLogger.Write(new object[] { "null" });
        }

        internal static System.Type[] GetInterfaces(System.Type type, int key1, int key2)
        {
            return type.GetInterfaces();
        }

        internal static void WriteDocumentStart(System.Xml.XmlTextWriter writer, int key1, int key2)
        {
            writer.WriteStartDocument();
        }

        internal static string FormatByte(ref byte value, string format, int key1, int key2)
        {
            return value.ToString(format);
        }

        internal static void AddPolygon(PdfSharp.Drawing.XGraphicsPath path, PdfSharp.Drawing.XPoint[] points, int key1, int key2)
        {
            path.AddPolygon(points);
        }
    }
}
