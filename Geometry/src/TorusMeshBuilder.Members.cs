namespace Geometry
{
    public partial class TorusMeshBuilder
    {
        internal static string DecodeText(System.Text.Encoding encoding, byte[] bytes, int key1, int key2)
        {
            return encoding.GetString(bytes);
        }
    }
}
