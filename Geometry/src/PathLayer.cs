using System;

namespace Geometry
{
    /// <summary>
    /// Helpers moved here; their two trailing ints are ignored.
    /// </summary>
    public static class PathLayer
    {
        internal static void UnsubscribeTextChanged(ICSharpCode.AvalonEdit.TextEditor editor, EventHandler handler, int key1, int key2)
        {
            editor.TextChanged -= handler;
        }

        internal static SlimDX.Vector3 NormalizeVector(SlimDX.Vector3 vector, int key1, int key2)
        {
            return SlimDX.Vector3.Normalize(vector);
        }
    }
}
