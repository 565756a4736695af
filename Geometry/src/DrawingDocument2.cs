/*
 * Holds a drawing's metadata (title, description, comment, key/value entries, unit, origin) and
 * its list of shape layers, and reads and writes them as a binary stream of string tags, each
 * followed by its data. Reading loops over the tags and sends each one to a field until a
 * terminator tag appears. Writing emits the same fields in a fixed order, then each layer and a
 * closing tag. Open stores only title, description, comment, entries and unit, and clears hasFile.
 * LoadFromFile clears the layers and reads everything, and SaveToFile and WriteContent call it
 * first whenever hasFile is false.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Media.Media3D;
    using TORVITRO;

    public class DrawingDocument2 : DocumentBase
    {
        private string title;

        private string description;

        private string comment;

        /// <summary>
        /// Named string pairs filled from the entries section; WriteContent writes their count
        /// followed by each name and value.
        /// </summary>
        private KeyValueList entries;

        /// <summary>
        /// Open and LoadFromFile store this path even when the file is missing, and ReloadFile and
        /// the save paths reload from it.
        /// </summary>
        private string fileName;

        private List<ShapeGroup2> layers;

        /// <summary>
        /// Set only from outside through IsDirty; SaveToFile returns at once while it is false.
        /// </summary>
        private bool isDirty;

        private GraphicsUnit unit;

        /// <summary>
        /// Filled from the origin section; ApplyOriginToLayers moves every item by its negated X
        /// and Y and then resets it.
        /// </summary>
        private Point3D origin;

        private ModelBase model;

        /// <summary>
        /// True after construction or LoadFromFile and false after Open finds a file; while false,
        /// SaveToFile and WriteContent reload from fileName before writing.
        /// </summary>
        private bool hasFile;

        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                this.title = value;
            }
        }

        public KeyValueList Entries
        {
            get
            {
                return entries;
            }
        }

        public List<ShapeGroup2> Layers
        {
            get
            {
                return layers;
            }
        }

        // The canvas snaps while measuring only when the document has layers to snap to.
        public List<ShapeGroup2> GetLayers()
        {
            return this.Layers;
        }

        public bool IsDirty
        {
            set
            {
                isDirty = value;
            }
        }

        public Point3D Origin
        {
            set
            {
                origin = value;
            }
        }

        public bool HasFile
        {
            get
            {
                return hasFile;
            }
        }

        /// <summary>
        /// A new document starts with fixed strings for file name, title, description and comment,
        /// with millimetres as its unit, and with hasFile true so that saving does not try to
        /// reload it.
        /// </summary>
        public DrawingDocument2(ModelBase owner)
        {
            layers = new List<ShapeGroup2>();
            this.fileName = StringDecoder.DecryptString2(687115555);
            this.title = StringDecoder.ResolveString(1017064632);
            this.description = StringDecoder.DecryptString(1890623625);
            this.comment = StringDecoder.DecodeString2(1906432652);
            unit = GraphicsUnit.Millimeter;
            entries = new KeyValueList();
            model = owner;
            hasFile = true;
        }

        public void ApplyOriginToLayers()
        {
            // Z is forced to 0, so only X and Y shift; if ExtractX and GetY yield 10 and 5, every
            // item moves by (-10, -5, 0).
            Point3D offset = new Point3D(-CurvePath.ExtractX(ref origin, 757, 656), -ImageLibrary.GetY(ref origin, 911, 984), 0.0);

            foreach (ShapeGroup2 layer in layers)
            {
                foreach (DrawingItem item in layer)
                {
                    item.Translate3(offset, true);
                }
            }

            // Resetting origin makes a second call shift by zero instead of applying the offset
            // again, and WriteContent then writes the zero origin.
            origin = default(Point3D);
        }

        public void ReloadFile()
        {
            this.LoadFromFile(this.fileName);
        }

        public void Open(string path)
        {
            this.fileName = path;
            // For a missing path, no field changes except fileName.
            if (FileChecker.Exists(path, 860, 894))
            {
                // Open does not handle layer or origin sections, so hasFile is cleared to force a
                // full LoadFromFile before the document is written.
                hasFile = false;
                FileStream stream = new FileStream(path, FileMode.Open);
                BinaryReader reader = new BinaryReader(stream);
                string section = LineRenderer.ReadText(reader, 814, 826);
                // Each pass handles the current tag and then fetches the next; the loop ends only
                // when the terminator tag is read.
                while (section != StringDecoder.DecodeString4(1467998965))
                {
                    if (section != null)
                    {
                        if (ArcSegment.StringsEqual(section, StringDecoder.Decrypt(957506048), 100, 22))
                        {
                            this.title = LineRenderer.ReadText(reader, 453, 465);
                        }
                        else if (ArcSegment.StringsEqual(section, StringDecoder.DecryptString(1890623555), 724, 678))
                        {
                            this.description = LineRenderer.ReadText(reader, 622, 634);
                        }
                        else if (ArcSegment.StringsEqual(section, StringDecoder.DecodeString(540081996), 997, 919))
                        {
                            this.comment = LineRenderer.ReadText(reader, 213, 193);
                        }
                        else if (ArcSegment.StringsEqual(section, StringDecoder.DecryptString2(687115775), 932, 982))
                        {
                            // A count of zero or less reads no pairs; here each value is read with
                            // ReadString directly, not through ReadText as in ReadContent.
                            int count = Polyline3D.ReadInteger(reader, 371, 359);
                            for (int i = 0; i < count; i++)
                            {
                                entries.SetValue(LineRenderer.ReadText(reader, 758, 738), reader.ReadString());
                            }
                        }
                        else if (ArcSegment.StringsEqual(section, StringDecoder.DecodeString5(1434660527), 596, 550))
                        {
                            // Any integer is cast to the enum unchecked, so undefined unit values
                            // are kept as read.
                            unit = (GraphicsUnit)reader.ReadInt32();
                        }
                    }

                    // For this one tag the next tag is set to a fixed string instead of being read
                    // from the stream.
                    if (section == StringDecoder.ResolveString(1017064461))
                    {
                        section = StringDecoder.DecodeString2(1906432562);
                    }
                    else
                    {
                        section = reader.ReadString();
                    }
                }

                reader.Close();
                stream.Close();
            }
        }

        public void LoadFromFile(string path)
        {
            this.fileName = path;
            if (FileChecker.Exists(path, 690, 656))
            {
                hasFile = true;
                // Layers are cleared first because each layer section appends a new layer.
                layers.Clear();
                FileStream stream = new FileStream(path, FileMode.Open);
                BinaryReader reader = new BinaryReader(stream);
                this.ReadContent(reader);
                SurfacePlot2.CloseReader(reader, 292, 276);
                stream.Close();
            }
        }

        public void ReadContent(BinaryReader reader)
        {
            // This is the same tag loop as Open, but tags are compared with == and layer and
            // origin sections are handled too; entries are added to the existing list without
            // clearing it.
            string section = LineRenderer.ReadText(reader, 991, 971);
            while (section != StringDecoder.DecodeString6(224054037))
            {
                if (section != null)
                {
                    if (section == StringDecoder.DecodeString5(1434660412))
                    {
                        this.title = LineRenderer.ReadText(reader, 642, 662);
                    }
                    else if (section == StringDecoder.DecodeString(540081952))
                    {
                        this.description = LineRenderer.ReadText(reader, 412, 392);
                    }
                    else if (section == StringDecoder.Decrypt(957506051))
                    {
                        this.comment = LineRenderer.ReadText(reader, 289, 309);
                    }
                    else if (section == StringDecoder.DecryptString2(687115775))
                    {
                        int count = Polyline3D.ReadInteger(reader, 67, 87);
                        for (int i = 0; i < count; i++)
                        {
                            entries.SetValue(LineRenderer.ReadText(reader, 622, 634), LineRenderer.ReadText(reader, 209, 197));
                        }
                    }
                    else if (section == StringDecoder.DecryptString(1890623707))
                    {
                        // The unit integer goes through Polyline3D.ReadInteger here, unlike the
                        // direct ReadInt32 in Open.
                        unit = (GraphicsUnit)Polyline3D.ReadInteger(reader, 349, 329);
                    }
                    else if (section == StringDecoder.DecodeString5(1434660520))
                    {
                        // Each layer section adds a new layer; layers already in the list stay, so
                        // reading twice without clearing the list duplicates them.
                        ShapeGroup2 layer = new ShapeGroup2(model, StringDecoder.DecodeString5(1434660460));
                        layer.ReadFrom(reader, null);
                        layers.Add(layer);
                    }
                    else if (section == StringDecoder.DecodeString(540081997))
                    {
                        origin = BinaryHelper.ReadPoint3D(reader);
                    }
                }

                section = reader.ReadString();
            }
        }

        public void SaveToFile(string path)
        {
            // If IsDirty was never set true, the target file is left as it is, even if it does not
            // exist.
            if (!isDirty)
            {
                return;
            }

            if (!hasFile)
            {
                // Reloading here brings in layers and origin that Open skipped, and it also
                // replaces title, description, comment and unit with the values stored in the
                // file.
                this.LoadFromFile(this.fileName);
            }

            if (FileChecker.Exists(path, 242, 208))
            {
                // An existing target is passed to Logger.PrepareOverwrite before FileMode.Create
                // truncates it.
                Logger.PrepareOverwrite(path, 420, 454);
            }

            FileStream fileStream = new FileStream(path, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(fileStream);
            this.WriteContent(writer);
            writer.Close();
            fileStream.Close();
        }

        public void WriteContent(BinaryWriter writer)
        {
            // This repeats the check in SaveToFile, so callers that write to their own stream also
            // get the layers loaded first.
            if (!hasFile)
            {
                this.LoadFromFile(this.fileName);
            }

            // Fields go out in a fixed order: title, description, comment, entry count with
            // name/value pairs, unit, origin, then one labelled record per layer. ReadContent
            // accepts them in any order because it works by tag.
            BinaryHelper.WriteString(writer, StringDecoder.DecryptString2(687115585), this.title);
            BinaryHelper.WriteString(writer, StringDecoder.DecodeString6(224054036), this.description);
            BinaryHelper.WriteString(writer, StringDecoder.DecodeString5(1434660521), this.comment);
            BinaryHelper.WriteInt32(writer, StringDecoder.ResolveString(1017064460), entries.Count);
            foreach (NamedValue item in entries)
            {
                RouteGenerator.WriteLabel(writer, item.Name, 959, 947);
                RouteGenerator.WriteLabel(writer, item.Value, 158, 146);
            }

            BinaryHelper.WriteInt32(writer, StringDecoder.DecodeString5(1434660527), (int)unit);
            BinaryHelper.WritePoint3D(writer, StringDecoder.ResolveString(1017064463), origin);
            foreach (ShapeGroup2 item2 in layers)
            {
                // A label precedes each layer, and then GetTitle is handed the writer for that
                // layer.
                RouteGenerator.WriteLabel(writer, StringDecoder.DecryptString2(687115774), 478, 466);
                item2.GetTitle(writer);
            }

            // The closing tag is written with the writer's own Write and ends the stream that the
            // reading loops run over.
            writer.Write(StringDecoder.DecodeString2(1906432562));
        }

        internal static bool HideContent(AvalonDock.ManagedContent content, int key1, int key2)
        {
            // Returns whatever Hide reports for the given content.
            return content.Hide();
        }

        internal static object InstantiateScript(TORVITRO.Script.Script script, string name, int key1, int key2)
        {
            // Returns the object Instanciate produces for the given name.
            return script.Instanciate(name);
        }
    }
}
