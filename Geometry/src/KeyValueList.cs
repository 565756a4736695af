/*
 * Stores string pairs in a list searched front to back, matching keys through
 * ArcSegment.StringsEqual instead of plain equality. SetValue updates the first match or appends,
 * so all three lookups agree on which entry a key means.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Geometry
{
    public partial class KeyValueList : List<NamedValue>
    {
        public string GetValue(string key)
        {
            NamedValue item = null;
            using (List<NamedValue>.Enumerator enumerator = base.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    item = enumerator.Current;
                    // The first match in list order wins, so a later entry with an equal name is
                    // never read here.
                    if (ArcSegment.StringsEqual(item.Name, key, 957, 975))
                    {
                        return item.Value;
                    }
                }
            }
            // A null result can mean no key matched or a stored null value; ContainsKey tells
            // these apart.
            return null;
        }

        public void SetValue(string key, string value)
        {
            NamedValue item = null;
            using (List<NamedValue>.Enumerator enumerator = base.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    item = enumerator.Current;
                    if (ArcSegment.StringsEqual(item.Name, key, 1009, 899))
                    {
                        item.Value = value;
                        return;
                    }
                }
            }
            // Appending only after no name matched keeps SetValue from creating a duplicate key.
            base.Add(new NamedValue(key, value));
        }

        public bool ContainsKey(string key)
        {
            using (List<NamedValue>.Enumerator enumerator = base.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (ArcSegment.StringsEqual(enumerator.Current.Name, key, 520, 634))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal static void SubscribeClosing(Window window, CancelEventHandler handler, int guardA, int guardB)
        {
            // The handler is attached only when the two ints differ in just the bit worth 16; any
            // other pair leaves the window unchanged.
            if ((guardB ^ guardA) == 16)
            {
                window.Closing += handler;
                return;
            }
        }
    }
}
