/*
 * Orders arcs by values read from their bounds, builds indexed 3D segments on top of Arc2, carries
 * a list of paths in event arguments, and offers small static wrappers that each forward one call
 * to WPF, WinForms, System.Drawing, SlimDX or a BinaryWriter. The integer pair those wrappers take
 * goes unused, except in the two text helpers, which wait on it first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using SlimDX;

namespace Geometry
{
  public class RectComparer : IComparer<Arc2>
  {
    /// <summary>
    /// Returns -1 when ReadRectEdge on x's bounds is below the same call on y's bounds. Returns 1
    /// when a second ReadRectEdge on x's bounds is above y's Bounds.X. Otherwise it returns 0.
    /// </summary>
    public int Compare(Arc2 x, Arc2 y)
    {
      Rect xBounds = x.Bounds;
      double xLeft = FolderNode.ReadRectEdge(ref xBounds, 135, 197);
      Rect yBounds = y.Bounds;
      if (xLeft < FolderNode.ReadRectEdge(ref yBounds, 894, 828))
      {
        return -1;
      }
      // The bounds are copied again because ReadRectEdge receives xBounds by ref and can change
      // it.
      xBounds = x.Bounds;
      double xLeftAgain = FolderNode.ReadRectEdge(ref xBounds, 290, 352);
      if (xLeftAgain > y.Bounds.X)
      {
        return 1;
      }
      return 0;
    }

    internal static void SetVisibility(UIElement element, Visibility visibility, int key1, int key2)
    {
      element.Visibility = visibility;
    }

    /// <summary>
    /// Plain Rect equality; the ref rectangle is only read.
    /// </summary>
    internal static bool Matches(ref System.Windows.Rect rect, System.Windows.Rect other, int key1, int key2)
    {
      return rect.Equals(other);
    }

    /// <summary>The colour as one 32-bit ARGB value (see LayerRegistry.ToArgb).</summary>
    internal static int ToArgb(System.Windows.Media.Color color)
    {
      return LayerRegistry.ToArgb(color);
    }
  }
  public class Segment3D : Arc2
  {
    /// <summary>
    /// Stays 0 when a constructor without an index is used.
    /// </summary>
    public int Index;

    public Segment3D(Point3D start, Point3D end, int index) : base(start, end, null)
    {
      this.Index = index;
    }

    /// <summary>
    /// The center and direction pass to Arc2, and the index is set after the base constructor runs.
    /// </summary>
    public Segment3D(Point3D start, Point3D end, Point3D center, bool clockwise, int index) : base(start, end, center, clockwise, null)
    {
      this.Index = index;
    }

    public Segment3D(Point3D start, Point3D end) : base(start, end, null)
    {
    }

    public Segment3D(Point3D start, Point3D end, Point3D center, bool clockwise) : base(start, end, center, clockwise, null)
    {
    }

    internal static void WriteFlag(BinaryWriter writer, bool value, int key1, int key2)
    {
      writer.Write(value);
    }
  }
  public class ItemListEventArgs : EventArgs
  {
    public List<SegmentPath> Items;

    public ItemListEventArgs(List<SegmentPath> items)
    {
      this.Items = items;
    }

    internal static int GetControlHeight(System.Windows.Forms.Control control, int key1, int key2)
    {
      return control.Height;
    }

    internal static void SetIntegralHeight(System.Windows.Forms.ListBox listBox, bool value, int key1, int key2)
    {
      listBox.IntegralHeight = value;
    }

    internal static bool IsBold(Font font, int key1, int key2)
    {
      return font.Bold;
    }

    internal static float GetVectorLength(ref Vector2 vector, int key1, int key2)
    {
      return vector.Length();
    }

    internal static string LowerCaseText(string text, int key1, int key2)
    {
      // Returns only when key1 XOR key2 equals 90; for any other pair the empty loop never exits.
      // For example, key1 64 and key2 26 give 90.
      while ((key2 ^ key1) != 90)
      {
      }
      return text.ToLower();
    }

    internal static byte ParseByte(string text, System.Globalization.NumberStyles styles, int key1, int key2)
    {
      // Waits in the same way for 93. byte.Parse then throws on text that is outside 0 to 255 or
      // does not fit styles.
      while ((key2 ^ key1) != 93)
      {
      }
      return byte.Parse(text, styles);
    }
  }
}
