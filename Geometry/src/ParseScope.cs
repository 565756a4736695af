namespace Geometry
{
    /// <summary>
    /// Brackets around reading a typed value; the pair counts how deeply they are nested.
    /// </summary>
    public static class ParseScope
    {
        private static int depth;

        public static void Begin(bool wait)
        {
            depth++;
        }

        public static void End(bool wait)
        {
            if (depth > 0)
            {
                depth--;
            }
        }
    }
}
