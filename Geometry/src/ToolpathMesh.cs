/*
 * Builds a drawable mesh from the closed outline contours of a StrokeBuilder. Each contour is
 * closed by repeating its first point, Y-negated, and uploaded as colored vertices that can be
 * drawn as line strips. Tesselate groups the contours into polygons and feeds them to the shared
 * Tesselator. It appends any combined vertices the Tesselator reports and turns the per-polygon
 * descriptor and index arrays into index buffers from the BufferPool. A shared mesh reuses another
 * mesh's contours, tessellation and index buffers but uploads its own vertices in its own color,
 * and the source re-uploads them when its vertices change. WriteTo and ReadFrom persist geometry
 * and tessellation results, so a loaded mesh builds index buffers without tessellating again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using SlimDX;
using Color = System.Windows.Media.Color;

namespace Geometry
{
	public class ToolpathMesh : IDisposable
    {
        private StrokeBuilder builder;
        /// <summary>
        /// Device segment holding the contour vertices, followed by any combined vertices; it is
        /// released and recreated on every re-upload.
        /// </summary>
        private BufferSlot vertexSlot;
        /// <summary>
        /// Holds the builder's Width and Height as a point, not a position.
        /// </summary>
        private Point offset;
        private Point origin;
        private double strokeLevel;
        private double strokeIndex;
        private GeometryManager geometryManager;
        private BufferPool bufferPool;
        private double depth;
        private double originalDepth;
        private Color color;
        /// <summary>
        /// Each contour ends with a copy of its first point; a shared mesh references the source's
        /// list rather than a copy.
        /// </summary>
        private List<List<Point>> contours;
        private bool tesselated;
        private List<BufferBase> indexBuffers;
        private bool isShared;
        private ToolpathMesh source;
        private int layerIndex;
        /// <summary>
        /// Parallel to contourIndexes: one entry per tessellated polygon, holding the Tesselator's
        /// vertex indices.
        /// </summary>
        private List<int[]> indices;
        /// <summary>
        /// One array per polygon of (index count, primitive type code) pairs that slice the
        /// matching entry in indices.
        /// </summary>
        private List<int[]> contourIndexes;
        /// <summary>
        /// Flat x, y, z triples for extra vertices reported by the Tesselator; they are uploaded
        /// after all contour vertices.
        /// </summary>
        private double[] combinedCoords;
        /// <summary>
        /// Meshes constructed with this one as source; they are re-uploaded whenever this mesh
        /// replaces its vertex data.
        /// </summary>
        private List<ToolpathMesh> sharedMeshes;
        /// <summary>
        /// Sum of contour point counts, including each closing duplicate point.
        /// </summary>
        private int vertexCount;

        public double OffsetX() => offset.X;

        public double OffsetY() => offset.Y;

        public Color Color() => color;

        public int LayerIndex() => layerIndex;

        /// <summary>
        /// A shared mesh answers with the source's list, which is the same object its own field
        /// already refers to.
        /// </summary>
        public List<List<Point>> Contours()
        {
            if (isShared)
            {
                return source.contours;
            }
            return contours;
        }

        public bool IsShared() => isShared;

        /// <summary>
        /// Builds an owning mesh: reads the builder's curves, closes them, and uploads them at
        /// once, leaving tessellation until Refresh.
        /// </summary>
        public ToolpathMesh(GeometryManager manager, BufferPool pool, StrokeBuilder strokeBuilder, Color color, double depth)
        {
            isShared = false;
            this.builder = strokeBuilder;
            geometryManager = manager;
            bufferPool = pool;
            // Both depth fields start with the same value; originalDepth keeps it alongside depth.
            originalDepth = (this.depth = depth);
            this.color = color;
            layerIndex = this.builder.Code;
            offset = new Point(strokeBuilder.Width, strokeBuilder.Height);
            origin = new Point(strokeBuilder.Origin.X, strokeBuilder.Origin.Y);
            strokeLevel = strokeBuilder.Level;
            strokeIndex = strokeBuilder.Index;
            contours = new List<List<Point>>();
            int totalPointCount = 0;
            for (int i = 0; i < strokeBuilder.Strokes.Count; i++)
            {
                List<Point> list = strokeBuilder.GetCurvePoints(i);
                // Closes the contour by repeating the first point, so each curve needs at least
                // one point; a four-corner curve yields five points.
                list.Add(list[0]);
                totalPointCount += list.Count;
                contours.Add(list);
            }
            // The vertex indices given to the Tesselator and the strip starts in
            // RebuildIndexBuffer assume contour i begins after all earlier contours' points,
            // matching this upload order.
            vertexSlot = manager.CreateVertexSegment(totalPointCount, manager.Device().VertexFormat(), true);
            vertexCount = 0;
            foreach (List<Point> contour in contours)
            {
                vertexCount += contour.Count;
                // FlipAndUpload negates Y in the stored contours as well, so the contours hold
                // flipped coordinates from here on and later uploads do not flip again.
                FlipAndUpload(contour);
            }
            source = null;
            indexBuffers = new List<BufferBase>();
            contourIndexes = new List<int[]>();
            indices = new List<int[]>();
            sharedMeshes = new List<ToolpathMesh>();
            combinedCoords = new double[0];
        }

        /// <summary>
        /// Only an owning, tessellated mesh disposes index buffers; a shared mesh draws with its
        /// source's buffers and frees just its own vertex segment.
        /// </summary>
        public void Dispose()
        {
            geometryManager.ReleaseSegment(vertexSlot);
            if (tesselated && !isShared)
            {
                foreach (BufferBase buffer in indexBuffers)
                {
                    buffer.Dispose();
                }
            }
        }

        /// <summary>
        /// Registers itself with the source before uploading, so a later tessellation of the source
        /// refreshes this mesh's vertices in this mesh's color.
        /// </summary>
        public ToolpathMesh(ToolpathMesh source, Color color)
        {
            isShared = true;
            this.source = source;
            this.source.sharedMeshes.Add(this);
            this.builder = source.builder;
            offset = source.offset;
            this.origin = source.origin;
            strokeLevel = source.strokeLevel;
            strokeIndex = source.strokeIndex;
            geometryManager = source.geometryManager;
            this.depth = source.depth;
            this.originalDepth = source.originalDepth;
            contours = source.contours;
            layerIndex = source.layerIndex;
            tesselated = source.tesselated;
            this.color = color;
            UpdateFromSource();
        }

        /// <summary>
        /// Creates an empty mesh with only the collections set up; ReadFrom fills in geometry,
        /// creates the vertex segment and builds index buffers.
        /// </summary>
        public ToolpathMesh(GeometryManager manager, BufferPool pool, StrokeBuilder strokeBuilder, double depth)
        {
            geometryManager = manager;
            bufferPool = pool;
            this.depth = depth;
            contours = new List<List<Point>>();
            indexBuffers = new List<BufferBase>();
            contourIndexes = new List<int[]>();
            indices = new List<int[]>();
            this.builder = strokeBuilder;
            sharedMeshes = new List<ToolpathMesh>();
            combinedCoords = new double[0];
        }

        public double GetSourceValue(int index) => this.builder.GetValue(index);

        /// <summary>
        /// Point is a struct, so each point is copied, negated and written back into the list
        /// before the whole contour is uploaded.
        /// </summary>
        private void FlipAndUpload(List<Point> contour)
        {
            for (int index = 0; index < contour.Count; index++)
            {
                Point point = contour[index];
                point.Y = -point.Y;
                contour[index] = point;
            }
            geometryManager.UploadData(vertexSlot, ToVertices(contour));
        }

        /// <summary>
        /// Places every vertex at z = 0 and tints it with this mesh's color, so meshes sharing
        /// contours still upload distinct vertices.
        /// </summary>
        private ColoredVertex[] ToVertices(List<Point> contour)
        {
            ColoredVertex[] vertices = new ColoredVertex[contour.Count];
            for (int index = 0; index < vertices.Length; index++)
            {
                vertices[index] = new ColoredVertex(new Vector3((float)contour[index].X, (float)contour[index].Y, 0f), color);
            }
            return vertices;
        }

        /// <summary>
        /// Reads the array as x, y, z triples; a trailing partial triple is ignored by the integer
        /// division.
        /// </summary>
        private ColoredVertex[] ToVertices(double[] coords)
        {
            ColoredVertex[] vertices = new ColoredVertex[coords.Length / 3];
            for (int index = 0; index < vertices.Length; index++)
            {
                vertices[index] = new ColoredVertex(new Vector3((float)coords[index * 3], (float)coords[index * 3 + 1], (float)coords[index * 3 + 2]), color);
            }
            return vertices;
        }

        /// <summary>
        /// Registers one line-strip range per contour at a running start offset. It passes count
        /// minus one, the segment count of a strip; contours of 5 and 4 points give (0, 4) and (5,
        /// 3).
        /// </summary>
        public void RebuildIndexBuffer()
        {
            int stripStart = 0;
            if (!isShared)
            {
                for (int i = 0; i < contours.Count; i++)
                {
                    geometryManager.SetOffsetRange(vertexSlot, geometryManager.Device().LineStrip(), stripStart, contours[i].Count - 1);
                    stripStart += contours[i].Count;
                }
                return;
            }
            for (int i = 0; i < contours.Count; i++)
            {
                geometryManager.SetOffsetRange(vertexSlot, geometryManager.Device().LineStrip(), stripStart, source.contours[i].Count - 1);
                stripStart += source.contours[i].Count;
            }
        }

        /// <summary>
        /// Tessellates on first use, then attaches every index buffer to this mesh's vertex
        /// segment; a shared mesh uses the source's buffers with its own vertices.
        /// </summary>
        public void Refresh()
        {
            if (!tesselated)
            {
                Tesselate();
            }
            if (isShared)
            {
                foreach (BufferBase buffer in source.indexBuffers)
                {
                    geometryManager.SetElementRange(vertexSlot, buffer);
                }
            }
            else
            {
                foreach (BufferBase buffer in indexBuffers)
                {
                    geometryManager.SetElementRange(vertexSlot, buffer);
                }
            }
        }

        /// <summary>
        /// A shared mesh never tessellates itself: it makes the source do so. The source then calls
        /// UpdateFromSource on each registered shared mesh, including this one.
        /// </summary>
        private void Tesselate()
        {
            if (tesselated)
            {
                return;
            }
            if (isShared)
            {
                if (!source.tesselated)
                {
                    source.Tesselate();
                }
                tesselated = true;
                return;
            }
            Logger.Write(string.Concat(new object[]
            {
                StringDecoder.ResolveString2(2082974207),
                ((char)this.builder.Code).ToString(),
                StringDecoder.DecodeString(1266591361),
                this.depth,
                StringDecoder.DecryptString(65597047),
                color
            }));
            // Working copy from which each pass removes one outer contour and the contours grouped
            // with it, until none remain.
            List<List<Point>> remaining = new List<List<Point>>(contours);
            List<double> combined = new List<double>();
            vertexCount = 0;
            foreach (List<Point> contour in contours)
            {
                vertexCount += contour.Count;
            }
            // The reservation covers every contour point including closing duplicates, though only
            // Count - 1 points per contour are appended below.
            Tesselator.instance.ReserveVertices(vertexCount);
            while (remaining.Count > 0)
            {
                List<List<Point>> group = new List<List<Point>>();
                List<Point> outer = remaining[0];
                // Scans the remaining contours against the current outer one. Those for which
                // IsInside(outer, candidate) holds join the group and are removed, so i steps back
                // to stay on the next element.
                for (int i = 1; i < remaining.Count; i++)
                {
                    if (ErrorReporter.IsInside(outer, remaining[i]))
                    {
                        group.Add(remaining[i]);
                        remaining.RemoveAt(i);
                        i--;
                    }
                    else if (ErrorReporter.IsInside(remaining[i], outer))
                    {
                        group.Add(outer);
                        remaining.Remove(outer);
                        outer = remaining[i = i - 1];
                        remaining.Remove(outer);
                        remaining.Insert(0, outer);
                        i = 0;
                    }
                }
                // The outer contour is placed first, so every polygon handed to the Tesselator
                // starts with its enclosing contour.
                group.Insert(0, outer);
                remaining.Remove(outer);
                // IndexOf compares list references, recovering each grouped contour's position in
                // contours for computing its vertex base.
                int[] groupIndexes = new int[group.Count];
                for (int j = 0; j < group.Count; j++)
                {
                    groupIndexes[j] = contours.IndexOf(group[j]);
                }
                Tesselator.instance.StartPolygon();
                for (int k = 0; k < group.Count; k++)
                {
                    int vertexIndex = 0;
                    // Base index is the sum of point counts of all earlier contours; with contours
                    // of 5, 4 and 6 points, the third starts at 9.
                    for (int m = 0; m < groupIndexes[k]; m++)
                    {
                        vertexIndex += contours[m].Count;
                    }
                    Tesselator.instance.StartContour();
                    // Stops before the last point, which duplicates the first, so the Tesselator
                    // never sees a zero-length closing edge.
                    for (int n = 0; n < group[k].Count - 1; n++)
                    {
                        Point point = group[k][n];
                        Tesselator.instance.AppendVertex(new double[]
                        {
                            point.X,
                            point.Y,
                            0.0
                        }, vertexIndex++);
                    }
                    Tesselator.instance.FinishContour();
                }
                Tesselator.instance.FinishPolygon();
                // Results are read per polygon and stored as one descriptor array and one index
                // array each, keeping indices and contourIndexes in step.
                Tesselator.instance.ReadResults();
                if (Tesselator.instance.CombinedCoords.Length > 0)
                {
                    combined.AddRange(Tesselator.instance.CombinedCoords);
                }
                int[] polygonIndices = Tesselator.instance.Indices;
                int[] polygonContours = Tesselator.instance.ContourIndexes;
                contourIndexes.Add(polygonContours);
                indices.Add(polygonIndices);
            }
            // Combined vertices from all polygons replace any earlier array; an empty result
            // leaves a zero-length array rather than null.
            combinedCoords = new double[0];
            if (combined.Count > 0)
            {
                combinedCoords = combined.ToArray();
            }
            // Vertices must be re-uploaded before index buffers are built, since the new segment
            // includes the combined vertices the indices may refer to.
            UploadVertices();
            BuildIndexBuffers();
            foreach (ToolpathMesh mesh in sharedMeshes)
            {
                mesh.UpdateFromSource();
            }
            // Set only after all uploads succeed, so an exception from the Tesselator leaves the
            // mesh untessellated.
            tesselated = true;
        }

        /// <summary>
        /// Creates one index buffer per descriptor pair. Type codes 0, 1 and 2 map to fan, strip
        /// and list; any other code leaves type 0.
        /// </summary>
        private void BuildIndexBuffers()
        {
            // Vertex count the indices can reach: contour points plus one per combined triple,
            // deciding between 16- and 32-bit index data below.
            int total = vertexCount + combinedCoords.Length / 3;
            for (int i = 0; i < contourIndexes.Count; i++)
            {
                int[] descriptors = contourIndexes[i];
                int[] polygonIndices = indices[i];
                for (int j = 0; j < descriptors.Length; j += 2)
                {
                    int primitiveType = 0;
                    if (descriptors[j + 1] == 0)
                    {
                        primitiveType = geometryManager.Device().TriangleFan();
                    }
                    if (descriptors[j + 1] == 1)
                    {
                        primitiveType = geometryManager.Device().TriangleStrip();
                    }
                    if (descriptors[j + 1] == 2)
                    {
                        primitiveType = geometryManager.Device().TriangleList();
                    }
                    int start = 0;
                    // Start is the sum of earlier counts in the same polygon; descriptors {6, 0,
                    // 9, 2} give a fan over indices 0–5 and a list over 6–14.
                    for (int k = 0; k < j; k += 2)
                    {
                        start += descriptors[k];
                    }
                    // Sixteen-bit indices are used only while the vertex count stays under the
                    // short range.
                    if (total < 32767)
                    {
                        BufferBase buffer = bufferPool.Create(descriptors[j], primitiveType, true);
                        short[] data = new short[descriptors[j]];
                        for (int n = 0; n < data.Length; n++)
                        {
                            data[n] = (short)polygonIndices[start + n];
                        }
                        buffer.Write(data);
                        indexBuffers.Add(buffer);
                    }
                    else
                    {
                        BufferBase buffer = bufferPool.Create(descriptors[j], primitiveType, false);
                        int[] data = new int[descriptors[j]];
                        for (int n = 0; n < data.Length; n++)
                        {
                            data[n] = polygonIndices[start + n];
                        }
                        buffer.Write(data);
                        indexBuffers.Add(buffer);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the vertex segment with contour vertices followed by combined vertices, then
        /// pushes the same data to every shared mesh.
        /// </summary>
        private void UploadVertices()
        {
            geometryManager.ReleaseSegment(vertexSlot);
            vertexSlot = geometryManager.CreateVertexSegment(vertexCount + combinedCoords.Length, geometryManager.Device().VertexFormat(), true);
            foreach (List<Point> contour in contours)
            {
                geometryManager.UploadData(vertexSlot, ToVertices(contour));
            }
            if (combinedCoords.Length > 0)
            {
                geometryManager.UploadData(vertexSlot, ToVertices(combinedCoords));
            }
            foreach (ToolpathMesh mesh in sharedMeshes)
            {
                mesh.UpdateFromSource();
            }
        }

        /// <summary>
        /// Rebuilds this mesh's segment from the source's contours and combined coordinates, using
        /// this mesh's own color.
        /// </summary>
        private void UpdateFromSource()
        {
            geometryManager.ReleaseSegment(vertexSlot);
            vertexSlot = geometryManager.CreateVertexSegment(source.vertexCount + source.combinedCoords.Length, geometryManager.Device().VertexFormat(), true);
            foreach (List<Point> contour in source.contours)
            {
                geometryManager.UploadData(vertexSlot, ToVertices(contour));
            }
            if (source.combinedCoords.Length > 0)
            {
                geometryManager.UploadData(vertexSlot, ToVertices(source.combinedCoords));
            }
        }

        /// <summary>
        /// Reads fields in exactly the order WriteTo writes them; any change to one must be
        /// mirrored in the other.
        /// </summary>
        public void ReadFrom(BinaryReader reader)
        {
            offset = GeometrySerializer.ReadPoint(reader);
            origin = GeometrySerializer.ReadPoint(reader);
            strokeLevel = reader.ReadDouble();
            strokeIndex = reader.ReadDouble();
            depth = reader.ReadDouble();
            originalDepth = reader.ReadDouble();
            color = GeometrySerializer.ReadColor(reader);
            tesselated = reader.ReadBoolean();
            layerIndex = reader.ReadInt32();
            int totalPointCount = 0;
            // The element size is a lower bound of bytes per element, letting ReadCount reject
            // counts the remaining stream cannot hold.
            int contourCount = ReadCount(reader, 4);
            for (int i = 0; i < contourCount; i++)
            {
                List<Point> contour = new List<Point>();
                int pointCount = ReadCount(reader, 1);
                totalPointCount += pointCount;
                for (int j = 0; j < pointCount; j++)
                {
                    contour.Add(GeometrySerializer.ReadPoint(reader));
                }
                contours.Add(contour);
            }
            int contourIndexCount = ReadCount(reader, 4);
            for (int i = 0; i < contourIndexCount; i++)
            {
                int[] descriptorArray = new int[ReadCount(reader, 4)];
                for (int j = 0; j < descriptorArray.Length; j++)
                {
                    descriptorArray[j] = reader.ReadInt32();
                }
                contourIndexes.Add(descriptorArray);
            }
            combinedCoords = new double[ReadCount(reader, 8)];
            for (int i = 0; i < combinedCoords.Length; i++)
            {
                combinedCoords[i] = reader.ReadDouble();
            }
            int indexCount = ReadCount(reader, 4);
            for (int i = 0; i < indexCount; i++)
            {
                int[] indexArray = new int[ReadCount(reader, 4)];
                for (int j = 0; j < indexArray.Length; j++)
                {
                    indexArray[j] = reader.ReadInt32();
                }
                indices.Add(indexArray);
            }
            // Checks that the arrays pair up, that each descriptor array holds whole pairs, and
            // that counts are non-negative and their running sum stays within the index array, so
            // BuildIndexBuffers slices stay in range.
            if (indices.Count != contourIndexes.Count)
            {
                throw new InvalidDataException();
            }
            for (int i = 0; i < contourIndexes.Count; i++)
            {
                int[] descriptors = contourIndexes[i];
                if (descriptors.Length % 2 != 0)
                {
                    throw new InvalidDataException();
                }
                long start = 0;
                for (int j = 0; j < descriptors.Length; j += 2)
                {
                    if (descriptors[j] < 0)
                    {
                        throw new InvalidDataException();
                    }
                    start += descriptors[j];
                    if (start > indices[i].Length)
                    {
                        throw new InvalidDataException();
                    }
                }
            }
            // Points are read as stored, already Y-negated, so they are uploaded without flipping
            // again.
            vertexSlot = geometryManager.CreateVertexSegment(totalPointCount + combinedCoords.Length, geometryManager.Device().VertexFormat(), true);
            foreach (List<Point> contour in contours)
            {
                geometryManager.UploadData(vertexSlot, ToVertices(contour));
            }
            if (combinedCoords.Length > 0)
            {
                geometryManager.UploadData(vertexSlot, ToVertices(combinedCoords));
            }
            // vertexCount is recomputed so BuildIndexBuffers sees the same total as after a live
            // tessellation; the Tesselator itself is not run.
            vertexCount = 0;
            foreach (List<Point> contour in contours)
            {
                vertexCount += contour.Count;
            }
            BuildIndexBuffers();
        }

        /// <summary>
        /// Multiplies in long so a large count cannot overflow. For example, a count of 1000 with
        /// element size 8 needs 8000 bytes left; non-seekable streams skip this check.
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
        /// A shared mesh writes its source's tessellation arrays, so the stream holds everything
        /// ReadFrom needs to rebuild index buffers on its own.
        /// </summary>
        public void WriteTo(BinaryWriter writer)
        {
            GeometrySerializer.WritePoint(writer, offset);
            GeometrySerializer.WritePoint(writer, origin);
            writer.Write(strokeLevel);
            writer.Write(strokeIndex);
            writer.Write(depth);
            writer.Write(originalDepth);
            GeometrySerializer.WriteColor(writer, color);
            writer.Write(tesselated);
            writer.Write(layerIndex);
            writer.Write(contours.Count);
            foreach (List<Point> contour in contours)
            {
                writer.Write(contour.Count);
                foreach (Point point in contour)
                {
                    GeometrySerializer.WritePoint(writer, point);
                }
            }
            ToolpathMesh owner = isShared ? source : this;
            writer.Write(owner.contourIndexes.Count);
            foreach (int[] array in owner.contourIndexes)
            {
                writer.Write(array.Length);
                for (int j = 0; j < array.Length; j++)
                {
                    writer.Write(array[j]);
                }
            }
            writer.Write(owner.combinedCoords.Length);
            for (int i = 0; i < owner.combinedCoords.Length; i++)
            {
                writer.Write(owner.combinedCoords[i]);
            }
            writer.Write(owner.indices.Count);
            foreach (int[] array in owner.indices)
            {
                writer.Write(array.Length);
                for (int k = 0; k < array.Length; k++)
                {
                    writer.Write(array[k]);
                }
            }
        }

        /// <summary>
        /// Thin helper over WPF's Grid.SetColumn.
        /// </summary>
        internal static void SetGridColumn(UIElement element, int column, int key1, int key2)
        {
            Grid.SetColumn(element, column);
        }

        /// <summary>
        /// Thin helper that subscribes the handler to the element's SizeChanged event.
        /// </summary>
        internal static void AddSizeChangedHandler(FrameworkElement element, SizeChangedEventHandler handler, int key1, int key2)
        {
            element.SizeChanged += handler;
        }
    }
}
