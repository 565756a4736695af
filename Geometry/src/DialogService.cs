using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
	/// <summary>
	/// A settings file of named sections holding key=value lines, as the tool and operation
	/// settings are stored. The file is read when the object is made; reads and writes go to the
	/// section chosen last, and Save writes everything back. Numbers are written with a point as
	/// the decimal separator. Members with two names are one member.
	/// The static members are helpers the obfuscator moved here.
	/// </summary>
	public class DialogService
	{
		private readonly string path;

		private readonly List<string> sectionOrder = new List<string>();

		private readonly Dictionary<string, List<KeyValuePair<string, string>>> sections = new Dictionary<string, List<KeyValuePair<string, string>>>();

		private string section = string.Empty;

		public DialogService(string path)
		{
			this.path = path;
			this.AddSection(section);
			if (File.Exists(path))
			{
				foreach (string raw in File.ReadAllLines(path))
				{
					string line = raw.Trim();
					if (line.StartsWith("[") && line.EndsWith("]"))
					{
						section = line.Substring(1, line.Length - 2);
						this.AddSection(section);
						continue;
					}
					int equals = line.IndexOf('=');
					if (equals > 0)
					{
						this.Set(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
					}
				}
				section = string.Empty;
			}
		}

		private void AddSection(string name)
		{
			if (!sections.ContainsKey(name))
			{
				sections.Add(name, new List<KeyValuePair<string, string>>());
				sectionOrder.Add(name);
			}
		}

		private void Set(string key, string value)
		{
			List<KeyValuePair<string, string>> entries = sections[section];
			for (int i = 0; i < entries.Count; i++)
			{
				if (entries[i].Key == key)
				{
					entries[i] = new KeyValuePair<string, string>(key, value);
					return;
				}
			}
			entries.Add(new KeyValuePair<string, string>(key, value));
		}

		private string Get(string key)
		{
			foreach (KeyValuePair<string, string> entry in sections[section])
			{
				if (entry.Key == key)
				{
					return entry.Value;
				}
			}
			return null;
		}

		public void SetSection(string name)
		{
			section = name;
			this.AddSection(name);
		}

		public void SelectSection(string name)
		{
			this.SetSection(name);
		}

		public void UseSection(string name)
		{
			this.SetSection(name);
		}

		public string ReadString(string key, string defaultValue)
		{
			string value = this.Get(key);
			return value ?? defaultValue;
		}

		public string ReadString(string key)
		{
			return this.ReadString(key, string.Empty);
		}

		public string ReadValue(string key, string defaultValue)
		{
			return this.ReadString(key, defaultValue);
		}

		public string GetString(string key, string defaultValue)
		{
			return this.ReadString(key, defaultValue);
		}

		public string GetString(string key)
		{
			return this.ReadString(key);
		}

		public int ReadInt32(string key, int defaultValue)
		{
			int result;
			return int.TryParse(this.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public double ReadDouble(string key, double defaultValue)
		{
			double result;
			return double.TryParse(this.Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public double GetDouble(string key, double defaultValue)
		{
			return this.ReadDouble(key, defaultValue);
		}

		public bool ReadBoolean(string key, bool defaultValue)
		{
			bool result;
			return bool.TryParse(this.Get(key), out result) ? result : defaultValue;
		}

		public bool GetBoolean(string key, bool defaultValue)
		{
			return this.ReadBoolean(key, defaultValue);
		}

		public void WriteValue(string key, object value)
		{
			this.Set(key, Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		public void SetValue(string key, object value)
		{
			this.WriteValue(key, value);
		}

		public void Save()
		{
			StringBuilder text = new StringBuilder();
			foreach (string name in sectionOrder)
			{
				List<KeyValuePair<string, string>> entries = sections[name];
				if (name.Length == 0 && entries.Count == 0)
				{
					continue;
				}
				if (name.Length > 0)
				{
					text.AppendLine("[" + name + "]");
				}
				foreach (KeyValuePair<string, string> entry in entries)
				{
					text.AppendLine(entry.Key + "=" + entry.Value);
				}
			}
			File.WriteAllText(path, text.ToString());
		}

		public void WriteFile()
		{
			this.Save();
		}

		internal static MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton buttons, MessageBoxImage image, int key1, int key2)
		{
			return MessageBox.Show(message, caption, buttons, image);
		}

		internal static MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton buttons, MessageBoxImage image, int key1, int key2)
		{
			return MessageBox.Show(message, caption, buttons, image);
		}

		internal static SlimDX.Matrix RotationX(float angle, int key1, int key2)
		{
			return SlimDX.Matrix.RotationX(angle);
		}

		/// <summary>
		/// The panel's own text brush, which its item labels take over.
		/// </summary>
		internal static Brush GetForeground(NavigationPanel panel, int key1, int key2)
		{
			return panel.Foreground;
		}
	}
}
