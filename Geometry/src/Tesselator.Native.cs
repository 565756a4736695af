/*
 * Wraps a native polygon tessellator reached through P/Invoke, whose working state lives on the
 * native side. The instance methods forward one-to-one to native calls for polygons, contours,
 * vertices and the winding rule. After a polygon, ReadResults copies the native index,
 * contour-index and combined-coordinate buffers into managed arrays and frees them. A shared
 * static instance is managed through CreateInstance and ReleaseInstance. A static flag limits
 * initTesselator to the first construction.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class Tesselator : IDisposable
    {
        [DllImport("tesselator.dll")]
        static extern void initTesselator(); // can only be called once
        [DllImport("tesselator.dll")]
        static extern void releaseTesselator();

        [DllImport("tesselator.dll")]
        static extern void beginPolygon();
        [DllImport("tesselator.dll")]
        static extern void endPolygon();

        [DllImport("tesselator.dll")]
        static extern void beginContour();
        [DllImport("tesselator.dll")]
        static extern void endContour();

        [DllImport("tesselator.dll")]
        static extern void setVertexCount(int x);
        [DllImport("tesselator.dll")]
        static extern void addVertex(double[] v, int i);

        [DllImport("tesselator.dll")]
        static extern void getIndices(out IntPtr pnt, out int size);
        [DllImport("tesselator.dll")]
        static extern void getIndexes(out IntPtr pnt, out int size);
        [DllImport("tesselator.dll")]
        static extern void getCombined(out IntPtr pnt, out int size);
        [DllImport("tesselator.dll")]
        static extern void releaseIndices();

        [DllImport("tesselator.dll")]
        static extern void setWindingRule(int windrule);

        /// <summary>
        /// Write-only: the value is kept in windrule and passed to the native side as its integer
        /// value. The constructor sets POSITIVE on every new instance.
        /// </summary>
        public WindingRule WindingRule { set { windrule = value; setWindingRule((int)windrule); } }

        /// <summary>
        /// Makes Dispose idempotent, so releaseTesselator runs at most once per instance.
        /// </summary>
        private bool outSideDisposeCalled = false;

        private WindingRule windrule;
        private int[] indices;
        private int[] indexes;
        private double[] combined;

        /// <summary>
        /// Shared by all instances and set after the first initTesselator call, so later
        /// constructions skip it.
        /// </summary>
        public static bool initialized = false;

        public static Tesselator instance = null;

        public Tesselator()
        {
            if (!initialized)
            {
                initTesselator();
                initialized = true;
            }

            WindingRule = WindingRule.POSITIVE;
        }

        /// <summary>
        /// The object built here is what Instance returns and what ReleaseInstance disposes.
        /// </summary>
        public static void CreateInstance()
        {
            instance = new Tesselator();
        }

        /// <summary>
        /// Disposes and clears the shared instance; calling it again when the field is null does
        /// nothing.
        /// </summary>
        public static void ReleaseInstance()
        {
            if (instance != null)
            {
                instance.Dispose();
                instance = null;
            }
        }

        public void Dispose()
        {
            if (!outSideDisposeCalled)
            {
                outSideDisposeCalled = true;
                releaseTesselator();
            }
        }

        public void ReadResults()
        {
            // The native side returns the buffer address as a pointer-sized value.
            int size; IntPtr pointer; // holds the size and the address to pass back and copy
            IntPtr cPnt;

            // Each buffer is copied into a new managed array of the reported size. When size is
            // zero the copy is skipped and an empty array results. The copies stay valid after
            // releaseIndices frees the native buffers.
            getIndices(out pointer, out size);
            indices = new int[size];
            cPnt = pointer;
            if (size > 0)
                Marshal.Copy(cPnt, indices, 0, size);

            getIndexes(out pointer, out size);
            indexes = new int[size];
            cPnt = pointer;
            if (size > 0)
                Marshal.Copy(cPnt, indexes, 0, size);

            getCombined(out pointer, out size);
            combined = new double[size];
            cPnt = pointer;
            if (size > 0)
                Marshal.Copy(cPnt, combined, 0, size);

            // release for next using
            releaseIndices();
        }

        public void StartPolygon()
        {
            beginPolygon();
        }

        public void FinishPolygon()
        {
            endPolygon();
        }

        public void StartContour()
        {
            beginContour();
        }

        public void FinishContour()
        {
            endContour();
        }

        public void AppendVertex(double[] v, int i)
        {
            addVertex(v, i);
        }

        public void ReserveVertices(int count)
        {
            setVertexCount(count);
        }

        /// <summary>
        /// Null until ReadResults first runs; each later call replaces these arrays.
        /// </summary>
        public int[] Indices { get { return indices; } }
        public int[] ContourIndexes { get { return indexes; } }
        public double[] CombinedCoords { get { return combined; } }
        /// <summary>
        /// Returns the same array as ContourIndexes.
        /// </summary>
        public int[] Indexes { get { return ContourIndexes; } }

        /// <summary>The shared tessellator CreateInstance made.</summary>
        public static Tesselator Instance { get { return instance; } }

        /// <summary>
        /// Alias of ReleaseInstance.
        /// </summary>
        public static void DisposeInstance()
        {
            ReleaseInstance();
        }

        /// <summary>Reads the results of the polygon just finished (see ReadResults).</summary>
        public void Tessellate()
        {
            ReadResults();
        }

        /// <summary>
        /// Forwards to AppendVertex, which passes v and i straight to addVertex.
        /// </summary>
        public void AddVertexCoords(double[] v, int i)
        {
            AppendVertex(v, i);
        }
    }
}
