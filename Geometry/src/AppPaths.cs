global using AppEnvironment = Geometry.AppPaths;
global using AppInfo = Geometry.AppPaths;

using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace Geometry
{
	/// <summary>
	/// The program's names and folders, its text encoding, and the process-wide flags and
	/// Begin/End brackets the code sets around its work. The folders are built from the vendor and
	/// application names set at start-up and have no trailing separator, except GetWorkDir.
	/// The older main windows reach the same under the name AppInfo (and AppEnvironment).
	/// </summary>
	public static class AppPaths
	{
		private static string applicationName = Assembly.GetExecutingAssembly().GetName().Name;
		private static string vendorName = applicationName;
		private static string productName;
		private static string versionName;
		private static string executablePath;
		private static string dataFolder;
		private static string installFolder;
		private static string userFolder;
		private static string settingsFolder;
		private static string legacyFolder;
		private static string rootFolder;
		private static string tempFolder;

		private static bool busy;
		private static bool modified;
		private static bool echoInput;
		private static bool loading;
		private static bool active;
		private static bool generating;
		private static bool restoring;
		private static bool saving;
		private static bool readOnly;
		private static bool portable;
		private static bool changed;
		private static bool autoSave;
		private static bool locked;
		private static bool canEdit;
		private static bool canceled;
		private static bool initialized;
		private static bool cancelRequested;
		private static bool aborted;
		private static bool processing;
		private static bool suspended;
		private static bool layoutLoading;
		private static bool stopRequested;
		private static bool inputEnabled;
		private static bool captureEnabled;
		private static bool logging;

		private static int updateDepth;
		private static int stateDepth;
		private static int waitDepth;
		private static int editDepth;
		private static int refreshDepth;
		private static int fileUpdateDepth;
		private static int accessDepth;
		private static int loadDepth;
		private static int scriptCallDepth;
		private static int suspendDepth;
		private static int watcherDepth;
		private static int importDepth;
		private static int operationDepth;
		private static int argumentsDepth;
		private static int checkDepth;
		private static int runDepth;
		private static int batchDepth;
		private static int scriptDepth;
		private static int formattingDepth;
		private static int dialogDepth;
		private static readonly object settingsLock = new object();

		static AppPaths()
		{
			Initialize();
		}

		/// <summary>
		/// Builds the folders from the current vendor and application names.
		/// </summary>
		public static void Initialize()
		{
			installFolder = AppDomain.CurrentDomain.BaseDirectory;
			userFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), vendorName, applicationName);
			settingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), vendorName, applicationName);
			legacyFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), applicationName);
			rootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), vendorName);
			tempFolder = Path.Combine(Path.GetTempPath().TrimEnd('\\', '/'), applicationName);
			if (dataFolder == null)
				dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), vendorName, applicationName);
			initialized = true;
		}

		public static void EnsureFolders()
		{
			Directory.CreateDirectory(userFolder);
			Directory.CreateDirectory(settingsFolder);
			Directory.CreateDirectory(dataFolder);
		}

		public static void CreateSettingsFolder(bool overwrite)
		{
			Directory.CreateDirectory(settingsFolder);
		}

		public static void CreateDataFolder(bool overwrite)
		{
			Directory.CreateDirectory(dataFolder);
		}

		// Names

		public static void SetApplicationName(string name)
		{
			applicationName = name;
			Initialize();
		}

		public static void SetVendorName(string name)
		{
			vendorName = name;
			Initialize();
		}

		public static void SetProductName(string name)
		{
			productName = name;
		}

		public static void SetVersionName(string name)
		{
			versionName = name;
		}

		public static void SetCompany(string name)
		{
			SetVendorName(name);
		}

		public static void SetProduct(string name)
		{
			SetApplicationName(name);
		}

		public static void SetExecutablePath(string path)
		{
			executablePath = path;
		}

		public static string ApplicationName()
		{
			return applicationName;
		}

		public static string GetModuleName()
		{
			return applicationName;
		}

		public static string DefaultName()
		{
			return applicationName;
		}

		public static string GetFolderName()
		{
			return applicationName;
		}

		public static string GetLogName()
		{
			return applicationName;
		}

		public static string GetProductName()
		{
			return productName ?? applicationName;
		}

		public static string GetName()
		{
			return GetProductName();
		}

		public static string GetExecutableName()
		{
			return Path.GetFileNameWithoutExtension(GetExecutablePath());
		}

		/// <summary>The command line the program was started with; windows test it for their options.</summary>
		public static string GetEdition()
		{
			return Environment.CommandLine;
		}

		/// <summary>The name of this run's log: the user and the day it started.</summary>
		public static string GetSessionName()
		{
			return Environment.UserName + "_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
		}

		public static string Title()
		{
			return GetProductName();
		}

		public static string GetTitle()
		{
			return GetProductName();
		}

		public static string GetVersion()
		{
			return versionName ?? Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		public static string GetVersionText()
		{
			return GetVersion();
		}

		public static string BuildTag
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version.Build.ToString(); }
		}

		public static string GetExecutablePath()
		{
			return executablePath ?? Assembly.GetExecutingAssembly().Location;
		}

		public static string Resolve(string value, string fallback)
		{
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		public static string Coalesce(string value, string fallback)
		{
			return Resolve(value, fallback);
		}

		// Install folder: where the program and the files it ships with lie.

		public static string GetInstallFolder() { return installFolder; }
		public static string InstallDirectory() { return installFolder; }
		public static string GetBaseDirectory() { return installFolder; }
		public static string BaseDirectory() { return installFolder; }
		public static string GetBaseFolder() { return installFolder; }
		public static string GetBasePath() { return installFolder; }
		public static string GetProgDir() { return installFolder; }
		public static string GetApplicationFolder() { return installFolder; }
		public static string GetApplicationDirectory() { return installFolder; }
		public static string GetAppDirectory() { return installFolder; }
		public static string GetApplicationPath() { return installFolder; }
		public static string GetModulePath() { return installFolder; }
		public static string GetLibraryDirectory() { return installFolder; }
		public static string GetDirectory() { return installFolder; }
		public static string GetRootPath() { return installFolder; }
		public static string GetLanguageFolder() { return Path.Combine(installFolder, "Languages"); }
		public static string GetInstallPath() { return installFolder; }
		public static string GetAppFolder() { return installFolder; }
		public static string GetStartupPath() { return installFolder; }
		public static string GetDefaultPath() { return installFolder; }

		public static string GetLanguageFile()
		{
			return Path.Combine(installFolder, applicationName + ".lng");
		}

		public static string DefaultSettingsFilePath()
		{
			return Path.Combine(installFolder, applicationName + ".xml");
		}

		// Data folder: the shared working data, which the user may move.

		public static string GetDataFolder() { return dataFolder; }
		public static string GetDataDirectory() { return dataFolder; }
		public static string DataDirectory() { return dataFolder; }
		public static string DataFolder() { return dataFolder; }
		public static string GetDataPath() { return dataFolder; }
		public static string CommonDataFolder() { return dataFolder; }
		public static string GetDefaultFolder() { return dataFolder; }
		public static string DefaultDirectory() { return dataFolder; }
		public static string GetCncFolder() { return dataFolder; }
		public static string GetScriptFolder() { return dataFolder; }
		public static string GetScriptDirectory() { return dataFolder; }
		public static string GetToolsDirectory() { return dataFolder; }
		public static string GetImageFolder() { return dataFolder; }
		public static string PlugInPath() { return dataFolder; }
		public static string CacheFolder() { return dataFolder; }
		public static string GetCacheFolder() { return dataFolder; }
		public static string CurrentDataFolder() { return dataFolder; }
		/// <summary>The folder the dock layout is saved to at exit; the start reads it from GetDataDirectory.</summary>
		public static string DataFolderPath() { return dataFolder; }
		public static string GetLibraryFolder() { return dataFolder; }
		public static string ImageFolder() { return dataFolder; }
		public static string GetImagesPath() { return dataFolder; }

		public static void SetDataFolder(string folder)
		{
			dataFolder = folder;
		}

		public static void SetDataFolder(string folder, string subFolder)
		{
			dataFolder = Path.Combine(folder, subFolder);
		}

		public static void SetDataPath(string folder)
		{
			dataFolder = folder;
		}

		public static void ChangeDataFolder(string folder)
		{
			dataFolder = folder;
		}

		// User folder: the user's own documents.

		public static string GetUserFolder() { return userFolder; }
		public static string UserDirectory() { return userFolder; }
		public static string GetUserDataPath() { return userFolder; }
		public static string GetUserDataFolder() { return userFolder; }
		public static string UserDataFolder() { return userFolder; }
		public static string GetDocumentsPath() { return userFolder; }
		public static string GetDocumentsFolder() { return userFolder; }
		public static string GetAppDataPath() { return userFolder; }
		public static string Ⴃ() { return userFolder; }
		public static string GetUserPath() { return userFolder; }
		public static string GetUserDirectory() { return userFolder; }

		public static string GetWorkDir()
		{
			return userFolder + Path.DirectorySeparatorChar;
		}

		public static string GetLogFile()
		{
			return Path.Combine(userFolder, applicationName + ".log");
		}

		// Settings folder: per-user settings and layout.

		public static string GetSettingsFolder() { return settingsFolder; }
		public static string SettingsFolder() { return settingsFolder; }
		public static string GetSettingsPath() { return settingsFolder; }
		public static string GetSettingsDirectory() { return settingsFolder; }
		public static string GetConfigPath() { return settingsFolder; }
		public static string ConfigDirectory() { return settingsFolder; }
		public static string GetPath() { return settingsFolder; }

		public static string SettingsFilePath()
		{
			return Path.Combine(settingsFolder, applicationName + ".xml");
		}

		public static string MarkerFile()
		{
			return Path.Combine(settingsFolder, applicationName + ".ini");
		}

		public static string AlternateMarkerFile()
		{
			return Path.Combine(legacyFolder, applicationName + ".ini");
		}

		/// <summary>
		/// Moves the settings folder to the given one (until the names change again).
		/// </summary>
		public static void SetSettingsPath(string path)
		{
			settingsFolder = path;
		}

		/// <summary>Creates the data folder when it does not exist yet.</summary>
		public static void LoadPaths()
		{
			Directory.CreateDirectory(dataFolder);
		}

		// Other folders

		public static string GetLegacyFolder() { return legacyFolder; }
		public static string GetLegacyDirectory() { return legacyFolder; }
		public static string GetLegacyDataFolder() { return legacyFolder; }
		public static string GetRootFolder() { return rootFolder; }
		public static string RootDirectory() { return rootFolder; }
		public static string GetTempFolder() { return tempFolder; }
		public static string GetTempDirectory() { return tempFolder; }
		public static string GetTempPath() { return tempFolder; }

		/// <summary>A new file name in the temporary folder.</summary>
		public static string GetTempFileName()
		{
			return Path.Combine(tempFolder, Guid.NewGuid().ToString());
		}

		/// <summary>Removes the temporary folder of this run.</summary>
		public static void Cleanup()
		{
			if (Directory.Exists(tempFolder))
				Directory.Delete(tempFolder, true);
		}

		// Text encoding and culture

		public static Encoding GetEncoding() { return Encoding.Default; }
		public static Encoding DefaultEncoding() { return Encoding.Default; }
		public static Encoding GetDefaultEncoding() { return Encoding.Default; }
		public static Encoding GetTextFileEncoding() { return Encoding.Default; }
		public static Encoding FileEncoding() { return Encoding.Default; }
		public static Encoding TextEncoding() { return Encoding.Default; }
		public static Encoding AnsiEncoding() { return Encoding.Default; }
		public static Encoding SystemEncoding() { return Encoding.Default; }

		public static CultureInfo GetCulture()
		{
			return CultureInfo.CurrentCulture;
		}

		public static string GetLanguage()
		{
			return CultureInfo.CurrentUICulture.Name;
		}

		// Shutdown state: the wait loops that ask these end once the application shuts down.

		private static bool ShutdownStarted()
		{
			return Application.Current == null || Application.Current.Dispatcher.HasShutdownStarted;
		}

		public static bool IsShuttingDown() { return ShutdownStarted(); }
		public static bool IsExiting() { return ShutdownStarted(); }
		public static bool IsStopRequested() { return ShutdownStarted(); }
		public static bool IsSimplified() { return ShutdownStarted(); }
		public static bool HasShutdownStarted() { return ShutdownStarted(); }
		public static bool IsProcessing() { return !ShutdownStarted(); }
		public static bool IsClosing() { return ShutdownStarted(); }

		public static bool IsUiThread()
		{
			return Application.Current != null && Application.Current.Dispatcher.CheckAccess();
		}

		// Flags

		public static void SetBusy(bool value) { busy = value; }
		public static void SetModified(bool value) { modified = value; }
		public static void SetEchoInput(bool value) { echoInput = value; }
		public static void SetLoading(bool value) { loading = value; }
		public static void SetActive(bool value) { active = value; }
		public static void SetGenerating(bool value) { generating = value; }
		public static void SetRestoring(bool value) { restoring = value; }
		public static void SetSaving(bool value) { saving = value; }
		public static void SetReadOnly(bool value) { readOnly = value; }
		public static void SetPortable(bool value) { portable = value; }
		public static void SetChanged(bool value) { changed = value; }
		public static void SetAutoSave(bool value) { autoSave = value; }
		public static void SetLocked(bool value) { locked = value; }
		public static void SetCanEdit(bool value) { canEdit = value; }
		public static void SetCanceled(bool value) { canceled = value; }
		public static void SetInitialized(bool value) { initialized = value; }
		public static void SetCancelRequested(bool value) { cancelRequested = value; }
		public static bool IsCancelRequested() { return cancelRequested; }
		public static void SetAborted(bool value) { aborted = value; }
		public static void SetProcessing(bool value) { processing = value; }
		public static void SetSuspended(bool value) { suspended = value; }
		public static void SetLayoutLoading(bool value) { layoutLoading = value; }
		public static void SetStopRequested(bool value) { stopRequested = value; }
		public static void SetInputEnabled(bool value) { inputEnabled = value; }
		public static void SetCaptureEnabled(bool value) { captureEnabled = value; }
		public static void EnableLogging(bool value) { logging = value; }
		public static void EnableAutoSave(bool value) { autoSave = value; }

		// Begin/End brackets: each pair counts how deep the calls are nested.

		private static void Enter(ref int depth) { depth++; }
		private static void Leave(ref int depth) { if (depth > 0) depth--; }

		public static void BeginUpdate() { Enter(ref updateDepth); }
		public static void EndUpdate() { Leave(ref updateDepth); }
		public static void BeginUpdate(bool wait) { Enter(ref updateDepth); }
		public static void EndUpdate(bool wait) { Leave(ref updateDepth); }
		public static void BeginState(bool wait) { Enter(ref stateDepth); }
		public static void EndState(bool wait) { Leave(ref stateDepth); }
		public static void FinishState(bool wait) { Leave(ref stateDepth); }
		public static void BeginWait(bool wait) { Enter(ref waitDepth); }
		public static void EndWait(bool wait) { Leave(ref waitDepth); }
		public static void BeginEdit(bool wait) { Enter(ref editDepth); }
		public static void EndEdit(bool wait) { Leave(ref editDepth); }
		public static void SuspendRefresh(bool wait) { Enter(ref refreshDepth); }
		public static void ResumeRefresh(bool wait) { Leave(ref refreshDepth); }
		public static void BeginFileUpdate(bool wait) { Enter(ref fileUpdateDepth); }
		public static void EndFileUpdate(bool wait) { Leave(ref fileUpdateDepth); }
		public static void BeginAccess(bool wait) { Enter(ref accessDepth); }
		public static void EndAccess(bool wait) { Leave(ref accessDepth); }
		public static void BeginLoad(bool wait) { Enter(ref loadDepth); }
		public static void EndLoad(bool wait) { Leave(ref loadDepth); }
		public static void BeginScriptCall(bool wait) { Enter(ref scriptCallDepth); }
		public static void EndScriptCall(bool wait) { Leave(ref scriptCallDepth); }
		public static void Suspend(bool wait) { Enter(ref suspendDepth); }
		public static void Resume(bool wait) { Leave(ref suspendDepth); }
		public static void SuspendWatcher(bool wait) { Enter(ref watcherDepth); }
		public static void ResumeWatcher(bool wait) { Leave(ref watcherDepth); }
		public static void BeginImport(bool wait) { Enter(ref importDepth); }
		public static void EndImport(bool wait) { Leave(ref importDepth); }
		public static void BeginOperation(bool wait) { Enter(ref operationDepth); }
		public static void EndOperation(bool wait) { Leave(ref operationDepth); }
		public static void BeginArguments(bool wait) { Enter(ref argumentsDepth); }
		public static void EndArguments(bool wait) { Leave(ref argumentsDepth); }
		public static void EnterCheck(bool wait) { Enter(ref checkDepth); }
		public static void LeaveCheck(bool wait) { Leave(ref checkDepth); }
		public static void BeginRun(bool wait) { Enter(ref runDepth); }
		public static void EndRun(bool wait) { Leave(ref runDepth); }
		public static void BeginBatch(bool wait) { Enter(ref batchDepth); }
		public static void EndBatch(bool wait) { Leave(ref batchDepth); }
		public static void SuspendUpdates(bool wait = false) { Enter(ref suspendDepth); }
		public static void ResumeUpdates(bool wait = false) { Leave(ref suspendDepth); }
		public static void EnterScript(bool wait = false) { Enter(ref scriptDepth); }
		public static void LeaveScript(bool wait = false) { Leave(ref scriptDepth); }
		public static void BeginFormatting(bool wait = false) { Enter(ref formattingDepth); }
		public static void EndFormatting(bool wait = false) { Leave(ref formattingDepth); }
		public static void BeginDialog(bool wait = false) { Enter(ref dialogDepth); }
		public static void EndDialog(bool wait = false) { Leave(ref dialogDepth); }

		/// <summary>
		/// Guards the settings file while it is read or written.
		/// </summary>
		public static void AcquireSettingsLock(bool wait)
		{
			System.Threading.Monitor.Enter(settingsLock);
		}

		public static void ReleaseSettingsLock(bool wait)
		{
			System.Threading.Monitor.Exit(settingsLock);
		}

		// Saving at close

		public static void SaveSettings()
		{
			FontFactory.Api.Save();
		}

		public static void SaveRecentFiles()
		{
			FontFactory.Api.Save();
		}

		public static void SaveTools()
		{
			if (ToolLibrary.Instance != null)
				ToolLibrary.Instance.SaveTools();
		}

		public static void SaveOptions()
		{
			if (PropertyBag2.Instance != null)
				PropertyBag2.Instance.Save();
		}

		public static void SaveState()
		{
			if (PropertyBag2.Instance != null)
				PropertyBag2.Instance.Save();
		}

		public static void SaveHistory()
		{
			if (PropertyBag2.Instance != null)
				PropertyBag2.Instance.Save();
		}

		public static void ReleaseMemory()
		{
			GC.Collect();
		}

		public static void FreeMemory()
		{
			GC.Collect();
		}

		/// <summary>
		/// Makes WPF ask the commands again whether they can run.
		/// </summary>
		public static void Refresh()
		{
			CommandManager.InvalidateRequerySuggested();
		}
	}
}
