/*
 * Holds the shared state of a solver that works over a list of entries and a set of motion
 * devices, exposes much of that state through properties, and runs two background loops. Reset
 * sizes the per-entry arrays from ValueCount and resets each device's axes. StartThreads then
 * launches RunSimulationLoop and ProcessPendingUpdates, but only when Commands holds at least one
 * device. Both loops run while PendingEnd is true and the application is not exiting, and they
 * coordinate through isBusy, needsRefresh and isClosed. Results reach listeners through
 * PositionsChanged, ForcesChanged and StateChanged.
 */
namespace Geometry {
	public partial class Allocator {
		/// <summary>
		/// Backs IsActive, and ApplyRunState keeps it paired with stepDelay: 0.05 when true, 0.002
		/// when false.
		/// </summary>
		private bool IsInches;

		private System.Threading.Thread workerThread;

		private System.Threading.Thread worker;

		private System.Collections.Generic.List<ShapeState> Entries;

		private double MinX;

		private bool isEnabled;

		/// <summary>
		/// Reset sizes every per-entry array to this count, and the loops over Entries, Margin and
		/// pinFlags use it as their bound, so Entries must hold at least this many items.
		/// </summary>
		private int ValueCount;

		private double MaxX;

		private double threshold;

		protected double[] Scores;

		protected double[] Backup;

		protected double[] Scratch;

		/// <summary>
		/// One flag per entry. ProcessPendingUpdates adds ScaleToMillimetres(0.1) times the flag to
		/// the entry's Margin, and names only entries whose flag is nonzero in the refresh command.
		/// </summary>
		protected int[] pinFlags;

		private bool hasStarted;

		private bool lastHasStarted;

		private SolverMode solverMode;

		private bool isDirty;

		private bool isCollided;

		private bool hasPendingA;

		private bool isLocked;

		private int lastIndex;

		private int hoverIndex;

		private double duration;

		private int firstPinIndex;

		private int anchorIndexA;

		private int anchorIndexB;

		private int channelIndex;

		private int pendingCount;

		private int retryCount;

		private int iterations;

		private double speedX;

		private double speedY;

		private double speedZ;

		private double accelerationZ;

		private int stepCount;

		private int holdCount;

		private int level;

		protected double minBound;

		protected double maxBound;

		protected double startTime;

		protected double growthRate;

		protected double scale;

		protected double tolerance;

		protected double bendEnergy;

		/// <summary>
		/// AllocateSegments rebuilds this with currentSize AxisState objects, each constructed with
		/// ValueCount.
		/// </summary>
		protected AxisState[] pool;

		protected int currentFrame;

		protected int lastIndex2;

		protected double scale2;

		protected int initialLevel;

		protected int maxSteps;

		protected int[] bendOrder;

		protected int iterationCount;

		protected int shiftIndex;

		protected int loopIndex;

		protected int sampleCount;

		/// <summary>
		/// The state RunSimulationLoop is applying. It is cleared when the loop starts and then
		/// refilled from PeekSlot.
		/// </summary>
		protected AxisState Source;

		protected double currentValue;

		protected bool SkipSection;

		protected CamOperation activeState;

		private System.Collections.Generic.List<MotionDeviceBase> Commands;

		private int currentSize;

		private int defaultSize;

		private int minSize;

		private double[] restPositions;

		private double[] targetPositions;

		private int[] connectivity;

		private double[] centroid;

		private double stepDelay;

		private double[] offsets;

		private bool UseAbsolute;

		private bool useGravity;

		private int[] sortedIndices;

		private double accumulator;

		private double energy;

		private System.Windows.Media.Media3D.Point3D position;

		private int commandIndex;

		private int pendingCount2;

		private System.Collections.Generic.List<TORVITRO.Motion.IMotion> motions;

		private System.Collections.Generic.List<System.Type> motionTypes;

		private string motionDirectory;

		/// <summary>
		/// Drained by ProcessPendingUpdates while isBusy is set. Each entry's Text becomes
		/// currentCommand before its Title and Code are passed to ParseLine.
		/// </summary>
		private System.Collections.Generic.Queue<TextEntry> pendingQueue;

		private int EntryIndex;

		private double[] savedValues;

		private string label;

		private string currentCommand;

		private int revision;

		/// <summary>
		/// May be null. PinCount and PinSummary treat null as having no pins.
		/// </summary>
		private OptionEntry[] slots;

		private bool isBusy;

		/// <summary>
		/// Both background loops keep running only while this is true. It also backs IsAnimating
		/// and makes ClearPatches call Refresh first.
		/// </summary>
		private bool PendingEnd;

		private bool isSettling;

		private bool isClosed;

		private bool isLooping;

		private bool isIdle;

		private bool FlipOrientation;

		private bool isCancelled;

		private bool isBusy2;

		private bool IsParsing;

		private bool needsRefresh;

		public PositionsChangedHandler PositionsChanged;

		public ForcesChangedHandler ForcesChanged;

		public System.EventHandler StateChanged;

		
		/// <summary>
		/// Raises PositionsChanged only when a handler is attached, passing the array that
		/// CopyArray returns for values rather than values itself.
		/// </summary>
		protected void OnPositionsChanged(double[] values) {
			if (this.PositionsChanged != null) {
				this.PositionsChanged(this, (double[])PririTra.Script.Face3D.CopyArray(values, 109, 70));
			}
		}

		
		/// <summary>
		/// Updates each entry's Margin from values whether or not a handler is attached, after the
		/// event has been raised. values needs at least ValueCount elements, or the indexing
		/// throws.
		/// </summary>
		protected void OnForcesChanged(double[] values, bool isRelative, bool isFinal, int channel) {
			int index;
			if (this.ForcesChanged != null) {
				this.ForcesChanged(this, values, isRelative, isFinal, channel);
			}
			for (index = 0; index < this.ValueCount; ++index) {
				this.Entries[index].Margin = values[index];
			}
		}

		
		protected void OnStateChanged() {
			System.EventHandler handler;
			// Reads the delegate into a local once, so the null check and the raise use the same
			// instance even if a listener unsubscribes in between.
			if ((handler = this.StateChanged) != null) {
				EventRaiser.Raise(handler, this, System.EventArgs.Empty, 289, 342);
			}
		}

		public bool IsActive {
			get {
				return this.IsInches;
			}
			// Goes through ApplyRunState, so setting this also changes stepDelay.
			set {
				this.ApplyRunState(value);
			}
		}

		public bool IsReady {
			set {
				this.isEnabled = value;
			}
		}

		public int ParticleCount {
			get {
				return this.ValueCount;
			}
		}

		public bool IsDirty {
			get {
				return this.isDirty;
			}
		}

		public bool IsStable {
			get {
				return this.hasPendingA;
			}
		}

		public bool IsLocked {
			get {
				return this.isLocked;
			}
		}

		public bool HasActivePatches {
			get {
				return this.pendingCount2 > 0;
			}
		}

		public double Energy {
			get {
				return this.energy;
			}
		}

		public double Progress {
			get {
				return this.growthRate;
			}
		}

		public System.Collections.Generic.List<TORVITRO.Motion.IMotion> Motions {
			get {
				return this.motions;
			}
		}

		public int PatchCount {
			get {
				return this.Commands.Count;
			}
		}

		public int SelectedIndex {
			get {
				return this.lastIndex;
			}
			set {
				this.lastIndex = value;
			}
		}

		public int HoverIndex {
			set {
				this.hoverIndex = value;
			}
		}

		/// <summary>
		/// Backed by duration, which the constructor sets to 1.
		/// </summary>
		public double GravityScale {
			get {
				return this.duration;
			}
			set {
				this.duration = value;
			}
		}

		public int FirstPinIndex {
			get {
				return this.firstPinIndex;
			}
			set {
				this.firstPinIndex = value;
			}
		}

		public int Iterations {
			get {
				return this.iterations;
			}
			set {
				this.iterations = value;
			}
		}

		public int Substeps {
			get {
				return this.stepCount;
			}
			set {
				this.stepCount = value;
			}
		}

		public double WindX {
			get {
				return this.speedX;
			}
			set {
				this.speedX = value;
			}
		}

		public double WindY {
			get {
				return this.speedY;
			}
			set {
				this.speedY = value;
			}
		}

		public double WindZ {
			get {
				return this.speedZ;
			}
			set {
				this.speedZ = value;
			}
		}

		public double WindBias {
			get {
				return this.accelerationZ;
			}
			set {
				this.accelerationZ = value;
			}
		}

		public int AnchorIndexA {
			get {
				return this.anchorIndexA;
			}
			set {
				this.anchorIndexA = value;
			}
		}

		public int AnchorIndexB {
			get {
				return this.anchorIndexB;
			}
			set {
				this.anchorIndexB = value;
			}
		}

		public int RelaxIterations {
			get {
				return this.holdCount;
			}
			set {
				this.holdCount = value;
			}
		}

		public int SolveIterations {
			get {
				return this.level;
			}
			set {
				this.level = value;
			}
		}

		public bool IsAnimating {
			get {
				return this.PendingEnd;
			}
		}

		public bool IsBusy {
			get {
				return this.isBusy;
			}
		}

		public System.Windows.Media.Media3D.Point3D CenterOfMass {
			get {
				return this.position;
			}
		}

		public CamOperation ForceField {
			get {
				return this.activeState;
			}
		}

		/// <summary>
		/// Derived from isBusy, not from the isIdle field, which ProcessPendingUpdates sets only
		/// around ResetMotion.
		/// </summary>
		public bool IsIdle {
			get {
				return !this.isBusy;
			}
		}

		public string CurrentCommand {
			get {
				return this.currentCommand;
			}
		}

		public string PinSummary {
			get {
				System.Text.StringBuilder builder;
				int index;
				string result;
				// With no slots it returns a fixed string from StringDecoder. Otherwise it appends
				// each slot's Label in slot order.
				if (this.slots == null) {
					return StringDecoder.DecodeString4(877434034);
				}
				builder = new System.Text.StringBuilder();
				for (index = 0; index < this.slots.Length; ++index) {
					GraphLayer.AppendText(builder, this.slots[index].Label, 1016, 929);
				}
				result = builder.ToString();
				return result;
			}
		}

		public bool HasAnchorB {
			get {
				// -1 means no anchor, and the constructor starts both anchors at -1.
				return this.anchorIndexB != -1;
			}
		}

		public bool HasAnchorA {
			get {
				return this.anchorIndexA != -1;
			}
		}

		public bool HasSelection {
			get {
				return this.lastIndex != -1;
			}
		}

		public int PinCount {
			get {
				if (this.slots != null) {
					return this.slots.Length;
				}
				return 0;
			}
		}

		public int ActivePin {
			get {
				return this.EntryIndex;
			}
			// ClearPending and ResetMotion run even when the value is rejected. The value is
			// stored only when slots exist and it is below slots.Length: with 3 slots, 2 is stored
			// and 3 is ignored.
			set {
				this.ClearPending();
				this.ResetMotion();
				if (this.slots != null && value < this.slots.Length) {
					this.EntryIndex = value;
				}
			}
		}

		protected int sampleRate = 1;

		protected int minIterations = 1;

		protected int maxIterations = 1;

		/// <summary>
		/// Sets defaults only; no per-entry arrays are allocated and no thread starts here, since
		/// Reset does both once ValueCount is known.
		/// </summary>
		public Allocator() {
			this.IsInches = true;
			this.position = default(System.Windows.Media.Media3D.Point3D);
			this.Commands = new System.Collections.Generic.List<MotionDeviceBase>();
			this.defaultSize = 100;
			this.minSize = 25;
			this.currentSize = this.defaultSize;
			// Sets IsInches again and also sets stepDelay to 0.05.
			this.ApplyRunState(true);
			this.isEnabled = true;
			this.Entries = new System.Collections.Generic.List<ShapeState>();
			this.hasStarted = false;
			this.lastHasStarted = this.hasStarted;
			this.solverMode = default(SolverMode);
			this.isDirty = false;
			this.isCollided = false;
			this.hasPendingA = false;
			this.isLocked = false;
			this.UseAbsolute = true;
			this.minBound = 0;
			this.maxBound = 10;
			this.startTime = 0;
			this.growthRate = 0;
			this.scale = 1;
			this.useGravity = false;
			// Runs before lastIndex, firstPinIndex and the anchor indexes get their -1 defaults,
			// so during this call they still hold 0.
			this.LoadMotions();
			this.lastIndex = -1;
			this.firstPinIndex = -1;
			this.anchorIndexA = -1;
			this.anchorIndexB = -1;
			this.iterations = 1;
			this.speedX = 0;
			this.speedY = 0;
			this.speedZ = 0;
			this.accelerationZ = 0;
			this.stepCount = 1;
			this.holdCount = 1;
			this.level = 1;
			this.duration = 1;
			this.pendingQueue = new System.Collections.Generic.Queue<TextEntry>();
		}

		/// <summary>
		/// Refreshes first while the loops are running, then disposes each device. The devices stay
		/// in Commands, so PatchCount does not change.
		/// </summary>
		public void ClearPatches() {
			MotionDeviceBase device;
			System.Collections.Generic.List<MotionDeviceBase>.Enumerator enumerator;
			if (this.PendingEnd) {
				this.Refresh();
			}
			enumerator = this.Commands.GetEnumerator();
			try {
				while (enumerator.MoveNext()) {
					device = enumerator.Current;
					device.Dispose();
				}
			} finally {
				((System.IDisposable)enumerator).Dispose();
			}
		}

		/// <summary>
		/// Replaces pool outright: with currentSize 100 and ValueCount 8 it builds 100 AxisState
		/// objects, each constructed with 8.
		/// </summary>
		private void AllocateSegments() {
			int index;
			this.pool = new AxisState[this.currentSize];
			for (index = 0; index < this.pool.Length; ++index) {
				this.pool[index] = new AxisState(this.ValueCount);
			}
		}

		private void ApplyRunState(bool value) {
			this.IsInches = value;
			if (value) {
				this.stepDelay = 0.05;
				return;
			}
			this.stepDelay = 0.002;
		}

		/// <summary>
		/// Worker body started by StartThreads. Its state argument is not read. Each pass pauses,
		/// then does work only while isBusy or needsRefresh is set.
		/// </summary>
		private void RunSimulationLoop(object state) {
			this.Source = null;
			while (this.PendingEnd && !AppPaths.IsExiting()) {
				BoundsMath.Pause();
				// isClosed is true for the whole pass, so also while a state is being applied.
				// ProcessPendingUpdates waits on it before ResetMotion, so motion is never
				// reset halfway through an applied state.
				this.isClosed = true;
				System.Threading.Thread.MemoryBarrier();
				if (this.isBusy || this.needsRefresh) {
					if (this.Source != null) {
						this.isSettling = false;
						// Start and Restart profiles load a full state. targetPositions and
						// position take the first ValueCount and first three Accelerations, and
						// offsets and connectivity come from Accelerations and Directions.
						// Accelerations therefore needs at least max(3, ValueCount) elements.
						// Every other profile goes to ProcessMessage.
						if (this.Source.Profile == AxisProfile.Start || this.Source.Profile == AxisProfile.Restart) {
							this.Allocate(this.Source);
							for (int index = 0; index < this.ValueCount; ++index) {
								this.targetPositions[index] = this.Source.Accelerations[index];
							}
							ElementGroup.SetPointX(ref this.position, this.Source.Accelerations[0], 838, 895);
							StateTracker.SetY(ref this.position, this.Source.Accelerations[1], 144, 194);
							ItemListView.SetDepth(ref this.position, this.Source.Accelerations[2], 0, 48);
							this.offsets = (double[])PririTra.Script.Face3D.CopyArray(this.Source.Accelerations, 237, 198);
							this.connectivity = (int[])PririTra.Script.Face3D.CopyArray(this.Source.Directions, 589, 614);
							this.OnPositionsChanged(this.offsets);
						} else {
							this.ProcessMessage(this.Source);
						}
						// Releasing and then peeking means a queued state is picked up on the next
						// pass without waiting for the empty-queue branch.
						this.ReleaseSlot();
						this.Source = this.PeekSlot();
					}
					// With nothing queued, it pauses and peeks once more. A new state starts
					// sampling through InitializeSampling and UpdateAll and is applied on the
					// following pass, while an empty queue zeroes energy and bendEnergy.
					if (this.Source == null) {
						BoundsMath.Pause();
						this.Source = this.PeekSlot();
						if (this.Source != null) {
							this.InitializeSampling();
							this.UpdateAll();
						} else {
							this.energy = 0;
							this.bendEnergy = 0;
						}
					}
				}
				// Raised before the run check and reset on every pass, including passes where
				// nothing was applied.
				this.isClosed = false;
			}
		}

		/// <summary>
		/// Second worker, with its state argument unread. It drains text commands while busy and
		/// builds a refresh command while needsRefresh is set.
		/// </summary>
		private void ProcessPendingUpdates(object state) {
			string command;
			double[] values;
			int index;
			TextEntry entry;
			while (this.PendingEnd && !AppPaths.IsExiting()) {
				if (this.isBusy) {
					this.isLooping = true;
					while (this.pendingQueue.Count > 0) {
						entry = this.pendingQueue.Dequeue();
						this.currentCommand = entry.Text;
						this.ParseLine(entry.Title, entry.Code);
					}
				}
				if (this.needsRefresh) {
					// The command starts from a resolved string. A pinned entry appends its
					// SourceKey and formatted value, while an entry with flag 0 keeps value equal
					// to Margin and adds nothing.
					command = StringDecoder.ResolveString(1296867321);
					values = new double[this.ValueCount];
					for (index = 0; index < this.ValueCount; ++index) {
						values[index] = this.Entries[index].Margin + this.ScaleToMillimetres(0.1) * this.pinFlags[index];
						if (this.pinFlags[index] != 0) {
							command = SyntaxColorizer.JoinThree(command, this.Entries[index].SourceKey, ValueConverter2.Format(values[index]), 222, 194);
						}
					}
					// When MatchesName succeeds, the command is parsed with code -1 and
					// needsRefresh stays set, so the next pass builds it again. Otherwise the
					// refresh is finished below.
					if (Drill2.MatchesName(command, StringDecoder.Decode(1825513798), 253, 218)) {
						this.ParseLine(command, -1);
					} else {
						// The flags are cleared and published by the barrier before pending work
						// is cleared and the wait begins.
						this.needsRefresh = false;
						this.isIdle = true;
						this.isBusy = false;
						System.Threading.Thread.MemoryBarrier();
						this.ClearPending();
						// Also stops waiting once PendingEnd drops, so shutdown does not block
						// here.
						while (this.isClosed && this.PendingEnd) {
							Initializer.Wait();
						}
						this.ResetMotion();
						// After the reset, samples are refreshed and pool is rebuilt at
						// defaultSize, undoing any size change made while running.
						this.isIdle = false;
						this.RefreshSamples();
						this.currentSize = this.defaultSize;
						this.AllocateSegments();
					}
				}
				// Cleared on every pass, including passes that drained nothing.
				this.isLooping = false;
				BoundsMath.Pause();
			}
		}

		/// <summary>
		/// With no devices nothing starts. Each thread is recreated only if it is null or no longer
		/// alive, so repeated Reset calls do not start duplicates. If PendingEnd is false at start,
		/// both loops return at once.
		/// </summary>
		private void StartThreads() {
			if (this.Commands.Count > 0) {
				if (this.workerThread == null || !ArcPattern.IsThreadAlive(this.workerThread, 238, 160)) {
					this.workerThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.RunSimulationLoop));
					ElementFinder.StartThread(this.workerThread, this, 715, 748);
				}
				if (this.worker == null || !ArcPattern.IsThreadAlive(this.worker, 1023, 945)) {
					this.worker = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.ProcessPendingUpdates));
					this.worker.Start(this);
				}
			}
		}

		/// <summary>
		/// Allocates pool and the per-entry arrays before StartThreads, so the loops never see
		/// arrays sized for an older ValueCount. centroid always has 3 slots.
		/// </summary>
		public void Reset() {
			MotionDeviceBase device;
			System.Collections.Generic.List<MotionDeviceBase>.Enumerator enumerator;
			this.lastIndex2 = 0;
			this.currentFrame = 0;
			this.scale2 = 0.05;
			this.initialLevel = 0;
			this.maxSteps = 50;
			this.AllocateSegments();
			this.bendOrder = new int[this.ValueCount];
			this.offsets = new double[this.ValueCount];
			this.restPositions = new double[this.ValueCount];
			this.targetPositions = new double[this.ValueCount];
			this.connectivity = new int[this.ValueCount];
			this.centroid = new double[3];
			this.sortedIndices = new int[this.ValueCount];
			this.pinFlags = new int[this.ValueCount];
			this.threshold = 0;
			this.accumulator = 0;
			// Pending work is cleared before each device resets its axes.
			this.ClearPending();
			enumerator = this.Commands.GetEnumerator();
			try {
				while (enumerator.MoveNext()) {
					device = enumerator.Current;
					device.ResetAxes();
				}
			} finally {
				((System.IDisposable)enumerator).Dispose();
			}
			this.StartThreads();
		}

		/// <summary>
		/// Clears pending work and calls MarkBusy on every device. The background threads and
		/// PendingEnd are left as they are.
		/// </summary>
		public void ShutdownPatches() {
			MotionDeviceBase device;
			System.Collections.Generic.List<MotionDeviceBase>.Enumerator enumerator;
			this.ClearPending();
			enumerator = this.Commands.GetEnumerator();
			try {
				while (enumerator.MoveNext()) {
					device = enumerator.Current;
					device.MarkBusy();
				}
			} finally {
				((System.IDisposable)enumerator).Dispose();
			}
		}

		internal static void SetElementEnabled(System.Windows.UIElement element, bool isEnabled, int first, int second)
		{
			// Applies the value only when first XOR second equals 37. For example, 0 and 37 apply
			// it, while 1 and 37 give 36 and leave the element unchanged.
			if (37 == (second ^ first))
			{
				element.IsEnabled = isEnabled;
			}
		}
	}
}
