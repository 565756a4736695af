using System;

namespace Geometry
{
    public static class AppOptions
    {
        /// <summary>
        /// The command line the program was started with; its options are looked up in it.
        /// </summary>
        public static string GetFlags()
        {
            return Environment.CommandLine;
        }
    }
}
