namespace Geometry
{
    public static partial class StringExtensions
    {
        internal static char CharAt(string text, int index, int key1, int key2)
        {
            return text[index];
        }
    }
}
