using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Geometry
{
	/// <summary>
	/// Parsed form of a drawing-exchange file: recognised sections are kept in file order, with the
	/// header and element table also held directly.
	/// </summary>
	public class LayoutDocument
	{
		protected List<LayoutSection> Sections;
		protected EntryListReader Header;
		protected ElementSection Body;
		private int lineCount;
		private int itemCount;
		private EventHandler changed;
		protected void OnChanged(EventArgs e)
		{
			if (changed != null)
			{
				changed(this, e);
			}
		}
		/// <summary>
		/// Recounts header entries and notifies listeners; does nothing until a header section has
		/// been read.
		/// </summary>
		public void UpdateCounts()
		{
			if (Header != null)
			{
				this.itemCount = Header.Clone().Count;
				this.OnChanged(System.EventArgs.Empty);
			}
		}
		public LayoutDocument()
		{
			Sections = new List<LayoutSection>();
		}
		/// <summary>
		/// Parses the file at path. The current culture is captured first and restored at the end,
		/// so number parsing does not follow the user's locale. An unreadable file shows a message,
		/// is logged, and leaves the document unchanged.
		/// </summary>
		public virtual void Load(string path)
		{
			if (ViewportController.DoesFileExist(path, 482, 432))
			{
				CultureInfo culture = PanelBuilder.ResolveCulture(347, 375);
				ShapeSketch.ApplyCulture(new CultureInfo(StringDecoder.DecryptString4(1188681032)), 1004, 976);
				// The file is read once just to count lines; the array is dropped before streaming
				// the content.
				string[] lines = SpiralPlotter.ReadLines(path, 895, 871);
				this.lineCount = lines.Length;
				lines = null;
				StreamReader reader = null;
				try
				{
					reader = new StreamReader(path, CompositeSegment.GetEncoding(49, 0));
				}
				catch (System.Exception ex)
				{
					PointXComparer.ShowMessage(AxisBuffer.GetExceptionMessage(ex, 972, 944), 951, 934);
					FileLogger.Write(new object[]
					{
						PageEnumerator.JoinText(StringDecoder.DecodeString(1390533536), AxisBuffer.GetExceptionMessage(ex, 192, 188), 578, 586)
					});
					return;
				}
				// Starts with a known marker so the first pass reads past the opening code/value
				// pair without building a section.
				string line = StringDecoder.ResolveCachedString(1265196957);
				try
				{
					while (true)
					{
						LayoutSection section = null;
						// Unrecognised section names leave section null, so their content is
						// skipped pair by pair.
						if (line != null)
						{
							if (line == StringDecoder.DecodeString3(1596659689))
							{
								section = new MeasureSection(this);
							}
							else if (line == StringDecoder.DecryptString4(1188681035))
							{
								section = new ProjectionSection(this);
							}
							else if (line == StringDecoder.ResolveCachedString(1265196663))
							{
								section = new ElementSection(this);
								// Only the last element table in the file is kept here if several
								// appear.
								this.Body = (ElementSection)section;
							}
							else if (line == StringDecoder.DecodeString4(978986602))
							{
								section = new ResourceReader(this);
							}
							else if (line == StringDecoder.DecodeString2(417595727))
							{
								section = new EntryListReader(this);
								this.Header = (EntryListReader)section;
							}
							else if (line == StringDecoder.DecodeString3(1596659690))
							{
								section = new InteropHelpers(this);
							}
						}
						if (section != null)
						{
							section.ReadSection(reader);
							this.Sections.Add(section);
						}
						// Each pair is a numeric code line followed by a value line; the code is
						// consumed and discarded here.
						ConversionHelpers.ToIntOrDefault(VectorExtensions.ReadNextLine(reader, 730, 715), 0);
						line = reader.ReadLine();
						// Stops at end of stream or at the end-of-file marker value.
						if (line == null || line == StringDecoder.DecodeString(1390533539) || reader.EndOfStream)
						{
							break;
						}
					}
				}
				catch (System.Exception ex)
				{
					ConversionHelpers.WriteTrace(ex);
				}
				finally
				{
					reader.Close();
				}
				// Guarantees Body is never null after a load, even for a file with no element
				// table.
				if (this.Body == null)
				{
					this.Body = new ElementSection(this);
				}
				// Skipped when the stream could not be opened, because that path returns early.
				System.Windows.Forms.Application.CurrentCulture = culture;
			}
		}
		internal static void SetScrollSteps(ScrollBar scrollBar, int value, int key1, int key2)
		{
			// Sets LargeChange only when the keys XOR to 38, otherwise SmallChange.
			if ((key2 ^ key1) == 38)
			{
				scrollBar.LargeChange = value;
				return;
			}
			scrollBar.SmallChange = value;
		}
		internal static string GetControlText(Control control, int key1, int key2)
		{
			return control.Text;
		}
		internal static void SetCloseable(AvalonDock.ManagedContent content, bool closeable, int key1, int key2)
		{
			content.IsCloseable = closeable;
		}
	}
}
