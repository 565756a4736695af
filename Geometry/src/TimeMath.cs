using System;

namespace Geometry
{
    internal static class TimeMath
    {
        /// <summary>
        /// The time from start to now. key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static TimeSpan Elapsed(DateTime now, DateTime start, int key1, int key2)
        {
            return now - start;
        }

        internal static TimeSpan Subtract(DateTime now, DateTime start, int key1, int key2)
        {
            return now - start;
        }

        internal static TimeSpan Difference(DateTime now, DateTime start, int key1, int key2)
        {
            return now - start;
        }

        /// <summary>
        /// The length of the span in milliseconds.
        /// </summary>
        internal static double Total(ref TimeSpan span, int key1, int key2)
        {
            return span.TotalMilliseconds;
        }

        internal static double GetTotal(ref TimeSpan span, int key1, int key2)
        {
            return span.TotalMilliseconds;
        }

        internal static double TotalMilliseconds(ref TimeSpan span, int key1, int key2)
        {
            return span.TotalMilliseconds;
        }
    }
}
