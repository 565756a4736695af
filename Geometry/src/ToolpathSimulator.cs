/*
 * Simulates a machining program on a stock model and draws the tool path. Command callbacks for
 * rapid, feed and arc moves, drilling cycles, dwells, tool changes and coolant read axis letters
 * and values. They resample each move into short steps and pass every step to MoveTo. MoveTo lets
 * derived classes remove material through ApplyEdit, records coloured path vertices, adds up
 * machining time and paces playback to the feed. Simulate sizes the stock grid and rebuilds the
 * path buffers, Begin and End bracket a run with a 100 ms render timer, and Cut draws path, axes
 * and tool through the renderer. The vertex cache, buffer slices and renderer are shared, guarded
 * by machineMutex and by lock(this); BuildGeometry, ApplyEdit, PrepareSimulation, MarkAllDirty and
 * UploadPendingChanges are empty hooks for subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SlimDX;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class ToolpathSimulator : ScriptElement, IDisposable, FilterOptions
    {
        /// <summary>
        /// Only changed through SetRunning; the FilterOptions members IsReady and IsAnimating
        /// report it (IsReady as its inverse).
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// Renderer that owns the state blocks, blend and filter settings and the frame loop; set
        /// by Initialize and used by nearly every drawing step.
        /// </summary>
        protected SceneRenderer machine;

        /// <summary>
        /// Target of the last completed MoveTo; FormatValue reuses lastX and lastY when it lowers
        /// the tool to a new Z.
        /// </summary>
        protected double lastX;
        protected double lastY;
        protected double lastZ;

        /// <summary>
        /// Box of the stock or, when stock is disabled, of every path vertex; Simulate sets it from
        /// the stock size and AddVertex widens it during a run.
        /// </summary>
        protected double minX;
        protected double minY;
        protected double minZ;
        protected double maxX;
        protected double maxY;
        protected double maxZ;
        /// <summary>
        /// Stock height, maxZ - minZ, computed at the end of Simulate for use by derived geometry.
        /// </summary>
        protected double depthRange;

        /// <summary>
        /// Final depth of the most recent drilling cycle; it keeps its old value when a cycle call
        /// carries no Z.
        /// </summary>
        protected double targetDepth;

        /// <summary>
        /// Cell counts of the stock grid along X and Y, each floor(size / resolution) + 1, so both
        /// edges get a cell.
        /// </summary>
        protected int gridWidth;
        protected int gridHeight;

        /// <summary>
        /// Largest valid grid indices (gridWidth - 1, gridHeight - 1), stored as float.
        /// </summary>
        protected float gridMaxX;
        protected float gridMaxY;

        /// <summary>
        /// Step length used to resample moves; Simulate sets it to the requested cell size and
        /// FormatUnit may shrink it to the tool radius.
        /// </summary>
        protected double toolRadius;
        /// <summary>
        /// Grid cell size; SetSize stores the request, and Simulate may enlarge it to keep the cell
        /// count near the configured target.
        /// </summary>
        protected double resolution;

        /// <summary>
        /// Path colours for rapid and feed moves; currentColor is the one AddVertex stamps on new
        /// vertices.
        /// </summary>
        protected Color rapidColor;
        protected Color feedColor;
        protected Color currentColor;

        /// <summary>
        /// Corner of the stock: X and Y of its minimum and Z of its top face.
        /// </summary>
        protected System.Windows.Media.Media3D.Vector3D position;

        /// <summary>
        /// Path buffer slices of 2000 vertices each; only the last one still receives vertices.
        /// </summary>
        private List<BufferSlice> vertexBuffers;

        /// <summary>
        /// State block that owns every path slice; Simulate disposes and recreates it.
        /// </summary>
        private BufferManager pathBuffer;
        private BufferManager axisBuffer;
        /// <summary>
        /// Vertices written into the current slice; at 2000 a new slice is started.
        /// </summary>
        private int pendingCount;
        /// <summary>
        /// Position the next move starts from; the move commands set it to the exact target after
        /// their steps run.
        /// </summary>
        private Point3D currentPoint;
        /// <summary>
        /// Whether the last recorded vertex was drawn as rapid, so MoveTo can see when the colour
        /// has to change.
        /// </summary>
        private bool lastRapid;

        /// <summary>
        /// Vertices not yet uploaded; FlushVertices empties it into the newest slice.
        /// </summary>
        private ColoredVertex[] vertexCache;
        private int vertexCount;

        /// <summary>
        /// Created by Begin; while simulating it renders a frame every 100 ms.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer refreshTimer;

        private BufferSlice axisSlice;

        protected int toolIndex;
        protected ToolLibrary toolState;
        protected CamOperation activeCutter;
        protected MillTool millTool;

        /// <summary>
        /// Set by Dispose; nothing in this class reads it.
        /// </summary>
        protected bool isDisposed;
        private bool isSimulating;
        private bool showPath;
        private bool showTool;
        private bool showStock;

        protected bool showOrigin;

        /// <summary>
        /// Waits out the pacing delay MoveTo computes between steps.
        /// </summary>
        private PerformanceTimer delayTimer;

        /// <summary>
        /// Current programmed feed in units per minute, used for elapsed time; effectiveFeed is
        /// that value times feedPercent / 100 and drives pacing.
        /// </summary>
        private double feedRate;
        /// <summary>
        /// Feed set by FormatScale and applied to linear and arc cutting moves.
        /// </summary>
        private double cuttingFeed;
        /// <summary>
        /// Rapid feeds read from settings in the constructor, 5000 by default; the Z value is used
        /// only for pure Z rapids.
        /// </summary>
        private double rapidFeed;
        private double rapidFeedZ;

        private double effectiveFeed;
        private double feedPercent;

        /// <summary>
        /// When true, MoveTo does not wait, so the program runs as fast as it can.
        /// </summary>
        private bool skipDelay;

        /// <summary>
        /// Coolant flag switched on by GetHeader and GetFooter and off by GetTooltip.
        /// </summary>
        protected bool isCoolant;
        protected bool isRapid;
        protected bool isWaiting;

        /// <summary>
        /// Display scale that fits the largest stock side into 50 units; 1 for smaller stock.
        /// </summary>
        private double scale;
        /// <summary>
        /// Machining time accumulated by MoveTo from distance and programmed feed.
        /// </summary>
        private TimeSpan elapsedTime;
        /// <summary>
        /// Taken from CodeChecker in RefreshAuxState; switches between stock simulation and a
        /// path-only view with bounds grown from the path.
        /// </summary>
        private bool stockEnabled;
        private bool lastMoveRapid;
        /// <summary>
        /// Spindle block state: GetTitle opens the block, FormatValue performs the spindle's Z step
        /// and dwell, and GetCaption closes it.
        /// </summary>
        private bool inSpindleBlock;
        private bool spindleDelayed;

        /// <summary>
        /// Dwell in seconds after a spindle Z step; zero or below skips the dwell.
        /// </summary>
        private double spindleDelay;

        /// <summary>
        /// True while Simulate rebuilds buffers; Cut returns at once during that time.
        /// </summary>
        private bool isBuilding;

        /// <summary>
        /// TickCount of the last message pump; KeepResponsive pumps again once pumpInterval
        /// milliseconds have passed.
        /// </summary>
        protected int lastPumpTick;
        protected int pumpInterval;
        private bool highlight;

        /// <summary>
        /// Serialises rebuilding, slice rollover and drawing of the path buffers; the tick-count
        /// suffix makes the name differ between instances built at different ticks.
        /// </summary>
        protected System.Threading.Mutex machineMutex;

        /// <summary>
        /// Raised by Begin and End; the FilterOptions members AddInvalidated and AddRendered
        /// subscribe to them.
        /// </summary>
        private EventHandler cuttingStarted;
        private EventHandler cuttingStopped;

        #region Getter & Setter

        /// <summary>
        /// Only reports the flag; nothing here starts or stops anything.
        /// </summary>
        public bool IsRunning()
        {
            return isRunning;
        }

        public void SetRunning(bool value)
        {
            isRunning = value;
        }

        public SceneRenderer GetMachine()
        {
            return machine;
        }

        /// <summary>
        /// Always false for this element.
        /// </summary>
        public override bool CanRead()
        {
            return false;
        }

        public int GetToolIndex()
        {
            return toolIndex;
        }

        public void SetToolIndex(int value)
        {
            toolIndex = value;
        }

        public void SetToolState(ToolLibrary value)
        {
            toolState = value;
        }

        public CamOperation GetActiveCutter()
        {
            return activeCutter;
        }

        public void SetSize(double value)
        {
            resolution = value;
        }

        /// <summary>
        /// Number of stock grid cells, gridWidth * gridHeight; the product is formed in int, then
        /// widened to long. For a 501 x 501 grid it is 251001.
        /// </summary>
        public new long GetSize()
        {
            // Both factors are zero until Simulate has run.
            return gridWidth * gridHeight;
        }

        public bool IsSimulating()
        {
            return isSimulating;
        }

        public bool GetShowPath()
        {
            return showPath;
        }

        public void SetShowPath(bool value)
        {
            showPath = value;
        }

        public bool GetShowTool()
        {
            return showTool;
        }

        public void SetShowTool(bool value)
        {
            showTool = value;
        }

        public bool GetShowOrigin()
        {
            return showOrigin;
        }

        public void SetShowOrigin(bool value)
        {
            showOrigin = value;
        }

        public bool GetShowStock()
        {
            return showStock;
        }

        public void SetShowStock(bool value)
        {
            showStock = value;
        }

        public double FeedPercent()
        {
            return feedPercent;
        }

        /// <summary>
        /// Setting the override recomputes effectiveFeed at once, so the next step is paced by it.
        /// For example, 1000 at 50 gives 500.
        /// </summary>
        public void SetFeedPercent(double value)
        {
            feedPercent = value;
            UpdateEffectiveFeed();
        }

        public bool GetSkipDelay()
        {
            return skipDelay;
        }

        public void SetSkipDelay(bool value)
        {
            skipDelay = value;
        }

        public TimeSpan GetElapsedTime()
        {
            return elapsedTime;
        }

        public void SetElapsedTime(TimeSpan value)
        {
            elapsedTime = value;
        }

        public double GetFeedRate()
        {
            return feedRate;
        }

        public bool IsCoolant()
        {
            return isCoolant;
        }

        public bool IsRapid()
        {
            return isRapid;
        }

        public bool IsWaiting()
        {
            return isWaiting;
        }

        public Point3D LastPoint()
        {
            return currentPoint;
        }

        /// <summary>
        /// Sizes use Abs, so they stay positive even while the min and max fields still hold the
        /// reset values from Begin before any vertex was added.
        /// </summary>
        public Rect3D GetCutBounds()
        {
            return new Rect3D(
                this.minX, 
                this.minY, 
                this.minZ, 
                Math.Abs(this.maxX - this.minX), 
                Math.Abs(this.maxY - this.minY), 
                Math.Abs(this.maxZ - this.minZ));
        }

        /// <summary>
        /// Same box as GetCutBounds, with every coordinate and size multiplied by scale; its Z
        /// origin is maxZ.
        /// </summary>
        public Rect3D GetScaledBounds()
        {
            return new Rect3D(
                this.minX * this.scale, 
                this.minY * this.scale, 
                this.maxZ * this.scale, 
                Math.Abs(this.maxX - this.minX) * this.scale, 
                Math.Abs(this.maxY - this.minY) * this.scale, 
                Math.Abs(this.maxZ - this.minZ) * this.scale);
        }

        public override string GetDescription()
        {
            // The text comes from the document manager for a key given by StringDecoder.
            return DocumentManager.Instance.GetText(StringDecoder.DecryptString3(871140023));
        }

        public bool IsLastMoveRapid()
        {
            return lastMoveRapid;
        }

        public string GetModeText()
        {
            return StringDecoder.DecodeString4(978986909);
        }

        public bool GetHighlight()
        {
            return highlight;
        }

        public void SetHighlight(bool value)
        {
            highlight = value;
        }

        #endregion

        #region Events

        /// <summary>
        /// Lock-free subscribe: read the field, build the combined list and swap it in with
        /// CompareExchange, retrying when another thread changed the field in between, so no
        /// handler is lost.
        /// </summary>
        public void AddCuttingStarted(EventHandler handler)
        {
            EventHandler previous;
            EventHandler current = cuttingStarted;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref cuttingStarted, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Same retry loop as adding, with Delegate.Remove; removing a handler that is not
        /// subscribed leaves the list unchanged.
        /// </summary>
        public void RemoveCuttingStarted(EventHandler handler)
        {
            EventHandler previous;
            EventHandler current = cuttingStarted;
            do
            {
                previous = current;
                EventHandler removed = (EventHandler)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref cuttingStarted, removed, previous);
            }
            while (current != previous);
        }

        public void AddCuttingStopped(EventHandler handler)
        {
            EventHandler previous;
            EventHandler current = cuttingStopped;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref cuttingStopped, combined, previous);
            }
            while (current != previous);
        }

        public void RemoveCuttingStopped(EventHandler handler)
        {
            EventHandler previous;
            EventHandler current = cuttingStopped;
            do
            {
                previous = current;
                EventHandler removed = (EventHandler)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref cuttingStopped, removed, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Handlers run on the calling thread and receive this simulator as sender.
        /// </summary>
        protected void OnCuttingStarted(EventArgs e)
        {
            if (cuttingStarted != null)
            {
                cuttingStarted(this, e);
            }
        }

        protected void OnCuttingStopped(EventArgs e)
        {
            if (cuttingStopped != null)
            {
                cuttingStopped(this, e);
            }
        }

        #endregion
        
        #region Constructor

        /// <summary>
        /// Initialize runs first, so it sees the field defaults; the feed, timer and cache values
        /// below are set after it.
        /// </summary>
        public ToolpathSimulator(SceneRenderer renderer)
        {
            Initialize(renderer);

            showPath = true;
            showTool = true;
            showStock = true;
            feedPercent = 100;
            feedRate = 1000;
            // effectiveFeed starts at the rapid feed, so pacing works before any feed command.
            effectiveFeed = rapidFeed = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986661), 5000);
            rapidFeedZ = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.ResolveCachedString(1265196734), 5000);
            delayTimer = new PerformanceTimer();
            // Cache size matches the 2000-vertex slices, so one flush never exceeds a slice.
            this.vertexCache = new ColoredVertex[2000];
            vertexCount = 0;

            pumpInterval = 100;

            lastPumpTick = System.Environment.TickCount;

            // The mutex is created unowned; Simulate, AddVertex and Cut each take it around their
            // buffer work.
            machineMutex = new System.Threading.Mutex(false, StringDecoder.DecodeText(1401823057) + System.Environment.TickCount.ToString());

            scale = 1d;
        }

        /// <summary>
        /// Called from the constructor, so an override in a derived class runs before that class's
        /// constructor body. It creates the tool, the slice list and the axis geometry; pathBuffer
        /// stays null until Simulate.
        /// </summary>
        public virtual void Initialize(SceneRenderer renderer)
        {
            machine = renderer;
            vertexBuffers = new List<BufferSlice>();
            // Until RefreshColors runs, rapidColor holds its default value, so early vertices use
            // that colour.
            currentColor = rapidColor;
            lastRapid = true;
            pathBuffer = null;

            millTool = new MillTool();
            millTool.SetDiameter(6);
            CreateAxis();

            // Null on the first call from the constructor; on a later call the tool is rescaled
            // and attached to the new axis buffer.
            if (activeCutter != null)
            {
                activeCutter.ApplyOffset(scale, 1d);
                activeCutter.SetHolder(axisBuffer);
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Stops the render timer and waits in 250 ms sleeps until it reports disabled, then
        /// disposes both buffers and nulls them so a second call skips them.
        /// </summary>
        public virtual void Dispose()
        {
            this.isDisposed = true;

            if (null != this.refreshTimer)
            {
                this.refreshTimer.Stop();

                while (true == this.refreshTimer.IsEnabled)
                {
                    DispatcherPump.SleepFor(250);
                }
            }

            if (null != this.pathBuffer)
            {
                this.pathBuffer.Dispose();
                this.pathBuffer = null;
            }

            if (null != this.axisBuffer)
            {
                this.axisBuffer.Dispose();
                this.axisBuffer = null;
            }
        }
        
        #endregion

        #region virtual-überschreibbare Methoden

        /// <summary>
        /// Reads both colours from settings (red for rapid and green for feed by default) and
        /// resets the drawing colour to rapid; existing vertices keep their colours.
        /// </summary>
        public virtual void RefreshColors()
        {
            rapidColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.ResolveCachedString(1265196735), Colors.Red);
            feedColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecodeString3(1596659514), Colors.Green);
            currentColor = rapidColor;
        }

        /// <summary>
        /// Empty hook, called through FilterOptions.OnUpdate.
        /// </summary>
        public virtual void UploadVertices()
        {

        }

        /// <summary>
        /// Berechnet die Normale der Ebene durch drei Punkte.
        /// </summary>
        protected SlimDX.Vector3 ComputeNormal(SlimDX.Vector3 first, SlimDX.Vector3 origin, SlimDX.Vector3 second)
        {
            // The normal is cross(second - origin, first - origin), so swapping the outer points
            // flips it. Example: first (1,0,0), origin (0,0,0), second (0,1,0) gives (0,0,-1).
            SlimDX.Vector3 toFirst = SlimDX.Vector3.Subtract(first, origin);
            SlimDX.Vector3 toSecond = SlimDX.Vector3.Subtract(second, origin);

            SlimDX.Vector3 normal = SlimDX.Vector3.Cross(toSecond, toFirst);
            normal.Normalize();

            return normal;
        }

        /// <summary>
        /// Programm muss responsive bleiben
        /// </summary>
        protected void KeepResponsive()
        {
            // The int subtraction wraps, so the test still works when TickCount rolls over.
            if (System.Environment.TickCount - this.lastPumpTick > this.pumpInterval)
            {
                ControlHelpers.Initialize();
                lastPumpTick = System.Environment.TickCount;
            }
        }

        /// <summary>
        /// The box's corner becomes the stock corner; its sizes and the stored resolution go to
        /// Simulate.
        /// </summary>
        public override void SetBounds(Rect3D bounds)
        {
            this.position = new Vector3D(bounds.X, bounds.Y, bounds.Z);
            
            this.Simulate(bounds.SizeX, bounds.SizeY, bounds.SizeZ, this.resolution);
        }

        /// <summary>
        /// Same as SetBounds, then renders one frame at once.
        /// </summary>
        public override void DrawAt(Point3D origin, double sizeX, double sizeY, double sizeZ)
        {
            this.position = new Vector3D(origin.X, origin.Y, origin.Z);
            this.Simulate(sizeX, sizeY, sizeZ, this.resolution);
            
            this.machine.RenderFrame();
        }

        /// <summary>
        /// Holds lock(this) for the whole rebuild, so AddVertex rollover and the last-slice draw in
        /// Cut cannot interleave with it.
        /// </summary>
        public virtual void Simulate(double sizeX, double sizeY, double sizeZ, double cellSize)
        {
            lock (this)
            {
                this.isBuilding = true;
                double largest = Math.Max(sizeX, Math.Max(sizeY, sizeZ));
                // Example: a largest side of 200 gives scale 0.25, so the view shows it as 50.
                if (largest > 50)
                {
                    this.scale = 50 / largest;
                }
                else
                {
                    this.scale = 1;
                }

                position = new Vector3D(position.X, position.Y, position.Z);

                this.resolution = cellSize;
                this.toolRadius = cellSize;
                currentPoint = new Point3D();
                
                this.minX = position.X;
                this.maxX = sizeX + this.minX;
                this.minY = position.Y;
                this.maxY = sizeY + this.minY;
                // The stock hangs below position.Z: its top is position.Z and its bottom is sizeZ
                // lower.
                this.minZ = position.Z - sizeZ;
                this.maxZ = position.Z; 
                
                this.gridWidth = ((int)(sizeX / this.resolution)) + 1;
                this.gridHeight = ((int)(sizeY / this.resolution)) + 1;

                // Target cell count from settings, 250000 by default, also when the setting is
                // zero or below.
                double optimalSize = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecodeText(1401823058), 250000);
                if (optimalSize <= 0)
                {
                    optimalSize = 250000;
                }

                // step is the cell size that would give about optimalSize cells. Example: 100 x
                // 100 stock gives sqrt(10000 / 250000) = 0.2.
                double step = Math.Sqrt((sizeX * sizeY) / optimalSize);

                // If the requested cells are finer than that, the grid is coarsened. Example: cell
                // 0.1 on 100 x 100 would give 1001 x 1001 cells, above 501, so resolution becomes
                // 0.2 and the grid 501 x 501. toolRadius keeps the requested value.
                if ((this.gridWidth > (int)(sizeX / step) + 1) ||
                    (this.gridHeight > (int)(sizeY / step) + 1))
                {
                    this.resolution = step;

                    this.gridWidth = ((int)(sizeX / this.resolution)) + 1;
                    this.gridHeight = ((int)(sizeY / this.resolution)) + 1;
                }

                this.gridMaxX = this.gridWidth - 1;
                this.gridMaxY = this.gridHeight - 1;

                this.depthRange = this.maxZ - this.minZ;
     
                // The old path buffer is replaced under the mutex, so Cut never draws a disposed
                // buffer; the first slice is allocated here and the subclass builds its stock
                // geometry inside the same lock.
                this.machineMutex.WaitOne();
                try
                {
                    if (pathBuffer != null)
                    {
                        pathBuffer.Dispose();
                    }
                    pathBuffer = machine.CreateStateBlock();

                    vertexBuffers.Clear();
                    vertexBuffers.Add(pathBuffer.AllocateMesh(2000, machine.SourceBlend, true));

                    //VertexBuffer auch im speziellen Teil initialisieren
                    this.BuildGeometry(sizeX, sizeY, sizeZ, cellSize);
                }
                finally
                {
                    this.machineMutex.ReleaseMutex();
                }

                this.isBuilding = false;
                // Logs the final resolution and cell count after the rebuild.
                FileLogger.Write(new object[] {
                    string.Concat(new object[] {
                        StringDecoder.DecodeText(1401823059),
                        this.resolution,
                        StringDecoder.DecryptString2(920046610),
                        this.GetSize(),
                        StringDecoder.DecryptString(428063155)
                    })
                });
            }
        }

        protected virtual void BuildGeometry(double sizeX, double sizeY, double sizeZ, double cellSize)
        {

        }

        /// <summary>
        /// Resets the run: time, start point and active tool. When stock is disabled, the min
        /// fields get MaxValue and the max fields MinValue, so the first AddVertex sets the bounds.
        /// End needs this call first, since it uses the timer created here.
        /// </summary>
        public override void Begin()
        {
            this.OnCuttingStarted(System.EventArgs.Empty);

            this.isSimulating = true;
            this.currentPoint = new Point3D();
            this.activeCutter = this.millTool;
            this.elapsedTime = System.TimeSpan.FromMilliseconds(0);

            this.PrepareSimulation();

            if (!this.stockEnabled)
            {
                this.minZ = this.minY = this.minX = Double.MaxValue;
                this.maxZ = this.maxY = this.maxX = Double.MinValue;
            }

            // Each Begin creates a new timer; OnRefreshTick renders while isSimulating is true.
            this.refreshTimer = new System.Windows.Threading.DispatcherTimer();
            this.refreshTimer.Tick += new System.EventHandler(this.OnRefreshTick);
            refreshTimer.Interval = System.TimeSpan.FromMilliseconds(100);
            this.refreshTimer.Start();
        }

        /// <summary>
        /// Stops and unhooks the timer and pumps dispatcher events until it is disabled. It then
        /// marks all geometry dirty, raises cuttingStopped and renders a final frame.
        /// </summary>
        public override void End()
        {
            this.isSimulating = false;

            this.refreshTimer.Stop();
            this.refreshTimer.Tick -= new System.EventHandler(this.OnRefreshTick);

            while (true == this.refreshTimer.IsEnabled)
            {
                DispatcherPump.DoEvents();
            }

            this.MarkAllDirty();
            this.OnCuttingStopped(System.EventArgs.Empty);
            this.machine.RenderFrame();
        }

        /// <summary>
        /// Only clears the flag; MoveTo then stops recording, and the timer stops itself on its
        /// next tick.
        /// </summary>
        public override void Stop()
        {
            this.isSimulating = false;
        }

        /// <summary>
        /// Flush and Start only switch the isWaiting flag.
        /// </summary>
        public override void Flush()
        {
            this.isWaiting = true;
        }

        public override void Start()
        {
            this.isWaiting = false;
        }


        /// <summary>
        /// Skips the recompute when the value is unchanged; the result matches UpdateEffectiveFeed.
        /// </summary>
        private void SetFeed(double value)
        {
            if (this.feedRate != value)
            {
                this.feedRate = value;
                this.effectiveFeed = this.feedRate * (this.feedPercent / 100);
            }
        }

        private void UpdateEffectiveFeed()
        {
            this.effectiveFeed = this.feedRate * (this.feedPercent / 100);
        }

        /// <summary>
        /// One resampled step. If no run is active, only the message pump runs. Otherwise the stock
        /// is edited first, then the path vertex is recorded, the time is added and the call waits
        /// so the step takes about as long as on the machine.
        /// </summary>
        public void MoveTo(Point3D target, bool rapid)
        {
            if (this.isSimulating)
            {
                double distance = Point3DExtensions.Distance3D(this.currentPoint, target);

                int startTick = Environment.TickCount;

                this.ApplyEdit(target, rapid);

                // On a rapid or feed switch, currentPoint is emitted again in the new colour, so
                // the next coloured stretch starts where the last one ended.
                if (this.lastRapid != rapid)
                {
                    if (true == rapid)
                    {
                        currentColor = rapidColor;
                    }
                    else
                    {
                        currentColor = feedColor;
                    }

                    this.AddVertex(this.currentPoint);
                    this.lastRapid = rapid;
                }

                this.AddVertex(target);
                this.currentPoint = target;

                // Time uses the programmed feed, not the override. Example: 10 units at 600 per
                // minute is 10 per second, so 1000 * 10 / 10 = 1000 ms.
                if (this.feedRate > 0)
                {
                    //Die Zeit ergibt sich aus Strecke und Vorschub
                    this.elapsedTime += TimeSpan.FromMilliseconds(1000 * distance / (feedRate / 60));
                }

                if (!this.skipDelay && this.effectiveFeed > 0)
                {
                    // 6e7 * distance / feed is the step time in microseconds (minutes times 60e6),
                    // minus the milliseconds already spent, times 1000. Example: 1 unit at 1000
                    // per minute gives 60000, less any time the edit took.
                    int delay = (int)(((6e+7 * distance) / this.effectiveFeed) - ((Environment.TickCount - startTick) * 1000));
                    if (delay > 0)
                    {
                        delayTimer.WaitUntilElapsed(delay);
                    }
                }

                this.lastX = target.X;
                this.lastY = target.Y;
                this.lastZ = target.Z;
            }

            this.KeepResponsive();
        }

        /// <summary>
        /// Empty hook where subclasses remove material at the target; MoveTo calls it before the
        /// vertex is recorded.
        /// </summary>
        protected virtual void ApplyEdit(Point3D target, bool rapid)
        {

        }

        protected virtual void PrepareSimulation()
        {

        }

        protected virtual void MarkAllDirty()
        {
            
        }

        /// <summary>
        /// Draw pass. It does nothing during a rebuild and otherwise polls the mutex every 100 ms,
        /// pumping dispatcher events so the UI stays alive while a rollover or rebuild holds it.
        /// </summary>
        public void Cut()
        {
            if (true == this.isBuilding)
            {
                return;
            }

            while (!this.machineMutex.WaitOne(100))
            {
                DispatcherPump.DoEvents();
            }

            this.machine.UpdateCameraAndScene();

            this.machine.OnCameraChanged();
            this.machine.SetScale(this.scale, this.scale, this.scale);

            this.machine.OnViewUpdated();

            try
            {
                // Pending stock changes are uploaded only when stock is simulated and shown.
                if (this.stockEnabled && this.showStock)
                {
                    this.UploadPendingChanges();
                }

                bool zState = this.machine.ZEnable;

                try
                {
                    // ZEnable is switched off for the line drawing and restored in finally, even
                    // when drawing throws.
                    this.machine.ZEnable = false;

                    // Uploads the cached vertices first, so the newest steps appear in this frame.
                    this.FlushVertices();

                    if (!this.stockEnabled || this.showPath)
                    {
                        // All full slices are drawn. The open last slice is drawn only once it
                        // holds more than two vertices, under lock(this) so Simulate cannot swap
                        // slices meanwhile.
                        for (int index = 0; index < this.vertexBuffers.Count - 1; ++index)
                        {
                            this.pathBuffer.SetIndexData(this.vertexBuffers[index], this.machine.MipFilter);
                        }

                        if (this.pendingCount > 2)
                        {
                            lock (this)
                            {
                                this.pathBuffer.SetIndexData(this.vertexBuffers[this.vertexBuffers.Count - 1], this.machine.MipFilter);
                            }
                        }
                    }

                    this.axisBuffer.SetIndexData(this.axisSlice, this.machine.MagFilter);
                }
                catch (Exception ex)
                {
                    // Exceptions whose message contains one given text are not logged; all others
                    // are written to the log and the frame continues.
                    if (!ex.Message.Contains(StringDecoder.DecodeString(1390533405)))
                    {
                        FileLogger.Write(new object[] { 
                                ex.Message 
                        });
                    }
                }
                finally
                {
                    this.machine.ZEnable = zState;
                }

                if (this.showTool)
                {
                    if (this.activeCutter != null)
                    {
                        try
                        {
                            // The tool model is moved to the current point; failures are filtered
                            // and logged the same way.
                            this.activeCutter.SetPosition(this.currentPoint);
                        }
                        catch (Exception ex)
                        {
                            if (!ex.Message.Contains(StringDecoder.DecodeText(1401823060)))
                            {
                                FileLogger.Write(new object[] { 
                                    ex.Message 
                                });
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs on every path out, and the mutex is released last.
                this.machine.UpdateProjectionAndView();
                this.machineMutex.ReleaseMutex();
            }
        }

        protected virtual void UploadPendingChanges()
        {

        }

        /// <summary>
        /// Caches the vertex while there is room and counts it toward the current slice. When the
        /// count reaches 2000 it flushes, opens a new 2000-vertex slice and adds the same point
        /// again, so the new slice starts at the last point of the old one and the line stays
        /// continuous.
        /// </summary>
        private void AddVertex(Point3D point)
        {
            if (this.vertexCount < 2000)
            {
                this.vertexCache[this.vertexCount++] = new ColoredVertex(point, currentColor);
            }

            this.pendingCount++;
            if (this.pendingCount == 2000)
            {
                this.pendingCount = 0;
                // The rollover takes the mutex, so Cut never draws a slice list that is being
                // extended.
                this.machineMutex.WaitOne();
                try
                {                   
                    this.FlushVertices();
                    this.vertexBuffers.Add(this.pathBuffer.AllocateMesh(2000, machine.SourceBlend, true));
                }
                finally
                {
                    this.machineMutex.ReleaseMutex();
                }

                this.AddVertex(point);
            }

            // Without stock, the bounds follow every vertex; with stock, they stay at the stock
            // box from Simulate.
            if (!this.stockEnabled)
            {
                if (point.X < this.minX)
                {
                    this.minX = point.X;
                }
                if (point.Y < this.minY)
                {
                    this.minY = point.Y;
                }
                if (point.Z < this.minZ)
                {
                    this.minZ = point.Z;
                }

                if (point.X > this.maxX)
                {
                    this.maxX = point.X;
                }
                if (point.Y > this.maxY)
                {
                    this.maxY = point.Y;
                }
                if (point.Z > this.maxZ)
                {
                    this.maxZ = point.Z;
                }
            }
        }

        /// <summary>
        /// Hands the cached vertices to the newest slice and empties the cache; with an empty cache
        /// nothing is uploaded.
        /// </summary>
        private void FlushVertices()
        {
            if (this.vertexCount > 0)
            {
                this.pathBuffer.UploadRange(this.vertexBuffers[this.vertexBuffers.Count - 1], vertexCache, 0, vertexCount);
                this.vertexCount = 0;
            }
        }

        #region Achsen

        /// <summary>
        /// Six vertices make three 10-unit lines from the origin: red along X, green along Y and
        /// blue along Z, in a fixed slice the path never writes to.
        /// </summary>
        private void CreateAxis()
        {
            this.axisBuffer = this.machine.CreateStateBlock();
            this.axisSlice = axisBuffer.AllocateMesh(6, machine.SourceBlend, false);

            this.axisBuffer.UploadData(this.axisSlice, new ColoredVertex[]{
                new ColoredVertex(new Point3D(0, 0, 0), Colors.Red),
                new ColoredVertex(new Point3D(10, 0, 0), Colors.Red),
                new ColoredVertex(new Point3D(0, 0, 0), Colors.Green),
                new ColoredVertex(new Point3D(0, 10, 0), Colors.Green),
                new ColoredVertex(new Point3D(0, 0, 0), Colors.Blue),
                new ColoredVertex(new Point3D(0, 0, 10), Colors.Blue)
            });
        }

        /// <summary>
        /// Stops the timer itself once simulation has ended, so Stop needs no timer access.
        /// </summary>
        private void OnRefreshTick(Object sender, EventArgs e)
        {
            if (this.isSimulating == true)
            {
                this.machine.RenderFrame();
            }
            else
            {
                this.refreshTimer.Stop();
            }
        }
        #endregion


        #endregion

        #region Kommando-Interface

        public override string GetSymbol()
        {
            return StringDecoder.DecodeText(1401822842);
        }

        /// <summary>
        /// Ending the running simulation is a side effect of asking for this text, so it needs an
        /// earlier Begin.
        /// </summary>
        public override string GetPrefix()
        {
            End();
            return StringDecoder.DecodeString3(1596659218);
        }

        public override string FormatText(string text)
        {
            return StringDecoder.DecodeString(1390533207);
        }

        public override string GetSuffix()
        {
            return StringDecoder.DecodeString4(978986909);
        }

        /// <summary>
        /// Rapid move. Axes left out keep their current value, for example axes {X, Z} with values
        /// {10, 5} from (0, 0, 2) give the target (10, 0, 5); letters other than X, Y and Z are
        /// ignored.
        /// </summary>
        public override string BuildFromChars(char[] axes, double[] values)
        {
            //*************************************************************************
            // Bewegung im Eilgang
            //*************************************************************************            
            lastMoveRapid = true;
            double[] start = new double[] { this.currentPoint.X, this.currentPoint.Y, this.currentPoint.Z };
            double[] target = new double[] { start[0], start[1], start[2] };

            for (int i = 0; i < axes.Length; ++i)
            {
                if (axes[i] == 'X')
                {
                    target[0] = values[i];
                }
                else if (axes[i] == 'Y')
                {
                    target[1] = values[i];
                }
                else if (axes[i] == 'Z')
                {
                    target[2] = values[i];
                }
            }

            // Only a move that names Z alone uses the Z rapid feed; any move with X or Y uses the
            // XY rapid feed.
            if (axes.Length == 1 && axes[0] == 'Z')
            {
                this.SetFeed(this.rapidFeedZ);
            }
            else
            {
                this.SetFeed(this.rapidFeed);
            }

            // Rapids are split into steps of toolRadius, so the stock is edited along the whole
            // move, not just at its end.
            List<double[]> points = CurveGeometry.ResampleCurve(start, target, this.toolRadius);

            foreach (double[] point in points)
            {
                this.MoveTo(new Point3D(point[0], point[1], point[2]), true);
            }

            // The exact target is stored, whatever point the resampling ended on.
            this.currentPoint = new Point3D(target[0], target[1], target[2]);

            return StringDecoder.DecodeString3(1596659218);
        }

        /// <summary>
        /// Linear cutting move at cuttingFeed, with the same axis handling as the rapid move, but
        /// steps are half the tool radius for finer material removal.
        /// </summary>
        public override string BuildLabelChars(char[] axes, double[] values)
        {
            //*************************************************************************
            // Bewegung im Arbeitsvorschub
            //*************************************************************************
            lastMoveRapid = false;

            this.SetFeed(this.cuttingFeed);

            double[] start = new double[] { this.currentPoint.X, this.currentPoint.Y, this.currentPoint.Z };

            double[] target = new double[] { start[0], start[1], start[2] };

            for (int i = 0; i < axes.Length; ++i)
            {
                if (axes[i] == 'X')
                {
                    target[0] = values[i];
                }
                else if (axes[i] == 'Y')
                {
                    target[1] = values[i];
                }
                else if (axes[i] == 'Z')
                {
                    target[2] = values[i];
                }
            }

            List<double[]> points = CurveGeometry.ResampleCurve(start, target, this.toolRadius / 2);

            foreach (double[] point in points)
            {
                this.MoveTo(new Point3D(point[0], point[1], point[2]), false);
            }

            this.currentPoint = new Point3D(target[0], target[1], target[2]);

            return StringDecoder.ResolveCachedString(1265196957);
        }

        public override string BuildTitleChars(char[] axes, double[] values)
        {
            //*************************************************************************
            // Bewegung im Kreisbogen
            //*************************************************************************
            lastMoveRapid = false;
            this.SetFeed(this.cuttingFeed);

            double[] start = new double[] { this.currentPoint.X, this.currentPoint.Y, this.currentPoint.Z };

            double[] target = new double[] { start[0], start[1], start[2] };

            double offsetI = 0;
            double offsetJ = 0;

            for (int i = 0; i < axes.Length; ++i)
            {
                if (axes[i] == 'X')
                {
                    target[0] = values[i];
                }
                else if (axes[i] == 'Y')
                {
                    target[1] = values[i];
                }
                else if (axes[i] == 'Z')
                {
                    target[2] = values[i];
                }
                else if (axes[i] == 'I')
                {
                    offsetI = values[i];
                }
                else if (axes[i] == 'J')
                {
                    offsetJ = values[i];
                }
            }

            List<double[]> points = CurveGeometry.InterpolateArc(start[0], start[1], start[2],
                                    start[0] + offsetI, start[1] + offsetJ,
                                    target[0], target[1], target[2], true, this.toolRadius / 5);

            foreach (double[] point in points)
            {
                this.MoveTo(new Point3D(point[0], point[1], point[2]), false);
            }

            this.currentPoint = new Point3D(target[0], target[1], target[2]);

            return StringDecoder.DecodeString3(1596659218);
        }

        /// <summary>
        /// Same as the other arc but with the direction flag false, so the arc runs the other way
        /// around the same centre.
        /// </summary>
        public override string BuildCaptionChars(char[] axes, double[] values)
        {
            //*************************************************************************
            // Bewegung im Kreisbogen (Gegenrichtung)
            //*************************************************************************
            lastMoveRapid = false;
            this.SetFeed(this.cuttingFeed);

            double[] start = new double[] { this.currentPoint.X, this.currentPoint.Y, this.currentPoint.Z };

            double[] target = new double[] { start[0], start[1], start[2] };

            double offsetI = 0;
            double offsetJ = 0;

            for (int i = 0; i < axes.Length; ++i)
            {
                if (axes[i] == 'X')
                {
                    target[0] = values[i];
                }
                else if (axes[i] == 'Y')
                {
                    target[1] = values[i];
                }
                else if (axes[i] == 'Z')
                {
                    target[2] = values[i];
                }
                else if (axes[i] == 'I')
                {
                    offsetI = values[i];
                }
                else if (axes[i] == 'J')
                {
                    offsetJ = values[i];
                }
            }

            List<double[]> points = CurveGeometry.InterpolateArc(start[0], start[1], start[2],
                                    start[0] + offsetI, start[1] + offsetJ,
                                    target[0], target[1], target[2], false, this.toolRadius / 5);

            foreach (double[] point in points)
            {
                this.MoveTo(new Point3D(point[0], point[1], point[2]), false);
            }

            this.currentPoint = new Point3D(target[0], target[1], target[2]);

            return StringDecoder.DecryptString(428062858);
        }

        public override string FormatNumber(double seconds)
        {
            // isWaiting stays true during the dwell, so FilterOptions.IsLocked reports the pause.
            isWaiting = true;
            HighResolutionTimer waitTimer = new HighResolutionTimer();
            // The dwell is stretched by the feed override: seconds / (percent / 100) * 1e6 µs. For
            // example, 2 s at 50 % spins for 4000000 µs. A feedPercent of zero skips the wait.
            if (this.feedPercent > 0)
            {
                waitTimer.SpinWait(seconds / (this.feedPercent / 100) * 1000000);
            }

            isWaiting = false;

            return StringDecoder.DecodeString(1390533207);
        }

        /// <summary>
        /// Tool change. A null tool means the first library entry, and the tool must be a MillTool,
        /// since it is cast. The radius is half of GetSafeHeight, halved again for the Triangle
        /// type, and limited by the grid resolution. Example: 8 gives 4, Triangle gives 2, and with
        /// resolution 0.5 it gives 0.5.
        /// </summary>
        public override string FormatUnit(CamOperation tool)
        {
            if (tool == null)
            {
                tool = this.toolState[0];
            }
            double radius = ((MillTool)tool).GetSafeHeight() / 2;

            if (((MillTool)tool).GetNotes() == TORVITRO.Cam.MillType.Triangle)
            {
                radius /= 2;
            }

            if (radius > 0)
            {
                this.toolRadius = Math.Min(radius, this.resolution);
            }

            tool.ApplyOffset(10, this.scale);
            tool.SetHolder(this.axisBuffer);

            // Only a different tool triggers a rapid Z move to the height base.GetSize() returns;
            // it runs before activeCutter changes.
            if (this.activeCutter != tool)
            {
                this.BuildFromChars(new char[] { 'Z' }, new double[] { base.GetSize() });
            }

            this.activeCutter = tool;
            return StringDecoder.DecodeText(1401822842);
        }

        /// <summary>
        /// Stores the cutting feed; it takes effect when the next linear or arc move calls SetFeed.
        /// </summary>
        public override string FormatScale(double value)
        {
            this.cuttingFeed = value;
            return StringDecoder.DecodeString3(1596659218);
        }

        /// <summary>
        /// Header and footer both switch coolant on and the tooltip switches it off; the other text
        /// getters below return text only.
        /// </summary>
        public override string GetHeader()
        {
            isCoolant = true;

            return StringDecoder.DecryptString(428062858);
        }

        public override string GetFooter()
        {
            isCoolant = true;

            return StringDecoder.DecryptString4(1188681552);
        }

        public override string GetTooltip()
        {
            isCoolant = false;

            return StringDecoder.DecodeText(1401822842);
        }

        public override string FormatDistance(double value)
        {
            return StringDecoder.DecryptString2(920046895);
        }

        public override string GetHint()
        {
            return StringDecoder.DecodeString2(417595552);
        }

        public override string GetNote()
        {
            return StringDecoder.DecryptString3(871140242);
        }

        public override string GetError()
        {
            return StringDecoder.DecodeString3(1596659218);
        }

        public override string GetWarning()
        {
            return StringDecoder.DecryptString(428062858);
        }

        public override string GetStatus()
        {
            return StringDecoder.DecryptString4(1188681552);
        }

        public override string GetMode()
        {
            return StringDecoder.DecodeText(1401822842);
        }

        public override string GetKind()
        {
            return StringDecoder.ResolveCachedString(1265196957);
        }

        public override string GetCategory()
        {
            return StringDecoder.DecodeString(1390533207);
        }

        public override string GetGroup()
        {
            return StringDecoder.DecodeString4(978986909);
        }

        public override string GetRegion()
        {
            return StringDecoder.DecryptString2(920046895);
        }

        public override string GetSection()
        {
            return StringDecoder.DecodeString2(417595552);
        }

        public override string GetOrigin()
        {
            return StringDecoder.DecryptString3(871140242);
        }

        public override string GetSource()
        {
            return StringDecoder.DecodeString3(1596659218);
        }

        /// <summary>
        /// Drill cycle: rapid over the hole in XY, rapid to retract height, feed to the hole depth,
        /// dwell if asked, and rapid back to retract.
        /// </summary>
        public override string BuildTag(char[] axes, double[] values, double retract, double dwell)
        {
            //Bohren
            List<char> planeAxes = new List<char>();
            List<double> planeValues = new List<double>();
            for (int i = 0; i < axes.Length; ++i)
            {
                if (axes[i] == 'X' || axes[i] == 'Y')
                {
                    planeAxes.Add(axes[i]);
                    planeValues.Add(values[i]);
                }
                else if (axes[i] == 'Z')
                {
                    this.targetDepth = values[i];
                }
            }
            this.BuildFromChars(planeAxes.ToArray(), planeValues.ToArray());
            this.BuildFromChars(new char[] { 'Z' }, new double[] { retract });
            this.BuildLabelChars(new char[] { 'Z' }, new double[] { this.targetDepth });

            if (dwell > 0)
            {
                this.FormatNumber(dwell);
            }

            this.BuildFromChars(new char[] { 'Z' }, new double[] { retract });

            return StringDecoder.DecryptString4(1188681552);
        }

        /// <summary>
        /// Peck drilling. Example: retract 2, depth -5, peck 3 feeds to 2, -1 and -4, rapids back
        /// to retract after each, and feeds to -5 at the end. Each peck first rapids down to the
        /// previous depth. If retract is below the depth, nothing is drilled.
        /// </summary>
        public override string BuildKey(char[] axes, double[] values, double retract, double peck)
        {
            //Tieflochbohren

            List<char> planeAxes = new List<char>();
            
            List<double> planeValues = new List<double>();
            for (int i = 0; i < axes.Length; ++i)
            {
                if (axes[i] == 'X' || axes[i] == 'Y')
                {
                    planeAxes.Add(axes[i]);
                    planeValues.Add(values[i]);
                }
                else if (axes[i] == 'Z')
                {
                    this.targetDepth = values[i];
                }
            }
            this.BuildFromChars(planeAxes.ToArray(), planeValues.ToArray());

            double depth = retract;

            // A zero or negative peck becomes the full depth, so the hole is drilled in one pass.
            if (peck <= 0)
            {
                peck = Math.Abs(this.targetDepth);
            }

            double previousDepth = retract;
            bool lastPeck = false;
            depth = retract;

            while (depth >= this.targetDepth && !lastPeck)
            {
                this.BuildFromChars(new char[] { 'Z' }, new double[] { previousDepth });
                this.BuildLabelChars(new char[] { 'Z' }, new double[] { depth });
                this.BuildFromChars(new char[] { 'Z' }, new double[] { retract });

                // This is true when the next step would pass the target or the peck is zero. In
                // that case the loop ends, and the final block feeds to the exact target depth.
                lastPeck = (depth - peck) < this.targetDepth || peck <= 0;
                previousDepth = depth;
                depth = (depth - peck);
            }

            if (lastPeck)
            {
                this.BuildFromChars(new char[] { 'Z' }, new double[] { previousDepth });
                this.BuildLabelChars(new char[] { 'Z' }, new double[] { this.targetDepth });
                this.BuildFromChars(new char[] { 'Z' }, new double[] { retract });
            }

            return StringDecoder.DecryptString3(871140242);
        }

        /// <summary>
        /// Like the plain drill cycle, but the way back to retract height runs at feed.
        /// </summary>
        public override string BuildName(char[] axes, double[] values, double retract)
        {
            List<char> planeAxes = new List<char>();
            List<double> planeValues = new List<double>();
            for (int i = 0; i < axes.Length; ++i)
            {
                if (axes[i] == 'X' || axes[i] == 'Y')
                {
                    planeAxes.Add(axes[i]);
                    planeValues.Add(values[i]);
                }
                else if (axes[i] == 'Z')
                {
                    this.targetDepth = values[i];
                }
            }
            this.BuildFromChars(planeAxes.ToArray(), planeValues.ToArray());

            this.BuildFromChars(new char[] { 'Z' }, new double[] { retract });
            this.BuildLabelChars(new char[] { 'Z' }, new double[] { targetDepth });
            this.BuildLabelChars(new char[] { 'Z' }, new double[] { retract });

            return StringDecoder.DecryptString4(1188681552);
        }

        /// <summary>
        /// Feed down, dwell if asked, then feed back up to retract height.
        /// </summary>
        public override string BuildCode(char[] axes, double[] values, double retract, double dwell)
        {
            List<char> planeAxes = new List<char>();

            List<double> planeValues = new List<double>(); 
            for (int i = 0; i < axes.Length; ++i)
            {
                if (axes[i] == 'X' || axes[i] == 'Y')
                {
                    planeAxes.Add(axes[i]);
                    planeValues.Add(values[i]);
                }
                else if (axes[i] == 'Z')
                {
                    this.targetDepth = values[i];
                }
            }
            this.BuildFromChars(planeAxes.ToArray(), planeValues.ToArray());
            this.BuildFromChars(new char[] { 'Z' }, new double[] { retract });
            this.BuildLabelChars(new char[] { 'Z' }, new double[] { targetDepth });

            if (dwell > 0)
            {
                this.FormatNumber(dwell);
            }

            this.BuildLabelChars(new char[] { 'Z' }, new double[] { retract });

            return StringDecoder.DecodeString(1390533207);
        }

        /// <summary>
        /// Version and revision mark rapid mode, and author clears it; only the isRapid flag
        /// changes.
        /// </summary>
        public override string GetVersion()
        {
            isRapid = true;
            return StringDecoder.DecryptString4(1188681552);
        }

        public override string GetRevision()
        {
            isRapid = true;
            return StringDecoder.DecodeText(1401822842);
        }

        public override string GetAuthor()
        {
            isRapid = false;
            return StringDecoder.ResolveCachedString(1265196957);
        }

        public override string GetLocale()
        {
            return StringDecoder.DecodeString2(417595552);
        }

        public override string GetCulture()
        {
            return StringDecoder.DecryptString3(871140242);
        }

        /// <summary>
        /// Opens a spindle block, so the next FormatValue performs a Z step.
        /// </summary>
        public override string GetTitle()
        {
            inSpindleBlock = true;
            return base.GetTitle();
        }

        /// <summary>
        /// Closing the block also clears the pending spindle state and switches coolant off through
        /// GetTooltip.
        /// </summary>
        public override string GetCaption()
        {
            inSpindleBlock = false;
            spindleDelayed = false;
            this.GetTooltip();

            return base.GetCaption();
        }

        /// <summary>
        /// The coolant from an earlier spindle step is switched off first. Inside a spindle block,
        /// the stock is edited at the last XY point and the given Z, coolant goes on, and
        /// spindleDelay is dwelt when positive. The base text is returned in every case.
        /// </summary>
        public override string FormatValue(double value)
        {
            if (spindleDelayed)
            {
                this.GetTooltip();
            }

            if (inSpindleBlock == true)
            {
                this.ApplyEdit(new Point3D(this.lastX, this.lastY, value), true);
                this.GetHeader();
                if (this.spindleDelay > 0)
                {
                    this.FormatNumber(this.spindleDelay);
                }
                spindleDelayed = true;
            }

            return base.FormatValue(value);
        }

        #endregion

        
        /// <summary>
        /// Call this before Begin: the value decides bounds tracking and what Cut draws.
        /// </summary>
        public void RefreshAuxState()
        {
            this.stockEnabled = CodeChecker.Instance.ValidateRuleNine();
        }

        /// <summary>
        /// These three look up the dictionary entry under key.
        /// </summary>
        internal static object FindResource(System.Windows.ResourceDictionary resources, object key, int key1, int key2)
        {
            return resources[key];
        }

        internal static object GetResourceItem(System.Windows.ResourceDictionary resources, object key, int key1, int key2)
        {
            return resources[key];
        }

        internal static object LookupResource(System.Windows.ResourceDictionary resources, object key, int key1, int key2)
        {
            return resources[key];
        }

        // The slots the 3-D view and the tool page drive a simulation through, filled by the
        // simulator's own members: the page's switches show the path, the tool, the origin and the
        // stock, its speed slider sets the feed percentage and, at its end, skips the delays.

        SceneRenderer FilterOptions.Scene() { return this.GetMachine(); }

        /// <summary>
        /// The bounds slot reports the unscaled cut box, and Origin reports the current tool point.
        /// </summary>
        Rect3D FilterOptions.Bounds() { return this.GetCutBounds(); }

        Point3D FilterOptions.Origin() { return this.LastPoint(); }

        CamOperation FilterOptions.Axis() { return this.GetActiveCutter(); }

        TimeSpan FilterOptions.Elapsed() { return this.GetElapsedTime(); }

        /// <summary>
        /// Reports the programmed feed, not the overridden one.
        /// </summary>
        double FilterOptions.DataScale() { return this.GetFeedRate(); }

        bool FilterOptions.HasData() { return this.IsSimulating(); }

        bool FilterOptions.HasLabel() { return this.GetHighlight(); }

        /// <summary>
        /// Ready is the inverse of running.
        /// </summary>
        bool FilterOptions.IsReady() { return !this.IsRunning(); }

        bool FilterOptions.IsLocked() { return this.IsWaiting(); }

        bool FilterOptions.IsVisible() { return this.GetShowTool(); }

        bool FilterOptions.IsAnimating() { return this.IsRunning(); }

        void FilterOptions.IsActive(bool value) { this.SetShowPath(value); }

        void FilterOptions.IsPaused(bool value) { this.SetShowTool(value); }

        void FilterOptions.IsEnabled(bool value) { this.SetSkipDelay(value); }

        void FilterOptions.IsInteractive(bool value) { this.SetShowOrigin(value); }

        void FilterOptions.ShowGrid(bool value) { this.SetShowStock(value); }

        void FilterOptions.Priority(int value) { this.SetToolIndex(value); }

        void FilterOptions.ScaleFactor(double value) { this.SetFeedPercent(value); }

        /// <summary>
        /// Only a true value marks geometry dirty; false does nothing.
        /// </summary>
        void FilterOptions.SetNeedsRebuild(bool value)
        {
            if (value)
            {
                this.MarkAllDirty();
            }
        }

        /// <summary>
        /// The invalidated and rendered slots subscribe to the start and stop events of a run.
        /// </summary>
        void FilterOptions.AddInvalidated(EventHandler value) { this.AddCuttingStarted(value); }

        void FilterOptions.AddRendered(EventHandler value) { this.AddCuttingStopped(value); }

        void FilterOptions.LoadColors() { this.RefreshColors(); }

        /// <summary>
        /// These forward to the empty hooks, so what they do depends on the subclass.
        /// </summary>
        void FilterOptions.OnUpdate() { this.UploadVertices(); }

        void FilterOptions.CommitBuffers() { this.UploadPendingChanges(); }
    }
}
