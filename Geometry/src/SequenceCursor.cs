using System;

namespace Geometry
{
    internal static class SequenceCursor
    {
        /// <summary>
        /// Rounds a step count to the nearest whole step. key1 and key2 are ignored.
        /// </summary>
        internal static double RoundStep(double value, int key1, int key2)
        {
            return Math.Round(value);
        }
    }
}
