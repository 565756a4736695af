using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved here. The two trailing ints of each call are ignored.
    /// </summary>
    public static class EventRegistry
    {
        internal static void SetHeader(HeaderedItemsControl item, object header, int key1, int key2)
        {
            item.Header = header;
        }

        /// <summary>The value stored under the key, or null when there is none.</summary>
        public static object GetValue(Dictionary<string, object> values, string key)
        {
            object value;
            values.TryGetValue(key, out value);
            return value;
        }

        internal static void AddTickHandler(DispatcherTimer timer, EventHandler handler, int key1, int key2)
        {
            timer.Tick += handler;
        }

        internal static Point GetBottomRight(ref Rect rect, int key1, int key2)
        {
            return rect.BottomRight;
        }

        internal static void SetEnabled(UIElement element, bool value, int key1, int key2)
        {
            element.IsEnabled = value;
        }

        internal static object GetNewValue(ref DependencyPropertyChangedEventArgs e, int key1, int key2)
        {
            return e.NewValue;
        }
    }
}
