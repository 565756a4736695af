using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Finds elements in the logical tree or by name, copies elements and other helpers moved
    /// here; the two trailing ints, where present, are ignored.
    /// </summary>
    public static class ElementFinder
    {
        /// <summary>
        /// The main window, set when it is created.
        /// </summary>
        public static MainWindow4 CurrentWindow { get; set; }

        /// <summary>
        /// Every element below root in the logical tree that is of the given type, in tree order:
        /// the callers look into rows they built in code (a tree item's header before its child
        /// rows, a list item's content), not into the controls' templates.
        /// </summary>
        public static List<FrameworkElement> FindChildren(DependencyObject root, Type type)
        {
            List<FrameworkElement> found = new List<FrameworkElement>();
            Collect(root, type, found);
            return found;
        }

        private static void Collect(DependencyObject parent, Type type, List<FrameworkElement> found)
        {
            foreach (object entry in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject child = entry as DependencyObject;
                if (child == null)
                    continue;
                if (type.IsInstanceOfType(child) && child is FrameworkElement)
                {
                    found.Add((FrameworkElement)child);
                }
                Collect(child, type, found);
            }
        }

        public static List<FrameworkElement> FindAll(DependencyObject root, Type type)
        {
            return FindChildren(root, type);
        }

        public static List<FrameworkElement> FindVisualChildren(DependencyObject root, Type type)
        {
            return FindChildren(root, type);
        }

        public static List<FrameworkElement> FindElementsOfType(DependencyObject root, Type type)
        {
            return FindChildren(root, type);
        }

        /// <summary>
        /// The element below root in the logical tree that has the given name, or null.
        /// </summary>
        public static FrameworkElement FindChild(DependencyObject root, string name)
        {
            foreach (FrameworkElement element in FindChildren(root, typeof(FrameworkElement)))
            {
                if (element.Name == name)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// The element at or below root in the logical tree that has the given name, or null: the
        /// callers look up the named parts of a copied resource they placed in a window made in code,
        /// whose names stand in the copy's own name scope, out of reach of the window's FindName.
        /// </summary>
        public static object FindElement(FrameworkElement root, string name)
        {
            return LogicalTreeHelper.FindLogicalNode(root, name);
        }

        public static object FindByName(FrameworkElement root, string name)
        {
            return LogicalTreeHelper.FindLogicalNode(root, name);
        }

        /// <summary>
        /// A separate copy of the element, made through its XAML.
        /// </summary>
        public static UIElement CloneElement(UIElement element)
        {
            return (UIElement)XamlReader.Parse(XamlWriter.Save(element));
        }

        public static object Clone(FrameworkElement element)
        {
            return XamlReader.Parse(XamlWriter.Save(element));
        }

        internal static string[] ReadAllLines(string path, Encoding encoding, int key1, int key2)
        {
            return File.ReadAllLines(path, encoding);
        }

        internal static void StartThread(Thread thread, object state, int key1, int key2)
        {
            thread.Start(state);
        }
    }
}
