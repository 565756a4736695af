using System;
using System.Globalization;
using System.IO;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;
using System.Xml;

namespace Geometry
{
    /// <summary>
    /// A store of named, nested entries that shapes write their fields to and read them back
    /// from, kept as XML: WriteHeader opens a block, WriteEnd closes it, WriteNamedValue writes
    /// one entry. Reading walks the entries with ReadNext; GetValueKind is 0 on the start of an
    /// entry. Numbers and points are written in the invariant culture, points as "x y z".
    /// </summary>
    public class TaggedBinaryStore
    {
        private const string PointName = "Point3D";

        private XmlReader reader;

        private XmlWriter writer;

        public TaggedBinaryStore(XmlReader reader)
        {
            this.reader = reader;
        }

        public TaggedBinaryStore(XmlWriter writer)
        {
            this.writer = writer;
        }

        // Reading

        public int GetDepth()
        {
            return reader.Depth;
        }

        public void ReadNext()
        {
            reader.Read();
        }

        /// <summary>
        /// 0 on the start of an entry, 1 on its end, 2 on anything else.
        /// </summary>
        public int GetValueKind()
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    return 0;
                case XmlNodeType.EndElement:
                    return 1;
                default:
                    return 2;
            }
        }

        /// <summary>
        /// The name of the entry the store stands on; null when it stands on no entry.
        /// </summary>
        public string GetCurrentName()
        {
            return reader.NodeType == XmlNodeType.Element ? reader.Name : null;
        }

        public bool ReadBoolean()
        {
            return reader.ReadElementContentAsBoolean();
        }

        public double ReadDouble()
        {
            return double.Parse(reader.ReadElementContentAsString(), CultureInfo.InvariantCulture);
        }

        public int ReadInt32()
        {
            return int.Parse(reader.ReadElementContentAsString(), CultureInfo.InvariantCulture);
        }

        public Point3D ReadPoint3D()
        {
            string[] parts = reader.ReadElementContentAsString().Split(' ');
            return new Point3D(
                double.Parse(parts[0], CultureInfo.InvariantCulture),
                double.Parse(parts[1], CultureInfo.InvariantCulture),
                double.Parse(parts[2], CultureInfo.InvariantCulture));
        }

        // Writing

        public void WriteHeader(string name)
        {
            writer.WriteStartElement(name);
        }

        public void WriteEnd()
        {
            writer.WriteEndElement();
        }

        public void WriteNamedValue(string name, object value)
        {
            writer.WriteElementString(name, ToText(value));
        }

        public void WritePoint3D(Point3D point)
        {
            writer.WriteElementString(PointName, ToText(point));
        }

        private static string ToText(object value)
        {
            if (value is Point3D)
            {
                Point3D point = (Point3D)value;
                return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", point.X, point.Y, point.Z);
            }
            if (value is bool)
                return XmlConvert.ToString((bool)value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static void SetRangeValue(RangeBase range, double value, int key1, int key2)
        {
            range.Value = value;
        }

        internal static long ReadInt64Value(BinaryReader reader, int key1, int key2)
        {
            return reader.ReadInt64();
        }

        internal static double GetScrollValue(ScrollEventArgs e, int key1, int key2)
        {
            return e.NewValue;
        }
    }
}
