/*
 * Measures time with the Windows high-resolution performance counter, converting counter ticks to
 * microseconds through the frequency read once in the constructor. WaitUntilElapsed busy-spins on
 * the counter, and NowMicroseconds gives a raw reading that callers subtract.
 */
using System.Runtime.InteropServices;

namespace Geometry{
    public class PerformanceTimer
    {
        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceCounter")]
        private static extern bool QueryPerformanceCounter(out long count);
        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceFrequency")]
        private static extern bool QueryPerformanceFrequency(out long frequency);
        public PerformanceTimer()
        {
            startTicks = 0;
            if (!QueryPerformanceFrequency(out frequency))
                throw new System.ComponentModel.Win32Exception();
            // Ticks per microsecond: a frequency of 10,000,000 gives 10, so 2,500 ticks convert to
            // 250 µs.
            ticksPerMicrosecond = frequency / 1000000.0;
            currentTicks = startTicks;
            lastTicks = startTicks;
        }
        private long startTicks;
        private long currentTicks;
        private long frequency;
        private double ticksPerMicrosecond;
        private long lastTicks;
        private double elapsed;

        [System.Runtime.CompilerServices.SpecialName]
        public double ElapsedMicroseconds()
        {
            // Reads only the fields that WaitUntilElapsed updates. Before any wait both are zero,
            // so this returns 0.
            return (currentTicks - startTicks) / ticksPerMicrosecond;
        }
        public void WaitUntilElapsed(double targetMicroseconds)
        {
            QueryPerformanceCounter(out startTicks);
            QueryPerformanceCounter(out currentTicks);
            elapsed = ElapsedMicroseconds();
            while (elapsed < targetMicroseconds)
            {
                QueryPerformanceCounter(out currentTicks);
                elapsed = ElapsedMicroseconds();
            }
        }
        public long NowMicroseconds()
        {
            long ticks;
            QueryPerformanceCounter(out ticks);
            // The value counts from the counter's own origin, so only the difference between two
            // calls is meaningful.
            return (long)(ticks / ticksPerMicrosecond);
        }
    }
}
