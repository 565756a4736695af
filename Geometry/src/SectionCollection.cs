/*
 * Defines a named list of doubles with enabled and reversed flags, and a list of these sections. A
 * section can be saved to and loaded from a tagged binary stream, or filled from a text file of
 * key=value lines. The collection's LoadSections builds one Section per file found in a plug-in
 * folder, keeping only the first section for each name, and then calls CreateDefaults. The first
 * collection constructed becomes the shared Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Geometry
{
    /// <summary>
    /// Named set of values with flags, stored in binary form or read from a text file.
    /// </summary>
    public class Section
    {
        double[] values;
        string name;
        bool enabled;
        bool reversed;
        bool selected;

        public double[] Values
        {
            get { return values; }
            set { values = value; }
        }

        public string Name
        {
            get { return name; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public bool Selected
        {
            set { selected = value; }
        }

        public Section()
        {
            selected = false;
            // Only the name is set here; values stays null until Read or LoadFromFile assigns it.
            name = StringDecoder.DecryptString4(1188681552);
        }

        public Section(string name, double[] values, bool enabled = false)
        {
            this.values = values;
            this.name = name;
            this.enabled = false;
            reversed = false;
        }

        public Section(string name, double[] values, bool enabled, bool reversed)
        {
            this.values = values;
            this.name = name;
            this.enabled = enabled;
            this.reversed = reversed;
        }

        /// <summary>
        /// Reads the name, then a tag before each entry until the closing tag from StringDecoder
        /// appears. Entries may come in any order. A field with no entry in the stream keeps its
        /// previous value.
        /// </summary>
        public void Read(BinaryReader br)
        {
            name = br.ReadString();
            string tag = br.ReadString();
            while (tag != StringDecoder.DecryptString2(920046864))
            {
                if (tag == StringDecoder.DecryptString(428062894))
                    enabled = br.ReadBoolean();
                else if (tag == StringDecoder.ResolveCachedString(1265196975))
                    reversed = br.ReadBoolean();
                else if (tag == StringDecoder.DecryptString2(920046865))
                {
                    // The Int32 count is read directly after the values tag, and that many doubles
                    // follow it, so Write must put the raw doubles right after the count entry.
                    values = new double[br.ReadInt32()];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = br.ReadDouble();
                }
                // An unrecognised tag reads no payload, and the loop simply reads the next string
                // as a tag.
                tag = br.ReadString();
            }
        }

        /// <summary>
        /// Writes the name, the enabled, reversed and count entries through BinaryExtensions, the
        /// doubles, and then the closing string that Read stops on. Values must not be null here.
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            bw.Write(name);
            BinaryExtensions.WriteNamedBool(bw, StringDecoder.DecodeString(1390533229), enabled);
            BinaryExtensions.WriteNamedBool(bw, StringDecoder.DecryptString4(1188681589), reversed);
            BinaryExtensions.WriteNamedInt(bw, StringDecoder.DecryptString3(871140273), values.Length);
            for (int i = 0; i < values.Length; i++)
                bw.Write(values[i]);
            bw.Write(StringDecoder.DecryptString(428062895));
        }

        public void LoadFromFile(string fileName)
        {
            TextReader sr = null;
            try
            {
                try
                {
                    sr = new StreamReader(fileName);
                    // For each line, the code makes one string replacement and cuts the line at a
                    // marker string. It then uses the line only when splitting on '=' gives
                    // exactly two parts, so lines with no '=' or with several are ignored.
                    string line = TextExtensions.ReadTrimmedLine(sr);
                    while (line != null)
                    {
                        line = line.Replace(StringDecoder.DecodeString(1390533233), StringDecoder.DecodeString3(1596659218));
                        line = StringExtensions2.TakeBefore(line, StringDecoder.DecryptString4(1188681596)).Trim();
                        string[] parts = line.Split(new char[] { '=' });
                        if (parts.Length == 2)
                        {
                            parts[0] = parts[0].Trim();
                            parts[1] = parts[1].Trim();
                            string key = parts[0];
                            if (key != null)
                            {
                                if (key == StringDecoder.DecodeString(1390533197))
                                    name = parts[1];
                                else if (key == StringDecoder.DecryptString3(871140272))
                                    enabled = ValueConverter.ToBoolean(parts[1], false);
                                else if (key == StringDecoder.DecodeText(1401822812))
                                    reversed = ValueConverter.ToBoolean(parts[1], false);
                                else if (key == StringDecoder.DecryptString2(920046867))
                                {
                                    string[] dd = parts[1].Split(new char[] { ' ' });
                                    values = new double[dd.Length];
                                    for (int i = 0; i < dd.Length; i++)
                                        values[i] = ValueConverter.ToDouble(dd[i], 1);
                                }
                            }
                        }
                        line = TextExtensions.ReadTrimmedLine(sr);
                    }
                }
                catch (Exception e)
                {
                    // Any exception stops reading the rest of the file and is only logged, with
                    // the current name, the message and the file name. Fields read before the
                    // failure keep their values.
                    FileLogger.Write(new object[] {
                        string.Concat(new string[] {
                            StringDecoder.DecryptString4(1188681588),
                            name,
                            StringDecoder.DecryptString(428062892),
                            e.Message,
                            StringDecoder.DecryptString(428062893),
                            fileName,
                            StringDecoder.DecodeString(1390533204)
                        })
                    });
                }
            }
            finally
            {
                // Closes the reader whether or not reading failed; sr is null only if the
                // StreamReader could not be created.
                if (sr != null)
                    sr.Close();
            }
        }
    }

    /// <summary>
    /// Sections loaded from the data folder.
    /// </summary>
    public partial class SectionCollection : List<Section>
    {
        string path;
        public static SectionCollection Instance;

        public SectionCollection()
        {
            path = AppPaths.PlugInPath() + StringDecoder.DecodeString4(978986923);
            // Only the first collection created is stored in Instance; later ones do not replace
            // it.
            if (Instance == null)
                Instance = this;
        }

        /// <summary>
        /// Search by name. Returns null if not found.
        /// </summary>
        /// <param name="name">Name to search for.</param>
        /// <returns></returns>
        public Section FindByName(string name)
        {
            // Linear search with case-sensitive string equality; the first match in list order is
            // returned.
            foreach (Section s in this)
                if (s.Name == name)
                    return s;
            return null;
        }

        /// <summary>
        /// Replaces the section with the given name, or adds it when there is none.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="section"></param>
        public void AddOrReplace(string name, Section section)
        {
            // Compares against the name argument, not section.Name, and replaces only the first
            // match. The stored section may therefore carry a different name from the one searched
            // for.
            for (int i = 0; i < Count; i++)
                if (this[i].Name == name)
                {
                    this[i] = section;
                    return;
                }
            Add(section);
        }

        public void LoadSections()
        {
            AppPaths.SetEchoInput(false);
            // Every file listed from this folder becomes a Section, in the order ListFiles returns
            // them.
            string folder = AppPaths.PlugInPath() + StringDecoder.DecryptString2(920046879);
            List<string> files = FileUtilities.ListFiles(folder, StringDecoder.DecryptString3(871140277));
            foreach (string file in files)
            {
                Section s = new Section();
                s.LoadFromFile(file);
                // When two files yield the same name, the one loaded first is kept and the later
                // one is dropped.
                if (FindByName(s.Name) == null)
                    Add(s);
            }
            // SetModified(false) comes after the files are added and before CreateDefaults runs.
            AppPaths.SetModified(false);
            CreateDefaults();
        }

        public void Refresh()
        {
        }
    }
}
