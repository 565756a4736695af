/*
 * Holds the settings of one CAM operation (tool kind, label, description, order, depth, stepover,
 * tolerance, enabled flag, stock and output path) and moves them through four channels: XML
 * attributes, a tagged binary stream, a sectioned settings file, and an index-based property
 * interface. Each base method handles the base fields first and then calls a virtual hook, so a
 * subclass can add its own fields to every channel. In this class the geometry members return
 * null, empty arrays or an empty rectangle. Callers get the output path from ResolveOutputPath,
 * which prefers a label-derived XML file when one exists.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml;
using SlimDX;

namespace Geometry
{
	/// <summary>
	/// A subclass that overrides CreateInstance gets clones of its own type from Clone, and it adds
	/// fields through the Extra and SettingsExtra hooks.
	/// </summary>
	public class CamOperation : IPathElement
	{
		protected TORVITRO.Cam.ToolType ToolKind;

		protected string Label;

		protected string Description;

		protected int Order;

		protected double Depth;

		protected double Stepover;

		protected double Tolerance;

		protected bool Enabled;

		protected VertexBufferManager Stock;

		/// <summary>
		/// Null after construction; only Load (when the sibling file exists), Clone and CopyFrom
		/// assign it. GetOutputPath does not return it directly.
		/// </summary>
		protected string OutputPath;

		protected double Margin;

		public TORVITRO.Cam.ToolType GetToolKind()
		{
			return ToolKind;
		}

		public string GetLabel()
		{
			return Label;
		}

		public void SetLabel(string value)
		{
			Label = value;
		}

		public int GetOrder()
		{
			return Order;
		}

		public void SetOrder(int value)
		{
			Order = value;
		}

		public double GetDepth()
		{
			return Depth;
		}

		public void SetDepth(double value)
		{
			Depth = value;
		}

		public double GetStepover()
		{
			return Stepover;
		}

		public double GetTolerance()
		{
			return Tolerance;
		}

		public void SetTolerance(double value)
		{
			Tolerance = value;
		}

		public bool GetEnabled()
		{
			return Enabled;
		}

		/// <summary>
		/// Returns the resolved path, which can differ from the OutputPath field.
		/// </summary>
		public string GetOutputPath()
		{
			return ResolveOutputPath();
		}

		public virtual double GetEstimatedTime()
		{
			return 0.0;
		}

		/// <summary>
		/// Numeric fields keep their zero defaults, so a new operation has depth, stepover,
		/// tolerance and order of 0.
		/// </summary>
		public CamOperation()
		{
			Enabled = true;
			Description = ":.";
			Label = "NewP";
			OutputPath = null;
			ToolKind = TORVITRO.Cam.ToolType.Mill;
		}

		/// <summary>
		/// Copies every base field, Label included, into the instance from CreateInstance; subclass
		/// fields are not copied here.
		/// </summary>
		public CamOperation Clone()
		{
			CamOperation copy = CreateInstance();
			copy.ToolKind = ToolKind;
			copy.Label = Label;
			copy.Description = Description;
			copy.Order = Order;
			copy.Depth = Depth;
			copy.Stepover = Stepover;
			copy.Tolerance = Tolerance;
			copy.Stock = Stock;
			copy.Enabled = Enabled;
			copy.OutputPath = OutputPath;
			return copy;
		}

		protected virtual CamOperation CreateInstance()
		{
			return new CamOperation();
		}

		/// <summary>
		/// Unlike Clone, this leaves Label unchanged, so the target keeps its own name. A null
		/// source throws NullReferenceException.
		/// </summary>
		public virtual void CopyFrom(CamOperation source)
		{
			ToolKind = source.ToolKind;
			Description = source.Description;
			Order = source.Order;
			Depth = source.Depth;
			Stepover = source.Stepover;
			Tolerance = source.Tolerance;
			Stock = source.Stock;
			Enabled = source.Enabled;
			OutputPath = source.OutputPath;
		}

		public virtual float[] GetTriangleVertices(Vector3 first, Vector3 second, Vector3 third)
		{
			return null;
		}

		public virtual float[] GetTriangleVerticesWithOptions(Vector3 first, Vector3 second, Edge2 edge)
		{
			return null;
		}

		public virtual Rect GetBounds()
		{
			return PririTra.Script.Face3D.GetEmptyRect(357, 320);
		}

		public virtual void ApplyScale(double scale, double factor = 1.0)
		{
		}

		/// <summary>
		/// Fields are compared in order and the first mismatch returns false. Doubles use exact !=,
		/// so 0.1+0.2 and 0.3 differ and NaN never matches. Stock, OutputPath and Margin are not
		/// compared; IsExtraEqual runs only when all base fields match.
		/// </summary>
		public bool IsEqualTo(CamOperation other)
		{
			if (ToolKind != other.ToolKind)
			{
				return false;
			}
			if (Gauge.NotEquals(Label, other.Label, 714, 674))
			{
				return false;
			}
			if (Gauge.NotEquals(Description, other.Description, 514, 618))
			{
				return false;
			}
			if (Order != other.Order)
			{
				return false;
			}
			if (Depth != other.Depth)
			{
				return false;
			}
			if (Stepover != other.Stepover)
			{
				return false;
			}
			if (Tolerance != other.Tolerance)
			{
				return false;
			}
			if (Enabled != other.Enabled)
			{
				return false;
			}
			return IsExtraEqual(other);
		}

		protected virtual bool IsExtraEqual(CamOperation other)
		{
			return true;
		}

		/// <summary>
		/// Reads attributes of the reader's current element; ToolKind is not read here. Each
		/// conversion is given 0, 0.0 or false as its second argument.
		/// </summary>
		public virtual void ReadXml(XmlTextReader reader)
		{
			Label = PathHelper.GetAttribute(reader, "_N", 198, 133);
			Order = ValueConverter2.ToInt32((object)PathHelper.GetAttribute(reader, "LV", 826, 889), 0);
			Description = PathHelper.GetAttribute(reader, "_I", 934, 997);
			Depth = ValueConverter2.ToDouble(PathHelper.GetAttribute(reader, "IX", 593, 530), 0.0);
			Stepover = ValueConverter2.ToDouble(PathHelper.GetAttribute(reader, "LX", 952, 1019), 0.0);
			Tolerance = ValueConverter2.ToDouble(reader.GetAttribute("IP"), 0.0);
			Enabled = ValueConverter2.ToBoolean(reader.GetAttribute("_C"), false);
		}

		/// <summary>
		/// ToolKind is written as its integer value. Tolerance and Enabled go straight through
		/// WriteAttributeString, so the caller must have a start element open with no content
		/// written yet. Double.ToString uses the current culture, so 1.5 becomes "1,5" under a
		/// comma-decimal culture.
		/// </summary>
		public virtual void WriteXml(XmlTextWriter writer)
		{
			PanelSettings.WriteXmlValue(writer, "_N", ((int)ToolKind).ToString(), 282, 292);
			PanelSettings.WriteXmlValue(writer, "VI", Label, 578, 636);
			PanelSettings.WriteXmlValue(writer, "LV", Order.ToString(), 927, 929);
			PanelSettings.WriteXmlValue(writer, "_I", Description, 191, 129);
			PanelSettings.WriteXmlValue(writer, "IX", Depth.ToString(), 741, 731);
			PanelSettings.WriteXmlValue(writer, "VN", Stepover.ToString(), 282, 292);
			writer.WriteAttributeString("IP", Tolerance.ToString());
			writer.WriteAttributeString("_C", Enabled.ToString());
		}

		/// <summary>
		/// Reads tag/value pairs until the terminator tag. Each case reads exactly the value for
		/// its tag, so the next read lands on a tag. Unknown tags go to ReadExtra, which must
		/// consume its value for the same reason. A stream with no terminator ends in
		/// EndOfStreamException.
		/// </summary>
		public void ReadBinary(BinaryReader reader)
		{
			string text = LineRenderer.ReadText(reader, 847, 859);
			while (text != "rp")
			{
				switch (text)
				{
				case "ct":
					Label = LineRenderer.ReadText(reader, 406, 386);
					break;
				case "LY":
					Order = Polyline3D.ReadInteger(reader, 743, 755);
					break;
				case "_C":
					Description = LineRenderer.ReadText(reader, 698, 686);
					break;
				case "_N":
					Depth = BinaryHelpers.ReadBinaryDouble(reader, 163, 223);
					break;
				case "LV":
					Stepover = BinaryHelpers.ReadBinaryDouble(reader, 546, 606);
					break;
				case "cL":
					Tolerance = BinaryHelpers.ReadBinaryDouble(reader, 647, 763);
					break;
				case "LZ":
					Enabled = reader.ReadBoolean();
					break;
				default:
					ReadExtra(reader, text);
					break;
				}
				// Later tags are read as length-prefixed strings with BinaryReader.ReadString;
				// only the first tag uses LineRenderer.ReadText.
				text = reader.ReadString();
			}
		}

		/// <summary>
		/// Subclass fields from WriteExtra come after the base fields and before the closing label
		/// written last.
		/// </summary>
		public void WriteBinary(BinaryWriter writer)
		{
			BinaryHelper.WriteString(writer, "_C", Label);
			BinaryHelper.WriteInt32(writer, "IP", Order);
			BinaryHelper.WriteString(writer, "_I", Description);
			BinaryHelper.WriteDouble(writer, "VI", Depth);
			BinaryHelper.WriteDouble(writer, "_N", Stepover);
			BinaryHelper.WriteDouble(writer, "IV", Tolerance);
			BinaryHelper.WriteBoolean(writer, "IN", Enabled);
			WriteExtra(writer);
			RouteGenerator.WriteLabel(writer, "LX", 756, 760);
		}

		protected virtual void ReadExtra(BinaryReader reader, string key)
		{
		}

		protected virtual void WriteExtra(BinaryWriter writer)
		{
		}

		/// <summary>
		/// Reads the base fields from one section, then the subclass fields through
		/// ReadSettingsExtra.
		/// </summary>
		public void Load(string path)
		{
			DialogService settings = new DialogService(path);
			settings.SetSection("VC");
			Label = settings.ReadString("SU");
			Order = settings.ReadInt32("dI", 0);
			Description = settings.ReadString("LU", "en-US");
			Depth = settings.ReadDouble("ID", 0.0);
			Stepover = settings.ReadDouble("_N", 0.0);
			Tolerance = settings.ReadDouble("IV", 0.0);
			Enabled = settings.ReadBoolean("LV", true);
			ReadSettingsExtra(settings);
			// Builds a sibling path by replacing the extension of path. OutputPath changes only if
			// that file exists; otherwise it keeps its previous value.
			string text = SyntaxColorizer.ConcatStrings(PathHelper2.ReplaceExtension(path, "_I"), "", 350, 326);
			if (FileChecker.FileExists(text, 845, 879))
			{
				OutputPath = text;
			}
		}

		protected virtual void ReadSettingsExtra(DialogService settings)
		{
		}

		/// <summary>
		/// WriteSettings is public, so a caller can also write into a DialogService it already
		/// holds and save that itself.
		/// </summary>
		public void Save(string path)
		{
			DialogService settings = new DialogService(path);
			WriteSettings(settings);
			settings.Save();
		}

		public void WriteSettings(DialogService settings)
		{
			settings.SetSection("VC");
			settings.WriteValue("SU", (object)Label);
			settings.WriteValue("dI", (object)Order);
			settings.WriteValue("LU", (object)Description);
			settings.WriteValue("ID", (object)Depth);
			settings.WriteValue("_N", (object)Stepover);
			settings.WriteValue("IV", (object)Tolerance);
			settings.WriteValue("LV", (object)TextFormatter.FormatText(Enabled.ToString(), 109, 59));
			// Label is written a second time, under a key with the same text as the section name.
			settings.WriteValue("VC", (object)Label);
			WriteSettingsExtra(settings);
		}

		protected virtual void WriteSettingsExtra(DialogService settings)
		{
		}

		/// <summary>
		/// The result is OutputPath, such as the path set by Load, Clone or CopyFrom, unless the
		/// lookup file exists. OutputPath itself is left unchanged. A null Label yields OutputPath.
		/// </summary>
		private string ResolveOutputPath()
		{
			string outputPath = OutputPath;
			if (Label != null)
			{
				string text = Label;
				// Each invalid character is replaced by '_', then spaces are too; for example "My
				// Op" becomes "My_Op".
				char[] array = AppSettings2.GetInvalidNameChars(449, 482);
				int num = 0;
				while (true)
				{
					if (num < array.Length)
					{
						char oldValue = array[num];
						text = text.Replace(oldValue, '_');
						num++;
						continue;
					}
					break;
				}
				text = text.Replace(' ', '_');
				// The file name is the sanitized label plus ".xml", inside a resources folder
				// under the application base directory.
				string text2 = PathBuilder.Concat(AppInfo.GetBaseDirectory(), "ႨႰႨ.Resources", text, ".xml", 352, 318);
				// The path is returned only if the file exists. Otherwise the result is OutputPath.
				if (File.Exists(text2))
				{
					outputPath = text2;
				}
				return outputPath;
			}
			return outputPath;
		}

		/// <summary>
		/// Replaces the stored stock; the same Stock value is passed on by Clone and CopyFrom.
		/// </summary>
		public virtual void SetStock(VertexBufferManager stock)
		{
			Stock = stock;
		}

		public virtual void SetOrigin(Point3D origin)
		{
		}

		public virtual int[] GetIndices()
		{
			return new int[0];
		}

		public virtual int[] GetFaces()
		{
			return new int[0];
		}

		/// <summary>
		/// Returns true when the index was handled. Index 0 throws InvalidCastException for a
		/// non-string; index 4 needs a boxed bool and throws on null. Index 5 stores the absolute
		/// value, so -0.5 becomes 0.5. Indexes from 6 up reach TrySetExtraProperty unchanged, so a
		/// subclass's first property arrives as 6.
		/// </summary>
		public virtual bool SetProperty(int index, object value)
		{
			switch (index)
			{
			case 0:
				Description = (string)value;
				return true;
			case 1:
				Order = LineBundle.AbsoluteValueByMask(ValueConverter2.ToInt32(value, 0), 460, 414);
				return true;
			case 2:
				Depth = DrillToolpath2.AbsoluteValue(ValueConverter2.ToDouble(value, 0.0), 666, 647);
				return true;
			case 3:
				Stepover = DrillToolpath2.AbsoluteValue(ValueConverter2.ToDouble(value, 0.0), 792, 773);
				return true;
			case 4:
				Enabled = (bool)value;
				return true;
			case 5:
				Tolerance = Math.Abs(ValueConverter2.ToDouble(value, 0.0));
				return true;
			default:
				return TrySetExtraProperty(index, value);
			}
		}

		/// <summary>
		/// Uses the same index layout as SetProperty; value types come back boxed.
		/// </summary>
		public virtual object GetProperty(int index)
		{
			switch (index)
			{
			case 0:
				return Description;
			case 1:
				return Order;
			case 2:
				return Depth;
			case 3:
				return Stepover;
			case 4:
				return Enabled;
			case 5:
				return Tolerance;
			default:
				return GetExtraProperty(index);
			}
		}

		public virtual string GetPropertyName(int index)
		{
			switch (index)
			{
			case 0:
				return "Ig";
			case 1:
				return "CL";
			case 2:
				return "Ps";
			case 3:
				return "WI";
			case 4:
				return "BF";
			case 5:
				return "JX";
			default:
				return GetExtraPropertyName(index);
			}
		}

		/// <summary>
		/// Six base properties plus the subclass count; with GetExtraSize returning 3 the result is
		/// 9, covering indexes 0 to 8.
		/// </summary>
		public virtual int GetRecordSize()
		{
			return GetExtraSize() + 6;
		}

		public virtual bool IsValid()
		{
			return false;
		}

		public virtual FontFamily GetFontFamily(int index)
		{
			return null;
		}

		protected virtual bool TrySetExtraProperty(int index, object value)
		{
			return false;
		}

		protected virtual object GetExtraProperty(int index)
		{
			return null;
		}

		protected virtual string GetExtraPropertyName(int index)
		{
			return ":.";
		}

		protected virtual int GetExtraSize()
		{
			return 0;
		}

		/// <summary>
		/// Passes path and steps to AssimpImporter.readFile; first and second are not used.
		/// </summary>
		internal static Assimp.ManagedAssimp.Scene ImportScene(string path, Assimp.ManagedAssimp.aiPostProcessSteps steps, int first, int second)
		{
			return Assimp.AssimpImporter.readFile(path, steps);
		}

		/// <summary>
		/// Returns the mesh position at index; first and second are not used.
		/// </summary>
		internal static Assimp.ManagedAssimp.aiVector3D GetVertexPosition(Assimp.ManagedAssimp.Mesh mesh, int index, int first, int second)
		{
			return mesh.getPosition(index);
		}
	}
}
