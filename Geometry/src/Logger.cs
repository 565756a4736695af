using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Geometry
{
    /// <summary>
    /// The program's log. Every message is appended as one dated line to the log file once logging
    /// is enabled and a file is set, and is handed to MessageWritten listeners as the event's
    /// sender. The many writer names (Log, Write, Error, Debug ...) are the ones callers use; they
    /// all write the same way. An instance is only handed to scripts as their log object.
    /// Logger2 is the same log under the name other parts of the program use.
    /// </summary>
    public class Logger
    {
        private static readonly object sync = new object();
        private static bool enabled;
        private static string logFile;

        public static event EventHandler MessageWritten;

        public static void SetEnabled(bool value)
        {
            enabled = value;
        }

        public static void SetLogFile(string path)
        {
            logFile = path;
        }

        public static string GetLogFilePath()
        {
            return logFile;
        }

        public static string GetLogPath()
        {
            return logFile;
        }

        public static void AddLogged(EventHandler handler)
        {
            MessageWritten += handler;
        }

        public static void Log(params object[] parts)
        {
            WriteLine(DateTime.Now.ToString() + " " + Join(parts));
        }

        public static void Write(params object[] parts) { Log(parts); }
        public static void WriteLog(params object[] parts) { Log(parts); }
        public static void Error(params object[] parts) { Log(parts); }
        public static void Warning(params object[] parts) { Log(parts); }
        public static void Debug(params object[] parts) { Log(parts); }
        public static void Info(params object[] parts) { Log(parts); }
        public static void Trace(params object[] parts) { Log(parts); }
        public static void RunLog(params object[] parts) { Log(parts); }
        public static void Show(params object[] parts) { Log(parts); }
        public static void ShowLog(params object[] parts) { Log(parts); }
        public static void Print(params object[] parts) { Log(parts); }
        public static void Report(params object[] parts) { Log(parts); }
        public static void LogError(string message) { Log(message); }
        public static void LogMessage(object message) { Log(message); }
        public static void WriteMessage(object message) { Log(message); }

        /// <summary>
        /// Writes the parts without the date in front.
        /// </summary>
        public static void AddLogNoDate(params object[] parts)
        {
            WriteLine(Join(parts));
        }

        /// <summary>
        /// Marks that an unexpected state was reached: the calling method is logged.
        /// </summary>
        public static void Mark()
        {
            Log(Caller());
        }

        public static void LogCaller()
        {
            Log(Caller());
        }

        public static void Warn()
        {
            Log(Caller());
        }

        /// <summary>
        /// Logs the calling method and stops in the debugger when one is attached.
        /// </summary>
        public static void Break()
        {
            Log(Caller());
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        /// <summary>
        /// Deletes an old log file before a new log is started in its place.
        /// </summary>
        internal static void DeleteLogFile(string path, int key1, int key2)
        {
            File.Delete(path);
        }

        internal static void DeleteFile(string path, int key1, int key2)
        {
            File.Delete(path);
        }

        /// <summary>
        /// Makes an existing file writable, so that creating it anew can truncate it.
        /// </summary>
        internal static void PrepareOverwrite(string path, int key1, int key2)
        {
            File.SetAttributes(path, FileAttributes.Normal);
        }

        private static string Caller()
        {
            StackFrame frame = new StackFrame(2, false);
            System.Reflection.MethodBase method = frame.GetMethod();
            if (method == null)
                return string.Empty;
            return method.DeclaringType + "." + method.Name;
        }

        private static string Join(object[] parts)
        {
            StringBuilder text = new StringBuilder();
            if (parts != null)
            {
                foreach (object part in parts)
                    text.Append(part);
            }
            return text.ToString();
        }

        private static void WriteLine(string line)
        {
            lock (sync)
            {
                if (enabled && !string.IsNullOrEmpty(logFile))
                {
                    try
                    {
                        File.AppendAllText(logFile, line + Environment.NewLine);
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
            EventHandler handler = MessageWritten;
            if (handler != null)
                handler(line + Environment.NewLine, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The program's log under the name other parts of the program use; everything is Logger's.
    /// </summary>
    public class Logger2 : Logger
    {
    }
}
