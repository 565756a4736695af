/*
 * Keeps a path's contours as colored line-strip vertices in a mesh slice and can tessellate the
 * closed contours into indexed fill buffers that address the same slice. The root renderer owns
 * the contours, the tessellation output and the fill buffers. Child renderers register with their
 * parent, share its contours and fill buffers, and keep their own vertex copy so they can carry a
 * different color. Tessellation runs lazily from UploadBuffers, and WriteIndexBuffer marks one
 * line strip per contour. WriteState and ReadState store and restore the geometry and the fill
 * data in one fixed field order.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;

    public class GlyphRenderer : IDisposable
    {
        private PathGeometry source;
        /// <summary>
        /// Mesh slice holding every stroke point in contour order, followed by the extra vertices
        /// from tessellation; fill indices and line-strip ranges are offsets into it.
        /// </summary>
        private BufferSlice vertexSlice;
        private Point extent;
        private Point origin;
        private double angle;
        private double level;
        private BufferManager bufferManager;
        private BufferFactory bufferFactory;
        private double thickness;
        private double baseThickness;
        private Color color;
        /// <summary>
        /// Contours as point lists; unless the path is a PathBuilder3 each ends with a copy of its
        /// first point, and the constructor negates Y in place.
        /// </summary>
        private List<List<Point>> strokes;
        private bool isTessellated;
        /// <summary>
        /// Index buffers built from the tessellation; only a root fills and disposes them, and
        /// children draw with their parent's list.
        /// </summary>
        private List<BufferBase> fillBuffers;
        private bool isChild;
        private GlyphRenderer parent;
        private int kind;
        /// <summary>
        /// One index array per tessellated polygon, at the same position as its ranges array in
        /// fillRanges.
        /// </summary>
        private List<int[]> fillIndices;
        /// <summary>
        /// Per polygon, pairs of (index count, primitive code) that split the matching fillIndices
        /// array into consecutive runs.
        /// </summary>
        private List<int[]> fillRanges;
        /// <summary>
        /// Flat x, y, z triples for vertices the tessellator added; they are stored after the
        /// stroke vertices in the slice.
        /// </summary>
        private double[] combinedCoords;
        private List<GlyphRenderer> children;
        /// <summary>
        /// Sum of all contour point counts, which is also the slice offset where the combined
        /// vertices begin.
        /// </summary>
        private int strokeVertexCount;

        public double ExtentX
        {
            get { return this.extent.X; }
        }

        public double ExtentY
        {
            get { return this.extent.Y; }
        }

        public Color Color
        {
            get { return this.color; }
        }

        public int VertexCount
        {
            get { return this.kind; }
        }

        /// <summary>
        /// A child reads its parent's list, so both always see the same contours.
        /// </summary>
        public List<List<Point>> Strokes
        {
            get
            {
                if (this.isChild)
                {
                    return this.parent.strokes;
                }
                return this.strokes;
            }
        }

        public bool IsChild
        {
            get { return this.isChild; }
        }

        public PathGeometry Source
        {
            get { return this.source; }
        }

        /// <summary>
        /// Root constructor: copies the path's metrics, collects its contours and, for
        /// non-PathBuilder3 paths, closes them and uploads their vertices at once.
        /// </summary>
        public GlyphRenderer(BufferManager manager, BufferFactory factory, PathGeometry path, Color color, double thickness)
        {
            this.isChild = false;
            this.source = path;
            this.bufferManager = manager;
            this.bufferFactory = factory;
            this.baseThickness = thickness;
            this.thickness = thickness;
            this.color = color;
            this.kind = this.source.GetKind();
            this.extent = new Point(path.GetWidth(), path.GetHeight());
            this.origin = new Point(path.GetOrigin().X, path.GetOrigin().Y);
            this.angle = path.GetAngle();
            this.level = path.GetLevel();
            this.strokes = new List<List<Point>>();
            int totalPointCount = 0;
            for (int i = 0; i < path.GetContours().Count; i++)
            {
                List<Point> item = path.GetContour(i);
                // Appending the first point closes the contour, so a 4-point contour becomes 5
                // points and adds 5 to the total used to size the slice.
                if (!(path is PathBuilder3))
                {
                    item.Add(item[0]);
                }
                totalPointCount += item.Count;
                this.strokes.Add(item);
            }
            // PathBuilder3 paths get no slice here, so their contours are neither flipped nor
            // uploaded by this constructor.
            if (!(path is PathBuilder3))
            {
                this.vertexSlice = manager.AllocateMesh(totalPointCount, manager.Device2().VertexFormat(), true);
                this.strokeVertexCount = 0;
                foreach (List<Point> list in this.strokes)
                {
                    this.strokeVertexCount += list.Count;
                    // The Y negation changes the lists stored in strokes, so later tessellation
                    // and WriteState use the flipped coordinates.
                    this.FlipAndUpload(list);
                }
            }
            this.parent = null;
            this.fillBuffers = new List<BufferBase>();
            this.fillRanges = new List<int[]>();
            this.fillIndices = new List<int[]>();
            this.children = new List<GlyphRenderer>();
            this.combinedCoords = new double[0];
        }

        /// <summary>
        /// A child releases only its own vertex slice; the shared fill buffers are disposed once,
        /// by the tessellated root that built them.
        /// </summary>
        public void Dispose()
        {
            this.bufferManager.ReleaseMesh(this.vertexSlice);
            if (this.isTessellated && !this.isChild)
            {
                foreach (BufferBase buffer in this.fillBuffers)
                {
                    buffer.Dispose();
                }
            }
        }

        /// <summary>
        /// Child constructor: shares the parent's contours and settings but keeps its own color,
        /// and CopyParentVertices gives it its own slice with that color baked in.
        /// </summary>
        public GlyphRenderer(GlyphRenderer parent, Color color)
        {
            this.isChild = true;
            this.parent = parent;
            // A child's own children list stays null, so a renderer built from a child is not
            // registered with it.
            if (this.parent.children != null)
            {
                this.parent.children.Add(this);
            }
            this.source = parent.source;
            this.extent = parent.extent;
            this.origin = parent.origin;
            this.angle = parent.angle;
            this.level = parent.level;
            this.bufferManager = parent.bufferManager;
            this.thickness = parent.thickness;
            this.baseThickness = parent.baseThickness;
            this.strokes = parent.strokes;
            this.kind = parent.kind;
            this.isTessellated = parent.isTessellated;
            this.color = color;
            this.CopyParentVertices();
        }

        /// <summary>
        /// Builds an empty root with only buffers, thickness and source set; ReadState is expected
        /// to fill the geometry, which it adds to these empty lists.
        /// </summary>
        public GlyphRenderer(BufferManager manager, BufferFactory factory, PathGeometry path, double thickness)
        {
            this.bufferManager = manager;
            this.bufferFactory = factory;
            this.thickness = thickness;
            this.strokes = new List<List<Point>>();
            this.fillBuffers = new List<BufferBase>();
            this.fillRanges = new List<int[]>();
            this.fillIndices = new List<int[]>();
            this.source = path;
            this.children = new List<GlyphRenderer>();
            this.combinedCoords = new double[0];
        }

        public double GetValueAt(int index)
        {
            return this.source.GetCachedValue(index);
        }

        /// <summary>
        /// Negates Y in each point before upload; the list is changed in place, not copied.
        /// </summary>
        private void FlipAndUpload(List<Point> points)
        {
            for (int i = 0; i < points.Count; i++)
            {
                Point point = points[i];
                point.Y = -point.Y;
                points[i] = point;
            }
            this.bufferManager.UploadData<ColoredVertex>(this.vertexSlice, this.ToVertices(points));
        }

        /// <summary>
        /// Every vertex gets z = 0 and this renderer's color, which is why a child needs its own
        /// slice to show another color.
        /// </summary>
        private ColoredVertex[] ToVertices(List<Point> points)
        {
            ColoredVertex[] vertices = new ColoredVertex[points.Count];
            for (int i = 0; i < vertices.Length; i++)
            {
                Point point = points[i];
                vertices[i] = new ColoredVertex(new SlimDX.Vector3((float)point.X, (float)point.Y, 0f), this.color);
            }
            return vertices;
        }

        /// <summary>
        /// Reads the flat array in groups of three; integer division drops one or two trailing
        /// values, so a length of 7 gives 2 vertices.
        /// </summary>
        private ColoredVertex[] CoordsToVertices(double[] coords)
        {
            ColoredVertex[] vertices = new ColoredVertex[coords.Length / 3];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new ColoredVertex(new SlimDX.Vector3((float)coords[i * 3], (float)coords[(i * 3) + 1], (float)coords[(i * 3) + 2]), this.color);
            }
            return vertices;
        }

        /// <summary>
        /// Sets one line strip per contour; the count passed is points minus one, so contours of 5
        /// and 4 points give (start 0, 4 segments) and (start 5, 3 segments).
        /// </summary>
        public void WriteIndexBuffer()
        {
            List<List<Point>> lines = this.Strokes;
            int start = 0;
            for (int i = 0; i < this.strokes.Count; i++)
            {
                this.bufferManager.SetVertexRange(this.vertexSlice, this.bufferManager.Device2().LineStripType(), start, lines[i].Count - 1);
                start += lines[i].Count;
            }
        }

        /// <summary>
        /// Tessellates on first use, then attaches each fill buffer to this renderer's slice; a
        /// child uses the parent's buffers, whose indices fit its copy because the vertex layout is
        /// the same.
        /// </summary>
        public void UploadBuffers()
        {
            if (!this.isTessellated)
            {
                this.TessellateFill();
            }
            List<BufferBase> buffers = this.isChild ? this.parent.fillBuffers : this.fillBuffers;
            foreach (BufferBase buffer in buffers)
            {
                this.bufferManager.ApplyDescriptor(this.vertexSlice, buffer);
            }
        }

        /// <summary>
        /// Groups the contours into polygons, an outer contour with the contours inside it as
        /// holes, passes each polygon to the tessellator and keeps its index runs. Vertex ids are
        /// given as positions in the slice, so the returned indices address the stroke vertices
        /// directly. Afterwards the slice is rebuilt with the combined vertices and the fill
        /// buffers are created.
        /// </summary>
        private void TessellateFill()
        {
            if (this.isTessellated)
            {
                return;
            }
            // A child has no fill data of its own; it makes sure the parent is tessellated and
            // only marks itself.
            if (this.isChild)
            {
                if (!this.parent.isTessellated)
                {
                    this.parent.TessellateFill();
                }
                this.isTessellated = true;
                return;
            }
            FileLogger.Acknowledge(string.Concat(new object[]
            {
                StringDecoder.ResolveCachedString(1265196623),
                ((char)this.source.GetKind()).ToString(),
                StringDecoder.DecodeString2(417595816),
                this.thickness,
                StringDecoder.DecryptString4(1188681632),
                this.color
            }));
            // Works on a copy so contours can be removed while grouping without changing strokes.
            List<List<Point>> remaining = new List<List<Point>>(this.strokes);
            List<double> coords = new List<double>();
            this.strokeVertexCount = 0;
            foreach (List<Point> stroke in this.strokes)
            {
                this.strokeVertexCount += stroke.Count;
            }
            Tesselator.Instance.ReserveVertices(this.strokeVertexCount);
            while (remaining.Count > 0)
            {
                List<List<Point>> polygon = new List<List<Point>>();
                List<Point> outer = remaining[0];
                // Any contour whose points all lie inside the current outer becomes one of its
                // holes and is removed from the pool.
                for (int i = 1; i < remaining.Count; i++)
                {
                    if (PolylineExtensions.ContainsAllPoints(outer, remaining[i]))
                    {
                        polygon.Add(remaining[i]);
                        remaining.RemoveAt(i);
                        i--;
                    }
                    else if (PolylineExtensions.ContainsAllPoints(remaining[i], outer))
                    {
                        // If the current outer lies inside another contour, it becomes a hole and
                        // that other contour moves to the front as the new outer, restarting the
                        // scan.
                        polygon.Add(outer);
                        remaining.Remove(outer);
                        i--;
                        outer = remaining[i];
                        remaining.Remove(outer);
                        remaining.Insert(0, outer);
                        i = 0;
                    }
                }
                // The outer contour goes first, ahead of its holes, when it is passed to the
                // tessellator.
                polygon.Insert(0, outer);
                remaining.Remove(outer);
                int[] strokeIndices = new int[polygon.Count];
                for (int i = 0; i < polygon.Count; i++)
                {
                    // IndexOf matches by reference, giving each grouped contour's position in
                    // strokes.
                    strokeIndices[i] = this.strokes.IndexOf(polygon[i]);
                }
                Tesselator.Instance.StartPolygon();
                for (int j = 0; j < polygon.Count; j++)
                {
                    int vertexIndex = 0;
                    // The first vertex id is the sum of the point counts of earlier contours; with
                    // contours of 5 and 4 points the second starts at 5.
                    for (int l = 0; l < strokeIndices[j]; l++)
                    {
                        vertexIndex += this.strokes[l].Count;
                    }
                    Tesselator.Instance.StartContour();
                    // Stops one short of the end so the closing copy of the first point is not
                    // passed again.
                    for (int m = 0; m < polygon[j].Count - 1; m++)
                    {
                        Point point = polygon[j][m];
                        Tesselator.Instance.AddVertexCoords(new double[] { point.X, point.Y, 0.0 }, vertexIndex++);
                    }
                    Tesselator.Instance.FinishContour();
                }
                Tesselator.Instance.FinishPolygon();
                Tesselator.Instance.Tessellate();
                // Extra vertices from every polygon are collected in order into one array.
                if (Tesselator.Instance.CombinedCoords.Length > 0)
                {
                    coords.AddRange(Tesselator.Instance.CombinedCoords);
                }
                int[] indices = Tesselator.Instance.Indices;
                int[] ranges = Tesselator.Instance.Indexes;
                this.fillRanges.Add(ranges);
                this.fillIndices.Add(indices);
            }
            this.combinedCoords = new double[0];
            if (coords.Count > 0)
            {
                this.combinedCoords = coords.ToArray();
            }
            // The slice must hold the combined vertices before buffers are built and children copy
            // it.
            this.RebuildVertexBuffer();
            this.BuildFillBuffers();
            foreach (GlyphRenderer child in this.children)
            {
                child.CopyParentVertices();
            }
            this.isTessellated = true;
        }

        /// <summary>
        /// Turns each (count, code) pair into its own index buffer: code 0 is a triangle list, 1 a
        /// strip, 2 a fan, and other codes leave the type at 0. A run starts at the sum of the
        /// earlier counts in the same array, so ranges {6,0,4,2} give a 6-index list from offset 0
        /// and a 4-index fan from offset 6.
        /// </summary>
        private void BuildFillBuffers()
        {
            int total = this.strokeVertexCount + this.combinedCoords.Length / 3;
            for (int i = 0; i < this.fillRanges.Count; i++)
            {
                int[] ranges = this.fillRanges[i];
                int[] indices = this.fillIndices[i];
                for (int j = 0; j < ranges.Length; j += 2)
                {
                    int primitiveType = 0;
                    if (ranges[j + 1] == 0)
                    {
                        primitiveType = this.bufferManager.Device2().TriangleListType();
                    }
                    if (ranges[j + 1] == 1)
                    {
                        primitiveType = this.bufferManager.Device2().TriangleStripType();
                    }
                    if (ranges[j + 1] == 2)
                    {
                        primitiveType = this.bufferManager.Device2().TriangleFanType();
                    }
                    int offset = 0;
                    for (int k = 0; k < j; k += 2)
                    {
                        offset += ranges[k];
                    }
                    // Total is the vertex count. Once it reaches 32767, the top of a signed
                    // 16-bit value, buffers switch to 32-bit int indices instead of short ones.
                    if (total >= 32767)
                    {
                        BufferBase buffer = this.bufferFactory.Create(ranges[j], primitiveType, false);
                        int[] data = new int[ranges[j]];
                        for (int l = 0; l < data.Length; l++)
                        {
                            data[l] = indices[offset + l];
                        }
                        buffer.Write<int>(data);
                        this.fillBuffers.Add(buffer);
                    }
                    else
                    {
                        BufferBase buffer = this.bufferFactory.Create(ranges[j], primitiveType, true);
                        short[] data = new short[ranges[j]];
                        for (int l = 0; l < data.Length; l++)
                        {
                            data[l] = (short)indices[offset + l];
                        }
                        buffer.Write<short>(data);
                        this.fillBuffers.Add(buffer);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the slice with one holding the stroke vertices, then the combined vertices, and
        /// refreshes every registered child.
        /// </summary>
        private void RebuildVertexBuffer()
        {
            this.bufferManager.ReleaseMesh(this.vertexSlice);
            this.vertexSlice = this.bufferManager.AllocateMesh(this.strokeVertexCount + this.combinedCoords.Length, this.bufferManager.Device2().VertexFormat(), true);
            foreach (List<Point> stroke in this.strokes)
            {
                this.bufferManager.UploadData<ColoredVertex>(this.vertexSlice, this.ToVertices(stroke));
            }
            if (this.combinedCoords.Length > 0)
            {
                this.bufferManager.UploadData<ColoredVertex>(this.vertexSlice, this.CoordsToVertices(this.combinedCoords));
            }
            foreach (GlyphRenderer child in this.children)
            {
                child.CopyParentVertices();
            }
        }

        /// <summary>
        /// Builds this renderer's slice from the parent's contours and combined vertices in the
        /// same order but with this renderer's color.
        /// </summary>
        private void CopyParentVertices()
        {
            this.bufferManager.ReleaseMesh(this.vertexSlice);
            this.vertexSlice = this.bufferManager.AllocateMesh(this.parent.strokeVertexCount + this.parent.combinedCoords.Length, this.bufferManager.Device2().VertexFormat(), true);
            foreach (List<Point> stroke in this.parent.strokes)
            {
                this.bufferManager.UploadData<ColoredVertex>(this.vertexSlice, this.ToVertices(stroke));
            }
            if (this.parent.combinedCoords.Length > 0)
            {
                this.bufferManager.UploadData<ColoredVertex>(this.vertexSlice, this.CoordsToVertices(this.parent.combinedCoords));
            }
        }

        /// <summary>
        /// Reads fields in exactly the order WriteState writes them. Points are kept as stored and
        /// not negated again. The fill data is checked before any buffer is built from it.
        /// </summary>
        public void ReadState(BinaryReader reader)
        {
            this.extent = GdiCleanup.ReadPoint(reader);
            this.origin = GdiCleanup.ReadPoint(reader);
            this.angle = reader.ReadDouble();
            this.level = reader.ReadDouble();
            this.thickness = reader.ReadDouble();
            this.baseThickness = reader.ReadDouble();
            this.color = GdiCleanup.ReadColor(reader);
            this.isTessellated = reader.ReadBoolean();
            this.kind = reader.ReadInt32();
            int vertexCount = 0;
            // Each count is checked against the bytes left in the stream before any list is
            // allocated.
            int strokeCount = ReadCount(reader, 4);
            for (int i = 0; i < strokeCount; i++)
            {
                List<Point> stroke = new List<Point>();
                int pointCount = ReadCount(reader, 1);
                vertexCount += pointCount;
                for (int j = 0; j < pointCount; j++)
                {
                    stroke.Add(GdiCleanup.ReadPoint(reader));
                }
                this.strokes.Add(stroke);
            }
            int rangeCount = ReadCount(reader, 4);
            for (int i = 0; i < rangeCount; i++)
            {
                int[] ranges = new int[ReadCount(reader, 4)];
                for (int j = 0; j < ranges.Length; j++)
                {
                    ranges[j] = reader.ReadInt32();
                }
                this.fillRanges.Add(ranges);
            }
            this.combinedCoords = new double[ReadCount(reader, 8)];
            for (int i = 0; i < this.combinedCoords.Length; i++)
            {
                this.combinedCoords[i] = reader.ReadDouble();
            }
            int indexCount = ReadCount(reader, 4);
            for (int i = 0; i < indexCount; i++)
            {
                int[] indices = new int[ReadCount(reader, 4)];
                for (int j = 0; j < indices.Length; j++)
                {
                    indices[j] = reader.ReadInt32();
                }
                this.fillIndices.Add(indices);
            }
            this.CheckFillData();
            // The slice is sized from the point counts read above plus the combined vertices,
            // which follow the stroke points.
            this.vertexSlice = this.bufferManager.AllocateMesh(vertexCount + this.combinedCoords.Length, this.bufferManager.Device2().VertexFormat(), true);
            foreach (List<Point> stroke in this.strokes)
            {
                this.bufferManager.UploadData<ColoredVertex>(this.vertexSlice, this.ToVertices(stroke));
            }
            if (this.combinedCoords.Length > 0)
            {
                this.bufferManager.UploadData<ColoredVertex>(this.vertexSlice, this.CoordsToVertices(this.combinedCoords));
            }
            // Recomputed from the loaded contours because BuildFillBuffers uses it to choose the
            // index width.
            this.strokeVertexCount = 0;
            foreach (List<Point> stroke in this.strokes)
            {
                this.strokeVertexCount += stroke.Count;
            }
            this.BuildFillBuffers();
        }

        /// <summary>
        /// Reads a count and rejects it if negative, or, on a seekable stream, if count times the
        /// minimum element size is more than the bytes left; the long product avoids overflow, so
        /// 1000 elements of 8 bytes need 8000 remaining bytes.
        /// </summary>
        private static int ReadCount(BinaryReader reader, int elementSize)
        {
            int count = reader.ReadInt32();
            if (count < 0)
            {
                throw new InvalidDataException();
            }
            Stream stream = reader.BaseStream;
            if (stream.CanSeek && (long)count * elementSize > stream.Length - stream.Position)
            {
                throw new InvalidDataException();
            }
            return count;
        }

        /// <summary>
        /// Checks that every ranges array has an index array, has even length and non-negative
        /// counts, and that the running total of counts stays within its index array, so the copies
        /// in BuildFillBuffers stay in range. Ranges {6,0,4,2} with 9 indices fail once the total
        /// reaches 10.
        /// </summary>
        private void CheckFillData()
        {
            if (this.fillIndices.Count < this.fillRanges.Count)
            {
                throw new InvalidDataException();
            }
            for (int i = 0; i < this.fillRanges.Count; i++)
            {
                int[] ranges = this.fillRanges[i];
                int[] indices = this.fillIndices[i];
                if (ranges.Length % 2 != 0)
                {
                    throw new InvalidDataException();
                }
                long end = 0;
                for (int j = 0; j < ranges.Length; j += 2)
                {
                    if (ranges[j] < 0)
                    {
                        throw new InvalidDataException();
                    }
                    end += ranges[j];
                    if (end > indices.Length)
                    {
                        throw new InvalidDataException();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the renderer's own settings and contours, then the fill data of whichever
        /// renderer owns it.
        /// </summary>
        public void WriteState(BinaryWriter writer)
        {
            GdiCleanup.WritePoint(writer, this.extent);
            GdiCleanup.WritePoint(writer, this.origin);
            writer.Write(this.angle);
            writer.Write(this.level);
            writer.Write(this.thickness);
            writer.Write(this.baseThickness);
            GdiCleanup.WriteColor(writer, this.color);
            writer.Write(this.isTessellated);
            writer.Write(this.kind);
            writer.Write(this.strokes.Count);
            foreach (List<Point> stroke in this.strokes)
            {
                writer.Write(stroke.Count);
                foreach (Point point in stroke)
                {
                    GdiCleanup.WritePoint(writer, point);
                }
            }
            // A child's own fill lists stay empty, so its parent's tessellation is written in its
            // place.
            GlyphRenderer owner = this.isChild ? this.parent : this;
            writer.Write(owner.fillRanges.Count);
            foreach (int[] ranges in owner.fillRanges)
            {
                writer.Write(ranges.Length);
                for (int i = 0; i < ranges.Length; i++)
                {
                    writer.Write(ranges[i]);
                }
            }
            writer.Write(owner.combinedCoords.Length);
            for (int i = 0; i < owner.combinedCoords.Length; i++)
            {
                writer.Write(owner.combinedCoords[i]);
            }
            writer.Write(owner.fillIndices.Count);
            foreach (int[] indices in owner.fillIndices)
            {
                writer.Write(indices.Length);
                for (int i = 0; i < indices.Length; i++)
                {
                    writer.Write(indices[i]);
                }
            }
        }
    }
}
