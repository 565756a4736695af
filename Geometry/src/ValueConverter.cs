using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
   public static partial class ValueConverter
   {
      static public string FormatDouble(double value)
      {
         // The format string comes from StringDecoder. Trailing '0' characters are trimmed, then
         // one more final character is removed when the text ends with a second decoded string.
         string text = string.Format(StringDecoder.DecodeString2(417595556), value).TrimEnd('0');
         if (text.EndsWith(StringDecoder.ResolveCachedString(1265196938)))
            text = text.Remove(text.Length - 1);
         return text;
      }
      
      public static double ToDouble(object value, double defaultValue = 0)
      {
         if (value == null)
            return defaultValue;
         double result = defaultValue;
         if(value is double)
            result = (double)value;
         else
         {
            try
            {
               // double.Parse uses the current culture, so separators depend on it; text like
               // "abc" throws and the catch returns defaultValue.
               result = double.Parse(value.ToString());
            }
            catch
            {
               result = defaultValue;
            }
         }
         return result;
      }
           public static float ToSingle(object value, float defaultValue = 0)
      {
         if (value == null)
            return defaultValue;
         float result = defaultValue;
         if(value is float)
            result = (float)value;
         else
         {
            try
            {
               result = float.Parse(value.ToString());
            }
            catch
            {
               result = defaultValue;
            }
         }
         return result;
      }   public static int ToInt32(object value, int defaultValue = 0)
      {
         if (value == null)
            return defaultValue;
         int result = defaultValue;
         if(value is int)
            result = (int)value;
         else
         {
            try
            {
               // Text with a fractional part such as "3.5" is not a valid Int32 and yields
               // defaultValue rather than 3.
               result = int.Parse(value.ToString());
            }
            catch
            {
               result = defaultValue;
            }
         }
         return result;
      }   public static byte ToByte(object value, byte defaultValue = 0)
      {
         if (value == null)
            return defaultValue;
         byte result = defaultValue;
         if(value is byte)
            result = (byte)value;
         else
         {
            try
            {
               // Text outside 0–255, such as "300", overflows, and the catch returns defaultValue.
               result = byte.Parse(value.ToString());
            }
            catch
            {
               result = defaultValue;
            }
         }
         return result;
      }   public static byte ToByteFromHex(object value, byte defaultValue = 0)
      {
         if (value == null)
            return defaultValue;
         byte result = defaultValue;
         if(value is byte)
            result = (byte)value;
         else
         {
            try
            {
               // The text is read as hex digits, so "FF" gives 255 and "1G" falls back to
               // defaultValue.
               result = byte.Parse(value.ToString(), System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
               result = defaultValue;
            }
         }
         return result;
      }
      
      public static bool ToBoolean(object value, bool defaultValue = false)
      {
         if (value == null)
            return defaultValue;
         bool result = defaultValue;
         if(value is bool)
            result = (bool)value;
         else
         {
            try
            {
               // bool.Parse accepts "True" or "false" in any letter case; "1" or "yes" give
               // defaultValue.
               result = bool.Parse(value.ToString());
            }
            catch
            {
               result = defaultValue;
            }
         }
         return result;
      }   public static Point3D ToPoint3D(object value)
      {
         // Unlike ToPoint3DOrDefault there is no caller default, so null and unrecognized shapes
         // give the origin (0, 0, 0).
         if (value == null)
            return new Point3D();
         Point3D point = new Point3D();
         if(value is Point3D)
            point = (Point3D)value;
         else
         {
            try
            {
               string text = value.ToString();
               string[] parts = text.Split(';');
               if(parts.Length == 1)
                  point = new Point3D(ToDouble(parts[0]), 0, 0);
               else if(parts.Length == 2)
                 point = new Point3D(ToDouble(parts[0]), ToDouble(parts[1]), 0);
               else if(parts.Length == 3)
                  point = new Point3D(ToDouble(parts[0]), ToDouble(parts[1]), ToDouble(parts[2]));
            }
            catch
            {
            }
         }
         return point;
      }
      
      public static Point3D ToPoint3DOrDefault(object value, Point3D defaultValue)
      {
         if (value == null)
            return defaultValue;
         Point3D result = defaultValue;
         if(value is Point3D)
            result = (Point3D)value;
         else
         {
            try
            {
               string text = value.ToString();
               // The splitting matches ToPoint3D, but four or more parts keep defaultValue instead
               // of the origin; an unparsable component still becomes 0, not part of the default.
               string[] parts = text.Split(';');
               if(parts.Length == 1)
                  result = new Point3D(ToDouble(parts[0]), 0, 0);
               else if(parts.Length == 2)
                 result = new Point3D(ToDouble(parts[0]), ToDouble(parts[1]), 0);
               else if(parts.Length == 3)
                  result = new Point3D(ToDouble(parts[0]), ToDouble(parts[1]), ToDouble(parts[2]));
            }
            catch
            {
               result = defaultValue;
            }
         }
         return result;
      }   }
   
}
