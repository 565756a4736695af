using System.Net;

namespace Geometry
{
    /// <summary>
    /// Helper moved here by the obfuscator: the credentials of the logged-on user, for web
    /// requests. The two ints of the call are ignored.
    /// </summary>
    public static class DpiYReader
    {
        internal static ICredentials GetDefaultCredentials(int key1, int key2)
        {
            return CredentialCache.DefaultCredentials;
        }
    }
}
