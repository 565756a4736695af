/*
 * Holds two colour settings in a property bag, addressed by ids 0 and 1. The constructor seeds
 * both from the shared PropertyBag2.Instance, with a built-in colour as fallback. Callers then
 * read and write them by id through GetValueObject and TrySetValue, which the explicit
 * IFontProvider members forward to. No id is excluded, read-only, hidden or locked.
 */
namespace Geometry
{
	public class ColorOptions : PropertyBag2, BaseRecordSource, IOptionDescriber
	{
		public ColorOptions()
		{
			PropertyBag2 instance = PropertyBag2.Instance;
			
			// The default comes from the shared instance, so a colour already stored there takes
			// precedence over the built-in one.
			this.SetValue(StringDecoder.DecodeString(1390533573), instance.GetColorOrDefault(StringDecoder.DecryptString(428062986), ArcGeometry.ColorFromRgb(170, 170, 170, 192, 163)));
			this.SetValue(StringDecoder.DecryptString4(1188681263), instance.GetColorOrDefault(StringDecoder.DecodeString2(417595797), ArcGeometry.ColorFromRgb(200, 200, 200, 794, 889)));
		}
		
		public virtual int[] GetExcludedIds()
		{
			return new int[0];
		}
		
		public virtual int[] GetReadOnlyIds()
		{
			return new int[0];
		}
		
		public bool IsHiddenItem(int id)
		{
			return false;
		}
		
		public bool IsLockedItem(int id)
		{
			return false;
		}
		
		public virtual bool TrySetValue(int id, object value)
		{
			// ObjectConverter.ToColor turns the incoming object into a colour before storing it.
			// An unknown id leaves the bag unchanged, but the method still returns true.
			switch (id) {
					case 0:
						this.SetValue(StringDecoder.DecodeString4(978986520), ObjectConverter.ToColor(value));
						break;
					case 1:
						this.SetValue(StringDecoder.DecodeString3(1596659553), ObjectConverter.ToColor(value));
						break;
			}
			
			return true;
		}
		
		public virtual object GetValueObject(int id)
		{
			switch (id) {
					case 0:
						return this.GetColor(StringDecoder.DecryptString2(920046768));
					case 1:
						return this.GetColor(StringDecoder.ResolveCachedString(1265196562));
			}
			
			// Any id other than 0 or 1 yields null.
			return null;
		}
		
		public virtual string GetLabel(int id)
		{
			switch (id) {
					case 0:
						return StringDecoder.DecryptString2(920046771);
					case 1:
						return StringDecoder.DecodeText(1401823225);
			}
			
			// Any id other than 0 or 1 gets a shared fallback label.
			return StringDecoder.DecryptString3(871140242);
		}
		
		public virtual int GetPriority()
		{
			// Exposed as IFontProvider.GetCount. The value 2 matches ids 0 and 1, the ones the
			// switches handle.
			return 2;
		}
		
		public virtual bool IsDirty()
		{
			return false;
		}
		
		public virtual System.Windows.Media.FontFamily GetFontFamily(int id)
		{
			return null;
		}

		bool IFontProvider.SetValue(int index, object value) { return this.TrySetValue(index, value); }
		object IFontProvider.GetValue(int index) { return this.GetValueObject(index); }
		int IFontProvider.GetCount() { return this.GetPriority(); }
		bool IFontProvider.IsModified() { return this.IsDirty(); }
		int[] IFontProvider.GetIndexList() { return this.GetExcludedIds(); }
		int[] IFontProvider.FormatHelper() { return this.GetReadOnlyIds(); }
		bool IOptionDescriber.IsActive(int index) { return this.IsHiddenItem(index); }
		bool IOptionDescriber.IsBusy(int index) { return this.IsLockedItem(index); }

		internal static double ToDoubleValue(PdfSharp.Drawing.XUnit unit, int key1, int key2)
		{
			// Returns the XUnit value in points.
			return unit.Point;
		}
	}
}
