using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Globalization;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on ShapeSketch, copied from ShapeSketch.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class ShapeSketch
    {
    internal static void ApplyCulture(CultureInfo culture, int key1, int key2)
    {
      System.Windows.Forms.Application.CurrentCulture = culture;
    }

    internal static bool IsRectEmpty(ref Rect rect, int key1, int key2)
    {
      return rect.IsEmpty;
    }

    internal static double GetTextDimension(FormattedText text, int key1, int key2)
    {
      // Width is returned only when the two keys XOR to 3; any other pair returns the height.
      if ((key2 ^ key1) == 3)
      {
        return text.Width;
      }
      return text.Height;
    }
    }
}
