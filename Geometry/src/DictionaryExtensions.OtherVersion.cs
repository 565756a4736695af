/*
 * Extension methods on dictionaries either read the last value in enumeration order or look up a
 * key, falling back when the key is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry
{
    public static class DictionaryExtensions
    {
        public static object GetLast(this Dictionary<object, object> dictionary)
        {
            // On an empty dictionary this throws IndexOutOfRangeException rather than returning
            // null.
            if (dictionary.Count > 0)
                return dictionary.Values.Last();

            throw new IndexOutOfRangeException(StringDecoder.DecodeString5(1434659944));
        }
        public static object GetLastValue(this Dictionary<string, object> dictionary)
        {
            // Stays null when the dictionary is empty, so unlike GetLast this returns instead of
            // throwing.
            object value = null;
            foreach (KeyValuePair<string, object> item in dictionary)
            {
                value = item.Value;
            }
            return value;
        }
        public static object GetValueOrNull(this Dictionary<string, object> dictionary, string key)
        {
            if (dictionary.ContainsKey(key))
                return dictionary[key];

            return null;
        }
        public static object GetValueOrDefault(this Dictionary<string, object> dictionary, string key, object defaultValue)
        {
            // A key stored with a null value returns null, not defaultValue.
            if (dictionary.ContainsKey(key))
                return dictionary[key];

            return defaultValue;
        }
    }
}
