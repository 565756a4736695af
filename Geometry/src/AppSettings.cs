using System;
using System.IO.Ports;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// The environment the program was started in. Windows test its text for the options they
    /// know (whether to show in the task bar, to run as a tool window, and so on); the text is the
    /// program's command line. Initialize keeps the caption, template path and document name
    /// the program starts with. Version A's windows called the same members on ScriptHost2.
    /// GetBytesToRead is a helper the obfuscator moved here; its two trailing ints are ignored.
    /// </summary>
    public static class AppSettings
    {
        private static string caption;
        private static string templatePath;
        private static string documentName;

        public static string Caption
        {
            get { return caption; }
        }

        public static string TemplatePath
        {
            get { return templatePath; }
        }

        public static string DocumentName
        {
            get { return documentName; }
        }

        public static void Initialize(string captionText, string template, string document)
        {
            caption = captionText;
            templatePath = template;
            documentName = document;
        }

        public static string GetCurrent()
        {
            return Environment.CommandLine;
        }

        public static string Current()
        {
            return Environment.CommandLine;
        }

        public static string GetOptions()
        {
            return Environment.CommandLine;
        }

        public static string GetEnvironment()
        {
            return Environment.CommandLine;
        }

        public static string GetEnvironmentName()
        {
            return Environment.CommandLine;
        }

        public static string GetInstance()
        {
            return Environment.CommandLine;
        }

        public static string GetControllerName()
        {
            return Environment.CommandLine;
        }

        public static string GetCommandLine()
        {
            return Environment.CommandLine;
        }

        public static Window GetMainWindow()
        {
            return Application.Current.MainWindow;
        }

        internal static int GetBytesToRead(SerialPort port, int key1, int key2)
        {
            return port.BytesToRead;
        }
    }
}
