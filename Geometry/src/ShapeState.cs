/*
 * Holds the settings of one item and moves them between instances and a settings store. The
 * constructor takes a MotionDeviceBase context. CopyFrom and Clone transfer most fields.
 * LoadSettings and SaveSettings exchange the same fields with SettingsStore.BindingHelper under
 * keys built from SourceKey, so the SourceKey in place at call time decides which entries are read
 * or written. ScaleSquared is a cached square of Scale that CopyFrom, Clone and LoadSettings
 * recompute, so code that writes Scale directly must update it too.
 */
using Geometry;
using System;
using System.Windows.Input;
using System.Windows;

namespace Geometry
{
	public class ShapeState
	{
		public int Id=0, Order=0;

		public string SourceKey;

		/// <summary>
		/// ScaleSquared caches Scale * Scale (Scale 3 gives 9). Assigning Scale alone leaves it
		/// stale until one of the recomputing methods runs.
		/// </summary>
		public double Scale=1, ScaleSquared=1;

		/// <summary>
		/// Steps per unit: the same value as Scale.
		/// </summary>
		public double Resolution
		{
			get { return Scale; }
		}

		/// <summary>
		/// Another read-only view of Scale. Like Resolution it has no setter, so it cannot put
		/// ScaleSquared out of step.
		/// </summary>
		public double StepsPerUnit
		{
			get { return Scale; }
		}

		/// <summary>
		/// MaxSize starts at 100, while BaseZoom has no initializer and is filled in by the
		/// constructor.
		/// </summary>
		public double MaxSize=100, BaseZoom;
		public double OffsetX=0, Rotation;
		public double Opacity;
		public int Layer=0, Frame=-1;
		public double Skew=0, Margin;
		public int Steps=0;
		public double Threshold;
		public double Zoom=1;
		public MotionDeviceBase Context;
		public int MinIndex=-1, Direction=1, MinLevel=-1, MaxLevel=1;
		public double Progress=0;
		public int Selection=-1;
		public bool Enabled=true;
		public Key PrimaryKey=Key.None;
		public Key SecondaryKey=Key.None;

		public ShapeState(MotionDeviceBase context)
		{
			Context = context;
			// Field initializers run before this body, so Zoom is already 1 here and BaseZoom
			// starts at 1.
			BaseZoom = Zoom;
		}

		/// <summary>
		/// Overwrites this instance with source's values, then recomputes ScaleSquared from the
		/// copied Scale instead of copying it. Id, Order, Layer, Frame, Skew, Threshold and Zoom
		/// are not assigned and keep this instance's values.
		/// </summary>
		public void CopyFrom(ShapeState source)
		{
			Context = source.Context;
			SourceKey = source.SourceKey;
			Scale = source.Scale;
			ScaleSquared = Scale * Scale;
			BaseZoom = source.BaseZoom;
			MaxSize = source.MaxSize;
			OffsetX = source.OffsetX;
			Rotation = source.Rotation;
			Opacity = source.Opacity;
			MinIndex = source.MinIndex;
			Direction = source.Direction;
			Margin = source.Margin;
			Steps = source.Steps;
			MinLevel = source.MinLevel;
			MaxLevel = source.MaxLevel;
			Progress = source.Progress;
			Selection = source.Selection;
			Enabled = source.Enabled;
			PrimaryKey = source.PrimaryKey;
			SecondaryKey = source.SecondaryKey;
		}

		/// <summary>
		/// Builds a new instance around this Context and copies the same fields CopyFrom does. In
		/// the clone, Id, Order, Layer, Frame, Skew, Threshold and Zoom keep their initializer
		/// values (Frame -1, Zoom 1, the rest 0), and the BaseZoom set by the constructor is
		/// replaced by the copied one.
		/// </summary>
		public ShapeState Clone()
		{
			ShapeState clone = new ShapeState(Context);
			clone.SourceKey = SourceKey;
			clone.Scale = Scale;
			ScaleSquared = Scale * Scale;
			clone.ScaleSquared = Scale * Scale;
			clone.BaseZoom = BaseZoom;
			clone.MaxSize = MaxSize;
			clone.OffsetX = OffsetX;
			clone.Rotation = Rotation;
			clone.Opacity = Opacity;
			clone.MinIndex = MinIndex;
			clone.Direction = Direction;
			clone.Margin = Margin;
			clone.Steps = Steps;
			clone.MinLevel = MinLevel;
			clone.MaxLevel = MaxLevel;
			clone.Progress = Progress;
			clone.Selection = Selection;
			clone.Enabled = Enabled;
			clone.PrimaryKey = PrimaryKey;
			clone.SecondaryKey = SecondaryKey;
			return clone;
		}

		/// <summary>
		/// Multiplies by Scale and truncates toward zero. For example, Scale 2.5 with value 3 gives
		/// 7.5, which is returned as 7, and value -3 returns -7.
		/// </summary>
		public int ScaleToInt(double value)
		{
			return (int)(Scale * value);
		}

		/// <summary>
		/// Replaces each persisted field with what SettingsStore.BindingHelper reads for that
		/// field's key, passing the field's current value along with the key. The two Key fields
		/// are read as ints and cast back.
		/// </summary>
		public void LoadSettings()
		{
			// Most keys come from SyntaxColorizer.JoinThree, given a prefix string, SourceKey, a
			// suffix string and two integers.
			Scale = SettingsStore.BindingHelper.ReadDouble(SyntaxColorizer.JoinThree(StringDecoder.DecodeString2(673209788), SourceKey, StringDecoder.ResolveString2(2082974011), 109, 113), Scale);
			BaseZoom = SettingsStore.BindingHelper.ReadDouble(SyntaxColorizer.JoinThree(StringDecoder.ResolveString(1296867312), SourceKey, StringDecoder.ResolveString3(1195819855), 289, 317), BaseZoom);
			MaxSize = SettingsStore.BindingHelper.ReadDouble(SyntaxColorizer.JoinThree(StringDecoder.DecodeString4(877433950), SourceKey, StringDecoder.Decode(1825513804), 985, 965), MaxSize);
			OffsetX = SettingsStore.BindingHelper.ReadDouble(SyntaxColorizer.JoinThree(StringDecoder.DecryptString(65596965), SourceKey, StringDecoder.DecodeString2(673209791), 1016, 996), OffsetX);
			Rotation = SettingsStore.BindingHelper.ReadDouble(SyntaxColorizer.JoinThree(StringDecoder.DecodeString5(1122166680), SourceKey, StringDecoder.ResolveString(1296867319), 838, 858), Rotation);
			Opacity = SettingsStore.BindingHelper.ReadDouble(SyntaxColorizer.JoinThree(StringDecoder.DecodeString(1266591688), SourceKey, StringDecoder.DecodeString4(877433949), 144, 140), Opacity);
			MinIndex = SettingsStore.BindingHelper.ReadInt(SyntaxColorizer.JoinThree(StringDecoder.DecodeString3(1419167416), SourceKey, StringDecoder.DecryptString(65596962), 0, 28), MinIndex);
			Direction = SettingsStore.BindingHelper.ReadInt(SyntaxColorizer.JoinThree(StringDecoder.ResolveString2(2082974010), SourceKey, StringDecoder.DecodeString5(1122166681), 237, 241), Direction);
			Margin = SettingsStore.BindingHelper.ReadDouble(SyntaxColorizer.JoinThree(StringDecoder.ResolveString3(1195819854), SourceKey, StringDecoder.DecodeString(1266591703), 589, 593), Margin);
			Steps = SettingsStore.BindingHelper.ReadInt(SyntaxColorizer.JoinThree(StringDecoder.Decode(1825513803), SourceKey, StringDecoder.DecodeString3(1419167419), 222, 194), Steps);
			MinLevel = SettingsStore.BindingHelper.ReadInt(SyntaxColorizer.JoinThree(StringDecoder.DecodeString2(673209788), SourceKey, StringDecoder.ResolveString2(2082974009), 253, 225), MinLevel);
			MaxLevel = SettingsStore.BindingHelper.ReadInt(SyntaxColorizer.JoinThree(StringDecoder.ResolveString(1296867312), SourceKey, StringDecoder.ResolveString3(1195819857), 266, 278), MaxLevel);
			Selection = SettingsStore.BindingHelper.ReadInt(SyntaxColorizer.JoinThree(StringDecoder.DecodeString4(877433950), SourceKey, StringDecoder.Decode(1825513802), 220, 192), Selection);
			Progress = SettingsStore.BindingHelper.ReadDouble(SyntaxColorizer.JoinThree(StringDecoder.DecryptString(65596965), SourceKey, StringDecoder.DecodeString2(673209790), 631, 619), Progress);
			// The last three keys use plain string concatenation instead, so a null SourceKey
			// contributes an empty string to them.
			Enabled = SettingsStore.BindingHelper.ReadBool(StringDecoder.DecodeString5(1122166680) + SourceKey + StringDecoder.ResolveString(1296867318), Enabled);
			// Casting an int to an enum does no range check, so a stored number with no named Key
			// member still becomes a Key value.
			PrimaryKey = (Key)SettingsStore.BindingHelper.ReadInt(StringDecoder.DecodeString(1266591688) + SourceKey + StringDecoder.DecodeString4(877433948), (int)PrimaryKey);
			SecondaryKey = (Key)SettingsStore.BindingHelper.ReadInt(StringDecoder.DecodeString3(1419167416) + SourceKey + StringDecoder.DecryptString(65596963), (int)SecondaryKey);
			// Recomputed last because the first read may have replaced Scale.
			ScaleSquared = Scale * Scale;
		}

		/// <summary>
		/// Writes the same fields LoadSettings reads. ScaleSquared is derived and not stored, and
		/// Context, SourceKey, Id, Order, Layer, Frame, Skew, Threshold and Zoom are never
		/// persisted.
		/// </summary>
		public void SaveSettings()
		{
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.DecodeString2(673209788), SourceKey, StringDecoder.ResolveString2(2082974011), 238, 242), Scale);
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.DecodeString5(1122166680), SourceKey, StringDecoder.ResolveString(1296867317), 839, 859), BaseZoom);
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.ResolveString3(1195819854), SourceKey, StringDecoder.DecodeString(1266591702), 159, 131), MaxSize);
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.DecodeString4(877433950), SourceKey, StringDecoder.Decode(1825513801), 317, 289), OffsetX);
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.DecodeString3(1419167416), SourceKey, StringDecoder.DecryptString(65596960), 715, 727), Rotation);
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.DecodeString2(673209788), SourceKey, StringDecoder.ResolveString2(2082974008), 1023, 995), Opacity);
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.DecodeString5(1122166680), SourceKey, StringDecoder.ResolveString(1296867316), 1002, 1014), MinIndex);
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.ResolveString3(1195819854), SourceKey, StringDecoder.DecodeString(1266591701), 816, 812), Direction);
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.DecodeString4(877433950), SourceKey, StringDecoder.Decode(1825513800), 306, 302), Margin);
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.DecodeString3(1419167416), SourceKey, StringDecoder.DecryptString(65596961), 531, 527), Steps);
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.DecodeString2(673209788), SourceKey, StringDecoder.ResolveString2(2082974009), 184, 164), MinLevel);
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.DecodeString5(1122166680), SourceKey, StringDecoder.ResolveString(1296867323), 516, 536), MaxLevel);
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.ResolveString3(1195819854), SourceKey, StringDecoder.DecodeString(1266591700), 151, 139), Selection);
			SettingsStore.BindingHelper.Write(SyntaxColorizer.JoinThree(StringDecoder.DecodeString4(877433950), SourceKey, StringDecoder.Decode(1825513799), 432, 428), Progress);
			SettingsStore.BindingHelper.Write(StringDecoder.DecodeString3(1419167416) + SourceKey + StringDecoder.DecryptString(65596974), Enabled);
			// Keys are stored as their int values, matching the ReadInt and cast in LoadSettings.
			SettingsStore.BindingHelper.Write(StringDecoder.DecodeString2(673209788) + SourceKey + StringDecoder.ResolveString2(2082974015), (int)PrimaryKey);
			SettingsStore.BindingHelper.Write(StringDecoder.DecodeString5(1122166680) + SourceKey + StringDecoder.ResolveString(1296867322), (int)SecondaryKey);
		}

		/// <summary>
		/// Splits on any of the separator characters and keeps empty pieces, so "a,,b" with ','
		/// gives "a", "", "b". A null or empty separators array splits on white space, and a null
		/// text throws.
		/// </summary>
		internal static string[] SplitText(string text, char[] separators, int key1, int key2)
		{
			return text.Split(separators);
		}
	}
}
