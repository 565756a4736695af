/*
 * Holds twelve general settings (flags, numbers and two strings) in a property bag, addressed by
 * ids 0 to 11. The constructor seeds each setting from the shared PropertyBag2.Instance, with a
 * built-in fallback. OnEntryChanged copies one string from the shared store whenever a particular
 * entry changes. Callers read and write by id through GetValueObject and TrySetValue, reached
 * through the explicit IFontProvider members. GetDescription supplies the text for each id, and
 * the IOptionDescriber members single out ids 6 and 7.
 */
namespace Geometry
{
	public partial class GeneralOptions : PropertyBag2, BaseRecordSource, IOptionDescriber
	{
		public GeneralOptions()
		{
			PropertyBag2 instance = PropertyBag2.Instance;
			
			this.SetValue(StringDecoder.DecodeString(1390533574), instance.GetBoolOrDefault(StringDecoder.DecryptString(428062987), true));
			this.SetValue(StringDecoder.DecodeText(1401823228), instance.GetBoolOrDefault(StringDecoder.DecryptString3(871139875), true));
			// The three numeric defaults 0.0, 0.1 and 0.004 fall inside the ranges TrySetValue
			// enforces for ids 2, 3 and 4. Those ranges are 0 up to but not including 90, then
			// strictly positive for the other two.
			this.SetValue(StringDecoder.DecryptString(428062984), instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920046770), 0.0));
			this.SetValue(StringDecoder.DecryptString2(920046781), instance.GetDoubleOrDefault(StringDecoder.DecodeText(1401822735), 0.1));
			this.SetValue(StringDecoder.DecodeText(1401822947), instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871140101), 0.004));
			this.SetValue(StringDecoder.DecryptString3(871139873), instance.GetBoolOrDefault(StringDecoder.DecodeString(1390533569), true));
			this.SetValue(StringDecoder.DecryptString2(920046780), instance.GetStringOrDefault(StringDecoder.DecodeText(1401823229), StringDecoder.DecodeString2(417595552)));
			// The fallback joins the application base path with a fixed segment. The two numeric
			// arguments are passed straight through to PageEnumerator.JoinText.
			this.SetValue(StringDecoder.ResolveCachedString(1265196567), instance.GetStringOrDefault(StringDecoder.DecodeString3(1596659557), PageEnumerator.JoinText(AppPaths.GetBasePath(), StringDecoder.DecodeString3(1596659558), 192, 200)));
			this.SetValue(StringDecoder.DecryptString(428062985), instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920046783), 5.0));
			this.SetValue(StringDecoder.DecryptString2(920047087), instance.GetBoolOrDefault(StringDecoder.DecodeText(1401823230), true));
			this.SetValue(StringDecoder.DecodeString(1390533568), instance.GetBoolOrDefault(StringDecoder.DecryptString(428062990), true));
			this.SetValue(StringDecoder.DecodeText(1401822925), instance.GetBoolOrDefault(StringDecoder.DecryptString3(871139878), true));
		}
		
		public override void OnEntryChanged(string name)
		{
			var instance = PropertyBag2.Instance;
			
			// Only a change to this one entry triggers the refresh. The dependent string is
			// re-read from the shared store before base.OnEntryChanged runs, so it is already
			// updated by the time the base handler executes.
			if (PolylineVisual3D.StringEquals(name, StringDecoder.DecodeString3(1596659557), 794, 880))
			{
				this.SetValue(StringDecoder.DecodeText(1401823231), instance.GetString(StringDecoder.DecryptString3(871140075)));
			}
			
			base.OnEntryChanged(name);
		}
		
		public virtual int[] GetExcludedIds()
		{
			return new int[0];
		}
		
		public virtual int[] GetReadOnlyIds()
		{
			return new int[0];
		}
		
		public bool CanToggle(int id)
		{
			// Reported through IOptionDescriber.IsActive, which is true for id 6 only. CanReset
			// does the same for id 7 through IsBusy.
			return id == 6;
		}
		
		public bool CanReset(int id)
		{
			return id == 7;
		}
		
		public virtual bool TrySetValue(int id, object value)
		{
			double angle, step, width;
			
			switch (id) {
					case 0:
						this.SetValue(StringDecoder.DecodeString3(1596659608), (bool)value);
						break;
					case 1:
						this.SetValue(StringDecoder.DecryptString2(920046782), (bool)value);
						break;
					case 2:
						angle = ValueConverter.ToDouble(value, 0.0);
						// The angle must satisfy 0 <= angle < 90. For example, 45 is stored, while
						// 90 or -1 leaves the previous value in place.
						if (angle >= 0.0 && angle < 90.0) {
							this.SetValue(StringDecoder.DecodeString3(1596659609), angle);
						}
						break;
					case 3:
						step = ValueConverter.ToDouble(value, 0.0);
						// A zero or negative step is ignored. A value that fails conversion
						// becomes 0.0 and is ignored as well.
						if (step > 0.0) {
							this.SetValue(StringDecoder.DecodeText(1401822735), step);
						}
						break;
					case 4:
						width = ValueConverter.ToDouble(value, 0.0);
						if (width > 0.0) {
							this.SetValue(StringDecoder.DecodeString4(978986525), width);
						}
						break;
					case 5:
						this.SetValue(StringDecoder.DecodeString2(417595860), (bool)value);
						break;
					case 6:
						this.SetValue(StringDecoder.DecodeString(1390533629), (string)value);
						break;
					case 7:
						this.SetValue(StringDecoder.ResolveCachedString(1265196567), (string)value);
						break;
					case 8:
						// Unlike ids 2 to 4, id 8 has no range check, so a failed conversion
						// writes 0.0.
						this.SetValue(StringDecoder.DecodeText(1401823216), ValueConverter.ToDouble(value, 0.0));
						break;
					case 9:
						this.SetValue(StringDecoder.DecodeString4(978986977), (bool)value);
						break;
					case 10:
						this.SetValue(StringDecoder.DecodeString3(1596659321), (bool)value);
						break;
					case 11:
						this.SetValue(StringDecoder.ResolveCachedString(1265196909), (bool)value);
						break;
			}
			
			return true;
		}
		
		public virtual object GetValueObject(int id)
		{
			switch (id) {
					case 0:
						return this.GetBool(StringDecoder.DecryptString(428062987));
					case 1:
						return this.GetBool(StringDecoder.DecodeString2(417595862));
					case 2:
						return this.GetDouble(StringDecoder.DecodeString(1390533628));
					case 3:
						return this.GetDouble(StringDecoder.DecryptString4(1188681250));
					case 4:
						return this.GetDouble(StringDecoder.DecryptString3(871140101));
					case 5:
						return this.GetBool(StringDecoder.DecodeString4(978986498));
					case 6:
						return this.GetString(StringDecoder.DecodeText(1401823229));
					case 7:
						return this.GetString(StringDecoder.DecodeString(1390533415));
					case 8:
						return this.GetDouble(StringDecoder.DecryptString2(920046783));
					case 9:
						return this.GetBool(StringDecoder.ResolveCachedString(1265196554));
					case 10:
						return this.GetBool(StringDecoder.DecryptString(428062990));
					case 11:
						return this.GetBool(StringDecoder.DecodeString2(417595691));
			}
			
			// Any id outside 0 to 11 yields null.
			return null;
		}
		
		public virtual string GetDescription(int id)
		{
			switch (id) {
					case 0:
						return StringDecoder.DecodeString2(417595690);
					case 1:
						return StringDecoder.ResolveCachedString(1265196555);
					case 2:
						return StringDecoder.DecodeString3(1596659614);
					case 3:
						return StringDecoder.DecodeString4(978986503);
					case 4:
						return StringDecoder.DecryptString4(1188681255);
					case 5:
						return StringDecoder.DecodeString2(417595692);
					case 6:
						return StringDecoder.ResolveCachedString(1265196553);
					case 7:
						return StringDecoder.DecodeString3(1596659615);
					case 8:
						return StringDecoder.DecodeString4(978986500);
					case 9:
						return StringDecoder.DecryptString4(1188681513);
					case 10:
						return StringDecoder.DecodeString2(417595694);
					case 11:
						return StringDecoder.ResolveCachedString(1265196558);
			}
			
			// Any other id gets a shared fallback text.
			return StringDecoder.DecodeString3(1596659218);
		}
		
		public virtual int GetPriority()
		{
			// Exposed as IFontProvider.GetCount. The value 12 matches ids 0 to 11.
			return 12;
		}
		
		public virtual bool IsDirty()
		{
			// Always false, so IFontProvider.IsModified never reports pending changes.
			return false;
		}
		
		public virtual System.Windows.Media.FontFamily GetFontFamily(int id)
		{
			return null;
		}

		bool IFontProvider.SetValue(int index, object value) { return this.TrySetValue(index, value); }
		object IFontProvider.GetValue(int index) { return this.GetValueObject(index); }
		string IFontProvider.GetLabel(int index) { return this.GetDescription(index); }
		int IFontProvider.GetCount() { return this.GetPriority(); }
		bool IFontProvider.IsModified() { return this.IsDirty(); }
		int[] IFontProvider.GetIndexList() { return this.GetExcludedIds(); }
		int[] IFontProvider.FormatHelper() { return this.GetReadOnlyIds(); }
		bool IOptionDescriber.IsActive(int index) { return this.CanToggle(index); }
		bool IOptionDescriber.IsBusy(int index) { return this.CanReset(index); }
	}
}
