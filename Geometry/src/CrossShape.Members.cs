namespace Geometry
{
    public partial class CrossShape
    {
        internal static bool IsDifferent(string first, string second, int key1, int key2)
        {
            return first != second;
        }
    }
}
