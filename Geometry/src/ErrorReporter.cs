global using PolylineComparer = Geometry.ErrorReporter;

using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Xml;

namespace Geometry
{
    /// <summary>
    /// Reads and writes lists of outlines, tests outlines against each other, and a few small
    /// helpers. PolylineComparer is the same class under another name.
    /// </summary>
    public static class ErrorReporter
    {
        /// <summary>
        /// Reads what WriteLists wrote after its name: the count of outlines, then each outline
        /// as PointListExtensions.WritePoints lays it out.
        /// </summary>
        public static void ReadLists(List<PointList> lists, BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                PointList points = new PointList();
                points.ReadPoints(reader);
                lists.Add(points);
            }
        }

        public static void ReadPointLists(List<PointList> lists, BinaryReader reader)
        {
            ReadLists(lists, reader);
        }

        public static void ReadPaths(List<PointList> lists, BinaryReader reader)
        {
            ReadLists(lists, reader);
        }

        public static void Read(List<PointList> lists, BinaryReader reader)
        {
            ReadLists(lists, reader);
        }

        public static void ReadOutlines(List<PointList> lists, BinaryReader reader)
        {
            ReadLists(lists, reader);
        }

        /// <summary>
        /// Writes the name as the record's tag, then the count of outlines and each outline.
        /// </summary>
        public static void WriteLists(BinaryWriter writer, string name, List<PointList> lists)
        {
            writer.Write(name);
            writer.Write(lists.Count);
            foreach (PointList points in lists)
            {
                points.WritePoints(writer);
            }
        }

        public static void WritePointLists(BinaryWriter writer, string name, List<PointList> lists)
        {
            WriteLists(writer, name, lists);
        }

        public static void WritePaths(BinaryWriter writer, string name, List<PointList> lists)
        {
            WriteLists(writer, name, lists);
        }

        public static void Write(BinaryWriter writer, string name, List<PointList> lists)
        {
            WriteLists(writer, name, lists);
        }

        public static void WriteOutlines(BinaryWriter writer, string name, List<PointList> lists)
        {
            WriteLists(writer, name, lists);
        }

        /// <summary>
        /// The box around all outlines. lists must hold at least one outline.
        /// </summary>
        public static Rect3D GetBounds(List<PointList> lists)
        {
            Rect3D bounds = lists[0].BoundingBox();
            for (int i = 1; i < lists.Count; i++)
            {
                bounds.Union(lists[i].BoundingBox());
            }
            return bounds;
        }

        /// <summary>
        /// True when every point of inner lies inside outer.
        /// </summary>
        public static bool IsInside(List<Point> outer, List<Point> inner)
        {
            return ToPoints3D(outer).ContainsAll(ToPoints3D(inner));
        }

        public static bool Encloses(List<Point> outer, List<Point> inner)
        {
            return IsInside(outer, inner);
        }

        private static List<Point3D> ToPoints3D(List<Point> points)
        {
            List<Point3D> result = new List<Point3D>(points.Count);
            foreach (Point point in points)
            {
                result.Add(point.ToPoint3D());
            }
            return result;
        }

        internal static bool IsRectEmpty(ref Rect rect, int key1, int key2)
        {
            return rect.IsEmpty;
        }

        internal static bool IsEmptyRect(ref Rect rect, int key1, int key2)
        {
            return rect.IsEmpty;
        }

        internal static void SetXmlResolver(XmlTextReader reader, XmlResolver resolver, int key1, int key2)
        {
            reader.XmlResolver = resolver;
        }

        internal static RowDefinition GetRow(RowDefinitionCollection rows, int index, int key1, int key2)
        {
            return rows[index];
        }
    }
}
