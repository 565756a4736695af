using System.Text;

namespace Geometry
{
    /// <summary>
    /// The encoding scripts are read and written with: the system's default code page.
    /// </summary>
    public static class EncodingHelper
    {
        public static Encoding GetDefaultEncoding()
        {
            return Encoding.Default;
        }
    }
}
