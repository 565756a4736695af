/*
 * Keeps a list of ScriptRunner entries for matching files under one scripts folder, all sharing
 * one PythonScript that the constructor sets up with header text and two variables. StartWatching
 * loads the folder tree recursively and then attaches a FileSystemWatcher whose Created, Changed
 * and Renamed callbacks add entries, refresh them or point them at new paths. Change notices are
 * not raised at once: OnFileChanged queues them under a lock on this list, and a one-second
 * DispatcherTimer drains the queue, raising Changed once per path per tick. Created is raised by
 * GetOrAddScript and by StartWatching(true), and Renamed is raised for every rename the watcher
 * reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using TORVITRO.Script;
using PririTra.Script;


namespace Geometry
{
    /// <summary>
    /// Names the indexer inherited from List as the default member, so late-bound callers can index
    /// the folder like a list.
    /// </summary>
    [System.Reflection.DefaultMember("Item")]
    public class ScriptFolder : System.Collections.Generic.List<ScriptRunner>
    {
        /// <summary>
        /// Set once in the constructor and exposed by Path; StartWatching creates the folder when
        /// it is missing.
        /// </summary>
        string scriptsPath;
        PythonScript python;
        CadScriptInterface cadInterface;
        GGScriptInterface ggInterface;
        /// <summary>
        /// Null until the first StartWatching call, which builds a new watcher each time it runs.
        /// </summary>
        FileSystemWatcher watcher;
        DispatcherTimer timer;
        /// <summary>
        /// Filled by OnFileChanged on the watcher's threads and drained by OnTimerTick on the
        /// dispatcher thread; both hold the lock on this list while they touch it.
        /// </summary>
        List<FileSystemEventArgs> pendingChanges;
        /// <summary>
        /// Only stored and returned here; no method in this class assigns it.
        /// </summary>
        ScriptRunner selectedScript;

        public event FileSystemEventHandler Changed;
        public event FileSystemEventHandler Created;
        public event FileSystemEventHandler Renamed;

        /// <summary>
        /// Placed between the header parts in the constructor and appended after the script header.
        /// </summary>
        string separator = StringDecoder.ResolveString2(2082973738);

        [System.Security.SecuritySafeCritical]
        static ScriptFolder()
        {
            Bootstrap.Initialize();
        }

        public ScriptFolder(PririTra.Script.CadScriptInterface cad, PririTra.Script.GGScriptInterface gg)
        {
            // Backslashes become forward slashes so the application path is written into the
            // header with one kind of separator.
            string applicationPath = CuboidModel.Concat(AppPaths.GetApplicationPath().Replace('\\', '/'), StringDecoder.ResolveString2(2082974133), 133, 238);

            cadInterface = cad;
            ggInterface = gg;
            this.scriptsPath = CuboidModel.Concat(AppPaths.GetDataPath(), StringDecoder.DecodeString5(1122166512), 51, 88);
            python = new PythonScript();
            // The array holds 22 parts, and the module path also has its backslashes turned to
            // forward slashes.
            OffsetGenerator.SetHeader(python, PathHelper.ConcatAll(new string[22]
            {
        StringDecoder.ResolveString3(1195819996),
        separator, StringDecoder.ResolveString2(2082974132), separator, StringDecoder.DecodeString3(1419167543), applicationPath, StringDecoder.DecodeString2(673209661), separator, StringDecoder.Decode(1825513947),
        AppPaths.GetModulePath().Replace('\\', '/'), StringDecoder.DecodeString(1266591560), separator, StringDecoder.ResolveString3(1195819999), separator, StringDecoder.ResolveString(1296867189), separator, StringDecoder.DecodeString5(1122166513),
        separator, StringDecoder.ResolveString2(2082974123), separator,  StringDecoder.DecodeString2(673209660), separator }, 355, 279), 439, 408);

            OffsetGenerator.SetHeader(python, CuboidModel.Concat(InlineEditor.GetScriptHeader(python, 456, 405), separator, 919, 1020), 80, 127);
            ElementGroup.SetScriptVariable(python, StringDecoder.ResolveString2(2082974122), cad, 223, 247);
            python.SetVariable(StringDecoder.DecodeString3(1419167542), gg);
            // The timer starts in the constructor, so queued changes are drained from construction
            // onward, at most about one second after they arrive.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1.0);
            timer.Tick += OnTimerTick;
            timer.Start();
            pendingChanges = new List<System.IO.FileSystemEventArgs>();
            // Gives the CAD interface a reference back to this folder.
            cad.Scripts = this;
        }

        public string Path
        {
            get { return this.scriptsPath; }
        }

        public ScriptRunner SelectedScript
        {
            get { return selectedScript; }
            set { selectedScript = value; }
        }

        /// <summary>
        /// Linear search that returns the first entry whose module name matches, or null when none
        /// does or the list is empty.
        /// </summary>
        public ScriptRunner FindScript(string moduleName)
        {
            foreach (ScriptRunner script in this)
            {
                if (MeshBuilder.StringEquals(script.ModuleName, moduleName, 824, 787))
                {
                    return script;
                }
            }
            return null;
        }

        protected void OnChanged(FileSystemEventArgs e)
        {
            if (Changed != null)
            {
                Changed(this, e);
            }
        }

        protected void OnCreated(FileSystemEventArgs e)
        {
            if (Created != null)
            {
                Created(this, e);
            }
        }

        protected void OnRenamed(FileSystemEventArgs e)
        {
            if (Renamed != null)
            {
                Renamed(this, e);
            }
        }

        /// <summary>
        /// Raises Changed once per path per tick. For example, a queue of A, B, A raises Changed
        /// for A and then B, and the second A is skipped. The lock keeps OnFileChanged from adding
        /// to the list while it is enumerated, which would otherwise throw.
        /// </summary>
        void OnTimerTick(object sender, EventArgs e)
        {
            lock (this)
            {
                List<string> handled = new List<string>();
                foreach (FileSystemEventArgs change in pendingChanges)
                {
                    if (handled.Contains(change.FullPath))
                    {
                        continue;
                    }
                    this.OnChanged(change);
                    handled.Add(change.FullPath);
                }
                // Clears skipped duplicates as well, so each path is reported at most once per
                // tick.
                pendingChanges.Clear();
            }
        }

        /// <summary>
        /// Adds an entry only when the file name passes the name check and the normalized full path
        /// has the expected ending. No Created event is raised here.
        /// </summary>
        void OnFileCreated(object sender, FileSystemEventArgs e)
        {
            if (Drill2.MatchesName(Encoder.Normalize(System.IO.Path.GetFileName(e.Name), 597, 521), StringDecoder.ResolveString(1296867188), 366, 329) &&
                    Encoder.Normalize(e.FullPath, 36, 120).EndsWith(StringDecoder.DecodeString4(877434258)))
            {
                ScriptRunner script = new ScriptRunner(e.FullPath, this, python);
                this.Add(script);
            }
        }

        /// <summary>
        /// Every entry whose path equals the changed file is refreshed. The continue does not stop
        /// the loop, so changed ends up as the last match.
        /// </summary>
        void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            lock (this)
            {
                ScriptRunner changed = null;
                foreach (ScriptRunner script in this)
                {
                    if (MeshBuilder.StringEquals(script.Path, e.FullPath, 617, 578))
                    {
                        script.Refresh();
                        changed = script;
                        continue;
                    }
                }
                // Only changes that the last matched entry reports as text or label changes are
                // queued, so other writes to a file raise nothing.
                if (changed != null && (changed.IsTextChanged || changed.IsLabelChanged))
                {
                    pendingChanges.Add(e);
                }
            }
        }

        /// <summary>
        /// Entries that had the old path are moved to the new path and refreshed, but only when the
        /// new name passes the name check. Renamed is raised for every rename either way.
        /// </summary>
        void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            if (Drill2.MatchesName(Encoder.Normalize(e.Name, 497, 429), StringDecoder.DecodeString(1266591575), 974, 1001))
            {
                foreach (ScriptRunner script in this)
                {
                    if (MeshBuilder.StringEquals(script.Path, e.OldFullPath, 422, 397))
                    {
                        script.Path = e.FullPath;
                        script.Refresh();
                    }
                }
            }
            this.OnRenamed(e);
        }

        /// <summary>
        /// Creates the scripts folder if it is missing and gives up quietly if it still does not
        /// exist. Each call loads the folder into the list again; files already listed are skipped.
        /// </summary>
        public void StartWatching(bool raiseCreated)
        {
            if (!ScriptListDialog.DirectoryExists(this.scriptsPath, 238, 243))
            {
                DirectoryHelper.CreateDirectory(this.scriptsPath, 189, 237);
            }
            if (!ScriptListDialog.DirectoryExists(this.scriptsPath, 767, 738))
            {
                return;
            }
            this.LoadScripts(this.scriptsPath);
            // Detaches this folder's handlers from the previous watcher so it stops updating the
            // list before the new one is attached.
            if (watcher != null)
            {
                DelegateRemover.RemoveChangedHandler(watcher, this.OnFileChanged, 682, 726);
                TextRenderer.UnsubscribeCreated(watcher, this.OnFileCreated, 304, 310);
                SmoothingFilter.RemoveRenamedHandler(watcher, this.OnFileRenamed, 777, 856);
            }
            // Raises Created for every entry now in the list, including ones loaded by earlier
            // calls, not only the new ones.
            if (raiseCreated)
            {
                foreach (ScriptRunner script in this)
                {
                    FileSystemEventArgs args = new FileSystemEventArgs(WatcherChangeTypes.Created, script.Path, script.ModuleName);
                    this.OnCreated(args);
                }
            }
            watcher = new FileSystemWatcher();
            WatcherConfigurer.SetPath(watcher, this.scriptsPath, 865, 883);
            // Watching subfolders matches the recursive scan done by LoadScripts.
            watcher.IncludeSubdirectories = true;
            ScopeLookup.SetNotifyFilter(watcher, (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess), 978, 906);
            watcher.Changed += this.OnFileChanged;
            watcher.Created += this.OnFileCreated;
            watcher.Renamed += this.OnFileRenamed;
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Walks the tree depth first, adding a folder's files before it recurses into its
        /// subfolders. An entry is skipped when its full path is already listed (exact string
        /// equality), so calling this again adds only new files.
        /// </summary>
        private void LoadScripts(string directory)
        {
            DirectoryInfo folder = new DirectoryInfo(directory);
            FileInfo[] files = ToolpathLayer.GetFiles(folder, StringDecoder.DecryptString(65597097), 593, 532);
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo file = files[i];
                if (!Drill2.MatchesName(Encoder.Normalize(LicenseStore.SelectNamePart(file, 487, 475), 170, 246), StringDecoder.ResolveString(1296867188), 294, 257))
                {
                    continue;
                }
                string fullPath = ScriptHost.GetFullPath(file, 371, 323);
                if (this.Exists(item => item.Path == fullPath))
                {
                    continue;
                }
                ScriptRunner script = new ScriptRunner(fullPath, this, python);
                this.Add(script);
            }
            DirectoryInfo[] subdirectories = RecordListParser.GetSubdirectories(folder, 404, 507);
            for (int j = 0; j < subdirectories.Length; j++)
            {
                DirectoryInfo subdirectory = subdirectories[j];
                this.LoadScripts(subdirectory.FullName);
            }
        }

        /// <summary>
        /// Looks entries up by the module name derived from path, not by the full path. If an entry
        /// with that module name already exists it is returned and path is not added. Created is
        /// raised only when a new entry is added.
        /// </summary>
        public ScriptRunner GetOrAddScript(string path)
        {
            if (this.FindScript(PathHelper.GetModuleName(path)) == null)
            {
                ScriptRunner script = new ScriptRunner(path, this, python);
                this.Add(script);
                FileSystemEventArgs args = new FileSystemEventArgs(WatcherChangeTypes.Created, script.Path, script.ModuleName);
                this.OnCreated(args);
                return script;
            }
            return this.FindScript(PathHelper.GetModuleName(path));
        }

        /// <summary>
        /// The two int arguments are ignored; the result is simply rectangle.Contains(x, y).
        /// </summary>
        internal static bool RectangleContains(ref System.Drawing.Rectangle rectangle, int x, int y, int key1, int key2)
        {
            return rectangle.Contains(x, y);
        }

        /// <summary>
        /// Returns the control's FontSize; key1 and key2 are ignored.
        /// </summary>
        internal static double GetFontSize(System.Windows.Controls.Control control, int key1, int key2)
        {
            return control.FontSize;
        }

        /// <summary>
        /// Shows text in a Windows Forms message box and returns the button the user chose; key1
        /// and key2 are ignored.
        /// </summary>
        internal static System.Windows.Forms.DialogResult ShowMessage(string text, int key1, int key2)
        {
            return System.Windows.Forms.MessageBox.Show(text);
        }

        /// <summary>
        /// Returns text.Length, so a null text throws NullReferenceException; key1 and key2 are
        /// ignored.
        /// </summary>
        internal static int GetTextLength(string text, int key1, int key2)
        {
            return text.Length;
        }
    }
}
