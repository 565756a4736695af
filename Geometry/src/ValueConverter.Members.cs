using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
   public static partial class ValueConverter
   {
      /// <summary>A colour from a property value (see DelegateRemover.ToColor).</summary>
      public static Color ToColor(object value)
      {
         return DelegateRemover.ToColor(value);
      }

      /// <summary>A colour from a property value (see DelegateRemover.ToColor).</summary>
      public static Color Convert(object value)
      {
         return DelegateRemover.ToColor(value);
      }

      /// <summary>Text that is no colour gives the fallback.</summary>
      public static Color ParseColor(string text, Color fallback)
      {
         return DelegateRemover.ParseColor(text, fallback);
      }

      /// <summary>WPF's named colours, in the order of KnownColorNames.</summary>
      public static Color[] KnownColors()
      {
         return DelegateRemover.PresetColors();
      }

      public static string[] KnownColorNames()
      {
         return DelegateRemover.PresetNames();
      }

      internal static string ConvertToString(object value, int key1, int key2)
      {
         return value.ToString();
      }

      internal static string ToText(object value, int key1, int key2)
      {
         return value.ToString();
      }

      internal static string ValueToString(object value, int key1, int key2)
      {
         return value.ToString();
      }

      internal static string AsString(object value, int key1, int key2)
      {
         return value.ToString();
      }

      internal static string ToDisplayString(object value, int key1, int key2)
      {
         return value.ToString();
      }

      internal static string FormatVersion(Version version, int key1, int key2)
      {
         return version.ToString();
      }

      internal static string ReplaceChar(string text, char oldChar, char newChar, int key1, int key2)
      {
         return text.Replace(oldChar, newChar);
      }

      internal static double GetSizeX(ref Rect3D rect, int key1, int key2)
      {
         return rect.SizeX;
      }

      internal static void SetDeviceWindow(SlimDX.Direct3D9.PresentParameters parameters, IntPtr handle, int key1, int key2)
      {
         parameters.DeviceWindowHandle = handle;
      }

      internal static void Ⴐ(BackgroundWorker worker, int key1, int key2)
      {
         worker.RunWorkerAsync();
      }

      /// <summary>The vector scaled by the factor, as a point (ArcTrajectory's rim offset).</summary>
      internal static Point3D Scale(double factor, Vector3D vector, int key1, int key2)
      {
         return (Point3D)(vector * factor);
      }
   }
}
