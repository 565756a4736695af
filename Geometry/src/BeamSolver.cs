/*
 * Runs a two-thread pipeline over the devices in segments. ProcessCommands passes queued
 * LocalizedLabel text to ParseBlock. RunWorker takes AxisState items from DequeueItem. For Move
 * and Probe items it publishes the target positions through Position and SampleReady, and it hands
 * every other kind to HandleInput. The threads share the fields isBusy, flagN, flagG and
 * allowForward. axisCount and axes must be set, allowForward must be true and at least one device
 * must be in segments before ResetState, or no thread starts or both exit at once.
 */
namespace Geometry
{
    using TORVITRO.Motion;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using System.Windows.Media.Media3D;

    public partial class BeamSolver
    {
        private bool enabled;
        /// <summary>
        /// Runs RunWorker, the thread that takes queued items. The worker field runs
        /// ProcessCommands.
        /// </summary>
        private Thread workerThread;
        private Thread worker;
        /// <summary>
        /// ProcessCommands and ApplyTargets index this from 0 to axisCount - 1, so it must hold at
        /// least axisCount entries.
        /// </summary>
        private List<ViewportSettings> axes;
        private double baseRate;
        private bool isClosed;
        /// <summary>
        /// Sizes every per-axis array in ResetState and each AxisState in AllocateSegments, so it
        /// must be set before ResetState runs.
        /// </summary>
        private int axisCount;
        private double elapsedTime;
        private double currentOffset;
        protected double[] targetAngles;
        protected double[] velocities;
        protected double[] accumulator;
        /// <summary>
        /// Per-axis multiplier for ToMillimetres(0.1) in the flagN pass. ResetState zeroes it, and
        /// the pass ends once every entry is zero.
        /// </summary>
        protected int[] holdFlags;
        private bool paused;
        private bool isActive;
        private ControlMode mode;
        private bool hasTarget;
        private bool isPending;
        private bool homing;
        private bool isDirty;
        /// <summary>
        /// commandIndex, endIndex and auxAxisId start at -1, which HasCommandIndex, HasEndIndex and
        /// HasCursor read as unset.
        /// </summary>
        private int commandIndex;
        private int offsetY;
        private double scale;
        private int pivotIndex;
        private int endIndex;
        private int auxAxisId;
        private int primaryChannel;
        private int lastCounter;
        private int auxChannel;
        private int cursor;
        private double angleX;
        private double angleY;
        private double angleZ;
        private double gainF;
        private int repeatCount;
        private int cycleCount;
        private int auxDirection;
        protected double minLimit;
        protected double maxLimit;
        protected double offset;
        protected double bias;
        protected double scale2;
        protected double sensitivity;
        protected double damping;
        /// <summary>
        /// Holds pendingCount AxisState objects, each built for axisCount axes. It is rebuilt in
        /// ResetState and at the end of each flagN pass.
        /// </summary>
        protected AxisState[] Segments;
        protected int TargetIndex;
        protected int StartIndex;
        protected double scale3;
        protected int Limit;
        protected int Scale;
        protected int[] indexMap;
        protected int FrameCount;
        protected int MidIndex;
        protected int AnchorX;
        protected int Threshold;
        /// <summary>
        /// The item RunWorker is processing. Null means the next loop step must call DequeueItem.
        /// </summary>
        protected AxisState Pivot;
        protected double currentValue;
        protected bool CoolantOn;
        protected CamOperation controller;
        /// <summary>
        /// StartThreads starts nothing while this is empty. ChannelCount reports its size.
        /// </summary>
        private List<MotionDevice> segments;
        /// <summary>
        /// Length used by AllocateSegments. It starts at defaultCapacity and is reset to it after
        /// each flagN pass.
        /// </summary>
        private int pendingCount;
        private int defaultCapacity;
        private int fallbackCapacity;
        private double[] positions;
        private double[] buffer;
        private int[] intIndices;
        private double[] workspace;
        /// <summary>
        /// Only SetEnabledState writes this: 0.05 while enabled and 0.002 while disabled.
        /// </summary>
        private double tension;
        /// <summary>
        /// A separate copy of the last Move or Probe item's TargetPositions, so later changes to
        /// that item's array do not reach it.
        /// </summary>
        private double[] curve;
        private bool ready;
        private bool initialized;
        private int[] steps;
        private double deltaTime;
        private double lastError;
        private Point3D position;
        private int currentCode;
        private int activeCount;
        private List<IMotion> motions;
        private List<Type> motionTypes;
        private string lastName;
        /// <summary>
        /// ProcessCommands drains this only while isBusy is true.
        /// </summary>
        private Queue<LocalizedLabel> commandQueue;
        private int activeSlot;
        private double[] amplitudes;
        private string currentLabel;
        private string lastLabel;
        private int capacity;
        private ToggleLabel[] drives;
        /// <summary>
        /// While true, ProcessCommands drains commandQueue and RunWorker takes items. IsDisabled
        /// returns it and IsActive returns its inverse.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Both thread loops run only while this is true, and DisposeChannels calls StopTracking
        /// only when it is set. IsReady exposes it.
        /// </summary>
        private bool allowForward;
        private bool flagF;
        /// <summary>
        /// RunWorker sets this while handling an item and clears it once idle. ProcessCommands
        /// waits on it before tearing down the route.
        /// </summary>
        private bool flagG;
        /// <summary>
        /// True while ProcessCommands is in a pass that drains the queue or handles the flagN pass.
        /// </summary>
        private bool flagH;
        /// <summary>
        /// True only during the teardown at the end of a flagN pass.
        /// </summary>
        private bool allowReverse;
        private bool arcMode;
        private bool flagK;
        private bool flagL;
        private bool flagM;
        /// <summary>
        /// Requests the pass in ProcessCommands that turns nonzero holdFlags into a parsed block.
        /// It also keeps RunWorker taking items while isBusy is false.
        /// </summary>
        private bool flagN;
        public SampleHandler SampleReady;
        public SampleAddHandler StateChanged;
        public EventHandler Completed;
        protected int TotalLength = 1;
        protected int MaxValue = 1;
        protected int MinValue = 1;

        /// <summary>
        /// Only sets defaults. Neither thread starts until ResetState runs.
        /// </summary>
        public BeamSolver()
        {
            this.enabled = true;
            this.position = new Point3D();
            this.segments = new List<MotionDevice>();
            this.defaultCapacity = 100;
            this.fallbackCapacity = 0x19;
            // Segments is sized from pendingCount, so the first AllocateSegments builds
            // defaultCapacity entries.
            this.pendingCount = this.defaultCapacity;
            // Called rather than setting enabled directly so that tension starts at the enabled
            // value, 0.05.
            this.SetEnabledState(true);
            this.isClosed = true;
            this.axes = new List<ViewportSettings>();
            this.paused = false;
            // Copies paused, so isActive starts false.
            this.isActive = this.paused;
            this.mode = default(ControlMode);
            this.hasTarget = false;
            this.isPending = false;
            this.homing = false;
            this.isDirty = false;
            this.ready = true;
            this.minLimit = 0.0;
            this.maxLimit = 10.0;
            this.offset = 0.0;
            this.bias = 0.0;
            this.scale2 = 1.0;
            this.initialized = false;
            this.LoadMotionTypes();
            this.commandIndex = -1;
            this.pivotIndex = -1;
            this.endIndex = -1;
            this.auxAxisId = -1;
            this.cursor = 1;
            this.angleX = 0.0;
            this.angleY = 0.0;
            this.angleZ = 0.0;
            this.gainF = 0.0;
            this.repeatCount = 1;
            this.cycleCount = 1;
            this.auxDirection = 1;
            this.scale = 1.0;
            this.commandQueue = new Queue<LocalizedLabel>();
        }

        /// <summary>
        /// Disposes every device whether or not StopTracking ran. The list itself is kept, so
        /// ChannelCount still counts the disposed devices.
        /// </summary>
        public void DisposeChannels()
        {
            if (this.allowForward)
            {
                StopTracking();
            }
            foreach (MotionDevice device in this.segments)
            {
                device.Dispose();
            }
        }

        /// <summary>
        /// Rebuilds all per-axis working arrays from axisCount and zeroes the hold offsets. Threads
        /// start last, so they see the fresh arrays. With axisCount 3 and pendingCount 100, this
        /// yields 100 three-axis AxisState entries.
        /// </summary>
        public void ResetState()
        {
            this.StartIndex = 0;
            this.TargetIndex = 0;
            this.scale3 = 0.05;
            this.Limit = 0;
            this.Scale = 50;
            AllocateSegments();
            this.indexMap = new int[this.axisCount];
            this.curve = new double[this.axisCount];
            this.positions = new double[this.axisCount];
            this.buffer = new double[this.axisCount];
            this.intIndices = new int[this.axisCount];
            // Fixed at three entries, independent of axisCount.
            this.workspace = new double[3];
            this.steps = new int[this.axisCount];
            this.holdFlags = new int[this.axisCount];
            this.currentOffset = 0.0;
            this.deltaTime = 0.0;
            // Cleared before each device's ႤႣႨ call, so no stale command survives into the
            // restart.
            ClearCommands();
            foreach (MotionDevice device in this.segments)
            {
                device.ႤႣႨ();
            }
            StartThreads();
        }

        /// <summary>
        /// Clears commands and then calls ႤႣႥ on each device. The threads are left running.
        /// </summary>
        public void StopChannels()
        {
            ClearCommands();
            using (List<MotionDevice>.Enumerator enumerator = this.segments.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.ႤႣႥ();
                }
            }
        }

        /// <summary>
        /// Replaces the whole array, so any AxisState reference held from the previous array no
        /// longer belongs to Segments.
        /// </summary>
        private void AllocateSegments()
        {
            this.Segments = new AxisState[this.pendingCount];
            for (int i = 0; i < this.Segments.Length; i++)
            {
                this.Segments[i] = new AxisState(this.axisCount);
            }
        }

        /// <summary>
        /// Each thread is created only if it has never started or has already exited, so repeated
        /// ResetState calls do not run two copies. Both get this as their state argument, but they
        /// read fields instead.
        /// </summary>
        private void StartThreads()
        {
            if (this.segments.Count > 0)
            {
                if (this.workerThread == null || !this.workerThread.IsAlive)
                {
                    this.workerThread = new Thread(new ParameterizedThreadStart(this.RunWorker));
                    this.workerThread.Start(this);
                }
                if (this.worker == null || !this.worker.IsAlive)
                {
                    this.worker = new Thread(new ParameterizedThreadStart(this.ProcessCommands));
                    this.worker.Start(this);
                }
            }
        }

        /// <summary>
        /// The single writer of tension, so Enabled and tension always change together.
        /// </summary>
        private void SetEnabledState(bool value)
        {
            this.enabled = value;
            if (value)
            {
                this.tension = 0.05;
            }
            else
            {
                this.tension = 0.002;
            }
        }

        /// <summary>
        /// Runs until allowForward clears or AppInfo.ႤႭ() returns true. Each loop step first drains
        /// the queue when isBusy is set, then runs the flagN pass, which either parses a hold block
        /// or tears the route down when no axis is held.
        /// </summary>
        private void ProcessCommands(object state)
        {
            while (this.allowForward && !AppInfo.ႤႭ())
            {
                if (this.isBusy)
                {
                    this.flagH = true;
                    // lastLabel ends as the Tooltip of the last label drained in this pass.
                    while (this.commandQueue.Count > 0)
                    {
                        LocalizedLabel label = this.commandQueue.Dequeue();
                        this.lastLabel = label.Tooltip;
                        this.ParseBlock(label.Text, label.Priority);
                    }
                }
                if (this.flagN)
                {
                    string str = "";
                    double[] numArray = new double[this.axisCount];
                    for (int i = 0; i < this.axisCount; i++)
                    {
                        // Example: Tolerance 5 and holdFlags[i] of 2 give 5 + 2 ×
                        // ToMillimetres(0.1). Only axes with a nonzero flag are added to the block
                        // text.
                        numArray[i] = this.axes[i].Tolerance + (this.ToMillimetres(0.1) * this.holdFlags[i]);
                        if (this.holdFlags[i] != 0)
                        {
                            str = str + this.axes[i].LookupName + ValueConverter2.Ⴈ(numArray[i]);
                        }
                    }
                    if (str != "")
                    {
                        // Parsed with priority -1, unlike queued labels, which pass their own
                        // Priority.
                        this.ParseBlock(str, -1);
                    }
                    else
                    {
                        // No axis is held, so the pass ends. isBusy is cleared here so RunWorker
                        // stops taking new work.
                        this.flagN = false;
                        this.allowReverse = true;
                        this.isBusy = false;
                        this.ClearCommands();
                        // Waits until RunWorker reports idle, so ResetRoute and the Segments
                        // rebuild never run while an item is still being processed.
                        while (this.flagG && this.allowForward)
                        {
                            ThreadHelper.Ⴄ();
                        }
                        this.ResetRoute();
                        this.allowReverse = false;
                        this.UpdateCurves();
                        // Restores the default size before the rebuild.
                        this.pendingCount = this.defaultCapacity;
                        this.AllocateSegments();
                    }
                }
                this.flagH = false;
                Diagnostics2.Ⴄ();
            }
        }

        /// <summary>
        /// Waits while neither isBusy nor flagN is set, then handles items from DequeueItem until
        /// none is left. Each item is removed with RemoveItem only after it has been published or
        /// passed to HandleInput.
        /// </summary>
        private void RunWorker(object state)
        {
            this.Pivot = null;
            while (this.allowForward && !AppInfo.ႤႭ())
            {
                Diagnostics2.Ⴄ();
                if (!this.isBusy && !this.flagN)
                {
                    this.flagG = false;
                    continue;
                }
                // This inner loop ends when DequeueItem finds nothing or allowForward is cleared,
                // so the outer loop can clear flagG once there is no work left.
                while (this.allowForward)
                {
                    if (this.Pivot == null)
                    {
                        Diagnostics2.Ⴄ();
                        this.Pivot = this.DequeueItem();
                        if (this.Pivot != null)
                        {
                            // PrepareStep and RefreshState run only when an item is found after
                            // Pivot was null, not for items fetched straight after RemoveItem.
                            this.PrepareStep();
                            this.RefreshState();
                        }
                        else
                        {
                            // lastError and damping are zeroed each time the queue runs dry.
                            this.lastError = 0.0;
                            this.damping = 0.0;
                            break;
                        }
                        continue;
                    }
                    this.flagG = true;
                    this.flagF = false;
                    if (this.Pivot.BlockKind == AxisSettings.Move || this.Pivot.BlockKind == AxisSettings.Probe)
                    {
                        this.Evaluate(this.Pivot);
                        for (int i = 0; i < this.axisCount; i++)
                        {
                            // Needs TargetPositions to have at least axisCount entries.
                            this.buffer[i] = this.Pivot.TargetPositions[i];
                        }
                        // Position takes TargetPositions[0..2] as X, Y and Z, so this path needs axisCount of
                        // at least 3.
                        this.position.X = this.Pivot.TargetPositions[0];
                        this.position.Y = this.Pivot.TargetPositions[1];
                        this.position.Z = this.Pivot.TargetPositions[2];
                        // Both arrays are cloned, so curve and intIndices do not share storage
                        // with the item being removed.
                        this.curve = (double[])this.Pivot.TargetPositions.Clone();
                        this.intIndices = (int[])this.Pivot.Ⴈ.Clone();
                        this.OnSampleReady(this.curve);
                    }
                    else
                    {
                        this.HandleInput(this.Pivot);
                    }
                    this.RemoveItem();
                    this.Pivot = this.DequeueItem();
                }
            }
        }

        /// <summary>
        /// Each raise passes a fresh copy, so a handler that changes the array does not alter
        /// curve.
        /// </summary>
        protected void OnSampleReady(double[] values)
        {
            if (this.SampleReady != null)
            {
                this.SampleReady(this, (double[])values.Clone());
            }
        }

        protected void OnCompleted()
        {
            if (this.Completed != null)
            {
                this.Completed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handlers see the new values before they are written into each axis Tolerance. That
        /// Tolerance is the base the flagN pass adds hold offsets to, and values must have at least
        /// axisCount entries.
        /// </summary>
        protected void ApplyTargets(double[] values, bool hold, bool force, int code)
        {
            if (this.StateChanged != null)
            {
                this.StateChanged(this, values, hold, force, code);
            }
            for (int i = 0; i < this.axisCount; i++)
            {
                this.axes[i].Tolerance = values[i];
            }
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                // Goes through SetEnabledState so tension follows the flag.
                this.SetEnabledState(value);
            }
        }

        /// <summary>
        /// Write-only; it sets isClosed, which starts true.
        /// </summary>
        public bool Recording
        {
            set
            {
                this.isClosed = value;
            }
        }

        public int JointCount
        {
            get
            {
                return this.axisCount;
            }
        }

        public bool HasTarget
        {
            get
            {
                return this.hasTarget;
            }
        }

        public bool Homing
        {
            get
            {
                return this.homing;
            }
        }

        /// <summary>
        /// Returns isDirty.
        /// </summary>
        public bool Stopping
        {
            get
            {
                return this.isDirty;
            }
        }

        /// <summary>
        /// True only when activeCount is positive.
        /// </summary>
        public bool HasActiveChannels
        {
            get
            {
                return (this.activeCount > 0);
            }
        }

        public double LastError
        {
            get
            {
                return this.lastError;
            }
        }

        public double Bias
        {
            get
            {
                return this.bias;
            }
        }

        public List<IMotion> Motions
        {
            get
            {
                return this.motions;
            }
        }

        public int ChannelCount
        {
            get
            {
                return this.segments.Count;
            }
        }

        public int CommandIndex
        {
            get
            {
                return this.commandIndex;
            }
            set
            {
                this.commandIndex = value;
            }
        }

        public int QueueIndex
        {
            set
            {
                this.offsetY = value;
            }
        }

        public double SpeedScale
        {
            get
            {
                return this.scale;
            }
            set
            {
                this.scale = value;
            }
        }

        public int StartIndex2
        {
            get
            {
                return this.pivotIndex;
            }
            set
            {
                this.pivotIndex = value;
            }
        }

        /// <summary>
        /// Reads and writes cursor, which starts at 1.
        /// </summary>
        public int RepeatCount
        {
            get
            {
                return this.cursor;
            }
            set
            {
                this.cursor = value;
            }
        }

        /// <summary>
        /// Reads and writes repeatCount, which starts at 1.
        /// </summary>
        public int RetryCount
        {
            get
            {
                return this.repeatCount;
            }
            set
            {
                this.repeatCount = value;
            }
        }

        /// <summary>
        /// Reads and writes angleX. GainI, GainD and GainF map to angleY, angleZ and gainF in the
        /// same way.
        /// </summary>
        public double GainP
        {
            get
            {
                return this.angleX;
            }
            set
            {
                this.angleX = value;
            }
        }

        public double GainI
        {
            get
            {
                return this.angleY;
            }
            set
            {
                this.angleY = value;
            }
        }

        public double GainD
        {
            get
            {
                return this.angleZ;
            }
            set
            {
                this.angleZ = value;
            }
        }

        public double GainF
        {
            get
            {
                return this.gainF;
            }
            set
            {
                this.gainF = value;
            }
        }

        public int EndIndex
        {
            get
            {
                return this.endIndex;
            }
            set
            {
                this.endIndex = value;
            }
        }

        /// <summary>
        /// Reads and writes auxAxisId. HasCursor checks it against -1.
        /// </summary>
        public int CursorIndex
        {
            get
            {
                return this.auxAxisId;
            }
            set
            {
                this.auxAxisId = value;
            }
        }

        public int CycleCount
        {
            get
            {
                return this.cycleCount;
            }
            set
            {
                this.cycleCount = value;
            }
        }

        /// <summary>
        /// Reads and writes auxDirection, which starts at 1.
        /// </summary>
        public int LimitCount
        {
            get
            {
                return this.auxDirection;
            }
            set
            {
                this.auxDirection = value;
            }
        }

        public bool IsReady
        {
            get
            {
                return this.allowForward;
            }
        }

        public bool IsDisabled
        {
            get
            {
                return this.isBusy;
            }
        }

        public Point3D Position
        {
            get
            {
                return this.position;
            }
        }

        public CamOperation Controller
        {
            get
            {
                return this.controller;
            }
        }

        public bool IsActive
        {
            get
            {
                return !this.isBusy;
            }
        }

        /// <summary>
        /// Returns the Tooltip of the last label ProcessCommands drained, not its Text.
        /// </summary>
        public string CurrentLabel
        {
            get
            {
                return this.lastLabel;
            }
        }

        /// <summary>
        /// Puts each drive's Title on its own line and returns an empty string when drives is null.
        /// </summary>
        public string JoinSampleNames
        {
            get
            {
                if (this.drives != null)
                {
                    StringBuilder builder = new StringBuilder();
                    for (int i = 0; i < this.drives.Length; i++)
                    {
                        builder.AppendLine(this.drives[i].Title);
                    }
                    return builder.ToString();
                }
                return "";
            }
        }

        public bool HasCursor
        {
            get
            {
                return (this.auxAxisId != -1);
            }
        }

        public bool HasEndIndex
        {
            get
            {
                return (this.endIndex != -1);
            }
        }

        public bool HasCommandIndex
        {
            get
            {
                return (this.commandIndex != -1);
            }
        }

        public int SampleCount
        {
            get
            {
                if (this.drives != null)
                {
                    return this.drives.Length;
                }
                return 0;
            }
        }

        public int ActiveSlot
        {
            get
            {
                return this.activeSlot;
            }
        }

        /// <summary>
        /// Commands and the route are cleared on every set. activeSlot changes only when drives
        /// exists and the value is below drives.Length.
        /// </summary>
        public int SelectSlot
        {
            set
            {
                this.ClearCommands();
                this.ResetRoute();
                if (this.drives != null)
                {
                    if (value < this.drives.Length)
                    {
                        this.activeSlot = value;
                    }
                }
            }
        }
    }
}
