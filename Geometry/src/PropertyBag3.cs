/*
 * Keeps string values under names in a list of NamedItem, searched front to back by exact string
 * comparison. Each lookup stops at the first entry with the name, and SetProperty appends only
 * when none matches. The two static helpers hand back a panel's Children and pass straight through
 * to PropertyInfo.SetValue.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;

namespace Geometry
{
    public class PropertyBag3 : List<NamedItem>
    {
        public string GetValue(string name)
        {
            foreach (var item in this)
            {
                if (item.Name == name)
                {
                    return item.Value;
                }
            }
            // Null means no entry has this name, but an entry whose value is null also returns
            // null.
            return null;
        }

        public void SetProperty(string name, string value)
        {
            foreach (var item in this)
            {
                if (item.Name == name)
                {
                    item.Value = value;
                    return;
                }
            }
            // Appending at the end leaves the positions of existing entries unchanged.
            Add(new NamedItem(name, value));
        }

        public bool HasProperty(string name)
        {
            foreach (var item in this)
            {
                if (item.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        internal static UIElementCollection GetPanelChildren(Panel panel, int first, int second)
        {
            return panel.Children;
        }

        internal static void SetIndexedValue(PropertyInfo property, object target, object value, object[] index, int first, int second)
        {
            property.SetValue(target, value, index);
        }
    }
}
