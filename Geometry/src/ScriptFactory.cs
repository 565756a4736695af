namespace Geometry
{
    public static class ScriptFactory
    {
        /// <summary>
        /// Creates an instance of the script class of that name.
        /// </summary>
        internal static object Instantiate(TORVITRO.Script.Script script, string name, int key1, int key2)
        {
            return script.Instanciate(name);
        }
    }
}
