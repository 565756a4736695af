using System;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
	/// <summary>
	/// The settings store under the names the main window and the option pages use: PropertyBag2
	/// with reads that take a default. The first one made is the application's store (Api, also
	/// Instance); each option page is one too, holding its own values until they are copied into
	/// the application's store. A changed entry reaches a page as ApplySetting and then OnLoad.
	/// Members with several names are one member.
	/// </summary>
	public class FontFactory : PropertyBag2
	{
		private static FontFactory api;

		public FontFactory()
		{
			if (api == null)
			{
				api = this;
			}
		}

		public static FontFactory Api
		{
			get { return api; }
		}

		public static FontFactory Instance
		{
			get { return api; }
		}

		public override void OnEntryChanged(string name)
		{
			this.ApplySetting(name);
		}

		public virtual void ApplySetting(string name)
		{
			this.OnLoad(name);
		}

		public virtual void OnLoad(string name)
		{
			base.OnEntryChanged(name);
		}

		public void Notify(string name)
		{
			this.RaiseChanged(name);
		}

		public object GetValue(string name, object defaultValue)
		{
			return this.GetValueOrDefault(name, defaultValue);
		}

		public void AddChangedHandler(EventHandler handler)
		{
			this.Changed += handler;
		}

		public void RemoveChangedHandler(EventHandler handler)
		{
			this.Changed -= handler;
		}

		public void SaveSettings()
		{
			this.Save();
		}

		public int GetEntryCount()
		{
			return this.Count;
		}

		public string GetNameAt(int index)
		{
			return this.NameAt(index);
		}

		public object GetValueAt(int index)
		{
			return this.ValueAt(index);
		}

		public void StoreValue(string name, object value)
		{
			this.SetValue(name, value);
		}

		public void Set(string name, object value)
		{
			this.SetValue(name, value);
		}

		public void Write(string name, object value)
		{
			this.SetValue(name, value);
		}

		public void SetOption(string name, int value)
		{
			this.SetValue(name, value);
		}

		public void SetSetting(string name, object value)
		{
			this.SetValue(name, value);
		}

		public object GetSetting(string name)
		{
			return this.GetValue(name);
		}

		public object ReadSetting(string name)
		{
			return this.GetValue(name);
		}

		public int ReadSetting(string name, int defaultValue)
		{
			return this.GetIntOrDefault(name, defaultValue);
		}

		public object ReadValue(string name, object defaultValue)
		{
			return this.GetValueOrDefault(name, defaultValue);
		}

		public object ReadObject(string name, object defaultValue)
		{
			return this.GetValueOrDefault(name, defaultValue);
		}

		public string GetString(string name, object defaultValue)
		{
			return this.GetStringOrDefault(name, defaultValue);
		}

		public string GetStringSetting(string name, object defaultValue)
		{
			return this.GetStringOrDefault(name, defaultValue);
		}

		public string GetStringSetting(string name)
		{
			return this.GetString(name);
		}

		public string Format(string name, object defaultValue)
		{
			return this.GetStringOrDefault(name, defaultValue);
		}

		public string FormatTitle(string name, object defaultValue)
		{
			return this.GetStringOrDefault(name, defaultValue);
		}

		public string GetText(string name)
		{
			return this.GetString(name);
		}

		public double GetDouble(string name, double defaultValue)
		{
			return this.GetDoubleOrDefault(name, defaultValue);
		}

		public double ReadDouble(string name, double defaultValue)
		{
			return this.GetDoubleOrDefault(name, defaultValue);
		}

		public double Read(string name, double defaultValue)
		{
			return this.GetDoubleOrDefault(name, defaultValue);
		}

		public double GetDoubleSetting(string name, double defaultValue)
		{
			return this.GetDoubleOrDefault(name, defaultValue);
		}

		/// <summary>
		/// The main window reads its grid and snap values with this after the options dialog.
		/// </summary>
		public double ReadDouble(string name)
		{
			return this.GetDouble(name);
		}

		public bool GetBool(string name, bool defaultValue)
		{
			return this.GetBoolOrDefault(name, defaultValue);
		}

		public bool ReadBool(string name, bool defaultValue)
		{
			return this.GetBoolOrDefault(name, defaultValue);
		}

		public bool GetFlag(string name, bool defaultValue)
		{
			return this.GetBoolOrDefault(name, defaultValue);
		}

		public bool ReadFlag(string name, bool defaultValue)
		{
			return this.GetBoolOrDefault(name, defaultValue);
		}

		public bool GetBoolSetting(string name, bool defaultValue)
		{
			return this.GetBoolOrDefault(name, defaultValue);
		}

		public int GetInt(string name, int defaultValue)
		{
			return this.GetIntOrDefault(name, defaultValue);
		}

		public int ReadInt(string name, int defaultValue)
		{
			return this.GetIntOrDefault(name, defaultValue);
		}

		public int GetPreference(string name, int defaultValue)
		{
			return this.GetIntOrDefault(name, defaultValue);
		}

		public int GetIntSetting(string name, int defaultValue)
		{
			return this.GetIntOrDefault(name, defaultValue);
		}

		public Color GetColor(string name, Color defaultValue)
		{
			return this.GetColorOrDefault(name, defaultValue);
		}

		public Color ReadColor(string name, Color defaultValue)
		{
			return this.GetColorOrDefault(name, defaultValue);
		}

		public Color GetColorSetting(string name, Color defaultValue)
		{
			return this.GetColorOrDefault(name, defaultValue);
		}

		public DateTime GetDate(string name, DateTime defaultValue)
		{
			return this.GetDateTime(name, defaultValue);
		}

		internal static MessageBoxResult ShowMessage(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxImage image, int key1, int key2)
		{
			return MessageBox.Show(owner, message, caption, buttons, image);
		}

		/// <summary>
		/// The background of the header cells in the grid editor.
		/// </summary>
		internal static Brush GetHeaderBrush(int key1, int key2)
		{
			return SystemColors.ControlBrush;
		}

		/// <summary>
		/// The text brush of a selected line.
		/// </summary>
		internal static Brush GetSelectedTextBrush(int key1, int key2)
		{
			return SystemColors.HighlightTextBrush;
		}
	}
}
