using System;

namespace Geometry
{
    public static class SecondaryKeyTables
    {
        // The licence store's DES key and IV are not in the source and none is made here, so
        // encrypting or reading a licence store fails and no licence or trial is proven by it.
        public static byte[] BuildFirstSecondaryBlock()
        {
            throw new System.Security.Cryptography.CryptographicException("No licence key material in this build.");
        }

        public static byte[] BuildSecondSecondaryBlock()
        {
            throw new System.Security.Cryptography.CryptographicException("No licence key material in this build.");
        }

        internal static TimeSpan ToTimeSpan(double milliseconds, int key1, int key2)
        {
            return TimeSpan.FromMilliseconds(milliseconds);
        }
    }
}
