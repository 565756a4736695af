using System.Windows;

namespace Geometry
{
    /// <summary>
    /// Takes a resource element as the framework element the marquee lays out.
    /// </summary>
    public static class ElementCast
    {
        public static FrameworkElement Cast(UIElement element)
        {
            return (FrameworkElement)element;
        }
    }
}
