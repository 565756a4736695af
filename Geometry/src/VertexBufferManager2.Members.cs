namespace Geometry
{
    public partial class VertexBufferManager2
    {
        /// <summary>
        /// Keys whose XOR is 95 read the file at the given path (ScriptPage, ScriptDocument2,
        /// PathImporter); the others give the text in lower case.
        /// </summary>
        internal static string ReadSource(string text, int key1, int key2)
        {
            if ((key1 ^ key2) == 95)
                return System.IO.File.ReadAllText(text);
            return text.ToLower();
        }
    }
}
