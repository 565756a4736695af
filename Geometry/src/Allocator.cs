/*
 * A multi-axis motion controller that runs two background threads over shared fields. PlannerLoop
 * takes AxisBuffer segments one at a time and either applies them as positions or passes them to
 * ProcessUpdate. SenderLoop parses queued command text and, in jog mode, builds and parses move
 * text from per-axis jog directions. Prepare sizes every per-axis array from activeCount, builds
 * the segment pool and starts both threads, so activeCount must already hold the axis count. The
 * threads coordinate through boolean flags set around Thread.MemoryBarrier calls, and Close stops
 * the run and disposes each device.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Threading;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Collections.Generic;
namespace Geometry {
	public partial class Allocator {
		/// <summary>
		/// Written only through ApplyUnits, which also sets tension to match the unit.
		/// </summary>
		private bool useInches;

		/// <summary>
		/// Runs PlannerLoop; StartThreads replaces it only when it is null or no longer alive.
		/// </summary>
		private System.Threading.Thread plannerThread;

		/// <summary>
		/// Runs SenderLoop, and is recreated under the same rule as plannerThread.
		/// </summary>
		private Thread worker;

		/// <summary>
		/// Per-axis setup indexed from 0 to activeCount - 1. OnSpeedChanged writes each Threshold,
		/// and SenderLoop reads Threshold and Name to build jog text, so the list needs at least
		/// activeCount entries.
		/// </summary>
		private List<AxisSetup> columns;

		private double baseValue;

		private bool isClosed;

		private int activeCount;

		private double delaySeconds;

		private double baseline;

		protected double[] workingValues;

		protected double[] savedValues;

		protected double[] accumulated;

		/// <summary>
		/// Per-axis jog sign that scales the jog step; an axis whose entry is 0 is left out of the
		/// jog text.
		/// </summary>
		protected int[] jogDirections;

		private bool defaultRunning;

		private bool isRunning;

		private ႥႠႤ plannerState;

		private bool isActive;

		private bool isBusy;

		private bool isDone;

		private bool isHolding;

		private int channelCode;

		private int frameCode;

		private double delaySecondsTotal;

		private int maxX;

		private int rangeStart;

		private int deviceCode;

		private int deviceId;

		private int endIndex;

		private int altDeviceId;

		private int mode;

		private double scaleX;

		private double scaleY;

		private double scaleZ;

		private double offsetY;

		private int colorIndex;

		private int segments;

		private int lastState;

		protected double rangeMin;

		protected double rangeMax;

		protected double offset;

		protected double damping;

		protected double scale;

		protected double Progress;

		protected double Velocity;

		/// <summary>
		/// Pool of bufferCount segment buffers, each sized to activeCount, rebuilt by
		/// AllocateSegments.
		/// </summary>
		protected AxisBuffer[] segments2;

		protected int FrameIndex;

		protected int PendingIndex;

		protected double gain;

		protected int setpoint;

		protected int ratio;

		protected int[] stepCounts;

		protected int maxFrames;

		protected int halfWidth;

		protected int currentPosition;

		protected int currentSpeed;

		protected AxisBuffer CurrentState;

		protected double PathTime;

		protected bool isAbsolute;

		protected ToolOperation activeTool;

		private List<MotionDevice> cells;

		/// <summary>
		/// Size of the segment pool; SenderLoop sets it back to defaultBufferCount before
		/// rebuilding the pool when a jog ends.
		/// </summary>
		private int bufferCount;

		private int defaultBufferCount;

		private int minBufferCount;

		private double[] startPositions;

		private double[] lastDurations;

		private int[] statusCodes;

		private double[] direction;

		/// <summary>
		/// Set by ApplyUnits: 0.05 in inch mode, 0.002 otherwise.
		/// </summary>
		private double tension;

		private double[] bearings;

		private bool isArcClockwise;

		private bool hasStarted;

		private int[] counters;

		private double elapsed;

		private double totalLength;

		private Point3D position;

		private int activeRow;

		private int pendingCount;

		private List<TORVITRO.Motion.IMotion> motions;

		private List<Type> motionTypes;

		private string scriptFolder;

		private Queue<TextEntry> commandQueue;

		/// <summary>
		/// Index into filters; SetCharReader only stores values below filters.Length.
		/// </summary>
		private int CharReader;

		private double[] snapshot;

		private string currentToken;

		private string statusText;

		private int previousCode;

		private FlagEntry[] filters;

		private bool isActive2;

		private bool isForward;

		private bool isWaiting;

		/// <summary>
		/// Planner-busy flag that SenderLoop polls before ResetState.
		/// </summary>
		private bool hasOffset;

		private bool isAligned;

		private bool isIdle;

		private bool isDwelling;

		private bool isBatching;

		private bool isLocked;

		private bool isDirty;

		/// <summary>
		/// Jog mode; while it is set, SenderLoop builds and parses a move every pass.
		/// </summary>
		private bool isSending;

		public ႥႠႣ PositionChanged;

		public SpeedChangedHandler SpeedChanged;

		public EventHandler Completed;

		protected void OnPositionChanged(double[] values) {
			if (PositionChanged != null) {
				PositionChanged(this, (double[])PackageHeader.CloneArray(values, 459, 395));
			}
		}

		/// <summary>
		/// After raising the event, copies the first activeCount values into the column thresholds
		/// that later jog moves start from, so values needs at least activeCount entries.
		/// </summary>
		protected void OnSpeedChanged(double[] values, bool first, bool second, int index) {
			if (SpeedChanged != null) {
				SpeedChanged(this, values, first, second, index);
			}
			for (int i = 0; i < activeCount; i++) {
				columns[i].Threshold = values[i];
			}
		}

		protected void OnCompleted() {
			if (Completed != null) {
				MillTool.InvokeEvent(Completed, this, System.EventArgs.Empty, 255, 239);
			}
		}

		public bool GetUseInches() {
			return useInches;
		}

		/// <summary>
		/// Goes through ApplyUnits so tension changes together with the unit flag.
		/// </summary>
		public void SetUseInches(bool value) {
			ApplyUnits(value);
		}

		public void SetClosed(bool value) {
			isClosed = value;
		}

		public int GetActiveCount() {
			return activeCount;
		}

		public bool IsActive() {
			return isActive;
		}

		public bool IsDone() {
			return isDone;
		}

		public bool IsHolding() {
			return isHolding;
		}

		public bool HasPending() {
			return this.pendingCount > 0;
		}

		public double GetTotalLength() {
			return totalLength;
		}

		public double GetDamping() {
			return damping;
		}

		public List<TORVITRO.Motion.IMotion> GetMotions() {
			return motions;
		}

		public int GetCellCount() {
			return cells.Count;
		}

		public int GetChannelCode() {
			return channelCode;
		}

		public void SetChannelCode(int value) {
			channelCode = value;
		}

		public void SetFrameCode(int value) {
			frameCode = value;
		}

		public double GetDelaySecondsTotal() {
			return delaySecondsTotal;
		}

		public void SetDelaySecondsTotal(double value) {
			delaySecondsTotal = value;
		}

		public int GetMaxX() {
			return maxX;
		}

		public void SetMaxX(int value) {
			maxX = value;
		}

		public int GetMode() {
			return mode;
		}

		public void SetMode(int value) {
			mode = value;
		}

		public int ThreadHelper() {
			return colorIndex;
		}

		public void SetColorIndex(int value) {
			colorIndex = value;
		}

		public double GetScaleX() {
			return scaleX;
		}

		public void SetScaleX(double value) {
			scaleX = value;
		}

		public double GetScaleY() {
			return scaleY;
		}

		public void SetScaleY(double value) {
			scaleY = value;
		}

		public double GetScaleZ() {
			return scaleZ;
		}

		public void SetScaleZ(double value) {
			scaleZ = value;
		}

		public double GetOffsetY() {
			return offsetY;
		}

		public void SetOffsetY(double value) {
			offsetY = value;
		}

		public int GetRangeStart() {
			return rangeStart;
		}

		public void SetRangeStart(int value) {
			rangeStart = value;
		}

		public int GetDeviceCode() {
			return deviceCode;
		}

		public void SetDeviceCode(int value) {
			deviceCode = value;
		}

		public int GetSegments() {
			return segments;
		}

		public void SetSegments(int value) {
			segments = value;
		}

		public int GetLastState() {
			return lastState;
		}

		public void SetLastState(int value) {
			lastState = value;
		}

		public bool IsForward() {
			return isForward;
		}

		public bool IsActive2() {
			return isActive2;
		}

		public Point3D GetPosition() {
			return position;
		}

		public ToolOperation GetActiveTool() {
			return activeTool;
		}

		public bool IsStopped() {
			return !isActive2;
		}

		public string GetStatusText() {
			return statusText;
		}

		/// <summary>
		/// With no filters, returns a decoded string; otherwise appends one line per filter label.
		/// </summary>
		public string GetFilterLabels() {
			if (filters == null) {
				return StringDecoder.DecodeString2(417595552);
			}
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			for (int i = 0; i < filters.Length; i++) {
				MeasureInputWindow.AppendMessageLine(stringBuilder, filters[i].Label, 926, 978);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// deviceCode, rangeStart and channelCode use -1, set by the constructor, to mean no value.
		/// </summary>
		public bool HasDeviceCode() {
			return deviceCode != -1;
		}

		public bool HasRangeStart() {
			return rangeStart != -1;
		}

		public bool HasChannelCode() {
			return channelCode != -1;
		}

		public int GetFilterCount() {
			if (filters != null) {
				return filters.Length;
			}
			return 0;
		}

		public int GetCharReader() {
			return this.CharReader;
		}

		/// <summary>
		/// Playback and state are reset before the bounds check, so a rejected index still resets
		/// them; with filters null, CharReader stays unchanged.
		/// </summary>
		public void SetCharReader(int value) {
			this.ResetPlayback();
			this.ResetState();
			if (filters != null && value < filters.Length) {
				this.CharReader = value;
			}
		}

		protected int totalWidth = 1;

		protected int maxValue = 1;

		protected int stepScale = 1;

		/// <summary>
		/// Starts in inch mode with a pool size of 100, marks the optional codes with -1 and calls
		/// LoadMotions, which fills motions.
		/// </summary>
		public Allocator() {
			useInches = true;
			position = default(Point3D);
			cells = new List<MotionDevice>();
			this.defaultBufferCount = 100;
			this.minBufferCount = 25;
			this.bufferCount = this.defaultBufferCount;
			ApplyUnits(true);
			isClosed = true;
			columns = new List<AxisSetup>();
			defaultRunning = false;
			this.isRunning = defaultRunning;
			plannerState = default(ႥႠႤ);
			isActive = false;
			isBusy = false;
			isDone = false;
			isHolding = false;
			isArcClockwise = true;
			rangeMin = 0.0;
			rangeMax = 10.0;
			offset = 0.0;
			damping = 0.0;
			scale = 1.0;
			hasStarted = false;
			this.LoadMotions();
			channelCode = -1;
			maxX = -1;
			rangeStart = -1;
			deviceCode = -1;
			mode = 1;
			scaleX = 0.0;
			scaleY = 0.0;
			scaleZ = 0.0;
			offsetY = 0.0;
			colorIndex = 1;
			segments = 1;
			lastState = 1;
			delaySecondsTotal = 1.0;
			commandQueue = new Queue<TextEntry>();
		}

		/// <summary>
		/// The loop disposes each device right after MoveNext returns it, so every cell is disposed
		/// even though the body is empty.
		/// </summary>
		public void Close() {
			if (isForward) {
				this.StopRun();
			}
			using (List<MotionDevice>.Enumerator enumerator = cells.GetEnumerator()) {
				for (; enumerator.MoveNext(); enumerator.Current.Dispose()) {
				}
			}
		}

		/// <summary>
		/// With bufferCount 100 and activeCount 3, creates 100 buffers of 3 axes each and drops the
		/// previous pool.
		/// </summary>
		private void AllocateSegments() {
			segments2 = new AxisBuffer[this.bufferCount];
			for (int i = 0; i < segments2.Length; i++) {
				segments2[i] = new AxisBuffer(activeCount);
			}
		}

		private void ApplyUnits(bool value) {
			useInches = value;
			if (value) {
				tension = 0.05;
			} else {
				tension = 0.002;
			}
		}

		/// <summary>
		/// Repeats while isForward is set and the AppPaths check returns false. It only processes
		/// segments while isActive2 or isSending is set.
		/// </summary>
		private void PlannerLoop(object state) {
			CurrentState = null;
			while (isForward && !AppPaths.ႤႭ()) {
				ControlHelpers.Initialize();
				hasOffset = true;
				Thread.MemoryBarrier();
				if (isActive2 || isSending) {
					if (CurrentState != null) {
						isWaiting = false;
						// For the two listed profiles, the segment's durations become the new
						// position and are published. Any other profile is handed to
						// ProcessUpdate.
						if (CurrentState.Profile == ႥႠႠ.Ⴃ || CurrentState.Profile == ႥႠႠ.ႳႷ) {
							this.TryAllocate(CurrentState);
							for (int i = 0; i < activeCount; i++) {
								lastDurations[i] = CurrentState.Durations[i];
							}
							// Reads Durations[0] to Durations[2] as X, Y and Z, so the segment
							// must carry at least three axes.
							SpinningShape.SetX(ref position, CurrentState.Durations[0], 283, 282);
							PririTra.Script.Layer.SetPointY(ref position, CurrentState.Durations[1], 106, 120);
							PendingSplit.SetZ(ref position, CurrentState.Durations[2], 358, 269);
							bearings = (double[])PackageHeader.CloneArray(CurrentState.Durations, 938, 1002);
							statusCodes = (int[])PackageHeader.CloneArray(CurrentState.Directions, 98, 34);
							this.OnPositionChanged(bearings);
						} else {
							this.ProcessUpdate(CurrentState);
						}
						// The processed segment is released before the next is fetched, so its
						// buffer can be reused.
						this.ReleaseSegment();
						CurrentState = this.NextSegment();
					}
					// If the pool has nothing queued, a second fetch is tried. If that also fails,
					// totalLength and Velocity drop to zero. A newly found segment gets
					// InitializeWindow and RefreshAll before it is processed on the next pass.
					if (CurrentState == null) {
						ControlHelpers.Initialize();
						CurrentState = this.NextSegment();
						if (CurrentState == null) {
							totalLength = 0.0;
							Velocity = 0.0;
						} else {
							this.InitializeWindow();
							this.RefreshAll();
						}
					}
				}
				// hasOffset is raised before the run check and held for the pass; SenderLoop spins on
				// it before ResetState so the planner is never mid-segment during a reset.
				hasOffset = false;
			}
		}

		/// <summary>
		/// Each pass drains commandQueue while isActive2 is set, then handles jog mode while
		/// isSending is set.
		/// </summary>
		private void SenderLoop(object state) {
			while (isForward && !AppPaths.ႤႭ()) {
				if (isActive2) {
					isAligned = true;
					while (commandQueue.Count > 0) {
						TextEntry entry = commandQueue.Dequeue();
						statusText = entry.Description;
						// statusText takes each entry's Description before its Title is parsed, so
						// it names the block being run.
						this.ParseBlock(entry.Title, entry.Length);
					}
				}
				if (isSending) {
					string text = StringDecoder.DecodeString(1390533489);
					double[] array = new double[activeCount];
					for (int i = 0; i < activeCount; i++) {
						// Target equals the axis threshold plus the scaled 0.1 step times the
						// direction. For example, threshold 2.0, ScaleLength(0.1) = s and
						// direction -1 give 2.0 - s.
						array[i] = columns[i].Threshold + this.ScaleLength(0.1) * (double)jogDirections[i];
						if (jogDirections[i] != 0) {
							text = ShapeBody.JoinThree(text, columns[i].Name, ValueConverter.FormatDouble(array[i]), 480, 408);
						}
					}
					// If the text is still equal to the decoded reference string, no axis was
					// added, and the jog ends instead of parsing a move.
					if (CrossShape.IsDifferent(text, StringDecoder.DecryptString3(871140013), 556, 586)) {
						this.ParseBlock(text, -1);
					} else {
						// The flags are cleared and fenced before the wait so the planner stops
						// taking segments. Only after it leaves its pass is state reset and the
						// pool rebuilt at the default size.
						isSending = false;
						isIdle = true;
						isActive2 = false;
						Thread.MemoryBarrier();
						this.ResetPlayback();
						while (hasOffset && isForward) {
							// Keeps the dispatcher processing messages while this thread waits for
							// the planner.
							DispatcherPump.DoEvents();
						}
						this.ResetState();
						isIdle = false;
						this.SampleSegments();
						this.bufferCount = this.defaultBufferCount;
						this.AllocateSegments();
					}
				}
				isAligned = false;
				ControlHelpers.Initialize();
			}
		}

		/// <summary>
		/// Does nothing when no devices are registered. Each thread is started only if it is
		/// missing or has stopped, so repeated calls do not start duplicates.
		/// </summary>
		private void StartThreads() {
			if (cells.Count > 0) {
				if (plannerThread != null) {
					if (!ShapeGroup2.IsThreadAlive(plannerThread, 728, 714)) {
						plannerThread = new Thread(PlannerLoop);
						RegistryMeshList.StartThread(plannerThread, this, 530, 636);
					}
				} else {
					plannerThread = new Thread(PlannerLoop);
					RegistryMeshList.StartThread(plannerThread, this, 530, 636);
				}
				if (this.worker != null) {
					if (!ShapeGroup2.IsThreadAlive(this.worker, 748, 766)) {
						this.worker = new Thread(SenderLoop);
						this.worker.Start(this);
					}
				} else {
					this.worker = new Thread(SenderLoop);
					this.worker.Start(this);
				}
			}
		}

		/// <summary>
		/// Resets indices and tuning values, sizes all per-axis arrays to activeCount, clears
		/// playback and device axis positions, and only then starts the threads, so they start with
		/// the arrays already allocated.
		/// </summary>
		public void Prepare() {
			FrameIndex = 0;
			PendingIndex = 0;
			gain = 0.05;
			setpoint = 0;
			ratio = 50;
			this.AllocateSegments();
			stepCounts = new int[activeCount];
			bearings = new double[activeCount];
			startPositions = new double[activeCount];
			lastDurations = new double[activeCount];
			statusCodes = new int[activeCount];
			direction = new double[3];
			counters = new int[activeCount];
			jogDirections = new int[activeCount];
			this.baseline = 0.0;
			elapsed = 0.0;
			this.ResetPlayback();
			foreach (MotionDevice item in cells) {
				item.ResetAxisPositions();
			}
			this.StartThreads();
		}

		/// <summary>
		/// Resets playback first, then marks each device as stopping; the threads are left running.
		/// </summary>
		public void StopDevices() {
			this.ResetPlayback();
			foreach (MotionDevice item in cells) {
				item.MarkStopping();
			}
		}
	}
}
