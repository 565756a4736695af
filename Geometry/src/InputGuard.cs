namespace Geometry
{
    /// <summary>
    /// Marks the stretch in which a typed value is converted. Begin and End come in pairs; the
    /// flag they are given is kept for the time in between.
    /// </summary>
    public static class InputGuard
    {
        private static int depth;
        private static bool flag;

        public static bool IsActive
        {
            get { return depth > 0; }
        }

        public static bool Flag
        {
            get { return flag; }
        }

        public static void Begin(bool value)
        {
            depth++;
            flag = value;
        }

        public static void End(bool value)
        {
            if (depth > 0)
                depth--;
            flag = value;
        }
    }
}
