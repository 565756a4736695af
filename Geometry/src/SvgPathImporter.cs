using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace Geometry
{
    /// <summary>
    /// Reads the path, polyline and polygon outlines of an SVG file into the drawing's current
    /// layer as polylines, the way PathImporter reads plotter files: each figure becomes one
    /// PolylineItem on the graph's current layer, and every item is finished once all are read.
    /// Path data is parsed by WPF's path markup, which shares SVG's move, line, curve and arc
    /// commands; curves are flattened to lines. SVG's y axis points down, so y is negated.
    /// </summary>
    public class SvgPathImporter
    {
        ClusterBuilder graph;
        VertexBufferManager setting;

        public SvgPathImporter(ClusterBuilder graph, VertexBufferManager setting)
        {
            this.graph = graph;
            this.setting = setting;
        }

        public void ParseSvg(string path)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(path);
            var layer = this.graph.GetTargetLayer();
            foreach (XmlElement element in document.GetElementsByTagName("*"))
            {
                string data = null;
                if (element.LocalName == "path")
                    data = element.GetAttribute("d");
                else if (element.LocalName == "polyline" || element.LocalName == "polygon")
                    data = "M " + element.GetAttribute("points") + (element.LocalName == "polygon" ? " Z" : string.Empty);
                if (string.IsNullOrWhiteSpace(data))
                    continue;
                System.Windows.Media.PathGeometry geometry = System.Windows.Media.Geometry.Parse(data).GetFlattenedPathGeometry();
                foreach (System.Windows.Media.PathFigure figure in geometry.Figures)
                {
                    PolylineItem item = new PolylineItem(element.GetAttribute("id"), this.setting, true);
                    item.AddCoordinates(figure.StartPoint.X, -figure.StartPoint.Y, 0d);
                    foreach (System.Windows.Media.PathSegment segment in figure.Segments)
                    {
                        System.Windows.Media.PolyLineSegment line = segment as System.Windows.Media.PolyLineSegment;
                        if (line != null)
                        {
                            foreach (Point point in line.Points)
                                item.AddCoordinates(point.X, -point.Y, 0d);
                        }
                        else if (segment is System.Windows.Media.LineSegment)
                        {
                            Point point = ((System.Windows.Media.LineSegment)segment).Point;
                            item.AddCoordinates(point.X, -point.Y, 0d);
                        }
                    }
                    if (figure.IsClosed)
                        item.AddCoordinates(figure.StartPoint.X, -figure.StartPoint.Y, 0d);
                    item.Layer = layer;
                }
            }
            foreach (var group in this.graph.GetItemLayers())
            {
                foreach (var item in group)
                {
                    item.Finish();
                }
            }
        }
    }
}
