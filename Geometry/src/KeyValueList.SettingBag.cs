global using SettingBag = Geometry.KeyValueList;

namespace Geometry
{
    /// <summary>
    /// SettingBag is this list of named values under the name another version of the document
    /// uses.
    /// </summary>
    public partial class KeyValueList
    {
        /// <summary>
        /// Appends the entry as read from the file, without looking for an earlier one.
        /// </summary>
        public void Add(string name, string value)
        {
            base.Add(new NamedValue(name, value));
        }

        public string Lookup(string key)
        {
            return this.GetValue(key);
        }

        public string FindValue(string key)
        {
            return this.GetValue(key);
        }
    }
}
