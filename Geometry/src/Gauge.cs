/*
 * Holds three values (scale, rate, speed) and three ratios (height, depth, offset), each ratio
 * being its value divided by a base captured in SaveState, and exposes all seven settings by index
 * 0 to 6. A caller runs SaveState to fix the bases and then calls ApplyValue with an index.
 * Setting a value recomputes its ratio, and setting a ratio recomputes its value. While enabled is
 * true, ApplyUniformScale copies the new ratio to all three pairs. GetValue and GetLabel read the
 * same indices, and the explicit interface members at the end forward to the public methods.
 */
namespace Geometry
{
	using System;
	using System.IO;

	public class Gauge : IPathElement
	{
		//
		// Fields
		//
		private double baseScale;

		/// <summary>
		/// baseScale, baseRate and baseSpeed are written only by SaveState and serve as the
		/// denominators and multipliers that link each value to its ratio.
		/// </summary>
		private double baseRate;

		private double baseSpeed;

		/// <summary>
		/// When true, a change to any one setting rescales all six numeric settings together; when
		/// false, only the edited value and its own ratio change.
		/// </summary>
		private bool enabled;

		private double scale;

		private double rate;

		private double speed;

		/// <summary>
		/// Height, depth and offset are ratios to baseScale, baseRate and baseSpeed respectively.
		/// </summary>
		private double height;

		private double depth;

		private double offset;

		//
		// Methods
		//
		public bool GetEnabled()
		{
			return this.enabled;
		}

		public void SetEnabled(bool value)
		{
			this.enabled = value;
		}

		public double GetScale()
		{
			return this.scale;
		}

		public void SetScale(double value)
		{
			this.scale = value;
		}

		public double GetRate()
		{
			return this.rate;
		}

		public void SetRate(double value)
		{
			this.rate = value;
		}

		public double GetSpeed()
		{
			return this.speed;
		}

		public void SetSpeed(double value)
		{
			this.speed = value;
		}

		public double GetHeight()
		{
			return this.height;
		}

		public void SetHeight(double value)
		{
			this.height = value;
		}

		public double GetDepth()
		{
			return this.depth;
		}

		public void SetDepth(double value)
		{
			this.depth = value;
		}

		public double GetOffset()
		{
			return this.offset;
		}

		public void SetOffset(double value)
		{
			this.offset = value;
		}

		/// <summary>
		/// Ratios start at 1.0, meaning unscaled, and linking starts on; scale, rate and speed keep
		/// their default of 0.0 until set.
		/// </summary>
		public Gauge() : base()
		{
			this.SetEnabled(true);
			this.SetHeight(1.0);
			this.SetDepth(1.0);
			this.SetOffset(1.0);
		}

		public void SaveState()
		{
			// Fixes the reference point for later ratios; calling it again rebases them, so a
			// current scale of 20 becomes the new base for a ratio of 1.
			this.baseScale = this.GetScale();
			this.baseRate = this.GetRate();
			this.baseSpeed = this.GetSpeed();
		}

		private void ApplyUniformScale(double factor)
		{
			// Writes one factor to all three ratios and derives each value from its own base.
			// Example: bases 10, 4 and 2 with factor 2 give scale 20, rate 8 and speed 4.
			this.SetHeight(factor);
			this.SetDepth(factor);
			this.SetOffset(factor);
			this.SetScale(this.baseScale * factor);
			this.SetRate(this.baseRate * factor);
			this.SetSpeed(this.baseSpeed * factor);
		}

		public virtual int[] GetIndices()
		{
			return new int[0];
		}

		public virtual int[] GetOffsets()
		{
			return new int[0];
		}

		public bool ApplyValue(int index, object value)
		{
			switch (index)
			{
				case 0:
					this.SetScale(DrillToolpath2.CheckValue(ValueConverter2.ToDouble(value, this.GetScale()), 570, 551));
					// Example: baseScale 10 and a new scale of 20 give height 2, and when linked
					// the rate and speed then double too. Until SaveState runs, the base is 0.0,
					// and double division by zero gives infinity or NaN rather than an exception.
					this.SetHeight(this.GetScale() / this.baseScale);
					if (this.GetEnabled())
					{
						this.ApplyUniformScale(this.GetHeight());
					}
					break;

				case 1:
					this.SetRate(DrillToolpath2.CheckValue(ValueConverter2.ToDouble(value, this.GetRate()), 939, 950));
					this.SetDepth(this.GetRate() / this.baseRate);
					if (this.GetEnabled())
					{
						this.ApplyUniformScale(this.GetDepth());
					}
					break;

				case 2:
					this.SetSpeed(DrillToolpath2.CheckValue(ValueConverter2.ToDouble(value, this.GetSpeed()), 78, 83));
					this.SetOffset(this.GetSpeed() / this.baseSpeed);
					if (this.GetEnabled())
					{
						this.ApplyUniformScale(this.GetOffset());
					}
					break;

				case 3:
					// The inverse path: a height of 1.5 with baseScale 10 sets scale to 15.
					this.SetHeight(DrillToolpath2.CheckValue(ValueConverter2.ToDouble(value, this.GetHeight()), 652, 657));
					this.SetScale(this.baseScale * this.GetHeight());
					if (this.GetEnabled())
					{
						this.ApplyUniformScale(this.GetHeight());
					}
					break;

				case 4:
					this.SetDepth(DrillToolpath2.CheckValue(ValueConverter2.ToDouble(value, this.GetDepth()), 118, 107));
					this.SetRate(this.baseRate * this.GetDepth());
					if (this.GetEnabled())
					{
						this.ApplyUniformScale(this.GetDepth());
					}
					break;

				case 5:
					this.SetOffset(DrillToolpath2.CheckValue(ValueConverter2.ToDouble(value, this.GetOffset()), 913, 908));
					this.SetSpeed(this.baseSpeed * this.GetOffset());
					if (this.GetEnabled())
					{
						this.ApplyUniformScale(this.GetOffset());
					}
					break;

				case 6:
					// Unboxing requires a boxed bool, so any other type throws
					// InvalidCastException and null throws NullReferenceException. Toggling the
					// link does not rescale anything.
					this.SetEnabled((bool)value);
					break;
			}
			// Every index, including unknown ones, which change nothing, returns false.
			return false;
		}

		public object GetValue(int index)
		{
			switch (index)
			{
				case 0:
					return this.GetScale();
				case 1:
					return this.GetRate();
				case 2:
					return this.GetSpeed();
				case 3:
					return this.GetHeight();
				case 4:
					return this.GetDepth();
				case 5:
					return this.GetOffset();
				case 6:
					return this.GetEnabled();
				default:
					// Indices outside 0 to 6 have no setting.
					return null;
			}
		}

		public string GetLabel(int index)
		{
			switch (index)
			{
				case 0:
					// Indices 0 to 4 choose their label through SplineShape.SelectString, 5 edits
					// a localized string with Replace, and 6 uses a localized string unchanged.
					return SplineShape.SelectString(Localizer.Creator.GetString(StringDecoder.DecryptString(1890623802)), StringDecoder.DecryptString(1890623613), StringDecoder.DecodeString6(224053970), 577, 573);
				case 1:
					return SplineShape.SelectString(Localizer.Creator.GetString(StringDecoder.DecodeString2(1906433016)), StringDecoder.DecodeString2(1906432585), StringDecoder.Decrypt(957506442), 519, 635);
				case 2:
					return SplineShape.SelectString(Localizer.Creator.GetString(StringDecoder.DecodeString5(1434660824)), StringDecoder.DecodeString5(1434660485), StringDecoder.DecodeString4(1467999016), 58, 70);
				case 3:
					return SplineShape.SelectString(Localizer.Creator.GetString(StringDecoder.DecodeString3(1540053069)), StringDecoder.DecodeString3(1540053258), StringDecoder.DecryptString2(687115395), 483, 415);
				case 4:
					return SplineShape.SelectString(Localizer.Creator.GetString(StringDecoder.DecodeString(540081770)), StringDecoder.DecodeString(540081963), StringDecoder.ResolveString(1017064753), 660, 744);
				case 5:
					return Localizer.Creator.GetString(StringDecoder.DecodeString6(224053841)).Replace(StringDecoder.DecodeString6(224054023), StringDecoder.DecryptString(1890623935));
				case 6:
					return Localizer.Creator.GetString(StringDecoder.Decrypt(957506437));
				default:
					return StringDecoder.DecodeString4(1467998781);
			}
		}

		public int GetMaxIndex()
		{
			// Equals the count of indices 0 to 6 handled by ApplyValue, GetValue and GetLabel.
			return 7;
		}

		public bool IsReady()
		{
			return false;
		}

		public System.Windows.Media.FontFamily GetFont(int index)
		{
			// Every index gets a new default FontFamily.
			return new System.Windows.Media.FontFamily();
		}

		static Gauge()
		{
			// Runs once, before the first instance is created or any static member is used, so the
			// StringDecoder calls in GetLabel have been initialized.
			StringDecoder.Initialize();
		}

		//
		// Static methods
		//
		internal static Type ElementTypeOf(Type type, int key1, int key2)
		{
			// Each helper here returns or sets a single member of its first argument.
			return type.GetElementType();
		}

		internal static byte GetAlpha(ref System.Windows.Media.Color color, int key1, int key2)
		{
			return color.A;
		}

		internal static string ReadNextLine(TextReader reader, int key1, int key2)
		{
			return reader.ReadLine();
		}

		internal static void SetWidth(System.Windows.Forms.Control control, int width, int key1, int key2)
		{
			control.Width = width;
		}

		internal static bool NotEquals(string first, string second, int key1, int key2)
		{
			return first != second;
		}

		internal static void ReleaseFont(System.Drawing.Font font, int key1, int key2)
		{
			font.Dispose();
		}

		internal static bool ColorsDiffer(System.Drawing.Color first, System.Drawing.Color second, int key1, int key2)
		{
			return first != second;
		}

		internal static int GetWidth(System.Windows.Forms.Control control, int key1, int key2)
		{
			return control.Width;
		}

		internal static long GetFileLength(FileInfo file, int key1, int key2)
		{
			return file.Length;
		}

		internal static System.Windows.Input.MouseButtonState GetLeftButtonState(System.Windows.Input.MouseEventArgs args, int key1, int key2)
		{
			return args.LeftButton;
		}

		internal static int GetProgressPercentage(System.ComponentModel.ProgressChangedEventArgs args, int key1, int key2)
		{
			return args.ProgressPercentage;
		}

		/// <summary>
		/// These explicit members make the public methods reachable through IFontProvider: SetValue
		/// maps to ApplyValue, GetCount to GetMaxIndex, IsModified to IsReady, and so on.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.ApplyValue(index, value); }
		int IFontProvider.GetCount() { return this.GetMaxIndex(); }
		bool IFontProvider.IsModified() { return this.IsReady(); }
		System.Windows.Media.FontFamily IFontProvider.GetFontFamily(int index) { return this.GetFont(index); }
		int[] IFontProvider.GetIndexList() { return this.GetIndices(); }
		int[] IFontProvider.FormatHelper() { return this.GetOffsets(); }
	}
}
