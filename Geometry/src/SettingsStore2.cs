using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// The named settings under the names one version of the program uses: the entries, the
    /// settings file and the change notification are those of PropertyBag2. FieldAccessor is the
    /// application's store, read from the settings file when first used; the option pages derive
    /// from this class and copy their values from it. Each getter with a default returns the
    /// default when the entry holds no value of that kind.
    /// </summary>
    public class SettingsStore2 : PropertyBag2
    {
        private static SettingsStore2 fieldAccessor;

        /// <summary>
        /// Runs before the first store or option page is made, so the application's store is the
        /// first PropertyBag2 and becomes PropertyBag2.Instance as well.
        /// </summary>
        static SettingsStore2()
        {
            fieldAccessor = new SettingsStore2();
            fieldAccessor.Load();
        }

        public static SettingsStore2 FieldAccessor
        {
            get
            {
                return fieldAccessor;
            }
        }

        public void Set(string name, object value)
        {
            this.SetValue(name, value);
        }

        public void Put(string name, object value)
        {
            this.SetValue(name, value);
        }

        public object Get(string name)
        {
            return this.GetValue(name);
        }

        public object Get(string name, object defaultValue)
        {
            return this.GetValueOrDefault(name, defaultValue);
        }

        public object GetValue(string name, object defaultValue)
        {
            return this.GetValueOrDefault(name, defaultValue);
        }

        public T GetValue<T>(string name, T defaultValue)
        {
            object value = this.GetValueOrDefault(name, defaultValue);
            if (value == null)
            {
                return defaultValue;
            }
            if (value is T)
            {
                return (T)value;
            }
            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        public object ReadObject(string name, object defaultValue)
        {
            return this.GetValueOrDefault(name, defaultValue);
        }

        public bool GetBool(string name, bool defaultValue)
        {
            return this.GetBoolOrDefault(name, defaultValue);
        }

        public bool ReadBool(string name, bool defaultValue)
        {
            return this.GetBoolOrDefault(name, defaultValue);
        }

        public bool GetBoolean(string name, bool defaultValue)
        {
            return this.GetBoolOrDefault(name, defaultValue);
        }

        public bool GetBoolValue(string name)
        {
            return this.GetBool(name);
        }

        public bool GetFlag(string name)
        {
            return this.GetBool(name);
        }

        public int GetInt(string name, int defaultValue)
        {
            return this.GetIntOrDefault(name, defaultValue);
        }

        public int ReadInt(string name, int defaultValue)
        {
            return this.GetIntOrDefault(name, defaultValue);
        }

        public int GetIntValue(string name, int defaultValue)
        {
            return this.GetIntOrDefault(name, defaultValue);
        }

        public int GetIntValue(string name)
        {
            return this.GetInt(name);
        }

        public double GetDouble(string name, double defaultValue)
        {
            return this.GetDoubleOrDefault(name, defaultValue);
        }

        public double ReadDouble(string name, double defaultValue)
        {
            return this.GetDoubleOrDefault(name, defaultValue);
        }

        public double GetLength(string name, double defaultValue)
        {
            return this.GetDoubleOrDefault(name, defaultValue);
        }

        public double Get(string name, double defaultValue)
        {
            return this.GetDoubleOrDefault(name, defaultValue);
        }

        public double GetNumber(string name, double defaultValue)
        {
            return this.GetDoubleOrDefault(name, defaultValue);
        }

        public double GetDoubleValue(string name)
        {
            return this.GetDouble(name);
        }

        public double GetNumber(string name)
        {
            return this.GetDouble(name);
        }

        public float GetSingle(string name, float defaultValue)
        {
            return this.GetFloat(name, defaultValue);
        }

        public string GetString(string name, object defaultValue)
        {
            return this.GetStringOrDefault(name, defaultValue);
        }

        public string GetArg(string name, object defaultValue)
        {
            return this.GetStringOrDefault(name, defaultValue);
        }

        public string GetText(string name, object defaultValue)
        {
            return this.GetStringOrDefault(name, defaultValue);
        }

        public Color GetColor(string name, Color defaultValue)
        {
            return this.GetColorOrDefault(name, defaultValue);
        }

        public Color ReadColor(string name, Color defaultValue)
        {
            return this.GetColorOrDefault(name, defaultValue);
        }

        public Color Read(string name, Color defaultValue)
        {
            return this.GetColorOrDefault(name, defaultValue);
        }

        public Color Get(string name, Color defaultValue)
        {
            return this.GetColorOrDefault(name, defaultValue);
        }

        public Color GetColorValue(string name, Color defaultValue)
        {
            return this.GetColorOrDefault(name, defaultValue);
        }

        public Color GetColorValue(string name)
        {
            return this.GetColor(name);
        }

        /// <summary>
        /// Listeners get the changed entry's name as the sender.
        /// </summary>
        public void AddValueChangedHandler(EventHandler handler)
        {
            this.Changed += handler;
        }

        /// <summary>
        /// An edit of an entry is announced through the same change notification.
        /// </summary>
        public void AddEditRequestedHandler(EventHandler handler)
        {
            this.Changed += handler;
        }

        public void ApplyChange(string name)
        {
            this.ApplySetting(name);
        }

        /// <summary>
        /// Option pages override this to refresh the entries that depend on the named one.
        /// </summary>
        public virtual void ApplySetting(string name)
        {
            this.OnEntryChanged(name);
        }

        /// <summary>
        /// Takes the named entry's value from the application's store when it holds one.
        /// </summary>
        public virtual void Load(string name)
        {
            if (this != FieldAccessor && FieldAccessor.HasEntry(name))
            {
                this.SetValue(name, FieldAccessor.GetValue(name));
            }
        }

        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static bool HasError(TORVITRO.Script.Script script, int key1, int key2)
        {
            return script.HasException;
        }

        internal static double GetColumnWidthValue(ColumnDefinition column, int key1, int key2)
        {
            return column.ActualWidth;
        }
    }
}
