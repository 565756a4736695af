using System;

namespace Geometry
{
    /// <summary>
    /// The track surface shape of the arranged-model version of the document. Only the helper
    /// moved into it is written here (its two trailing ints are ignored); the shape itself is not.
    /// </summary>
    public class TrackSurface
    {
        /// <summary>
        /// A handler of the given delegate type bound to the named method of target, as the XAML
        /// connectors hook up events.
        /// </summary>
        internal static Delegate CreateHandler(Type delegateType, object target, string methodName, int key1, int key2)
        {
            return Delegate.CreateDelegate(delegateType, target, methodName);
        }
    }
}
