/*
 * Collects 3D position samples that the allocator pushes in, tracks their running extents, and
 * renders them as a coloured point path, together with a fixed set of axes and a cross-shaped
 * cursor, into vertex buffers managed by a GeometryManager from a D3D session. The allocator's
 * ForcesChanged delegate feeds QueueFaceSample, and UpdateBounds clears the samples, calls
 * allocator.RefreshValues, builds the bounding box and uploads the path through RebuildPath.
 * Render then sets the topology for the path, line segments, cursor and axes while holding a named
 * mutex that UpdateBounds and UpdateCursor also take. Device-lost and device-reset handlers drop
 * the geometry state, and a reset during loading rebuilds it. Most public properties pass
 * allocator state through under different names, and several return fixed values and ignore
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Threading;


namespace Geometry {
    public partial class ModelView : ViewBase, EngineOptions {
        #region fields

        private bool isLoading;
        private D3DViewportBase session;

        private Allocator allocator;

        private GeometryManager geometry;
        /// <summary>
        /// Line-strip buffers drawn by Render; all but the last are drawn unconditionally, and the
        /// last only while segmentCount is positive.
        /// </summary>
        private List<BufferSlot> segments;
        private BufferSlot pathSlot;
        private BufferSlot cursorSlot;
        private int segmentCount;
        private int pendingCount;
        private BufferSlot axesSlot;

        private ColoredVertex[] vertexCache;

        protected Color baseColor;
        protected Color highlightColor;
        protected Color accentColor;
        protected Color lineColor;
        protected Color backgroundColor;
        protected Color selectionColor;
        protected Rect3D bounds;
        private bool isReady;
        /// <summary>
        /// Where Render places the cursor cross; OnPositionChanged updates it.
        /// </summary>
        private Point3D currentPoint; //current point 
        private double zoom;

        private bool isRefreshing;
        private DateTime startTime;

        /// <summary>
        /// Serializes Render, UpdateBounds and UpdateCursor around the geometry buffers. Because it
        /// is named, any code that opens the same name shares it.
        /// </summary>
        private Mutex mutex;


        //cache for scene elements
        private List<object[]> samples = new List<object[]>();
        /// <summary>
        /// Running extents over all queued samples. UpdateBounds resets them to MaxValue/MinValue
        /// so the first sample sets both ends.
        /// </summary>
        private double minX, minY, minZ, maxX, maxY, maxZ;

        private EventHandler dataChanged;
        private EventHandler layoutChanged;

        #endregion

        #region properties

        public override bool IsLoading {
            get { return isLoading; }
            set { isLoading = value; }
        }

        public D3DViewportBase Session {
            get { return session; }
        }

        public Rect3D Bounds {
            get { return bounds; }
        }


        public bool HasVertices {
            // Passes allocator state through under a different name, as do the properties below;
            // check the allocator member, not this property's name, for meaning.
            get { return allocator.IsBusy; }
        }
        public bool HasFaces {
            get { return allocator.IsAnimating; }
        }
        public TimeSpan ElapsedTime {
            // Measured from the last ResetStartTime call. Before that call, startTime holds the
            // DateTime default, so the span is very large. Writes are ignored.
            get { return DateTime.Now.Subtract(startTime); }
            set { }
        }
        public double ModelWidth {
            get { return allocator.Energy; }
        }
        public bool IsClosed {
            get { return allocator.IsDirty; }
        }
        public bool IsVisible {
            get { return allocator.IsLocked || allocator.IsStable; }
        }
        public bool IsTransparent {
            get { return allocator.IsIdle; }
        }
        public Point3D Origin {
            get { return allocator.CenterOfMass; }
        }
        public bool IsReady {
            get { return isReady; }
        }
        public CamOperation Style {
            get { return allocator.ForceField; }
        }
        public bool IsPaused {
            // The properties from here to Priority return constants and ignore any assigned value.
            get { return false; }
            set { }
        }
        public bool IsCapturing {
            get { return true; }
            set { }
        }
        public bool IsEnabled {
            get { return true; }
            set { }
        }
        public bool IsHitTestVisible {
            get { return false; }
            set { }
        }
        public override int Priority {
            get { return 0; }
            set { }
        }
        public override double Zoom {
            get { return zoom; }
            set {
                zoom = value;
                RefreshZoom();
            }
        }
        public override bool IsRefreshing {
            get { return isRefreshing; }
            set { isRefreshing = value; }
        }



        public Allocator Model {
            get { return allocator; }
        }
        public int VertexCount {
            get { return allocator.ActivePin; }
        }
        public string ModelName {
            get { return allocator.CurrentCommand; }
        }

        public bool IsSorted {
            get { return allocator.IsActive; }
        }
        public bool IsFrozen {
            get { return allocator.HasAnchorB; }
        }
        public bool IsOpaque {
            get { return allocator.HasAnchorA; }
        }
        public bool IsLocked {
            get { return allocator.HasSelection; }
        }

        public double Thickness {
            get { return allocator.Progress; }
        }
        public int FaceCount {
            get { return allocator.PinCount; }
        }


        public event EventHandler DataChanged {
            add {
                EventHandler _old;
                EventHandler _new;
                do {
                    _old = dataChanged;
                    _new = (EventHandler)Delegate.Combine(_old, value);
                } while (Interlocked.CompareExchange(ref dataChanged, _new, _old) != (object)_old);
            }
            remove {
                EventHandler _old;
                EventHandler _new;
                do {
                    _old = dataChanged;
                    _new = (EventHandler)Delegate.Remove(_old, value);
                } while (Interlocked.CompareExchange(ref dataChanged, _new, _old) != (object)_old);
            }
        }

        public event EventHandler LayoutChanged {
            add {
                EventHandler _old;
                EventHandler _new;
                do {
                    _old = layoutChanged;
                    _new = (EventHandler)Delegate.Combine(_old, value);
                } while (Interlocked.CompareExchange(ref layoutChanged, _new, _old) != (object)_old);
            }
            remove {
                EventHandler _old;
                EventHandler _new;
                do {
                    _old = layoutChanged;
                    _new = (EventHandler)Delegate.Remove(_old, value);
                } while (Interlocked.CompareExchange(ref layoutChanged, _new, _old) != (object)_old);
            }
        }
        #endregion

        public ModelView(D3DViewportBase session, Allocator allocator)
            : base(null)
        {
        
            this.allocator = allocator;
            // Delegate.Combine keeps any handlers already attached to the allocator and appends
            // this view's handler.
            allocator.PositionsChanged = (PositionsChangedHandler)Delegate.Combine(allocator.PositionsChanged, new PositionsChangedHandler(this.OnPositionChanged));

            // Every ForcesChanged notification becomes a queued sample and widens the extents.
            allocator.ForcesChanged = (ForcesChangedHandler)Delegate.Combine(allocator.ForcesChanged, new ForcesChangedHandler(this.QueueFaceSample));
            // Must exist before AttachSession, because ResetState clears this list.
            segments = new List<BufferSlot>();

            // Stores the session and, through ResetState, creates the geometry state, the axes
            // buffer and the default colours.
            AttachSession(session);
             

            session.DeviceLost += new EventHandler(this.OnDeviceLost);
            session.Initialized += new EventHandler(this.OnRedraw);
            session.DeviceReset += new EventHandler(this.OnDeviceReset);

            // The mutex name is built from a decoded string plus a number. The mutex is created
            // unowned, so the first WaitOne acquires it.
            mutex = new Mutex(false, StringDecoder.Decode(1825513792) + TerrainRenderer.ReadTickCount(775, 853).ToString());
            
            isReady = false;
        }
        #region Base functions

        public void Dispose() {
            // Disposes the whole geometry state, not just individual buffers.
            this.ReleaseGeometry();
        }

        public override void ApplyTheme() {
            // Each colour is looked up by key, with the second argument used as the fallback. The
            // new colours only reach the GPU when RebuildPath runs again.
            baseColor = FontFactory.Api.GetColor(StringDecoder.DecodeString2(673209782), PlotSeries.PickColor(442, 428));
            highlightColor = FontFactory.Api.GetColor(StringDecoder.DecodeString4(877433943), ConvertHelper.CreateColor(766, 692));
            lineColor = FontFactory.Api.GetColor(StringDecoder.DecodeString5(1122166368), PageCache.ColorFor(305, 274));
            accentColor = FontFactory.Api.GetColor(StringDecoder.DecodeString3(1419167411), Colors.Navy);
            // The background always mirrors the base colour.
            backgroundColor = baseColor;
        }


        /// <summary>
        /// The path is drawn again in the theme colours.
        /// </summary>
        public override void UpdateLayoutState() {
            // RebuildPath recolours every sample from the current colour fields and uploads a new
            // path buffer.
            this.RebuildPath();
        }

        public virtual void OnResizeViewport() {
        }
        #endregion
        #region handlers


        private void OnDeviceLost(object sender, EventArgs e) {
            // Buffers belong to the lost device and cannot be reused, so the whole state is
            // dropped.
            this.ReleaseGeometry();
        }

        private void OnRedraw(object sender, EventArgs e)
        {
        }


        private void OnDeviceReset(object sender, EventArgs e) {
            this.ReleaseGeometry();
            // A state and path are rebuilt only if the reset arrives while loading. isLoading is
            // cleared either way.
            if (isLoading) {
                this.ResetState();
                this.UpdateBounds();
            }
            isLoading = false;
        }

        #endregion
        #region octree


        public void AttachSession(D3DViewportBase session) {
            this.session = session;
            ResetState();
        }

        /// <summary>
        /// Returns without any change when no session is attached. Otherwise it replaces the
        /// geometry state, empties the segment list, recreates the axes and resets the colours to
        /// their keyed defaults.
        /// </summary>
        public void ResetState() {
            if (session == null) {
                return;
            }
            geometry = session.CreateState();
            segments.Clear();
            segmentCount = 0;
            CreateAxes();
            vertexCache = new ColoredVertex[2000];
            baseColor = FontFactory.Api.GetColor(StringDecoder.ResolveString3(1195819867), PlotSeries.PickColor(994, 1012));
            highlightColor = FontFactory.Api.GetColor(StringDecoder.DecodeString2(673209777), ConvertHelper.CreateColor(540, 598));
            lineColor = FontFactory.Api.GetColor(StringDecoder.DecodeString4(877433942), PageCache.ColorFor(430, 397));
            accentColor = FontFactory.Api.GetColor(StringDecoder.DecodeString5(1122166369), Colors.Navy);
            backgroundColor = baseColor;
        }
        /// <summary>
        /// Counterpart to ReleaseBuffers: this disposes the whole state and sets it to null, so a
        /// later UpdateBounds or OnDeviceReset has to call ResetState again.
        /// </summary>
        private void ReleaseGeometry() {
            if (geometry != null) {
                geometry.Dispose();
                geometry = null;
            }
            segments.Clear();
            segmentCount = 0;
            pendingCount = 0;
        }

        /// <summary>
        /// Releases the segment, cursor and path buffers but keeps the geometry state and the axes
        /// buffer. It does nothing once the state has been disposed.
        /// </summary>
        private void ReleaseBuffers() {
            if (geometry == null) {
                return;
            }
            foreach (var segment in segments) {
                geometry.ReleaseSegment(segment);
            }
            segments.Clear();
            geometry.ReleaseSegment(cursorSlot);
            geometry.ReleaseSegment(pathSlot);
            pathSlot = default(BufferSlot);
            segmentCount = 0;
            pendingCount = 0;
        }
        public void Render() {
            bool lighting;
            // Waits in 100 ms slices and pumps events between tries, so the UI keeps responding
            // while UpdateBounds holds the mutex.
            while (!mutex.WaitOne(100)) {
                Initializer.DoEvents();
            }
            try {
                if (geometry == null) {
                    return;
                }
                lighting = session.LightingEnabled();
                // Lighting is switched off for the coloured lines and restored to its previous
                // value before the method returns.
                session.LightingEnabled(false);

                if (pathSlot.Slot > 1) {
                    try {
                        geometry.SetTopology(pathSlot, session.PointTopology);
                    } catch  {
                        // If drawing the path fails, the path buffer is rebuilt from the stored
                        // samples.
                        RebuildPath();
                    }
                }
                for (var i = 0; i < segments.Count - 1; i++) {
                    geometry.SetTopology(segments[i], session.LineStripTopology());
                }
                if (segmentCount > 0) {
                    geometry.SetTopology(segments[segments.Count - 1], session.LineStripTopology());
                }


                // Runs while this thread already owns the mutex. A Mutex is re-entrant for its
                // owner, so the WaitOne inside UpdateCursor succeeds.
                this.UpdateCursor(this.currentPoint);

                if (this.cursorSlot.Offset > 0) {
                    geometry.SetTopology(this.cursorSlot, session.LineListTopology());
                }

                geometry.SetTopology(this.axesSlot, session.LineListTopology());

                session.LightingEnabled(lighting);
            } finally {
                mutex.ReleaseMutex();
            }
        }

        public void UpdateBounds() {
            int activePin = 0;
            // A fresh list, so samples from the previous run are discarded before the allocator
            // refresh.
            samples = new List<object[]>();
            minX = minY = minZ = double.MaxValue;
            maxX = maxY = maxZ = double.MinValue;

            try {
                mutex.WaitOne();
                // Old buffers are released under the mutex so that Render never draws a slot that
                // has already been released.
                ReleaseBuffers();
                if (geometry == null) {
                    ResetState();
                }
                activePin = allocator.ActivePin;
                // The bounds below are taken from whatever extents QueueFaceSample has recorded by
                // the time this returns.
                allocator.RefreshValues();

                // Sizes are absolute extent differences; for example, minX = -5 and maxX = 5 give
                // a width of 10 starting at X = -5.
                bounds = new Rect3D(minX, minY, minZ, Math.Abs(maxX - minX), Math.Abs(maxY - minY), Math.Abs(maxZ - minZ));
                this.RebuildPath();
                // Writing back the saved value leaves ActivePin after UpdateBounds equal to its
                // value before.
                allocator.ActivePin = activePin;
            } finally {
                mutex.ReleaseMutex();
            }
        }

        private void RebuildPath() {
            ColoredVertex[] vertices;
            object[] sample;
            double[] position;
            bool isRapid;
            bool isSelected;
            Color color;
            // With no samples, no path buffer is created and the previous pathSlot stays as it
            // was.
            if (samples.Count <= 0) {
                return;
            }
            vertices = new ColoredVertex[samples.Count];
            for (int i = 0; i < vertices.Length; i++) {
                sample = samples[i];
                position = sample[0] as double[];
                isRapid = (bool)sample[1];
                isSelected = (bool)sample[2];
                // Colour precedence: isRapid wins over isSelected, and any other sample gets
                // highlightColor. QueueFaceSample uses the same rule.
                if (isRapid) {
                    color = baseColor;
                } else if (isSelected) {
                    color = lineColor;
                } else {
                    color = highlightColor;
                }
                vertices[i] = new ColoredVertex(new Point3D(position[0], position[1], position[2]), color);
            }
            // Vertices are built even without a geometry state; they are simply not uploaded.
            if (geometry == null) {
                return;
            }
            pathSlot = geometry.CreateVertexSegment(vertices.Length, geometry.Device().VertexFormat(), true);
            geometry.UploadData<ColoredVertex>(pathSlot, vertices);
        }

        /// <summary>
        /// Handler for the allocator's ForcesChanged delegate. position must hold at least three
        /// values, taken as X, Y and Z.
        /// </summary>
        public void QueueFaceSample(object sender, double[] position, bool isRapid, bool isSelected, int mode) {
            Color color;
            if (position[0] < minX) {
                minX = position[0];
            }
            if (position[0] > maxX) {
                maxX = position[0];
            }
            if (position[1] < minY) {
                minY = position[1];
            }
            if (position[1] > maxY) {
                maxY = position[1];
            }
            if (position[2] < minZ) {
                minZ = position[2];
            }
            if (position[2] > maxZ) {
                maxZ = position[2];
            }

            if (isRapid) {
                color = baseColor;
            } else if (isSelected) {
                color = lineColor;
            } else {
                color = highlightColor;
            }

            // selectionColor still holds the previous sample's colour here. When
            // Validator.CheckColor accepts the pair and a sample exists, a copy of the last
            // position is inserted with the new flags before the new point.
            if (Validator.CheckColor(color, selectionColor, 155, 132) && samples.Count > 0) {
                object[] last = samples[samples.Count - 1];
                samples.Add(new object[] {
                    PririTra.Script.Face3D.Copy((double[])last[0], 45, 6),
                    isRapid,
                    isSelected,
                    mode
                });
            }
            samples.Add(new object[] {
                position,
                isRapid,
                isSelected,
                mode
            });
            // Remembered for the comparison made by the next call.
            selectionColor = color;
        }


        private void CreateAxes() {
            // Three pairs of vertices for a line list: each pair runs from the origin 10 units
            // along X, Y or Z.
            axesSlot = geometry.CreateVertexSegment(6, session.VertexFormat(), false);
            ColoredVertex[] vertices;

            vertices = new ColoredVertex[6];
            vertices[0] = new ColoredVertex(new Point3D(0, 0, 0), PlotSeries.PickColor(733, 715));
            vertices[1] = new ColoredVertex(new Point3D(10, 0, 0), PlotSeries.PickColor(763, 749));
            vertices[2] = new ColoredVertex(new Point3D(0, 0, 0), ConvertHelper.CreateColor(578, 520));
            vertices[3] = new ColoredVertex(new Point3D(0, 10, 0), ConvertHelper.CreateColor(107, 33));
            vertices[4] = new ColoredVertex(new Point3D(0, 0, 0), ConvertHelper.CreateColor(334, 261));
            vertices[5] = new ColoredVertex(new Point3D(0, 0, 10), Colors.Blue);
            geometry.UploadData<ColoredVertex>(axesSlot, vertices);
        }

        private void UpdateCursor(Point3D point) {
            ColoredVertex[] vertices;
            double size;
            vertices = new ColoredVertex[4];
            // Default half-width of the cross. When the allocator's ForceField is a MillTool, half
            // its diameter is used instead; for example, a diameter of 6 gives arms reaching 3
            // units each side of the point.
            size = 10 * CurveMath.UnitLength;
            MillTool tool = bai_ForceFieldAsTool();
            if (tool != null) {
                size = tool.Diameter / 2;
            }

            // Two line-list segments: vertices 0 and 1 span X, and vertices 2 and 3 span Y. Both
            // stay at the point's Z.
            vertices[0] = new ColoredVertex(new Point3D(point.X - size, point.Y, point.Z), ValueChangedEventArgs.MapColor(942, 973));
            vertices[1] = new ColoredVertex(new Point3D(point.X + size, point.Y, point.Z), ValueChangedEventArgs.MapColor(890, 793));
            vertices[2] = new ColoredVertex(new Point3D(point.X, point.Y - size, point.Z), ValueChangedEventArgs.MapColor(554, 585));
            vertices[3] = new ColoredVertex(new Point3D(point.X, point.Y + size, point.Z), Colors.White);

            // If the mutex is not acquired within 100 ms, the cursor buffer is left as it was for
            // this frame.
            if (mutex.WaitOne(100)) {
                try {
                    geometry.ReleaseSegment(cursorSlot);
                    cursorSlot = geometry.CreateVertexSegment(vertices.Length, session.VertexFormat(), false);
                    geometry.UploadData<ColoredVertex>(cursorSlot, vertices);
                } finally {
                    mutex.ReleaseMutex();
                }
            }
        }

        private MillTool bai_ForceFieldAsTool() {
            // Casting through object allows an as-cast from the ForceField type; the result is
            // null when ForceField is not a MillTool.
            return (object)allocator.ForceField as MillTool;
        }

        private void RefreshZoom()
        {
        }
        public void ResetStartTime() {
            startTime = DateTime.Now;
        }
        #endregion

        #region events+properties

        private void OnPositionChanged(object sender, double[] values) {
            var point = new Point3D(values[0], values[1], values[2]);
            // currentPoint is replaced only when ScriptEditorControl.ArePointsEqual returns true
            // for the new and current points. values must hold at least three entries.
            if (ScriptEditorControl.ArePointsEqual(point, currentPoint, 252, 145)) {
                currentPoint = point;
            }
        }
        #endregion

        /// <summary>
        /// Each helper from here down reads or sets one member of its argument directly.
        /// </summary>
        internal static Type[] GetAssemblyTypes(System.Reflection.Assembly assembly, int key1, int key2)
        {
            return assembly.GetTypes();
        }

        internal static double GetOffsetZ(ref Matrix3D matrix, int key1, int key2)
        {
            return matrix.OffsetZ;
        }

        internal static double GetWidth(System.Windows.FrameworkElement element, int key1, int key2)
        {
            return element.Width;
        }

        internal static void SetTitle(AvalonDock.ManagedContent content, string title, int key1, int key2)
        {
            content.Title = title;
        }
    }

}
