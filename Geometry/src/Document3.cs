/*
 * Holds a document's header fields (title, description, comment, settings, unit), an origin and a
 * list of element groups, and moves them to and from a binary stream of keyed records. Reading
 * takes a string key, then the value that key selects, until a terminator key comes up. Writing
 * emits the records in a fixed order and ends with a closing string. OpenFile reads only header
 * records and clears isNew, while LoadFile reads everything and sets isNew. NamedValue is the
 * name/value pair enumerated from the settings bag, and it raises PropertyChanged when its Value
 * is replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml;
using Microsoft.Win32;
using TORVITRO;

namespace Geometry {
	public class Document3 : DocumentBase {
		private string title;
		private string description;
		private string comment;
		private SettingBag settings;
		/// <summary>
		/// Path remembered by OpenFile and LoadFile; Reload, SaveFile and WriteData reload from it.
		/// </summary>
		private string filePath;
		private List<ElementGroup> items;
		/// <summary>
		/// Write-only flag; SaveFile does nothing unless it was set to true.
		/// </summary>
		private bool hasChanges;
		private GraphicsUnit unit;
		private Point3D origin;
		private MeshBase mesh;
		/// <summary>
		/// Decides whether SaveFile and WriteData reload the file at filePath before writing.
		/// </summary>
		private bool isNew;
		public string Title {
			get {
				return title;
			}
			set {
				title = value;
			}
		}
		public SettingBag Settings {
			get {
				return settings;
			}
		}
		public List<ElementGroup> Items {
			get {
				return items;
			}
		}
		public List<ElementGroup> GetItems() {
			return items;
		}
		public bool HasChanges {
			set {
				hasChanges = value;
			}
		}
		public Point3D Origin {
			set {
				origin = value;
			}
		}
		public bool IsNew {
			get {
				return isNew;
			}
		}
		/// <summary>
		/// Starts with no groups, Millimeter units and isNew set; owner is handed to every group
		/// ReadData creates.
		/// </summary>
		public Document3(MeshBase owner) {
			this.items = new List<ElementGroup>();
			this.filePath = StringDecoder.DecodeString(1266591437);
			this.title = StringDecoder.DecodeString4(877434034);
			this.description = StringDecoder.Decode(1825513560);
			this.comment = StringDecoder.DecodeString3(1419167300);
			this.unit = GraphicsUnit.Millimeter;
			settings = new SettingBag();
			this.mesh = owner;
			this.isNew = true;
		}
		/// <summary>
		/// Shifts every shape by the negated origin X and Y, leaving Z alone: if the two readers
		/// return 10 and 5, each shape is reset with (-10, -5, 0).
		/// </summary>
		public void ApplyOriginToItems() {
			Point3D offset = new Point3D(-PointMath3.GetX(ref origin, 576, 551),
				-MainWindow.ReadPointY(ref origin, 872, 838),
				0.0);
			foreach (ElementGroup group in items) {
				foreach (Shape2 shape in group)
					shape.Reset(offset, true);
			}
			// Zeroing the origin means a second call does not move the shapes again, and later
			// writes record (0, 0, 0).
			origin = new Point3D(0, 0, 0);
		}
		public void Reload() {
			LoadFile(filePath);
		}
		/// <summary>
		/// Reads only the header records, with no groups or origin, so a file's metadata can be
		/// shown without building its geometry.
		/// </summary>
		public void OpenFile(string path) {
			this.filePath = path;
			if (ScriptEditorWindow.FileExists(path, 877, 834)) {
				isNew = false;
				FileStream stream = new FileStream(path, FileMode.Open);
				BinaryReader reader = new BinaryReader(stream);
				string key = Position3D.ReadText(reader, 182, 178);
				while (key != StringDecoder.ResolveString3(1195819663)) {
					if (key != null) {
						if (MeshBuilder.StringEquals(key, StringDecoder.ResolveString(1296867033), 8, 35))
							this.title = Position3D.ReadText(reader, 752, 756);
						else if (MeshBuilder.StringEquals(key, StringDecoder.Decode(1825513629), 101, 78))
							this.description = Position3D.ReadText(reader, 42, 46);
						else if (MeshBuilder.StringEquals(key, StringDecoder.ResolveString2(2082973832), 574, 533))
							this.comment = Position3D.ReadText(reader, 837, 833);
						else if (MeshBuilder.StringEquals(key, StringDecoder.DecodeString(1266591244), 78, 101)) {
							// A settings record is a count followed by that many name/value pairs.
							int count = SmoothingFilter.ReadInt(reader, 462, 428);
							for (int i = 0;
								i < count;
								i++)
								settings.Add(Position3D.ReadText(reader, 210, 214), reader.ReadString());
						}
						else if (MeshBuilder.StringEquals(key, StringDecoder.DecryptString(65597416), 985, 1010))
							unit = (GraphicsUnit)reader.ReadInt32();
					}
					// When this one marker key appears, the next key is set to a fixed string
					// instead of being read, so the stream is not advanced past the marker.
					if (key == StringDecoder.DecodeString4(877433871))
						key = StringDecoder.DecodeString3(1419167368);
					else
						key = reader.ReadString();
				}
				reader.Close();
				stream.Close();
			}
		}
		/// <summary>
		/// Unlike OpenFile, this sets isNew to true, so a later SaveFile or WriteData does not
		/// reload again.
		/// </summary>
		public void LoadFile(string path) {
			this.filePath = path;
			if (ScriptEditorWindow.FileExists(path, 164, 139)) {
				isNew = true;
				FileStream stream = new FileStream(path, FileMode.Open);
				BinaryReader reader = new BinaryReader(stream);
				ReadData(reader);
				ReaderCloser.Close(reader, 938, 951);
				stream.Close();
			}
		}
		/// <summary>
		/// A key that matches no branch has no value read, so the next string is taken as a key.
		/// Settings and groups are appended and never cleared, so reading into a filled document
		/// adds to what it already holds.
		/// </summary>
		public void ReadData(BinaryReader reader) {
			string key = Position3D.ReadText(reader, 965, 961);
			while (key != StringDecoder.DecodeString5(1122166691)) {
				if (key != null) {
					if (key == StringDecoder.DecryptString(65597284))
						this.title = Position3D.ReadText(reader, 870, 866);
					else if (key == StringDecoder.ResolveString2(2082973940))
						this.description = Position3D.ReadText(reader, 90, 94);
					else if (key == StringDecoder.ResolveString(1296867032))
						this.comment = Position3D.ReadText(reader, 385, 389);
					else if (key == StringDecoder.DecodeString(1266591244)) {
						for (int count = SmoothingFilter.ReadInt(reader, 375, 277), i = 0;
							i < count;
							i++)
							settings.Add(Position3D.ReadText(reader, 646, 642), Position3D.ReadText(reader, 171, 175));
					}
					else if (key == StringDecoder.Decode(1825513479))
						unit = (GraphicsUnit)SmoothingFilter.ReadInt(reader, 114, 16);
					else if (key == StringDecoder.DecryptString(65597417)) {
						// Each group record becomes a fresh group bound to the document's mesh and
						// reads its own contents from the stream.
						ElementGroup group = new ElementGroup(mesh, StringDecoder.DecryptString(65597238));
						group.ReadFrom(reader, null);
						items.Add(group);
					}
					else if (key == StringDecoder.ResolveString2(2082973833))
						origin = StreamWriterHelper.ReadPoint(reader);
				}
				key = reader.ReadString();
			}
		}
		/// <summary>
		/// After OpenFile, the full file is reloaded first, and the title is saved and restored
		/// around the reload so that an edited title survives it. The target file is deleted if it
		/// exists and then recreated.
		/// </summary>
		public void SaveFile(string path) {
			if (hasChanges) {
				if (!isNew) {
					string keptTitle = title;
					LoadFile(filePath);
					title = keptTitle;
				}
				if (ScriptEditorWindow.FileExists(path, 861, 882))
					FileOps.Delete(path, 261, 295);
				FileStream stream = new FileStream(path, FileMode.Create);
				BinaryWriter writer = new BinaryWriter(stream);
				WriteData(writer);
				writer.Close();
				stream.Close();
			}
		}
		/// <summary>
		/// The record order here is the one ReadData accepts. The unit is written under the same
		/// key that OpenFile checks for it.
		/// </summary>
		public void WriteData(BinaryWriter writer) {
			if (!isNew)
				LoadFile(filePath);
			StreamWriterHelper.WriteString(writer, StringDecoder.DecodeString(1266591243), this.title);
			StreamWriterHelper.WriteString(writer, StringDecoder.DecodeString5(1122166700), description);
			StreamWriterHelper.WriteString(writer, StringDecoder.DecryptString(65597430), comment);
			StreamWriterHelper.WriteInt(writer, StringDecoder.DecodeString4(877433870), settings.Count);
			// Pairs carry no key of their own; the count written just above tells the reader how
			// many to read.
			foreach (NamedValue entry in settings) {
				PageSettings2.WriteString(writer, entry.Name, 1022, 946);
				PageSettings2.WriteString(writer, entry.Value, 356, 296);
			}
			StreamWriterHelper.WriteInt(writer, StringDecoder.DecryptString(65597416), (int)unit);
			StreamWriterHelper.WritePoint(writer, StringDecoder.DecodeString4(877433869), origin);
			// A marker key before each group lets ReadData tell where a new group begins.
			foreach (ElementGroup group in items) {
				PageSettings2.WriteString(writer, StringDecoder.DecodeString(1266591242), 86, 26);
				group.WriteTo(writer);
			}
			// The closing string is written directly, without a value after it, and it stops the
			// reading loops.
			writer.Write(StringDecoder.DecodeString3(1419167368));
		}
		[SecuritySafeCritical]
		static Document3() {
			Bootstrap.Initialize();
		}
		/// <summary>
		/// The branch depends only on key1 XOR key2. For example, key1 = 3 and key2 = 89 give 90,
		/// which returns FileName. A result of 91 returns Filter, and any other value returns
		/// InitialDirectory.
		/// </summary>
		internal static string GetDialogString(FileDialog dialog, int key1, int key2) {
			switch (key2 ^ key1) {
				case 90:
					return dialog.FileName;
				case 91:
					return dialog.Filter;
				default:
					return dialog.InitialDirectory;
			}
		}
		/// <summary>
		/// The key arguments are ignored here and in the helpers below that also take them.
		/// </summary>
		internal static int GetTimeSpanHours(ref TimeSpan time, int key1, int key2) {
			return time.Hours;
		}
		internal static void ScaleMatrix(ref Matrix matrix, double scaleX, double scaleY, int key1, int key2) {
			matrix.Scale(scaleX, scaleY);
		}
		internal static void SetRangeMaximum(RangeBase range, double value, int key1, int key2) {
			range.Maximum = value;
		}
	}
	public class NamedValue : INotifyPropertyChanged {
		private string name;
		private string value;
		public string Name {
			get {
				return name;
			}
		}
		public string Value {
			get {
				return value;
			}
			set {
				// The new value is stored and the change is announced only when MatchesName
				// returns true for the old and new values; otherwise the setter returns without
				// doing anything.
				if (!Drill2.MatchesName(this.value, value, 409, 446))
					return;
				this.value = value;
				OnPropertyChanged(StringDecoder.ResolveString3(1195819662));
			}
		}
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propertyName) {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		public NamedValue() {
		}
		/// <summary>
		/// The name goes through Converter.Normalize, but the value is stored as given. The
		/// parameterless constructor leaves both null.
		/// </summary>
		public NamedValue(string name, string value) {
			this.name = Converter.Normalize(name);
			this.value = value;
		}
		[SecuritySafeCritical]
		static NamedValue() {
			Bootstrap.Initialize();
		}
		internal static Stream GetEmbeddedResource(Assembly assembly, string resourceName, int key1, int key2) {
			return assembly.GetManifestResourceStream(resourceName);
		}
		internal static void SetWhitespaceHandling(XmlTextReader reader, WhitespaceHandling handling, int key1, int key2) {
			reader.WhitespaceHandling = handling;
		}

		internal static void InvalidateElement(System.Windows.UIElement element, int key1, int key2)
		{
			element.InvalidateVisual();
		}

		public string GetValue()
		{
			return this.Value;
		}
	}
}
