/*
 * Represents one folder of a library tree that holds its settings, child folders and XML
 * documents, and mirrors that tree to disk or to one binary file. Loading from disk reads
 * folder.ini into the settings, recurses into each subdirectory and opens every .xml file; saving
 * writes the same layout back, parent before children. The binary form writes tagged records depth
 * first and closes each folder with an end tag, so ReadFrom must consume exactly what WriteTo
 * produced. A path of "MACHINE" is treated as not yet placed on disk, and AddChild or RebasePaths
 * can give such a child a path under its parent.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Geometry
{
    public class FolderNode : EntryStore
    {
        /// <summary>
        /// Key/value settings whose entries expose Name and Value; the first entry's Value supplies
        /// the folder name when a child path is derived.
        /// </summary>
        private ScopeLookup BasicFiles;
        /// <summary>
        /// Child folders, kept as objects; every reader casts each item back to FolderNode.
        /// </summary>
        private List<object> SubLibraries;
        private List<Document3> MachineObjects;
        /// <summary>
        /// Empty after construction; null and "MACHINE" both count as unplaced for the child-path
        /// rules below.
        /// </summary>
        private string FullPath;
        /// <summary>
        /// Handed to every Document3 and child FolderNode this node creates, so the whole tree
        /// shares one controller.
        /// </summary>
        private LayoutBase CC;

        public ScopeLookup Settings
        {
            get { return BasicFiles; }
        }
        public List<object> Children
        {
            get { return SubLibraries; }
        }
        public List<Document3> Files
        {
            get { return MachineObjects; }
        }
        public string Path
        {
            get { return FullPath; }
            set { FullPath = value; }
        }
        public FolderNode(LayoutBase controller)
        {
            BasicFiles = new ScopeLookup();
            SubLibraries = new List<object>();
            MachineObjects = new List<Document3>();
            CC = controller;
            FullPath = "";
        }
        public FolderNode this[int index]
        {
            // Throws if the index is out of range or the stored item is not a FolderNode.
            get { return (FolderNode)SubLibraries[index]; }
        }
        public void AddChild(FolderNode child)
        {
            SubLibraries.Add(child);
            // The child path is only set when the parent is placed and the child is unplaced and
            // has a setting to name it by, e.g. parent "lib" and a first value "C:/data/Gears"
            // give "lib/gears".
            if (FullPath != null
                && FullPath != "MACHINE"
                && (child.FullPath == null || child.FullPath == "MACHINE")
                && child.BasicFiles.Count > 0)
            {
                child.FullPath = FullPath + "/" + System.IO.Path.GetFileName(child.BasicFiles[0].Value.ToLower());
            }
        }
        public void RebasePaths()
        {
            // Unlike AddChild, this joins with Path.Combine, treats an empty parent path as
            // unplaced, and recurses, so one call fixes the whole subtree top-down.
            foreach (object item in SubLibraries)
            {
                var child = (FolderNode)item;
                if (FullPath != null
                    && FullPath != ""
                    && (child.FullPath == null || child.FullPath == "MACHINE")
                    && child.BasicFiles.Count > 0)
                {
                    child.FullPath = System.IO.Path.Combine(FullPath, System.IO.Path.GetFileName(child.BasicFiles[0].Value.ToLower()));
                }
                child.RebasePaths();
            }
        }
        public void RemoveChild(FolderNode child)
        {
            // Searches depth first; a match in this node's own list also deletes the child's
            // directory and all its contents, and Directory.Delete throws if that path does not
            // exist.
            if (SubLibraries.Contains(child))
            {
                SubLibraries.Remove(child);
                Directory.Delete(child.Path, true);
                return;
            }
            // Not found here, so every child subtree is searched; nothing is deleted if no node
            // holds the child.
            foreach (object item in SubLibraries)
            {
                var library = (FolderNode)item;
                library.RemoveChild(child);
            }
        }
        public void RemoveFile(Document3 file)
        {
            if (MachineObjects.Contains(file))
            {
                MachineObjects.Remove(file);
                // The existence check and the delete both use the .xml name;
                // File.Delete does not throw when that file is absent.
                if (File.Exists(System.IO.Path.Combine(FullPath, file.Title + ".xml")))
                {
                    File.Delete(System.IO.Path.Combine(FullPath, file.Title + ".xml"));
                }
                return;
            }
            foreach (object item in SubLibraries)
            {
                var library = (FolderNode)item;
                library.RemoveFile(file);
            }
        }
        public void LoadFromDirectory(string directory)///Считывание библиотеки из файлов
        {
            if (Directory.Exists(directory))
            {
                // The path is taken even when folder.ini is missing, so the node can still be
                // saved back to this directory.
                FullPath = directory;
                if (File.Exists(directory + "/folder.ini"))
                {
                    // Comment lines start with ';' and lines without '=' are skipped; "Name =
                    // Gears" becomes key "name" and value "Gears", while "a=b=c" splits into three
                    // parts and is dropped.
                    string[] lines = File.ReadAllLines(directory + "/folder.ini", Encoding.Default);
                    foreach (string line in lines)
                    {
                        if (line.Trim().StartsWith(";"))
                        {
                            continue;
                        }
                        if (!line.Trim().Contains("="))
                        {
                            continue;
                        }
                        string[] parts = line.Split(new char[] { '=' });
                        if (parts.Length == 2)
                        {
                            BasicFiles.Add(parts[0].Trim().ToLower(), parts[1].Trim());
                        }
                    }
                }
            }
            else
            {
                return;
            }
            // Subfolders are loaded before this folder's documents, each as a new node sharing the
            // controller.
            DirectoryInfo[] directories = new DirectoryInfo(directory).GetDirectories();
            foreach (DirectoryInfo subDirectory in directories)
            {
                var library = new FolderNode(CC);
                SubLibraries.Add(library);
                library.LoadFromDirectory(subDirectory.FullName);
            }
            FileInfo[] files = new DirectoryInfo(directory).GetFiles("*.xml");
            foreach (FileInfo file in files)
            {
                var document = new Document3(CC);
                document.OpenFile(file.FullName);
                MachineObjects.Add(document);
            }
        }
        public void SaveTree()
        {
            // Only logs; the save still goes ahead under the literal "MACHINE" path.
            if (FullPath == "MACHINE")
            {
                Logger.Log(new object[] { "Library path is not set" });
            }
            if (!Directory.Exists(FullPath))
            {
                Directory.CreateDirectory(FullPath);
            }
            if (File.Exists(FullPath + "/folder.ini"))
            {
                File.Delete(FullPath + "/folder.ini");
            }
            List<string> nxt = new List<string>();
            // Keys are written as stored, so ones loaded from folder.ini come back lowercased.
            foreach (var setting in BasicFiles)
            {
                nxt.Add(setting.Name + "=" + setting.Value);
            }
            File.WriteAllLines(FullPath + "/folder.ini", nxt, Encoding.Default);
            foreach (var document in MachineObjects)
            {
                // Each document goes to its Title plus ".xml", the same name RemoveFile later
                // deletes.
                document.SaveFile(FullPath + "/" + document.Title + ".xml");
            }
            ////Потом подбиблиотеки
            foreach (object item in SubLibraries)
            {
                var library = (FolderNode)item;
                library.SaveTree();
            }
        }
        public void Load(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return;
            }
            FileStream stream = new FileStream(fileName, FileMode.Open);
            BinaryReader reader = new BinaryReader(stream);
            ReadFrom(reader);
            reader.Close();
            stream.Close();
        }
        public void ReadFrom(BinaryReader reader)
        {
            // Every record starts with a length-prefixed tag string; a tag matching no case is
            // dropped and the next string is read as a tag, and a stream ending before the end tag
            // makes ReadString throw.
            string tag = reader.ReadString();
            while (tag != "НичегоНеИдёт")
            {
                switch (tag)
                {
                    case "AddTwoChars":
                        string name = reader.ReadString();
                        string value = reader.ReadString();
                        BasicFiles.Add(name, value);
                        break;
                    case "ObjFilePath":
                        var document = new Document3(CC);
                        document.ReadData(reader);
                        // Documents read from the binary form are flagged as changed.
                        document.HasChanges = true;
                        MachineObjects.Add(document);
                        break;
                    case "ForExample":
                        var library = new FolderNode(CC);
                        // The nested folder reads until its own end tag, which is why WriteTo
                        // closes every folder with one.
                        library.ReadFrom(reader);
                        SubLibraries.Add(library);
                        break;
                }
                tag = reader.ReadString();
            }
        }
        public void Save(string fileName)
        {
            // FileMode.Create would also truncate, so the file is always rewritten from the start.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            FileStream stream = new FileStream(fileName, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(stream);
            WriteTo(writer);
            writer.Close();
            stream.Close();
        }
        public void WriteTo(BinaryWriter writer)
        {
            // Record order is settings, then documents, then child folders; ReadFrom accepts any
            // order but this one keeps a round trip stable.
            foreach (var setting in BasicFiles)
            {
                writer.Write("AddTwoChars");
                writer.Write(setting.Name);
                writer.Write(setting.Value);
            }
            foreach (var document in MachineObjects)
            {
                writer.Write("ObjFilePath");
                document.WriteData(writer);
            }
            foreach (object item in SubLibraries)
            {
                var library = (FolderNode)item;
                writer.Write("ForExample");
                library.WriteTo(writer);
            }
            writer.Write("НичегоНеИдёт");
        }
        public override string ToString()
        {
            // The display text is the settings value under this fixed key, not the path.
            return BasicFiles.GetValue("ИмяФайла");
        }

        /// <summary>
        /// key1 XOR key2 of 66 reads Left; any other (67) Top.
        /// </summary>
        internal static double ReadRectEdge(ref System.Windows.Rect rect, int key1, int key2)
        {
            // For example key1 3 and key2 65 give 3 ^ 65 = 66, so Left is returned; key1 0 and
            // key2 67 give 67 and fall to Top.
            switch (key2 ^ key1)
            {
                case 66:
                    return rect.Left;
                default:
                    return rect.Top;
            }
        }

        internal static string TrimEndChars(string text, char[] chars, int key1, int key2)
        {
            // Removes any trailing run of the given characters, e.g. "ab;;" with ';' gives "ab"; a
            // null or empty set trims trailing whitespace instead.
            return text.TrimEnd(chars);
        }

        // The folder's members under the names the file manager and the trees use

        public ScopeLookup GetProperties()
        {
            return Settings;
        }

        public List<object> GetChildren()
        {
            return Children;
        }

        public string GetPath()
        {
            return Path;
        }

        public void SetPath(string path)
        {
            Path = path;
        }

        public FolderNode GetChildAt(int index)
        {
            return this[index];
        }

        /// <summary>
        /// Same result as GetChildAt; both go through the indexer.
        /// </summary>
        public FolderNode GetChild(int index)
        {
            return this[index];
        }

        public void ResolvePaths()
        {
            // Uses the Path.Combine joining of RebasePaths, not the "/" joining of AddChild.
            RebasePaths();
        }

        public void ScanDirectory(string directory)
        {
            LoadFromDirectory(directory);
        }

        public void WriteManifest()
        {
            SaveTree();
        }

        public void LoadFromFile(string fileName)
        {
            Load(fileName);
        }

        public void SaveToFile(string fileName)
        {
            Save(fileName);
        }
    }
}
