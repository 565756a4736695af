namespace Geometry
{
    public partial class ViewportControl
    {
        internal static string ParseText(string text, int key1, int key2)
        {
            return text.Trim();
        }
    }
}
