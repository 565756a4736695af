/*
 * Helpers that return a list's last element, throwing IndexOutOfRangeException when the list is
 * empty, plus internal wrappers around a collection, control, mutex or script call. Two of the
 * wrappers act only when their two int arguments XOR to a set value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;

namespace Geometry
{
    public static class ApplicationHelpers
    {
        public static System.String GetLastString(this List<System.String> list)
        {
            // An empty list throws instead of returning null, so callers expecting empty input
            // must check Count first.
            if (list.Count > 0) 
            { 
                return list[list.Count - 1];
            }
            else throw new IndexOutOfRangeException(StringDecoder.DecodeString4(978986396));
        }
        public static System.Object GetLastObject(this List<System.Object> list)
        {
            if (list.Count > 0)
            {
                return list[list.Count - 1];
            }
            else throw new IndexOutOfRangeException(StringDecoder.DecryptString2(920046809));
        }
        internal static void ClearArrayList(ArrayList list, int key1, int key2)
        {
            // Clears only when key1 XOR key2 is 75, e.g. 72 and 3 (72 ^ 3 = 75); any other pair
            // leaves the list unchanged.
            if ((key1 ^ key2) == 75) list.Clear();
        }
        internal static object GetArrayValue(Array array, int index, int key1, int key2)
        {
            return array.GetValue(index);
        }
        internal static void SetFontSize(Control control, double size, int key1, int key2)
        {
            // Sets the size only when the keys XOR to 4, e.g. 1 and 5; otherwise the control keeps
            // its current FontSize.
            if ((key2 ^ key1) == 4) control.FontSize = size;
        }
        internal static Mutex OpenMutex(string name, int key1, int key2)
        {
            // Mutex.OpenExisting throws if no mutex with this name exists, rather than creating
            // one.
            return Mutex.OpenExisting(name);
        }
        internal static bool IsProcessed(TORVITRO.Script.Script script, int key1, int key2)
        {
            return script.Processed;
        }
    }
}
