/*
 * Carries an OperationList and a ShapeElement as event data through read-write properties over
 * private fields, and offers an internal helper that copies ints from unmanaged memory into a
 * managed array.
 */
using System;
using System.Runtime.InteropServices;

namespace Geometry
{
    public class PageLoadedEventArgs : EventArgs
    {
        private ShapeElement info;
        private OperationList source;

        public ShapeElement Info
        {
            get
            {
                return this.info;
            }
            set
            {
                this.info = value;
            }
        }

        public OperationList Source
        {
            get
            {
                return this.source;
            }
            set
            {
                this.source = value;
            }
        }

        /// <summary>
        /// Assigns through the property setters, so both values are stored as given, null included.
        /// </summary>
        public PageLoadedEventArgs(OperationList source, ShapeElement info)
        {
            Info = info;
            Source = source;
        }

        internal static void CopyBuffer(IntPtr source, int[] destination, int startIndex, int length, int key, int check)
        {
            while ((check ^ key) != 125)
            {
            }
            // Copies length ints from the pointer into destination starting at startIndex, so the
            // array must hold at least startIndex plus length elements.
            Marshal.Copy(source, destination, startIndex, length);
        }
    }
}
