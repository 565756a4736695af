using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls.Primitives;
using System.Xml;

namespace Geometry
{
    /// <summary>
    /// A settings file of [section] headers and key=value lines, as the tool and camera files are
    /// kept. The file is read when the object is made; Section or SetSection chooses the section
    /// the getters and setters work in, and Save or Flush writes everything back. The static
    /// members are helpers the obfuscator moved here; their two trailing ints are ignored.
    /// </summary>
    public class ControlFocusHelper
    {
        private readonly string path;
        private readonly List<string> sectionOrder = new List<string>();
        private readonly Dictionary<string, List<KeyValuePair<string, string>>> sections =
            new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);
        private string current = string.Empty;

        public ControlFocusHelper(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith(";"))
                        continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        Section(line.Substring(1, line.Length - 2).Trim());
                        continue;
                    }
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                        Set(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
                }
            }
            current = string.Empty;
        }

        public void Section(string name)
        {
            current = name;
            if (!sections.ContainsKey(name))
            {
                sections[name] = new List<KeyValuePair<string, string>>();
                sectionOrder.Add(name);
            }
        }

        public void SetSection(string name)
        {
            Section(name);
        }

        public void Set(string key, object value)
        {
            List<KeyValuePair<string, string>> entries = Entries();
            string text = value == null ? string.Empty : value.ToString();
            for (int i = 0; i < entries.Count; i++)
            {
                if (string.Equals(entries[i].Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    entries[i] = new KeyValuePair<string, string>(entries[i].Key, text);
                    return;
                }
            }
            entries.Add(new KeyValuePair<string, string>(key, text));
        }

        public void SetValue(string key, object value)
        {
            Set(key, value);
        }

        public string GetValue(string key, string defaultValue)
        {
            foreach (KeyValuePair<string, string> entry in Entries())
            {
                if (string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase))
                    return entry.Value;
            }
            return defaultValue;
        }

        public string GetString(string key)
        {
            return GetValue(key, string.Empty);
        }

        public string GetString(string key, string defaultValue)
        {
            return GetValue(key, defaultValue);
        }

        public int GetInt(string key, int defaultValue)
        {
            return ValueConverter.ToInt32(GetValue(key, null), defaultValue);
        }

        public double GetDouble(string key, double defaultValue)
        {
            return ValueConverter.ToDouble(GetValue(key, null), defaultValue);
        }

        public bool GetBool(string key, bool defaultValue)
        {
            return ValueConverter.ToBoolean(GetValue(key, null), defaultValue);
        }

        public void Save()
        {
            List<string> lines = new List<string>();
            foreach (string name in sectionOrder)
            {
                lines.Add("[" + name + "]");
                foreach (KeyValuePair<string, string> entry in sections[name])
                    lines.Add(entry.Key + "=" + entry.Value);
                lines.Add(string.Empty);
            }
            File.WriteAllLines(path, lines.ToArray());
        }

        public void Flush()
        {
            Save();
        }

        private List<KeyValuePair<string, string>> Entries()
        {
            if (!sections.ContainsKey(current))
                Section(current);
            return sections[current];
        }

        internal static string GetName(XmlTextReader reader, int key1, int key2)
        {
            return reader.Name;
        }

        internal static string GetNodeName(XmlTextReader reader, int key1, int key2)
        {
            return reader.Name;
        }

        internal static double Quantize(double value, int key1, int key2)
        {
            return Math.Round(value);
        }

        internal static double Round(double value, int key1, int key2)
        {
            return Math.Round(value);
        }

        /// <summary>The value rounded up to a whole number, as a count of steps.</summary>
        internal static double Ceiling(double value, int key1, int key2)
        {
            return Math.Ceiling(value);
        }

        internal static double Acos(double value, int key1, int key2)
        {
            return Math.Acos(value);
        }

        internal static void SetRangeValue(RangeBase range, double value, int key1, int key2)
        {
            range.Value = value;
        }
    }
}
