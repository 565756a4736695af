namespace Geometry
{
    public partial class Polyline3D
    {
        internal static double Min(double first, double second, int key1, int key2)
        {
            return System.Math.Min(first, second);
        }

        internal static void PumpMessages(int key1, int key2)
        {
            System.Windows.Forms.Application.DoEvents();
        }

        // The callers' names for the first, second and last point.
        public System.Windows.Media.Media3D.Point3D GetFirst()
        {
            return this.First();
        }

        public System.Windows.Media.Media3D.Point3D StartPoint()
        {
            return this.First();
        }

        public System.Windows.Media.Media3D.Point3D FirstPoint()
        {
            return this.First();
        }

        public System.Windows.Media.Media3D.Point3D FirstVertex()
        {
            return this.First();
        }

        public System.Windows.Media.Media3D.Point3D GetSecond()
        {
            return base[1];
        }

        public System.Windows.Media.Media3D.Point3D EndPoint()
        {
            return this.Last();
        }

        public System.Windows.Media.Media3D.Point3D LastPoint()
        {
            return this.Last();
        }
    }
}
