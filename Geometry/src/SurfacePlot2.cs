/*
 * Collects toolpath points reported by a solver, tracks their bounding box, and uploads them as
 * coloured point meshes for a host surface to draw. It also keeps a fixed axis gizmo and a
 * cross-shaped marker at the latest tool position. UpdateBounds resets the sample list and
 * extents, runs the solver's simulation and derives bounds from whatever AddSample recorded
 * through the StateChanged subscription, then builds the path mesh. Flush draws path, segments,
 * marker and axes with depth testing off, then restores the host's setting. A named mutex
 * serialises Flush, UpdateBounds and UpdateMarker around the buffers, and host load and close
 * events release those buffers until ResetState recreates them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.TextFormatting;
using System.Threading;
using System.Windows.Threading;
using Win32Api;

namespace Geometry {
    /// <summary>
    /// Most query members forward to a solver property or return a constant; the state that matters
    /// for drawing lives in the fields below.
    /// </summary>
    public class SurfacePlot2:ActiveTool {

        /// <summary>
        /// Set through SetActive and cleared when the host closes; while true, a close also resets
        /// state and recomputes bounds.
        /// </summary>
        bool isActive;

        D3DFontHost source;
        BeamSolver solver;
        VertexBufferManager buffers;

        /// <summary>
        /// Segment meshes: Flush draws all but the last one unconditionally and the last one only
        /// when uploadedSegments is above zero.
        /// </summary>
        List<ResourceHandle> segments;
        ResourceHandle pathMesh, markerMesh;

        /// <summary>
        /// Both counters are reset together with the segment list in ReleaseBuffers and
        /// RemoveMeshes.
        /// </summary>
        int uploadedSegments,drawnSegments;

        ResourceHandle axesMesh;
        ColoredVertex[] vertexCache;

        EventHandler stopped;
        EventHandler started;

        public bool IsActive() {
            return isActive;
        }

        public void SetActive(bool value) {
            this.isActive = value;
        }

        public D3DFontHost Source() {
            return source;
        }

        public Rect3D Bounds() {
            return bounds;
        }

        public bool IsReady() {
            return solver.IsDisabled;
        }

        public bool IsRunning() {
            return solver.IsReady();
        }

        public TimeSpan Elapsed() {
            return DateTime.Now - startTime;
        }

        public void SetElapsed(TimeSpan value) {

        }

        public double Progress() {
            return solver.LastError;
        }

        public bool IsComplete() {
            return solver.HasTarget;
        }

        /// <summary>
        /// True whenever the solver is stopping; otherwise the result follows the solver's Homing
        /// flag.
        /// </summary>
        public bool IsStopped() {
            bool result=true;

            if (!solver.Stopping) {
                result = solver.Homing;
            }

            return result;
        }

        public bool HasData() {
            return solver.IsActive;
        }

        public Point3D Center() {
            return solver.Position;
        }

        public bool IsInitialized() {
            return initialized;
        }

        public CamOperation Series() {
            return solver.Controller;
        }

        public bool IsSelected() {
            return false;
        }

        public void SetSelected(bool value) {

        }

        public bool IsVisible() {
            return true;
        }

        public void SetVisible(bool value) {

        }

        public bool IsEnabled() {
            return true;
        }

        public void SetEnabled(bool value) {

        }

        public bool IsHighlighted() {
            return false;
        }

        public void SetHighlighted(bool value) {

        }

        public int Revision() {
            return 0;
        }

        public void SetRevision(int value) {

        }

        public double Scale() {
            return scale;
        }

        public void SetScale(double value) {
            scale = value;
            InvalidateScale();
        }

        public bool IsTracking() {
            return tracking;
        }

        public void SetTracking(bool value) {
            tracking = value;
        }

        public BeamSolver Model() {
            return solver;
        }

        public int ItemCount() {
            return solver.ActiveSlot;
        }

        public string Title() {
            return solver.CurrentLabel;
        }

        public bool IsAnimated() {
            return solver.Enabled;
        }

        public bool IsSorted() {
            return solver.HasCursor;
        }

        public bool IsGrouped() {
            return solver.HasEndIndex;
        }

        public bool IsLocked() {
            return solver.HasCommandIndex;
        }

        public double Zoom() {
            return solver.Bias;
        }

        public int SampleCount() {
            return solver.SampleCount;
        }

        public void AddStopped(EventHandler handler) {
            stopped += handler;
        }

        public void RemoveStopped(EventHandler handler) {
            stopped -= handler;
        }

        public void AddStarted(EventHandler handler) {
            started += handler;
        }

        public void RemoveStarted(EventHandler handler) {
            started -= handler;
        }

        protected Rect3D bounds;

        bool initialized;

        Point3D toolPosition;
        double scale;
        bool tracking;

        protected Color backgroundColor;
        protected Color foregroundColor;
        protected Color gridColor, highlightColor;
        protected Color cachedBackground, lastColor;

        DateTime startTime;


        // sync critical section when background thread re-builds the gcode
        Mutex renderLock;


        /// <summary>
        /// The segment list must exist before SetSource, because SetSource calls ResetState, which
        /// clears it.
        /// </summary>
        public SurfacePlot2(D3DFontHost host, BeamSolver solver) {
            this.solver = solver;

			solver.SampleReady += new SampleHandler(OnPositionReceived);
			solver.StateChanged += new SampleAddHandler(AddSample);

            segments=new List<ResourceHandle>();

            SetSource(host);
            host.AddLoaded(OnHostLoaded);
            host.AddUpdated(OnHostUpdated);
            host.AddClosed(OnHostClosed);

            // Named mutex, not owned at creation; because the name is system-wide, any instance
            // building the same name shares this lock.
            renderLock=new Mutex(false, StringDecoder.DecryptString(1890623928) + Gdi.GetInstanceId(848, 844).ToString());

            initialized=false;
        }


		/// <summary>
		/// Reads the first three entries as X, Y, Z, so the array needs at least three values;
		/// Flush redraws the marker at this position.
		/// </summary>
		void OnPositionReceived(object sender, double[] values) {
			Point3D position = new Point3D(values[0], values[1], values[2]);
			if (position != toolPosition) {
				toolPosition = position;
			}
		}

		/// <summary>
		/// Each entry holds four items: the point as a double array, the useBase flag, the
		/// highlight flag and the line number.
		/// </summary>
		List<object[]> samples = new List<object[]>();

		/// <summary>
		/// UpdateBounds resets minimums to double.MaxValue and maximums to double.MinValue, so the
		/// first sample sets both ends of each range.
		/// </summary>
		double minX, minY, minZ;
		double maxX, maxY, maxZ;

        public void Dispose() {
            ReleaseBuffers();
        }

        /// <summary>
        /// Reads the four plot colours from stored settings, each with a fallback, and copies the
        /// background into cachedBackground.
        /// </summary>
        public virtual void ApplyDefaultColors() {
            backgroundColor = SettingsStore2.FieldAccessor.GetColor(StringDecoder.DecodeString3(1540053191), BufferBase.ResolveNamedColor(880, 786));			// background - top
            foregroundColor = SettingsStore2.FieldAccessor.GetColor(StringDecoder.ResolveString(1017064525), BufferBase.ResolveNamedColor(122, 16));
            highlightColor = SettingsStore2.FieldAccessor.GetColor(StringDecoder.DecodeString6(224053964), MotionBridge.ResolveColor(640, 514));
            gridColor = SettingsStore2.FieldAccessor.GetColor(StringDecoder.DecodeString2(1906432907), Colors.Navy);

            cachedBackground = backgroundColor;
        }

        public virtual void OnRendered() {
        }

        /// <summary>
        /// Buffers are released here and recreated by ResetState, either directly or when
        /// UpdateBounds finds them null.
        /// </summary>
        private void OnHostLoaded(object sender, EventArgs e) {
            ReleaseBuffers();
        }

        private void OnHostUpdated(object sender, EventArgs e) {
        }

        private void OnHostClosed(object sender, EventArgs e) {
            // Buffers go first, so the ResetState call below builds a fresh render target.
            ReleaseBuffers();

            if (isActive) {
                ResetState();
                UpdateBounds();
            }

            isActive = false;
        }

        public void SetSource(D3DFontHost host) {
            source = host;
            ResetState();
        }

        // re-init back buffer and background
        public void ResetState() {
            // Without a source nothing changes, and buffers keep their previous value.
            if (source != null) {
                buffers=source.CreateRenderTarget();

                segments.Clear();
                uploadedSegments=0;

                // CreateAxes uploads into buffers, so it must follow the render target creation
                // above.
                CreateAxes();

                vertexCache=new ColoredVertex[2000];

                backgroundColor = SettingsStore2.FieldAccessor.GetColor(StringDecoder.DecodeString4(1467999008), BufferBase.ResolveNamedColor(415, 509));	// background - top
                foregroundColor = SettingsStore2.FieldAccessor.GetColor(StringDecoder.DecodeString3(1540053184), BufferBase.ResolveNamedColor(28, 118));
                highlightColor = SettingsStore2.FieldAccessor.GetColor(StringDecoder.ResolveString(1017064524), MotionBridge.ResolveColor(842, 968));
                gridColor = SettingsStore2.FieldAccessor.GetColor(StringDecoder.DecodeString6(224053963), Colors.Navy);

                cachedBackground = backgroundColor;
            }
        }

        // dispose back buffer
        private void ReleaseBuffers() {
            // Disposing the render target discards its meshes as a whole, so the segment list is
            // cleared without removing each mesh as RemoveMeshes does.
            if (buffers != null) {
                buffers.Dispose();
                buffers=null;
            }

            segments.Clear();
            uploadedSegments=0;
            drawnSegments=0;
        }

        /// <summary>
        /// Removes the segment, marker and path meshes from the live buffers but keeps the axes
        /// mesh. Resetting pathMesh to its default lets Flush skip the path until BuildPathMesh
        /// assigns a new one.
        /// </summary>
        private void RemoveMeshes() {
            if (buffers != null) {
                foreach (ResourceHandle i in segments) {
                    buffers.RemoveMesh(i);
                }

                segments.Clear();
                buffers.RemoveMesh(markerMesh);
                buffers.RemoveMesh(pathMesh);
                pathMesh=default(ResourceHandle);
                uploadedSegments=0;
                drawnSegments=0;
            }
        }

        // draw elements
        public void Flush() {
            // Holds the host's depth-test setting so it can be restored after the overlay is
            // drawn.
            bool depthTest = false;

            // sync with background thread
            while (!renderLock.WaitOne(100)) {
                ThreadHelper.Idle();
            }

            try {
                if (buffers != null) {
                    depthTest = source.GetDepthTest();
                    source.SetDepthTest(false);

                    // The path is drawn only once its handle has a BaseOffset above 1. If drawing
                    // it throws, the path mesh is rebuilt from the current samples.
                    if (pathMesh.BaseOffset>1) {
                        try {
                            buffers.SetIndexRange(pathMesh, source.PathTechnique());
                        } catch {
                            BuildPathMesh();
                        }
                    }

                    int i;
                    // Stops one short of the end. For example, with three segments and
                    // uploadedSegments at 0, only the first two are drawn.
                    for (i = 0; i < segments.Count - 1; i++) {
                        buffers.SetIndexRange(segments[i], source.SegmentTechnique());
                    }

                    if (uploadedSegments > 0) {
                        buffers.SetIndexRange(segments[segments.Count - 1], source.SegmentTechnique());
                    }

                    // UpdateMarker takes the same mutex again; a .NET Mutex lets its owning thread
                    // re-enter, and UpdateMarker releases its own acquisition.
                    UpdateMarker(toolPosition);

                    if (markerMesh.Remaining > 0) {
                        buffers.SetIndexRange(markerMesh, source.OverlayTechnique());
                    }

                    buffers.SetIndexRange(axesMesh, source.OverlayTechnique());
                    // Restores the setting saved above so later drawing by the host keeps its
                    // depth test.
                    source.SetDepthTest(depthTest);
                }
            } finally {
                renderLock.ReleaseMutex();
            }
        }

        public void UpdateBounds() {
            int slot;

            // The list and extents are replaced before the simulation runs, so AddSample fills a
            // fresh list and fresh ranges.
            samples = new List<object[]>();
            minZ = minY = minX = double.MaxValue;
            maxZ = maxY = maxX = double.MinValue;

            try {
                renderLock.WaitOne();
                RemoveMeshes();

                // Buffers are null after a host load or close, so the render target and axes are
                // rebuilt before any mesh is created.
                if (buffers == null) {
                    ResetState();
                }

                // The active slot is saved before the simulation and written back to SelectSlot
                // afterwards.
                slot = solver.ActiveSlot;
                solver.RunSimulation();
                // Origin and size come from the extents that AddSample gathered; each size goes
                // through DrillToolpath2.ClampSize.
                bounds = new Rect3D(minX, minY, minZ, DrillToolpath2.ClampSize(maxX - minX, 943, 946), DrillToolpath2.ClampSize(maxY - minY, 417, 444), DrillToolpath2.ClampSize(maxZ - minZ, 1005, 1008));

                BuildPathMesh();
                solver.SelectSlot = slot;
            } finally {
                renderLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Builds one vertex per sample. Colour precedence is useBase, then highlight, then
        /// foreground. With no samples, pathMesh keeps its current value.
        /// </summary>
        private void BuildPathMesh() {
            ColoredVertex[] vertices;
            int count;

            if (samples.Count>0) {
                vertices=new ColoredVertex[samples.Count];

                for (count=0; count < vertices.Length; count++) {
                    object[] sample=samples[count];
                    double[] point=sample[0] as double[];
                    bool useBase=(bool)sample[1];
                    bool highlight=(bool)sample[2];

                    Color color;

                    if (useBase) {
                        color=backgroundColor;
                    } else if (highlight) {
                        color=highlightColor;
                    } else {
                        color=foregroundColor;
                    }

                    vertices[count]=new ColoredVertex(new Point3D(point[0], point[1], point[2]), color);
                }

                if (buffers != null) {
                    pathMesh=buffers.CreatePointMesh(vertices.Length, buffers.Context.VertexFormat(), true);
                    buffers.SetVertexData(pathMesh, vertices);
                }
            }
        }


        /// <summary>
        /// Widens the extents on each axis, then picks the colour with the same precedence as
        /// BuildPathMesh.
        /// </summary>
        public void AddSample(object sender, double[] point, bool useBase, bool highlight, int line) {
            Color color;

            if (point[0]<minX) {
                minX=point[0];
            }
            if (point[0]>maxX) {
                maxX=point[0];
            }

            if (point[1]<minY) {
                minY=point[1];
            }
            if (point[1]>maxY) {
                maxY=point[1];
            }

            if (point[2]<minZ) {
                minZ=point[2];
            }
            if (point[2]>maxZ) {
                maxZ=point[2];
            }

            if (useBase) {
                color = backgroundColor;
            } else if (highlight) {
                color = highlightColor;
            } else {
                color = foregroundColor;
            }

            // When the colour changes, the previous point is repeated with the new flags so the
            // new colour starts at that position. Example: A in foreground, then B highlighted,
            // gives A, copy of A highlighted, B highlighted. The clone keeps the copy separate
            // from the original array. The first sample never triggers this because the list is
            // empty.
            if (color!=lastColor && samples.Count>0) {
                object[] last=samples[samples.Count - 1];
                samples.Add(
                    new object[4] {
						((double[])last[0]).Clone(),
						useBase,
						highlight,
						line
					}
                );
            }

            samples.Add(
                new object[4] {
					point,
					useBase,
					highlight,
					line
				}
            );

            // Remembered so the next sample can detect a colour change.
            lastColor = color;
        }


        /// <summary>
        /// Six vertices in three pairs, each running from the origin to 10 units along X, Y or Z.
        /// </summary>
        private void CreateAxes() {
            axesMesh = buffers.CreatePointMesh(6,source.VertexFormat(),false);

            buffers.SetVertexData(axesMesh, new ColoredVertex[6] {
				new ColoredVertex(new Point3D(0,0,0),BufferBase.ResolveNamedColor(323, 289)),			// x+
				new ColoredVertex(new Point3D(10,0,0),BufferBase.ResolveNamedColor(889, 795)),
				new ColoredVertex(new Point3D(0,0,0),BufferBase.ResolveNamedColor(656, 762)),		// y+
				new ColoredVertex(new Point3D(0,10,0),BufferBase.ResolveNamedColor(421, 463)),
				new ColoredVertex(new Point3D(0,0,0),GradientSeries.GetPaletteColor(1014, 922)),		// z+
				new ColoredVertex(new Point3D(0,0,10),Colors.Blue)
			});
        }

        /// <summary>
        /// Four vertices form a cross in the XY plane at the tool's height, each arm reaching len
        /// from the centre. The default len is 10 millimetres; for a MillCutter it is half the
        /// cutter's tolerance, so a tolerance of 4 gives arms of 2 on each side.
        /// </summary>
        private void UpdateMarker(Point3D position) {
			ColoredVertex[] vertices = new ColoredVertex[4];
			double len=10d*Tolerances.Millimeter;

			if (solver.Controller is MillCutter) {
				len = ((MillCutter)solver.Controller).GetTolerance() / 2d;
			}

			vertices[0] = new ColoredVertex(new Point3D(position.X - len, position.Y, position.Z), DocumentExporter.GetNamedColor(202, 231));
			vertices[1] = new ColoredVertex(new Point3D(position.X + len, position.Y, position.Z), DocumentExporter.GetNamedColor(771, 814));
			vertices[2] = new ColoredVertex(new Point3D(position.X, position.Y - len, position.Z), DocumentExporter.GetNamedColor(563, 542));
			vertices[3] = new ColoredVertex(new Point3D(position.X, position.Y + len, position.Z), Colors.White);

			// Builds the vertices outside the lock. If the mutex is not obtained within 100 ms,
			// the previous marker mesh stays in place.
			if (renderLock.WaitOne(100)) {
				try {
					// The old marker is removed before its replacement is created, so only one
					// marker mesh is held at a time.
					buffers.RemoveMesh(markerMesh);

					markerMesh=buffers.CreatePointMesh(vertices.Length,source.VertexFormat(),false);
					buffers.SetVertexData(markerMesh, vertices);
				} finally {
					renderLock.ReleaseMutex();
				}
			}
		}

    
        private void InvalidateScale() {
        }


        /// <summary>
        /// Elapsed subtracts the local wall-clock time recorded here from DateTime.Now.
        /// </summary>
        public void StartClock() {
            startTime=DateTime.Now;
        }

        internal static void CloseReader(System.IO.BinaryReader reader, int key1, int key2)
        {
            reader.Close();
        }

        /// <summary>
        /// Explicit interface member that passes the requested detail level to SetRevision.
        /// </summary>
        void ActiveTool.SetDetailLevel(int level) { this.SetRevision(level); }
    }
}
