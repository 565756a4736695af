/*
 * Wraps a native tesselator library through P/Invoke and hands its results back as managed arrays.
 * The native library is initialised once, when the first Tessellator is built, which the static
 * Initialized flag tracks. A shared Instance can be created and disposed through static helpers.
 * The polygon, contour, vertex and winding-rule members forward straight to native entry points
 * and keep no polygon state here. Tessellate then copies the three native result buffers into
 * fields that the three getters return.
 */
using System;
using System.Runtime.InteropServices;

namespace Geometry
{
    public class Tessellator : IDisposable
    {
        [DllImport("tesselator.dll", EntryPoint = "initTesselator")]
        private static extern void InitTesselator();

        [DllImport("tesselator.dll", EntryPoint = "releaseTesselator")]
        private static extern void ReleaseTesselator();

        [DllImport("tesselator.dll", EntryPoint = "beginPolygon")]
        private static extern void BeginPolygon();

        [DllImport("tesselator.dll", EntryPoint = "endPolygon")]
        private static extern void EndPolygon();

        [DllImport("tesselator.dll", EntryPoint = "beginContour")]
        private static extern void BeginContour();

        [DllImport("tesselator.dll", EntryPoint = "endContour")]
        private static extern void EndContour();

        [DllImport("tesselator.dll", EntryPoint = "setVertexCount")]
        private static extern void SetVertexCount(int count);

        /// <summary>
        /// A double[] argument reaches native code as a pointer to its first element and is pinned
        /// only for the duration of the call.
        /// </summary>
        [DllImport("tesselator.dll", EntryPoint = "addVertex")]
        private static extern void AddVertex(double[] coords, int index);

        /// <summary>
        /// Each of these getters reports a native buffer pointer and its element count; Tessellate
        /// reads every pointer before it calls ReleaseIndices.
        /// </summary>
        [DllImport("tesselator.dll", EntryPoint = "getIndices")]
        private static extern void GetIndices(out IntPtr pointer, out int count);

        [DllImport("tesselator.dll", EntryPoint = "getIndexes")]
        private static extern void GetIndexes(out IntPtr pointer, out int count);

        [DllImport("tesselator.dll", EntryPoint = "getCombined")]
        private static extern void GetCombined(out IntPtr pointer, out int count);

        [DllImport("tesselator.dll", EntryPoint = "releaseIndices")]
        private static extern void ReleaseIndices();

        [DllImport("tesselator.dll", EntryPoint = "setWindingRule")]
        private static extern void SetWindingRule(int rule);

        /// <summary>
        /// The property is write-only: the value is cached in windingRule and sent to native code
        /// as its integer value.
        /// </summary>
        public WindingRule WindingRule
        {
            set
            {
                this.windingRule = value;
                SetWindingRule((int)this.windingRule);
            }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so changes made by callers show up in later
        /// calls. The array is null until Tessellate has run.
        /// </summary>
        public int[] Indices()
        {
            return this.indices;
        }

        public int[] Indexes()
        {
            return this.indexes;
        }

        public double[] CombinedVertices()
        {
            return this.combinedCoords;
        }

        /// <summary>
        /// Only the first construction in the process calls InitTesselator. Every new instance, the
        /// first included, sends the Odd winding rule to native code.
        /// </summary>
        public Tessellator()
        {
            if (!Tessellator.Initialized)
            {
                InitTesselator();
                Tessellator.Initialized = true;
            }
            this.WindingRule = WindingRule.Odd;
        }

        public static void CreateInstance()
        {
            Tessellator.Instance = new Tessellator();
        }

        /// <summary>
        /// Does nothing when there is no Instance. Otherwise it disposes the Instance and clears
        /// the field, so CreateInstance can build a new one.
        /// </summary>
        public static void DisposeInstance()
        {
            if (Tessellator.Instance != null)
            {
                ((IDisposable)Tessellator.Instance).Dispose();
                Tessellator.Instance = null;
            }
        }

        /// <summary>
        /// The disposed flag makes repeated calls release the native library only once. Initialized
        /// is not reset, so a Tessellator built afterwards skips InitTesselator.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                this.disposed = true;
                ReleaseTesselator();
            }
        }

        /// <summary>
        /// Copies each result buffer in turn, reusing ptr and num2 for all three. A count of zero
        /// leaves an empty array and skips the copy. ReleaseIndices comes last, after all three
        /// buffers have been copied.
        /// </summary>
        public void Tessellate()
        {
            int num2 = 0;
            IntPtr ptr;
            GetIndices(out ptr, out num2);
            this.indices = new int[num2];
            if (num2 > 0)
            {
                // The int buffers go through PageLoadedEventArgs.CopyBuffer with the same pointer,
                // start index and count arguments that Marshal.Copy takes for the doubles below.
                PageLoadedEventArgs.CopyBuffer(ptr, this.indices, 0, num2, 895, 770);
            }
            GetIndexes(out ptr, out num2);
            this.indexes = new int[num2];
            if (num2 > 0)
            {
                PageLoadedEventArgs.CopyBuffer(ptr, this.indexes, 0, num2, 972, 945);
            }
            GetCombined(out ptr, out num2);
            this.combinedCoords = new double[num2];
            if (num2 > 0)
            {
                Marshal.Copy(ptr, this.combinedCoords, 0, num2);
            }
            ReleaseIndices();
        }

        public void StartPolygon()
        {
            BeginPolygon();
        }

        public void FinishPolygon()
        {
            EndPolygon();
        }

        public void StartContour()
        {
            BeginContour();
        }

        public void FinishContour()
        {
            EndContour();
        }

        /// <summary>
        /// index is the vertex's number, the one the triangle indices refer to.
        /// </summary>
        public void AddVertexData(double[] coords, int index)
        {
            AddVertex(coords, index);
        }

        /// <summary>
        /// The total is forwarded unchanged; this class does not check it against the number of
        /// AddVertexData calls.
        /// </summary>
        public void SetVertexTotal(int count)
        {
            SetVertexCount(count);
        }

        private bool disposed;

        private WindingRule windingRule;

        private int[] indices;

        private int[] indexes;

        private double[] combinedCoords;

        /// <summary>
        /// Static and shared by all instances; it is set once the native library has been
        /// initialised.
        /// </summary>
        public static bool Initialized;

        /// <summary>
        /// The shared instance that CreateInstance sets and DisposeInstance disposes and clears.
        /// </summary>
        public static Tessellator Instance;
    }
}
