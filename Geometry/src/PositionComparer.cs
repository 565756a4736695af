/*
 * Orders particles by the X coordinate of their position alone, and holds static helpers that each
 * forward one call to a WPF element, WebRequest or Direct3D index buffer.
 */
using System.Collections.Generic;
using System.Net;
using System.Windows;
using SlimDX;
using SlimDX.Direct3D9;


namespace Geometry
{
    internal sealed class PositionComparer : IComparer<Particle>
    {
        /// <summary>
        /// Particles with equal X compare as 0 whatever their Y and Z, so those coordinates never
        /// break ties.
        /// </summary>
        public int Compare(Particle first, Particle second)
        {
            if (first.position.X < second.position.X)
                return -1;

            if (first.position.X > second.position.X)
                return 1;

            return 0;
        }

        internal static double GetElementSize(FrameworkElement element, int key1, int key2)
        {
            // Height is returned only when the two keys XOR to 41; any other pair yields the
            // width.
            if ((key2 ^ key1) == 41)
            {
                return element.ActualHeight;
            }

            return element.ActualWidth;
        }

        internal static WebRequest CreateRequest(string address, int key1, int key2)
        {
            return WebRequest.Create(address);
        }

        internal static DataStream LockBuffer(IndexBuffer buffer, int offset, int size, LockFlags flags, int key1, int key2)
        {
            return buffer.Lock(offset, size, flags);
        }
    }
}
