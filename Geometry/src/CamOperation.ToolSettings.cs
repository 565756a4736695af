/*
 * Holds one tool's settings: a tool type, a name, a shape label, a count, three doubles, an on/off
 * flag, a target manager and a picture path. It moves those settings between copies, XML
 * attributes, a tagged binary stream, a sectioned text store and an index-based parameter
 * interface. Each format handles the base fields first and then calls a protected virtual hook, so
 * a subclass can append its own values. The geometry and drawing methods return null, empty or
 * zero here and are meant to be overridden. The public property names do not match the fields or
 * keys behind them, so follow the mapping in the code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SlimDX;
using SlimDX.Direct3D9;
using System.IO;
using System.Xml;
using TORVITRO;
using TORVITRO.Motion;
using Window=System.Windows.Window;
using Point=System.Drawing.Point;

namespace Geometry
{
    public partial class CamOperation : ItemNode {

        /// <summary>
        /// Set to Mill by the constructor. ReadXml, Load and LoadFromText never assign it, so
        /// loading keeps whatever value the object already had.
        /// </summary>
        protected TORVITRO.Cam.ToolType Tool;
        protected string Name;
        protected string Label;
        protected int Count;
        protected double Depth;
        protected double Stepover;
        protected double Feed;
        protected bool Enabled;
        /// <summary>
        /// Assigned only by BuildToolpaths and by copying. None of the formats persist it.
        /// </summary>
        protected GeometryManager Target;

        /// <summary>
        /// Stays null unless LoadFromText finds the matching picture file, or a copy brings a value
        /// over.
        /// </summary>
        protected string OutputPath;

        public TORVITRO.Cam.ToolType Tolerance {
            get { return Tool; }
        }
        /// <summary>
        /// The mapping from property to field goes by position, not name: Offset is Name, Width is
        /// Count, Overlap is Depth, Clearance is Stepover (read-only), Diameter is Feed and
        /// Thickness is Enabled (read-only).
        /// </summary>
        public string Offset
        {
            get { return Name; }
            set { Name = value; }
        }

        public int Width
        {
            get { return Count; }
            set { Count = value; }
        }

        public double Overlap {
            get { return Depth; }
            set { Depth = value; }
        }

        public double Clearance
        {
            get { return Stepover; }
        }
        public double Diameter
        {
            get { return Feed; }
            set { Feed = value; }
        }

        public bool Thickness
        {
            get { return Enabled; }
        }
        /// <summary>
        /// Recomputed on every read, so each access checks the file system again.
        /// </summary>
        public string Height {
            get { return GetImagePath(); }
        }

        public virtual double Radius {
            get { return 0; }
        }

        /// <summary>
        /// Count, Depth, Stepover and Feed keep their default of 0, and Target stays null.
        /// </summary>
        public CamOperation()
        {
            Enabled = true;
            Label = "square";
            Name = "1/8 inch (3.175)";

            OutputPath = null;
            Tool = TORVITRO.Cam.ToolType.Mill;
        }

        /// <summary>
        /// Clone supplies a blank instance of the runtime type, and the base fields are then copied
        /// onto it. Target is copied as a shared reference. Fields added by a subclass are carried
        /// only if its Clone override sets them.
        /// </summary>
        public CamOperation get_Feed() {
            CamOperation p = Clone();
            p.Tool = Tool;
            p.Name = Name;
            p.Label = Label;
            p.Count = Count;
            p.Depth = Depth;
            p.Stepover = Stepover;
            p.Feed = Feed;
            p.Target = Target;
            p.Enabled = Enabled;
            p.OutputPath = OutputPath;
            return p;
        }
        protected virtual CamOperation Clone() { return new CamOperation(); }
        /// <summary>
        /// Copies the same fields as get_Feed except Name, so the receiver keeps its own Name.
        /// </summary>
        public virtual void AssignFrom(CamOperation source) {
            Tool = source.Tool;
            Label = source.Label;
            Count = source.Count;
            Depth = source.Depth;
            Stepover = source.Stepover;
            Feed = source.Feed;
            Target = source.Target;
            Enabled = source.Enabled;
            OutputPath = source.OutputPath;
        }

        /// <summary>
        /// The base returns null, so callers through this type must be ready for null.
        /// </summary>
        public virtual float[] IntersectRay(Vector3 origin, Vector3 direction, Vector3 point) {
            return null;
        }
        
        public virtual float[] IntersectTool(Vector3 origin, Vector3 direction, MeshFace face)
        {
            return null;
        }

        public virtual Rect GetBounds() {
            return Rect.Empty;
        }

        public virtual void BuildProfile(double resolution = 10) { }

        /// <summary>
        /// Returns false at the first field that differs, then lets a subclass compare its extras.
        /// Target and OutputPath are ignored. Doubles must match exactly, so 0.1+0.2 and 0.3 count
        /// as different. A null other throws NullReferenceException.
        /// </summary>
        public bool IsSameAs(CamOperation other) {
            if (Tool != other.Tool) return false;
            if (Name != other.Name) return false;
            if (Label != other.Label) return false;
            if (Count != other.Count) return false;
            if (Depth != other.Depth) return false;
            if (Stepover != other.Stepover) return false;
            if (Feed != other.Feed) return false;
            if (Enabled != other.Enabled) return false;
            return IsEquivalent(other);
        }
        protected virtual bool IsEquivalent(CamOperation other) {
            return true;
        }

        /// <summary>
        /// Reads "Spindle_Speed", or "IsLeft" when that is absent, into the spindle flag. WriteXml
        /// writes "Type", which is never read back here. Missing or unparsable attributes fall back
        /// to 0, 0.0 or false.
        /// </summary>
        public virtual void ReadXml(XmlTextReader reader) {
            // GetAttribute returns null for a missing attribute, so Name and Label can become null
            // here.
            Name = reader.GetAttribute("Name");
            Count = ValueConverter2.ToInt(reader.GetAttribute("Number"), 0);
            Label = reader.GetAttribute("Shape");
            Depth = ValueConverter2.ToDouble(reader.GetAttribute("Diameter"), 0.0);
            Stepover = ValueConverter2.ToDouble(reader.GetAttribute("Flute"), 0.0);
            Feed = ValueConverter2.ToDouble(reader.GetAttribute("Length"), 0.0);
            // The ?? operator falls back to IsLeft only when Spindle_Speed is entirely absent, not
            // when its value is unparsable.
            Enabled = ValueConverter2.ToBool(reader.GetAttribute("Spindle_Speed") ?? reader.GetAttribute("IsLeft"), false);
        }

        public virtual void WriteXml(System.Xml.XmlTextWriter writer) {

            // Writes the enum as its integer value.
            writer.WriteAttributeString("Type", ((int)Tool).ToString());
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("Number", Count.ToString());
            writer.WriteAttributeString("Shape", Label);
            writer.WriteAttributeString("Diameter", Depth.ToString());
            writer.WriteAttributeString("Flute", Stepover.ToString());
            writer.WriteAttributeString("Length", Feed.ToString());
            writer.WriteAttributeString("Spindle_Speed", Enabled.ToString());
        }

        /// <summary>
        /// Reads key/value pairs until the "/Tool" key arrives, and a missing key leaves its field
        /// unchanged. Each value must be read with the type that Save wrote for it. An unknown key
        /// goes to ReadBinaryField, which must consume exactly its value, or the next ReadString
        /// reads data as a key. The base hook consumes nothing. A stream that ends before "/Tool"
        /// throws EndOfStreamException.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            string key = reader.ReadString();
            while (key != "/Tool")
            {
                switch (key)
                {
                    case "Name":
                        Name = reader.ReadString();
                        break;
                    case "Number":
                        Count = reader.ReadInt32();
                        break;
                    case "Shape":
                        Label = reader.ReadString();
                        break;
                    case "Diameter":
                        Depth = reader.ReadDouble();
                        break;
                    case "Flute":
                        Stepover = reader.ReadDouble();
                        break;
                    case "Length":
                        Feed = reader.ReadDouble();
                        break;
                    case "Spindle_Speed":
                        Enabled = reader.ReadBoolean();
                        break;
                    default:
                        this.ReadBinaryField(reader, key);
                        break;
                }
                key = reader.ReadString();
            }
        }

        /// <summary>
        /// BinaryWriter.Write(string) rejects null, so Name and Label must be non-null here.
        /// </summary>
        public void Save(BinaryWriter writer) {
            writer.Write("Name");
            writer.Write(Name);
            writer.Write("Number");
            writer.Write(Count);
            writer.Write("Shape");
            writer.Write(Label);
            
            writer.Write("Diameter");
            writer.Write(Depth);
            
            writer.Write("Flute");
            writer.Write(Stepover);
            
            writer.Write("Length");
            writer.Write(Feed);
            
            writer.Write("Spindle_Speed");
            writer.Write(Enabled);
            // Subclass data goes before the terminator, so Load meets it before "/Tool" and routes
            // it to ReadBinaryField.
            this.WriteBinary(writer);
            writer.Write("/Tool");
        }

        protected virtual void ReadBinaryField(BinaryReader reader,string key)
        {
            
        }
        protected virtual void WriteBinary(BinaryWriter writer)
        {
            
        }

        public void LoadFromText(string path) {
            ControlFocusHelper a = new ControlFocusHelper(path);

            // Selects the "Type" section before any value is read.
            a.Section("Type");
            Name = a.GetString("Name");
            Count = a.GetInt("Number", 0);
            // The defaults here differ from ReadXml: a missing Shape becomes "square" and a
            // missing Spindle_Speed becomes true.
            Label = a.GetString("Shape", "square");
            Depth = a.GetDouble("Diameter", 0.0);
            Stepover = a.GetDouble("Flute", 0.0);
            Feed = a.GetDouble("Length", 0.0);
            Enabled = a.GetBool("Spindle_Speed", true);

            this.ReadProperties(a);

            // Builds the name from PathHelper.ChangeSuffix(path, "Image") with "Image" appended.
            // OutputPath changes only if that file exists, and otherwise keeps its earlier value.
            string image = string.Concat(PathHelper.ChangeSuffix(path, "Image"), "Image");
            if (File.Exists(image))
            {
                OutputPath = image;
            }
        }

        protected virtual void ReadProperties(ControlFocusHelper reader)
        {

        }

        /// <summary>
        /// The store is opened on the path, filled by WriteTo, and only then written out by Save.
        /// </summary>
        public void SaveToFile(string path)
        {
            ControlFocusHelper a = new ControlFocusHelper(path);
            WriteTo(a);
            a.Save();
        }
        public void WriteTo(ControlFocusHelper writer)
        {
            writer.Section("Type");
            writer.Set("Name",Name);
            writer.Set("Number",Count);
            writer.Set("Shape",Label);
            writer.Set("Diameter",Depth);
            writer.Set("Flute",Stepover);
            writer.Set("Length",Feed);
            // bool.ToString gives "True" or "False", which are lowercased to "true" or "false".
            writer.Set("Spindle_Speed",Enabled.ToString().Replace("True", "true").Replace("False", "false"));
            // Written after the base values and before the subclass properties.
            writer.Set("EndTool",Name);
            this.WriteProperties(writer);
        }

        protected virtual void WriteProperties(ControlFocusHelper writer)
        {
            
        }

        /// <summary>
        /// Gives OutputPath, such as the picture found by LoadFromText, or the default icon when
        /// OutputPath is null; a picture named after the tool replaces either. OutputPath itself
        /// is left unchanged.
        /// </summary>
        private string GetImagePath()
        {
            string image = OutputPath ?? "Icons\\ToolType.png";
            if (Name != null) {
                string file = Name;
                // Every invalid file-name character and then every space becomes '_'. For example,
                // the default "1/8 inch (3.175)" becomes "1_8_inch_(3.175)", looked up as
                // Bits\1_8_inch_(3.175).png.
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    file = file.Replace(c, '_');
                }
                file = file.Replace(' ', '_');

                // The parts are joined by plain concatenation, with no separator added after the
                // base directory.
                file = AppPaths.GetBaseDirectory() + "Bits\\" + file + ".png";

                if (File.Exists(file)) { image = file; }
            }
            return image;
        }

        /// <summary>
        /// The base only records the manager in Target, where copies and AssignFrom carry it along.
        /// </summary>
        public virtual void BuildToolpaths(GeometryManager manager) {
            Target = manager;
        }

        public virtual void Draw(Point3D position) { }
        
        public virtual int[] GetIndices() {
            return new int[0];
        }

        public virtual int[] GetCodes() { return new int[0]; }

        /// <summary>
        /// Indices 0 to 5 set base fields, and any other index goes to SetExtraParameter, which
        /// returns false in the base. Numeric values pass through Math.Abs, so -3 is stored as 3. A
        /// failed conversion gives 0, and int.MinValue makes Math.Abs throw OverflowException.
        /// Indices 0 and 4 cast directly: a non-string or non-bool throws InvalidCastException, and
        /// null at index 4 throws NullReferenceException.
        /// </summary>
        public virtual bool SetParameter(int index, object value) {
            switch (index) {
                case 0:Label = (string)value;return true;
                case 1:Count = Math.Abs(ValueConverter2.ToInt(value, 0));return true;
                case 2:Depth = Math.Abs(ValueConverter2.ToDouble(value, 0.0));return true;
                case 3:Stepover = Math.Abs(ValueConverter2.ToDouble(value, 0.0));return true;
                case 4:Enabled = (bool)value;return true;
                case 5:Feed = Math.Abs(ValueConverter2.ToDouble(value, 0.0));return true;
            }
            return SetExtraParameter(index, value);
        }

        /// <summary>
        /// Uses the same index order as SetParameter.
        /// </summary>
        public virtual object GetParameter(int index) {
            switch (index) {
                case 0:return Label;
                case 1:return Count;
                case 2:return Depth;
                case 3:return Stepover;
                case 4:return Enabled;
                case 5:return Feed;
            }
            return GetExtraParameter(index);
        }
        /// <summary>
        /// The names returned are the keys used by the XML, binary and text formats.
        /// </summary>
        public virtual string GetParameterName(int index) {
            switch (index) {
                case 0:return "Shape";
                case 1:return "Number";
                case 2:return "Diameter";
                case 3:return "Flute";
                case 4:return "Spindle_Speed";
                case 5:return "Length";
            }
            return GetExtraParameterName(index);
        }

        /// <summary>
        /// Counts the parameters: six base ones plus the extras reported by get_Corner. An override
        /// returning 2 gives 8. This is exposed as IFontProvider.GetCount.
        /// </summary>
        public virtual int GetVersion() { return get_Corner()+6; }

        public virtual bool HasFill() {
            return false;
        }

        public virtual FontFamily GetFontFamily(int index) { return null; }

        protected virtual bool SetExtraParameter(int index, object value) {
            return false;
        }
        protected virtual object GetExtraParameter(int index) { return null; }
        /// <summary>
        /// For an index nobody handles, the base name is "square".
        /// </summary>
        protected virtual string GetExtraParameterName(int index) { return "square"; }
        protected virtual int get_Corner() { return 0; }

        /// <summary>
        /// These interface members forward to the virtual methods, so calls through IFontProvider
        /// reach subclass overrides.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value) { return this.SetParameter(index, value); }
        object IFontProvider.GetValue(int index) { return this.GetParameter(index); }
        string IFontProvider.GetLabel(int index) { return this.GetParameterName(index); }
        int IFontProvider.GetCount() { return this.GetVersion(); }
        bool IFontProvider.IsModified() { return this.HasFill(); }
        int[] IFontProvider.GetIndexList() { return this.GetIndices(); }
        int[] IFontProvider.FormatHelper() { return this.GetCodes(); }

        /// <summary>
        /// Ignores first and second and returns the position stored at index.
        /// </summary>
        internal static Assimp.ManagedAssimp.aiVector3D GetVertexPosition(Assimp.ManagedAssimp.Mesh mesh, int index, int first, int second)
        {
            return mesh.getPosition(index);
        }

        /// <summary>
        /// Ignores first and second and passes path and steps straight to readFile.
        /// </summary>
        internal static Assimp.ManagedAssimp.Scene ImportScene(string path, Assimp.ManagedAssimp.aiPostProcessSteps steps, int first, int second)
        {
            return Assimp.AssimpImporter.readFile(path, steps);
        }
    }
}
