/*
 * Keeps the assembly of the runtime type, so a subclass gets its own, plus an optional stream.
 * Dispose closes the stream when one is set and reports a failure to close through FileLogger
 * instead of throwing. GetActualHeight returns the element's ActualHeight.
 */
using System;
using System.IO;
using System.Reflection;

namespace Geometry
{
    public class ResourceLoader : IDisposable
    {
        private Stream stream;
        private Assembly assembly;

        public ResourceLoader()
        {
            assembly = GetType().Assembly;
            stream = null;
        }

        public void Dispose()
        {
            if (stream != null)
            {
                try
                {
                    stream.Close();
                }
                catch
                {
                    FileLogger.Acknowledge(StringDecoder.DecodeString(1390533198));
                }
            }
        }

        internal static double GetActualHeight(System.Windows.FrameworkElement element, int key1, int key2)
        {
            return element.ActualHeight;
        }
    }
}
