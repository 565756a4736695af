using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// A buffer list whose last entry is the one that new slices reuse.
    /// </summary>
    public class SpriteList : List<GeometryBuffer>
    {
        /// <summary>
        /// Throws when the list is empty, so callers check Count first.
        /// </summary>
        public GeometryBuffer GetLast()
        {
            return base[Count - 1];
        }

        /// <summary>The preview colour of the plasma torch and the matching settings default (guessed: the
        /// code holds no table for these keys).</summary>
        internal static System.Windows.Media.Color GetNamedColor(int key1, int key2)
        {
            return System.Windows.Media.Colors.Gray;
        }

        internal static float GetScaledGreen(ref System.Windows.Media.Color color, int key1, int key2)
        {
            return color.ScG;
        }

        internal static float GetScaledBlue(ref System.Windows.Media.Color color, int key1, int key2)
        {
            return color.ScB;
        }
    }
}
