using System.Windows.Media.Media3D;
using System.Xml;

namespace Geometry
{
    public partial class ArcEdge
    {
        public Point3D GetFirst()
        {
            return this.StartPoint();
        }

        public Point3D GetLast()
        {
            return this.EndPoint();
        }

        public Point3D GetStart()
        {
            return this.StartPoint();
        }

        public Point3D GetEnd()
        {
            return this.EndPoint();
        }

        public void SetStartPoint(Point3D point)
        {
            this.StartPoint(point);
        }

        internal static XmlNodeType GetNodeType(XmlReader reader, int key1, int key2)
        {
            return reader.NodeType;
        }
    }
}
