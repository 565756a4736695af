using System.Net;

namespace Geometry
{
    /// <summary>
    /// Helper moved here by the obfuscator. The two trailing ints of the call are ignored.
    /// </summary>
    public static class SystemInfoCollector
    {
        internal static WebResponse GetWebResponse(HttpWebRequest request, int key1, int key2)
        {
            return request.GetResponse();
        }
    }
}
