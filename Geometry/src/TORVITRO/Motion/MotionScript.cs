using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TORVITRO.Motion
{
    /// <summary>
    /// Scripting facade over a motion device and an allocator. The lower-case method names are the
    /// names scripts call.
    /// </summary>
    public class MotionScript
    {
        global::Geometry.MotionDeviceBase motion;
        global::Geometry.Allocator engine;
        public MotionScript(global::Geometry.MotionDeviceBase m, global::Geometry.Allocator e)
        {
            motion = m;
            engine = e;
            // Subscribes m_Error when constructed. Nothing here removes it, so the handler stays
            // attached for as long as the device keeps it.
            m.AddStatusChanged(m_Error);
        }

        void m_Error(object sender, EventArgs e)
        {
            // Logs the device's last message each time its status changes.
            global::Geometry.FileLogger.Write(new object[] { motion.GetLastMessage() });
        }

        public void open()
        {
            motion.OpenDevice();
        }

        public void close()
        {
            motion.CloseDevice();
        }

        public string info()
        {
            return motion.ReadDeviceInfo();
        }

        public double read_port(int port_num)
        {
            return motion.ReadPortValue(port_num);
        }

        public void write_port(int port_num, double value)
        {
            motion.WritePortValue(port_num, value);
        }

        public int[] read_axes()
        {
            return motion.ReadAxes();
        }

        public int read_axe(int axe_num)
        {
            return motion.ReadAxis(axe_num);
        }

        public void write_axe(int axe_num, int step)
        {
            motion.WriteAxis(axe_num, step);
        }

        public void move_axes(System.Collections.IList steps, int hz)
        {
        }

        public void send(string s)
        {
            motion.SendCommand(s);
        }

        /// <summary>
        /// Order matters. The device is connected before ports 0 to 2 are set to 1, and waypoints
        /// are reset before the engine starts, so a new run does not reuse old ones.
        /// </summary>
        public void enable()
        {
            open();
            write_port(0, 1);
            write_port(1, 1);
            write_port(2, 1);
            engine.ResetAll();
            engine.Commit();
        }

        /// <summary>
        /// Reverse of enable. The engine stops first so nothing is queued while outputs 0 to 2 drop
        /// to 0, and the device is disconnected last.
        /// </summary>
        public void disable()
        {
            engine.Refresh();
            write_port(0, 0);
            write_port(1, 0);
            write_port(2, 0);
            close();
        }

        public void code(string s)
        {
            // Queues the text with 0 and false as fixed arguments.
            engine.ParseAndQueue(s, 0, false);
        }

        public void LoadFile(string path)
        {
            engine.LoadRecords(global::Geometry.CameraController.ReadTextFile(path, global::Geometry.AppPaths.GetEncoding(), 301, 280));
        }

        public void StartMotion()
        {
            enable();
        }

        public void StopMotion()
        {
            disable();
        }

        public void LoadDefaultFile()
        {
            LoadFile(global::Geometry.StringDecoder.DecryptString(428063109));
        }

        /// <summary>
        /// Blocks the calling thread until the engine stops running, calling
        /// ControlHelpers.Initialize on each pass. StopMotion is reached only after IsRunning
        /// returns false, and not at all if an earlier step throws.
        /// </summary>
        public void RunSequence()
        {
            StartMotion();
            LoadDefaultFile();
            while (engine.IsBusy)
            {
                global::Geometry.ControlHelpers.Initialize();
            }
            StopMotion();
        }

        public void SetAxisValues(int v)
        {
            // ParticleCount (the axis entries) is read again on every pass, so the loop follows the
            // current count.
            for (int i = 0; i < engine.ParticleCount; i++)
            {
                engine.SetEntryValue(i, v);
            }
        }

        public void SetOutputEnabled(bool v)
        {
            engine.IsReady = v;
        }

        public void SendCommands(string s)
        {
            // Each line is sent as its own command, in the order ReadLines returns them.
            List<string> l = global::Geometry.StringExtensions2.ReadLines(s);
            foreach (var it in l)
            {
                motion.SendCommand(it);
            }
        }

        public void SetSpeed(double val)
        {
            // The speed value is passed to SetSpeedFactor unchanged.
            motion.SetSpeedFactor(val);
        }

        public string ReadAxesReport()
        {
            // Needs at least three axis positions. A shorter array throws
            // IndexOutOfRangeException.
            int[] a = motion.ReadAxes();
            return global::Geometry.YPointComparer.ConcatObjects(new object[] { 
                global::Geometry.StringDecoder.DecryptString2(920046601), a[0],
                global::Geometry.StringDecoder.DecodeString4(978986680), a[1],
                global::Geometry.StringDecoder.DecodeString(1390533485), a[2]
            }, 371, 364);
        }

        internal static void SetControlText(Control control, string text, int key1, int key2)
        {
            control.Text = text;
        }

        internal static int GetControlHeight(Control control, int key1, int key2)
        {
            return control.Height;
        }

        internal static void SetBorderStyle(ListBox listBox, BorderStyle style, int key1, int key2)
        {
            listBox.BorderStyle = style;
        }

        internal static int GetCollectionCount(System.Collections.CollectionBase collection, int key1, int key2)
        {
            return collection.Count;
        }

        internal static double RoundValue(double value, int digits, int key1, int key2)
        {
            return Math.Round(value, digits);
        }

        internal static bool PointsMatch(System.Windows.Point first, System.Windows.Point second, int key1, int key2)
        {
            return first == second;
        }

        internal static string UpperCase(string text, int key1, int key2)
        {
            return text.ToUpper();
        }

        internal static string ToUpperText(string text, int key1, int key2)
        {
            return text.ToUpper();
        }

        internal static string Format(string text, int key1, int key2)
        {
            return text.ToUpper();
        }

        internal static string FormatName(string text, int key1, int key2)
        {
            return text.ToUpper();
        }

        internal static string TransformText(string text, int key1, int key2)
        {
            return text.ToUpper();
        }

        internal static string NormalizeText(string text, int key1, int key2)
        {
            return text.ToUpper();
        }

        internal static string RepairFont(string text, int key1, int key2)
        {
            return text.ToUpper();
        }

        internal static string ProcessLine(string text, int key1, int key2)
        {
            return text.ToUpper();
        }

        internal static string ToUpperCase(string text, int key1, int key2)
        {
            return text.ToUpper();
        }

        internal static string ValueToString(object value, int key1, int key2)
        {
            return value.ToString();
        }

        internal static string GetValue(object value, int key1, int key2)
        {
            return value.ToString();
        }

        internal static string GetSetting(object value, int key1, int key2)
        {
            return value.ToString();
        }

        internal static string GetProperties(object value, int key1, int key2)
        {
            return value.ToString();
        }

        internal static string GetName(object value, int key1, int key2)
        {
            return value.ToString();
        }

        /// <summary>
        /// The main window trims the unique id it puts into a temporary file name.
        /// </summary>
        internal static string Sanitize(string text, int key1, int key2)
        {
            return text.Trim();
        }
    }
}
