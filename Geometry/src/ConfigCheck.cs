namespace Geometry
{
    /// <summary>
    /// Text tests the obfuscator moved here. The two trailing ints of each call are ignored.
    /// </summary>
    public static class ConfigCheck
    {
        internal static bool Matches(string text, string part, int key1, int key2)
        {
            return text.Contains(part);
        }

        internal static bool IsMatch(string text, string part, int key1, int key2)
        {
            return text.Contains(part);
        }

        internal static bool HasSubstring(string text, string part, int key1, int key2)
        {
            return text.Contains(part);
        }

        internal static bool Contains(string text, string part, int key1, int key2)
        {
            return text.Contains(part);
        }

        public static bool ContainsText(string text, string part)
        {
            return text.Contains(part);
        }

        internal static bool AreEqual(string first, string second, int key1, int key2)
        {
            return first == second;
        }
    }
}
