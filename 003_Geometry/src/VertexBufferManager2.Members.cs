namespace Geometry
{
    public partial class VertexBufferManager2
    {
        internal static string ReadSource(string text, int key1, int key2)
        {
            return text.ToLower();
        }
    }
}
