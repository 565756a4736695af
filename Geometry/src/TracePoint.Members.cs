namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved into this class; the two trailing ints of each call are
    /// ignored.
    /// </summary>
    public partial class TracePoint
    {
        internal static System.DateTime GetLastWriteTime(System.IO.FileInfo file, int key1, int key2)
        {
            return file.LastWriteTime;
        }

        internal static bool IsPortOpen(System.IO.Ports.SerialPort port, int key1, int key2)
        {
            return port.IsOpen;
        }

        internal static void SetExpect100Continue(System.Net.ServicePoint servicePoint, bool value, int key1, int key2)
        {
            servicePoint.Expect100Continue = value;
        }
    }
}
