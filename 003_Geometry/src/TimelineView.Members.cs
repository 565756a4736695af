using System;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on TimelineView, copied from TimelineView.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class TimelineView
    {
        /// <summary>
        /// Returns Left when the two keys XOR to 54, and Height otherwise.
        /// </summary>
        internal static double GetRectDimension(ref Rect rect, int key1, int key2) { if ((key2 ^ key1) == 54) return rect.Left; return rect.Height; }

        internal static int GetItemCount(CollectionView view, int key1, int key2) { return view.Count; }

        internal static void SetElementTag(FrameworkElement element, object tag, int key1, int key2) { element.Tag = tag; }

        internal static DateTime GetCreationTime(FileSystemInfo info, int key1, int key2) { return info.CreationTime; }
    }
}
