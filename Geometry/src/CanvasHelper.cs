using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Finds elements inside templated controls and copies elements taken from resources, so a
    /// resource can be shown more than once. Owner is the main window these helpers serve.
    /// </summary>
    public static class CanvasHelper
    {
        public static Window Owner { get; set; }

        /// <summary>
        /// The first element below the root, in the visual tree, with the given name, or null.
        /// </summary>
        public static object FindChild(FrameworkElement root, string name)
        {
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(root, i) as FrameworkElement;
                if (child == null)
                    continue;
                if (child.Name == name)
                    return child;
                object found = FindChild(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Every element below the root, in the visual tree, of the given type, in tree order.
        /// </summary>
        public static List<DependencyObject> FindChildren(FrameworkElement root, Type type)
        {
            List<DependencyObject> found = new List<DependencyObject>();
            Collect(root, type, found);
            return found;
        }

        private static void Collect(DependencyObject parent, Type type, List<DependencyObject> found)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (type.IsInstanceOfType(child))
                    found.Add(child);
                Collect(child, type, found);
            }
        }

        /// <summary>A new element made from the element's XAML.</summary>
        public static UIElement CloneElement(UIElement element)
        {
            return Clone(element);
        }

        public static UIElement Clone(UIElement element)
        {
            return (UIElement)XamlReader.Parse(XamlWriter.Save(element));
        }
    }
}
