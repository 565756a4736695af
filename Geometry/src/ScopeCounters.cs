namespace Geometry
{
    /// <summary>
    /// Begin/End brackets that count how deep the calls are nested.
    /// </summary>
    public static class ScriptLock
    {
        private static int depth;

        public static void Enter(bool wait)
        {
            depth++;
        }

        public static void Leave(bool wait)
        {
            if (depth > 0)
                depth--;
        }
    }

    public static class EditGuard
    {
        private static int depth;

        public static void Begin(bool wait)
        {
            depth++;
        }

        public static void End(bool wait)
        {
            if (depth > 0)
                depth--;
        }
    }

    public static class UndoScope
    {
        private static int depth;

        public static void Begin(bool wait)
        {
            depth++;
        }

        public static void End(bool wait)
        {
            if (depth > 0)
                depth--;
        }
    }
}
