global using RimWriter = Geometry.ItemOwner;

using System.IO;

namespace Geometry
{
    /// <summary>
    /// RimWriter is this list of page setups under the name another version of the document uses.
    /// </summary>
    public partial class ItemOwner
    {
        public void SaveContent(BinaryWriter writer)
        {
            this.WriteTo(writer);
        }
    }
}
