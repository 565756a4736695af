namespace Geometry
{
    /// <summary>
    /// Base of the documents and folders shown in the project tree: each keeps a list of named
    /// items (a material list, for example) and a list of metadata entries, the first of which
    /// names it.
    /// </summary>
    public class ItemModel
    {
        public PropertyBag3 Items = new PropertyBag3();

        public virtual PropertyBag3 Metadata()
        {
            return Items;
        }
    }
}
