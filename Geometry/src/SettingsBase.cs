namespace Geometry
{
    /// <summary>
    /// The program's settings store as the calibration window reads and writes it: the values
    /// live in PropertyBag2.Instance.
    /// </summary>
    public class SettingsBase
    {
        private static readonly SettingsBase store = new SettingsBase();

        public static SettingsBase Store
        {
            get { return store; }
        }

        public double GetDouble(string name, double defaultValue)
        {
            return PropertyBag2.Instance.GetDoubleOrDefault(name, defaultValue);
        }

        public int GetInteger(string name, int defaultValue)
        {
            return PropertyBag2.Instance.GetIntOrDefault(name, defaultValue);
        }

        public string GetString(string name, string defaultValue)
        {
            return PropertyBag2.Instance.GetStringOrDefault(name, defaultValue);
        }

        public bool GetBoolean(string name, bool defaultValue)
        {
            return PropertyBag2.Instance.GetBoolOrDefault(name, defaultValue);
        }

        public void SetValue(string name, object value)
        {
            PropertyBag2.Instance.SetValue(name, value);
        }
    }
}
