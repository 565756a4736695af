using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    internal static class ConcaveSurface
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static byte GetGreen(ref Color color, int key1, int key2)
        {
            return color.G;
        }

        internal static object GetResource(ResourceDictionary resources, string key, int key1, int key2)
        {
            return resources[key];
        }
    }
}
