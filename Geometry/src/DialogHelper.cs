using System.Net;
using System.Windows;

namespace Geometry
{
    public static class DialogHelper
    {
        internal static void SetTitle(Window window, string title, int key1, int key2)
        {
            window.Title = title;
        }

        internal static void SetRequestProxy(HttpWebRequest request, WebProxy proxy, int key1, int key2)
        {
            request.Proxy = proxy;
        }
    }
}
