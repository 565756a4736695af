using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// File and folder helpers moved here. Folders are created when missing; the delete forms
    /// remove a folder with everything in it.
    /// </summary>
    public static class FileHelper
    {
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void CreateDirectory(string path, bool create)
        {
            Directory.CreateDirectory(path);
        }

        public static void EnsureDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void EnsureFolder(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void PrepareFolder(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void Prepare(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void CreateFolder(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void Ⴄ(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Makes sure the folder of the file exists, so the file can be created.
        /// </summary>
        public static void PrepareFile(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }

        public static void EnsureWritable(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }

        /// <summary>
        /// Cleans the folder at start-up: the empty folders left under it are removed. Its files
        /// stay, as the start reads them back (the first-run check, the settings, the licence and
        /// the backup in the user folder).
        /// </summary>
        public static void CleanDirectory(string path)
        {
            Directory.CreateDirectory(path);
            foreach (string folder in Directory.GetDirectories(path))
            {
                CleanDirectory(folder);
                if (Directory.GetFileSystemEntries(folder).Length == 0)
                    Directory.Delete(folder);
            }
        }

        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        public static void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        public static void ClearDirectory(string path, bool recursive)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive);
            }
        }

        public static void Delete(string path, bool recursive)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive);
            }
        }

        public static void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public static void CopyFile(string source, string destination)
        {
            File.Copy(source, destination, true);
        }

        public static void CopyFile(string source, string destination, bool overwrite)
        {
            File.Copy(source, destination, overwrite);
        }

        public static void Copy(string source, string destination)
        {
            File.Copy(source, destination, true);
        }

        public static void CopyDirectory(string source, string destination, bool recursive)
        {
            FileUtilities.CopyDirectory(source, destination, recursive);
        }

        public static void CopyFolder(string source, string destination, bool recursive)
        {
            FileUtilities.CopyDirectory(source, destination, recursive);
        }

        /// <summary>
        /// The files of the folder that match the pattern; none for a missing folder, as the
        /// callers only look at the count or walk the list.
        /// </summary>
        public static List<string> GetFiles(string folder, string pattern)
        {
            if (!Directory.Exists(folder))
                return new List<string>();
            return new List<string>(Directory.GetFiles(folder, pattern));
        }

        public static byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public static void WriteAllBytes(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }

        public static void WriteAllText(string path, string text)
        {
            File.WriteAllText(path, text);
        }

        public static void WriteAllLines(string path, string[] lines)
        {
            File.WriteAllLines(path, lines);
        }

        public static void WriteLines(string path, string[] lines)
        {
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static Vector3D Offset(Vector3D vector, Point3D point, int key1, int key2)
        {
            return vector + (Vector3D)point;
        }
    }
}
