/*
 * Compares boxed numbers for Array.Sort, choosing the numeric type from x alone and casting y to
 * that type.
 */
using System.Collections;

namespace Geometry
{
    public class NumericComparer : IComparer
    {
        public NumericComparer()
        {
        }

        /// <summary>
        /// Checks int, decimal, double, float, long and short in that order. The value y must box
        /// the same type as x, or the unboxing cast throws InvalidCastException. For example,
        /// Compare(3, 7) gives -1 and Compare(2.5, 2.5) gives 0. Any other type of x, including
        /// null, falls through and returns 0, so such items compare as equal.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x is int)
            {
                if ((int)x < (int)y) { return -1; }
                if ((int)x > (int)y) { return 1; }
                return 0;
            }
            if (x is decimal)
            {
                if ((decimal)x < (decimal)y) { return -1; }
                if ((decimal)x > (decimal)y) { return 1; }
                return 0;
            }
            if (x is double)
            {
                if ((double)x < (double)y) { return -1; }
                if ((double)x > (double)y) { return 1; }
                return 0;
            }
            if (x is float)
            {
                if ((float)x < (float)y) { return -1; }
                if ((float)x > (float)y) { return 1; }
                return 0;
            }
            if (x is long)
            {
                if ((long)x < (long)y) { return -1; }
                if ((long)x > (long)y) { return 1; }
                return 0;
            }
            if (x is short)
            {
                if ((short)x < (short)y) { return -1; }
                if ((short)x > (short)y) { return 1; }
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Returns the control's Header property as it is.
        /// </summary>
        internal static object GetHeader(System.Windows.Controls.HeaderedItemsControl control, int key1, int key2)
        {
            return control.Header;
        }
    }
}
