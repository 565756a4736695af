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

        public PointList ႨႠႷ()
        {
            return this.ToPointList();
        }

        public bool Encloses(Point3D point)
        {
            return this.ContainsPoint(point);
        }

        public bool ႠႰ(Point3D point)
        {
            return this.ContainsPoint(point);
        }

        public double ႨႳႣ()
        {
            return this.Length();
        }
    }
}
