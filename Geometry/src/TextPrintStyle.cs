/*
 * Stores three print-layout numbers (horizontal offset, vertical offset, line spacing) and exposes
 * them as numbered slots 0 to 2, so callers can read, set and label each one by index. The
 * IFontProvider members forward to the public methods and report three slots with empty break and
 * line index lists. The static constructor runs Bootstrap.Initialize before the class is first
 * used.
 */
using System;
using System.Collections;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry {
	public class TextPrintStyle : ItemNode {
		public virtual int[] GetBreakIndices() { return new int[0]; }
		public virtual int[] GetLineIndices() { return new int[0]; }
		private double horizontalOffset;
		private double verticalOffset;
		private double lineSpacing;

		public double HorizontalOffset {
			get { return this.horizontalOffset; }
			set { this.horizontalOffset = value; }
		}
		public double VerticalOffset {
			get { return this.verticalOffset; }
			set { this.verticalOffset = value; }
		}
		public double LineSpacing {
			get { return this.lineSpacing; }
			set { this.lineSpacing = value; }
		}

		public bool TryApplyProperty(int index, object value) {
			switch(index) {
				case 0: this.HorizontalOffset = ValueConverter2.ToDouble(value, this.HorizontalOffset); break;
				case 1: this.VerticalOffset = ValueConverter2.ToDouble(value, this.VerticalOffset); break;
				case 2: this.LineSpacing = ValueConverter2.ToDouble(value, this.LineSpacing); break;
			}
			return false;
		}

		/// <summary>
		/// Uses the same slot order as TryApplyProperty and returns the value as a boxed double; an
		/// index outside 0 to 2 gives null.
		/// </summary>
		public object GetValue(int index) {
			switch(index) {
				case 0: return this.HorizontalOffset;
				case 1: return this.VerticalOffset;
				case 2: return this.LineSpacing;
			}
			return null;
		}

		/// <summary>
		/// Slot labels come from localized resources, with formatted arguments for slots 0 and 1
		/// and a text replacement for slot 2; other indices get a fixed fallback string.
		/// </summary>
		public string GetFontDescription(int index) {
			switch(index) {
				case 0: return TextFormatter.Format(Localizer.ResourceLookup.Get(StringDecoder.DecodeString3(1419167540)), StringDecoder.DecodeString3(1419167367), StringDecoder.ResolveString(1296867198), 356, 268);
				case 1: return TextFormatter.Format(Localizer.ResourceLookup.Get(StringDecoder.DecryptString(65597096)), StringDecoder.DecryptString(65597394), StringDecoder.ResolveString3(1195820017), 37, 77);
				case 2: return Localizer.ResourceLookup.Get(StringDecoder.DecodeString2(673209643)).Replace(StringDecoder.DecodeString2(673209455), StringDecoder.DecodeString(1266591699));
			}
			return StringDecoder.DecodeString4(877434034);
		}

		/// <summary>
		/// The count of 3 matches the three switch cases above, so adding a slot means changing all
		/// these switches together.
		/// </summary>
		public int GetMaxLines() { return 3; }
		public bool IsEnabled() { return false; }
		public FontFamily CreateFontFamily(int index) { return new FontFamily(); }

		static TextPrintStyle() {
			Bootstrap.Initialize();
		}

		internal static void ApplyTrimming(FormattedText text, TextTrimming value, int first, int second) {
			text.Trimming = value;
		}

		internal static IEnumerator GetElementEnumerator(UIElementCollection elements, int first, int second) {
			return elements.GetEnumerator();
		}

		/// <summary>
		/// Subscribing with += means a repeated call adds the handler again, so it then runs once
		/// per subscription on each printed page.
		/// </summary>
		internal static void AttachPrintPageHandler(PrintDocument document, PrintPageEventHandler value, int first, int second) {
			document.PrintPage += value;
		}
	
		// The property-source slots, under the names this class gives them.
		bool IFontProvider.SetValue(int index, object value) { return TryApplyProperty(index, value); }
		string IFontProvider.GetLabel(int index) { return GetFontDescription(index); }
		int IFontProvider.GetCount() { return GetMaxLines(); }
		bool IFontProvider.IsModified() { return IsEnabled(); }
		FontFamily IFontProvider.GetFontFamily(int index) { return CreateFontFamily(index); }
		int[] IFontProvider.GetIndexList() { return GetBreakIndices(); }
		int[] IFontProvider.FormatHelper() { return GetLineIndices(); }
	}
}
