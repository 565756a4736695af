using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace Geometry
{
    /// <summary>
    /// The program's folders, names and run-time state, under the names the older main windows
    /// use (AppPaths holds the same for MainWindow4). Folders: the install folder is the
    /// program's own; the user folder is under the roaming application data, the data folder
    /// under the user's documents and the legacy folder under the common application data, each
    /// in a folder named after the product. The Begin/End pairs count how deep the program is in
    /// each kind of work; the Set methods keep the state they are given.
    /// </summary>
    public static class AppInfo
    {
        private static string company = string.Empty;
        private static string product = Assembly.GetExecutingAssembly().GetName().Name;
        private static string dataFolder;
        private static string settingsPath;
        private static bool cancelRequested;
        private static int updateDepth;
        private static int suspendDepth;
        private static int scriptCallDepth;
        private static int editDepth;
        private static int scriptDepth;
        private static int formattingDepth;
        private static int waitDepth;
        private static int operationDepth;
        private static int dialogDepth;
        private static int loadDepth;
        private static int importDepth;
        private static bool loading;
        private static bool aborted;
        private static bool processing;
        private static bool busy;
        private static bool suspended;
        private static bool modified;
        private static bool layoutLoading;
        private static bool stopRequested;
        private static bool inputEnabled;
        private static bool captureEnabled;
        private static bool readOnly;
        private static bool portable;
        private static bool logging;
        private static bool autoSave;

        #region Names

        public static void SetCompany(string name)
        {
            company = name;
        }

        public static void SetProduct(string name)
        {
            product = name;
        }

        public static string GetProductName()
        {
            return product;
        }

        public static string GetName()
        {
            return product;
        }

        public static string GetModuleName()
        {
            return Assembly.GetExecutingAssembly().GetName().Name;
        }

        public static string GetExecutableName()
        {
            return Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
        }

        public static string GetVersionText()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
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

        public static string Coalesce(string value, string fallback)
        {
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        public static CultureInfo GetCulture()
        {
            return CultureInfo.CurrentCulture;
        }

        public static string GetLanguage()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        public static Encoding GetEncoding()
        {
            return Encoding.Default;
        }

        public static Encoding GetDefaultEncoding()
        {
            return Encoding.Default;
        }

        public static Encoding ႤႠ()
        {
            return Encoding.Default;
        }

        #endregion

        #region Folders

        private static string ProductFolder(Environment.SpecialFolder root)
        {
            return Path.Combine(Environment.GetFolderPath(root), product);
        }

        public static string GetInstallFolder() { return AppDomain.CurrentDomain.BaseDirectory; }
        public static string GetInstallPath() { return AppDomain.CurrentDomain.BaseDirectory; }
        public static string GetApplicationFolder() { return AppDomain.CurrentDomain.BaseDirectory; }
        public static string GetApplicationPath() { return AppDomain.CurrentDomain.BaseDirectory; }
        public static string GetAppFolder() { return AppDomain.CurrentDomain.BaseDirectory; }
        public static string GetAppDirectory() { return AppDomain.CurrentDomain.BaseDirectory; }
        public static string GetStartupPath() { return AppDomain.CurrentDomain.BaseDirectory; }
        public static string GetBaseDirectory() { return AppDomain.CurrentDomain.BaseDirectory; }
        public static string GetBasePath() { return AppDomain.CurrentDomain.BaseDirectory; }
        public static string GetDirectory() { return AppDomain.CurrentDomain.BaseDirectory; }
        public static string GetDefaultPath() { return AppDomain.CurrentDomain.BaseDirectory; }
        public static string Ⴅ() { return AppDomain.CurrentDomain.BaseDirectory; }

        public static string GetAppDataPath() { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
        public static string GetBaseFolder() { return ProductFolder(Environment.SpecialFolder.ApplicationData); }
        public static string GetUserFolder() { return ProductFolder(Environment.SpecialFolder.ApplicationData); }
        public static string GetUserPath() { return ProductFolder(Environment.SpecialFolder.ApplicationData); }
        public static string GetUserDirectory() { return ProductFolder(Environment.SpecialFolder.ApplicationData); }
        public static string GetUserDataPath() { return ProductFolder(Environment.SpecialFolder.ApplicationData); }
        public static string GetUserDataFolder() { return ProductFolder(Environment.SpecialFolder.ApplicationData); }
        public static string GetSettingsFolder() { return ProductFolder(Environment.SpecialFolder.ApplicationData); }

        public static string GetLegacyFolder() { return ProductFolder(Environment.SpecialFolder.CommonApplicationData); }
        public static string GetLegacyDataFolder() { return ProductFolder(Environment.SpecialFolder.CommonApplicationData); }

        public static void SetDataFolder(string path)
        {
            dataFolder = path;
        }

        public static string GetDataFolder()
        {
            return string.IsNullOrEmpty(dataFolder) ? ProductFolder(Environment.SpecialFolder.MyDocuments) : dataFolder;
        }

        public static string GetDataDirectory() { return GetDataFolder(); }
        public static string GetDataPath() { return GetDataFolder(); }
        public static string GetLibraryFolder() { return GetDataFolder(); }
        public static string ImageFolder() { return GetDataFolder(); }
        public static string GetImagesPath() { return GetDataFolder(); }

        /// <summary>The folder for files of this run that need not be kept.</summary>
        public static string GetTempPath()
        {
            return Path.Combine(Path.GetTempPath(), product);
        }

        /// <summary>A new file name in the temporary folder.</summary>
        public static string Ⴀ()
        {
            return Path.Combine(GetTempPath(), Guid.NewGuid().ToString());
        }

        public static void SetSettingsPath(string path)
        {
            settingsPath = path;
        }

        public static string GetSettingsPath()
        {
            return settingsPath;
        }

        /// <summary>Creates the user and temporary folders that do not exist yet.</summary>
        public static void Initialize()
        {
            Directory.CreateDirectory(GetUserFolder());
            Directory.CreateDirectory(GetTempPath());
        }

        /// <summary>Creates the data folder when it does not exist yet.</summary>
        public static void LoadPaths()
        {
            Directory.CreateDirectory(GetDataFolder());
        }

        /// <summary>Writes the settings back to their file.</summary>
        public static void SaveSettings()
        {
            PropertyBag2.Instance.Save();
        }

        /// <summary>The recent files live in the settings, so saving them saves the settings.</summary>
        public static void SaveRecentFiles()
        {
            PropertyBag2.Instance.Save();
        }

        /// <summary>Removes the temporary folder of this run.</summary>
        public static void Cleanup()
        {
            if (Directory.Exists(GetTempPath()))
                Directory.Delete(GetTempPath(), true);
        }

        #endregion

        #region State

        public static bool IsClosing()
        {
            return Dispatcher.CurrentDispatcher.HasShutdownStarted;
        }

        public static bool IsShuttingDown()
        {
            return Dispatcher.CurrentDispatcher.HasShutdownStarted;
        }

        public static bool ႤႭ()
        {
            return Dispatcher.CurrentDispatcher.HasShutdownStarted;
        }

        public static bool IsUiThread()
        {
            return Application.Current != null && Application.Current.Dispatcher.CheckAccess();
        }

        public static void SetCancelRequested(bool value)
        {
            cancelRequested = value;
        }

        public static bool IsCancelRequested()
        {
            return cancelRequested;
        }

        public static void SetLoading(bool value)
        {
            loading = value;
        }

        public static void SetAborted(bool value)
        {
            aborted = value;
        }

        public static void SetProcessing(bool value)
        {
            processing = value;
        }

        public static void SetBusy(bool value)
        {
            busy = value;
        }

        public static void SetSuspended(bool value)
        {
            suspended = value;
        }

        public static void SetModified(bool value)
        {
            modified = value;
        }

        public static void SetLayoutLoading(bool value)
        {
            layoutLoading = value;
        }

        public static void SetStopRequested(bool value)
        {
            stopRequested = value;
        }

        public static void SetInputEnabled(bool value)
        {
            inputEnabled = value;
        }

        public static void SetCaptureEnabled(bool value)
        {
            captureEnabled = value;
        }

        public static void SetReadOnly(bool value)
        {
            readOnly = value;
        }

        public static void SetPortable(bool value)
        {
            portable = value;
        }

        public static void EnableLogging(bool value)
        {
            logging = value;
        }

        public static void EnableAutoSave(bool value)
        {
            autoSave = value;
        }

        public static void BeginUpdate(bool value = false)
        {
            updateDepth++;
        }

        public static void EndUpdate(bool value = false)
        {
            if (updateDepth > 0)
                updateDepth--;
        }

        public static void SuspendUpdates(bool value = false)
        {
            suspendDepth++;
        }

        public static void ResumeUpdates(bool value = false)
        {
            if (suspendDepth > 0)
                suspendDepth--;
        }

        public static void BeginScriptCall(bool value = false)
        {
            scriptCallDepth++;
        }

        public static void EndScriptCall(bool value = false)
        {
            if (scriptCallDepth > 0)
                scriptCallDepth--;
        }

        public static void BeginEdit(bool value = false)
        {
            editDepth++;
        }

        public static void EndEdit(bool value = false)
        {
            if (editDepth > 0)
                editDepth--;
        }

        public static void EnterScript(bool value = false)
        {
            scriptDepth++;
        }

        public static void LeaveScript(bool value = false)
        {
            if (scriptDepth > 0)
                scriptDepth--;
        }

        public static void BeginFormatting(bool value = false)
        {
            formattingDepth++;
        }

        public static void EndFormatting(bool value = false)
        {
            if (formattingDepth > 0)
                formattingDepth--;
        }

        public static void BeginWait(bool value = false)
        {
            waitDepth++;
        }

        public static void EndWait(bool value = false)
        {
            if (waitDepth > 0)
                waitDepth--;
        }

        public static void BeginOperation(bool value = false)
        {
            operationDepth++;
        }

        public static void EndOperation(bool value = false)
        {
            if (operationDepth > 0)
                operationDepth--;
        }

        public static void BeginDialog(bool value = false)
        {
            dialogDepth++;
        }

        public static void EndDialog(bool value = false)
        {
            if (dialogDepth > 0)
                dialogDepth--;
        }

        public static void BeginLoad(bool value = false)
        {
            loadDepth++;
        }

        public static void EndLoad(bool value = false)
        {
            if (loadDepth > 0)
                loadDepth--;
        }

        public static void Ⴃ(bool value = false)
        {
            importDepth++;
        }

        public static void Ⴓ(bool value = false)
        {
            if (importDepth > 0)
                importDepth--;
        }

        #endregion
    }
}
