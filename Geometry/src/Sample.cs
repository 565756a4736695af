namespace Geometry
{
    /// <summary>
    /// Holds display values for one sample (brightness, tint, threshold, scale), a buffer slice and
    /// a polyline options object, plus static helpers that each forward a single library call.
    /// </summary>
    internal sealed class Sample
    {
		
        public Sample() {}
		
        public double Brightness;

        public System.Windows.Media.Color Tint;

        public BufferSlice Buffer;

        public double Scale;

        /// <summary>
        /// Each instance gets its own Polyline3D, so samples don't share options unless one is
        /// assigned.
        /// </summary>
        public Polyline3D Options = new Polyline3D();

        public double Threshold;
        
        public override string ToString()
        {
            // Only Brightness, Tint and Threshold go into the text; Scale, Buffer and Options are
            // left out.
            return EntryListReader.FormatText(StringDecoder.DecryptString4(1188681460), 
                Brightness, Tint, Threshold, 478, 405);
        }

        internal static void SortArray(System.Array array, System.Collections.IComparer comparer, int key1, int key2)
        {
            // Sorts in place; with a null comparer the elements' own IComparable ordering is used.
            System.Array.Sort(array, comparer);
        }

        internal static string GetNodeName(Assimp.ManagedAssimp.Node node, int key1, int key2)
        {
            return node.getName();
        }

        internal static int ReadPort(System.IO.Ports.SerialPort port, byte[] buffer, int offset, int count, int key1, int key2)
        {
            // SerialPort.Read may return fewer than count bytes, so callers needing a full buffer
            // must loop.
            return port.Read(buffer, offset, count);
        }

        internal static void DetachCheckedHandler(System.Windows.Controls.Primitives.ToggleButton button, System.Windows.RoutedEventHandler handler, int key1, int key2)
        {
            // Removing a handler that was never attached does nothing.
            button.Checked -= handler;
        }
    }
}
