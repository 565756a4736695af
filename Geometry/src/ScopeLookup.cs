using System.IO;

namespace Geometry
{
    /// <summary>
    /// The named settings of a folder node: the list of named values (KeyValueList) with the
    /// name test its callers use, and script and file-watch helpers moved here (their two
    /// trailing ints are ignored).
    /// </summary>
    public class ScopeLookup : KeyValueList
    {
        public bool ContainsName(string name)
        {
            return this.ContainsKey(name);
        }

        /// <summary>
        /// The result of calling the named method on the script object.
        /// </summary>
        internal static object InvokeScriptMethod(TORVITRO.Script.Script script, object instance, string name, int key1, int key2)
        {
            return script.Method(instance, name);
        }

        internal static object CallMethod(TORVITRO.Script.Script script, object instance, string name, int key1, int key2)
        {
            return script.Method(instance, name);
        }

        internal static void SetNotifyFilter(FileSystemWatcher watcher, NotifyFilters filters, int key1, int key2)
        {
            watcher.NotifyFilter = filters;
        }
    }
}
