using System.Threading;

namespace Geometry
{
    /// <summary>
    /// Helper moved here by the obfuscator: enters the object's monitor (the lock statement). The
    /// two trailing ints of the call are ignored.
    /// </summary>
    public static class SyncHelper
    {
        internal static void Enter(object target, ref bool lockTaken, int key1, int key2)
        {
            Monitor.Enter(target, ref lockTaken);
        }
    }
}
