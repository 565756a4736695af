/*
 * Represents a whole markup document as a MarkupNode whose children start with an XML declaration
 * node. Open clears the children, reads the file text and passes it to ParseXml, which pulls an
 * encoding name and a version out of the header before handing the text to the base parser. Save
 * writes the version and encoding back onto the declaration, deletes any existing file and writes
 * the serialized text. During Save the document's culture is applied, and the culture read
 * beforehand is restored on Application.CurrentCulture at the end.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class DocumentFile : MarkupNode
	{
		/// <summary>
		/// Holds the message of an exception caught by Open; it can also be set through
		/// SetLastError.
		/// </summary>
		private string lastError;

		public void SetLastError(string value)
		{
			this.lastError = value;
		}

		public string GetName()
		{
			return name;
		}

		public CultureInfo GetValue()
		{
			return culture;
		}

		/// <summary>
		/// Written into the declaration by Save and replaced by ParseXml with the text cut from the
		/// header.
		/// </summary>
		private string version = StringDecoder.DecodeString4(978986938);

		private string name = StringDecoder.DecryptString2(920046848);

		/// <summary>
		/// Replaced in ParseXml when the header names a different encoding; its name is written
		/// back by Save.
		/// </summary>
		private Encoding encoding = ToolTipSlider.GetUtf8Encoding(499, 384);

		/// <summary>
		/// Passed to ShapeSketch.ApplyCulture at the start of Save.
		/// </summary>
		private CultureInfo culture = PanelBuilder.ResolveCulture(237, 193);

		public DocumentFile()
		{
			// A new document gets the same declaration child that Open rebuilds for a missing
			// file, so both start from one shape.
			SetKind(SectionKind.Document);
			MarkupNode declaration = Children.AddNamed(StringDecoder.DecryptString3(871140281), SectionKind.XmlDeclaration);
			declaration.GetAttributes()[StringDecoder.DecodeString2(417595574)].SetValue(StringDecoder.DecodeString2(417595529));
			declaration.GetAttributes()[StringDecoder.ResolveCachedString(1265196985)].SetValue(StringDecoder.ResolveCachedString(1265196990));
		}

		public bool Open(string path)
		{
			MarkupNode declaration;
			bool result = false;
			// Clearing first keeps nodes from an earlier load out of the new tree.
			DrawingLayer.ClearCollection(Children, 31, 53);
			if (ViewportController.FileExists(path, 771, 849))
			{
				try
				{
					// An exception from reading or parsing is caught here, its message goes to
					// lastError, and Open returns false.
					result = ParseXml(ConversionHelpers.ReadFileText(path));
				}
				catch (Exception ex)
				{
					lastError = AxisBuffer.GetExceptionMessage(ex, 816, 844);
					result = false;
				}
				return result;
			}
			// A missing file rebuilds the default declaration and returns false, so the caller
			// knows nothing was loaded.
			SetKind(SectionKind.Document);
			declaration = Children.AddNamed(StringDecoder.DecryptString(428062900), SectionKind.XmlDeclaration);
			declaration.GetAttributes()[StringDecoder.DecodeString3(1596659256)].SetValue(StringDecoder.DecodeString3(1596659257));
			declaration.GetAttributes()[StringDecoder.DecodeString4(978986937)].SetValue(StringDecoder.DecodeString4(978986936));
			return false;
		}

		public void Save(string path)
		{
			CultureInfo currentCulture = PanelBuilder.ResolveCulture(158, 178);
			ShapeSketch.ApplyCulture(culture, 743, 731);
			MarkupNode declaration = Children[StringDecoder.DecryptString4(1188681595)];
			if (declaration == null)
			{
				declaration = Children.AddNamed(StringDecoder.DecryptString4(1188681595), SectionKind.XmlDeclaration);
			}
			// Both attributes are overwritten on every save, so they always match the version and
			// encoding fields.
			declaration.GetAttributes()[StringDecoder.DecryptString(428062901)].SetValue(version);
			declaration.GetAttributes()[StringDecoder.DecodeString2(417595528)].SetValue(MeshSlicer.GetEncodingName(encoding, 908, 1012));
			// Any existing file is removed before the new text is written.
			if (ViewportController.FileExists(path, 725, 647))
			{
				File.Delete(path);
			}
			ConversionHelpers.SaveText(path, Serialize(StringDecoder.DecodeString3(1596659258), true));
			Application.CurrentCulture = currentCulture;
		}

		protected override bool ParseXml(string xml)
		{
			string text = BranchGenerator.TrimText(xml, 693, 744);
			if (!ShapeFileImporter.MatchesAffix(text, StringDecoder.DecodeString4(978986943), 176, 138))
			{
				text = PageEnumerator.JoinText(StringDecoder.DecodeString2(417595531), ConversionHelpers.GetAfterMarkerOrOriginal(text, StringDecoder.ResolveCachedString(1265196991)), 51, 59);
				text = TorusMeshBuilder.DecodeText(ToolTipSlider.GetUtf8Encoding(194, 177), ExportOptions.EncodeText(CompositeSegment.GetEncoding(193, 241), text, 301, 257), 713, 754);
			}
			// Takes text from index 1 up to just before the first match; a match at 40 gives
			// length 38. Header positions are therefore one less than the same positions in text.
			string header = ColorTextBox.SubstringOrRemove(text, 1, YPointComparer.IndexOfSubstring(text, StringDecoder.DecodeString(1390533243), 919, 965) - 1, 886, 814);
			int valueStart = YPointComparer.IndexOfSubstring(text, StringDecoder.ResolveCachedString(1265196985), 836, 790);
			int valueLength = 0;
			string encodingName = StringDecoder.DecryptString2(920046851);
			// A position of 0 or -1 means there is no encoding entry after the start, so the
			// default encodingName and the current encoding are kept.
			if (valueStart > 0)
			{
				// The value starts 10 characters past the match. Its end is searched in header,
				// falling back to a second delimiter. Because header is shifted by one, a
				// delimiter at text index 36 is found at 35; with valueStart 30 the length is 35 -
				// 30 + 1 = 6, covering text 30..35 and stopping before the delimiter.
				valueStart += 10;
				valueLength = ArcShape2.IndexOfText(header, StringDecoder.ResolveCachedString(1265196988), valueStart, 954, 930);
				if (valueLength == -1)
				{
					valueLength = ArcShape2.IndexOfText(header, StringDecoder.DecryptString(428062890), valueStart, 674, 698);
				}
				valueLength = valueLength - valueStart + 1;
				encodingName = ColorTextBox.SubstringOrRemove(text, valueStart, valueLength, 824, 864);
			}
			// The stored encoding changes only when IsDifferent reports that the upper-cased name
			// differs from a fixed string.
			if (CrossShape.IsDifferent(Facet.ToUpperText(encodingName, 666, 767), StringDecoder.DecodeString4(978986942), 10, 108))
			{
				encoding = PathBuilder3.ResolveEncoding(encodingName, 422, 395);
			}
			valueStart = YPointComparer.IndexOfSubstring(text, StringDecoder.DecryptString4(1188681555), 1012, 934) + 9;
			int versionLength;
			// The version ends at one of two terminators, chosen by whether a search from
			// valueStart finds a match past it.
			if (ArcShape2.IndexOfText(text, StringDecoder.DecryptString2(920046850), valueStart, 395, 403) - valueStart > 0)
			{
				versionLength = text.IndexOf(StringDecoder.DecodeString3(1596659259), valueStart) - valueStart;
			}
			else
			{
				versionLength = text.IndexOf(StringDecoder.ResolveCachedString(1265196989), valueStart) - valueStart;
			}
			valueLength = versionLength;
			// If the chosen terminator is not found the length is negative, so Substring throws
			// and Open reports the failure through lastError.
			version = text.Substring(valueStart, valueLength);
			// The declaration node built here carries the version only when IsStringValue accepts
			// it, but it always carries the encoding's BodyName.
			MarkupNode declaration = Children.AddNamed(StringDecoder.ResolveCachedString(1265196978), SectionKind.ProcessingInstruction);
			if (ConversionHelpers.IsStringValue(version))
			{
				declaration.GetAttributes()[StringDecoder.DecryptString2(920046861)].SetValue(version);
			}
			declaration.GetAttributes()[StringDecoder.DecodeString(1390533242)].SetValue(encoding.BodyName);
			return base.ParseXml(text);
		}

		/// <summary>
		/// Forwarding helpers that each apply one property or call to the object passed in.
		/// </summary>
		internal static void SetMatrixM22(ref Matrix3D matrix, double value, int key1, int key2)
		{
			matrix.M22 = value;
		}

		internal static System.Windows.ResourceDictionary GetAppResources(System.Windows.Application application, int key1, int key2)
		{
			return application.Resources;
		}

		internal static void SetWindowStyle(System.Windows.Window window, System.Windows.WindowStyle style, int key1, int key2)
		{
			window.WindowStyle = style;
		}

		internal static IntPtr GetWindowHandle(HwndSource source, int key1, int key2)
		{
			return source.Handle;
		}

		internal static SlimDX.Result DrawIndexed(SlimDX.Direct3D9.Device device, SlimDX.Direct3D9.PrimitiveType primitiveType, int baseVertexIndex, int minimumVertexIndex, int vertexCount, int startIndex, int primitiveCount, int key1, int key2)
		{
			return device.DrawIndexedPrimitives(primitiveType, baseVertexIndex, minimumVertexIndex, vertexCount, startIndex, primitiveCount);
		}
	}
}
