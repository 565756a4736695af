/*
 * Persists camera-like view settings (zoom, two offsets, rotation and a Section2 transform) in a
 * binary layout and a line-based text layout, and groups them in a titled list. Camera.Load
 * accepts a legacy fixed-order binary layout and a newer name-tagged one, while Camera.Save always
 * writes the tagged one. CameraList.Load and Save write a title and a count, then hand the same
 * reader or writer to each Camera in turn. In text files, CameraList.LoadFromFile handles title
 * lines and section headers, and Camera.ReadField consumes the lines of a section and returns the
 * line that stopped it, so the list keeps its place in the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry {

    public class Camera {

        /// <summary>
        /// Stays null for a Camera built with the parameterless constructor until Load or ReadField
        /// assigns it; Save calls Write on it, so it must be set before saving.
        /// </summary>
        private Section2 _Transform;

        private double _Zoom;

        private double _OffsetX;

        private double _OffsetY;

        private double _Rotation;

        public Section2 Transform {
            get {
                return this._Transform;
            }
        }

        public double Zoom {
            get {
                return this._Zoom;
            }
        }

        public double OffsetX {
            get {
                return this._OffsetX;
            }
        }

        public double OffsetY {
            get {
                return this._OffsetY;
            }
        }

        public double Rotation {
            get {
                return this._Rotation;
            }
        }

        public Camera() {
        }

        /// <summary>
        /// The arguments are assigned by name, so the order of offsetX, rotation and offsetY in the
        /// call must match this parameter list.
        /// </summary>
        public Camera(Section2 transform, double zoom, double offsetX, double rotation, double offsetY) {
            this._Transform = transform;
            this._Zoom = zoom;
            this._OffsetX = offsetX;
            this._OffsetY = offsetY;
            this._Rotation = rotation;
        }

        /// <summary>
        /// Reads one camera from the reader's current position and leaves the reader just after it,
        /// so CameraList.Load can read the next camera straight away.
        /// </summary>
        public void Load(System.IO.BinaryReader binaryReader) {
            double version = PageSettings2.ReadDoubleValue(binaryReader, 739, 756);
            // A leading value below 2000 means the legacy layout, where that value is itself the
            // zoom and fixed-order fields follow; Rotation is not read on this path and keeps its
            // current value, which is 0 for a new Camera.
            if (version < 2000d) {
                this._Zoom = version;
                this._OffsetX = PageSettings2.ReadDoubleValue(binaryReader, 667, 652);
                this._OffsetY = PageSettings2.ReadDoubleValue(binaryReader, 214, 193);
                this._Transform = new Section2();
                this._Transform.Read(binaryReader);
                return;
            }
            // Tagged layout: each name is followed by its value, and the loop runs until the
            // terminator name is read.
            string childNodeName = Position3D.ReadText(binaryReader, 507, 511);
            while (childNodeName != StringDecoder.DecodeString(1266591477)) {
                // A null name matches no branch, and the loop then reads the next name.
                if (childNodeName != null) {
                    if (MeshBuilder.StringEquals(childNodeName, StringDecoder.DecodeString5(1122166613), 35, 8)) {
                        this._Zoom = PageSettings2.ReadDoubleValue(binaryReader, 59, 44);
                    }
                    else if (MeshBuilder.StringEquals(childNodeName, StringDecoder.DecodeString(1266591478), 520, 547)) {
                        this._OffsetX = binaryReader.ReadDouble();
                    }
                    else if (MeshBuilder.StringEquals(childNodeName, StringDecoder.DecodeString3(1419167338), 539, 560)) {
                        this._OffsetY = binaryReader.ReadDouble();
                    }
                    else if (MeshBuilder.StringEquals(childNodeName, StringDecoder.ResolveString2(2082973717), 162, 137)) {
                        this._Rotation = binaryReader.ReadDouble();
                    }
                    else if (MeshBuilder.StringEquals(childNodeName, StringDecoder.ResolveString3(1195819630), 701, 662)) {
                        this._Transform = new Section2();
                        this._Transform.Read(binaryReader);
                    }
                }
                // A name that matches no branch has no value read after it, so the next bytes are
                // read as the next name.
                childNodeName = binaryReader.ReadString();
            }
        }

        public void Save(System.IO.BinaryWriter binaryWriter) {
            // Writing 2000 as the leading value makes Load take the tagged branch rather than the
            // legacy one.
            ColorSchemeUpdater.WriteValue(binaryWriter, 2000d, 24, 23);
            PointSerializer.WriteNamedDouble(binaryWriter, StringDecoder.ResolveString3(1195819633), this._Zoom);
            PointSerializer.WriteNamedDouble(binaryWriter, StringDecoder.ResolveString2(2082973716), this._OffsetX);
            PointSerializer.WriteNamedDouble(binaryWriter, StringDecoder.DecodeString3(1419167338), this._OffsetY);
            PointSerializer.WriteNamedDouble(binaryWriter, StringDecoder.DecodeString(1266591476), this._Rotation);
            // Writes the name before the transform data and the terminator after it; Load stops
            // only when it reads the terminator, so this final write is required.
            PageSettings2.WriteString(binaryWriter, StringDecoder.DecodeString5(1122166614), 635, 567);
            this._Transform.Write(binaryWriter);
            binaryWriter.Write(StringDecoder.DecodeString(1266591477));
        }

        /// <summary>
        /// Reads key/value lines until end of input or a line whose upper-case form equals the
        /// section terminator, and returns that stopping line (null at end of input) for the caller
        /// to process.
        /// </summary>
        public string ReadField(System.IO.TextReader textReader) {
            string line = ItemInserter.ReadNextLine(textReader);
            // A new transform is created before any line is read, so the transform is non-null
            // even if the section holds no transform entries.
            this._Transform = new Section2();
            while (line != null && line.ToUpper() != StringDecoder.Decode(1825513591)) {
                line = TextFormatter.ReplacePlaceholder(line, StringDecoder.ResolveString(1296867022), StringDecoder.DecodeString3(1419167300), 804, 844);
                // Keeps only the trimmed text before the first marker, so anything after it on the
                // line is ignored.
                line = PririTra.Script.CadScriptInterface.TrimText(PathHelper.BeforeFirst(line, StringDecoder.DecodeString2(673209502)), 126, 59);
                string[] parts = PathHelper.SplitOn(line, StringDecoder.Decode(1825513562));
                // Only lines that split into exactly one name and one value are applied; other
                // lines are skipped.
                if (parts.Length == 2 && parts[0] != null) {
                    string childNodeName = parts[0];
                    if (MeshBuilder.StringEquals(childNodeName, StringDecoder.DecodeString2(673209497), 828, 791)) {
                        // The numeric fields pass 0 as the fallback argument to ConvertToDouble.
                        this._Zoom = ValueConverter2.ConvertToDouble(parts[1], 0d);
                    }
                    else if (MeshBuilder.StringEquals(childNodeName, StringDecoder.ResolveString3(1195819632), 251, 208)) {
                        this._OffsetX = ValueConverter2.ConvertToDouble(parts[1], 0d);
                    }
                    else if (MeshBuilder.StringEquals(childNodeName, StringDecoder.DecodeString3(1419167333), 902, 941)) {
                        this._OffsetY = ValueConverter2.ConvertToDouble(parts[1], 0d);
                    }
                    else if (MeshBuilder.StringEquals(childNodeName, StringDecoder.DecodeString5(1122166615), 11, 32)) {
                        this._Rotation = ValueConverter2.ConvertToDouble(parts[1], 0d);
                    }
                    else if (MeshBuilder.StringEquals(childNodeName, StringDecoder.DecodeString4(877434015), 207, 228)) {
                        this._Transform.SetLocked(ValueConverter2.ParseBoolean(parts[1], false));
                    }
                    else if (MeshBuilder.StringEquals(childNodeName, StringDecoder.ResolveString(1296867021), 755, 728)) {
                        // The array is sized to the number of space-separated tokens, so "5 2 1"
                        // gives three entries; each entry passes 1 as the fallback argument.
                        string[] values = ShapeState.SplitText(parts[1], new char[] { ' ' }, 240, 150);
                        this._Transform.SetValues(new double[values.Length]);
                        for (int i = 0; i < values.Length; i++) {
                            this._Transform.Values()[i] = ValueConverter2.ConvertToDouble(values[i], 1d);
                        }
                    }
                }
                line = ItemInserter.ReadNextLine(textReader);
            }
            return line;
        }

        internal static System.Drawing.RectangleF GetRegionBounds(System.Drawing.Region region, System.Drawing.Graphics graphics, int key1, int key2) {
            return region.GetBounds(graphics);
        }

        internal static int GetPortStat(System.IO.Ports.SerialPort port, int key1, int key2) {
            // Returns the bytes waiting to be read when key1 XOR key2 equals 102, and the read
            // timeout otherwise.
            return (key1 ^ key2) == 102 ? port.BytesToRead : port.ReadTimeout;
        }

        internal static int GetCount(System.Collections.CollectionBase collection, int key1, int key2) {
            return collection.Count;
        }

        /// <summary>
        /// Blocks the calling thread for the given time.
        /// </summary>
        internal static void Pause(int milliseconds, int key1, int key2) {
            System.Threading.Thread.Sleep(milliseconds);
        }

        internal static void SetVisible(System.Windows.Forms.Control control, bool visible, int key1, int key2) {
            control.Visible = visible;
        }

        internal static object ParseEnum(System.Type enumType, string value, int key1, int key2) {
            return System.Enum.Parse(enumType, value);
        }

        internal static System.Windows.Media.Media3D.Point3D Subtract(System.Windows.Media.Media3D.Point3D point, System.Windows.Media.Media3D.Vector3D vector, int key1, int key2) {
            return point - vector;
        }

        internal static System.Windows.Media.SolidColorBrush PickStatusBrush(int key1, int key2) {
            // With keys 24 and 54 the XOR is 46, so the result is LightGray; any other XOR gives
            // Green.
            return (key1 ^ key2) == 46 ? System.Windows.Media.Brushes.LightGray : System.Windows.Media.Brushes.Green;
        }

        internal static System.Windows.Media.SolidColorBrush PickAlertBrush(int key1, int key2) {
            // Transparent only when key1 XOR key2 equals 121, Red otherwise.
            return (key1 ^ key2) == 121 ? System.Windows.Media.Brushes.Transparent : System.Windows.Media.Brushes.Red;
        }

        // The hatch page reads the entry as dash pattern, line width, distance, angle and spacing.
        public Section2 GetDash() {
            return this._Transform;
        }

        public double GetWidth() {
            return this._Zoom;
        }

        public double GetDistance() {
            return this._OffsetX;
        }

        public double GetAngle() {
            return this._Rotation;
        }

        public double GetSpacing() {
            return this._OffsetY;
        }
    }

    public class CameraList : List<Camera> {

        private string _Title;

        /// <summary>
        /// Write-only; nothing in this class reads it after the constructor sets it to false.
        /// </summary>
        private bool _IsDirty;

        public string Title {
            get {
                return this._Title;
            }
            set {
                this._Title = value;
            }
        }

        public bool IsDirty {
            set {
                this._IsDirty = value;
            }
        }

        public CameraList() {
            this._IsDirty = false;
        }

        /// <summary>
        /// Appends to any cameras already in the list rather than replacing them; the title and
        /// count must come first, in the order Save writes them.
        /// </summary>
        public void Load(System.IO.BinaryReader binaryReader) {
            this._Title = Position3D.ReadText(binaryReader, 739, 743);
            // A count of zero or less runs no iterations and adds no cameras.
            int count = SmoothingFilter.ReadInt(binaryReader, 667, 761);
            for (int i = 0; i < count; i++) {
                Camera camera = new Camera();
                camera.Load(binaryReader);
                Add(camera);
            }
        }

        /// <summary>
        /// Writes Count before the cameras so Load knows how many Camera.Load calls to make.
        /// </summary>
        public void Save(System.IO.BinaryWriter binaryWriter) {
            PageSettings2.WriteString(binaryWriter, this._Title, 214, 154);
            ItemListView.WriteValue(binaryWriter, Count, 507, 394);
            foreach (Camera camera in this) {
                camera.Save(binaryWriter);
            }
        }

        /// <summary>
        /// Adds every camera section found in the text file, and sets the title from a title line.
        /// </summary>
        public void LoadFromFile(string fileName) {
            System.IO.TextReader textReader = null;
            try {
                try {
                    textReader = new StreamReader(fileName);
                    string line = ItemInserter.ReadNextLine(textReader);
                    while (line != null) {
                        line = TextFormatter.ReplacePlaceholder(line, StringDecoder.DecodeString3(1419167340), StringDecoder.ResolveString(1296867048), 35, 75);
                        line = PririTra.Script.CadScriptInterface.TrimText(PathHelper.BeforeFirst(line, StringDecoder.DecodeString(1266591475)), 520, 589);
                        string[] parts = ShapeState.SplitText(line, new char[] { '=' }, 539, 637);
                        // Name=value lines are consumed here; only the title name changes state,
                        // and any other name is ignored.
                        if (parts.Length == 2) {
                            parts[0] = PririTra.Script.CadScriptInterface.TrimText(parts[0], 162, 231);
                            parts[1] = PririTra.Script.CadScriptInterface.TrimText(parts[1], 701, 760);
                            if (parts[0] != null && MeshBuilder.StringEquals(parts[0], StringDecoder.DecodeString5(1122166633), 59, 16)) {
                                this._Title = parts[1];
                            }
                            line = ItemInserter.ReadNextLine(textReader);
                        }
                        else if (MeshBuilder.StringEquals(TORVITRO.Motion.MotionScript.ToUpperCase(line, 24, 41), StringDecoder.DecodeString3(1419167332), 635, 592)) {
                            Camera camera = new Camera();
                            line = camera.ReadField(textReader);
                            Add(camera);
                        }
                        else {
                            line = ItemInserter.ReadNextLine(textReader);
                        }
                    }
                }
                catch (Exception ex) {
                    Logger.WriteLog(new object[] {
                        string.Concat(new string[] {
                            StringDecoder.DecodeString5(1122166608),
                            this._Title,
                            StringDecoder.ResolveString2(2082973707),
                            TextEditor2.GetMessage(ex, 804, 835),
                            StringDecoder.ResolveString2(2082973746),
                            fileName,
                            StringDecoder.DecodeString(1266591474)
                        })
                    });
                }
            }
            finally {
                // Closes the reader whether reading succeeds or fails.
                if (textReader != null) {
                    textReader.Close();
                }
            }
        }

        /// <summary>
        /// The matrix is passed by ref because Matrix3D is a struct; without ref, RotateAt would
        /// change only a local copy.
        /// </summary>
        internal static void ApplyRotation(ref System.Windows.Media.Media3D.Matrix3D matrix, System.Windows.Media.Media3D.Quaternion rotation, System.Windows.Media.Media3D.Point3D center, int key1, int key2) {
            matrix.RotateAt(rotation, center);
        }

        internal static System.Windows.Controls.UIElementCollection GetChildren(System.Windows.Controls.Panel panel, int key1, int key2) {
            return panel.Children;
        }

        internal static System.Windows.Visibility GetVisibility(System.Windows.UIElement element, int key1, int key2) {
            return element.Visibility;
        }
    }
}
