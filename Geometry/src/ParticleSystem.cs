/*
 * Builds and draws a flat rectangle in the plane z = StartPoint.Z, with StartPoint and EndPoint as
 * opposite corners. The rectangle has translucent faces seen from both sides and a grid of colored
 * lines. BuildGeometry turns the stored points, count and color into two buffers created through
 * the GeometryManager context, and DrawWithState submits them while briefly changing cull and
 * depth state. Setting Context releases the old buffers and rebuilds when the new context is not
 * null. ParticleCount rebuilds only after a first build, while StartPoint and EndPoint take effect
 * at the next BuildGeometry call.
 */
namespace Geometry
{
    using SlimDX;
    using SlimDX.Direct3D9;
    using System;
    using System.Net;
    using System.Windows.Media.Media3D;

    public class ParticleSystem : IDisposable
    {
        private GeometryManager context;
        private BufferSlot faceSlot;
        private BufferSlot lineSlot;
        private System.Windows.Media.Color lineColor;
        private Point3D startPoint;
        private Point3D endPoint;
        /// <summary>
        /// Sets the number of interior grid lines in each direction; zero or less builds only the
        /// faces, with no line buffer.
        /// </summary>
        private int particleCount;
        /// <summary>
        /// Set only at the end of a full BuildGeometry and cleared by ReleaseBuffers; it gates
        /// drawing and the rebuild from ParticleCount.
        /// </summary>
        private bool isBuilt;
        private bool isEnabled;
        private double emitterLength;

        public GeometryManager Context
        {
            get
            {
                return this.context;
            }
            set
            {
                if (this.context == value)
                {
                    return;
                }
                this.ReleaseBuffers();
                this.context = value;
                if (this.context != null)
                {
                    this.BuildGeometry();
                }
            }
        }

        public int ParticleCount
        {
            set
            {
                this.particleCount = value;
                if (this.isBuilt)
                {
                    this.BuildGeometry();
                }
            }
        }

        public Point3D StartPoint
        {
            set
            {
                this.startPoint = value;
            }
        }

        public Point3D EndPoint
        {
            set
            {
                this.endPoint = value;
            }
        }

        public bool IsEnabled
        {
            set
            {
                this.isEnabled = value;
            }
        }

        public double EmitterLength
        {
            get
            {
                return this.emitterLength;
            }
        }

        public ParticleSystem()
        {
            // Defaults to ten interior lines per direction with drawing enabled; lineColor comes
            // from PageCache.
            this.particleCount = 10;
            this.lineColor = PageCache.ColorFor(878, 845);
            this.isEnabled = true;
        }

        public void Dispose()
        {
            this.ReleaseBuffers();
        }

        private void ReleaseBuffers()
        {
            // Cleared first so DrawWithState stops using the slots, even when there is no context
            // to release them from.
            this.isBuilt = false;
            if (this.context != null)
            {
                this.context.ReleaseSegment(this.faceSlot);
                this.context.ReleaseSegment(this.lineSlot);
            }
        }

        /// <summary>
        /// Requires a non-null context, because every buffer is created and filled through it.
        /// </summary>
        public void BuildGeometry()
        {
            this.ReleaseBuffers();
            // Only startPoint.Z sets the depth; every vertex below lies in that plane, and
            // EndPoint's Z is never read.
            this.emitterLength = this.startPoint.Z;
            // point and point2 are the remaining corners, (start.X, end.Y) and (end.X, start.Y).
            Point3D point = new Point3D(this.startPoint.X, this.endPoint.Y, this.startPoint.Z);
            Point3D point2 = new Point3D(this.endPoint.X, this.startPoint.Y, this.startPoint.Z);
            ColoredSegment[] faces = new ColoredSegment[8];
            // Uses the same hue as the lines with alpha 32 out of 255, so the faces are mostly
            // transparent.
            System.Windows.Media.Color light = System.Windows.Media.Color.FromArgb(32, this.lineColor.R, this.lineColor.G, this.lineColor.B);
            // These form two four-vertex quads: the first faces +Z, the second faces -Z with its
            // middle corners swapped, each ordered for a triangle strip.
            faces[0] = new ColoredSegment(this.startPoint, new Point3D(0.0, 0.0, 1.0), light);
            faces[1] = new ColoredSegment(point2, new Point3D(0.0, 0.0, 1.0), light);
            faces[2] = new ColoredSegment(point, new Point3D(0.0, 0.0, 1.0), light);
            faces[3] = new ColoredSegment(this.endPoint, new Point3D(0.0, 0.0, 1.0), light);
            faces[4] = new ColoredSegment(this.startPoint, new Point3D(0.0, 0.0, -1.0), light);
            faces[5] = new ColoredSegment(point, new Point3D(0.0, 0.0, -1.0), light);
            faces[6] = new ColoredSegment(point2, new Point3D(0.0, 0.0, -1.0), light);
            faces[7] = new ColoredSegment(this.endPoint, new Point3D(0.0, 0.0, -1.0), light);
            this.faceSlot = this.context.CreateTextureSegment(faces.Length, this.context.Device().VertexPool(), false);
            this.context.UploadData<ColoredSegment>(this.faceSlot, faces);
            if (this.particleCount > 0)
            {
                // Holds eight vertices for the four outline edges as line-list pairs, plus two per
                // interior line in each direction; with 2 particles, 8 + 2*4 = 16.
                ColoredVertex[] lines = new ColoredVertex[8 + (this.particleCount * 4)];
                int vertexIndex = 0;
                lines[vertexIndex++] = new ColoredVertex(this.startPoint, this.lineColor);
                lines[vertexIndex++] = new ColoredVertex(point, this.lineColor);
                lines[vertexIndex++] = new ColoredVertex(point, this.lineColor);
                lines[vertexIndex++] = new ColoredVertex(this.endPoint, this.lineColor);
                lines[vertexIndex++] = new ColoredVertex(this.endPoint, this.lineColor);
                lines[vertexIndex++] = new ColoredVertex(point2, this.lineColor);
                lines[vertexIndex++] = new ColoredVertex(point2, this.lineColor);
                lines[vertexIndex++] = new ColoredVertex(this.startPoint, this.lineColor);
                // Dividing by count+1 keeps the lines strictly inside the rectangle: from X 0 to 3
                // with 2 particles, step 1 puts lines at X 1 and 2, each running from start.Y to
                // end.Y.
                double stepX = ((double) (this.endPoint.X - this.startPoint.X)) / (this.particleCount + 1);
                for (int i = 0; i < this.particleCount; i++)
                {
                    lines[vertexIndex++] = new ColoredVertex(new Point3D(this.startPoint.X + ((i + 1) * stepX), this.startPoint.Y, this.startPoint.Z), this.lineColor);
                    lines[vertexIndex++] = new ColoredVertex(new Point3D(this.startPoint.X + ((i + 1) * stepX), this.endPoint.Y, this.startPoint.Z), this.lineColor);
                }
                // Uses the same spacing along Y, giving lines that run from start.X to end.X.
                double stepY = ((double) (this.endPoint.Y - this.startPoint.Y)) / (this.particleCount + 1);
                for (int j = 0; j < this.particleCount; j++)
                {
                    lines[vertexIndex++] = new ColoredVertex(new Point3D(this.startPoint.X, this.startPoint.Y + ((j + 1) * stepY), this.startPoint.Z), this.lineColor);
                    lines[vertexIndex++] = new ColoredVertex(new Point3D(this.endPoint.X, this.startPoint.Y + ((j + 1) * stepY), this.startPoint.Z), this.lineColor);
                }
                this.lineSlot = this.context.CreateVertexSegment(lines.Length, this.context.Device().VertexPool(), false);
                this.context.UploadData<ColoredVertex>(this.lineSlot, lines);
            }
            this.isBuilt = true;
        }

        /// <summary>
        /// Does nothing when disabled or not yet built.
        /// </summary>
        public void DrawWithState()
        {
            if (!this.isEnabled || !this.isBuilt)
            {
                return;
            }
            // Culling is switched off so the quads show from either side, then the saved mode is
            // restored.
            DisplayMode cullMode = this.context.Device().GetCullMode();
            this.context.Device().SetCullMode(DisplayMode.None);
            // Submits two triangle-strip ranges starting at vertices 0 and 4, each with count 2,
            // one per quad.
            this.context.SetOffsetRange(this.faceSlot, this.context.Device().TriangleStripTopology(), 0, 2);
            this.context.SetOffsetRange(this.faceSlot, this.context.Device().TriangleStripTopology(), 4, 2);
            this.context.Device().SetCullMode(cullMode);
            if (this.particleCount > 0)
            {
                // Depth testing is off while the lines draw so the faces cannot hide them; the
                // earlier setting is put back afterwards.
                bool depthTest = this.Context.Device().GetDepthTest();
                this.Context.Device().SetDepthTest(false);
                this.context.SetTopology(this.lineSlot, this.context.Device().LineListTopology());
                this.Context.Device().SetDepthTest(depthTest);
            }
        }

        internal static double GetZ(ref Vector3D vector, int key1, int key2)
        {
            return vector.Z;
        }

        /// <summary>
        /// Convert.ToInt16 throws OverflowException for values outside the short range.
        /// </summary>
        internal static short ToShort(object value, int key1, int key2)
        {
            return Convert.ToInt16(value);
        }

        internal static void SetRequestMethod(WebRequest request, string method, int key1, int key2)
        {
            request.Method = method;
        }

        /// <summary>
        /// Forwards to the SlimDX device and returns its Result unchanged.
        /// </summary>
        internal static Result ApplySamplerState(Device device, int sampler, SamplerState state, TextureFilter filter, int key1, int key2)
        {
            return device.SetSamplerState(sampler, state, filter);
        }
    }
}
