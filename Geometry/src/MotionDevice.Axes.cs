/*
 * Wraps a motion controller object in a device class that keeps a cache of axis positions,
 * forwards port, probe, PWM and property calls, and holds a ring of twenty per-axis motion
 * buffers. Construction reads the controller's axis and port counts first. It then sizes every
 * cached array and buffer from those counts. A BackgroundWorker runs a loop that walks the ring
 * from CurrentIndex toward BufferIndex, holding one buffer at a time and moving on only when
 * IsCycleReady reports true. The loop ends when IsWorking or IsConnected becomes false, which
 * Dispose, Disconnect and CancelWork cause.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Geometry
{
	/// <summary>
	/// Holds one move, with one slot per axis in Positions, Targets, Directions, Velocities,
	/// Accelerations and Durations, plus timing and progress figures for the move as a whole.
	/// </summary>
	public class AxisBuffer
	{
		public int[] Positions;

		public int[] Targets;

		public int[] Directions;

		public int[] Offsets;

		public double[] Velocities;

		public double[] Accelerations;

		public double[] Durations;

		public int LastIndex;

		public double PeakSpeed;

		public double MeanSpeed;

		public double MinSpeed;

		public double ElapsedTime;

		public bool IsComplete;

		public bool IsAborted;

		public int AccelFrames;

		public int ConstantFrames;

		public int DecelFrames;

		public int StepCount;

		public int CurrentStep;

		public int RemainingFrames;

		public double Progress;

		public MotionProfile Profile;

		public int Cycles;

		public double StartPosition;

		public double TargetPosition;

		public int SampleCount;

		public int BufferSize;

		public int Mode;

		public double Offset;

		public double Scale;

		public double Ratio;

		public AxisBuffer(int size)
		{
			this.Positions = new int[size];
			this.Targets = new int[size];
			// Offsets always has three entries whatever the axis count, and ResetState clears
			// exactly those three.
			this.Offsets = new int[3];
			this.Velocities = new double[size];
			this.Accelerations = new double[size];
			this.Durations = new double[size];
			this.Directions = new int[size];
			// Clears the new arrays and scalars, so a new buffer starts in the same state as a
			// reused one.
			this.ResetState();
		}

		/// <summary>
		/// Returns the buffer to its empty state for another move. Profile, Cycles, the start and
		/// target positions, the scale settings and Velocities keep their values.
		/// </summary>
		public void ResetState()
		{
			// int.MinValue marks that no index has been recorded yet.
			this.LastIndex = -2147483648;
			this.ElapsedTime = 0;
			this.PeakSpeed = 0;
			this.MeanSpeed = 0;
			this.MinSpeed = 0;
			this.ElapsedTime = 0;
			this.IsComplete = false;
			this.IsAborted = false;
			this.AccelFrames = 0;
			this.ConstantFrames = 0;
			this.DecelFrames = 0;
			this.StepCount = 0;
			this.CurrentStep = 0;
			this.RemainingFrames = 0;
			this.Progress = 0;
			for (int i = 0; i < 3; i++)
			{
				this.Offsets[i] = 0;
			}
			// Bounded by Targets.Length, which equals the constructor's size, as does every other
			// per-axis array.
			for (int j = 0; j < this.Targets.Length; j++)
			{
				this.Directions[j] = 0;
				this.Targets[j] = 0;
				this.Positions[j] = 0;
				this.Accelerations[j] = 0;
				this.Durations[j] = 0;
			}
		}

		/// <summary>
		/// Targets and Positions must hold at least one element, because index 0 is read before
		/// each loop, so a buffer built with size 0 throws here.
		/// </summary>
		public override string ToString()
		{
			string text = this.Targets[0].ToString();
			for (int i = 1; i < this.Targets.Length; i++)
			{
				text = global::Geometry.ArcSegment.JoinParts(text, "{0}, {1:N0}", this.Targets[i], 491, 418);
			}
			string positionsText = this.Positions[0].ToString();
			for (int j = 1; j < this.Positions.Length; j++)
			{
				positionsText = global::Geometry.ArcSegment.JoinParts(positionsText, "{0}, {1:N3}", this.Positions[j], 764, 693);
			}
			// Arguments fill placeholders by position only. Each frame count is divided by 60.0
			// first, so an AccelFrames of 120 reaches {6:N0} as 2.0 and prints as 2.
			return string.Format("s:{0} a:{1:N2} d:{2:N2} pos:{3:N4} min:{4:N4} speed:{5:N2} accelpulses:{6:N0} decelpulses:{7:N0} speedpulses:{8:N0} time:{9:N4} pos:{10:N0} neg:{11:N0} v0pos:{12:N0}", new object[]
			{
				text,
				this.LastIndex,
				this.PeakSpeed,
				this.MeanSpeed,
				this.MinSpeed,
				this.ElapsedTime,
				this.AccelFrames / 60.0,
				this.ConstantFrames / 60.0,
				this.DecelFrames / 60.0,
				this.StepCount,
				this.CurrentStep,
				this.RemainingFrames / 60.0,
				positionsText,
				this.Cycles
			});
		}

		internal static string GetExceptionMessage(Exception exception, int key1, int key2)
		{
			return exception.Message;
		}

		internal static float GetWidth(ref SizeF size, int key1, int key2)
		{
			return size.Width;
		}

		internal static void SetTimerInterval(DispatcherTimer timer, TimeSpan interval, int key1, int key2)
		{
			timer.Interval = interval;
		}
	}
	public partial class MotionDevice : IDisposable, BaseRecordSource
	{
		/// <summary>
		/// Controller that almost every public method forwards to; it is set once, in the
		/// constructor.
		/// </summary>
		protected TORVITRO.Motion.IMotion Motion;

		/// <summary>
		/// Cached axis positions, changed by WriteAxisPosition, MoveAxesTo and ResetAxisPositions
		/// rather than read back from the controller.
		/// </summary>
		protected int[] AxisPositions;

		protected double[] AxisSpeeds;

		protected int[] AxisAccelerations;

		protected double[] AxisDecelerations;

		protected int PollIntervalMs;

		/// <summary>
		/// The initial 400 is replaced by 24000 in AllocateBuffers, which the constructor calls
		/// after field initializers have run.
		/// </summary>
		protected double MoveTimeoutMs = 400;

		protected double MoveThreshold = 0.05;

		protected double[] ReadPortValues;

		protected double[] WritePortValues;

		protected int AxisCount;

		protected int InputPortCount;

		protected int OutputPortCount;

		protected string ModelName;

		protected bool IsStopping;

		protected int Status;

		protected double Tolerance;

		/// <summary>
		/// Ring of move buffers that BufferIndex and CurrentIndex point into; the ring is empty
		/// when the two indices are equal.
		/// </summary>
		protected AxisBuffer[] AxisBuffers;

		protected int BufferIndex;

		protected int CurrentIndex;

		/// <summary>
		/// Buffer the worker loop is holding, or null between buffers.
		/// </summary>
		protected AxisBuffer CurrentBuffer;

		protected bool IsWorking;

		protected BackgroundWorker Worker;

		protected bool IsConnected;

		protected Allocator Profiles;

		protected double LastMoveDistance;

		private EventHandler completedHandler;

		public string GetModelName()
		{
			return this.ModelName;
		}

		public int GetAxisCount()
		{
			return this.AxisCount;
		}

		public int GetInputPortCount()
		{
			return this.InputPortCount;
		}

		public int GetOutputPortCount()
		{
			return this.OutputPortCount;
		}

		public int GetPoolAxes()
		{
			return this.Motion.PoolAxes;
		}

		public int GetStatus()
		{
			return this.Status;
		}

		public void SetTolerance(double tolerance)
		{
			this.Tolerance = tolerance;
		}

		public void SetProfiles(Allocator profiles)
		{
			this.Profiles = profiles;
		}

		/// <summary>
		/// Adds a handler without a lock. The combined delegate is swapped in only if the field
		/// still holds the value that was read; otherwise the loop retries with the newer value, so
		/// a concurrent change is not overwritten.
		/// </summary>
		public void AddCompleted(EventHandler handler)
		{
			EventHandler eventHandler = this.completedHandler;
			while (true)
			{
				EventHandler previous = eventHandler;
				EventHandler combined = (EventHandler)global::Geometry.SlideGroup.CombineDelegates(previous, handler, 491, 486);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.completedHandler, combined, previous);
				if (eventHandler == (object)previous)
				{
					break;
				}
			}
		}

		public virtual bool IsMoveSupported()
		{
			return true;
		}

		public virtual bool UsesAbsolutePositioning()
		{
			return this.Motion.UseAbsolute;
		}

		public TORVITRO.Motion.IMotion GetMotion()
		{
			return this.Motion;
		}

		/// <summary>
		/// Order matters here: ReadAxisCounts must run before AllocateBuffers, because every cached
		/// array and each AxisBuffer is sized from the counts it reads.
		/// </summary>
		public MotionDevice(TORVITRO.Motion.IMotion motion)
		{
			this.Motion = motion;
			this.PollIntervalMs = 50;
			this.ReadAxisCounts();
			this.AllocateBuffers();
			this.Worker = new BackgroundWorker();
			global::Geometry.WindowHelpers.AttachDoWork(this.Worker, new DoWorkEventHandler(this.OnDoWork), 764, 655);
		}

		/// <summary>
		/// Clearing IsWorking and IsConnected makes the worker loop's condition false, so a running
		/// loop exits at its next check.
		/// </summary>
		public virtual void Dispose()
		{
			this.IsWorking = false;
			this.IsConnected = false;
			this.Motion.Close();
		}

		protected virtual void ReadAxisCounts()
		{
			this.AxisCount = this.Motion.AxeCount;
			this.InputPortCount = this.Motion.ReadPortCount;
			this.OutputPortCount = this.Motion.WritePortCount;
		}

		/// <summary>
		/// Each axis starts with speed 30, acceleration 800 and position 0. AxisDecelerations and
		/// both port value arrays stay zero-filled.
		/// </summary>
		protected virtual void AllocateBuffers()
		{
			this.AxisPositions = new int[this.AxisCount];
			this.AxisSpeeds = new double[this.AxisCount];
			this.AxisAccelerations = new int[this.AxisCount];
			this.AxisDecelerations = new double[this.AxisCount];
			this.ReadPortValues = new double[this.InputPortCount];
			this.WritePortValues = new double[this.OutputPortCount];
			for (int i = 0; i < this.AxisCount; i++)
			{
				this.AxisSpeeds[i] = 30;
				this.AxisAccelerations[i] = 800;
				this.AxisPositions[i] = 0;
			}
			// Twenty buffers set the ring size. NextIndex wraps using AxisBuffers.Length, so
			// changing this count resizes the ring with no other edits.
			this.AxisBuffers = new AxisBuffer[20];
			for (int i = 0; i < this.AxisBuffers.Length; i++)
			{
				this.AxisBuffers[i] = new AxisBuffer(this.AxisCount);
			}
			this.MoveTimeoutMs = 24000;
		}

		public virtual void LogMessage(string message)
		{
			this.Motion.LogData(message);
		}

		/// <summary>
		/// Divides a distance by the axis column's StepsPerUnit. Profiles must first be set through
		/// SetProfiles, the only place in this class that assigns it.
		/// </summary>
		public double ComputeTimeFromDistance(int axis, int distance)
		{
			return distance / this.Profiles.GetColumn(axis).StepsPerUnit;
		}

		public void SendCommand(string command)
		{
			this.Motion.Send(command);
		}

		public void ResetAxisPositions()
		{
			// Clears the stopping flag along with the cached positions, so a reset also cancels an
			// earlier MarkStopping.
			this.IsStopping = false;
			for (int i = 0; i < this.AxisCount; i++)
			{
				this.AxisPositions[i] = 0;
			}
		}

		public void MarkStopping()
		{
			this.IsStopping = true;
		}

		/// <summary>
		/// IsConnected takes the result of Open, so a failed open keeps the worker loop from
		/// running.
		/// </summary>
		public bool Connect()
		{
			this.IsConnected = this.Motion.Open();
			this.IsStopping = false;
			return this.IsConnected;
		}

		/// <summary>
		/// Always returns false, after setting IsStopping and closing the controller.
		/// </summary>
		public bool Disconnect()
		{
			this.IsStopping = true;
			this.Motion.Close();
			this.IsConnected = false;
			return this.IsConnected;
		}

		public string GetDeviceInfo()
		{
			return this.Motion.GetInfo();
		}

		public string RunConnectionTest()
		{
			return this.Motion.TestConnection();
		}

		public string GetManufacturerName()
		{
			return this.Motion.GetManufacturer();
		}

		public string GetModelNumber()
		{
			return this.Motion.GetModel();
		}

		public double ReadInputPort(int port)
		{
			return this.Motion.ReadPort(port);
		}

		public void WriteOutputPort(int port, double value)
		{
			this.Motion.WritePort(port, value);
		}

		public int ReadAxisPosition(int axis)
		{
			return this.Motion.ReadAxe(axis);
		}

		public int[] ReadAxisPositions()
		{
			return this.Motion.ReadAxes();
		}

		/// <summary>
		/// Keeps the cached position in step with the value sent, without reading it back.
		/// </summary>
		public void WriteAxisPosition(int axis, int position)
		{
			this.Motion.WriteAxe(axis, position);
			this.AxisPositions[axis] = position;
		}

		/// <summary>
		/// Updates the cache only when the controller reports success. Entries match by array
		/// position, so axes[i] always updates axis i, and an axes array longer than AxisCount
		/// throws IndexOutOfRangeException.
		/// </summary>
		public bool MoveAxesTo(int axisCount, int[] axes, int speed)
		{
			bool moved = this.Motion.MoveAxes(axisCount, axes, speed);
			if (moved)
			{
				if (this.UsesAbsolutePositioning())
				{
					for (int i = 0; i < axes.Length; i++)
					{
						this.AxisPositions[i] = axes[i];
					}
				}
				else
				{
					// Relative mode adds each value to the cached position: a cached 100 with
					// axes[0] of 25 gives 125.
					for (int i = 0; i < axes.Length; i++)
					{
						this.AxisPositions[i] += axes[i];
					}
				}
				// Only a positive speed is recorded, so a zero or negative speed leaves
				// LastMoveDistance unchanged.
				if (speed > 0)
				{
					this.LastMoveDistance = speed;
				}
			}
			return moved;
		}

		public void FlushBuffers()
		{
			this.Motion.Flush();
		}

		/// <summary>
		/// The int cast truncates both factors toward zero, so 2.9 reaches the controller as 2 and
		/// -0.5 as 0.
		/// </summary>
		public void ProbePositive(int axis, int maxHz, int turns, double maxFactor, double accelFactor)
		{
			this.Motion.ProbePositif(axis, maxHz, turns, (int)maxFactor, (int)accelFactor);
		}

		public void ProbeNegative(int axis, int maxHz, int turns, double maxFactor, double accelFactor)
		{
			this.Motion.ProbeNegatif(axis, maxHz, turns, (int)maxFactor, (int)accelFactor);
		}

		public void PauseAxis(int milliseconds)
		{
			this.Motion.Pause(milliseconds);
		}

		public void SetPwm(int port, double value, double minValue, double maxValue)
		{
			this.Motion.PWM(port, value, minValue, maxValue);
		}

		public bool CanSetPwmPort()
		{
			return this.Motion.CanSetPWMPort;
		}

		protected virtual int ParseStringResponse(string response)
		{
			return -1;
		}

		protected virtual int ParseByteResponse(byte[] response)
		{
			return -1;
		}

		protected virtual bool SupportsAxisReset()
		{
			return false;
		}

		protected virtual bool SupportsPortProbe()
		{
			return false;
		}

		/// <summary>
		/// Stops the worker loop by clearing IsWorking; the base version always returns false.
		/// </summary>
		protected virtual bool CancelWork()
		{
			this.IsWorking = false;
			return false;
		}

		protected virtual bool SupportsAbsoluteMove()
		{
			return false;
		}

		protected virtual string GetDriverName()
		{
			return global::Geometry.StringDecoder.DecryptString2(920046895);
		}

		protected virtual string GetDriverVersion()
		{
			return global::Geometry.StringDecoder.DecodeString2(417595552);
		}

		protected virtual string GetDeviceType()
		{
			return global::Geometry.StringDecoder.DecryptString3(871140242);
		}

		protected virtual string GetSerialNumber()
		{
			return global::Geometry.StringDecoder.DecodeString3(1596659218);
		}

		protected virtual DateTime GetLastCalibrationDate()
		{
			return DateTime.MinValue;
		}

		protected virtual string GetAxisUnit(int axis)
		{
			return global::Geometry.StringDecoder.DecryptString4(1188681552);
		}

		protected virtual string GetAxisName(int axis)
		{
			return global::Geometry.StringDecoder.DecodeText(1401822842);
		}

		protected virtual double GetAxisLimit(int axis)
		{
			return -1.0;
		}

		protected virtual double[] GetPortValues()
		{
			return new double[0];
		}

		protected virtual void SetPortValue(int port, double value)
		{
		}

		protected virtual void SetPortValues(double[] values)
		{
		}

		protected virtual int GetCommandStatus()
		{
			return 0;
		}

		protected virtual string GetAxisDescription(int axis)
		{
			return global::Geometry.StringDecoder.DecryptString3(871140242);
		}

		protected virtual int GetAxisFlags(int axis)
		{
			return 0;
		}

		protected virtual int[] GetAxisValues()
		{
			return new int[0];
		}

		protected virtual void SetAxisValue(int axis, int value)
		{
		}

		protected virtual void ApplyAxisValues(int[] values)
		{
		}

		protected virtual bool TrySetAxisValue(int[] values, int count)
		{
			return false;
		}

		protected virtual void HandleAxisStop(int axis)
		{
		}

		protected virtual int GetAxisIndex(int axis)
		{
			return 0;
		}

		protected virtual void HandleAxisFault(int axis)
		{
		}

		protected virtual void HandleAxisLimit(int axis)
		{
		}

		protected virtual void OnConnected()
		{
		}

		protected virtual void OnDisconnected()
		{
		}

		protected virtual void OnReset()
		{
		}

		protected virtual void OnAxisMoved(int axis)
		{
		}

		protected virtual void OnAxisHomed(int axis)
		{
		}

		protected virtual void LogAxisEvent(int milliseconds)
		{
			global::Geometry.DispatcherPump.WaitMilliseconds(milliseconds);
		}

		protected virtual void OnCycleComplete()
		{
		}

		/// <summary>
		/// Returns the buffer at CurrentIndex while the ring is not empty, and null when
		/// BufferIndex equals CurrentIndex.
		/// </summary>
		private AxisBuffer GetNextBuffer()
		{
			if (this.BufferIndex != this.CurrentIndex)
			{
				return this.AxisBuffers[this.CurrentIndex];
			}
			return null;
		}

		/// <summary>
		/// Moves CurrentIndex one slot forward only while the ring is not empty, so it can reach
		/// BufferIndex but never pass it.
		/// </summary>
		private void AdvanceBuffer()
		{
			if (this.BufferIndex != this.CurrentIndex)
			{
				this.CurrentIndex = this.NextIndex(this.CurrentIndex);
			}
		}

		/// <summary>
		/// Both ring indices start at zero. The loop takes the next buffer whenever none is held,
		/// then releases it and advances once IsCycleReady returns true. The argument must be a
		/// MotionDevice, because the as-cast result is dereferenced without a null check.
		/// </summary>
		private void OnDoWork(object sender, DoWorkEventArgs e)
		{
			MotionDevice device = global::Geometry.SettingsHelper.GetArgument(e, 106, 68) as MotionDevice;
			this.IsWorking = true;
			this.CurrentIndex = 0;
			this.BufferIndex = 0;
			// The non-short-circuit & reads both flags on every pass; the loop runs until Dispose,
			// Disconnect or CancelWork clears one of them.
			while (this.IsWorking & this.IsConnected)
			{
				// Checks the argument's CurrentBuffer but fills this instance's. These are the
				// same field when the worker was started with this device as its argument.
				if (device.CurrentBuffer == null)
				{
					this.CurrentBuffer = this.GetNextBuffer();
				}
				// The base IsCycleReady returns false, so in the base class a buffer, once taken,
				// is never released; derived classes decide when a cycle has finished.
				if (this.CurrentBuffer != null && this.IsCycleReady())
				{
					this.AdvanceBuffer();
					this.CurrentBuffer = null;
				}
			}
			// Leaves the ring empty so the next run starts again from slot zero.
			this.CurrentIndex = 0;
			this.BufferIndex = 0;
		}

		/// <summary>
		/// Override this to report that the held buffer's cycle has finished; the worker advances
		/// the ring only on true.
		/// </summary>
		protected virtual bool IsCycleReady()
		{
			return false;
		}

		public virtual bool ShouldSkipBuffer(AxisBuffer buffer)
		{
			return false;
		}

		/// <summary>
		/// Wraps to slot zero after the last slot: with twenty buffers, index 19 becomes 0.
		/// </summary>
		private int NextIndex(int index)
		{
			index++;
			if (index == this.AxisBuffers.Length)
			{
				index = 0;
			}
			return index;
		}

		public void SetCountryCode(string country)
		{
			this.Motion.SetCountry(country);
		}

		/// <summary>
		/// Returns false whatever the controller does with the value.
		/// </summary>
		public bool SetPropertyValue(int index, object value)
		{
			this.Motion.SetProperty(index, value);
			return false;
		}

		public object GetPropertyObject(int index)
		{
			return this.Motion.GetProperty(index);
		}

		public string GetPropertyText(int index)
		{
			return this.Motion.GetPropertyString(index);
		}

		public int GetPropertyCount()
		{
			return this.Motion.GetPropertiesCount();
		}

		public bool IsPropertySupported()
		{
			return false;
		}

		public System.Windows.Media.FontFamily GetFontFamily(int style)
		{
			return null;
		}

		public int[] GetAxisOrder()
		{
			return new int[0];
		}

		public int[] GetPortMap()
		{
			return new int[0];
		}

		internal static void SetWindowTop(Window window, double top, int key1, int key2)
		{
			window.Top = top;
		}

		/// <summary>
		/// These explicit interface members forward to the public methods above, so IsModified
		/// reports IsPropertySupported, which is false here.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.SetPropertyValue(index, value); }
		object IFontProvider.GetValue(int index) { return this.GetPropertyObject(index); }
		string IFontProvider.GetLabel(int index) { return this.GetPropertyText(index); }
		int IFontProvider.GetCount() { return this.GetPropertyCount(); }
		bool IFontProvider.IsModified() { return this.IsPropertySupported(); }
		int[] IFontProvider.GetIndexList() { return this.GetAxisOrder(); }
		int[] IFontProvider.FormatHelper() { return this.GetPortMap(); }
	}
}
