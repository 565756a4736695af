/*
 * Loads a triangle mesh file into a list of MeshFace objects, each holding an anchor point and
 * three vertices. LoadPoints compares the first five bytes with a decoded marker. On a match it
 * hands the path to the line-based ReadAscii. When that finds no faces, or the marker does not
 * match, it reopens the file and reads fixed-size binary records. ReadAscii turns each coordinate
 * line into a Point3D through ParsePoint.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class PointCloudReader
    {
        /// <summary>
        /// Returns an empty list when the file does not exist. The binary loop adds faces one at a
        /// time and the catch below absorbs any exception, so a read error part way through still
        /// returns the faces read before it.
        /// </summary>
        public List<MeshFace> LoadPoints(string path)
        {
            List<MeshFace> faces = new List<MeshFace>();
            if (File.Exists(path))
            {
                try
                {
                    var stream = new FileStream(path, FileMode.Open);
                    var reader = new BinaryReader(stream);
                    byte[] header = reader.ReadBytes(5);
                    if (StringDecoder.DecodeString5(1122166291).Equals(Encoding.ASCII.GetString(header), StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Both readers are closed before ReadAscii opens its own StreamReader on
                        // the same path.
                        reader.Close();
                        stream.Close();
                        faces = ReadAscii(path);
                        // An empty text result falls through to the binary parse below, so a
                        // binary file whose header happens to start with the marker still loads.
                        if (faces.Count > 0)
                        {
                            return faces;
                        }
                    }
                    reader.Close();
                    stream.Close();
                    // Reopening moves back to the start, because the five marker bytes were
                    // already consumed.
                    stream = new FileStream(path, FileMode.Open);
                    reader = new BinaryReader(stream);
                    // Skips an 80-byte header; a 32-bit record count follows it.
                    reader.ReadBytes(80);
                    int count = reader.ReadInt32();
                    double x = 0.0, y = 0.0, z = 0.0;
                    int read = 0;
                    // Each record is 50 bytes: twelve 4-byte floats for the anchor and then
                    // vertices A, B and C, plus a 2-byte trailing field. A count of 0 gives an
                    // empty list. A count larger than the data makes a read fail at end of stream.
                    while (read < count)
                    {
                        MeshFace face = new MeshFace();
                        x = reader.ReadSingle();
                        y = reader.ReadSingle();
                        z = reader.ReadSingle();
                        face.Anchor = new Point3D(x, y, z);
                        x = reader.ReadSingle();
                        y = reader.ReadSingle();
                        z = reader.ReadSingle();
                        face.VertexA = new Point3D(x, y, z);
                        x = reader.ReadSingle();
                        y = reader.ReadSingle();
                        z = reader.ReadSingle();
                        face.VertexB = new Point3D(x, y, z);
                        x = reader.ReadSingle();
                        y = reader.ReadSingle();
                        z = reader.ReadSingle();
                        face.VertexC = new Point3D(x, y, z);
                        // The trailing 16-bit value is read only to advance to the next record.
                        reader.ReadInt16();
                        faces.Add(face);
                        read++;
                    }
                    reader.Close();
                    stream.Close();
                }
                catch
                {
                }
            }
            // Holds whatever the last path that ran collected.
            return faces;
        }

        /// <summary>
        /// A face starts at a line whose trimmed text begins with the decoded marker, and the
        /// anchor is parsed from that same line. The following line is skipped, and the next three
        /// lines give vertices A, B and C in that order.
        /// </summary>
        private List<MeshFace> ReadAscii(string path)
        {
            string line;
            var faces = new List<MeshFace>();

            using (StreamReader reader = new StreamReader(path))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.StartsWith(StringDecoder.Decode(1825513783)))
                    {
                        MeshFace face = new MeshFace();
                        face.Anchor = ParsePoint(line.Replace(StringDecoder.ResolveString(1296867220), StringDecoder.DecodeString3(1419167300)).Replace(StringDecoder.DecodeString3(1419167534), StringDecoder.ResolveString(1296867048)).Trim());
                        reader.ReadLine();
                        Point3D point = default(Point3D);
                        point = ParsePoint(reader.ReadLine().Replace(StringDecoder.DecodeString2(673209812), StringDecoder.DecodeString(1266591437)).Trim());
                        face.VertexA = point;
                        point = ParsePoint(reader.ReadLine().Replace(StringDecoder.ResolveString(1296867227), StringDecoder.DecodeString3(1419167300)).Trim());
                        face.VertexB = point;
                        point = ParsePoint(reader.ReadLine().Replace(StringDecoder.DecodeString4(877434362), StringDecoder.ResolveString2(2082973737)).Trim());
                        face.VertexC = point;
                        faces.Add(face);
                    }
                }
                reader.Close();
            }
            return faces;
        }

        /// <summary>
        /// Splits the text at spaces using invariant culture. The first completed token becomes X,
        /// the second becomes Y, and the characters after the last space become Z.
        /// </summary>
        private Point3D ParsePoint(string text)
        {
            // double.MinValue marks X and Y as not yet set. A coordinate that parses to exactly
            // that value leaves its slot open for the next token.
            double x = double.MinValue;
            double y = double.MinValue;
            string token = StringDecoder.DecodeString5(1122166639);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == ' ')
                {
                    if (token.Length > 0)
                    {
                        if (x == double.MinValue)
                        {
                            x = Convert.ToDouble(token, CultureInfo.InvariantCulture);
                        }
                        else if (y == double.MinValue)
                        {
                            y = Convert.ToDouble(token, CultureInfo.InvariantCulture);
                        }
                        token = StringDecoder.DecodeString4(877434034);
                    }
                }
                else
                {
                    token = token + text[i];
                }
            }
            double z = Convert.ToDouble(token, CultureInfo.InvariantCulture);

            return new Point3D(x, y, z);
        }
    }
}
