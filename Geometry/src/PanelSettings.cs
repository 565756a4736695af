/*
 * Stores three numeric settings (gain, offset and scale) and exposes them by index 0, 1 and 2.
 * ApplySetting writes a value, ReadValue reads it back and GetLabel gives its display text, and
 * all three use the same index order. The remaining members return fixed values.
 */
using System.Security;
using System.Windows.Media;

namespace Geometry
{
	public partial class PanelSettings : ItemSource
	{
		private double gain;

		private double offset;

		private double scale;

		/// <summary>
		/// Runs StringDecoder.Initialize once, before any member of this type is used; GetLabel
		/// depends on StringDecoder.
		/// </summary>
		[SecuritySafeCritical]
		static PanelSettings()
		{
			StringDecoder.Initialize();
		}

		public PanelSettings()
		{
		}

		public double GetGain()
		{
			return this.gain;
		}

		public void SetGain(double value)
		{
			this.gain = value;
		}

		public double GetOffset()
		{
			return this.offset;
		}

		public void SetOffset(double value)
		{
			this.offset = value;
		}

		public double GetScale()
		{
			return this.scale;
		}

		public void SetScale(double value)
		{
			this.scale = value;
		}

		/// <summary>
		/// Returns an empty array here; subclasses can override it.
		/// </summary>
		public virtual int[] GetChannels()
		{
			return new int[0];
		}

		public virtual int[] GetSegments()
		{
			return new int[0];
		}

		public bool ApplySetting(int index, object value)
		{
			switch (index)
			{
			case 0:
				this.SetGain(ValueConverter2.ToDouble(value, this.GetGain()));
				break;
			case 1:
				this.SetOffset(ValueConverter2.ToDouble(value, this.GetOffset()));
				break;
			case 2:
				this.SetScale(ValueConverter2.ToDouble(value, this.GetScale()));
				break;
			}
			return false;
		}

		/// <summary>
		/// Values come back boxed as double; any other index gives null.
		/// </summary>
		public object ReadValue(int index)
		{
			switch (index)
			{
			case 0:
				return this.GetGain();
			case 1:
				return this.GetOffset();
			case 2:
				return this.GetScale();
			default:
				return null;
			}
		}

		/// <summary>
		/// Any index outside 0–2 gets the single default string.
		/// </summary>
		public string GetLabel(int index)
		{
			switch (index)
			{
			case 0:
				return SplineShape.SelectString(Localizer.Creator.GetString(StringDecoder.DecodeString2(1906433016)), StringDecoder.DecodeString2(1906432585), StringDecoder.Decrypt(957506559), 403, 495);
			case 1:
				return SplineShape.SelectString(Localizer.Creator.GetString(StringDecoder.DecodeString5(1434660824)), StringDecoder.DecodeString5(1434660485), StringDecoder.DecodeString4(1467999116), 326, 314);
			case 2:
				return Localizer.Creator.GetString(StringDecoder.DecodeString3(1540053076)).Replace(StringDecoder.DecodeString3(1540053258), StringDecoder.DecryptString2(687115264));
			default:
				return StringDecoder.ResolveString(1017064632);
			}
		}

		public int GetRetryCount()
		{
			return 3;
		}

		public bool IsReady()
		{
			return false;
		}

		public FontFamily GetFontFamily(int index)
		{
			return new FontFamily();
		}
	}
}
