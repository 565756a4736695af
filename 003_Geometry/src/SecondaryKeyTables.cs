using System;

namespace Geometry
{
    /// <summary>
    /// The second pair of DES key and IV blocks that LicenseCodec and StringDecoder use for the
    /// trial and licence stores, paired with PrimaryKeyTables. These blocks are this build's own;
    /// no store written with other blocks can be read with them.
    /// </summary>
    public static class SecondaryKeyTables
    {
        public static byte[] BuildFirstSecondaryBlock()
        {
            return new byte[] { 0x3B, 0x8E, 0x52, 0xC7, 0x19, 0xA4, 0x6D, 0xF0 };
        }

        public static byte[] BuildSecondSecondaryBlock()
        {
            return new byte[] { 0xD5, 0x27, 0x9A, 0x61, 0xE8, 0x4C, 0xB3, 0x0E };
        }

        internal static TimeSpan ToTimeSpan(double milliseconds, int key1, int key2)
        {
            return TimeSpan.FromMilliseconds(milliseconds);
        }
    }
}
