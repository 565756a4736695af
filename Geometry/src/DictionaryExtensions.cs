/*
 * Extension helpers for reading Dictionary values. Two return the value of the last enumerated
 * entry and differ only in how they treat an empty dictionary. Two others look up a key and return
 * null or a caller-supplied default when it is absent. One internal wrapper lists a directory's
 * subdirectories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Geometry
{
    public static class DictionaryExtensions
    {
        public static Object GetLastValue(this Dictionary<Object, Object> dictionary)
        {
            // Unlike GetLastEnumeratedValue, an empty dictionary throws IndexOutOfRangeException
            // here instead of yielding null.
            if (dictionary.Count > 0)
            {
                // Returns the value of the last entry in enumeration order.
                return dictionary.Values.Last();
            }
            else throw new IndexOutOfRangeException(StringDecoder.DecryptString(428063371));
        }
        public static Object GetLastEnumeratedValue(this Dictionary<System.String, Object> dictionary)
        {
            Object t = null;
            // Returns the value of the last entry in enumeration order, and
            // returns null for an empty dictionary.
            foreach (KeyValuePair<System.String, Object> p in dictionary)
            {
                Object t2 = p.Value;
                // Overwritten on each pass, so after the loop t holds the final entry; with
                // entries a→1 then b→2 it ends as 2.
                t = t2;
            }
            return t;
        }
        public static Object GetValueOrNull(this Dictionary<String, Object> dictionary, System.String key)
        {
            // A key stored with a null value also returns null, so callers cannot tell it apart
            // from a missing key.
            if (dictionary.ContainsKey(key))
            {
                return dictionary[key];
            }
            else return null;
        }
        /// <summary>
        /// A present key whose value is null still returns null, not def.
        /// </summary>
        public static Object GetValueOrDefault(this Dictionary<String, Object> dictionary,String key, Object def)
        {
            if (dictionary.ContainsKey(key))
            {
                return dictionary[key];
            }
            else return def;
        }
        internal static String[] GetSubdirectories(System.String path, int key1, int key2)
        {
            // Returns full paths of the immediate subdirectories only; nested folders are not
            // included.
            return Directory.GetDirectories(path);
        }
    }
}
