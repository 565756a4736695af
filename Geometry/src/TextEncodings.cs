using System.Text;

namespace Geometry
{
    /// <summary>
    /// The encoding layouts are read with: the system's default code page.
    /// </summary>
    public static class TextEncodings
    {
        public static Encoding GetDefault()
        {
            return Encoding.Default;
        }
    }
}
