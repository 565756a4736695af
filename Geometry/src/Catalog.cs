/*
 * Holds keyed items as two lists, one of string keys and one of values, both empty when
 * constructed.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Geometry
{
    [DefaultMember("Item")]
    internal sealed class Catalog<T>
    {
        private List<string> keys;

        private List<T> items;

        public Catalog()
        {
            this.keys = new List<string>();
            this.items = new List<T>();
        }
    }
}
