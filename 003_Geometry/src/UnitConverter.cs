namespace Geometry
{
    public static class UnitConverter
    {
        /// <summary>
        /// Inches to millimetres.
        /// </summary>
        internal static double FromInch(double inches, int key1, int key2)
        {
            return inches * 25.4;
        }
    }
}
