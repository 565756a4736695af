/*
 * Holds one viewport's display settings (scale, offsets, skew, per-axis direction and step,
 * tolerance, ticks, modifier, opacity, an enabled flag and two keys) and persists them through
 * SettingsStore2.FieldAccessor. The constructor sets defaults, CopyFrom and Clone replicate a
 * subset of fields, and ReadSettings and WriteSettings load or store each field under a key built
 * around LookupName, so LookupName must be set before either call. ScaleSquared is derived state:
 * CopyFrom, Clone and ReadSettings recompute it from Scale. Two small value structs for labels sit
 * alongside.
 */
#pragma warning disable 1591

namespace Geometry {
	
	
	/// <summary>
	/// A mutable settings holder with public fields; nothing here validates ranges, so callers see
	/// whatever was last assigned or loaded.
	/// </summary>
	public class ViewportSettings {
		
		public int DisplayIndex;
		
		public int DisplayCount;
		
		/// <summary>
		/// Left null by the constructor; ReadSettings and WriteSettings place it between a prefix
		/// and a suffix in every storage key, so it selects which stored set of values this
		/// instance uses.
		/// </summary>
		public string LookupName;
		
		public double Scale;
		
		/// <summary>
		/// Cached square of Scale, for example 1.5 gives 2.25. Assigning Scale directly does not
		/// update it; only CopyFrom, Clone and ReadSettings recompute it.
		/// </summary>
		public double ScaleSquared;
		
		public double MaxScale;
		
		/// <summary>
		/// Set from BaseScale in the constructor, so a new instance starts with 1.
		/// </summary>
		public double ResetScale;
		
		public double BaseScale;
		
		public int Phase;
		
		public double OffsetX;
		
		public double OffsetY;
		
		public double Skew;
		
		public double Rotation;
		
		public int Anchor;
		
		public double Tolerance;
		
		public int Ticks;
		
		public double Weight;
		
		/// <summary>
		/// Passed to the constructor; Clone and CopyFrom share this reference rather than creating
		/// a new device.
		/// </summary>
		public MotionDevice Host;
		
		/// <summary>
		/// Defaults to -1, with XStep defaulting to 1; YDirection and YStep get the same defaults.
		/// </summary>
		public int XDirection;
		
		public int XStep;
		
		public int YDirection;
		
		public int YStep;
		
		/// <summary>
		/// Defaults to -1 and is stored as an int like the direction and step fields.
		/// </summary>
		public int Modifier;
		
		public double Opacity;
		
		public bool IsEnabled;
		
		/// <summary>
		/// Both keys default to Key.None and are persisted as the enum's int value.
		/// </summary>
		public System.Windows.Input.Key PrimaryKey;
		
		public System.Windows.Input.Key SecondaryKey;
		
		/// <summary>
		/// Fields not assigned here (DisplayIndex, DisplayCount, OffsetY, Skew, Tolerance, Ticks,
		/// Weight, LookupName) keep their type defaults of zero, false or null.
		/// </summary>
		public ViewportSettings(MotionDevice device) {
			this.Host = device;
			this.Scale = 1;
			this.ScaleSquared = 1;
			this.MaxScale = 100;
			this.OffsetX = 0;
			this.Phase = 0;
			this.Rotation = 0;
			this.Anchor = -1;
			this.BaseScale = 1;
			// Must follow the BaseScale assignment: it reads BaseScale, and reversing the two
			// lines would leave ResetScale at 0.
			this.ResetScale = this.BaseScale;
			this.XDirection = -1;
			this.XStep = 1;
			this.YDirection = -1;
			this.YStep = 1;
			this.Opacity = 0;
			this.Modifier = -1;
			this.IsEnabled = true;
			this.PrimaryKey = System.Windows.Input.Key.None;
			this.SecondaryKey = System.Windows.Input.Key.None;
		}
		
		/// <summary>
		/// Overwrites this instance's fields from other; fields it does not assign keep this
		/// instance's values. ScaleSquared is recomputed from the copied Scale rather than copied.
		/// </summary>
		public void CopyFrom(ViewportSettings other) {
			this.Host = other.Host;
			this.LookupName = other.LookupName;
			this.Scale = other.Scale;
			this.ScaleSquared = (this.Scale * this.Scale);
			this.ResetScale = other.ResetScale;
			this.MaxScale = other.MaxScale;
			this.OffsetX = other.OffsetX;
			this.OffsetY = other.OffsetY;
			this.Skew = other.Skew;
			this.XDirection = other.XDirection;
			this.XStep = other.XStep;
			this.Tolerance = other.Tolerance;
			this.Ticks = other.Ticks;
			this.YDirection = other.YDirection;
			this.YStep = other.YStep;
			this.Opacity = other.Opacity;
			this.Modifier = other.Modifier;
			this.IsEnabled = other.IsEnabled;
			this.PrimaryKey = other.PrimaryKey;
			this.SecondaryKey = other.SecondaryKey;
		}
		
		/// <summary>
		/// Starts from the constructor, so any field not copied below gets the constructor default
		/// instead of this instance's value, for example Anchor is -1 and Phase is 0.
		/// </summary>
		public ViewportSettings Clone() {
			ViewportSettings clone = new ViewportSettings(this.Host);
			clone.LookupName = this.LookupName;
			clone.Scale = this.Scale;
			clone.ScaleSquared = (this.Scale * this.Scale);
			clone.ResetScale = this.ResetScale;
			clone.MaxScale = this.MaxScale;
			clone.OffsetX = this.OffsetX;
			clone.OffsetY = this.OffsetY;
			clone.Skew = this.Skew;
			clone.XDirection = this.XDirection;
			clone.XStep = this.XStep;
			clone.Tolerance = this.Tolerance;
			clone.Ticks = this.Ticks;
			clone.YDirection = this.YDirection;
			clone.YStep = this.YStep;
			clone.Opacity = this.Opacity;
			clone.Modifier = this.Modifier;
			clone.IsEnabled = this.IsEnabled;
			clone.PrimaryKey = this.PrimaryKey;
			clone.SecondaryKey = this.SecondaryKey;
			return clone;
		}
		
		/// <summary>
		/// Multiplies then truncates toward zero: Scale 1.5 with value 3 gives 4.5 and returns 4,
		/// and value -3 gives -4.5 and returns -4.
		/// </summary>
		public int ScaleToPixels(double value) {
			return ((int)((this.Scale * value)));
		}
		
		/// <summary>
		/// Loads each field through GetNumber, GetIntValue or GetBoolean, passing the field's
		/// current value with each key. Most keys come from SplineShape.SelectString given a
		/// prefix, LookupName, a suffix and two integers; the last three are built by plain
		/// concatenation.
		/// </summary>
		public void ReadSettings() {
			this.Scale = SettingsStore2.FieldAccessor.GetNumber(SplineShape.SelectString(StringDecoder.DecodeString3(1540053197), this.LookupName, StringDecoder.DecodeString(540081891), 851, 808), this.Scale);
			this.ResetScale = SettingsStore2.FieldAccessor.GetNumber(SplineShape.SelectString(StringDecoder.Decrypt(957506328), this.LookupName, StringDecoder.DecodeString4(1467999020), 209, 170), this.ResetScale);
			this.MaxScale = SettingsStore2.FieldAccessor.GetNumber(SplineShape.SelectString(StringDecoder.ResolveString(1017064516), this.LookupName, StringDecoder.DecryptString(1890623876), 989, 934), this.MaxScale);
			this.OffsetX = SettingsStore2.FieldAccessor.GetNumber(SplineShape.SelectString(StringDecoder.DecodeString5(1434660712), this.LookupName, StringDecoder.DecodeString3(1540053198), 849, 810), this.OffsetX);
			this.OffsetY = SettingsStore2.FieldAccessor.GetNumber(SplineShape.SelectString(StringDecoder.DecodeString6(224053972), this.LookupName, StringDecoder.Decrypt(957506331), 875, 784), this.OffsetY);
			this.Skew = SettingsStore2.FieldAccessor.GetNumber(SplineShape.SelectString(StringDecoder.DecryptString2(687115277), this.LookupName, StringDecoder.ResolveString(1017064519), 138, 241), this.Skew);
			this.XDirection = SettingsStore2.FieldAccessor.GetIntValue(SplineShape.SelectString(StringDecoder.DecodeString2(1906432624), this.LookupName, StringDecoder.DecodeString5(1434660713), 60, 71), this.XDirection);
			this.XStep = SettingsStore2.FieldAccessor.GetIntValue(SplineShape.SelectString(StringDecoder.DecodeString(540081890), this.LookupName, StringDecoder.DecodeString6(224053971), 713, 690), this.XStep);
			this.Tolerance = SettingsStore2.FieldAccessor.GetNumber(SplineShape.SelectString(StringDecoder.DecodeString4(1467999019), this.LookupName, StringDecoder.DecryptString2(687115276), 215, 172), this.Tolerance);
			this.Ticks = SettingsStore2.FieldAccessor.GetIntValue(SplineShape.SelectString(StringDecoder.DecryptString(1890623877), this.LookupName, StringDecoder.DecodeString2(1906432627), 365, 278), this.Ticks);
			this.YDirection = SettingsStore2.FieldAccessor.GetIntValue(SplineShape.SelectString(StringDecoder.DecodeString3(1540053197), this.LookupName, StringDecoder.DecodeString(540081889), 163, 216), this.YDirection);
			this.YStep = SettingsStore2.FieldAccessor.GetIntValue(SplineShape.SelectString(StringDecoder.Decrypt(957506328), this.LookupName, StringDecoder.DecodeString4(1467999018), 522, 625), this.YStep);
			this.Modifier = SettingsStore2.FieldAccessor.GetIntValue(SplineShape.SelectString(StringDecoder.ResolveString(1017064516), this.LookupName, StringDecoder.DecryptString(1890623874), 416, 475), this.Modifier);
			this.Opacity = SettingsStore2.FieldAccessor.GetNumber(SplineShape.SelectString(StringDecoder.DecodeString5(1434660712), this.LookupName, StringDecoder.DecodeString3(1540053199), 248, 131), this.Opacity);
			// Key is prefix + LookupName + suffix; with a null LookupName, C# concatenation
			// contributes an empty string.
			this.IsEnabled = SettingsStore2.FieldAccessor.GetBoolean(((StringDecoder.DecodeString6(224053972) + this.LookupName) 
						+ StringDecoder.Decrypt(957506330)), this.IsEnabled);
			// Keys are read as ints and cast back to the Key enum; the current key's int value is
			// passed with the key.
			this.PrimaryKey = ((System.Windows.Input.Key)(SettingsStore2.FieldAccessor.GetIntValue(((StringDecoder.DecryptString2(687115277) + this.LookupName) 
							+ StringDecoder.ResolveString(1017064518)), ((int)(this.PrimaryKey)))));
			this.SecondaryKey = ((System.Windows.Input.Key)(SettingsStore2.FieldAccessor.GetIntValue(((StringDecoder.DecodeString2(1906432624) + this.LookupName) 
							+ StringDecoder.DecodeString5(1434660714)), ((int)(this.SecondaryKey)))));
			// Runs last so the cached square reflects the Scale just loaded, for example a stored
			// 2 gives 4.
			this.ScaleSquared = (this.Scale * this.Scale);
		}
		
		/// <summary>
		/// Writes each field with Put under keys built the same two ways as in ReadSettings;
		/// ScaleSquared is not stored because it is derived from Scale.
		/// </summary>
		public void WriteSettings() {
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.DecodeString3(1540053197), this.LookupName, StringDecoder.DecodeString(540081891), 438, 461), this.Scale);
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.DecodeString6(224053972), this.LookupName, StringDecoder.Decrypt(957506325), 249, 130), this.ResetScale);
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.DecodeString4(1467999019), this.LookupName, StringDecoder.DecryptString2(687115279), 247, 140), this.MaxScale);
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.ResolveString(1017064516), this.LookupName, StringDecoder.DecryptString(1890623875), 108, 23), this.OffsetX);
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.DecodeString2(1906432624), this.LookupName, StringDecoder.DecodeString5(1434660715), 181, 206), this.OffsetY);
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.DecodeString3(1540053197), this.LookupName, StringDecoder.DecodeString(540081888), 736, 667), this.Skew);
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.DecodeString6(224053972), this.LookupName, StringDecoder.Decrypt(957506324), 853, 814), this.XDirection);
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.DecodeString4(1467999019), this.LookupName, StringDecoder.DecryptString2(687115278), 404, 495), this.XStep);
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.ResolveString(1017064516), this.LookupName, StringDecoder.DecryptString(1890623872), 756, 655), this.Tolerance);
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.DecodeString2(1906432624), this.LookupName, StringDecoder.DecodeString5(1434660708), 163, 216), this.Ticks);
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.DecodeString3(1540053197), this.LookupName, StringDecoder.DecodeString(540081889), 345, 290), this.YDirection);
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.DecodeString6(224053972), this.LookupName, StringDecoder.Decrypt(957506327), 241, 138), this.YStep);
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.DecodeString4(1467999019), this.LookupName, StringDecoder.DecryptString2(687115265), 1012, 911), this.Modifier);
			SettingsStore2.FieldAccessor.Put(SplineShape.SelectString(StringDecoder.ResolveString(1017064516), this.LookupName, StringDecoder.DecryptString(1890623873), 1009, 906), this.Opacity);
			SettingsStore2.FieldAccessor.Put(((StringDecoder.DecodeString2(1906432624) + this.LookupName) 
						+ StringDecoder.DecodeString5(1434660709)), this.IsEnabled);
			// Stores the key as its int value, which ReadSettings casts back to the enum.
			SettingsStore2.FieldAccessor.Put(((StringDecoder.DecodeString3(1540053197) + this.LookupName) 
						+ StringDecoder.DecodeString(540081903)), ((int)(this.PrimaryKey)));
			SettingsStore2.FieldAccessor.Put(((StringDecoder.DecodeString6(224053972) + this.LookupName) 
						+ StringDecoder.Decrypt(957506326)), ((int)(this.SecondaryKey)));
		}
	}
	
	/// <summary>
	/// A value type: assigning or passing it copies all three fields.
	/// </summary>
	public struct LocalizedLabel {
		
		public string Text;
		
		public string Tooltip;
		
		public int Priority;
	}
	
	/// <summary>
	/// A value type, so copies taken from it do not see later changes to the original.
	/// </summary>
	public struct ToggleLabel {
		
		public string Title;
		
		public bool IsVisible;
	}
}
#pragma warning restore 1591
