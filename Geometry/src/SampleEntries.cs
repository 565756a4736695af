using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The options page of default entries under the name the older options dialog uses; the page
    /// is DefaultItemSet. The static members are helpers the obfuscator moved here; their two
    /// trailing ints are ignored.
    /// </summary>
    public class SampleEntries : DefaultItemSet
    {
        /// <summary>Writes the page's entries back to the settings once the dialog is accepted.</summary>
        public void Populate()
        {
            RegisterEntries();
        }

        internal static object GetHeader(HeaderedItemsControl item, int key1, int key2)
        {
            return item.Header;
        }

        /// <summary>
        /// The matrix's last diagonal element (M44) for key XOR 18, M14 for 17: the plain-scale
        /// checks test the first against 1 and the second, next to M12 and M13, against 0.
        /// </summary>
        internal static double GetMatrixValue(ref Matrix3D matrix, int key1, int key2)
        {
            if ((key1 ^ key2) == 17)
                return matrix.M14;
            return matrix.M44;
        }
    }
}
