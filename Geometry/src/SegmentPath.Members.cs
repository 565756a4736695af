using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class SegmentPath
    {
        public PointList GetPoints()
        {
            return this.ToPointList();
        }

        public PointList ToPoints()
        {
            return this.ToPointList();
        }

        public PointList GetPointList()
        {
            return this.ToPointList();
        }

        public PointList AsPointList()
        {
            return this.ToPointList();
        }

        public bool Encloses(Point3D point)
        {
            return this.ContainsPoint(point);
        }

        public bool Surrounds(Point3D point)
        {
            return this.ContainsPoint(point);
        }

        public double TotalLength()
        {
            return this.Length();
        }
    }
}
