/*
 * Describes one machining tool operation with a pass count, cut depth, step-over, safe height,
 * enabled flag and a program name. The same fields can be saved and loaded in four ways: XML
 * attributes, a tagged binary stream, a grouped entry file through EntryStore, and indexed
 * property access for editors. Subclasses add their own data through protected virtual hooks that
 * each format calls after the base fields. Clone relies on CreateEmpty to produce the right
 * runtime type, and the output path is worked out again on every read rather than stored.
 */
using SlimDX;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Xml;
namespace Geometry
{
	/// <summary>
	/// Base type whose virtual members return empty or neutral results (null point arrays, empty
	/// index arrays, no offset or position change), so a subclass only overrides what its operation
	/// needs.
	/// </summary>
	public class ToolOperation : BaseRecordSource
	{
		protected TORVITRO.Cam.ToolType ToolKind;

		protected string ProgramName;

		protected string Description;

		protected int Passes;

		protected double CutDepth;

		protected double StepOver;

		protected double SafeHeight;

		protected bool Enabled;

		/// <summary>
		/// Clone and CopyFrom assign this same reference to the other instance, so both operations
		/// then refer to one holder object.
		/// </summary>
		protected BufferManager Holder;

		/// <summary>
		/// Null means GetOutputPath starts from its fallback value; LoadFromFile sets it only when
		/// a matching file exists on disk.
		/// </summary>
		protected string OutputPath;

		protected double Angle;

		protected string Label;

		protected string Notes;

		/// <summary>
		/// Private, so subclasses reach it only through GetIsActive and SetIsActive; the
		/// constructor sets it to true.
		/// </summary>
		private bool IsActive;

		public TORVITRO.Cam.ToolType GetToolKind()
		{
			return this.ToolKind;
		}

		public string GetProgramName()
		{
			return this.ProgramName;
		}

		public void SetProgramName(string value)
		{
			this.ProgramName = value;
		}

		public int GetPasses()
		{
			return this.Passes;
		}

		public void SetPasses(int value)
		{
			this.Passes = value;
		}

		public double GetCutDepth()
		{
			return this.CutDepth;
		}

		public void SetCutDepth(double value)
		{
			this.CutDepth = value;
		}

		public double GetStepOver()
		{
			return this.StepOver;
		}

		public double GetSafeHeight()
		{
			return this.SafeHeight;
		}

		public void SetSafeHeight(double value)
		{
			this.SafeHeight = value;
		}

		public bool GetEnabled()
		{
			return this.Enabled;
		}

		/// <summary>
		/// The result is computed on each call and checks the file system each time, so it can
		/// change between calls if files appear or disappear.
		/// </summary>
		public string GetOutputPath()
		{
			return this.BuildOutputPath();
		}

		public string GetLabel()
		{
			return this.Label;
		}

		public virtual double GetRotation()
		{
			return 0.0;
		}

		public string GetNotes()
		{
			return this.Notes;
		}

		public void SetNotes(string value)
		{
			this.Notes = value;
		}

		public bool GetIsActive()
		{
			return this.IsActive;
		}

		public void SetIsActive(bool value)
		{
			this.IsActive = value;
		}

		/// <summary>
		/// The defaults here leave OutputPath null and both Enabled and IsActive true, so a new
		/// operation counts as enabled and active until a loader or setter changes it.
		/// </summary>
		public ToolOperation()
		{
			this.Enabled = true;
			this.Description = StringDecoder.ResolveCachedString(1265196957);
			this.ProgramName = StringDecoder.DecodeString(1390533207);
			this.OutputPath = null;
			this.ToolKind = TORVITRO.Cam.ToolType.Mill;
			this.Label = StringDecoder.DecodeString3(1596659218);
			this.IsActive = true;
		}

		public ToolOperation Clone()
		{
			// CreateEmpty is virtual, so a subclass returns an instance of its own type; only the
			// base fields below are then assigned, and any subclass state comes from that fresh
			// instance.
			ToolOperation toolOperation = this.CreateEmpty();
			toolOperation.ToolKind = this.ToolKind;
			toolOperation.ProgramName = this.ProgramName;
			toolOperation.Description = this.Description;
			toolOperation.Passes = this.Passes;
			toolOperation.CutDepth = this.CutDepth;
			toolOperation.StepOver = this.StepOver;
			toolOperation.SafeHeight = this.SafeHeight;
			toolOperation.Holder = this.Holder;
			toolOperation.Enabled = this.Enabled;
			toolOperation.OutputPath = this.OutputPath;
			toolOperation.Label = this.Label;
			toolOperation.Notes = this.Notes;
			toolOperation.IsActive = this.IsActive;
			return toolOperation;
		}

		protected virtual ToolOperation CreateEmpty()
		{
			return new ToolOperation();
		}

		/// <summary>
		/// Unlike Clone, this assigns into an existing instance and is virtual, so an override can
		/// copy extra fields after calling the base version.
		/// </summary>
		public virtual void CopyFrom(ToolOperation other)
		{
			this.ToolKind = other.ToolKind;
			this.Description = other.Description;
			this.Passes = other.Passes;
			this.CutDepth = other.CutDepth;
			this.StepOver = other.StepOver;
			this.SafeHeight = other.SafeHeight;
			this.Holder = other.Holder;
			this.Enabled = other.Enabled;
			this.OutputPath = other.OutputPath;
			this.IsActive = other.IsActive;
		}

		public virtual float[] GetPathPoints(Vector3 start, Vector3 end, Vector3 normal)
		{
			return null;
		}

		public virtual float[] GetPathPointsForHolder(Vector3 start, Vector3 end, Facet facet)
		{
			return null;
		}

		public virtual Rect GetBounds()
		{
			return Layer3.ComputeBounds(733, 749);
		}

		public virtual void ApplyOffset(double offset, double scale = 1.0)
		{
		}

		protected virtual bool IsCompatibleWith(ToolOperation other)
		{
			return true;
		}

		/// <summary>
		/// Each numeric or boolean attribute goes through ValueConverter with 0, 0.0 or false as
		/// the fallback argument, so a missing or unparsable value gives that default rather than
		/// keeping the current value.
		/// </summary>
		public virtual void ReadXml(XmlTextReader reader)
		{
			this.ProgramName = HatchPattern.ReadAttribute(reader, StringDecoder.DecryptString(428062767), 62, 83);
			this.Passes = ValueConverter.ToInt32(HatchPattern.ReadAttribute(reader, StringDecoder.DecodeString2(417595399), 470, 443), 0);
			this.Description = HatchPattern.ReadAttribute(reader, StringDecoder.DecryptString(428062764), 369, 284);
			this.CutDepth = ValueConverter.ToDouble(HatchPattern.ReadAttribute(reader, StringDecoder.DecodeString2(417595398), 353, 268), 0.0);
			this.StepOver = ValueConverter.ToDouble(HatchPattern.ReadAttribute(reader, StringDecoder.DecryptString3(871140169), 718, 675), 0.0);
			this.SafeHeight = ValueConverter.ToDouble(reader.GetAttribute(StringDecoder.DecodeString3(1596659383)), 0.0);
			this.Enabled = ValueConverter.ToBoolean(reader.GetAttribute(StringDecoder.DecryptString(428062943)), false);
		}

		public virtual void WriteXml(XmlTextWriter writer)
		{
			// The tool kind is written as the enum's integer value, not its name.
			writer.WriteAttributeString(StringDecoder.DecryptString(428062765), ((int)this.ToolKind).ToString());
			writer.WriteAttributeString(StringDecoder.DecodeString4(978986794), this.ProgramName);
			writer.WriteAttributeString(StringDecoder.DecodeText(1401822942), this.Passes.ToString());
			writer.WriteAttributeString(StringDecoder.DecodeString(1390533356), this.Description);
			writer.WriteAttributeString(StringDecoder.DecryptString4(1188681724), this.CutDepth.ToString());
			writer.WriteAttributeString(StringDecoder.ResolveCachedString(1265196847), this.StepOver.ToString());
			writer.WriteAttributeString(StringDecoder.DecodeString4(978986793), this.SafeHeight.ToString());
			writer.WriteAttributeString(StringDecoder.DecodeString2(417595417), this.Enabled.ToString());
		}

		public void ReadBinary(BinaryReader reader)
		{
			// Notes is reset before the loop, so a stream without a notes entry does not keep an
			// older value.
			this.Notes = StringDecoder.DecryptString4(1188681552);
			// The stream is a series of name/value pairs ended by a sentinel name; each loop reads
			// one name, then reads the value type that belongs to it.
			string text = reader.ReadString();
			while (text != StringDecoder.DecodeString2(417595418))
			{
				if (text == StringDecoder.DecodeString2(417595416))
				{
					this.ProgramName = reader.ReadString();
				}
				else if (text == StringDecoder.DecodeString3(1596659368))
				{
					this.Passes = reader.ReadInt32();
				}
				else if (text == StringDecoder.DecryptString4(1188681727))
				{
					this.Description = reader.ReadString();
				}
				else if (text == StringDecoder.ResolveCachedString(1265196844))
				{
					this.CutDepth = reader.ReadDouble();
				}
				else if (text == StringDecoder.DecodeString4(978986792))
				{
					this.StepOver = reader.ReadDouble();
				}
				else if (text == StringDecoder.DecodeString2(417595419))
				{
					this.SafeHeight = reader.ReadDouble();
				}
				else if (text == StringDecoder.DecodeString3(1596659369))
				{
					this.Enabled = reader.ReadBoolean();
				}
				else if (text == StringDecoder.DecryptString4(1188681725))
				{
					this.Notes = reader.ReadString();
				}
				else
				{
					// An unrecognised name is handed to ReadExtra, which must read exactly that
					// entry's value, or the next ReadString will start in the middle of data and
					// the loop will lose its place.
					this.ReadExtra(reader, text);
				}
				text = reader.ReadString();
			}
		}

		public void WriteBinary(BinaryWriter writer)
		{
			BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeText(1401822943), this.ProgramName);
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString3(1596659368), this.Passes);
			BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString2(920046948), this.Description);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.ResolveCachedString(1265196844), this.CutDepth);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString(428062754), this.StepOver);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString2(417595419), this.SafeHeight);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString(1390533359), this.Enabled);
			BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString4(1188681725), this.Notes);
			// Subclass entries are written before the sentinel so that ReadBinary's loop still
			// reaches them and passes them to ReadExtra.
			this.WriteExtra(writer);
			// The sentinel name that ends ReadBinary's loop; without it the reader keeps reading
			// past this record.
			writer.Write(StringDecoder.DecodeString4(978986959));
		}

		protected virtual void ReadExtra(BinaryReader reader, string name)
		{
		}

		protected virtual void WriteExtra(BinaryWriter writer)
		{
		}

		public void LoadFromFile(string path)
		{
			// The base values are read from one selected group, each with its own fallback (0
			// passes, 0.0 for the measurements, Enabled true), and then ReadCustomParameters lets
			// a subclass read further entries from the same store.
			EntryStore entryStore = new EntryStore(path);
			entryStore.SelectGroup(StringDecoder.DecodeText(1401822928));
			this.ProgramName = entryStore.GetValue(StringDecoder.DecodeString(1390533358));
			this.Passes = entryStore.GetInt(StringDecoder.DecryptString4(1188681726), 0);
			this.Description = entryStore.GetValueOrDefault(StringDecoder.DecodeString3(1596659370), StringDecoder.DecodeString(1390533207));
			this.CutDepth = entryStore.GetDouble(StringDecoder.DecryptString4(1188681713), 0.0);
			this.StepOver = entryStore.GetDouble(StringDecoder.DecodeString2(417595421), 0.0);
			this.SafeHeight = entryStore.GetDouble(StringDecoder.ResolveCachedString(1265196845), 0.0);
			this.Enabled = entryStore.GetBool(StringDecoder.DecodeString3(1596659371), true);
			this.ReadCustomParameters(entryStore);
			// Builds a sibling file path from the part of the loaded path before a fixed match;
			// OutputPath is replaced only if that file exists, otherwise it keeps its earlier
			// value.
			string text = PageEnumerator.JoinText(StringExtensions2.TakeBeforeMatch(path, StringDecoder.ResolveCachedString(1265196938)), StringDecoder.ResolveCachedString(1265196834), 543, 535);
			if (File.Exists(text))
			{
				this.OutputPath = text;
			}
			// Label is set to the full path that was loaded.
			this.Label = path;
		}

		protected virtual void ReadCustomParameters(EntryStore store)
		{
		}

		public void SaveToFile(string path)
		{
			EntryStore store = new EntryStore(path);
			// All entries, including those from WriteCustomParameters, are added before Save, so
			// the file is written in one step.
			this.WriteParameters(store);
			store.Save();
		}

		public void WriteParameters(EntryStore store)
		{
			store.SelectGroup(StringDecoder.DecryptString3(871140168));
			store.AddEntry(StringDecoder.DecodeString3(1596659372), this.ProgramName);
			store.AddEntry(StringDecoder.DecryptString2(920046992), this.Passes);
			store.AddEntry(StringDecoder.DecryptString3(871140175), this.Description);
			store.AddEntry(StringDecoder.DecodeString4(978986799), this.CutDepth);
			store.AddEntry(StringDecoder.DecodeString2(417595421), this.StepOver);
			store.AddEntry(StringDecoder.DecodeString3(1596659373), this.SafeHeight);
			// Enabled is stored as the upper-case text from Facet.ToUpperText rather than as the
			// raw bool string.
			store.AddEntry(StringDecoder.DecryptString4(1188681712), Facet.ToUpperText(this.Enabled.ToString(), 676, 705));
			store.AddEntry(StringDecoder.DecryptString3(871140174), this.ProgramName);
			this.WriteCustomParameters(store);
		}

		protected virtual void WriteCustomParameters(EntryStore store)
		{
		}

		/// <summary>
		/// The result is OutputPath, such as the path found by LoadFromFile, or a fallback value
		/// when OutputPath is null; the generated file path replaces it only if that file exists.
		/// OutputPath itself is left unchanged.
		/// </summary>
		private string BuildOutputPath()
		{
			string outputPath = this.OutputPath ?? StringDecoder.DecryptString(428062858);
			// A null program name returns that path without building one.
			if (this.ProgramName == null)
			{
				return outputPath;
			}
			string text = this.ProgramName;
			// Each character from this list, and then the space character, is passed to
			// ReplaceChar with '_' before the name is put into the generated file path.
			char[] invalidChars = Edge3D.GetInvalidFileChars(544, 629);
			for (int i = 0; i < invalidChars.Length; i++)
			{
				char invalidChar = invalidChars[i];
				text = ValueConverter.ReplaceChar(text, invalidChar, '_', 618, 576);
			}
			text = ValueConverter.ReplaceChar(text, ' ', '_', 21, 63);
			string outputFile = SlideGroup.Concatenate(AppPaths.DataFolderPath(), StringDecoder.DecryptString(428062755), text, StringDecoder.DecryptString2(920046995), 287, 272);
			if (File.Exists(outputFile))
			{
				outputPath = outputFile;
			}
			return outputPath;
		}

		public virtual void SetHolder(BufferManager holder)
		{
			this.Holder = holder;
		}

		public virtual void SetPosition(Point3D position)
		{
		}

		public virtual int[] BinaryValues()
		{
			return new int[0];
		}

		public virtual int[] GetGroupIds()
		{
			return new int[0];
		}

		/// <summary>
		/// Indexes 0 to 5 set the base fields; any other index goes to ApplyProperty unchanged, so
		/// a subclass sees index 6 as 6, not 0. The casts for indexes 0 and 4 throw
		/// InvalidCastException if the value has the wrong type, and index 4 also throws on null.
		/// </summary>
		public virtual bool TrySetProperty(int index, object value)
		{
			switch (index)
			{
			case 0:
				this.Description = (string)value;
				return true;
			case 1:
				// Negative input is stored as positive, for example -3 gives 3 passes; if the
				// converted value is int.MinValue, Math.Abs throws OverflowException.
				this.Passes = Math.Abs(ValueConverter.ToInt32(value, 0));
				return true;
			case 2:
				this.CutDepth = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 776, 860);
				return true;
			case 3:
				this.StepOver = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 11, 95);
				return true;
			case 4:
				this.Enabled = (bool)value;
				return true;
			case 5:
				// A safe height of -2.5 is stored as 2.5.
				this.SafeHeight = Math.Abs(ValueConverter.ToDouble(value, 0.0));
				return true;
			default:
				return this.ApplyProperty(index, value);
			}
		}

		public virtual object GetPropertyValue(int index)
		{
			switch (index)
			{
			case 0:
				return this.Description;
			case 1:
				return this.Passes;
			case 2:
				return this.CutDepth;
			case 3:
				return this.StepOver;
			case 4:
				return this.Enabled;
			case 5:
				return this.SafeHeight;
			default:
				return this.GetRawValue(index);
			}
		}

		public virtual string GetPropertyName(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecryptString(428062752);
			case 1:
				return StringDecoder.DecryptString2(920046994);
			case 2:
				return StringDecoder.DecodeText(1401822929);
			case 3:
				return StringDecoder.DecryptString3(871140173);
			case 4:
				return StringDecoder.DecodeString(1390533353);
			case 5:
				return StringDecoder.DecryptString(428062753);
			default:
				return this.GetDefaultName(index);
			}
		}

		/// <summary>
		/// The six base properties come after any count that a subclass adds through GetBaseCount,
		/// so editors iterate over indexes 0 to 5 + GetBaseCount().
		/// </summary>
		public virtual int GetTotalLength()
		{
			return this.GetBaseCount() + 6;
		}

		public virtual bool HasChildren()
		{
			return false;
		}

		public virtual System.Windows.Media.FontFamily GetFont(int index)
		{
			return null;
		}

		protected virtual bool ApplyProperty(int index, object value)
		{
			return false;
		}

		protected virtual object GetRawValue(int index)
		{
			return null;
		}

		protected virtual string GetDefaultName(int index)
		{
			return StringDecoder.DecodeText(1401822842);
		}

		protected virtual int GetBaseCount()
		{
			return 0;
		}

		/// <summary>
		/// The two int parameters are not read; the result comes only from first.middle(second).
		/// </summary>
		internal static PririTra.Script.Point GetMidpoint(PririTra.Script.Point first, PririTra.Script.Point second, int unused1, int unused2)
		{
			return first.middle(second);
		}

		internal static bool HideContent(AvalonDock.ManagedContent content, int unused1, int unused2)
		{
			return content.Hide();
		}

		/// <summary>
		/// These explicit interface members forward to the public virtual methods, so overriding
		/// those methods also changes what the interface returns; IsModified maps to HasChildren
		/// and FormatHelper maps to GetGroupIds.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.TrySetProperty(index, value); }
		object IFontProvider.GetValue(int index) { return this.GetPropertyValue(index); }
		string IFontProvider.GetLabel(int index) { return this.GetPropertyName(index); }
		int IFontProvider.GetCount() { return this.GetTotalLength(); }
		bool IFontProvider.IsModified() { return this.HasChildren(); }
		System.Windows.Media.FontFamily IFontProvider.GetFontFamily(int index) { return this.GetFont(index); }
		int[] IFontProvider.GetIndexList() { return this.BinaryValues(); }
		int[] IFontProvider.FormatHelper() { return this.GetGroupIds(); }
	}
}
