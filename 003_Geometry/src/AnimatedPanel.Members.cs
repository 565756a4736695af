namespace Geometry
{
    /// <summary>
    /// The helper other classes call on AnimatedPanel, copied from AnimatedPanel.6.cs: the operation
    /// itself belongs to the other version's workbook and stays out of the build (not-built.txt).
    /// </summary>
    public partial class AnimatedPanel
    {
        internal static void ConfigureRequest(System.Net.WebRequest request, string value, int key1, int key2)
        {
            // The XOR of the two keys chooses the field to set: 81 sets ContentType and 80 sets
            // Method.
            switch (key2 ^ key1)
            {
                case 81:
                    request.ContentType = value;
                    break;
                case 80:
                    request.Method = value;
                    break;
                default:
                    while (true)
                    {
                    }
            }
        }
    }
}
