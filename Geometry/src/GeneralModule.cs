using System;

namespace Geometry
{
    public static class GeneralModule
    {
        public static string GetCommandLine()
        {
            return Environment.CommandLine;
        }
    }
}
