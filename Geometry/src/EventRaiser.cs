using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Controls;

namespace Geometry
{
    /// <summary>
    /// A stopwatch, plus helpers for raising events, menu item states and text tests.
    /// </summary>
    public class EventRaiser
    {
        private Stopwatch stopwatch = new Stopwatch();

        public void Start()
        {
            stopwatch.Start();
        }

        public void Stop()
        {
            stopwatch.Stop();
        }

        public TimeSpan Elapsed()
        {
            return stopwatch.Elapsed;
        }

        internal static void Raise(EventHandler handler, object sender, EventArgs e, int key1, int key2)
        {
            if (handler != null)
                handler(sender, e);
        }

        internal static bool StartsWithText(string text, string value, int key1, int key2)
        {
            return text.StartsWith(value);
        }

        internal static bool ContainsText(string text, string value, int key1, int key2)
        {
            return text.Contains(value);
        }

        internal static void SetIsChecked(MenuItem item, bool value, int key1, int key2)
        {
            item.IsChecked = value;
        }

        internal static void SetEnabled(MenuItem item, bool value, int key1, int key2)
        {
            item.IsEnabled = value;
        }

        internal static void SetState(MenuItem item, bool value, int key1, int key2)
        {
            item.IsChecked = value;
        }

        internal static int GetCount(ArrayList list, int key1, int key2)
        {
            return list.Count;
        }
    }
}
