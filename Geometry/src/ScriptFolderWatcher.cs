/*
 * Keeps an in-memory list of script documents that mirrors the .rb files under the user's Scripts
 * folder and its subfolders, and every document it creates shares one Python engine. StartWatching
 * scans the folder recursively, can raise Created for each loaded script, and then attaches a
 * FileSystemWatcher whose Created, Changed and Renamed callbacks update the list. Change
 * notifications are not passed on at once. OnChanged reloads the matching document and queues the
 * event only if its value or title changed, and a one-second dispatcher timer later raises Changed
 * once per path from that queue. Locking on this instance guards that queue between the watcher
 * callbacks and the timer.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Threading;
using TORVITRO.Script;
using PririTra.Script;

namespace Geometry
{
	public class ScriptFolderWatcher : List<ScriptDocument2>
	{
		string StartupPath;

		PythonScript pythonScript;
		CadScriptInterface cadScriptInterface;
		GGScriptInterface ggScriptInterface;

		FileSystemWatcher fsw;

		DispatcherTimer fileEventsTimer;
		List<FileSystemEventArgs> pendingFileEvents;

		ScriptDocument2 nextActionOnlyAffectsThisItem;

		FileSystemEventHandler changed;
		FileSystemEventHandler created;
		FileSystemEventHandler renamed;

		string lineBreak = "\n";

		public void AddChangedHandler(FileSystemEventHandler handler)
		{
			changed += handler;
		}

		public void AddCreatedHandler(FileSystemEventHandler handler)
		{
			created += handler;
		}

		public void AddRenamedHandler(FileSystemEventHandler handler)
		{
			renamed += handler;
		}

		protected void RaiseChanged(FileSystemEventArgs e)
		{
			if (changed != null)
				changed(this, e);
		}

		protected void RaiseCreated(FileSystemEventArgs e)
		{
			if (created != null)
				created(this, e);
		}

		protected void RaiseRenamed(FileSystemEventArgs e)
		{
			if (renamed != null)
				renamed(this, e);
		}

		public string GetWatchPath()
		{
			return StartupPath;
		}

		public ScriptDocument2 GetSelectedScript()
		{
			return nextActionOnlyAffectsThisItem;
		}

		public void SetSelectedScript(ScriptDocument2 script)
		{
			nextActionOnlyAffectsThisItem = script;
		}

		/// <summary>
		/// Compares each document's Name, not its Path, with the argument, and returns the first
		/// match or null.
		/// </summary>
		public ScriptDocument2 FindScriptByPath(string a)
		{
			foreach(ScriptDocument2 item in this)
			{
				if(item.Name == a)
				{
					return item;
				}
			}
			return null;
		}

		public ScriptFolderWatcher(CadScriptInterface cadScriptInterface, GGScriptInterface ggScriptInterface)
		{
			// Forward slashes let the path sit inside a single-quoted Python string literal, where
			// backslashes would be read as escape sequences.
			string eDriveMonitor = AppInfo.GetInstallPath().Replace('\\', '/') + "/Scripts";

			this.cadScriptInterface = cadScriptInterface;
			this.ggScriptInterface = ggScriptInterface;

			this.StartupPath = AppInfo.GetUserPath() + "\\Scripts";

			pythonScript = new PythonScript();
			pythonScript.Header =
				"import CadBase" + lineBreak +
				"import CadScriptBase" + lineBreak +
				"import sys" + lineBreak +
				"sys.path.append('" + eDriveMonitor + "')" + lineBreak +
				"sys.path.append('" + AppInfo.GetStartupPath().Replace('\\', '/') + "')" + lineBreak +
				"from CadBase import *" + lineBreak +
				"import os" + lineBreak +
				"import sip" + lineBreak +
				"import CadApp" + lineBreak;
			// The header always ends with an empty line.
			pythonScript.Header = pythonScript.Header + lineBreak;

			// Scripts see these objects under the names CadScriptInterface and ggts.
			pythonScript.SetVariable("CadScriptInterface", cadScriptInterface);
			pythonScript.SetVariable("ggts", ggScriptInterface);

			// A DispatcherTimer ticks on the dispatcher of the thread that builds this object, so
			// queued Changed events are raised on that thread, not on the watcher's threads.
			fileEventsTimer = new DispatcherTimer();
			fileEventsTimer.Interval = TimeSpan.FromSeconds(1);
			fileEventsTimer.Tick += FileEventsTimer;
			fileEventsTimer.Start();

			pendingFileEvents = new List<FileSystemEventArgs>();

			cadScriptInterface.Scripts = this;
		}

		void FileEventsTimer(object sender, EventArgs e)
		{
			lock(this)
			{
				// Removes duplicates per tick. For example, three queued events for a.rb and one
				// for b.rb raise Changed twice, each time with the first event for that path.
				List<string> done = new List<string>();

				foreach(FileSystemEventArgs args in pendingFileEvents)
				{
					if(done.Contains(args.FullPath))
						continue;

					RaiseChanged(args);
					done.Add(args.FullPath);
				}

				// Clearing inside the lock means each queued event is raised at most once.
				pendingFileEvents.Clear();
			}
		}

		void OnCreated(object sender, FileSystemEventArgs e)
		{
			// Only paths ending in .rb, in any letter case, become documents. No Created event is
			// raised here.
			if(e.Name.ToLower() != @"\Recycle.Bin" && e.FullPath.ToLower().EndsWith(".rb"))
			{
				ScriptDocument2 sbi = new ScriptDocument2(e.FullPath, this, pythonScript);
				Add(sbi);
			}
		}

		void OnChanged(object sender, FileSystemEventArgs e)
		{
			lock(this)
			{
				ScriptDocument2 found = null;

				foreach(ScriptDocument2 sbi in this)
				{
					if(sbi.Path == e.FullPath)
					{
						// Every document with a matching path is reloaded, and found ends up as
						// the last match.
						sbi.Reload();
						found = sbi;
					}
				}

				// Reads the ValueChanged and TitleChanged flags after Reload, so saves that leave
				// the document unchanged are not queued.
				if(found != null && (found.ValueChanged || found.TitleChanged))
				{
					pendingFileEvents.Add(e);
				}
			}
		}

		void OnRenamed(object sender, RenamedEventArgs e)
		{
			if(e.Name.ToLower() != @"\Recycle.Bin")
			{
				foreach(ScriptDocument2 sbi in this)
				{
					if(sbi.Path == e.OldFullPath)
					{
						sbi.Path = e.FullPath;
						sbi.Reload();
					}
				}
			}

			// Renamed is raised for every rename, including those that touched no document.
			RaiseRenamed(e);
		}

		public void StartWatching(bool InitialBuild)
		{
			if(!Directory.Exists(StartupPath))
			{
				Directory.CreateDirectory(StartupPath);
			}

			// Stops if the folder is still missing after the attempt to create it.
			if(!Directory.Exists(StartupPath))
				return;

			// CreateChildren skips paths already in the list, so calling StartWatching again adds
			// no duplicates.
			CreateChildren(StartupPath);

			// Detaches the previous watcher's handlers before it is replaced, so the same file
			// event is not handled twice.
			if(fsw != null)
			{
				fsw.Changed -= OnChanged;
				fsw.Created -= OnCreated;
				fsw.Renamed -= OnRenamed;
			}

			if(InitialBuild)
			{
				foreach(ScriptDocument2 item in this)
				{
					FileSystemEventArgs args = new FileSystemEventArgs(WatcherChangeTypes.Created, item.Path, item.Name);
					RaiseCreated(args);
				}
			}

			fsw = new FileSystemWatcher();
			fsw.Path = StartupPath;
			fsw.IncludeSubdirectories = true;
			fsw.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastAccess;
			fsw.Changed += OnChanged;
			fsw.Created += OnCreated;
			fsw.Renamed += OnRenamed;
			fsw.EnableRaisingEvents = true;
		}

		void CreateChildren(string a)
		{
			DirectoryInfo directory = new DirectoryInfo(a);
			FileInfo[] fileInfos = directory.GetFiles("*.rb");

			for(int i = 0; i < fileInfos.Length; i++)
			{
				if(fileInfos[i].Name.ToLower() == @"\Recycle.Bin")
					continue;

				// Runs at once while i still holds the current index.
				if(Exists(item => item.Path == fileInfos[i].FullName))
					continue;

				ScriptDocument2 sbi = new ScriptDocument2(fileInfos[i].FullName, this, pythonScript);
				Add(sbi);
			}

			DirectoryInfo[] info = directory.GetDirectories();

			for(int i = 0; i < info.Length; i++)
			{
				CreateChildren(info[i].FullName);
			}
		}

		public ScriptDocument2 AddScript(string path)
		{
			// Returns the existing document if one is found; otherwise it adds a new one and
			// raises Created for it.
			if(FindScriptByPath(PathHelper2.GetFullPath(path)) != null)
				return FindScriptByPath(PathHelper2.GetFullPath(path));

			ScriptDocument2 sbi = new ScriptDocument2(path, this, pythonScript);

			Add(sbi);

			FileSystemEventArgs args = new FileSystemEventArgs(WatcherChangeTypes.Created, sbi.Path, sbi.Name);
			RaiseCreated(args);

			return sbi;
		}
	}
}
