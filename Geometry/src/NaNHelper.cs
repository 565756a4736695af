using PdfSharp.Drawing;

namespace Geometry
{
    /// <summary>
    /// Name and argument pairs, kept in order as PairedItemCollection keeps them.
    /// </summary>
    public class NaNHelper : PairedItemCollection
    {
        /// <summary>
        /// Appends the pair; a name may occur more than once.
        /// </summary>
        public void Add(string name, string arguments)
        {
            keyList.Add(name);
            valueList.Add(arguments);
        }

        internal static bool PointsEqual(XPoint first, XPoint second, int key1, int key2)
        {
            return first == second;
        }
    }
}
