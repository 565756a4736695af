/*
 * Turns a BezierPath's figures into colored outline vertices and filled triangle index buffers,
 * and saves and loads that geometry. A parent layer closes and Y-flips the smoothed figures and
 * uploads them as one mesh. On first RegisterBuffers it groups nested outlines into polygons,
 * tessellates them, re-uploads the mesh with any new vertices, and builds one index buffer per
 * primitive run. Child layers share the parent's polylines, vertices and index buffers but keep
 * their own mesh in their own color; the parent refreshes each child's mesh whenever it
 * re-uploads. Serialize and Deserialize must keep the same field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Windows.Media;
namespace Geometry
{
    public class GeometryLayer : IDisposable
    {
        private BezierPath source;
        private ResourceHandle mesh;
        private Point position;
        private Point origin;
        private double spacing = 0;
        private double depth;



        private VertexBufferManager vertexBuffers;
        private BufferManager bufferManager;
        private double size;
        private double initialSize;
        private Color color;
        /// <summary>
        /// One point list per figure, stored in mesh order; a child holds the same list object as
        /// its parent.
        /// </summary>
        private List<List<Point>> polylines;
        /// <summary>
        /// Set once index data exists, either from Tessellate or read back by Deserialize; a child
        /// copies the parent's value at construction.
        /// </summary>
        private bool isTessellated = false;
        private List<BufferBase> indexBuffers;
        private bool isChild = false;
        private GeometryLayer parent;
        private int elementCount;
        /// <summary>
        /// Triangle indices per tessellated polygon, paired by position with indexRanges.
        /// </summary>
        private List<int[]> indexData;
        /// <summary>
        /// Per polygon, a flat list of (index count, primitive code) pairs that split the matching
        /// indexData block into runs.
        /// </summary>
        private List<int[]> indexRanges;
        /// <summary>
        /// Extra vertex coordinates from the tessellator as x, y, z triples, placed in the mesh
        /// after the outline points.
        /// </summary>
        private double[] extraVertices;
        /// <summary>
        /// Layers created with this one as parent; their meshes are rebuilt whenever this layer's
        /// vertices change.
        /// </summary>
        private List<GeometryLayer> children;
        /// <summary>
        /// Total outline points over all polylines, closing duplicates included; used for index
        /// offsets and the 16-bit index limit.
        /// </summary>
        private int vertexCount;
        public double PositionX
        {
            get
            {
                return position.X;
            }
        }
        public double PositionY
        {
            get
            {
                return position.Y;
            }
        }
        public Color Color
        {
            get
            {
                return color;
            }
        }

        public int ElementCount
        {
            get
            {
                return elementCount;
            }
        }

        /// <summary>
        /// A child returns the parent's list, which is the same object it already holds.
        /// </summary>
        public List<List<Point>> Polylines
        {
            get
            {
                if (isChild)
                {
                    return parent.polylines;
                }
                return polylines;
            }
        }
        public bool IsChild
        {
            get
            {
                return isChild;
            }
        }
        public BezierPath Source
        {
            get
            {
                return source;
            }
        }
        /// <summary>
        /// Builds a parent layer from the source's smoothed figures. StrokeGlyph sources are kept
        /// open and get no mesh here.
        /// </summary>
        public GeometryLayer(VertexBufferManager vertexBuffers, BufferManager bufferManager, BezierPath source, Color color, double size)
        {
            isChild = false;
            this.source = source;
            this.vertexBuffers = vertexBuffers;
            this.bufferManager = bufferManager;
            this.initialSize = size;
            this.size = size;
            this.color = color;
            // elementCount holds the source's step count.
            elementCount = this.source.GetStepCount();

            // X takes the source's row index and Y its column index.
            this.position = new Point(source.GetRowIndex(), source.GetColumnIndex());
            this.origin = new Point(source.GetOrigin().X, source.GetOrigin().Y);
            this.spacing = source.GetSpacing();
            this.depth = source.GetDepth();

            List<Point> Point;
            this.polylines = new List<List<Point>>();
            int Dot = 0;

            for (int Pub = 0; Pub < source.GetFigures().Count; Pub++)
            {
                Point = source.GetSmoothedFigure(Pub);
                if (!(source is StrokeGlyph))
                {
                    // Repeats the first point so the outline is closed; Tessellate later skips
                    // this last point.
                    Point.Add(Point[0]);
                }
                // Dot is the total point count, so the mesh below is sized for every polyline
                // including closing points.
                Dot += Point.Count;

                this.polylines.Add(Point);
            }
            
                // StrokeGlyph figures stay open and mesh stays unset here.
                if (!(source is StrokeGlyph))
                {
                    this.mesh = vertexBuffers.CreatePointMesh(Dot, vertexBuffers.Context.VertexFormat, true);
                vertexCount = 0;
                    foreach (List<Point> LineSegment in this.polylines)
                    {
                    vertexCount += LineSegment.Count;
                        // Also flips Y in the stored polylines, so all later uploads, tessellation
                        // and serialization use the flipped points.
                        this.AddPolyline(LineSegment);
                    }
                }
            

            this.parent = null;
            this.indexBuffers = new List<BufferBase>();
            this.indexRanges = new List<int[]>();
            this.indexData = new List<int[]>();
            // These collections are created after the mesh upload; Tessellate and Deserialize fill
            // them later.
            children = new List<GeometryLayer>();
            extraVertices = new double[0];
        }

        public void Dispose()
        {
            this.vertexBuffers.RemoveMesh(this.mesh);
            // Index buffers are disposed only by the owning parent; a child's indexBuffers is
            // never created and it only applies the parent's buffers.
            if (this.isTessellated && !isChild)
            {
                foreach (BufferBase continnum in this.indexBuffers)
                {
                    continnum.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Creates a layer drawing the parent's geometry in another color; registering with the
        /// parent lets later parent uploads refresh this mesh.
        /// </summary>
        public GeometryLayer(GeometryLayer parent, Color color)
        {
            isChild = true;
            this.parent = parent;
            if (this.parent.children != null)
            {
                this.parent.children.Add(this);
            }
            this.source = parent.source;
            this.position = parent.position;
            this.origin = parent.origin;
            this.spacing = parent.spacing;
            this.depth = parent.depth;

            this.vertexBuffers = parent.vertexBuffers;
            this.size = parent.size;
            this.initialSize = parent.initialSize;
            // Shares the parent's list object rather than copying the points.
            this.polylines = parent.polylines;
            this.elementCount = parent.elementCount;
            // Copies the parent's state at this moment; if the parent is not yet tessellated,
            // RegisterBuffers on this child tessellates the parent.
            this.isTessellated = parent.isTessellated;

            this.color = color;

            // Builds this layer's own mesh from the parent's points and extra vertices, colored
            // with this layer's color.
            this.UploadParentVertices();
        }

        
        
        /// <summary>
        /// Creates an empty layer with only collections set, to be filled by Deserialize; position,
        /// color and mesh stay at defaults until then.
        /// </summary>
        public GeometryLayer(VertexBufferManager vertexBuffers, BufferManager bufferManager, BezierPath source, double size)
        {
            this.vertexBuffers = vertexBuffers;
            this.bufferManager = bufferManager;
            this.size = size;
            this.polylines = new List<List<Point>>();
            this.indexBuffers = new List<BufferBase>();
            this.indexRanges = new List<int[]>();
            this.indexData = new List<int[]>();
            this.source = source;

            children = new List<GeometryLayer>();
            extraVertices = new double[0];
        }

        public double GetSourceValue(int index)
        {
           return this.source.GetScalar(index);
        }
        
        private void AddPolyline(List<Point> polyline)
        {
            // Point is a struct, so the negated copy must be written back into the list for the
            // flip to stick.
            for (int index = 0; index < polyline.Count; index++)
            {
                Point point = polyline[index];
                point.Y = -point.Y;
                polyline[index] = point;
            }
            this.vertexBuffers.SetVertexData(this.mesh, this.ToVertices(polyline));
        }
        
        private ColoredVertex[] ToVertices(List<Point> points)
        {
            ColoredVertex[] result = new ColoredVertex[points.Count];
            for (int index = 0; index < result.Length; index++)
            {
                result[index] = new ColoredVertex(new SlimDX.Vector3((float)points[index].X, (float)points[index].Y, 0f), this.color);
            }
            return result;
        }
       
        /// <summary>
        /// Reads coordinates in groups of three; a trailing one or two values that do not complete
        /// a triple are ignored.
        /// </summary>
        private ColoredVertex[] ToVertices(double[] coordinates)
        {
            ColoredVertex[] result = new ColoredVertex[coordinates.Length / 3];
            for (int index = 0; index < result.Length; index++)
            {
                result[index] = new ColoredVertex(new SlimDX.Vector3((float)coordinates[index * 3], (float)coordinates[index * 3 + 1], (float)coordinates[index * 3 + 2]), this.color);
            }
            return result;
        }
        
        /// <summary>
        /// Writes one line-strip pair per polyline: the start offset of its first vertex in the
        /// mesh and its point count minus one. For polylines of 5 and 4 points the pairs are (0, 4)
        /// and (5, 3).
        /// </summary>
        public void UpdateIndices()
        {
            int var = 0;
            int index;
            if (!isChild)
            {
                for (index = 0; index < this.polylines.Count; index++)
                {
                    this.vertexBuffers.WriteIndexPair(this.mesh, this.vertexBuffers.Context.LineStrip, var, this.polylines[index].Count - 1);
                    var += this.polylines[index].Count;
                }
            }
            else
            {
                // A child takes counts from the parent's polylines, which are the same lists it
                // holds.
                for (index = 0; index < this.polylines.Count; index++)
                {
                    this.vertexBuffers.WriteIndexPair(this.mesh, this.vertexBuffers.Context.LineStrip, var, this.parent.polylines[index].Count - 1);
                    var += this.parent.polylines[index].Count;
                }
            }
        }
        
        /// <summary>
        /// Tessellates on first use, then attaches every triangle index buffer to this layer's
        /// mesh; a child attaches the parent's buffers to its own mesh.
        /// </summary>
        public void RegisterBuffers()
        {
            if (!this.isTessellated)
            {
                this.Tessellate();
            }
            if (!this.isTessellated)
            {
                return;
            }
            if (!isChild)
            {
                foreach (BufferBase indexBuffer in this.indexBuffers)
                {
                    this.vertexBuffers.ApplyIndexSource(this.mesh, indexBuffer);
                }
                return;
            }
            foreach (BufferBase indexBuffer in this.parent.indexBuffers)
            {
                this.vertexBuffers.ApplyIndexSource(this.mesh, indexBuffer);
            }
        }
       
        /// <summary>
        /// Groups nested polylines into polygons, tessellates each group and stores its index data
        /// and extra vertices. A child only makes sure its parent has run this.
        /// </summary>
        private void Tessellate()
        {
            if (this.isTessellated)
            {
                return;
            }
            if (this.isChild)
            {
                if (!this.parent.isTessellated)
                {
                    this.parent.Tessellate();
                }
                this.isTessellated = true;
                return;
            }
            // Logs the step count, size and color before tessellating.
            Logger2.Log(string.Concat(new object[]
            {
                StringDecoder.DecodeString6(224053788),
                ((char)this.source.GetStepCount()).ToString(),
                StringDecoder.ResolveString(1017064955),
                this.size,
                StringDecoder.DecodeString3(1540053147),
                this.color
            }));

            // A working copy: polylines are removed from it as they are assigned to a polygon, so
            // the loop ends when every polyline has been grouped.
            List<List<Point>> List = new List<List<Point>>(this.polylines);
            List<double> coord = new List<double>();
            this.vertexCount = 0;
            foreach (List<Point> LineSegment in this.polylines)
            {
                this.vertexCount += LineSegment.Count;
            }

            // Sized with the full count, closing duplicates included, though each contour below
            // passes one point fewer.
            Tesselator.Instance.ReserveVertices(vertexCount);
            while (List.Count > 0)
            {
                List<List<Point>> newListList = new List<List<Point>>();
                // pLast is the current outer candidate; polylines it encloses become contours of
                // the same polygon.
                List<Point> pLast = List[0];
                for (int g = 1; g < List.Count; g++)
                {
                    if (PolylineComparer.Encloses(pLast, List[g]))
                    {
                        newListList.Add(List[g]);
                        List.RemoveAt(g);
                        g--;
                    }
                    else if (PolylineComparer.Encloses(List[g], pLast))
                    {
                        newListList.Add(pLast);
                        List.Remove(pLast);
                        pLast = List[--g];
                        List.Remove(pLast);
                        List.Insert(0, pLast);
                        g = 0;
                    }
                }
                // The outermost polyline becomes the first contour of the polygon.
                newListList.Insert(0, pLast);
                List.Remove(pLast);

                int[] contourIndexes = new int[newListList.Count];
                for (int index = 0; index < newListList.Count; index++)
                {
                    // Maps each contour back to its position in polylines so its vertex offset in
                    // the mesh can be found.
                    contourIndexes[index] = polylines.IndexOf(newListList[index]);
                }

                Tesselator.Instance.StartPolygon();
                for (int LineSegment = 0; LineSegment < newListList.Count; LineSegment++)
                {
                    // Offset of this contour's first vertex in the mesh: the sum of the point
                    // counts of all earlier polylines. With earlier polylines of 5 and 4 points,
                    // the third polyline starts at 9.
                    int LineSegment2 = 0;
                    for (int index = 0; index < contourIndexes[LineSegment]; index++)
                    {
                        LineSegment2 += polylines[index].Count;
                    }
                    Tesselator.Instance.StartContour();
                    // Stops one short because the last point repeats the first.
                    for (int index = 0; index < newListList[LineSegment].Count - 1; ++index)
                    {
                        Point point = newListList[LineSegment][index];

                        Tesselator.Instance.AddVertexCoords(new double[]
						    {
							    point.X,
						        point.Y,
						        0
						    }, LineSegment2++);
                    }
                    Tesselator.Instance.FinishContour();
                }
                Tesselator.Instance.FinishPolygon();
                Tesselator.Instance.Tessellate();
                // Vertices the tessellator created are collected for all polygons and appended
                // after the outline points.
                if (Tesselator.Instance.CombinedCoords.Length > 0)
                {
                    coord.AddRange(Tesselator.Instance.CombinedCoords);
                }

                int[] LineSegment3 = Tesselator.Instance.Indices;
                int[] LineSegment4 = Tesselator.Instance.Indexes;
                // Indexes supplies the (count, primitive) pairs and Indices the triangle indices
                // they cover.
                indexRanges.Add(LineSegment4);
                indexData.Add(LineSegment3);
            }

            extraVertices = new double[0];
            if (coord.Count > 0)
            {
                extraVertices = coord.ToArray();
            }

            // Vertices are uploaded before buffers are built, and children are refreshed so their
            // meshes include any new vertices.
            this.UploadVertices();
            this.BuildIndexBuffers();
            foreach (GeometryLayer child in this.children)
            {
                child.UploadParentVertices();
            }
            this.isTessellated = true;
        }
        /// <summary>
        /// Creates one index buffer per (count, code) pair in indexRanges, taking that many
        /// consecutive entries from the matching indexData block. With ranges {6, 0, 4, 1}, the
        /// first buffer is a triangle list of indices 0 to 5 and the second a strip of indices 6 to
        /// 9.
        /// </summary>
        private void BuildIndexBuffers()
        {
            // Number of vertices the indices can refer to: outline points plus extra coordinate
            // triples.
            int filler = vertexCount + extraVertices.Length / 3;

            for (int index3 = 0; index3 < indexRanges.Count; index3++)
            {
                int[] LineSegment = indexRanges[index3];
                int[] indices = indexData[index3];

                for (int index = 0; index < LineSegment.Length; index += 2)
                {
                    // Codes other than 0, 1 or 2 leave the primitive value at 0.
                    int com = 0;
                    if (LineSegment[index + 1] == 0)
                    {
                        com = vertexBuffers.Context.TriangleList;
                    }
                    else if (LineSegment[index + 1] == 1)
                    {
                        com = vertexBuffers.Context.TriangleStrip;
                    }
                    else if (LineSegment[index + 1] == 2)
                    {
                        com = vertexBuffers.Context.TriangleFan;
                    }

                    // 16-bit indices are used only while the total vertex count stays below 32767, so
                    // that each value fits in a short. Beyond that, 32-bit buffers are used.
                    if (filler < 32767)
                    {
                        BufferBase shortBuffer = bufferManager.CreateBuffer(LineSegment[index], com, true);
                        short[] polyLineover = new short[LineSegment[index]];
                        int start = 0;
                        // Start offset is the sum of the counts of all earlier pairs in this
                        // block.
                        for (int index2 = 0; index2 < index; index2 += 2)
                        {
                            start += LineSegment[index2];
                        }
                        for (int index2 = 0; index2 < polyLineover.Length; index2++)
                        {
                            polyLineover[index2] = (short)indices[start + index2];
                        }
                        shortBuffer.SetData(polyLineover);
                        this.indexBuffers.Add(shortBuffer);
                    }
                    else
                    {
                        BufferBase intBuffer = bufferManager.CreateBuffer(LineSegment[index], com, false);
                        int[] polyLineover2 = new int[LineSegment[index]];
                        int start = 0;
                        for (int index4 = 0; index4 < index; index4 += 2)
                        {
                            start += LineSegment[index4];
                        }
                        for (int index4 = 0; index4 < polyLineover2.Length; index4++)
                        {
                            polyLineover2[index4] = indices[start + index4];
                        }
                        intBuffer.SetData(polyLineover2);
                        this.indexBuffers.Add(intBuffer);
                    }
                }
            }
        }

        private void UploadVertices()
        {
            // Replaces the mesh so it can be sized to include the extra vertices; outline points
            // go first, then extra vertices, matching the offsets used in Tessellate.
            this.vertexBuffers.RemoveMesh(this.mesh);
            this.mesh = this.vertexBuffers.CreatePointMesh(vertexCount + extraVertices.Length, this.vertexBuffers.Context.VertexFormat, true);
            foreach (List<Point> current in this.polylines)
            {
                this.vertexBuffers.SetVertexData(this.mesh, this.ToVertices(current));
            }
            if(extraVertices.Length > 0)
            {
                this.vertexBuffers.SetVertexData(this.mesh, this.ToVertices(this.extraVertices));
            }
            foreach (GeometryLayer current in this.children)
            {
                current.UploadParentVertices();
            }
        }
        /// <summary>
        /// Same upload as UploadVertices but from the parent's data, so the child's vertices line
        /// up with the parent's index buffers while using the child's color.
        /// </summary>
        private void UploadParentVertices()
        {
            this.vertexBuffers.RemoveMesh(this.mesh);
            this.mesh = this.vertexBuffers.CreatePointMesh(this.parent.vertexCount + this.parent.extraVertices.Length, this.vertexBuffers.Context.VertexFormat, true);
            foreach (List<Point> current in this.parent.polylines)
            {
                this.vertexBuffers.SetVertexData(this.mesh, this.ToVertices(current));
            }
            if(parent.extraVertices.Length > 0)
            {
                this.vertexBuffers.SetVertexData(this.mesh, this.ToVertices(this.parent.extraVertices));
            }
        }
       
        /// <summary>
        /// Reads fields in the order Serialize writes them, then rebuilds the mesh and index
        /// buffers; it expects the collections created by a constructor and does not set isChild or
        /// parent.
        /// </summary>
        public void Deserialize(BinaryReader reader)
        {
            this.position = FileInfoHelper.ReadPoint(reader);
            this.origin = FileInfoHelper.ReadPoint(reader);
            this.spacing = reader.ReadDouble();
            this.depth = reader.ReadDouble();
            this.size = reader.ReadDouble();
            this.initialSize = reader.ReadDouble();
            this.color = FileInfoHelper.ReadColor(reader);
            this.isTessellated = reader.ReadBoolean();
            this.elementCount = reader.ReadInt32();
            int totalPointCount = 0;
            for (int remainingPolylines = reader.ReadInt32(); remainingPolylines > 0; remainingPolylines--)
            {
                var List = new List<Point>();
                // Points use an element size of 1, so the count is only checked against the bytes
                // left, not against the size of a point.
                int pointCount = ReadCount(reader, 1);
                totalPointCount += pointCount;
                for (int pointIndex = 0; pointIndex < pointCount; pointIndex++)
                {
                    List.Add(FileInfoHelper.ReadPoint(reader));
                }
                // Points are added as stored, already Y-flipped, and are not flipped again.
                this.polylines.Add(List);
            }
            for (int remainingRanges = reader.ReadInt32(); remainingRanges > 0; remainingRanges--)
            {
                int rangeLength = ReadCount(reader, sizeof(int));
                int[] indexRange = new int[rangeLength];
                for (int entryIndex = 0; entryIndex < rangeLength; entryIndex++)
                {
                    indexRange[entryIndex] = reader.ReadInt32();
                }
                this.indexRanges.Add(indexRange);
            }
            extraVertices = new double[ReadCount(reader, sizeof(double))];
            for (int i = 0; i < extraVertices.Length; i++)
            {
                extraVertices[i] = reader.ReadDouble();
            }
            int indexDataCount = reader.ReadInt32();
            for (int dataIndex = 0; dataIndex < indexDataCount; dataIndex++)
            {
                int dataLength = ReadCount(reader, sizeof(int));
                int[] indexBlock = new int[dataLength];
                for (int entryIndex = 0; entryIndex < dataLength; entryIndex++)
                {
                    indexBlock[entryIndex] = reader.ReadInt32();
                }
                this.indexData.Add(indexBlock);
            }
            // Sized from the point counts read above plus the extra vertices, which follow the outline points.
            this.mesh = this.vertexBuffers.CreatePointMesh(totalPointCount + extraVertices.Length, this.vertexBuffers.Context.VertexFormat, true);
            foreach (List<Point> current in this.polylines)
            {
                this.vertexBuffers.SetVertexData(this.mesh, this.ToVertices(current));
            }
            if (extraVertices.Length > 0)
            {
                this.vertexBuffers.SetVertexData(this.mesh, this.ToVertices(this.extraVertices));
            }

            // Recomputed from the points read so BuildIndexBuffers chooses 16-bit or 32-bit
            // indices as it would after Tessellate.
            vertexCount = 0;
            foreach (List<Point> current in this.polylines)
            {
                vertexCount += current.Count;
            }
            // Checked before any buffer is built, so malformed index data throws
            // InvalidDataException instead of reading past an array.
            this.ValidateIndexRanges();
            this.BuildIndexBuffers();
            
        }

        /// <summary>
        /// Reads a count and rejects it if negative or, on a seekable stream, larger than the
        /// remaining bytes divided by elementSize. With 40 bytes left and an element size of 8, a
        /// count above 5 throws.
        /// </summary>
        private static int ReadCount(BinaryReader reader, int elementSize)
        {
            int count = reader.ReadInt32();
            if (count < 0)
            {
                throw new InvalidDataException();
            }
            Stream stream = reader.BaseStream;
            if (stream.CanSeek && count > (stream.Length - stream.Position) / elementSize)
            {
                throw new InvalidDataException();
            }
            return count;
        }

        /// <summary>
        /// Each indexRanges entry needs an indexData block, an even length for its pairs,
        /// non-negative counts, and a count total no larger than its block. Ranges {3, 0, 4, 1}
        /// need a block of at least 7 indices.
        /// </summary>
        private void ValidateIndexRanges()
        {
            if (this.indexData.Count < this.indexRanges.Count)
            {
                throw new InvalidDataException();
            }
            for (int i = 0; i < this.indexRanges.Count; i++)
            {
                int[] ranges = this.indexRanges[i];
                if (ranges.Length % 2 != 0)
                {
                    throw new InvalidDataException();
                }
                long total = 0;
                for (int j = 0; j < ranges.Length; j += 2)
                {
                    if (ranges[j] < 0)
                    {
                        throw new InvalidDataException();
                    }
                    total += ranges[j];
                }
                if (total > this.indexData[i].Length)
                {
                    throw new InvalidDataException();
                }
            }
        }
       
        /// <summary>
        /// Writes this layer's own position, colors and points, but index data and extra vertices
        /// from the owning parent, so a child saves the geometry it draws. isChild is not written,
        /// so reading it back gives a standalone layer.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            FileInfoHelper.WritePoint(writer, this.position);
            FileInfoHelper.WritePoint(writer, this.origin);
            writer.Write(this.spacing);
            writer.Write(this.depth);
            writer.Write(this.size);
            writer.Write(this.initialSize);
            FileInfoHelper.WriteColor(writer, this.color);
            writer.Write(this.isTessellated);
            writer.Write(this.elementCount);
            writer.Write(this.polylines.Count);
            foreach (List<Point> current in this.polylines)
            {
                writer.Write(current.Count);
                foreach (Point current2 in current)
                {
                    FileInfoHelper.WritePoint(writer, current2);
                }
            }
            GeometryLayer owner = this.isChild ? this.parent : this;
            writer.Write(owner.indexRanges.Count);
            foreach (int[] current4 in owner.indexRanges)
            {
                writer.Write(current4.Length);
                foreach (int rangeValue in current4)
                {
                    writer.Write(rangeValue);
                }
            }
            writer.Write(owner.extraVertices.Length);
            foreach (double coordinate in owner.extraVertices)
            {
                writer.Write(coordinate);
            }
            writer.Write(owner.indexData.Count);
            foreach (int[] current5 in owner.indexData)
            {
                writer.Write(current5.Length);
                foreach (int dataValue in current5)
                {
                    writer.Write(dataValue);
                }
            }
        }
    }
}
