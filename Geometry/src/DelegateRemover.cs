using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Colour conversions and the named colour presets, plus two delegate helpers.
    /// </summary>
    public static class DelegateRemover
    {
        private static Color[] presetColors;
        private static string[] presetNames;

        /// <summary>
        /// A colour from a property value: a Color as it is, a GDI colour by its channels, text
        /// as WPF's ColorConverter reads it (#AARRGGBB, #RRGGBB or a colour name).
        /// </summary>
        public static Color ToColor(object value)
        {
            if (value is Color)
                return (Color)value;
            if (value is System.Drawing.Color)
            {
                System.Drawing.Color gdi = (System.Drawing.Color)value;
                return Color.FromArgb(gdi.A, gdi.R, gdi.G, gdi.B);
            }
            if (value is string)
                return (Color)System.Windows.Media.ColorConverter.ConvertFromString((string)value);
            return (Color)value;
        }

        public static Color ConvertToColor(object value)
        {
            return ToColor(value);
        }

        public static Color ParseColor(string text)
        {
            return (Color)System.Windows.Media.ColorConverter.ConvertFromString(text);
        }

        /// <summary>
        /// Gives fallback when text is no colour.
        /// </summary>
        public static Color ParseColor(string text, Color fallback)
        {
            try
            {
                return (Color)System.Windows.Media.ColorConverter.ConvertFromString(text);
            }
            catch (FormatException)
            {
                return fallback;
            }
        }

        public static Color ParseColorOrDefault(string text, Color fallback)
        {
            return ParseColor(text, fallback);
        }

        /// <summary>
        /// The text a colour is stored under in the settings, #AARRGGBB.
        /// </summary>
        public static string ToStoredValue(object value)
        {
            if (value is Color)
                return ((Color)value).ToString(CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// WPF's named colours, in the order of PresetNames.
        /// </summary>
        public static Color[] PresetColors()
        {
            LoadPresets();
            return presetColors;
        }

        public static string[] PresetNames()
        {
            LoadPresets();
            return presetNames;
        }

        public static Color[] GetPresetColors()
        {
            return PresetColors();
        }

        public static string[] GetPresetNames()
        {
            return PresetNames();
        }

        private static void LoadPresets()
        {
            if (presetColors != null)
                return;
            List<Color> colors = new List<Color>();
            List<string> names = new List<string>();
            foreach (PropertyInfo property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                colors.Add((Color)property.GetValue(null, null));
                names.Add(property.Name);
            }
            presetColors = colors.ToArray();
            presetNames = names.ToArray();
        }

        internal static Delegate Remove(Delegate source, Delegate value, int key1, int key2)
        {
            return Delegate.Remove(source, value);
        }

        internal static void RemoveChangedHandler(FileSystemWatcher watcher, FileSystemEventHandler handler, int key1, int key2)
        {
            watcher.Changed -= handler;
        }
    }

    public static class ColorValue
    {
        public static Color FromObject(object value)
        {
            return DelegateRemover.ToColor(value);
        }
    }

    public static class ColorCast
    {
        public static Color ToColor(object value)
        {
            return DelegateRemover.ToColor(value);
        }
    }

    public static class ColorConversion
    {
        public static Color ToColor(object value)
        {
            return DelegateRemover.ToColor(value);
        }
    }
}
