namespace Geometry
{
    internal static class BrushFactory
    {
        /// <summary>
        /// The value put into the format text. key1 and key2 are ignored, as in the other moved
        /// helpers.
        /// </summary>
        internal static string FormatText(string format, object value, int key1, int key2)
        {
            return string.Format(format, value);
        }

        internal static string Concat(string text, char character, int key1, int key2)
        {
            return text + character;
        }

        internal static string Append(string text, char character, int key1, int key2)
        {
            return text + character;
        }

        /// <summary>
        /// A new instance of the class the script defines under that name, the object its runner
        /// calls every script method on.
        /// </summary>
        internal static object GetGlobal(TORVITRO.Script.PythonScript script, string name, int key1, int key2)
        {
            return script.Instanciate(name);
        }

        internal static string AppendChar(string text, char character, int key1, int key2)
        {
            return text + character;
        }

        internal static System.Windows.Media.Color FromScRgb(float alpha, float red, float green, float blue, int key1, int key2)
        {
            return System.Windows.Media.Color.FromScRgb(alpha, red, green, blue);
        }

        internal static System.Windows.Media.Color ColorFromScRgb(float alpha, float red, float green, float blue, int key1, int key2)
        {
            return System.Windows.Media.Color.FromScRgb(alpha, red, green, blue);
        }

        internal static string GetEncodingName(System.Text.Encoding encoding, int key1, int key2)
        {
            return encoding.WebName;
        }
    }
}
