/*
 * Tracks the stream readers and writers that script code opens, so they can be closed one at a
 * time or all together, and sends messages to FileLogger. open_read_file and open_write_file check
 * that the file exists and open it. Each then adds the stream to its own list and returns it, or
 * logs and returns null. close_file disposes and unregisters a stream only when it is found in the
 * matching list. Dispose closes whatever is still registered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Geometry;

namespace PririTra.Script
{
    public partial class GGScriptInterface : IDisposable
    {
        /// <summary>
        /// Holds the streams handed out by open_read_file that are still open; close_file removes
        /// entries and Dispose closes the rest.
        /// </summary>
        List<StreamReader> read_files;
        List<StreamWriter> write_files;

        public GGScriptInterface()
        {
            read_files = new List<StreamReader>();
            write_files = new List<StreamWriter>();
        }

        public void Dispose()
        {
            foreach (var file in read_files)
                file.Dispose();

            foreach (var file in write_files)
                file.Dispose();
        }

        /// <summary>
        /// Returns null when the path does not exist, with the path appended to the logged message,
        /// or when the reader cannot be built. The reader is added to the list only after it is
        /// built, so a failed open leaves the list unchanged.
        /// </summary>
        public StreamReader open_read_file(string path)
        {
            if (!File.Exists(path))
            {
                log("Specify a file path to open first. Use get_string(\"File path: \") to prompt for one." + path);
                return null;
            }

            try
            {
                StreamReader file = new StreamReader(path);
                read_files.Add(file);
                return file;
            }
            catch (Exception ex)
            {
                log(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The file must already exist, and new StreamWriter(path) then overwrites it from the
        /// start instead of appending. On failure the whole exception object goes to FileLogger,
        /// whereas open_read_file logs only the message.
        /// </summary>
        public StreamWriter open_write_file(string path)
        {
            if (!File.Exists(path))
            {
                log("Specify a file path to open first. Use get_string(\"File path: \") to prompt for one." + path);
                return null;
            }

            try
            {
                StreamWriter file = new StreamWriter(path);
                write_files.Add(file);
                return file;
            }
            catch (Exception ex)
            {
                FileLogger.Write(new object[] { ex });
                return null;
            }
        }

        /// <summary>
        /// Takes any object so script code can pass either kind of stream, and the type test picks
        /// the list to check. A stream not in that list is logged and left open. Removing a stream
        /// after disposing it keeps Dispose from disposing it a second time.
        /// </summary>
        public void close_file(object file)
        {
            if (file is StreamReader)
            {
                StreamReader reader = (StreamReader)file;

                if (read_files.Contains(reader))
                {
                    reader.Dispose();
                    read_files.Remove(reader);
                }
                else
                    log("This file was not opened with the open_read_file function.");
            }
            else if (file is StreamWriter)
            {
                StreamWriter writer = (StreamWriter)file;

                if (write_files.Contains(writer))
                {
                    writer.Dispose();
                    write_files.Remove(writer);
                }
                else
                    log("This file was not opened with the open_write_file function.");
            }
            else
                log("This isn't a file.");
        }

        /// <summary>
        /// Writes each argument as its own FileLogger entry and writes "null" for null values. For
        /// example, log("a", null, 3) gives three entries: "a", "null", "3". With no arguments,
        /// nothing is written.
        /// </summary>
        public void log(params object[] data)
        {
            foreach (var o in data)
            {
                if (o != null)
                    FileLogger.Write(new object[] { "" + o.ToString() });
                else
                    FileLogger.Write(new object[] { "null" });
            }
        }
    }
}
