/*
 * Generic container keeping a list of names beside a list of items, both created empty by the
 * constructor.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Geometry
{
    [DefaultMember("Item")]
    internal sealed class Registry<T>
    {
        List<string> names;
        List<T> items;

        public Registry()
        {
            names = new List<string>();
            items = new List<T>();
        }
    }
}
