using System.Windows.Input;

namespace Geometry {
    /// <summary>
    /// One axis column's settings (name, scale, offset, steps, jog keys), kept in a shared store
    /// under keys that include Name.
    /// </summary>
    public class AxisSetup {
        public int Slot = 0;
        public int Rank = 0;
        public string Name;
        public double Scale = 1;
        public double ScaleSquared = 1;
        public double UpperBound = 100;
        public double InitialRatio;
        public double Ratio = 1;
        public int Mode = 0;
        public double Offset = 0;
        public double Spacing;
        public double Padding;
        public double Margin = 0;
        public int Anchor = -1;
        public double Threshold;
        public int Min = 0;
        public double Weight;
        public MotionDevice Config;
        public int StartIndex = -1;
        public int Direction = 1;
        public int MinStep = -1;
        public int MaxStep = 1;
        public double Bias;
        public int Cursor = -1;
        public bool IsEnabled = true;
        public Key PrimaryKey = Key.None;
        public Key SecondaryKey = Key.None;

        /// <summary>
        /// Resets every default explicitly. ScaleSquared starts equal to Scale, which matches its
        /// square only because Scale is 1.
        /// </summary>
        public AxisSetup(MotionDevice device) {
          this.Config = device;
          this.Scale = 1;
          this.ScaleSquared = this.Scale;
          this.UpperBound = 100;
          this.Offset = 0;
          this.Mode = 0;
          this.Margin = 0;
          this.Anchor = -1;
          this.Ratio = 1;
          // InitialRatio starts from Ratio, so both start at 1.
          this.InitialRatio = this.Ratio;
          this.StartIndex = -1;
          this.Direction = 1;
          this.MinStep = -1;
          this.MaxStep = 1;
          this.Bias = 0;
          this.Cursor = -1;
          this.IsEnabled = true;
          this.PrimaryKey = Key.None;
          this.SecondaryKey = Key.None; }
        /// <summary>
        /// Copies the listed fields from other; fields not listed keep this instance's own values.
        /// Config is shared with other, not duplicated.
        /// </summary>
        public void CopyFrom(AxisSetup other) {
          this.Config = other.Config;
          this.Name = other.Name;
          this.Scale = other.Scale;
          // Derived from the copied Scale rather than taken from other.ScaleSquared.
          this.ScaleSquared = this.Scale * this.Scale;
          this.InitialRatio = other.InitialRatio;
          this.UpperBound = other.UpperBound;
          this.Offset = other.Offset;
          this.Spacing = other.Spacing;
          this.Padding = other.Padding;
          this.StartIndex = other.StartIndex;
          this.Direction = other.Direction;
          this.Threshold = other.Threshold;
          this.Min = other.Min;
          this.MaxStep = other.MaxStep;
          this.MinStep = other.MinStep;
          this.Bias = other.Bias;
          this.Cursor = other.Cursor;
          this.IsEnabled = other.IsEnabled;
          this.PrimaryKey = other.PrimaryKey;
          this.SecondaryKey = other.SecondaryKey; }
        /// <summary>
        /// The constructor's defaults stay in place for every field not assigned below.
        /// </summary>
        public AxisSetup Clone() {
          // Config is shared with this instance, not duplicated.
          AxisSetup clone = new AxisSetup(this.Config);
          clone.Name = this.Name;
          clone.Scale = this.Scale;
          clone.ScaleSquared = this.Scale * this.Scale;
          clone.InitialRatio = this.InitialRatio;
          clone.UpperBound = this.UpperBound;
          clone.Offset = this.Offset;
          clone.Spacing = this.Spacing;
          clone.Padding = this.Padding;
          clone.StartIndex = this.StartIndex;
          clone.Direction = this.Direction;
          clone.Threshold = this.Threshold;
          clone.Min = this.Min;
          clone.MaxStep = this.MaxStep;
          clone.MinStep = this.MinStep;
          clone.Bias = this.Bias;
          clone.Cursor = this.Cursor;
          clone.IsEnabled = this.IsEnabled;
          clone.PrimaryKey = this.PrimaryKey;
          clone.SecondaryKey = this.SecondaryKey;
          return clone; }
        /// <summary>
        /// The cast truncates toward zero: Scale 1.5 with value 3 gives 4.5, which becomes 4, and
        /// with value -3 gives -4.5, which becomes -4.
        /// </summary>
        public int ScaleValue(double value) {
          return ((int)((this.Scale * value))); }
        /// <summary>
        /// Each read falls back to the field's current value, so settings that were never saved
        /// keep whatever the constructor or an earlier copy set.
        /// </summary>
        public void LoadSettings() {
          // Every store key is a fixed prefix, then Name, then "Position". A null Name
          // concatenates as empty, so all unnamed views share one set of keys, as do any two views
          // with the same Name.
          this.Scale = PropertyBag2.Instance.GetDoubleOrDefault("Scale" + this.Name + "Position", this.Scale);
          // The prefixes do not match the field names (InitialRatio is under "Width", StartIndex
          // under "Red" and so on). Saved data is found only by these exact strings, so renaming a
          // prefix loses what was stored earlier.
          this.InitialRatio = PropertyBag2.Instance.GetDoubleOrDefault("Width" + this.Name + "Position", this.InitialRatio);
          this.UpperBound = PropertyBag2.Instance.GetDoubleOrDefault("Height" + this.Name + "Position", this.UpperBound);
          this.Offset = PropertyBag2.Instance.GetDoubleOrDefault("X" + this.Name + "Position", this.Offset);
          this.Spacing = PropertyBag2.Instance.GetDoubleOrDefault("Y" + this.Name + "Position", this.Spacing);
          this.Padding = PropertyBag2.Instance.GetDoubleOrDefault("XScale" + this.Name + "Position", this.Padding);
          this.StartIndex = PropertyBag2.Instance.GetIntOrDefault("Red" + this.Name + "Position", this.StartIndex);
          this.Direction = PropertyBag2.Instance.GetIntOrDefault("Green" + this.Name + "Position", this.Direction);
          this.Threshold = PropertyBag2.Instance.GetDoubleOrDefault("Size" + this.Name + "Position", this.Threshold);
          this.Min = PropertyBag2.Instance.GetIntOrDefault("Min" + this.Name + "Position", this.Min);
          this.MinStep = PropertyBag2.Instance.GetIntOrDefault("Blue" + this.Name + "Position", this.MinStep);
          this.MaxStep = PropertyBag2.Instance.GetIntOrDefault("Brightness" + this.Name + "Position", this.MaxStep);
          this.Cursor = PropertyBag2.Instance.GetIntOrDefault("DrawVectors" + this.Name + "Position", this.Cursor);
          this.Bias = PropertyBag2.Instance.GetDoubleOrDefault("LetterSpacing" + this.Name + "Position", this.Bias);
          this.IsEnabled = PropertyBag2.Instance.GetBoolOrDefault("ClassicDrawing" + this.Name + "Position", this.IsEnabled);
          // Keys are stored as their integer enum value, so a stored number maps back to whatever
          // Key has that value; a missing entry keeps the current binding.
          this.PrimaryKey = ((Key)PropertyBag2.Instance.GetIntOrDefault("ShiftKey" + this.Name + "Position", ((int)this.PrimaryKey)));
          this.SecondaryKey = ((Key)PropertyBag2.Instance.GetIntOrDefault("AltKey" + this.Name + "Position", ((int)this.SecondaryKey)));
          // ScaleSquared is derived rather than stored, so it must be recomputed after Scale has
          // been loaded, e.g. a loaded Scale of 3 gives 9.
          this.ScaleSquared = this.Scale * this.Scale; }
        /// <summary>
        /// Must write the same key strings LoadSettings reads, or a saved value is never found
        /// again.
        /// </summary>
        public void SaveSettings() {
          PropertyBag2.Instance.SetValue("Scale" + this.Name + "Position", this.Scale);
          PropertyBag2.Instance.SetValue("Width" + this.Name + "Position", this.InitialRatio);
          PropertyBag2.Instance.SetValue("Height" + this.Name + "Position", this.UpperBound);
          PropertyBag2.Instance.SetValue("X" + this.Name + "Position", this.Offset);
          PropertyBag2.Instance.SetValue("Y" + this.Name + "Position", this.Spacing);
          PropertyBag2.Instance.SetValue("XScale" + this.Name + "Position", this.Padding);
          PropertyBag2.Instance.SetValue("Red" + this.Name + "Position", this.StartIndex);
          PropertyBag2.Instance.SetValue("Green" + this.Name + "Position", this.Direction);
          PropertyBag2.Instance.SetValue("Size" + this.Name + "Position", this.Threshold);
          PropertyBag2.Instance.SetValue("Min" + this.Name + "Position", this.Min);
          PropertyBag2.Instance.SetValue("Blue" + this.Name + "Position", this.MinStep);
          PropertyBag2.Instance.SetValue("Brightness" + this.Name + "Position", this.MaxStep);
          PropertyBag2.Instance.SetValue("LetterSpacing" + this.Name + "Position", this.Bias);
          PropertyBag2.Instance.SetValue("DrawVectors" + this.Name + "Position", this.Cursor);
          PropertyBag2.Instance.SetValue("ClassicDrawing" + this.Name + "Position", this.IsEnabled);
          PropertyBag2.Instance.SetValue("ShiftKey" + this.Name + "Position", ((int)this.PrimaryKey));
          PropertyBag2.Instance.SetValue("AltKey" + this.Name + "Position", ((int)this.SecondaryKey)); }
    }
    public struct FlagEntry {
        public string Label;
        public bool IsActive;
    }
}
