/*
 * Keeps one title and one typed value and writes them to and reads them from a MarkupNode. SaveTo
 * writes the title, a type tag from GetTypeName and the value's text as attributes. Load reads
 * them back and rebuilds the value from the text with CreateValue. Text that contains a certain
 * marker string is stored as a Text child instead, and Load uses that child whenever it is the
 * first child. GetTypeName throws for types outside its list, while CreateValue returns null for a
 * tag it does not match.
 */
using System;

namespace Geometry {
	/// <summary>
	/// 名前と型付きの値を一組にして保存・復元するデータ
	/// </summary>
	public class PropertyBag {
		#region メンバー

		/// <summary>
		/// タイトル
		/// </summary>
		private string title;

		/// <summary>
		/// 値
		/// </summary>
		private object data;

		/// <summary>
		/// タイトル
		/// </summary>
		public string Title {
			get { return this.title; }
			set { this.title = value; }
		}

		/// <summary>
		/// 値
		/// </summary>
		public object Value {
			get { return this.data; }
			set { this.data = value; }
		}

		#endregion

		/// <summary>
		/// 保存データのロード
		/// </summary>
		/// <param name="node"></param>
		public void Load(MarkupNode node) {
			// データ取得
			this.title = node.GetAttributes().GetByName(StringDecoder.ResolveCachedString(1265196945)).GetStringValue();
			// The type tag read here is the only thing that picks the conversion in CreateValue.
			string typeName = node.GetAttributes().GetByName(StringDecoder.DecodeString3(1596659221)).GetStringValue();
			string text = node.GetAttributes().GetByName(StringDecoder.DecryptString4(1188681559)).GetStringValue();

			// 値が子要素のテキストにある場合はそちらを使う
			if(node.GetChildren().Count > 0 && node.GetChildren().GetAt(0).GetKind() == SectionKind.Text) {
				// The `as` cast gives null if the child's value is not a string.
				text = node.GetChildren().GetAt(0).GetValue() as string;
			}

			// データをロード
			if(typeName != StringDecoder.DecodeString4(978986909)) {
				// When the tag equals the value tested above, this line is skipped and data keeps
				// whatever it held before Load.
				this.data = this.CreateValue(text, typeName);
			}
		}

		/// <summary>
		/// 全データをノードに保存
		/// </summary>
		/// <param name="node"></param>
		public void SaveTo(MarkupNode node) {
			if(this.data == null) {
				// A null value writes nothing at all, not even the title.
				return;
			}
			node.GetAttributes().GetByName(StringDecoder.DecodeString(1390533197)).SetValue(this.title);
			// GetTypeName throws for an unlisted type after the title attribute has already been
			// set, so the node is left partly written.
			node.GetAttributes().GetByName(StringDecoder.DecryptString4(1188681558)).SetValue(this.GetTypeName(this.data));

			string text = this.ConvertToString(this.data);
			// Text with the marker goes into a child node and never into the value attribute, so
			// Load must read it from the child.
			if(text.Contains(StringDecoder.DecodeText(1401822847))) {
				// 属性に書けない値は子要素のテキストとして保存する
				MarkupNode child = new MarkupNode(SectionKind.Text);
				child.SetValue(text);
				node.AddChild(child);
				return;
			}
			node.GetAttributes().GetByName(StringDecoder.DecryptString(428062860)).SetValue(text);
		}

		#region Util

		/// <summary>
		/// 型名の取得
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private string GetTypeName(object value) {
			// int
			if(value is int) {
				return StringDecoder.DecryptString2(920046891);
			}
			// bool
			if(value is bool) {
				return StringDecoder.DecryptString(428062861);
			}
			// float
			if(value is float) {
				return StringDecoder.DecodeString(1390533196);
			}
			// double
			if(value is double) {
				return StringDecoder.DecryptString3(871140240);
			}
			// decimal
			if(value is decimal) {
				return StringDecoder.DecodeText(1401822832);
			}
			// Color
			if(value is System.Drawing.Color) {
				return StringDecoder.DecryptString2(920046890);
			}
			if(value is System.Windows.Media.Color) {
				return StringDecoder.DecryptString(428062850);
			}
			// string
			if(value is string) {
				return StringDecoder.DecodeString(1390533199);
			}
			// datetime
			if(value is DateTime) {
				return StringDecoder.DecryptString3(871140247);
			}
			// Any other type, for example long or a custom class, ends here with a plain
			// Exception.
			throw new Exception();
		}

		/// <summary>
		/// 型名から値を生成
		/// </summary>
		/// <param name="value"></param>
		/// <param name="typeName"></param>
		/// <returns></returns>
		private object CreateValue(string value, string typeName) {
			if(typeName == StringDecoder.DecryptString(428062851)) {
				// Convert.ChangeType parses the text like int.Parse, so text that is not a number
				// throws.
				return Convert.ChangeType(value, typeof(int));
			}
			if(typeName == StringDecoder.DecryptString(428062861)) {
				return Convert.ChangeType(value, typeof(bool));
			}
			if(typeName == StringDecoder.DecryptString(428062848)) {
				return Convert.ChangeType(value, typeof(float));
			}
			if(typeName == StringDecoder.DecryptString(428062849)) {
				return Convert.ChangeType(value, typeof(double));
			}
			if(typeName == StringDecoder.DecryptString(428062854)) {
				return Convert.ChangeType(value, typeof(decimal));
			}
			if(typeName == StringDecoder.DecryptString(428062855)) {
				// Strings need no conversion and are returned as read.
				return value;
			}
			if(typeName == StringDecoder.DecodeString4(978986884)) {
				return RectHeightReader.ParseColor(value);
			}
			if(typeName == StringDecoder.DecryptString(428062850)) {
				return ObjectConverter.ParseMediaColor(value);
			}
			if(typeName == StringDecoder.DecodeString4(978986891)) {
				// DateTime.Parse uses the current culture, the same way ToString formats the value
				// on save.
				return DateTime.Parse(value);
			}
			// An unmatched tag gives null, and Load stores that null as the value.
			return null;
		}

		/// <summary>
		/// 値を文字列に変換する
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private string ConvertToString(object value) {
			if(value is System.Drawing.Color) {
				// System.Drawing.Color goes through FormatColor. Every other type relies on its
				// own ToString.
				return RectHeightReader.FormatColor((System.Drawing.Color)value);
			} else {
				return value.ToString();
			}
		}

		#endregion
	}
}
