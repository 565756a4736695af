using System.IO;
using System.IO.Ports;

namespace Geometry
{
    /// <summary>
    /// Scope brackets that count how deeply they are nested, the message pumping of Initializer
    /// under the names these callers use, and helpers moved here (their two trailing ints are
    /// ignored).
    /// </summary>
    public static class Diagnostics2
    {
        private static int scopeDepth;

        private static int traceDepth;

        private static int timingDepth;

        private static int updateDepth;

        public static void BeginScope() { scopeDepth++; }

        public static void EndScope() { if (scopeDepth > 0) scopeDepth--; }

        public static void BeginTrace() { traceDepth++; }

        public static void EndTrace() { if (traceDepth > 0) traceDepth--; }

        public static void BeginTiming() { timingDepth++; }

        public static void EndTiming() { if (timingDepth > 0) timingDepth--; }

        public static void BeginUpdate() { updateDepth++; }

        public static void EndUpdate() { if (updateDepth > 0) updateDepth--; }

        /// <summary>
        /// Closes every open bracket.
        /// </summary>
        public static void Reset()
        {
            scopeDepth = 0;
            traceDepth = 0;
            timingDepth = 0;
            updateDepth = 0;
        }

        public static void DoEvents() { Initializer.DoEvents(); }

        public static void ProcessEvents() { Initializer.DoEvents(); }

        public static void ProcessPendingEvents() { Initializer.DoEvents(); }

        public static void Pump() { Initializer.DoEvents(); }

        public static void Update() { Initializer.DoEvents(); }

        public static void Refresh() { Initializer.DoEvents(); }

        public static void Wait() { Initializer.DoEvents(); }

        public static void Tick() { Initializer.DoEvents(); }

        public static void Yield() { Initializer.DoEvents(); }

        public static void ReportProgress() { Initializer.DoEvents(); }

        public static void PumpMessages() { Initializer.DoEvents(); }

        internal static void WriteBool(BinaryWriter writer, bool value, int key1, int key2)
        {
            writer.Write(value);
        }

        internal static void WriteBoolean(BinaryWriter writer, bool value, int key1, int key2)
        {
            writer.Write(value);
        }

        internal static void SetReadTimeout(SerialPort port, int milliseconds, int key1, int key2)
        {
            port.ReadTimeout = milliseconds;
        }
    }
}
