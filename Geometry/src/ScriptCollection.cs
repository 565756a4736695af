/*
 * Keeps a live list of script hosts for every .sln file under the application's Scripts data
 * folder, and shares one Python engine among them. The constructor builds that engine's header and
 * its host variables, and starts a one-second dispatcher timer. StartWatching then scans the
 * folder tree and attaches a FileSystemWatcher. Watcher callbacks reload the matching hosts and
 * queue change events under a lock on this collection. The timer drains the queue on the
 * dispatcher thread and raises one Changed notification per distinct path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using PririTra.Script;
using TORVITRO.Script;

namespace Geometry
{
    /// <summary>
    /// The list itself holds the scripts, so the inherited indexer, Count and enumeration work
    /// directly on the loaded hosts.
    /// </summary>
    [DefaultMember("Item")]
    public class ScriptCollection : List<ScriptHost2>
    {
        /// <summary>
        /// Built once in the constructor from the data directory plus "Scripts"; no separator is
        /// inserted between them.
        /// </summary>
        string folderPath;
        string headerText = "Scripts";
        PythonScript python;
        CadScriptInterface cadInterface;
        GGScriptInterface scriptInterface;
        FileSystemWatcher watcher;
        DispatcherTimer timer;
        /// <summary>
        /// Filled by watcher callbacks and emptied by the timer tick; both touch it only while
        /// holding the monitor on this collection.
        /// </summary>
        List<FileSystemEventArgs> pendingChanges;
        /// <summary>
        /// Plain storage for the caller's current choice; nothing in this class reads or changes
        /// it.
        /// </summary>
        ScriptHost2 selectedScript;
        /// <summary>
        /// Multicast subscriber lists, one per notification kind, extended only through the
        /// Add*Handler methods below.
        /// </summary>
        FileSystemEventHandler changedHandlers;
        FileSystemEventHandler createdHandlers;
        FileSystemEventHandler deletedHandlers;
        /// <summary>
        /// Lock-free subscribe: it combines the handler with the list it read and swaps the result
        /// in only if the field still holds that list, otherwise it retries with the newer value so
        /// that concurrent adds are not lost.
        /// </summary>
        public void AddChangedHandler(FileSystemEventHandler handler)
        {
            FileSystemEventHandler current = this.changedHandlers;
            FileSystemEventHandler comparand;
            do
            {
                comparand = current;
                current = Interlocked.CompareExchange<FileSystemEventHandler>(ref this.changedHandlers, (FileSystemEventHandler)Delegate.Combine(comparand, handler), comparand);
            }
            while (current != comparand);
        }
        public void AddCreatedHandler(FileSystemEventHandler handler)
        {
            FileSystemEventHandler current = this.createdHandlers;
            FileSystemEventHandler comparand;
            do
            {
                comparand = current;
                current = Interlocked.CompareExchange<FileSystemEventHandler>(ref this.createdHandlers, (FileSystemEventHandler)Delegate.Combine(comparand, handler), comparand);
            }
            while (current != comparand);
        }
        public void AddDeletedHandler(FileSystemEventHandler handler)
        {
            FileSystemEventHandler current = this.deletedHandlers;
            FileSystemEventHandler comparand;
            do
            {
                comparand = current;
                current = Interlocked.CompareExchange<FileSystemEventHandler>(ref this.deletedHandlers, (FileSystemEventHandler)Delegate.Combine(comparand, handler), comparand);
            }
            while (current != comparand);
        }
        /// <summary>
        /// Invoked from the timer tick, so subscribers run on the dispatcher thread with the
        /// collection as sender.
        /// </summary>
        protected void OnChanged(FileSystemEventArgs e)
        {
            if (this.changedHandlers != null)
            {
                this.changedHandlers(this, e);
            }
        }
        protected void OnCreated(FileSystemEventArgs e)
        {
            if (this.createdHandlers != null)
            {
                this.createdHandlers(this, e);
            }
        }
        protected void OnDeleted(FileSystemEventArgs e)
        {
            if (this.deletedHandlers != null)
            {
                this.deletedHandlers(this, e);
            }
        }
        public string FolderPath
        {
            get
            {
                return this.folderPath;
            }
        }
        public ScriptHost2 SelectedScript
        {
            get
            {
                return this.selectedScript;
            }
            set
            {
                this.selectedScript = value;
            }
        }
        /// <summary>
        /// A linear search that returns the first host whose ModuleName matches exactly, or null
        /// when there is none.
        /// </summary>
        public ScriptHost2 FindScript(string name)
        {
            foreach (ScriptHost2 script in this)
            {
                if (script.ModuleName == name)
                {
                    return script;
                }
            }
            return null;
        }
        public ScriptCollection(CadScriptInterface cadInterface, GGScriptInterface scriptInterface)
        {
            // Library directory with backslashes turned into forward slashes, inserted into the
            // Python path lines of the header below.
            string text = AppPaths.GetLibraryDirectory().Replace('\\', '/') + StringDecoder.DecodeText(1401823178);
            this.cadInterface = cadInterface;
            this.scriptInterface = scriptInterface;
            this.folderPath = AppPaths.GetDataDirectory() + "Scripts";
            this.python = new PythonScript();
            // The header is a Python prologue for the shared engine: it extends sys.path, imports
            // the application and interface modules, and defines an IsType helper that matches a
            // class name against an object's MRO.
            this.python.Header = string.Concat(new string[]
            {
                "import sys\nsys.path.append(r'",
                this.headerText,
                StringDecoder.DecodeText(1401823179),
                this.headerText,
                "')\nsys.path.append(r'",
                text,
                StringDecoder.DecryptString4(1188681425),
                this.headerText,
                "')\nimport ",
                AppPaths.GetModuleName(),
                "\nimport cad\nimport cad_interface as Cad\nimport scripts\nimport scripts_interface as Files\nimport configparser\nimport inspect\nimport imp\ndef IsType(a,b):\n   if b in [x.__name__ for x in a.__class__.__mro__]:\n        return True\n   return False",
                this.headerText,
                StringDecoder.DecodeString4(978986510),
                this.headerText,
                StringDecoder.DecodeString(1390533615),
                this.headerText,
                StringDecoder.ResolveCachedString(1265196602),
                this.headerText,
                StringDecoder.DecodeText(1401823180),
                this.headerText,
                StringDecoder.DecryptString4(1188681424),
                this.headerText
            });
            this.python.Header = this.python.Header + this.headerText;
            // Scripts reach the CAD interface as Shapes and the file interface as Files.
            this.python.SetVariable("Shapes", cadInterface);
            this.python.SetVariable("Files", scriptInterface);
            // The timer is created on the constructing thread, so its ticks run on that thread's
            // dispatcher.
            this.timer = new DispatcherTimer();
            this.timer.Interval = TimeSpan.FromSeconds(1.0);
            this.timer.Tick += new EventHandler(this.OnTimerTick);
            this.timer.Start();
            this.pendingChanges = new List<FileSystemEventArgs>();
            // Back-reference so that the CAD interface can reach this collection.
            cadInterface.Scripts = this;
        }
        /// <summary>
        /// Holds the lock while it dispatches, so a watcher callback that fires at the same time
        /// waits. Example: a.sln, a.sln, b.sln queued in one second gives two OnChanged calls, for
        /// the first a.sln event and for b.sln.
        /// </summary>
        void OnTimerTick(object sender, EventArgs e)
        {
            bool flag = false;
            try
            {
                Monitor.Enter(this, ref flag);
                List<string> list = new List<string>();
                foreach (FileSystemEventArgs change in this.pendingChanges)
                {
                    if (!list.Contains(change.FullPath))
                    {
                        this.OnChanged(change);
                        list.Add(change.FullPath);
                    }
                }
                this.pendingChanges.Clear();
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(this);
                }
            }
        }
        void OnFileCreated(object sender, FileSystemEventArgs e)
        {
            // Only .sln files are taken, compared without regard to case, and py3doc.sln is
            // excluded, the same rule as ScanDirectory.
            if (System.IO.Path.GetFileName(e.Name).ToLower() != "py3doc.sln" && e.FullPath.ToLower().EndsWith(".sln"))
            {
                ScriptHost2 script = new ScriptHost2(e.FullPath, this, this.python);
                base.Add(script);
            }
        }
        /// <summary>
        /// Every host at the changed path is reloaded. Only the last match decides, by its
        /// ValueAChanged or ValueBChanged flag after reload, whether the event is queued for the
        /// timer.
        /// </summary>
        void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            bool flag = false;
            try
            {
                Monitor.Enter(this, ref flag);
                ScriptHost2 found = null;
                foreach (ScriptHost2 script in this)
                {
                    if (script.FilePath == e.FullPath)
                    {
                        script.Reload();
                        found = script;
                    }
                }
                if (found != null && found.ValueAChanged)
                {
                    this.pendingChanges.Add(e);
                }
                else if (found != null && found.ValueBChanged)
                {
                    this.pendingChanges.Add(e);
                }
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(this);
                }
            }
        }
        void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            // A name that is exactly ".sln" skips the path update, but OnDeleted is still raised
            // below with the rename arguments.
            if (e.Name.ToLower() != ".sln")
            {
                using (List<ScriptHost2>.Enumerator enumerator = this.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ScriptHost2 script = enumerator.Current;
                        if (script.FilePath == e.OldFullPath)
                        {
                            // The host moves to the new path and reloads from it.
                            script.FilePath = e.FullPath;
                            script.Reload();
                        }
                    }
                }
            }
            this.OnDeleted(e);
        }
        /// <summary>
        /// Creates the folder if needed, loads the hosts found there, and then replaces any earlier
        /// watcher's subscriptions with a fresh watcher.
        /// </summary>
        public void StartWatching(bool raiseCreated)
        {
            if (!Directory.Exists(this.folderPath))
            {
                Directory.CreateDirectory(this.folderPath);
            }
            // If the folder still does not exist, nothing is scanned and no watcher is set up.
            if (!Directory.Exists(this.folderPath))
            {
                return;
            }
            this.ScanDirectory(this.folderPath);
            if (this.watcher != null)
            {
                // Detaches this collection's handlers from the previous watcher before it is
                // replaced.
                this.watcher.Changed -= new FileSystemEventHandler(this.OnFileChanged);
                this.watcher.Created -= new FileSystemEventHandler(this.OnFileCreated);
                this.watcher.Renamed -= new RenamedEventHandler(this.OnFileRenamed);
            }
            // Lets subscribers learn of every host loaded so far, with the module name in the Name
            // slot of the arguments.
            if (raiseCreated)
            {
                using (List<ScriptHost2>.Enumerator enumerator = this.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ScriptHost2 script = enumerator.Current;
                        FileSystemEventArgs args = new FileSystemEventArgs(WatcherChangeTypes.Created, script.FilePath, script.ModuleName);
                        this.OnCreated(args);
                    }
                }
            }
            this.watcher = new FileSystemWatcher();
            this.watcher.Path = this.folderPath;
            // Subdirectories are watched because ScanDirectory also loads scripts from nested
            // folders.
            this.watcher.IncludeSubdirectories = true;
            this.watcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess);
            this.watcher.Changed += new FileSystemEventHandler(this.OnFileChanged);
            this.watcher.Created += new FileSystemEventHandler(this.OnFileCreated);
            this.watcher.Renamed += new RenamedEventHandler(this.OnFileRenamed);
            this.watcher.EnableRaisingEvents = true;
        }
        /// <summary>
        /// Depth-first walk: the .sln files of a folder are added before those of its subfolders,
        /// so list order follows the directory tree.
        /// </summary>
        void ScanDirectory(string path)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            FileInfo[] files = directoryInfo.GetFiles("*.sln");
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo file = files[i];
                if (file.Name.ToLower() != "py3doc.sln")
                {
                    ScriptHost2 script = new ScriptHost2(file.FullName, this, this.python);
                    base.Add(script);
                }
            }
            DirectoryInfo[] directories = directoryInfo.GetDirectories();
            for (int j = 0; j < directories.Length; j++)
            {
                DirectoryInfo directory = directories[j];
                this.ScanDirectory(directory.FullName);
            }
        }
        /// <summary>
        /// The lookup is by module name, taken from the path through SkipLeadingPart. A new host is
        /// created only on a miss, and subscribers hear of it at once through OnCreated rather than
        /// through the timer.
        /// </summary>
        public ScriptHost2 GetOrAddScript(string path)
        {
            ScriptHost2 script = this.FindScript(StringExtensions2.SkipLeadingPart(path));
            if (script == null)
            {
                script = new ScriptHost2(path, this, this.python);
                base.Add(script);
                FileSystemEventArgs args = new FileSystemEventArgs(WatcherChangeTypes.Created, script.FilePath, script.ModuleName);
                this.OnCreated(args);
            }
            return script;
        }
    }
}
