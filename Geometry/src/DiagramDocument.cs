/*
 * Holds a diagram's descriptive text, metadata, drawing unit, origin and layers, and reads and
 * writes them as a tagged binary stream. ReadDocument loads only the header fields and clears
 * isEditable, while LoadFile, through ReadContent, loads the header plus layers and sets it.
 * SaveFile and WriteContent check that flag, so a header-only document is first reloaded in full
 * from its stored path before writing. ReadDocument and LoadFile both overwrite that stored path,
 * which later reloads and saves use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class DiagramDocument : ItemModel
    {
        private string title;
        private string description;
        private string notes;
        private PropertyBag3 metadata;
        private string filePath;
        /// <summary>
        /// Layers parsed by ReadContent are appended here; nothing in this class clears the list,
        /// so earlier layers stay in place across loads.
        /// </summary>
        private List<Layer3> shapes;
        /// <summary>
        /// Only set from outside through IsDirty; SaveFile writes nothing while it is false and
        /// never resets it.
        /// </summary>
        private bool isDirty;
        private TORVITRO.GraphicsUnit unit;
        /// <summary>
        /// Offset applied by RecenterShapes and written by WriteContent; only the setter exposes
        /// it.
        /// </summary>
        private Point3D origin;
        private CadObject owner;
        /// <summary>
        /// False after ReadDocument, meaning shapes and origin were not loaded; true after
        /// construction or LoadFile.
        /// </summary>
        private bool isEditable;

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// Returns the live bag, so callers' changes are what WriteContent later writes.
        /// </summary>
        public PropertyBag3 Metadata
        {
            get { return metadata; }
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<Layer3> Shapes
        {
            get { return shapes; }
        }

        public bool IsDirty
        {
            set { isDirty = value; }
        }

        public Point3D Origin
        {
            set { origin = value; }
        }

        public bool IsEditable
        {
            get { return isEditable; }
        }

        /// <summary>
        /// Starts with no layers, an empty metadata bag, millimetre units, a default origin of
        /// (0,0,0) and isEditable true.
        /// </summary>
        public DiagramDocument(CadObject owner)
        {
            shapes = new List<Layer3>();
            this.filePath = StringDecoder.DecryptString2(920046895);
            this.title = StringDecoder.DecodeString2(417595552);
            this.description = StringDecoder.DecryptString3(871140242);
            this.notes = StringDecoder.DecodeString3(1596659218);
            unit = TORVITRO.GraphicsUnit.Millimeter;
            metadata = new PropertyBag3();
            this.owner = owner;
            isEditable = true;
        }

        /// <summary>
        /// Shifts every node of every layer by the negated origin in X and Y only, then zeroes the
        /// origin. For example, origin (5,3,2) gives offset (-5,-3,0), so the Z of 2 is dropped
        /// before the reset.
        /// </summary>
        public void RecenterShapes()
        {
            Point3D offset = new Point3D(-origin.X, -origin.Y, 0d);
            foreach (Layer3 layer in shapes)
            {
                foreach (PathNode node in layer)
                {
                    node.Rebuild(offset, true);
                }
            }
            origin = default(Point3D);
        }

        /// <summary>
        /// Reads from the path stored by the last ReadDocument or LoadFile call.
        /// </summary>
        public void ReloadFromFile()
        {
            this.LoadFile(this.filePath);
        }

        /// <summary>
        /// Reads only header tags (title, description, notes, metadata, unit) until the end tag;
        /// layers and origin are not read. A missing file leaves everything unchanged except the
        /// stored path.
        /// </summary>
        public void ReadDocument(string path)
        {
            this.filePath = path;
            if (!File.Exists(path))
                return;

            // Cleared before parsing so later saves know layers still have to be loaded.
            isEditable = false;
            FileStream stream = new FileStream(path, FileMode.Open);
            BinaryReader reader = new BinaryReader(stream);
            string tag = reader.ReadString();
            while (tag != StringDecoder.DecodeString4(978986847))
            {
                if (tag != null)
                {
                    if (tag == StringDecoder.DecodeString(1390533266))
                    {
                        this.title = reader.ReadString();
                    }
                    else if (tag == StringDecoder.DecryptString3(871140177))
                    {
                        this.description = reader.ReadString();
                    }
                    else if (tag == StringDecoder.DecodeText(1401822910))
                    {
                        this.notes = reader.ReadString();
                    }
                    else if (tag == StringDecoder.DecryptString2(920047093))
                    {
                        // The metadata count is followed by that many name/value string pairs; a
                        // count of zero or less reads no pairs.
                        int count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            metadata.SetProperty(reader.ReadString(), reader.ReadString());
                        }
                    }
                    else if (tag == StringDecoder.DecryptString(428062939))
                    {
                        unit = (TORVITRO.GraphicsUnit)reader.ReadInt32();
                    }
                }

                if (tag == StringDecoder.DecodeString2(417595489))
                    tag = StringDecoder.DecodeString3(1596659411);
                else
                    tag = reader.ReadString();
            }
            reader.Close();
            stream.Close();
        }

        /// <summary>
        /// Unlike ReadDocument, this marks the document editable and parses layers and origin as
        /// well.
        /// </summary>
        public void LoadFile(string path)
        {
            this.filePath = path;
            if (!File.Exists(path))
                return;

            isEditable = true;
            FileStream stream = new FileStream(path, FileMode.Open);
            BinaryReader reader = new BinaryReader(stream);
            this.ReadContent(reader);
            reader.Close();
            stream.Close();
        }

        /// <summary>
        /// Reads tag strings one after another, each tag deciding which payload follows, and stops
        /// at the end tag. A tag that matches no branch has no payload read, so the next string is
        /// taken as the next tag.
        /// </summary>
        public void ReadContent(BinaryReader reader)
        {
            string tag = reader.ReadString();
            while (tag != StringDecoder.ResolveCachedString(1265196881))
            {
                if (tag == StringDecoder.DecryptString(428062968))
                {
                    this.title = reader.ReadString();
                }
                else if (tag == StringDecoder.DecodeText(1401822911))
                {
                    this.description = reader.ReadString();
                }
                else if (tag == StringDecoder.DecodeString(1390533261))
                {
                    this.notes = reader.ReadString();
                }
                else if (tag == StringDecoder.DecryptString2(920047093))
                {
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        metadata.SetProperty(reader.ReadString(), reader.ReadString());
                    }
                }
                else if (tag == StringDecoder.DecryptString3(871140176))
                {
                    unit = (TORVITRO.GraphicsUnit)reader.ReadInt32();
                }
                else if (tag == StringDecoder.DecryptString(428062938))
                {
                    // Each layer tag creates a fresh layer tied to this document's owner and lets
                    // it read its own payload.
                    Layer3 layer = new Layer3(owner, StringDecoder.DecryptString(428062858));
                    layer.ReadFrom(reader, null);
                    shapes.Add(layer);
                }
                else if (tag == StringDecoder.DecodeText(1401822896))
                {
                    origin = BinaryExtensions.ReadPoint3D(reader);
                }

                tag = reader.ReadString();
            }
        }

        /// <summary>
        /// Deletes any existing file at the target path and writes the whole document there, but
        /// only when IsDirty was set true.
        /// </summary>
        public void SaveFile(string path)
        {
            if (!isDirty)
                return;

            // A header-only document is reloaded in full so its layers are written. The in-memory
            // title, description and notes are saved around the reload because LoadFile would
            // overwrite them with the file's values.
            if (!isEditable)
            {
                string keptTitle = this.title;
                string keptDescription = this.description;
                string keptNotes = this.notes;
                // LoadFile also sets isEditable, so WriteContent below does not reload a second
                // time.
                this.LoadFile(this.filePath);
                this.title = keptTitle;
                this.description = keptDescription;
                this.notes = keptNotes;
            }

            if (File.Exists(path))
                File.Delete(path);

            FileStream stream = new FileStream(path, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(stream);
            WriteContent(writer);
            writer.Close();
            stream.Close();
        }

        /// <summary>
        /// Writes in a fixed order: title, description and notes, then the metadata count with its
        /// raw name/value pairs, then unit and origin, then one tag plus payload per layer, and
        /// finally a closing tag.
        /// </summary>
        public void WriteContent(BinaryWriter writer)
        {
            // When called directly on a header-only document, this reload replaces the in-memory
            // header fields with the file's values before they are written.
            if (!isEditable)
                this.LoadFile(this.filePath);

            BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString2(920046949), this.title);
            BinaryExtensions.WriteNamedString(writer, StringDecoder.ResolveCachedString(1265196886), this.description);
            BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString(428062794), this.notes);

            // The count goes first so a reader knows how many bare name/value pairs follow.
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString2(417595488), metadata.Count);
            foreach (NamedItem item in metadata)
            {
                writer.Write(item.Name);
                writer.Write(item.Value);
            }

            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString(428062939), (int)unit);
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString2(417595419), origin);

            foreach (Layer3 layer in shapes)
            {
                writer.Write(StringDecoder.DecryptString2(920046951));
                layer.WriteTo(writer);
            }

            writer.Write(StringDecoder.DecodeString3(1596659411));
        }

        internal static void SetRenderTransform(System.Windows.UIElement element, System.Windows.Media.Transform transform, int key1, int key2)
        {
            element.RenderTransform = transform;
        }
    }

}
