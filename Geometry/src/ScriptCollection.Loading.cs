/*
 * Loads script files from a folder under the application directory into a list of script hosts and
 * finds them by name. LoadScripts empties the list and builds the folder path. It creates the
 * folder if it is missing, lists the matching files, and wraps each in a ScriptHost that shares
 * one engine. Bootstrap.Initialize runs before the type is first used.
 */
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
    public partial class ScriptCollection : List<ScriptHost>
    {
        #region Fields
        /// <summary>
        /// Created once in the constructor and passed to every ScriptHost, so all loaded scripts
        /// share this engine instance.
        /// </summary>
        TORVITRO.Script.PythonScript engine;
        #endregion

        #region Private Values
        private string directoryPath;
        #endregion

        #region Members
        public string GetDirectoryPath() { return directoryPath; }

        /// <summary>
        /// Scans in list order and returns the first script whose Name() matches under
        /// MeshBuilder.StringEquals, or null if none does.
        /// </summary>
        public ScriptHost this[string name]
        {
            get
            {
                foreach (ScriptHost script in this)
                {
                    if (MeshBuilder.StringEquals(script.Name(), name, 25, 50))
                        return script;
                }
                return null;
            }
        }
        #endregion

        #region Constructor
        public ScriptCollection() { engine = new TORVITRO.Script.PythonScript(); }
        #endregion

        #region Public Methods
        public void LoadScripts()
        {
            // Clearing first makes repeated calls replace the list instead of adding duplicates.
            Clear();
            directoryPath = CuboidModel.Concat(AppPaths.GetApplicationDirectory(), StringDecoder.DecodeString(1266590914), 653, 742);
            if (!ScriptListDialog.DirectoryExists(directoryPath, 845, 848))
                DirectoryHelper.CreateDirectory(directoryPath, 11, 91);

            DirectoryInfo directory = new DirectoryInfo(directoryPath);
            FileInfo[] files = ToolpathLayer.GetFiles(directory, StringDecoder.DecodeString3(1419166814), 961, 900);

            for (int i = 0; i < files.Length; i++)
            {
                ScriptHost script = new ScriptHost(ScriptHost.GetFullPath(files[i], 660, 676), engine);
                // Scripts whose Execute returns false are left out of the collection.
                if (script.Execute())
                    Add(script);
            }
        }
        #endregion

        static ScriptCollection() { Bootstrap.Initialize(); }
    }
}
