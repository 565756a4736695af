/*
 * Holds ToolLibrary groups read from a data folder. The first list constructed becomes the shared
 * Instance. LoadEntries appends a root library for the folder and one library per subfolder.
 * Refresh reimports groups that have an active operation. It then deletes subfolders of the
 * "Grass" library's folder whose trimmed name matches no group description. Refresh needs
 * FindByName("Grass") to find a library, so LoadEntries must run first.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace Geometry
{
    [System.Reflection.DefaultMember("Item")]
    public class EntityList : List<ToolLibrary>
    {
        #region Fields (2)

        private string directory;
        public static EntityList Instance;
        #endregion Fields

        /// <summary>
        /// Returns the first library, in list order, whose description equals name. A request for
        /// "Grass" also accepts a library described "Unspecified", whichever comes first. Returns
        /// null when nothing matches.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ToolLibrary FindByName(string name)
        {
            foreach (ToolLibrary library in this)
            {
                if (PolylineVisual3D.StringEquals(library.Description(), name, 765, 663))
                    return library;
                if (PolylineVisual3D.StringEquals(name, "Grass", 130, 232)
                    && PolylineVisual3D.StringEquals(library.Description(), "Unspecified", 487, 397))
                    return library;
            }
            return null;
        }

        public EntityList()
        {
            directory = PageEnumerator.JoinText(AppPaths.GetDataDirectory(), StringDecoder.DecodeString(1390533278), 691, 699);
            // Instance keeps the first list ever built, so later lists, including clones, leave it
            // unchanged.
            if (Instance != null)
                return;
            Instance = this;
        }

        /// <summary>
        /// Each group is copied through ToolLibrary.Clone, and the copy shares the directory path
        /// string.
        /// </summary>
        public EntityList Clone()
        {
            EntityList copy = new EntityList();
            copy.directory = this.directory;
            foreach (ToolLibrary group in this)
            {
                copy.Add(group.Clone());
            }
            return copy;
        }

        public void LoadEntries()
        {
            // When the directory is missing, FileUtilities.TryRunCommandLine gets its path before
            // any loading.
            if (!ScriptCollection.DirectoryExists(directory, 849, 815))
                FileUtilities.TryRunCommandLine(directory);
            // The root library is named after the directory itself and gets no description here.
            ToolLibrary root = new ToolLibrary();
            root.SetName(directory);
            root.LoadTools(directory);
            Add(root);
            string[] folders = DictionaryExtensions.GetSubdirectories(directory, 402, 420);
            for (int a = 0; a < folders.Length; a++)
            {
                string folder = folders[a];
                ToolLibrary group = new ToolLibrary();
                // The description is the folder path after "Named", and FindByName matches on it.
                // The name is the full path, used for loading. Nothing clears the list first, so a
                // second call appends duplicate groups.
                group.SetDescription(StringExtensions2.SkipPast(folder, "Named"));
                group.SetName(folder);
                group.LoadTools(folder);
                Add(group);
            }
        }
        public void Refresh()
        {
            foreach (ToolLibrary group in this)
            {
                bool active = false;
                foreach (CamOperation operation in group)
                {
                    // |= keeps an earlier true, so one active operation marks the whole group
                    // while the loop still visits every operation.
                    active |= operation.GetIsActive();

                }
                if (active)
                    group.ResetAndImport(group.Name());
            }
            string[] folders = DictionaryExtensions.GetSubdirectories(FindByName("Grass").Name(), 885, 835);
            for (int a = 0; a < folders.Length; a++)
            {
                string folder = folders[a];
                // A subfolder is deleted when its trimmed name matches no group description, with
                // false passed to TryDeleteDirectory.
                string name = StringExtensions2.SkipPast(folder, StringDecoder.DecryptString2(920046893));
                if (FindByName(name) == null)
                    FileUtilities.TryDeleteDirectory(folder, false);
            }
        }
    }
}
