/*
 * Declares two entry points of a native outline library and a small helper that merges 3D bounds.
 */
using System;
using System.Runtime.InteropServices;

namespace Geometry{
    public static class TrueTypeInterop
    {
        [DllImport("truetype.dll", EntryPoint = "FreeGlyphCoordinates")]
        public static extern void FreeGlyphCoordinates(IntPtr coordinates);
        /// <summary>
        /// Returns a native array of glyph points and puts its length in lpdwGlyphCoords; the
        /// caller releases it with FreeGlyphCoordinates.
        /// </summary>
        [DllImport("truetype.dll", EntryPoint = "GetT2Outline")]
        public static extern IntPtr GetT2Outline(IntPtr hdc, IntPtr lpTTOutlineBuffer, uint dwBufferSize, out uint lpdwGlyphCoords);

        internal static void UnionInto(ref System.Windows.Media.Media3D.Rect3D bounds, System.Windows.Media.Media3D.Rect3D other, int key1, int key2)
        {
            bounds.Union(other);
        }
    }
}
