using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The value conversions the property setters call under this name. The conversions themselves
    /// are ValueConverter's; the names here are the ones the callers use. Members with two trailing
    /// ints are helpers the obfuscator moved here; those ints are ignored.
    /// </summary>
    public static class ValueConverter2
    {
        public static double ToDouble(object value, double defaultValue = 0)
        {
            return ValueConverter.ToDouble(value, defaultValue);
        }

        public static double ConvertToDouble(object value, double defaultValue)
        {
            return ValueConverter.ToDouble(value, defaultValue);
        }

        public static double ParseDouble(object value, double defaultValue)
        {
            return ValueConverter.ToDouble(value, defaultValue);
        }

        public static double Parse(string text, double defaultValue)
        {
            return ValueConverter.ToDouble(text, defaultValue);
        }

        public static double ParseOrDefault(string text, double defaultValue)
        {
            return ValueConverter.ToDouble(text, defaultValue);
        }

        public static double Evaluate(string text, double defaultValue)
        {
            return ValueConverter.ToDouble(text, defaultValue);
        }

        public static double ToNumber(string text, double defaultValue)
        {
            return ValueConverter.ToDouble(text, defaultValue);
        }

        public static double ToValue(object value, double defaultValue)
        {
            return ValueConverter.ToDouble(value, defaultValue);
        }

        public static double ConvertValue(object value, double defaultValue)
        {
            return ValueConverter.ToDouble(value, defaultValue);
        }

        public static int ToInt(object value, int defaultValue)
        {
            return ValueConverter.ToInt32(value, defaultValue);
        }

        public static int ToInt32(object value, int defaultValue = 0)
        {
            return ValueConverter.ToInt32(value, defaultValue);
        }

        public static int ConvertToInt(object value, int defaultValue)
        {
            return ValueConverter.ToInt32(value, defaultValue);
        }

        public static int ParseInt(object value, int defaultValue)
        {
            return ValueConverter.ToInt32(value, defaultValue);
        }

        public static bool ToBoolean(object value, bool defaultValue = false)
        {
            return ValueConverter.ToBoolean(value, defaultValue);
        }

        public static bool ToBool(object value, bool defaultValue)
        {
            return ValueConverter.ToBoolean(value, defaultValue);
        }

        public static bool ConvertToBoolean(object value, bool defaultValue)
        {
            return ValueConverter.ToBoolean(value, defaultValue);
        }

        public static bool ParseBoolean(string text, bool defaultValue)
        {
            return ValueConverter.ToBoolean(text, defaultValue);
        }

        public static bool ParseBool(string text, bool defaultValue)
        {
            return ValueConverter.ToBoolean(text, defaultValue);
        }

        public static byte ToByte(object value, byte defaultValue = 0)
        {
            return ValueConverter.ToByte(value, defaultValue);
        }

        public static byte ParseByte(object value, byte defaultValue)
        {
            return ValueConverter.ToByte(value, defaultValue);
        }

        public static Point3D ToPoint3D(object value, Point3D defaultValue)
        {
            return ValueConverter.ToPoint3DOrDefault(value, defaultValue);
        }

        public static Point3D ToPoint(object value, Point3D defaultValue)
        {
            return ValueConverter.ToPoint3DOrDefault(value, defaultValue);
        }

        public static Point3D OffsetFrom(object value, Point3D defaultValue)
        {
            return ValueConverter.ToPoint3DOrDefault(value, defaultValue);
        }

        public static string Format(double value)
        {
            return ValueConverter.FormatDouble(value);
        }

        internal static Microsoft.Scripting.SyntaxErrorException GetSyntaxError(TORVITRO.Script.Script script, int key1, int key2)
        {
            return script.Exception;
        }

        internal static Microsoft.Scripting.SyntaxErrorException GetScriptValue(TORVITRO.Script.Script script, int key1, int key2)
        {
            return script.Exception;
        }

        internal static System.Exception GetScriptError(TORVITRO.Script.PythonScript script, int key1, int key2)
        {
            return script.Exception;
        }

        internal static Assimp.ManagedAssimp.aiVector3D GetNormal(Assimp.ManagedAssimp.Mesh mesh, int index, int key1, int key2)
        {
            return mesh.mNormals[index];
        }

        internal static void AddChild(UIElementCollection children, UIElement child, int key1, int key2)
        {
            children.Add(child);
        }

        internal static void AppendChild(UIElementCollection children, UIElement child, int key1, int key2)
        {
            children.Add(child);
        }

        internal static bool IsFrontBufferAvailable(D3DImage image, int key1, int key2)
        {
            return image.IsFrontBufferAvailable;
        }
    }
}
