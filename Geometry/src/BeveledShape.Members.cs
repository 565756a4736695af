namespace Geometry
{
    public partial class BeveledShape
    {
        internal static System.Drawing.FontFamily[] GetFontFamilies(int key1, int key2)
        {
            return System.Drawing.FontFamily.Families;
        }
    }
}
