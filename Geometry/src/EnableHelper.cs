using System.ComponentModel;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Helpers moved here by the obfuscator. The two trailing ints of each call are ignored.
    /// </summary>
    public static class EnableHelper
    {
        /// <summary>Inverts the transform in place, so that undoing a transform applies its inverse.</summary>
        internal static void InvertMatrix(ref Matrix3D transform, int key1, int key2)
        {
            transform.Invert();
        }

        internal static bool IsWorkerBusy(BackgroundWorker worker, int key1, int key2)
        {
            return worker.IsBusy;
        }
    }
}
