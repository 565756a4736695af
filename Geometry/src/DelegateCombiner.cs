using System;

namespace Geometry
{
    /// <summary>
    /// The value a slider reports, and the text its handler gives back for it. Combine is a
    /// helper moved here; its two trailing ints are ignored.
    /// </summary>
    public class DelegateCombiner : EventArgs
    {
        private readonly object value;

        private string text;

        public DelegateCombiner(object value)
        {
            this.value = value;
        }

        public object GetValue()
        {
            return this.value;
        }

        public void SetText(string text)
        {
            this.text = text;
        }

        internal static Delegate Combine(Delegate first, Delegate second, int key1, int key2)
        {
            return Delegate.Combine(first, second);
        }
    }
}
