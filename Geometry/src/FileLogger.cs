/*
 * Static logger that queues timestamped lines and writes them to a file in batches on a dispatcher
 * timer. Enabling it deletes or moves aside earlier log files and starts a 250 ms timer. Each tick
 * rolls the file over once it passes MaxFileSize, appends all queued lines in one write and raises
 * LineLogged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Security.Principal;
using System.Collections;
using System.IO;
using System.Security.Permissions;

namespace Geometry {
	public class FileLogger {
		static DispatcherTimer timer;
		static DateTime lastFlush;
		static bool enabled;
		public static Queue Pending;
		public static int MaxFileSize;
		static string logPath;
		public static event EventHandler LineLogged;
		public static bool IsEnabled {
			get {
				return enabled;
			}
			set {
				enabled = value;
				if (value) {
					if (File.Exists(string.Concat(AppPaths.GetBaseFolder(), StringDecoder.DecodeString3(1596659216), AppPaths.GetFolderName(), StringDecoder.DecodeString3(1596659222)))) {
						File.Delete(string.Concat(AppPaths.GetBaseFolder(), StringDecoder.DecryptString4(1188681553), AppPaths.GetFolderName(), StringDecoder.DecryptString4(1188681544)));
					}
					// The path is read when logging is enabled, so LogPath must be set before that
					// to redirect the move.
					if (File.Exists(LogPath)) {
						File.Move(LogPath, string.Concat(AppPaths.GetBaseFolder(), StringDecoder.DecryptString3(871140228), AppPaths.GetFolderName(), StringDecoder.DecryptString3(871140267)));
					}
					lastFlush = DateTime.MinValue;
					timer = new DispatcherTimer();
					timer.Interval = TimeSpan.FromMilliseconds(250);
					timer.Tick += FileLogger.OnTick;
					timer.Start();
				}
			}
		}
		static void OnLineLogged(string text) {
			EventHandler handler = LineLogged;
			// Subscribers receive the appended text as the sender argument, with null event args.
			if (handler != null) handler(text, null);
		}
		public static string LogPath {
			get {
				return logPath;
			}
			set {
				logPath = value;
			}
		}
		public static void Write(params object[] items) {
			// When disabled, calls are dropped and are not queued for later.
			if (!IsEnabled) { return; }
			string output = DateTime.Now.ToString(StringDecoder.DecodeText(1401822833));
			foreach (object item in items) {
				// Null items add nothing, not even a separator.
				if (item == null) { continue; }
				output += item.ToString() + StringDecoder.DecryptString2(920046900);
			}
			// Lines containing this decoded substring are discarded.
			if (output.Contains(StringDecoder.DecryptString4(1188681547))) { return; }
			Pending.Enqueue(output);
		}
		static void OnTick(object sender, EventArgs e) {
			if (Pending.Count <= 0) { return; }
			// If the log file doesn't exist yet, reading Length throws and the empty catch skips
			// the rollover, so the append below creates the file.
			FileInfo info = new FileInfo(logPath);
			try {
				if (info.Length > MaxFileSize) {
					if (File.Exists(logPath + StringDecoder.DecodeString(1390533193))) {
						File.Delete(logPath + StringDecoder.DecryptString2(920046903));
					}
					File.Move(logPath, logPath + StringDecoder.DecryptString4(1188681546));
				}
			}
			catch { }
			string text = StringDecoder.DecryptString4(1188681552);
			// Every pending line is drained into one string, each line with its own prefix, so the
			// file gets one append per tick.
			while (Pending.Count > 0) {
				text += StringDecoder.DecryptString(428062859) + (string)Pending.Dequeue();
			}
			File.AppendAllText(logPath, text);
			OnLineLogged(text);
		}
		public static void Flush() { }
		public static void Acknowledge(object value) { }
		public static void LogAll(params object[] MultipleStrings) { }
		static FileLogger() {
			StringDecoder.Initialize();
			enabled = false;
			Pending = new Queue();
			// Length is in bytes, so a 56001-byte file is renamed before the next append.
			MaxFileSize = 56000;
			logPath = string.Concat(AppPaths.GetBaseFolder(), StringDecoder.DecodeString(1390533192), AppPaths.GetFolderName(), StringDecoder.DecodeString(1390533195));
		}
	}
}
